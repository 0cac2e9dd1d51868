using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace AgentService.Platform.Modules
{
	/// <summary>
	/// Classes that represent information that a platform module 
	/// must carry with it when starting up
	/// </summary>
	[Serializable]
	public abstract class InstallationInfo
	{
		/// <summary>
		/// Each module derives its own installation info. The platform stores it in the install
		/// repository and keeps the returned key in ModuleInfo.Key, which is how uninstall finds it
		/// again.
		/// </summary>
		protected InstallationInfo() {}
	}


	/// <summary>
	/// A collection class that stores User's defined modules
	/// </summary>
	[Serializable]
	public class IPlatformModuleCollection: ICollection, IEnumerator, IEnumerable
	{	
#region Privates  ---------------------------------------------------------------
		
		/// <summary>
		/// Constant that represents the initial dimension of the collection
		/// </summary>
		private const int InitialDimension = 10;
		/// <summary>
		/// Only items[0..size) hold modules. Later slots are spare capacity.
		/// </summary>
		private IPlatformModule[] items;
		/// <summary>
		/// Growth multiplier that Add uses when the array is full. The constructors accept only
		/// positive values.
		/// </summary>
		private int	incFactor = 2;
		private int size = 0;
		/// <summary>
		/// Cursor for the Reset/MoveNext/Current members, where -1 means before the first element.
		/// GetEnumerator does not use it, so a foreach is independent of this cursor.
		/// </summary>
		private int index = 0;

#endregion
		
#region Constructor -------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		public IPlatformModuleCollection()
		{
			// Start before the first element, as IEnumerator requires until MoveNext is called.
			items = new IPlatformModule[InitialDimension];		
			index = -1;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="initialDimension">it's the initial dimension of the collection</param>
		public IPlatformModuleCollection(int initialDimension)
		{
			// A zero or negative dimension falls back to the default capacity of 10.
			if (initialDimension > 0)
			{
				items = new IPlatformModule[initialDimension];							
			}
			else
			{
				items = new IPlatformModule[InitialDimension];												
			}
			index = -1;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="initialDimension">it's the initial dimension of the collection</param>
		/// <param name="incFactor">it's the value that will be used to increase the collection</param>
		public IPlatformModuleCollection(int initialDimension, int incFactor)
		{
			if (initialDimension > 0)
			{
				items = new IPlatformModule[initialDimension];							
			}
			else
			{
				items = new IPlatformModule[InitialDimension];												
			}
			// A non-positive factor is ignored and the default of 2 is kept.
			if (incFactor > 0)
			{
				this.incFactor = incFactor;
			}
			index = -1;
		}

#endregion
		
#region ICollection Members--------------------------------------------
		
		/// <summary>
		/// Get the collection's dimension
		/// </summary>
		public int Count { get { return size; } }
			
		/// <summary>
		/// See System.Collections.ICollection.IsSynchronized
		/// </summary>
		public bool IsSynchronized 
		{ 
			get 
			{ 
				return false; 
			} 
		}
		
		/// <summary>
		/// See System.Collections.ICollection.SyncRoot
		/// </summary>
		public object SyncRoot 
		{ 
			get
			{ 
				return this; 
			} 
		}
		
		/// <summary>
		/// Copy the collection in an array (starting from the index passed)
		/// </summary>
		/// <param name="array">array[]</param>
		/// <param name="index">index</param>
		public void CopyTo(Array array, int index)
		{
			if (array == null)
				throw new ArgumentNullException("array", "the argument cannot be null");
			
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");
			
			// An index at or past the end is rejected even when the collection is empty and
			// nothing would be copied.
			if (array.Length <= index)
				throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");
			
			// There must be room for all size items from index on. For example, a 5-slot array
			// from index 2 with 4 items needs 6 slots and is rejected.
			if (array.Length < (index + size))
				throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
			
			if (array.Rank > 1)
				throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");
			
			for (int i = 0; i < size; i++)
				array.SetValue(items[i], (index + i));
		}

		/// <summary>
		/// See System.Collections.ICollection.GetEnumerator
		/// </summary>
		/// <returns>System.Collections.ICollection.GetEnumerator</returns>
		public IEnumerator GetEnumerator()
		{
			// Enumerates a view over the first size slots only, so spare capacity never appears as
			// nulls.
			return ((IEnumerable)new ArraySegment<IPlatformModule>(items, 0, size)).GetEnumerator();
		}
	
#endregion

#region IEnumerator Members--------------------------------------------
		
		/// <summary>
		/// Get the element in the current index
		/// </summary>
		public object Current
		{
			get 
			{
				// Before the first MoveNext, or after the end, this returns null instead of
				// throwing.
				if (index < size && index > -1)
					return items[index]; 
				
				return null;
			}
		}

		/// <summary>
		/// See System.Collections.IEnumerator.Reset
		/// </summary>
		public void Reset()
		{
			index = -1;
		}

		/// <summary>
		/// See System.Collections.IEnumerator.MoveNext
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
			index++;
			// Each call past the end keeps increasing index. Current stays null then because of
			// its range check.
			return (index < size);
		}


#endregion
		
#region Other Methods on the collection---------------------------------
			
		/// <summary>
		/// Adds an IPlatformModule to the collection
		/// </summary>
		/// <param name="item">IPlatformModule</param>
		public void Add(IPlatformModule item)
		{
			if (item == null)
				throw new ArgumentNullException("item", "cannot Add a null item");

			// When full, the array grows to size*incFactor, but at least size+1 so that a factor
			// of 1 still makes room. For example, 10 items with factor 2 give 20 slots.
			if (size >= items.Length)
			{
				int	i;
				IPlatformModule[]	t = new IPlatformModule[Math.Max(size * incFactor, size + 1)];
				
				for (i = 0; i < size; i++)
					t[i] = items[i];
				
				// After the copy loop i equals size, so the new item lands right after the old
				// ones.
				t[i] = item;
				size = i + 1;
				items = t;
			}
			else
			{
				items[size++] = item;
			}
		}
		
		/// <summary> 
		/// Remove an IPlatformModule from the collection
		/// </summary>
		/// <param name="item">IPlatformModule</param>
		public void Remove(IPlatformModule item)
		{
			// A null item is ignored without an exception, unlike in Add.
			if (item != null)
			{
				// deleted stays equal to size until the first match. Only the first entry equal by
				// reference is removed.
				int	deleted = size, newSize = size;
				for(int i = 0; i < size; i++)
				{
					if(items[i] == item && deleted == size)
					{
						deleted = i;
						newSize--;
					}
		
					// After the match, each later element is copied one slot to the left. For
					// example, removing B from [A,B,C] leaves [A,C].
					if(deleted < i)items[deleted++] = items[i];
				}

				if(size > newSize)
				{
					// The last slot now holds a duplicate. Clearing it drops the extra reference.
					items[size - 1] = null;
				}
				size = newSize;
			}
		}
		
		/// <summary>
		/// Remove all the entries in the collection
		/// </summary>
		public void Clear()
		{
			// Clearing returns to the default capacity of 10, whatever dimension the constructor
			// was given.
			items = null;
			items = new IPlatformModule[InitialDimension];
			size = 0;
		}
		
		/// <summary>
		/// check if the item is presents in the collection
		/// </summary>
		/// <param name="item">IPlatformModule</param>
		/// <returns></returns>
		public bool Contains(IPlatformModule item)
		{
			return (IndexOf(item) == -1) ? false : true;
		}
		
		/// <summary>
		/// get the index of the item in the collection
		/// </summary>
		/// <param name="item">IPlatformModule</param>
		/// <returns>index</returns>
		public int IndexOf(IPlatformModule item)
		{
			// Returns the first match by reference, or -1 when there is none. Null is never found
			// because Add and the setter refuse null.
			int ret = -1;
			
			for (int i = 0 ; i < size && ret == -1 ; i++)
				if (items[i] == item)
					ret = i;
				
			return ret;
		}

		/// <summary>
		/// Gets or sets the IPlatformModule at the specified index
		/// </summary>
		public IPlatformModule this[int index]
		{
			
			get 
			{ 
				// Only the upper bound is checked here. A negative index fails in the array access
				// itself.
				if (index >= size)
					throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));										
				
				return items[index]; 
			}

			set 
			{ 
				if (index >= size)
					throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));										
				
				// Refusing null keeps every slot below size non-null, as Add does.
				if (value == null)
					throw new NullReferenceException("Cannot insert a null item into the collection");
				
				items[index] = value; 
			}
		}

		/// <summary>
		/// Appends the items in the entries collection to the end of the current collection.
		/// </summary>
		/// <param name="entries"></param>
		public void	AddAll(IPlatformModuleCollection entries)
		{
			// When capacity is short, the array grows to exactly size plus the added count, with
			// no spare room. For example, 8 of 10 slots used plus 5 entries gives a 13-slot array.
			int	i, j = entries.size;
			int	n = size + j;
			if (items.Length - size < j)
			{
				IPlatformModule[] t = new IPlatformModule[n];
				for (i = 0; i < size; i++)
				{
					t[i] = items[i];
				}
				items = t;
			}
			for (i = size; i < n; i++)
			{
				items[i] = entries.items[i - size];
			}
			size = n;
		}

#endregion
	}
}
