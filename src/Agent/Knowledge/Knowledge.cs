/*
 * Holds a named table of KnowledgeItem entries and lets one behaviour at a time edit a private
 * working copy of them. Lock waits until the knowledge is free, records the caller and deep-copies
 * items into tempItems. The two-key indexer then reads and writes only that copy, and Update
 * copies it back into items, invoking the persistence handler when the mode is StrongPersistent.
 * UnLock discards the copy, and GetPersistent and ResumeFrom move name, items and mode to and from
 * a KnowledgePersistent.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using AgentService.Platform;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using AgentService.Agent.Behaviour;
using System.Threading;
using System.Runtime.CompilerServices;
namespace AgentService.Agent.Knowledge
{
	[Serializable]
	public abstract class Knowledge : ISerializable
	{
		private Hashtable items;
		private Hashtable tempItems;
		private string name;
		internal string ownerName;
		private bool isLocked;
		private PersistenceMode pMode;
		private KnowledgeChangedDelegate persistKnowledgeHandler;
		private Behaviour.Behaviour lockingBehaviour;

		public string Name
		{
			get{return name;}
		}

		public bool IsLocked
		{
			get{return isLocked;}
		}

		public PersistenceMode Mode
		{
			get{return pMode;}
		}

		internal event KnowledgeChangedDelegate OnPersistKnowledge
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{persistKnowledgeHandler+=value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{persistKnowledgeHandler-=value;}
		}

		public Knowledge()
		{
			name = null;
			items = new Hashtable();
			pMode = PersistenceMode.Persistent;
			lockingBehaviour = null;
		}
			
		public Knowledge(string knowledgeName, PersistenceMode pMode)
		{
			this.name = knowledgeName;
			this.items = new Hashtable();			
			this.pMode = pMode;
			lockingBehaviour = null;
		}

		public Knowledge(KnowledgePersistent kp, string ownerName)
		{
			this.name = kp.Name;
			this.items = kp.Items;			
			this.pMode = kp.Mode;
			lockingBehaviour = null;
			this.ownerName = ownerName;
		}
	
		/// <summary>
		/// Restores only name, items and mode, so ownerName and the lock state start at their
		/// defaults.
		/// </summary>
		public Knowledge(SerializationInfo info, StreamingContext context)
		{
			name = info.GetValue("name",typeof(string)) as string;
			items = info.GetValue("items",typeof(Hashtable)) as Hashtable;
			pMode = (PersistenceMode)(info.GetValue("pMode",typeof(PersistenceMode)));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("name",name);
			info.AddValue("items",items);
			info.AddValue("pMode",pMode);
		}
		public bool IsLockedBy(Behaviour.Behaviour lockBehaviour)
		{
			lock(this)
			{
				// Ownership is matched by behaviour Name here, while the indexer compares
				// references.
				if(lockingBehaviour != null)
				   return lockingBehaviour.Name.Equals(lockBehaviour.Name);
				else
					return false;
			}
		}

		internal void Lock(Behaviour.Behaviour lockingBehaviour)
		{
			// Polls every 100 ms without a timeout, sleeping outside the monitor so another thread
			// can call UnLock meanwhile.
			while(true)
			{
				lock(this)
				{
					if(!isLocked)
					{
						isLocked = true;
						this.lockingBehaviour = lockingBehaviour;
						// The deep copy keeps edits out of items until Update commits them.
						tempItems = cloneItems(items);
						break;
						/* espera 100 milisegundos e vai testar novamente */		
					}			 
				}				
				Thread.Sleep(100);
			}
		}

		internal void UnLock()
		{
			lock(this)
			{
				if(isLocked)
				{
					isLocked = false;
					lockingBehaviour = null;
					tempItems = null;
				}
			}
		}
		
		protected void AddItem(string itemIdentifier, Type type, Object reference)
		{
			// Duplicate identifiers throw instead of replacing the existing item.
			if(items.Contains(itemIdentifier))
				 throw new KnowledgeItemAlreadyExistException(itemIdentifier, name);

			items.Add(itemIdentifier, new KnowledgeItem(itemIdentifier, type,reference));
		}

		public string[] GetItemsId()
		{
			string[] ids;
			lock(this)
			{
				ids = new string[items.Count];
				// Keys are copied under the monitor so the returned array is a snapshot.
				items.Keys.CopyTo(ids,0);
				return ids;
			}			
		}

		public void Update(Behaviour.Behaviour lockBehaviour)
		{
			lock(this)
			{
				if(this.IsLockedBy(lockBehaviour))
				{
					// Cloning again keeps tempItems separate, so later edits before UnLock do not
					// touch the committed table.
					items = cloneItems(tempItems);
					if(Mode == PersistenceMode.StrongPersistent)
						persistKnowledgeHandler(this);	   					
				}
				else
					throw new KnowledgeUnlockedException(name);
			}			
		}

		public object this[string itemId, Behaviour.Behaviour behaviour]
		{
			get
			{
				// Reference equality: only the exact instance passed to Lock may read or write.
				if(lockingBehaviour==behaviour)
				{
					KnowledgeItem ki = tempItems[itemId] as KnowledgeItem;
					return ki.instance;
				}
				else
					throw new KnowledgeAccessException(name);				 
			}
			set 
			{
				if(lockingBehaviour==behaviour)
				{
					KnowledgeItem ki = tempItems[itemId] as KnowledgeItem;
					ki.instance = value;
				}
				else
				{
					throw new KnowledgeAccessException(name);
				}
			}
		}

		/// <summary>
		/// A serialize-then-deserialize round trip yields a deep copy, so every item and its
		/// instance must be serializable.
		/// </summary>
		private Hashtable cloneItems(Hashtable original)
		{
			MemoryStream ms = new MemoryStream();			
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new ASBinder();			
			bf.Serialize(ms,original);		
			ms.Position = 0;
			return bf.Deserialize(ms) as Hashtable;
		}

		public KnowledgePersistent GetPersistent()
		{
			return new KnowledgePersistent(name,items)
					{
						Mode	 = pMode,
						TypeName = this.GetType().FullName
					};
		}

		/// <summary>
		/// Replaces content only; the lock state and ownerName are left unchanged.
		/// </summary>
		public void ResumeFrom(KnowledgePersistent kp)
		{
			items  = kp.Items;
			name   = kp.Name;
			pMode  = kp.Mode;
		}
	}
}
