using System;
using System.Collections;

using AgentService.Agent;



namespace AgentService.Agent.Behaviour
{
	/// <summary>
	/// A growable array of behaviours which, unlike AgentCollection, accepts the same behaviour
	/// twice. Only the first Count slots are live, and the collection is its own cursor through
	/// Current, MoveNext and Reset.
	/// </summary>
	[Serializable]
	public class BehaviourCollection : ICollection, IEnumerator
	{
		#region Consts

		private static readonly Int32 InitialDimension = 10;

		#endregion Consts
		
		
		#region Private fields

		private Behaviour[]	items;

		private Int32 incFactor = 2;

		private Int32 size = 0;

		private Int32 index = 0;

		#endregion Private fields

		
		#region Constructors

		/// <summary>
		/// Constructor of Collection. It initializes the size of the inner "array" with the default 
		/// values
		/// </summary>
		public BehaviourCollection() 
		{
			items = new Behaviour[InitialDimension];
			// The cursor starts before the first element.
			index = -1;
		}

		/// <summary>
		/// Constructor of Collection. It initializes the size of the inner "array" with a value passed by
		/// the client
		/// </summary>
		public BehaviourCollection(Int32 initialDimension) 
		{ 
			// A zero or negative dimension falls back to the default of 10.
			if(initialDimension > 0)
				items = new Behaviour[initialDimension];
			else
				items = new Behaviour[InitialDimension];
			index = -1;
		}

		/// <summary>
		/// Constructor of Collection. It initializes the size of the inner "array" and the increment
		/// factor for the automatic stretch with values passed by the client
		/// </summary>
		public BehaviourCollection(Int32 initialDimension, Int32 incFactor) 
		{ 
			if(initialDimension > 0)
				items = new Behaviour[initialDimension];
			else
				items = new Behaviour[InitialDimension];

			if(incFactor > 0)
				this.incFactor = incFactor;
			index = -1;

		}

		#endregion Constructors
		
		

		
		#region Public properties

		/// <summary>
		/// This property returns the size of the collection, that is, the number of elements 
		/// actually saved in the container
		/// </summary>
		public Int32 Count
		{
			get { return size; }
		}
	
	
		/// <summary>
		/// This property indicates if the operations on the collection are synchronized
		/// </summary>
		public Boolean IsSynchronized
		{
			get { return false; }
		}
	
		/// <summary>
		/// This property is useful to synchronize operations in a multi-thread program. It returns a
		/// reference of the object to block during the operations
		/// </summary>
		public Object SyncRoot
		{
			get { return this; }
		}


		#endregion Public properties
		
		#region Collections operations

		/// <summary>
		/// This method allow to copy the collection's contents in an array passed by the client,
		/// starting from the position specified as index
		/// </summary>
		public void CopyTo(Array array, Int32 index) 
		{
		
			if(array==null) 
				throw new ArgumentNullException("array", "the argument cannot be null"); 
		
			if(index< 0)
				throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");

			if(array.Length <= index)
				throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");

			// The whole content must fit from index onward: 3 behaviours at index 8 need an array
			// of at least 11.
			if(array.Length < (index+size)) 
				throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
			
			if (array.Rank != 1) 
				throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");

			for(int i=0; i<size; i++) 
				array.SetValue(items[i], index+i);
		
		}

		/// <summary>
		/// This method is related to Enumerators. It returns a reference to a generic enumerator
		/// to iterate on the components of the collections via their indexes, generally in the 
		/// foreach format
		/// </summary>
		public IEnumerator GetEnumerator()  
		{ 
			// Only the first size slots are enumerated; the collection's own cursor is not moved.
			return ((IEnumerable)new ArraySegment<Behaviour>(items, 0, size)).GetEnumerator();
		}

		public Object Current
		{
			get 
			{ 
				if(index<size && index > -1)
					return items[index];
				else
					return null;
			}
		}

		public void Reset()
		{
			index = -1;
		}

		public Boolean MoveNext()
		{
			index++;	
			return (index<size);
		}

		/// <summary>
		/// This method inserts an element in the collection's first free position. If necessary, the
		/// method automatically stretches the array by the increment factor
		/// </summary>
		public void Add(Behaviour item)
		{
			if (item == null) throw new ArgumentNullException("item", "cannot Add a null item");
			if(size < items.Length)
				items[size++] = item;
			else 
			{        
				Int32 i;
				// The new length is at least size + 1: 10 items with factor 2 give 20 slots, and
				// with factor 1 they give 11.
				Behaviour[] itemsAux = new Behaviour[Math.Max(size * incFactor, size + 1)];
				for(i = 0; i < size; i++)
					itemsAux[i] = items[i];
				itemsAux[i]=item;
				size=i+1;
				items=itemsAux;
			}
		}
		

		/// <summary>
		/// This method make a search for the element to be removed starting from the beginning of the
		/// collection until the element is reach (if the element exist). Then the method compact the
		/// container by shifting the following elements back by one position
		/// </summary>
		public void Remove(Behaviour item)
		{
			
			if(item!=null)
			{
				// sostIndex is the first slot holding item; while it equals size, nothing has been
				// found. After that slot, later elements shift one place left. Removing B from
				// [A,B,B,C] gives [A,B,C], because only the first occurrence goes.
				Int32 sostIndex=size, newSize=size;
				
				for(Int32 i=0; i<size; i++)
				{
					if(items[i]==item && sostIndex==size)
					{
						sostIndex = i;
						newSize--;
					}

					if (sostIndex < i)
						items[sostIndex++] = items[i];
				}

				size=newSize;
			}
		
		}


		public void RemoveAll()
		{
			// Clearing the slots drops the references, so the behaviours can be collected. The
			// cursor is reset as well.
			for(Int32 i=0; i < size; i++)
			{
				items[i] = null;
			}
			size = 0;
			index = -1;
		}

		public Boolean Contains(Behaviour item)
		{
			return (IndexOf(item) != -1);
		}

		public Int32 IndexOf(Behaviour item)
		{
			Int32 idx = -1;

			// The search stops at the first reference-equal match.
			for(Int32 i=0; i<size && idx==-1; i++)
				if(items[i]==item)
					idx=i;

			return idx;
		}


		public Behaviour this[Int32 index] 
		{
			get 
			{ 
				// Only the upper bound is checked; a negative index is caught by the array's own
				// bounds check.
				if(index >= size)
					throw new IndexOutOfRangeException(String.Format("index {0} is greater or equal than the collection Size [{1}]",index, size));
				return items[index];
			}
			set 
			{ 
				if(index >= size)
					throw new IndexOutOfRangeException(String.Format("index {0} is greater or equal than the collection Size [{1}]",index, size));
				if (value == null) throw new NullReferenceException("Cannot insert a null item into the collection");
				items[index] = value;
			}
		}

		#endregion Collections operations
	}
}
