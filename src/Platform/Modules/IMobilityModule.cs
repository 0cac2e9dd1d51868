namespace AgentService.Platform.Modules
{
	using System.Xml.Serialization;

	using AgentService.Agent;
	using AgentService.Agent.Behaviour;
	using AgentService.Platform.MTS;
	using AgentService.Platform.AMS;
	using AgentService.Agent.Runtime;

	/// <summary>
	/// Raised with the persisted form of an agent that has arrived, plus a ticket. The platform
	/// subscribes AMS.ResumeAgentTransferred only on the first additional module that implements
	/// this interface.
	/// </summary>
	public delegate void MobilityEventHandler(AgentPersistent persistedAgent, int ticket);
	
	/// <summary>
	/// This will bring the mobility of agents.
	/// </summary>
	public interface IMobilityModule
	{
		/// <summary>
		/// This event should be thrown when a agent arrives in a new place.
		/// </summary>
		event MobilityEventHandler agentTransferred;

		/// <summary>
		/// This method should move an agent from a source platform like X ,to the destination B.
		/// </summary>
		/// <param name="profile"> The AgentProfile of the agent that moves to platform B. It includes all the details needed to instantiate it. </param>
		/// <param name="agentPersisted"> The Persisted version of the agent to be moved. </param>
		/// <param name="destinationPlatform"> The platform the agent will move. </param>
		/// <returns> Should return if the command to move the agent was successfull. </returns>
		bool MoveAgent(AgentProfile profile, AgentPersistent agentPersisted, string destinationPlatform);
	}
}
