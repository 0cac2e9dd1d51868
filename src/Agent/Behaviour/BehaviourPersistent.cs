/*
 * Keeps an ordered, growable array of BehaviourPersistent records, each holding a behaviour's
 * name, state, type name and knowledge names, for storage. Add appends a record and grows the
 * backing array when it is full; the two Remove overloads close the gap left by the first match,
 * one matching by reference and one by name. The collection can be walked through GetEnumerator,
 * which yields only the first size slots, or by driving its own cursor with Reset, MoveNext and
 * Current, which all share the index field.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;


namespace AgentService.Agent.Behaviour
{
    /// <summary>
    /// This class represents a collection of Behaviours that are used
    /// to persist this collection of Behaviours
    /// </summary>
    [Serializable]
    public class BehaviourPersistentCollection : ICollection, IEnumerator, IEnumerable
    {
        /// <summary>
        /// Default capacity, also used when a constructor is given a non-positive dimension.
        /// </summary>
        private static readonly int InitialDimension = 10;
        private BehaviourPersistent[] items;
        /// <summary>
        /// Multiplier applied to the element count when Add grows the array; constructors keep the
        /// default of 2 unless given a positive value.
        /// </summary>
        private int incFactor = 2;
        /// <summary>
        /// Number of used slots; array entries beyond it are not counted, enumerated or copied.
        /// </summary>
        private int size = 0;
        /// <summary>
        /// Cursor for the IEnumerator members, where -1 means before the first element; each
        /// constructor and Reset set it back to -1.
        /// </summary>
        private int index = 0;

        public BehaviourPersistentCollection()
        {
            items = new BehaviourPersistent[InitialDimension];
            index = - 1;
        }

        public BehaviourPersistentCollection(int initialDimension)
        {
            if (initialDimension > 0) {
                items = new BehaviourPersistent[initialDimension];
            } else {
                items = new BehaviourPersistent[InitialDimension];
            }
            index = - 1;
        } 

        public BehaviourPersistentCollection(int initialDimension, 
                                             int incFactor)
        {
            if (initialDimension > 0) {
                items = new BehaviourPersistent[initialDimension];
            } else {
                items = new BehaviourPersistent[InitialDimension];
            }

            if (incFactor > 0) {
                this.incFactor = incFactor;
            }
            index = - 1;
        } 

	    public int Count 
        {
            get { return size; }
        }

        public bool IsSynchronized 
        {
            get { return false; }
        }

	    public Object SyncRoot 
        {
            get { return this; }
        }

	    /// <summary>
	    /// Copies the first size items into a one-dimensional array starting at index. An index
	    /// equal to the array length is rejected even when the collection is empty, and the rank
	    /// check runs only after the length checks pass.
	    /// </summary>
	    public void CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array",
                                                "the argument cannot be null");
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", index,
                                "the index must be >= 0");
            if (array.Length <= index)
                throw new ArgumentOutOfRangeException("index", index,
                                "index is greater then array Size");
            if (array.Length < index + size)
                throw new ArgumentOutOfRangeException("index", index,
                                "the index value is too forward for the " 
                                          + "insertion of the elements in "
                                          + "the "
                                          + "collection");
            if (array.Rank != 1)
                throw new ArgumentOutOfRangeException("array", array,
                                "the array has more than one dimension");
            for (int i = 0; i < size; i++)
                array.SetValue(items[i], index + i);
        }

	    public IEnumerator GetEnumerator()
        {
            // Returns a separate enumerator over the used part of the array, so it does not move
            // the cursor that Current and MoveNext share.
            return ((IEnumerable)new ArraySegment<BehaviourPersistent>(items, 0, size)).GetEnumerator();
        }
	    
        public Object Current 
        {
            get {
                // Yields null whenever the cursor is before the start or past the end.
                if (index < size && index > -1)
                    return items[index];
                else
                    return null;
            }
        }
        public void Reset()
        {
            index = - 1;
        }

        public bool MoveNext()
        {
            // The cursor keeps advancing past size, so Current keeps returning null until Reset is
            // called.
            index++;
            return index < size;
        }

		public void Add(BehaviourPersistent item)
        {
            if (item == null)
                throw new ArgumentNullException("item", "cannot Add "
                                                + "a null item");
            // When the array is full, the new one holds the larger of size times incFactor and
            // size plus one. For example, the default 10 slots with factor 2 become 20 slots on
            // the eleventh Add, and factor 1 still grows the array by one slot.
            if (size >= items.Length) {
                int i = 0;
                BehaviourPersistent[] newItems = new
                                  BehaviourPersistent[Math.Max(size * incFactor, size + 1)];
                for (; i < size; i++)
                    newItems[i] = items[i];
                newItems[i] = item;
                size = i + 1;
                items = newItems;
            } else {
                items[size++] = item;
            }
        }

        public void Remove(BehaviourPersistent item)
        {
            if (item != null) {
                // fIndex equal to size means no match has been found yet. Only the first reference
                // match is removed, and later items shift left by one. For example, removing B
                // from [A,B,C,D] sets fIndex to 1, copies C to 1 and D to 2, and leaves size 3. If
                // the item is absent, size is unchanged.
                int fIndex = size;
                int length = size;
                for (int i = 0; i < size; i++) {
                    if (items[i] == item && fIndex == size) {
                        fIndex = i;
                        length--;
                    }
                    if (fIndex < i)
                        items[fIndex++] = items[i];
                }
                size = length;
            }
        }

        public void Remove(Behaviour item)
        {
            if (item != null) {
                int fIndex = size;
                int length = size;
                for (int i = 0; i < size; i++) {
                    // Matches by the string value of Name rather than by reference, and removes
                    // only the first record with that name, shifting later items as the overload
                    // above does.
                    if (items[i].Name == item.Name && fIndex == size) {
                        fIndex = i;
                        length--;
                    }
                    if (fIndex < i)
                        items[fIndex++] = items[i];
                }
                size = length;
            }
        }

        public void RemoveAll()
        {
            for (int i = 0; i < size; i++) {
                // Clears the used slots so the array no longer holds the records, then resets the
                // count and the cursor.
                items[i] = null;
            }
            size = 0;
            index = - 1;
        }

	    public bool Contains(BehaviourPersistent item)
        {
            return (IndexOf(item) != -1);
        }

	    public int IndexOf(BehaviourPersistent item)
        {
            // Linear scan by reference that stops at the first match and returns -1 when nothing
            // matches; this includes null, because Add never stores null.
            int index = - 1;
            for (int i = 0; i < size && index == -1; i++)
                if (items[i] == item)
                    index = i;
            return index;
        }
    }

    /// <summary>
    /// This class represents a Behaviour that is used for persistence pourposes.
    /// </summary>
    [Serializable]
    public class BehaviourPersistent
    {
        public string Name;
        public BehaviourState State;
        public string BehaviourTypeName;
        public string[] KnowledgeNames;

        /// <summary>
        /// The params array lets callers pass knowledge names as separate arguments, and it is
        /// stored as given.
        /// </summary>
        public BehaviourPersistent(string name, BehaviourState state,
                                   string behaviourType, params string[] knowledgeNames)
        {
            Name = name;
            State = state;
            BehaviourTypeName = behaviourType;
            KnowledgeNames = knowledgeNames;
        }

        /// <summary>
        /// Reads the same three keys that GetObjectData writes.
        /// </summary>
        public BehaviourPersistent(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetValue("Name", typeof(String)) as string;
            State = (BehaviourState) info.GetValue("State", typeof (BehaviourState));
            KnowledgeNames = info.GetValue("KnowledgeNames", typeof(String[])) as string[];
        }

        /// <summary>
        /// Writes the name, state and knowledge names under the keys that the constructor above
        /// reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("State", State);
            info.AddValue("KnowledgeNames", KnowledgeNames);
        }
    }
}
