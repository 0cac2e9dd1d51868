using System;
using System.Collections;
using AgentService.Platform.AMS;

namespace AgentService.Agent
{
    /// <summary>
    /// A simple collection of IAgent
    /// </summary>
	public class AgentCollection : ICollection, IEnumerator
	{
		private static readonly int InitialDimension = 10;
		
		private IAgent[] items;
		private int incFactor = 2;
		private int size = 0;
		private int index = 0;  
		
		
        /// <summary>
        /// Creates a new AgentCollection with no elements
        /// </summary>
		public AgentCollection()
		{
			this.items = new IAgent[InitialDimension];
			// The cursor starts before the first element, so the first MoveNext lands on index 0.
			this.index = -1;
		}
		
        /// <summary>
        /// Creates a new AgentCollection with no elements and the specified inintial dimension
        /// </summary>
        /// <param name="initialDimension">the initial dimension</param>
		public AgentCollection(int initialDimension)
		{
			// A zero or negative dimension falls back to the default of 10 rather than throwing.
			if (initialDimension > 0) 
            {
				this.items = new IAgent[initialDimension];
			} 
            else 
            {
				this.items = new IAgent[InitialDimension];
			}
			this.index = -1;
		}

        /// <summary>
        /// Creates a new AgentCollection with no elements, the specified inintial dimension and the specified increment factor
        /// </summary>
        /// <param name="initialDimension">the initial dimension</param>
        /// <param name="incFactor">the increment factor</param>
		public AgentCollection(int initialDimension, int incFactor)
		{
			if (initialDimension > 0) 
            {
				this.items = new IAgent[initialDimension];
			} 
            else 
            {
				this.items = new IAgent[InitialDimension];
			}
			// A zero or negative factor keeps the default of 2.
			if (incFactor > 0) 
            {
				this.incFactor = incFactor;
			}
			this.index = -1;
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
		///  is the collection synchronized, AgentCollection is not synchronized.
		/// </summary>
		public bool IsSynchronized 
        {
			get 
            {
				return false;
			}
		}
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
			if (array.Length <= index) throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");
			// The whole content must fit from index onward: copying 3 agents at index 8 needs an
			// array of at least 11. An index equal to the array length is refused even when the
			// collection is empty.
			if (array.Length < index + this.size) throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
			if (array.Rank != 1) throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");
			
			for (int i = 0; i < this.size; i++) array.SetValue(this.items[i], index + i);
		}

		//returns the iterator
		public IEnumerator GetEnumerator() 
        {
			// Only the first size slots are enumerated, so spare capacity never yields nulls. This
			// enumerator is separate from the collection's own cursor.
			return ((IEnumerable)new ArraySegment<IAgent>(this.items, 0, this.size)).GetEnumerator();
		}
		
		//IEnumerator methods
		public Object Current 
        {
			get 
            {
				// Outside the valid range, Current yields null instead of throwing.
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
			return this.index < this.size;
		}
		//end of IEnumerator methods
		
		//Agent methods

        /// <summary>
        /// Adds a Agent to the collection
        /// </summary>
        /// <param name="item">the Agent to Add</param>
		public void Add(IAgent item) 
        {
			if (item == null) throw new ArgumentNullException("item", "cannot Add a null item");
			// The AID check runs before anything changes, so a rejected agent leaves the
			// collection as it was.
			for(int i = 0 ; i < this.size; i++) {
				IAgent ag = this.items[i];
				if(ag.AID.Equals(item.AID)) {
					throw new AgentException("there is an agent with the same AID in the collection");
				}
			}
			if (this.size >= this.items.Length) 
            {
				// The new length is at least one more than the old one, so a factor of 1 still
				// grows the array. With 10 items, a factor of 2 gives 20 slots and a factor of 1
				// gives 11.
				int i;
				//creates a new dimension array, copies the references in the old 1 and releases the latter
				IAgent[] newItems = new IAgent[Math.Max(this.size * this.incFactor, this.size + 1)];
			
				for (i = 0; i < this.size; i++) {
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
        /// <param name="item">the Agent to Remove</param>
		public void Remove(IAgent item) 
        {
			if (item != null) 
            {
				// nullIndex marks the first slot holding item; while it equals size, no match has
				// been found yet. Removing B from [A,B,C,D] sets nullIndex to 1, then copies C
				// into slot 1 and D into slot 2, leaving [A,C,D] with size 3. Only the first
				// reference-equal occurrence is removed. A missing or null item changes nothing.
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
        /// Checks if a particular Agent is in the collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true if the item is into the collection, false otherwise</returns>
		public bool Contains(IAgent item) 
        {
			return (this.IndexOf(item) != -1);
		}

        /// <summary>
        /// Gets the index of a particular element in the collection
        /// </summary>
        /// <param name="item">the element to find the index of</param>
        /// <returns>the index of the element in the collection, -1 if the item is not present</returns>
		public int IndexOf(IAgent item) 
        {
			int i = -1;
			for (int index = 0; index < this.size; index++) 
            {
                // Comparison is by reference. The loop does not stop early, so if a reference is
                // repeated, the last index is returned.
                if (this.items[index] == item) i = index;
            }
			return i;
		}

        public int IndexOf(AID item)
        {
            int i = -1;
            for (int index = 0; index < this.size; index++)
            {
                if (this.items[index].AID.Equals(item)) i = index;
            }
            return i;
        }

	    #region Properties
	    public IAgent this[int index] 
        {
			get 
            {
				// Only the upper bound is checked here. A negative index is left to the array's
				// own bounds check, which also throws IndexOutOfRangeException.
				if (index >= this.size) throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]",index, this.size)); 
				return this.items[index];
			}
			set 
            {
				if (index >= this.size) throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]",index, this.size)); 
				if (value == null) throw new NullReferenceException("Cannot insert a null item into the collection");
				this.items[index] = value;
			}
		}
	    #endregion
    } // AgentCollection
}
