using System;
using System.Collections;
using System.Runtime.Serialization;

namespace AgentService.Platform.MTS
{
	/// <summary>
	/// Represents a collection of messages
	/// </summary>
	[Serializable]
	[KnownType(typeof(AgentMessage))]
	public class AgentMessageCollection : CollectionBase
	{
		/// <summary>
		/// Gets the message at the given position
		/// </summary>
		public AgentMessage this[int index] { get { return (AgentMessage)List[index]; } }
		/// <summary>
		/// Adds a message
		/// </summary>
		public void Add(AgentMessage message) { List.Add(message); }
		/// <summary>
		/// Removes a message
		/// </summary>
		public void Remove(AgentMessage message)
		{
			// IndexOf compares with AgentMessage.Equals, so any copy with the same id removes the
			// stored message. A message that is not held is ignored.
			int i = List.IndexOf(message);
			if (i > -1) RemoveAt(i);
		}
	}
}
