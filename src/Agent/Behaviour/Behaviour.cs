using System;
using System.Threading;
using AgentService.Agent.Runtime;

namespace AgentService.Agent.Behaviour
{
	/// <summary>
	/// A task of an agent. The agent's scheduler runs the body of each behaviour on a thread of its own;
	/// when the body returns the behaviour ends, and the agent ends with its last behaviour.
	/// </summary>
	/// <remarks>
	/// A behaviour is created by the agent's factory context with its name followed by the
	/// knowledges it uses, so subclasses have a (string name, K1 k1, ...) constructor.
	/// </remarks>
	public abstract class Behaviour
	{
		private string name;
		private BehaviourState state = BehaviourState.Unknown;
		private IAgent owner;
		private IRuntime runtime;

		/// <summary>
		/// The threads the behaviour started besides its own
		/// </summary>
		internal BehaviourThreadUnitCollection threads = new BehaviourThreadUnitCollection();

		/// <summary>
		/// The conversations handed to the behaviour
		/// </summary>
		protected internal IConversationCollection conversations = new IConversationCollection();

		protected Behaviour(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Gets the name of the behaviour, unique in its agent
		/// </summary>
		public string Name { get { return name; } }

		/// <summary>
		/// Gets or sets the scheduling state of the behaviour
		/// </summary>
		public BehaviourState State
		{
			get { return state; }
			set { state = value; }
		}

		/// <summary>
		/// Gets the agent the behaviour belongs to: knowledges are locked and released through it
		/// </summary>
		protected IAgent Owner { get { return owner; } }

		/// <summary>
		/// Gets the services of the platform, tailored to this behaviour
		/// </summary>
		protected IRuntime Runtime { get { return runtime; } }

		/// <summary>
		/// Sets the agent the behaviour belongs to
		/// </summary>
		public void SetOwner(IAgent owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Gives the behaviour its runtime
		/// </summary>
		public void Bind(IRuntime runtime)
		{
			this.runtime = runtime;
		}

		/// <summary>
		/// Releases the knowledges the behaviour holds locked, without updating them
		/// </summary>
		/// <param name="bSilent">true to release nothing quietly when nothing is held; false to let the owner refuse it</param>
		public void ReleaseKnowledge(bool bSilent)
		{
			if (!bSilent)
			{
				owner.ReleaseKnowledge(this);
				return;
			}
			Knowledge.KnowledgeCollection knowledges = owner.Knowledges;
			// Locking the owner's knowledge collection keeps the list from changing while it is
			// scanned. Only knowledges locked by this behaviour are unlocked, each without being
			// updated.
			lock (knowledges)
			{
				for (int i = 0; i < knowledges.Count; i++)
					if (knowledges[i].IsLockedBy(this)) knowledges[i].UnLock();
			}
		}

		/// <summary>
		/// The body of the behaviour: the behaviour ends when it returns
		/// </summary>
		protected abstract void Run();

		/// <summary>
		/// Runs the body, then tells the owner that the behaviour has ended.
		/// A behaviour stopped by its agent does not tell it.
		/// </summary>
		internal void Execute()
		{
			try
			{
				Run();
			}
			catch (ThreadAbortException)
			{
				// An aborted thread means the agent stopped the behaviour, so the owner is not
				// told. The runtime raises the abort again when this catch block ends.
				return;
			}
			catch (Exception e)
			{
				// Any other failure is logged only when a runtime has been bound. Execution then
				// falls through, so a failed body still removes the behaviour from its owner.
				if (runtime != null)
					runtime.Console.AppendMessage("behaviour {0} failed: {1}", name, e.Message);
			}
			// SetOwner must have been called first; a null owner throws here.
			owner.RemoveBehaviour(this);
		}
	}
}
