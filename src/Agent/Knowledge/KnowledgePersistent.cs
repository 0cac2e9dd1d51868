/*
 * Holds a knowledge's state in serializable form: its name, type name, item table and persistence
 * mode. It implements ISerializable, so GetObjectData writes four keys and the
 * protected-by-signature constructor reads the same four back; any rename on one side must be made
 * on the other.
 */
using System;
using System.Collections;
using System.Xml.XPath;
using System.Security;
using System.Runtime.Serialization;

using AgentService.Agent.Runtime;
using AgentService.Platform.Modules;

namespace AgentService.Agent.Knowledge
{
	[Serializable]
	public class KnowledgePersistent : ISerializable
	{
		public string Name;
		public string TypeName;
		public Hashtable Items;
		public PersistenceMode Mode;
		public KnowledgePersistent()
		{
			Items = new Hashtable();
		}
		public KnowledgePersistent(string name)
		{
			Name = name;
			Items = new Hashtable();
		}
		/// <summary>
		/// The given table is stored by reference, so later changes to it by the caller show
		/// through Items.
		/// </summary>
		public KnowledgePersistent(string name, Hashtable items){
			Name = name;
			Items = items;
		}
		/// <summary>
		/// Reads the keys written by GetObjectData; SerializationInfo.GetValue throws
		/// SerializationException if a key is missing.
		/// </summary>
		public KnowledgePersistent(SerializationInfo info, StreamingContext context)
		{
			Name = info.GetValue("name", typeof(string)) as string;
			TypeName = info.GetValue("typeName", typeof(string)) as string;
			Items = info.GetValue("items", typeof(Hashtable)) as Hashtable;
			Mode = (PersistenceMode) info.GetValue("Mode",typeof(PersistenceMode));
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("name", Name);
			info.AddValue("typeName", TypeName);
			info.AddValue("items", Items);
			info.AddValue("Mode",Mode);
		}
	} // KnowledgePersistent
}
