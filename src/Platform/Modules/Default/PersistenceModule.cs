/*
 * Saves each persistent agent as a BinaryFormatter file in the folder that OnAttach picks, so
 * OnAttach must run before any other call. PersistAgent writes the whole agent, ResumeAgent reads
 * it back through a custom binder, and RemoveAgent deletes the file. PersistKnowledge chains
 * ResumeAgent and PersistAgent to replace one named knowledge. One lock object serializes all file
 * access.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using AgentService.Agent;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;

namespace AgentService.Platform.Modules.Default
{
	/// <summary>
	/// The default persistence module: the persistence information of each agent in a file of its own,
	/// in the platform's persistence folder, written with the BinaryFormatter
	/// </summary>
	public class PersistenceModule : DefaultModule, IPersistenceModule
	{
		private string folder;
		private object fileLock = new object();

		public PersistenceModule() : base("DefaultPersistence", "keeps the agents in files of the platform folder", ModuleCategory.PERSISTENCE)
		{
		}

		protected override bool OnAttach()
		{
			folder = PlatformFolder("persistence");
			return true;
		}

		private string fileOf(AID aid)
		{
			return Path.Combine(folder, aid.GlobalName + ".agent");
		}

		public bool PersistAgent(AgentPersistent agent)
		{
			if (agent == null || agent.AID == null)
				return Fail("nothing to persist: the agent is not persistent");
			try
			{
				lock (fileLock)
				{
					// The agent is serialized into memory first, so a serialization exception is
					// thrown before the file is touched and any copy saved earlier stays intact.
					MemoryStream s = new MemoryStream();
					new BinaryFormatter().Serialize(s, agent);
					File.WriteAllBytes(fileOf(agent.AID), s.ToArray());
				}
				return true;
			}
			catch (Exception e)
			{
				return Fail("cannot persist agent " + agent.AID.Name + ": " + e.Message, e);
			}
		}

		public bool ResumeAgent(AID aid, ref AgentPersistent agent)
		{
			try
			{
				lock (fileLock)
				{
					using (FileStream s = File.OpenRead(fileOf(aid)))
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Binder = new ASBinder();
						// If opening, deserializing or the cast throws, the assignment never
						// happens and the caller's agent keeps the value it had.
						agent = (AgentPersistent)bf.Deserialize(s);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				return Fail("cannot resume agent " + aid.Name + ": " + e.Message, e);
			}
		}

		public bool RemoveAgent(AID aid)
		{
			lock (fileLock)
			{
				if (!File.Exists(fileOf(aid)))
					return Fail("agent " + aid.Name + " is not persisted");
				File.Delete(fileOf(aid));
				return true;
			}
		}

		/// <summary>
		/// Saves a knowledge of a persisted agent, replacing its former value
		/// </summary>
		public bool PersistKnowledge(AID aid, string name, KnowledgePersistent knowledgePersistent)
		{
			// A C# lock is reentrant, so the nested ResumeAgent and PersistAgent calls take it
			// again on this thread. Holding it throughout stops another writer from acting between
			// the read and the write.
			lock (fileLock)
			{
				AgentPersistent agent = null;
				if (!ResumeAgent(aid, ref agent)) return false;
				KnowledgePersistentCollection knowledges = agent.PersistedKnowledges;
				for (int i = 0; i < knowledges.Count; i++)
				{
					// Only the first knowledge with this name is removed, and the new one is
					// appended whether or not any matched.
					if (knowledges[i].Name == name)
					{
						knowledges.Remove(knowledges[i]);
						break;
					}
				}
				knowledges.Add(knowledgePersistent);
				return PersistAgent(agent);
			}
		}

		public bool HasClient { get { return true; } }

		public IPersistenceClient CreateClient(AID aid)
		{
			return new DefaultPersistenceClient(aid, this);
		}
	}
}
