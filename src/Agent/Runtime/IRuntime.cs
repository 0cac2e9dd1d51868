namespace AgentService.Agent.Runtime
{
	using System;

    using AgentService.Agent.Behaviour;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.MTS;
    using AgentService.Platform.Modules;
		
	/// <summary>
	/// Base interface for the runtime environment.
	/// </summary>
	public interface IRuntime
	{
		/// <summary>
		/// Read-only accessors for the service clients available to the running behaviour.
		/// </summary>
		IMsgClient MessageSvc { get; }
		IPersistenceClient PersistenceSvc { get; }
		ILogClient LogSvc { get; }
		IYellowPagesClient YPageSvc { get; }
		IWhitePagesClient WPageSvc { get; }
		IBehaviourContext Context { get; }
		IMobilityClient MobilitySvc { get; }
		ConsoleProxy Console { get; }
	}
	
	/// <summary>
	/// Runtime that can be cloned for a given behaviour.
	/// </summary>
	public interface IRuntimeEx : IRuntime
	{
		/// <summary>
		/// The clone is typed as plain IRuntime, so cloning it again needs a cast to IRuntimeEx.
		/// </summary>
		IRuntime Clone(AgentService.Agent.Behaviour.Behaviour behaviour);
	}
}
