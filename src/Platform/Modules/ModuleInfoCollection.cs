using System;

namespace AgentService.Platform.Modules {
	/// <summary>
	/// Questa classe implementa la collezione di informazioni relative ai moduli di una piattaforma.
	/// </summary>
	public class ModuleInfoCollection : System.Collections.ICollection, System.Collections.IEnumerator {
		/// <summary>
		/// Default capacity, used when no positive dimension is given.
		/// </summary>
		private static readonly int InitialDimension = 10;

		/// <summary>
		/// Only items[0..size) hold entries. Later slots are spare capacity.
		/// </summary>
		ModuleInfo[] items;
		int incFactor = 2;
		int size = 0;
		/// <summary>
		/// Cursor for the Reset/MoveNext/Current members, where -1 means before the first element.
		/// GetEnumerator ignores it.
		/// </summary>
		int index = 0;

		/// <summary>
		/// Costruisce una istanza di modulo la cui dimensione iniziale di base è pari a 10, e il fattore di incremento è pari a 2
		/// </summary>
		/// <remarks>
		/// Created: 27/07/2005 17.37.54
		/// </remarks>
		public ModuleInfoCollection() {
			// Start before the first element, as IEnumerator requires until MoveNext is called.
			items = new ModuleInfo[InitialDimension];
			index = -1;
		}

		/// <summary>
		/// Costruisce una istanza di modulo la cui dimensione iniziale di base è pari a quella specificata, e il fattore di incremento è pari a 2
		/// </summary>
		/// <param name="initialDimension">dimensione iniziale del vettore di modulueInfo</param>
		/// <remarks>
		/// Created: 27/07/2005 17.38.43
		/// </remarks>
		public ModuleInfoCollection(int initialDimension) {
			// A zero or negative dimension falls back to the default capacity of 10.
			if (initialDimension > 0)
				items = new ModuleInfo[initialDimension];
			else
				items = new ModuleInfo[InitialDimension];
			index = -1;
		}

		/// <summary>
		/// Costruisce una istanza di modulo la cui dimensione iniziale di base è pari a quella specificata, e il fattore di incremento è pari a quello specificato
		/// </summary>
		/// <param name="initialDimension">dimensione iniziale del vettore di modulueInfo</param>
		/// <param name="incFactor">fattore di incremento del vettore di moduleInfo</param>
		/// <remarks>
		/// Created: 27/07/2005 17.39.09
		/// </remarks>
		public ModuleInfoCollection(int initialDimension, int incFactor) {
			if (initialDimension > 0)
				items = new ModuleInfo[initialDimension];
			else
				items = new ModuleInfo[InitialDimension];
			// A non-positive factor keeps the default of 2.
			if (incFactor > 0) this.incFactor = incFactor;
			index = -1;
		}

		#region ICollection Members

		public int Count { get { return size; } }

		public bool IsSynchronized { get { return false; } }

		public object SyncRoot { get { return this; } }

		public void CopyTo(Array array, int index) {
			if (array == null) throw new ArgumentNullException("array", "the argument cannot be null");
			if (index < 0) throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");
			// An index at or past the end is rejected even when there is nothing to copy.
			if (array.Length <= index) throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");
			// There must be room for all size items from index on. For example, a 5-slot array
			// from index 2 leaves 3 slots, too few for 4 items.
			if ((array.Length - index) < size) throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
			if (array.Rank != 1) throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");
			// esegui la copia
			for (int i = 0; i < size; i++)
				array.SetValue(items[i], index + i);
			return;
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator() {
			// Enumerates only the first size slots, so spare capacity is never returned.
			return ((System.Collections.IEnumerable)new ArraySegment<ModuleInfo>(items, 0, size)).GetEnumerator();
		}

		#endregion

		#region IEnumerator Members

		/// <summary>
		/// Returns null before the first MoveNext and after the end, instead of throwing.
		/// </summary>
		public object Current { get { if (index < size && index > -1) return items[index]; else return null; } }

		public void Reset() { index = -1; }

		public bool MoveNext() { index++; return (index < size); }

		#endregion

		#region Collection Methods
		/// <summary>
		/// Adds a module info to the collection
		/// </summary>
		/// <param name="item">the <see cref="ModuleInfo"/> to add</param>
		/// <remarks>
		/// Created: 27/07/2005 17.39.49
		/// </remarks>
		public void Add(ModuleInfo item) {
			// Null is refused so that every slot below size holds a ModuleInfo.
			if (item == null) throw new ArgumentNullException("item", "cannot Add a null item");
			// check if the collection have space for the item
			if (size >= items.Length) {
				// space is finished
				ModuleInfo[] newitems = new ModuleInfo[Math.Max(size * incFactor, size + 1)];
				// copy the previous elements
				int index;
				// The new array holds size*incFactor entries, but at least size+1. For example, 10
				// entries with factor 2 give 20 slots. After this loop index equals size, which is
				// the slot for the new item.
				for (index = 0; index < size; index++)
					newitems[index] = items[index];
				// add the item
				newitems[index] = item;
				// increments the elements size
				size = index + 1;
				// assign the new vector to the items
				items = newitems;
				return;
			}
			// there is enought space for the item
			items[size++] = item;
		}

		/// <summary>
		/// Removes a module info from the collection
		/// </summary>
		/// <param name="item">The <see cref="ModuleInfo"/> to remove</param>
		/// <remarks>
		/// Created: 27/07/2005 17.40.08
		/// </remarks>
		public void Remove(ModuleInfo item) {
			// Null is ignored. Only the first entry equal by reference is removed, and later ones
			// shift down a slot. For example, removing B from [A,B,C] leaves [A,C].
			if (item == null) return;
			// this instruction compress the collection to remove the element
			int i, j, sze;
			i = sze = size;
			// i stays equal to size until the match. From then on it is the write position, one
			// behind j.
			for (j = 0; j < size; j++) {
				if (items[j] == item && i == size) {
					i = j;
					sze--;
				}
				if (i < j) {
					items[i++] = items[j];
				}
			}
			size = sze;
		}

		/// <summary>
		/// Verify if the specified <see cref="ModuleInfo"/> item is contained in the collection
		/// </summary>
		/// <param name="item">The item to search</param>
		/// <returns>true if item is contained, false otherwise</returns>
		/// <remarks>
		/// Created: 27/07/2005 17.40.33
		/// </remarks>
		public Boolean Contains(ModuleInfo item) {
			// ModuleInfo does not override equality, so this compares references. A separately
			// read ModuleInfo with the same values is not found.
			return IndexOf(item) != -1;
		}

		/// <summary>
		/// Search for the specified module, and returns its Index if found
		/// </summary>
		/// <param name="item">The module to search</param>
		/// <returns>The 0-based index of the specified module, or -1 if it is not contained in the collection</returns>
		/// <remarks>
		/// Created: 27/07/2005 17.40.59
		/// </remarks>
		public int IndexOf(ModuleInfo item) {
			int index = -1;
			for (int i = 0; i < size && index == -1; i++)
				if (items[i] == item) index = i;
			return index;
		}
		#endregion
		/// <summary>
		/// Returns or set the <see cref="ModuleInfo"/> at the specified index
		/// </summary>
		/// <remarks>
		/// Created: 27/07/2005 17.41.22
		/// </remarks>
		public ModuleInfo this[int index] {
			get {
				// Only the upper bound is checked here. A negative index fails in the array access
				// itself.
				if (index >= size)
					throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));
				return items[index];
			}
			set {
				if (index >= size) throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));
				// Null is refused here, as it is in Add.
				if (value == null) throw new NullReferenceException("Cannot insert a null item into the collection");
                items[index] = value;
			}
		}
	}
}
