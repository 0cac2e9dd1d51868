using System;

namespace AgentService.Agent
{
	/// <summary>
	/// The persistence information of an agent to save
	/// </summary>
	public class PersistenceEventArgs : EventArgs
	{
		/// <summary>
		/// The agent state handed to persistence handlers. It is set once in the constructor and
		/// read-only afterwards.
		/// </summary>
		private AgentPersistent persistent;

		public PersistenceEventArgs(AgentPersistent persistent)
		{
			this.persistent = persistent;
		}

		public AgentPersistent Persistent { get { return persistent; } }
	}
}
