/*
 * Holds a serializable snapshot of an agent: its AID, state, template name, behaviour and
 * knowledge type lists, persisted knowledge and behaviour data, and a copy of its config file as
 * raw bytes. The internal setters and RetrieveAndSetConfigFileData fill the snapshot, and
 * WriteConfigFile later writes the stored bytes back out to a file. The SerializationInfo
 * constructor and GetObjectData form a pair whose key strings have to match one for one.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using AgentService.Platform.AMS;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Platform.Modules;

namespace AgentService.Agent
{
    [Serializable]
    public class AgentPersistent
    {
        private AID aid;
        private AgentState state;
        private string agentTypeName;
        private TypeDescriptorCollection behaviourTypeNames;
        private TypeDescriptorCollection knowledgeTypeNames;
        private KnowledgePersistentCollection knowledges;
        private BehaviourPersistentCollection behaviours;
        /// <summary>
        /// File name without directory or extension, as stored by RetrieveAndSetConfigFileData;
        /// empty when no config file is held.
        /// </summary>
        private string configFileName;
        /// <summary>
        /// Whole content of the config file, or null when none was read; WriteConfigFile treats
        /// null as nothing to write.
        /// </summary>
        private byte[] configFileData;
        private bool bPersist;

        public AID AID
        {
            get { return aid; }
        }

        public AgentState State
        {
            get { return state; }
        }

        public string AgentTypeName
        {
            get { return agentTypeName; }
        }

        public TypeDescriptorCollection BehaviourTypeNames
        {
            get { return behaviourTypeNames; }
        }

        public TypeDescriptorCollection KnowledgeTypeNames
        {
            get { return knowledgeTypeNames; }
        }

        public KnowledgePersistentCollection PersistedKnowledges
        {
            get { return knowledges; }
        }

        public BehaviourPersistentCollection PersistedBehaviours
        {
            get { return behaviours; }
        }

        public string ConfigFileName
        {
            get { return configFileName; }
        }

        public bool IsAgentPersistent
        {
            get { return bPersist; }
            set { bPersist = value; }
        }

        /// <summary>
        /// Both value constructors start with empty collections rather than null, so callers can
        /// enumerate them at once; state is not assigned and keeps its enum default.
        /// </summary>
        public AgentPersistent()
        {
            aid = null;
            agentTypeName = null;
            knowledges = new KnowledgePersistentCollection();
            behaviours = new BehaviourPersistentCollection();
            knowledgeTypeNames = new TypeDescriptorCollection();
            behaviourTypeNames = new TypeDescriptorCollection();
            configFileData = null;
            configFileName = string.Empty;
            bPersist = false;
        }

        public AgentPersistent(bool bPersist)
        {
            aid = null;
            agentTypeName = null;
            knowledges = new KnowledgePersistentCollection();
            behaviours = new BehaviourPersistentCollection();
            knowledgeTypeNames = new TypeDescriptorCollection();
            behaviourTypeNames = new TypeDescriptorCollection();
            configFileData = null;
            configFileName = string.Empty;
            this.bPersist = bPersist;
        }

        /// <summary>
        /// Restores every field except state from the keys GetObjectData writes; the key strings,
        /// including persistedKnoeledges, must match there exactly, since GetValue throws on a
        /// missing key.
        /// </summary>
        public AgentPersistent(SerializationInfo info, StreamingContext context)
        {
            aid = info.GetValue("aid", typeof(AID)) as AID;
            agentTypeName = info.GetValue("typeName", typeof(string)) as string;
            knowledgeTypeNames = info.GetValue("knowledgeTypeNames", typeof(TypeDescriptorCollection)) as TypeDescriptorCollection;
            knowledges = info.GetValue("persistedKnoeledges", typeof(KnowledgePersistentCollection)) as KnowledgePersistentCollection;
            behaviourTypeNames = info.GetValue("behaviourTypeNames", typeof(TypeDescriptorCollection)) as TypeDescriptorCollection;
            behaviours = info.GetValue("persistedBehaviours", typeof(BehaviourPersistentCollection)) as BehaviourPersistentCollection;
            configFileData = info.GetValue("configFileData", typeof(byte[])) as byte[];
            configFileName = info.GetValue("configFileName", typeof(string)) as string;
            // Cast rather than taken with as, so a null stored value throws here instead of
            // becoming null like the fields above.
            bPersist = (bool)info.GetValue("bPersist", typeof(bool));
        }

        /// <summary>
        /// Writes the same nine keys the serialization constructor reads; state is not among them.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("aid", aid);
            info.AddValue("typeName", AgentTypeName);
            info.AddValue("knowledgeTypeNames", knowledgeTypeNames);
            info.AddValue("persistedKnoeledges", knowledges);
            info.AddValue("behaviourTypeNames", behaviourTypeNames);
            info.AddValue("persistedBehaviours", behaviours);
            info.AddValue("configFileData", configFileData);
            info.AddValue("configFileName", configFileName);
            info.AddValue("bPersist", bPersist);
        }

        internal void SetAID(AID aid)
        {
            this.aid = aid;
        }

        internal void SetTemplateName(string typeName)
        {
            agentTypeName = typeName;
        }

        internal void SetState(AgentState state)
        {
            this.state = state;
        }

        /// <summary>
        /// An empty path clears both name and data. Otherwise the name is stored first, so it is
        /// already updated if opening or reading the file then throws; exceptions are not caught
        /// here.
        /// </summary>
        internal void RetrieveAndSetConfigFileData(string configFilePath)
        {
            if (configFilePath == string.Empty)
            {
                configFileName = string.Empty;
                configFileData = null;
            }
            else
            {
                configFileName = System.IO.Path.GetFileNameWithoutExtension(configFilePath);
                FileStream fs = null;

                try
                {
                    fs = new FileStream(configFilePath, FileMode.Open, FileAccess.Read);
                    // The buffer is sized to the whole file, and the loop below fills it in
                    // chunks.
                    configFileData = new byte[fs.Length];
                    int read = -1;
                    int index = 0;
                    // Reads at most 4096 bytes per call and stops when the buffer is full or Read
                    // returns 0; a 10000-byte file is read as 4096, 4096, then 1808 bytes. read
                    // starts at -1 only so the first pass enters the loop.
                    while (read != 0 && index < configFileData.Length)
                    {
                        read = fs.Read(configFileData, index, Math.Min(4096, configFileData.Length - index));
                        index += read;
                    }
                }
                finally
                {
                    // Closes the stream whether or not reading succeeded; a failure while opening
                    // leaves fs null.
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Recreates the file at the given path from the stored bytes, truncating any existing file
        /// through FileMode.Create. An IOException while opening or writing is swallowed and the
        /// method returns normally; other exceptions propagate.
        /// </summary>
        internal void WriteConfigFile(string configFilePath)
        {
            if (configFileData != null)
            {
                FileStream fs = null;

                try
                {
                    fs = new FileStream(configFilePath, FileMode.Create);
                    fs.Write(configFileData, 0, configFileData.Length);
                    fs.Flush();
                }
                catch (IOException)
                {
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            else
            {
                // With no bytes stored, the name is cleared so it does not point to a file that
                // was never written.
                configFileName = string.Empty;
            }
        }
    }
}
