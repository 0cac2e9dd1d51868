using System;
using System.Collections;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// Represents a collection of conversations
	/// </summary>
	public class IConversationCollection : CollectionBase
	{
		public IConversation this[int index] { get { return (IConversation)List[index]; } }

		public void Add(IConversation conversation) { List.Add(conversation); }

		public void Remove(IConversation conversation)
		{
			// Matches by Equals; a conversation not in the list is ignored.
			int i = List.IndexOf(conversation);
			if (i > -1) RemoveAt(i);
		}

		/// <summary>
		/// Removes the conversation with the given id
		/// </summary>
		public void Remove(string convId)
		{
			// Removes only the first conversation with this id.
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ConvId == convId)
				{
					RemoveAt(i);
					return;
				}
			}
		}
	}
}
