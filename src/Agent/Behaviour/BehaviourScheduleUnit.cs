using System;
using System.Threading;

namespace AgentService.Agent.Behaviour
{
	/// <summary>
	/// What the scheduler keeps of a behaviour: the thread running its body and the priority of that thread
	/// </summary>
	public class BehaviourScheduleUnit
	{
		/// <summary>
		/// The scheduled behaviour
		/// </summary>
		public Behaviour behaviour;

		private Thread thread;
		private ThreadPriority priority;

		public BehaviourScheduleUnit(Behaviour behaviour) : this(behaviour, ThreadPriority.Normal)
		{
		}

		public BehaviourScheduleUnit(Behaviour behaviour, ThreadPriority priority)
		{
			this.behaviour = behaviour;
			this.priority = priority;
		}

		/// <summary>
		/// Gets or sets the priority of the behaviour's thread
		/// </summary>
		public ThreadPriority Priority
		{
			get { return priority; }
			set
			{
				priority = value;
				if (thread != null && thread.IsAlive) thread.Priority = value;
			}
		}

		/// <summary>
		/// Starts the body of the behaviour on its thread; a started unit is left running
		/// </summary>
		public void Start()
		{
			lock (this)
			{
				// A unit starts at most once. Start on a unit whose thread has already ended does
				// nothing.
				if (thread != null) return;
				thread = new Thread(behaviour.Execute);
				thread.Name = behaviour.Name;
				thread.Priority = priority;
				// A background thread does not keep the process alive after the foreground threads
				// end.
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// Suspends the behaviour's thread
		/// </summary>
		public void Suspend()
		{
			lock (this)
			{
				// Thread.Suspend throws on a thread that is not running, so only a live thread
				// that is not already suspended gets suspended.
				if (thread != null && thread.IsAlive && !isSuspended())
					thread.Suspend();
			}
		}

		/// <summary>
		/// Resumes the behaviour's thread, or starts it if it never ran
		/// </summary>
		public void Resume()
		{
			lock (this)
			{
				// Start takes the same lock again, which works because Monitor locks are
				// reentrant.
				if (thread == null)
					Start();
				else if (isSuspended())
					thread.Resume();
			}
		}

		/// <summary>
		/// Releases the knowledges the behaviour holds
		/// </summary>
		public void Release()
		{
			behaviour.ReleaseKnowledge(true);
		}

		/// <summary>
		/// Stops the behaviour's thread, unless it is the calling one
		/// </summary>
		public void Abort()
		{
			lock (this)
			{
				if (thread == null || !thread.IsAlive || thread == Thread.CurrentThread) return;
				// Thread.Abort throws on a suspended thread, so the thread is resumed first.
				if (isSuspended()) thread.Resume();
				thread.Abort();
			}
		}

		private bool isSuspended()
		{
			// A pending suspend counts as suspended, so it is neither requested twice nor left
			// unresumed.
			return (thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0;
		}

		public override bool Equals(object obj)
		{
			// A unit also equals its own behaviour. The collections rely on this to look units up
			// by behaviour.
			if (obj is Behaviour) return behaviour.Equals(obj);
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// The hash comes from the behaviour so that it agrees with the Equals match above.
			return behaviour.GetHashCode();
		}
	}

	/// <summary>
	/// A thread started by a behaviour besides its own
	/// </summary>
	public class BehaviourThreadUnit
	{
		private Thread thread;

		public BehaviourThreadUnit(BehaviourThreadDelegate body)
		{
			thread = new Thread(new ThreadStart(body));
			thread.IsBackground = true;
		}

		/// <summary>
		/// Ends the thread when its behaviour is removed
		/// </summary>
		public void Abort()
		{
			if (thread != null && thread.IsAlive && thread != Thread.CurrentThread)
				thread.Abort();
			// Clearing the reference makes a second Abort do nothing.
			thread = null;
		}
	}

	/// <summary>
	/// A behaviour waiting for the termination of others: a countdown of the instances it waits for,
	/// used as the monitor the waiting behaviour sleeps on
	/// </summary>
	public class WaitingBehaviour
	{
		private int behaviourHashCode;
		private int count;

		public WaitingBehaviour(int behaviourHashCode, int count)
		{
			this.behaviourHashCode = behaviourHashCode;
			this.count = count;
		}

		/// <summary>
		/// Gets the hash code of the waiting behaviour
		/// </summary>
		public int BehaviourHashCode { get { return behaviourHashCode; } }

		/// <summary>
		/// Gets whether some awaited instance is still alive
		/// </summary>
		public bool IsBusy
		{
			get { lock (this) return count > 0; }
		}

		/// <summary>
		/// Waits for one more instance
		/// </summary>
		public void Wait()
		{
			// This does not block. It only raises the count that Signal brings back down.
			lock (this) count++;
		}

		/// <summary>
		/// Waits for more instances
		/// </summary>
		public void MultipleWait(int instances)
		{
			lock (this) count += instances;
		}

		/// <summary>
		/// One awaited instance has ended: wakes the waiting behaviour when none is left
		/// </summary>
		public void Signal()
		{
			lock (this)
			{
				// The count never goes below zero; extra signals are ignored.
				if (count > 0) count--;
				// Every thread waiting on this object wakes whenever the count is zero, even after
				// an extra signal.
				if (count == 0) Monitor.PulseAll(this);
			}
		}
	}
}
