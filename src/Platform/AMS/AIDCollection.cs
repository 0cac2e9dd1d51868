using System;
using System.Collections;

namespace AgentService.Platform.AMS
{
	/// <summary>
	/// Represents a collection of AIDs, compared by value.
	/// </summary>
	[Serializable]
	public class AIDCollection : CollectionBase
	{
		/// <summary>
		/// Gets the AID at the given position
		/// </summary>
		public AID this[int index]
		{
			get { return (AID)List[index]; }
		}
		/// <summary>
		/// Adds an AID to the collection
		/// </summary>
		public void Add(AID aid)
		{
			List.Add(aid);
		}
		/// <summary>
		/// Removes the first AID equal to the given one
		/// </summary>
		public void Remove(AID aid)
		{
			int i = IndexOf(aid);
			// Removing an AID that is absent does nothing; only the first match goes, and since
			// Add never checks for duplicates, later copies stay.
			if (i > -1) RemoveAt(i);
		}
		/// <summary>
		/// Removes every AID of the collection
		/// </summary>
		public void RemoveAll()
		{
			Clear();
		}
		/// <summary>
		/// Gets the position of the AID equal to the given one, -1 if none
		/// </summary>
		public int IndexOf(AID aid)
		{
			// Matching goes through ArrayList equality, so it matches by value only as far as
			// AID.Equals does.
			return List.IndexOf(aid);
		}
		/// <summary>
		/// Tells whether the collection holds an AID equal to the given one
		/// </summary>
		public bool Contains(AID aid)
		{
			return List.Contains(aid);
		}
	}
}
