/*
 * Keeps installation records in a table keyed by numbered strings, and saves it together with the
 * key counter to a file through binary serialization. Add, Update and Remove change only memory.
 * WriteData writes the table and counter to the file, and Resume replaces both with what the file
 * holds. The counter is saved so keys continue after a resume instead of restarting at 1.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using AgentService.Generic;
using AgentService.Platform.Modules;

namespace AgentService.Platform.Configuration
{
    public class InstallRepository
    {
        #region members
        /// <summary>
        /// Lets the counter and the table be written and read as one object.
        /// </summary>
        [Serializable]
        private class SerializableWrapper
        {
            public long counter;
            public Hashtable ht;

            public SerializableWrapper(long counter, Hashtable ht)
            {
                this.counter = counter;
                this.ht = ht;
            }
        }

        private long counter;
        private Hashtable repository;
        private string file;
        #endregion
        #region Properties
        public string File
        {
            get { return file; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Always creates or truncates the file and writes an empty table with counter 0 at once,
        /// so an existing repository at that path is lost.
        /// </summary>
        public InstallRepository(string file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file", "repository file cannot be null");
            }

            Stream s = System.IO.File.Open(file, FileMode.Create, FileAccess.ReadWrite);

            repository = new Hashtable();
            counter = 0;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ASBinder();
            SerializableWrapper sw = new SerializableWrapper(counter, repository);
            bf.Serialize(s, sw);

            s.Close();

            this.file = file;
        }
        /// <summary>
        /// With bAppend the file must exist, but nothing is loaded, so Resume must run before Add,
        /// Update, Remove or GetItem, whose table is otherwise null. Without bAppend an empty
        /// repository is written at once.
        /// </summary>
        public InstallRepository(string file, bool bAppend)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file", "repository file cannot be null");
            }

            if (bAppend)
            {
                if (!System.IO.File.Exists(file))
                {
                    throw new ArgumentException("repository file does not exists", "file");
                }
                this.file = file;

            }
            else
            {
                this.file = file;

                repository = new Hashtable();
                counter = 0;

                serializeRepository();
            }
        }
        #endregion
        #region public methods
        /// <summary>
        /// An unknown key is ignored rather than added.
        /// </summary>
        public void Update(string key, InstallationInfo instInfo)
        {
            if (repository.Contains(key))
            {
                repository[key] = instInfo;
            }
        }
        /// <summary>
        /// The key is the counter after the increment: the first Add on a new repository returns
        /// "1" and the next "2". Keys of removed items are not given out again while the counter
        /// keeps rising.
        /// </summary>
        public string Add(InstallationInfo instInfo)
        {
            counter++;
            string key = counter.ToString();
            repository.Add(key, instInfo);
            return key;
        }
        /// <summary>
        /// Returns null when the key is absent or holds no InstallationInfo, and then nothing is
        /// removed.
        /// </summary>
        public InstallationInfo Remove(string key)
        {
            InstallationInfo item = repository[key] as InstallationInfo;
            if (item != null)
            {
                // only remove the corresponding item
                repository.Remove(key);
            }
            return item;
        }

        public InstallationInfo GetItem(string key)
        {
            return repository[key] as InstallationInfo;
        }
        public void WriteData()
        {
            serializeRepository();
        }

        public void Resume()
        {
            deserializeRepository();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Serializes to memory first, then writes the bytes in one call that replaces the whole
        /// file.
        /// </summary>
        private void serializeRepository()
        {
            MemoryStream s = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ASBinder();
            SerializableWrapper sw = new SerializableWrapper(counter, repository);
            bf.Serialize(s, sw);
            System.IO.File.WriteAllBytes(file, s.ToArray());
        }
        private void deserializeRepository()
        {
            Stream s = new MemoryStream(System.IO.File.ReadAllBytes(file));
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ASBinder();
            SerializableWrapper sw = (SerializableWrapper)bf.Deserialize(s);
            counter = sw.counter;
            repository = sw.ht;
            s.Close();

        }
        #endregion

    }
}
