/*
 * Implements a growable array-backed collection of KnowledgePersistent items in which only the
 * first size slots are live. Add multiplies capacity by incFactor when full, Remove shifts later
 * items left, and RemoveAll only resets size. The class is also its own IEnumerator through a
 * separate index cursor, while GetEnumerator hands out an independent enumerator over the live
 * slots.
 */
using System;
using System.Collections;

namespace AgentService.Agent.Knowledge
{
    [Serializable]
    public class KnowledgePersistentCollection : ICollection, IEnumerator
    {
        private static readonly int InitialDimension = 10;
        private KnowledgePersistent[] items;
        private int incFactor = 2;
        private int size = 0;
        /// <summary>
        /// Cursor for the IEnumerator members; -1 means before the first item, and every
        /// constructor sets it to -1.
        /// </summary>
        private int index = 0;

        public KnowledgePersistentCollection()
        {
            items = new KnowledgePersistent[InitialDimension];
            index = -1;
        }

        /// <summary>
        /// A non-positive initialDimension falls back to 10 slots, so the backing array never has
        /// length 0.
        /// </summary>
        public KnowledgePersistentCollection(int initialDimension)
        {
            if (initialDimension > 0)
            {
                items = new KnowledgePersistent[initialDimension];
            }
            else
            {
                items = new KnowledgePersistent[InitialDimension];
            }
            index = -1;
        }

        public KnowledgePersistentCollection(int initialDimension, int incFactor)
        {
            if (initialDimension > 0)
            {
                items = new KnowledgePersistent[initialDimension];
            }
            else
            {
                items = new KnowledgePersistent[InitialDimension];
            }

            // A non-positive incFactor keeps the default of 2.
            if (incFactor > 0)
            {
                this.incFactor = incFactor;
            }
            index = -1;
        }

        #region ICollection Members
        public int Count
        {
            get
            {
                return size;
            }
        }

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

        /// <summary>
        /// Checks run in order: null array, negative index, index past the end, too little room,
        /// then rank. Example: size 3 into a length-5 array works at index 2 but fails at 3; with
        /// size 0, an index equal to array.Length still fails the third check.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array", "the argument cannot be null");

            if (index < 0)
                throw new ArgumentOutOfRangeException("index", index, "the index must be >= 0");

            if (!(array.Length > index))
                throw new ArgumentOutOfRangeException("index", index, "index is greater then array Size");

            if (array.Length < index + size)
                throw new ArgumentOutOfRangeException("index", index, "the index value is too forward for the insertion of the elements in the collection");

            if (array.Rank != 1)
                throw new ArgumentOutOfRangeException("array", array, "the array has more than one dimension");

            // populating the array
            for (int i = 0; i < size; i++)
                array.SetValue(items[i], index + i);
        }
        #endregion

        #region IEnumerable Members
        public IEnumerator GetEnumerator()
        {
            // Resets this object's own cursor, but the returned enumerator is separate and walks
            // only slots 0 to size - 1 of the current array; an Add that reallocates afterwards is
            // not seen by it.
            Reset();
            return ((IEnumerable)new ArraySegment<KnowledgePersistent>(items, 0, size)).GetEnumerator();
        }
        #endregion

        #region IEnumerator Members
        public object Current
        {
            get
            {
                // Before MoveNext or past the end, Current returns null instead of throwing.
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

        public void Add(KnowledgePersistent item)
        {
            if (item == null)
                throw new ArgumentNullException("item", "cannot Add a null item");

            // When full, a new array of Math.Max(size * incFactor, size + 1) slots is made, which
            // grows by at least one even with incFactor 1; size 10 with factor 2 gives 20 slots.
            if (size >= items.Length)
            {
                // occorre gestire la cresita

                // creiamo l'array di oggetti per il resize
                KnowledgePersistent[] newItems = new KnowledgePersistent[Math.Max(size * incFactor, size + 1)];

                // eseguiamo la copia degli oggetti nel nuovo array (N.B i vecchi sono quelli da 0 a size - 1)
                int i = 0;
                for (; i < size; i++)
                    newItems[i] = items[i];

                // aggiungiamo l'oggetto al nuovo array
                newItems[i] = item;
                size = i + 1;

                // spostiamo la copia dall'oggetto temporaneo all'oggetto principale
                items = newItems;
            }
            else
            {
                // aggiungiamo l'oggetto all'indice e lo usiamo prima di effettuare l'incremento
                items[size++] = item;
            }
        }

        /// <summary>
        /// Removes only the first item equal by == and shifts the rest left by one; a null or
        /// absent item changes nothing. Tracing [A,B,C,D] minus B: start becomes 1 at i=1, then C
        /// and D move to slots 1 and 2, and size becomes 3.
        /// </summary>
        public void Remove(KnowledgePersistent item)
        {
            if (item != null)
            {
                int start = size;
                int newSize = size;

                // collapsing the items
                for (int i = 0; i < size; i++)
                {
                    // start == size means no match has been found yet, so later equal items are
                    // kept and only shifted.
                    if (items[i] == item && start == size)
                    {
                        start = i;
                        newSize--;
                    }

                    if (start < i)
                    {
                        items[start++] = items[i];
                    }
                }
                size = newSize;
            }
        }

        public void RemoveAll()
        {
            // Slots are not cleared, so the array keeps references to old items until later Adds
            // overwrite them.
            size = 0;
        }

        public bool Contains(KnowledgePersistent item)
        {
            return !(IndexOf(item) == -1);
        }

        public int IndexOf(KnowledgePersistent item)
        {
            int idx = -1;
            // Stops at the first match, so the lowest index is returned; -1 when absent.
            for (int i = 0; i < size && idx == -1; i++)
                if (items[i] == item)
                    idx = i;
            return idx;
        }

        public KnowledgePersistent this[int index]
        {
            get
            {
                // Only the upper bound is checked here; a negative index fails on the array access
                // itself with the same exception type.
                if (!(index < size))
                    throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));

                return items[index];
            }
            set
            {
                if (!(index < size))
                    throw new IndexOutOfRangeException(string.Format("index {0} is greater or equal than the collection Size [{1}]", index, size));

                // Null is refused, so every live slot stays non-null, as Add also requires.
                if (value == null)
                    throw new NullReferenceException("Cannot insert a null item into the collection");

                items[index] = value;
            }
        }
    }

}
