namespace AgentService.Platform.Commands
{
	/// <summary>
	/// abstract base class from which other command queues of varying sizes must be derived.
	/// <see cref="PlatformCommand"/> for information about commands that go in
	/// a command queue. command queues require derivations because some platforms
	/// are unable to support a heap (notably, smart cards) and hence memory must be
	/// statically allocated at compile time. other platforms are likely to support a
	/// heap albeit with a limited size.
	/// </summary>
	public abstract class CommandQueue
	{
		/// <summary>
		/// the current size of the queue.
		/// </summary>
		public abstract int Size
		{
			// counts commands currently queued, so it should drop to zero after Clear and fall by
			// one for each non-null DeQueue.
			get;
		}

		/// <summary>
		/// determine whether the queue is empty.
		/// <c>true</c> empty, <c>false</c> nonempty
		/// </summary>
		public abstract bool IsEmpty
		{
			// should be true exactly when DeQueue would return null, since EnQueue never queues a
			// null command.
			get;
		}

		/// <summary>
		/// flush all commands in this queue.
		/// </summary>
		public abstract void Clear();

		/// <summary>
		/// queue a new command for execution.
		/// </summary>
		/// <param name="command">command to be inserted. <c>null</c> is ignored</param>
		public abstract void EnQueue(PlatformCommand command);

		/// <summary>
		/// pop off the next command to be executed. if the queue is empty, then
		/// return <c>null</c>.
		/// </summary>
		/// <returns>the next eligible command.  <c>null</c> if empty</returns>
		public abstract PlatformCommand DeQueue();
	}
}
