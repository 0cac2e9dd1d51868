/*
 * A FIFO of commands held in a ring array: index is the head slot, free the next write slot and
 * size the count, so free == index with size > 0 means full. EnQueue grows the ring when full;
 * DeQueue may shrink it once EnQueue has seen the count reach 10 and the count later drops low.
 */
namespace AgentService.Platform.Commands {
	/// <summary>
	/// CommandQueue implemented using a circular array of PlatformCommand.
	/// </summary>
    public class CircularCommandQueue : CommandQueue {
        static readonly int InitialDimension = 10;
        
        private float incFactor = 1.5f;
        private PlatformCommand[] queue;

        private int size = 0;
        private int index = 0;
        private int free = 0;

        private bool bRecord;

        public override int Size {
            get {
                return size;
            }
        }

        public override bool IsEmpty {
            get {
                return size == 0;
            }
        }

        public CircularCommandQueue() {
            queue = new PlatformCommand[InitialDimension];
            index = 0;
            free = 0;
            size = 0;
            bRecord = false;
        }

        public override void Clear() {
            for (int i = 0; i < queue.Length; i++) { queue[i] = null; }
            size = 0;
            index = 0;
            free = 0;
        }

        public override PlatformCommand DeQueue() {
            if (size == 0)
                return null;

            PlatformCommand actual = queue[index];
            
            index++;
			index %= queue.Length;
			size--;

			if (bRecord && size > 0) {
				// Shrinks when length / size (integer division) reaches 3: a 25-slot ring that
				// drops to size 8 gives 25 / 8 = 3, so the items are packed into (int)(8 * 1.5) =
				// 12 slots starting at 0.
				if (queue.Length/size >= 2*incFactor) {
					PlatformCommand[] newQueue = new PlatformCommand[(int)(size*incFactor)];
					// When the data wraps (free < index) it is copied from index to the end and
					// then from slot 0 up to free.
					int others = (free < index)? queue.Length : free;
					int more = (free < index)? free : 0;

					int i = 0;
					for (i = index; i < others; i++)
						newQueue[i-index] = queue[i];
					for (int j = 0; j < more; j++)
						newQueue[i+j-index] = queue[j];
					
					index = 0;
					free = size % newQueue.Length;
					queue = newQueue;
					bRecord = false;
				}
			}

            return actual;
        }

        public override void EnQueue(PlatformCommand command) {
            if (free == index && size > 0) {
                // There is no more space
                PlatformCommand[] newQueue = new PlatformCommand[(int)(size * incFactor) + 1];
                int others = queue.Length;
                int more = free;

                int i = 0;
                for (i = index; i < others; i++)
                    newQueue[i - index] = queue[i];
                for (int j = 0; j < more; j++)
                    newQueue[i - index + j] = queue[j];

                index = 0;
                free = size;
                queue = newQueue;
            }

            queue[free++] = command;
            size++;

            if (size == InitialDimension) {
                bRecord = true;
            }

            free %= queue.Length;
        }
    }
}
