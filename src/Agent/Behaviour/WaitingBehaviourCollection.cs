/*
 * Keeps WaitingBehaviour references in a growable array whose first size slots hold the items in
 * insertion order, none of them null. Add appends and reallocates when the array is full, Remove
 * closes the gap left by the first match, and RemoveAll empties the collection. GetEnumerator
 * hands out a separate enumerator. MoveNext, Current and Reset make the collection its own
 * enumerator over one shared index cursor, so two such loops at once disturb each other.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace AgentService.Agent.Behaviour {
    [Serializable()]
    public class WaitingBehaviourCollection : ICollection, IEnumerator {
        static readonly int InitialDimension = 10;
        private WaitingBehaviour[] items;
        /// <summary>
        /// Growth multiplier for Add; a constructor argument of zero or less keeps 2.
        /// </summary>
        private int incFactor = 2;
        private int size = 0;
        //Iterator
        private int index = 0;
        //Constructors
        public WaitingBehaviourCollection() {
            items = new WaitingBehaviour[WaitingBehaviourCollection.InitialDimension];
            // The cursor starts before slot 0, so the first MoveNext lands on the first item.
            index = -1;
        }

        public WaitingBehaviourCollection(int initialDimension) {
            if (initialDimension > 0) {
                items = new WaitingBehaviour[initialDimension];
            } else {
                items = new WaitingBehaviour[WaitingBehaviourCollection.InitialDimension];
            }
            index = -1;
        }

        public WaitingBehaviourCollection(int initialDimension, int incFactor) {
            if (initialDimension > 0) {
                items = new WaitingBehaviour[initialDimension];
            } else {
                items = new WaitingBehaviour[WaitingBehaviourCollection.InitialDimension];
            }
            if (incFactor > 0) {
                this.incFactor = incFactor;
            }
            index = -1;
        }

        //-------------------------------------------- ICollection ---------------------------------
        #region ICollection members

        //------------------------------------------- Properties -----------------------------------
        public int Count {
            get { return size; }
        }

        public bool IsSynchronized {
            get { return false; }
        }

        public object SyncRoot {
            get { return this; }
        }
        #endregion
        //------------------------------------------- Methods --------------------------------------
        public void CopyTo(Array array, int index) {
            if (array == null)
                throw new ArgumentNullException("array", "the argument cannot be null");
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");
            if (array.Length <= index)
                throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");
            // With size 3 and an array of length 5, index 2 passes (5 >= 2 + 3) but index 3 fails.
            if (array.Length < index + size)
                throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");
            if (array.Rank != 1)
                throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");
            for (int i = 0; i < size; i++)
                array.SetValue(items[i], index + i);
        }

        public IEnumerator GetEnumerator() {
            // The segment is bound to the current array and size, so it ignores the shared cursor
            // and does not see a later Add that reallocates.
            return ((IEnumerable)new ArraySegment<WaitingBehaviour>(items, 0, size)).GetEnumerator();
        }

        //------------------------------------------- IEnumerator ----------------------------------
        public object Current {
            get {
                // Before the first MoveNext and after running past the end, Current yields null
                // rather than throwing.
                if (index < size && index > -1)
                    return items[index];
                else
                    return null;
            }
        }

        public void Reset() {
            index = -1;
        }

        //Switch to the next element in the collection
        public bool MoveNext() {
            index++;
            return index < size;
        }

        //--------------------------------------------------- Collection ----------------------------
        public void Add(WaitingBehaviour item) {
            // To avoid null references exception
            if (item == null)
                throw new ArgumentNullException("item", "cannot Add a null item");

            // New capacity is size * incFactor but at least size + 1, so an incFactor of 1 still
            // grows; with the defaults the 11th Add turns 10 slots into 20.
            if (size >= items.Length) {
                // We have to create other array of major capacity
                WaitingBehaviour[] aux = new WaitingBehaviour[Math.Max(size * incFactor, size + 1)];
                int i;
                for (i = 0; i < size; i++)
                    aux[i] = items[i];
                aux[i] = item;
                size = i + 1;
                items = aux;
            } else {
                items[size++] = item;
            }
        }

        public void Remove(WaitingBehaviour item) {
            if (item != null) {
                // fst == size means no match yet; once set, fst is the next write slot of the left
                // shift.
                int fst = size;
                int actualSize = size;
                // This for statement moves all items in the array a position to left
                for (int i = 0; i < size; i++) {
                    // This if statement detect the existence of the item in the array,
                    // and makr the position were it was found
                    if (items[i] == item && fst == size) {
                        fst = i;
                        actualSize--;
                    }
                    // Removing B from [A,B,C,D] copies C to slot 1 and D to slot 2, leaving size
                    // 3; only the first match goes, and a missing item changes nothing.
                    if (fst < i) {
                        items[fst++] = items[i];
                    }
                }
                size = actualSize;
            }
        }

        public void RemoveAll() {
            // Nulling the used slots drops the references; the cursor is reset along with the
            // count.
            for (int i = 0; i < size; i++) {
                items[i] = null;
            }
            size = 0;
            index = -1;
        }

        public bool Contains(WaitingBehaviour item) {
            return IndexOf(item) != -1;
        }

        public int IndexOf(WaitingBehaviour item) {
            int found = -1;
            // Stops at the first == match; a null argument gives -1 since stored slots never hold
            // null.
            for (int i = 0; i < size && found == -1; i++)
                if (items[i] == item)
                    found = i;
            return found;
        }

        public WaitingBehaviour this[int index] {
            get {
                if (index >= size)
                    throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));
                return items[index];
            }
            set {
                if (index >= size)
                    throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));
                // Rejecting null keeps the no-null rule that IndexOf relies on.
                if (value == null)
                    throw new NullReferenceException("Cannot insert a null item into the collection");
                items[index] = value;
            }
        }
    }
}
