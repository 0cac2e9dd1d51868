using System;
using System.Collections;
using System.Xml.Serialization;

namespace AgentService.Agent.Behaviour
{
	#region BehaviourScheduleUnitCollection
	/// <summary>
	/// Define a collection of BehaviourScheduleUnit
	/// </summary>
	[Serializable()]
	public class BehaviourScheduleUnitCollection : ICollection, IEnumerator, IEnumerable
	{
		#region Constructors

		/// <summary>
		/// Initialize a new instance of BehaviourScheduleUnitCollection
		/// </summary>
		public BehaviourScheduleUnitCollection()
		{
			//
			// Set the initial dimension of the collection
			//
			items = new BehaviourScheduleUnit[InitialDimension];
			// The collection's own MoveNext and Current start before the first element;
			// GetEnumerator does not use this index.
			index = -1;
		}

		/// <summary>
		/// Initialize a new instance of BehaviourScheduleUnitCollection
		/// </summary>
		public BehaviourScheduleUnitCollection(int initialDimension)
		{
			// A size of zero or less falls back to 10 slots.
			if (initialDimension > 0)
			{
				items = new BehaviourScheduleUnit[initialDimension];
			}
			else
			{
				items = new BehaviourScheduleUnit[InitialDimension];
			}

			index = -1;
		}

		/// <summary>
		/// Initialize a new instance of BehaviourScheduleUnitCollection
		/// </summary>
		public BehaviourScheduleUnitCollection(int initialDimension, int incFactor)
		{
			if (initialDimension > 0)
			{
				items = new BehaviourScheduleUnit[initialDimension];
			}
			else
			{
				items = new BehaviourScheduleUnit[InitialDimension];
			}

			// A factor of zero or less keeps the default of 2.
			if (incFactor > 0)
			{
				this.incFactor = incFactor;
			}

			index = -1;
		}
		#endregion

		/// <summary>
		/// The dimension of the collection
		/// </summary>
		public int Count
		{
			get { return size; }
		}

		/// <summary>
		/// Specify if this collection is syncronized or not
		/// </summary>
		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// The object used to synchronize access to the collection (always null)
		/// </summary>
		public object SyncRoot
		{
			// Returns the collection itself, since the collection takes no lock of its own.
			get { return this; }
		}

		/// <summary>
		/// Copy the elements from this to the specified array starting at the specified index
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			if (array == null)
				throw new ArgumentNullException("array", "the argument cannot be null");
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");
			// This also throws when the collection is empty and index equals array.Length.
			if (array.Length <= index)
				throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");
			// For example, an array of length 10 with index 7 and 4 units needs 11 slots, so this
			// throws.
			if (array.Length < (index + size))
				throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
			// Rank is checked after the length checks; for a multi-dimensional array, Length
			// counts all of its elements.
			if (array.Rank != 1)
				throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");

			for (int i = 0; i < size; i++)
				array.SetValue(items[i], index + i);
		}

		/// <summary>
		/// Get the enumerator of the actual collection
		/// </summary>
		/// <returns>The IEnumerator to enumerate this collection</returns>
		public IEnumerator GetEnumerator()
		{
			// The enumerator sees the array and size as they are now. Later adds are not seen, a
			// growth leaves it on the old array, and removals shift elements under it without an
			// error.
			return ((IEnumerable)new ArraySegment<BehaviourScheduleUnit>(items, 0, size)).GetEnumerator();
		}


		/// <summary>
		/// Get the current element in the collection
		/// </summary>
		public object Current
		{
			get
			{
				if (index < size && index > -1)
					return items[index];
				else
					return null;
			}
		}

		/// <summary>
		/// Reset the pointer of the enumerator
		/// </summary>
		public void Reset()
		{
			index = -1;
		}

		/// <summary>
		/// Go to the next element
		/// </summary>
		/// <returns>a Boolean corresponding to the success of the operation</returns>
		public bool MoveNext()
		{
			index++;

			// Past the end, index keeps growing while this returns false, and Current returns
			// null.
			return (index < size);
		}

		/// <summary>
		/// Add the given element BehaviourScheduleUnit to this collection
		/// </summary>
		/// <param name="item">The item to add</param>
		public void Add(BehaviourScheduleUnit item)
		{
			if (item == null)
				throw new ArgumentNullException("item", "cannot Add a null item");

			if (size >= items.Length)
			{
				int i = 0;
				// With the default factor, a full 10-slot array grows to 20. With a factor of 1,
				// Max still adds one slot.
				BehaviourScheduleUnit[] buffer = new BehaviourScheduleUnit[Math.Max(size * incFactor, size + 1)];

				for (; i < size; i++)
					buffer[i] = items[i];

				buffer[i] = item;
				size = i + 1;

				items = buffer;
			}
			else
			{
				items[size++] = item;
			}
		}

		/// <summary>
		/// Remove the first occurence of the specified item
		/// </summary>
		/// <param name="item">The BehaviourScheduleUnit to remove</param>
		public void Remove(BehaviourScheduleUnit item)
		{
			if (item == null)
				return;

			// index == size means no match yet. After the first match, each later unit shifts down
			// one slot. Only the first match goes, by reference, and no match leaves size
			// unchanged: removing b from [a,b,c,d] gives [a,c,d].
			int index = size;
			int _size = size;

			for (int i = 0; i<size; i++)
			{
				if (items[i] == item && index == size)
				{
					index = i;
					_size--;
				}
				if (index < i)
				{
					items[index++] = items[i];
				}
			}

			size = _size;
		}

		/// <summary>
		/// Remove the first unit with the given behaviour from the collection
		/// </summary>
		/// <param name="behaviour">The behaviour of the BehaviourScheduleUnit to remove</param>
		public void Remove(Behaviour behaviour)
		{
			if (behaviour == null)
				return;

			int index = size;
			int _size = size;

			for (int i = 0; i < size; i++)
			{
				// Units are compared by behaviour reference; items[i] is never null because Add
				// rejects null.
				if (items[i].behaviour == behaviour && index == size)
				{
					index = i;
					_size--;
				}
				if (index < i)
				{
					items[index++] = items[i];
				}
			}

			size = _size;
		}

		/// <summary>
		/// Clear the collection
		/// </summary>
		public void Clear()
		{
			// Nulling the slots drops the references, so the old units can be collected.
			for (int i = 0; i < size; i++)
			{
				items[i] = null;
			}

			size = 0;
		}

		/// <summary>
		/// Determine if the item is contained in the collection
		/// </summary>
		/// <param name="item">The Behaviour to search for</param>
		/// <returns>a bool, true if the collection contains the element false otherwise</returns>
		public bool Contains(Behaviour item)
		{
			return (IndexOf(item) != -1);
		}

		/// <summary>
		/// Determine the index of the item into the collection
		/// </summary>
		/// <param name="item">The Behaviour to search for</param>
		/// <returns>an int corresponding to the item index, -1 if the item is not contained in the collection</returns>
		public int IndexOf(Behaviour item)
		{
			int toReturn = -1;
			// The unit's Equals matches the behaviour directly; the search stops at the first
			// match.
			for (int i = 0; i < size && toReturn == -1; i++)
				if (items[i].Equals(item))
					toReturn = i;

			return toReturn;
		}

		#region private members
		/// <summary>
		/// Only slots 0 to size-1 hold units; every read is bounded by size.
		/// </summary>
		private BehaviourScheduleUnit[] items = null;
		private int incFactor = 2;
		private int size = 0;
		private static readonly int InitialDimension = 10;

		//private members
		private int index;
		#endregion

	}
	#endregion

}
