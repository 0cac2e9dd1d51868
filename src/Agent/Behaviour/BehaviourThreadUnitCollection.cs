using System;
using System.Collections;

namespace AgentService.Agent.Behaviour
{
	/// <summary>
	/// A simple collection of BehaviourThreadUnit
	/// </summary>
	[Serializable]
	public class BehaviourThreadUnitCollection : ICollection, IEnumerator
	{
		/// <summary>
		/// The default number of slots when no valid size is given.
		/// </summary>
		private static readonly int InitialDimension = 10;
		
		private BehaviourThreadUnit[] items;
		private int incFactor = 2;
		private int size = 0;
		/// <summary>
		/// Every constructor sets this to -1 before use.
		/// </summary>
		private int index = 0;  
		
		
        /// <summary>
        /// Creates a new BehaviourThreadUnitCollection with no elements
        /// </summary>
		public BehaviourThreadUnitCollection()
		{
			items = new BehaviourThreadUnit[InitialDimension];
			// The collection's own MoveNext and Current start before the first element;
			// GetEnumerator does not use this index.
			index = -1;
		}
		
        /// <summary>
        /// Creates a new BehaviourThreadUnitCollection with no elements and the specified inintial dimension
        /// </summary>
        /// <param name="initialDimension">the initial dimension</param>
		public BehaviourThreadUnitCollection(int initialDimension)
		{
			// A size of zero or less falls back to 10 slots.
			if (initialDimension > 0) 
            {
				items = new BehaviourThreadUnit[initialDimension];
			} 
            else 
            {
				items = new BehaviourThreadUnit[InitialDimension];
			}
			index = -1;
		}

        /// <summary>
        /// Creates a new BehaviourThreadUnitCollection with no elements, the specified inintial dimension and the specified increment factor
        /// </summary>
        /// <param name="initialDimension">the initial dimension</param>
        /// <param name="incFactor">the increment factor</param>
		public BehaviourThreadUnitCollection(int initialDimension, int incFactor)
		{
			if (initialDimension > 0) 
            {
				items = new BehaviourThreadUnit[initialDimension];
			} 
            else 
            {
				items = new BehaviourThreadUnit[InitialDimension];
			}
			// A factor of zero or less keeps the default of 2.
			if (incFactor > 0) 
            {
				this.incFactor = incFactor;
			}
			index = -1;
		}

        /// <summary>
        /// Gets the number of elements wheighting the null ones
        /// </summary>
		public int Count 
        {
			get 
            {
				return this.size;
			}
		}
		
        /// <summary>
        /// Gets the value indicating whether the implementation of the array
        /// is synchronized
        /// </summary>
		public bool IsSynchronized 
        {
			get 
            {
				return false;
			}
		}
		/// <summary>
		/// The collection itself, since it takes no lock of its own; callers that share it must
		/// lock on it themselves.
		/// </summary>
		public object SyncRoot 
        {
			get 
            {
				return this;
			}
		}

		//Copies the elements of the ICollection to an Array, starting at a particular Array index.
		public void CopyTo(Array array, int index) 
        {
			if (array == null) throw new ArgumentNullException("array", "the argument cannot be null");
			if (index < 0) throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");
			// This also throws when the collection is empty and index equals array.Length.
			if (array.Length <= index) throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");
			// For example, an array of length 8 with index 5 and 4 units needs 9 slots, so this
			// throws.
			if (array.Length < index + this.size) throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
			if (array.Rank != 1) throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");
			
			for (int i = 0; i < this.size; i++) array.SetValue(this.items[i], index + i);
		}

		//returns the iterator
		public IEnumerator GetEnumerator() 
        {
			// The enumerator sees the array and size as they are now. Later adds are not seen, and
			// a growth leaves it on the old array.
			return ((IEnumerable)new ArraySegment<BehaviourThreadUnit>(this.items, 0, this.size)).GetEnumerator();
		}
		
		//IEnumerator methods
		public Object Current 
        {
			get 
            {
				if (this.index < this.size && this.index > -1) return this.items[this.index];
				return null;
			}
		}
		public void Reset() 
        {
			this.index = -1;
		}
		public bool MoveNext() 
        {
			this.index++;
			// Past the end, index keeps growing while this returns false, and Current returns
			// null.
			return this.index < this.size;
		}

        /// <summary>
        /// Adds a BehaviourThreadUnit to the collection
        /// </summary>
        /// <param name="item">the BehaviourThreadUnit to Add</param>
		public void Add(BehaviourThreadUnit item) 
        {
			if (item == null) throw new ArgumentNullException("item", "cannot Add a null item");
			if (this.size >= this.items.Length) 
            {
				int i;
				//creates a new dimension array, copies the references in the old 1 and releases the latter
				BehaviourThreadUnit[] newItems = new BehaviourThreadUnit[Math.Max(this.size * this.incFactor, this.size + 1)];
			
				for (i = 0; i < this.size; i++) 
                {
                    newItems[i] = this.items[i];
				}
				newItems[i] = item;
				this.size = i + 1;
				this.items = newItems;
			}
            else
            {
                // there still is available space in the array
                this.items[this.size++] = item; 
            }
		}

        /// <summary>
        /// Removes an element in the collection, eliminating the null items
        /// </summary>
        /// <param name="item">the BehaviourThreadUnit to Remove</param>
		public void Remove(BehaviourThreadUnit item) 
        {
			if (item != null) 
            {
				// nullIndex == size means no match yet. After the first match, each later unit
				// shifts down one slot. Only the first match goes, by reference, and no match
				// leaves size unchanged.
				int nullIndex = this.size;
				int aSize = this.size;
				
				for (int i = 0; i < this.size; i++) 
                {
					if ((this.items[i] == item) && (nullIndex == this.size)) 
                    {
						nullIndex = i;
						aSize--;
					}
					if (nullIndex < i) 
                    {
						this.items[nullIndex++] = this.items[i];
					}
				}
				this.size = aSize;
			}
		}

        /// <summary>
        /// Checks if a particular BehaviourThreadUnit is in the collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true if the item is into the collection, false otherwise</returns>
		public bool Contains(BehaviourThreadUnit item) 
        {
			return (this.IndexOf(item) != -1);
		}

        /// <summary>
        /// Gets the index of a particular element in the collection
        /// </summary>
        /// <param name="item">the element to find the index of</param>
        /// <returns>the index of the element in the collection, -1 if the item is not present</returns>
		public int IndexOf(BehaviourThreadUnit item) 
        {
			int i = -1;
			// Comparison is by reference; null is never found because Add rejects null.
			for (int index = 0; index < this.size && i == -1; index++) if (this.items[index] == item) i = index;
			return i;
		}
	} // BehaviourThreadUnitCollection
}
