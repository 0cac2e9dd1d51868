using System;
using System.Collections;
using System.Runtime.Serialization;

namespace AgentService.Platform.MTS
{
	/// <summary>
	/// The body of a message: a list of named values
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(AgentService.Agent.Runtime.ConversationBody))]
	public class MessageBody
	{
		[DataMember] private MessageBodyItemCollection items = new MessageBodyItemCollection();

		/// <summary>
		/// This is internal, so only this assembly, such as Reply, reaches the items directly.
		/// Other code goes through Add and the indexer.
		/// </summary>
		internal MessageBodyItemCollection Items { get { return items; } }

		/// <summary>
		/// Adds a named value, replacing the value of the same name
		/// </summary>
		public void Add(string key, object value)
		{
			// Keys are compared with ==, so case matters. The first item with the key keeps its
			// position and gets the new value, which keeps keys unique as long as items come in
			// through Add.
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Key == key)
				{
					items[i].Value = value;
					return;
				}
			}
			items.Add(new MessageBodyItem(key, value));
		}

		/// <summary>
		/// Gets the value of the given name, null if none
		/// </summary>
		public object this[string key]
		{
			get
			{
				// The first match wins. A null result cannot tell a missing key from a stored null
				// value.
				foreach (MessageBodyItem item in items)
					if (item.Key == key) return item.Value;
				return null;
			}
		}
	}

	/// <summary>
	/// A named value of a message body
	/// </summary>
	[Serializable]
	[DataContract]
	public class MessageBodyItem
	{
		/// <summary>
		/// Creates a named value
		/// </summary>
		public MessageBodyItem(string key, object value)
		{
			Key = key;
			Value = value;
		}
		/// <summary>
		/// The name of the value
		/// </summary>
		[DataMember] public string Key;
		/// <summary>
		/// The value
		/// </summary>
		[DataMember] public object Value;
	}

	/// <summary>
	/// The named values of a message body
	/// </summary>
	[Serializable]
	public class MessageBodyItemCollection : CollectionBase
	{
		/// <summary>
		/// Gets the item at the given position
		/// </summary>
		public MessageBodyItem this[int index] { get { return (MessageBodyItem)List[index]; } }
		/// <summary>
		/// Adds an item
		/// </summary>
		public void Add(MessageBodyItem item) { List.Add(item); }
		/// <summary>
		/// Adds copies of the items of another collection
		/// </summary>
		public void AddRange(MessageBodyItemCollection other) { foreach (MessageBodyItem item in other) List.Add(new MessageBodyItem(item.Key, item.Value)); }
	}
}
