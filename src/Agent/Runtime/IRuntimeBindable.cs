namespace AgentService.Agent.Runtime
{
	using System.Runtime.Remoting;

	using AgentService.Platform;
	using AgentService.Platform.AMS;
	using AgentService.Platform.Modules;

    /// <summary>
    /// Provide events binding.
    /// </summary>
	public interface IRuntimeBindable
	{
		/// <summary>
		/// Binds the client's events.
		/// </summary>
		void BindEvents(IAgentEventProxy proxy);

		/// <summary>
		/// Unbinds the client's events.
		/// </summary>
		void UnbindEvents(IAgentEventProxy proxy);
	}
}
