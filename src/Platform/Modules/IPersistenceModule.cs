namespace AgentService.Platform.Modules
{
    using AgentService.Agent;
    using AgentService.Agent.Runtime;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
	using AgentService.Agent.Behaviour;
    using AgentService.Agent.Knowledge;

	/// <summary>
	/// Interface to be implemented by strategies of persistence of agents. Persistence
	/// should implicitly or explicitly include mobility (Agent jumping and carrying 
	/// code from machine to machine as well as its saved state).
	/// </summary>
	public interface IPersistenceModule : IPlatformModule
	{
		//
		// Individual agent API.
		//
		
		/// <summary>
		/// Persists a specified agent to storage.
		/// </summary>
		/// <param name="agent"></param>
		/// <returns></returns>
		bool PersistAgent(AgentPersistent agent);

		/// <summary>
		/// Loads a persisted agent to memory
		/// </summary>
		/// <param name="aid">The AID of the agent</param>
		/// <param name="agent">The loaded agent</param>
		/// <returns></returns>
		bool ResumeAgent(AID aid, ref AgentPersistent agent);

		/// <summary>
		/// Removes a persisted agent permanently.
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		bool RemoveAgent(AID aid);

		/// <summary>
		/// Stores one knowledge of the agent identified by aid, under the given name. The platform
		/// treats false from PersistAgent as failure and then reads GetLastError().Description, so
		/// a module must set its last error before returning false.
		/// </summary>
		bool PersistKnowledge(AID aid, string name, KnowledgePersistent knowledgePersistent);

		//
		// Module API.
		//
		bool HasClient { get; }
		IPersistenceClient CreateClient(AID aid);
	}
}
