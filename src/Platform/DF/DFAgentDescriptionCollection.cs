using System;
using System.Collections;
using AgentService.Generic;
using AgentService.Platform.AMS;

namespace AgentService.Platform.DF
{
	/// <summary>
	/// Represents a collection of AgentDescriptions.
	/// </summary>
	/// <remarks>
	///		A collection of AgentDescriptions implements all the functionalities of .NET ICollection interface, 
	///		plus some specific functionalities.
	/// </remarks>
	[Serializable]
	public class DFAgentDescriptionCollection : ICollection, IEnumerator
	{
        
        #region Members
		private DFAgentDescription[] items;
		private static readonly int InitialDimension = 10;
		/// <summary>
		/// Capacity multiplier applied when the array is full; the constructors accept only
		/// positive values.
		/// </summary>
		private int incFactor = 2; // default incremental factor for the collection
		private int size = 0; // dimension of the collection
		/// <summary>
		/// Cursor for the IEnumerator members, where -1 means before the first item; the
		/// constructors start it there.
		/// </summary>
		private int index = 0; 
        #endregion        
        #region Constructors
		/// <summary>
		///		Creates a new empty AgentDescriptionCollection.
		/// </summary>
		public DFAgentDescriptionCollection()
		{
			items = new DFAgentDescription[InitialDimension];
			index = -1;
		}
		/// <summary>
		///		Creates a new empty AgentDescriptionCollection with a certain field capacity.
		/// </summary>
		/// <param name="initialDimension">
		///		The initial dimension of the collection.
		///	</param>
		public DFAgentDescriptionCollection(int initialDimension)
		{
			// A zero or negative dimension falls back to the default capacity of 10.
			if (initialDimension > 0)
				items = new DFAgentDescription[initialDimension];
			else
				items = new DFAgentDescription[InitialDimension];
			index = -1;
		}
		/// <summary>
		///		Creates a new empty AgentDescriptionCollection with a certain field capacity and extension capacity.
		/// </summary>
		/// <param name="initialDimension">
		///		The initial dimension of the collection.
		///	</param>
		/// <param name="incFactor">
		///		The incremental factor to use when growing the collection.
		///	</param>
		public DFAgentDescriptionCollection(int initialDimension, int incFactor)
		{
			if (initialDimension > 0)
				items = new DFAgentDescription[initialDimension];
			else
				items = new DFAgentDescription[InitialDimension];
			if (incFactor > 0)
				this.incFactor = incFactor;
			index = -1;
		}
        #endregion        
        #region Interfaces Implementation
        #region ICollection Members
		/// <summary>
		///		Gets the number of agent descriptions in the collection.
		/// </summary>
		public int Count
		{
			get {return size;}
		}
		public bool IsSynchronized
		{
			get {return false;}
		}
		public object SyncRoot
		{
			// The collection itself is the lock object, and the yellow pages server locks on it
			// directly.
			get {return this;}
		}
		public void CopyTo(Array array, int index)
		{
			if (array == null) throw new ArgumentNullException("array", "the argument cannot be null");
			if (index < 0) throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");
			if (array.Length <= index) throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");
			// The target needs room for every item from index on: 3 items copied at index 8 need a
			// length of at least 11.
			if (array.Length < index + size) throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
			if (array.Rank != 1) throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");
			
			for (int i = 0; i < size; i++)
				array.SetValue(items[i], index + i);
		}
        #endregion
        #region IEnumerable Members
		public IEnumerator GetEnumerator()
		{
			// foreach uses this enumerator over the first size slots of the current array, not the
			// collection's own cursor, so it does not move Current.
			return ((IEnumerable)new ArraySegment<DFAgentDescription>(items, 0, size)).GetEnumerator();
		}
        #endregion
        #region IEnumerator Members
		public object Current
		{
			get
			{
				// Outside the valid range Current returns null instead of throwing.
				if (index < size && index > -1)
					return items[index];
				else
					return null;
			}
		}
		public void Reset()
		{
			index = -1;		
		}
		public bool MoveNext()
		{
			index++;
			return (index < size);
		}
        #endregion        
        #endregion        
        #region Indexer

		/// <summary>
		///		Gets or sets an AgentDescription at a certain index in the collection.
		/// </summary>
		/// <param name="index">
		///		the index of the AgentDescription in the collection
		///	</param>
		public DFAgentDescription this[int index]
		{
			get
			{
				// Only the upper bound is checked here; a negative index fails in the array access
				// itself.
				if (index >= size)
					throw new IndexOutOfRangeException(String.Format("index {0} is greater or equal than the collection Size [{1}]",index, size));
				return items[index];
			}
			set
			{
				if (index >= size)
					throw new IndexOutOfRangeException(String.Format("index {0} is greater or equal than the collection Size [{1}]",index, size));
				if (value == null)
					throw new NullReferenceException("Cannot insert a null item into the collection");
				items[index] = value;
			}
		}

#endregion
        // Methods
		#region Methods
		/// <summary>
		///		Adds an AgentDescription to the AgentDescriptionCollection.
		/// </summary>
		/// <param name="item">
		///     the <see cref="AgentDescription"/> item to add.
		///	</param>
		public void Add(DFAgentDescription item)
		{
			if (item == null)
				throw new ArgumentNullException("item","cannot Add a null item");
			if (size < items.Length)
				items[size++] = item;
			else
			{
				// need to grow the array
				int i = 0;
				// New capacity is size times the factor, but at least size + 1: 10 items with
				// factor 2 grow to 20, and with factor 1 to 11.
				DFAgentDescription[] newItems = new DFAgentDescription[Math.Max(size * incFactor, size + 1)];
				for (; i < size; i++)
					newItems[i] = items[i];
				newItems[i] = item;
				size = i + 1;
				items = newItems;
			}
		}
		/// <summary>
		///		Removes a certain AgentDescription from the collection.
		/// </summary>
		/// <param name="item">
		///		the AgentDescription to remove.
		/// </param>
		public void Remove(DFAgentDescription item)
		{
			if (item != null)
			{
				int index = size;
				int newSize = size;
				for (int i = 0; i < size; i++)
				{
					// Only the first reference-equal occurrence is removed, and every later item
					// shifts left one place so order is kept: removing b from [a, b, c] leaves [a,
					// c].
					if (items[i] == item && index == size)
					{
						index = i;
						newSize--;
					}
					if (index < i)
					{
						items[index++] = items[i];
					}
				}
				size = newSize;
			}
		}
		/// <summary>
		///		Removes an agent description from the collection using the agent AID.
		/// </summary>
		/// <param name="aid">
		///		the aid of the ASDescription to remove.
		/// </param>
		public void Remove(AID aid)
		{
			if (aid != null)
			{
				int index = size;
				int newSize = size;
				int i = 0;
				// A match sets index to i, which ends this loop, so only the first description
				// with an equal AID is removed.
				for (; i < index; i++)
				{
					if (items[i].Aid.Equals(aid))
					{
						index = i;
						newSize--;
					}
			
				}
				// Fills the void spot left by the removed item
				for (i = index + 1; i < size; i++)
				{
					items[i - 1] = items[i];
				}
				// With no match, index stays at size, nothing shifts and size is unchanged.
				size = newSize;
			}

		}
		/// <summary>
		///		Removes all the agent description from the collection.
		/// </summary>
		public void RemoveAll()
		{
			for (int i = 0; i < size; i++)
			{
				// Slots are cleared so the array keeps no references to removed descriptions.
				items[i] = null;
			}
			size = 0;
			index = 0;
		}
		/// <summary>
		///		Indicates if an agent decription is contained in the collection.
		/// </summary>
		/// <param name="item">
		///		the agent description seeked.
		/// </param>
		/// <returns>
		///		true if the item is contained in the collection.
		///	</returns>
		public bool Contains(DFAgentDescription item)
		{
			// Membership is by reference: a separate description with the same AID is not found.
			return (IndexOf(item) != -1);
		}
		/// <summary>
		/// Retrive the index of a certain agent description identified by its aid in the collection.
		/// </summary>
		/// <param name="item">
		///		the aid of the agent description searched.
		/// </param>
		/// <returns>
		///		the index if the agent description in the collection, -1 otherwise.
		///	</returns>
		public int IndexOf(AID item)
		{
			int ret = -1;
			if (item != null)
			{
				for (int i = 0; i < size; i++)
					if (items[i].Aid.Equals(item))
					{
						// The reference search finds this same slot, so the result is i.
						ret = IndexOf(items[i]);
						break;
					}
			}
			return ret;
			
		}

		/// <summary>
		/// Retrive the index of a certain agent description in the collection.
		/// </summary>
		/// <param name="item">
		///		the agent description searched.
		/// </param>
		/// <returns>
		///		the index if the agent description in the collection, -1 otherwise.
		///	</returns>
		public int IndexOf(DFAgentDescription item)
		{
			int ret = -1;
			// The loop stops at the first reference-equal item.
			for (int i = 0; i < size && ret == -1; i++)
				if (items[i] == item)
					ret = i;
			return ret;
		}

        #endregion        
		
	}
}
