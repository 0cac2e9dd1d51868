/*
 * Holds one named piece of knowledge as an identifier, its declared type and the object itself. It
 * implements ISerializable, so the three fields are written and read back under the same keys.
 */
using System;
using System.Runtime.Serialization;

namespace AgentService.Agent.Knowledge
{
	/// <summary>
	/// The class that represents an item of knowledge.
	/// It needs to be serializable when stored.
	/// </summary>
	[Serializable]
	public class KnowledgeItem : ISerializable
	{
		public string identifier;
		public object instance;
		public Type type;

		public string Identifier
		{
			get
			{ return identifier; }
		}

		public object Instance
		{
			get
			{ return instance; }
		}

		public Type Type
		{
			get
			{ return type; }
		}

		public KnowledgeItem(string identifier, Type type, object instance)
		{
			this.identifier = identifier;
			this.type = type;
			this.instance = instance;
		}

		#region ISerializable Members

		public KnowledgeItem(SerializationInfo info, StreamingContext context)
		{
			// The keys here must match those written in GetObjectData. The instance is read back
			// as a plain object, so its runtime type depends on what was stored.
			identifier = info.GetValue("identifier", typeof(string)) as string;
			type = info.GetValue("type", typeof(Type)) as Type;
			instance = info.GetValue("instance", typeof(object));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("identifier", identifier);
			info.AddValue("type", type);
			info.AddValue("instance", instance);
		}

		#endregion
	}
}
