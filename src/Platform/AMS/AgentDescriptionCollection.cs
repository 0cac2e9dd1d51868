using System;
using System.Collections;

namespace AgentService.Platform.AMS
{
	/// <summary>
	/// Represents a collection of AgentDescriptions, looked up by the AID of the agent.
	/// </summary>
	[Serializable]
	public class AgentDescriptionCollection : CollectionBase
	{
		/// <summary>
		/// Creates an empty collection
		/// </summary>
		public AgentDescriptionCollection()
		{
		}
		/// <summary>
		/// Creates an empty collection with the given capacity
		/// </summary>
		public AgentDescriptionCollection(int capacity) : base(capacity)
		{
		}
		/// <summary>
		/// Gets the description at the given position
		/// </summary>
		public AgentDescription this[int index]
		{
			get { return (AgentDescription)List[index]; }
		}
		/// <summary>
		/// Adds a description
		/// </summary>
		public void Add(AgentDescription description)
		{
			List.Add(description);
		}
		/// <summary>
		/// Adds every description of another collection
		/// </summary>
		public void Add(AgentDescriptionCollection descriptions)
		{
			// This goes through InnerList, so the CollectionBase hooks run for single Add calls
			// but not for these items.
			InnerList.AddRange(descriptions.InnerList);
		}
		/// <summary>
		/// Gets the position of the description of the given agent, -1 if none
		/// </summary>
		public int IndexOf(AID aid)
		{
			// A linear search by AID.Equals where the first match wins, so with duplicate AIDs
			// only the first is found or removed.
			for (int i = 0; i < Count; i++)
				if (this[i].AID.Equals(aid)) return i;
			return -1;
		}
		/// <summary>
		/// Tells whether the collection holds the description of the given agent
		/// </summary>
		public bool Contains(AID aid)
		{
			return IndexOf(aid) > -1;
		}
		/// <summary>
		/// Removes the description of the given agent
		/// </summary>
		public void Remove(AID aid)
		{
			int i = IndexOf(aid);
			// Removing an agent that is not held does nothing.
			if (i > -1) RemoveAt(i);
		}
		/// <summary>
		/// Copies the descriptions into an array
		/// </summary>
		public void CopyTo(AgentDescription[] array, int index)
		{
			// Throws if the array has fewer free slots than Count from index onward.
			InnerList.CopyTo(array, index);
		}
	}
}
