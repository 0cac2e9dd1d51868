/*
 * A FIFO of commands as a singly linked list: EnQueue appends at tail, ignoring null, and DeQueue
 * takes from head, returning null when empty.
 */
namespace AgentService.Platform.Commands {
	public class LinkedCommandQueue : CommandQueue {
        private CommandQueueNode head;
		private CommandQueueNode tail;

		private int size = 0;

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

		public LinkedCommandQueue() {
			head=null;
			tail=null;
			size=0;
		}

		public override void Clear() {
			if (size > 0) {
				// Clears each command from head up to tail before dropping both ends.
				while (head != tail) {
					head.Command = null;
					head = head.Next;
				}
			}
			head=null;
			tail=null;
			size=0;
        }

		public override PlatformCommand DeQueue() {
			if (size == 0)
				return null;
			PlatformCommand aux = head.Command;
			head = head.Next;
			size--;
			return aux;
		}

		public override void EnQueue(PlatformCommand command) {
			if (command == null)
				return;
			// size, not head or tail, marks emptiness, since DeQueue of the last node leaves tail
			// pointing at it.
			if (size == 0) {
				head = new CommandQueueNode(command,null);
				tail = head;
			} else {
				tail.Next = new CommandQueueNode(command,null);
				tail = tail.Next;
			}
			size++;
		}

		private class CommandQueueNode {
			
			public PlatformCommand Command;
			public CommandQueueNode Next;
			
			public CommandQueueNode(PlatformCommand command, CommandQueueNode next) {
				Command = command;
				Next = next;
			}

		}
	}
}
