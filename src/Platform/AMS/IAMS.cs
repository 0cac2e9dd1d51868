namespace AgentService.Platform.AMS
{
    using System;
    using System.Runtime.Remoting.Channels;
    using System.Xml.Serialization;

    using AgentService.Agent;
    using AgentService.Agent.Runtime;
    using AgentService.Platform;
    using AgentService.Platform.Modules;
    using AgentService.Platform.MTS;
    using AgentService.Agent.Behaviour;

	/// <summary>
	/// Main interface for the AMS. All operations regarding an AMS instance
	/// comply to this interface. 
	/// </summary>
	public interface IAMS
	{
		/// <summary>
		/// Lookups in this collection are linear, so their cost grows with the number of agents.
		/// </summary>
		AgentDescriptionCollection RegisteredAgents	{ get; }
        IWhitePagesServer WhitePages { get; }

		void Register(IAgent agent, string configFile, bool bPersist);

		void Activate(AID aid);

		void ActivateAll();
		
		/// <summary>
		/// Resume takes the agent object, ResumeAgent takes an AID, and ResumeFrom takes a
		/// persisted agent.
		/// </summary>
		void Resume(IAgent agent);

		bool Deregister(AID aid, bool bDestroy);

		void ResumeFrom(AgentPersistent persistent);

		void Execute(AID aid);

		/// <summary>
		/// Request moving agent <paramref name="aid"/> to destination
		/// </summary>
		/// <param name="aid">Agent to move</param>
		/// <param name="destination">TCP address of runtime where agent should be send</param>
		/// <param name="timeout">Timeout value for the agent move</param>
		void Move(AID aid, string destination, TimeSpan timeout, bool bIsSystemRequest);
        
		bool ResumeAgent(AID aid);

		bool Suspend(AID aid);

		void SuspendAll();

		/// <summary>
		/// Terminates the agent represented by the AID.
		/// Does NOT remove it from the internal agent list.
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		bool StopAgent(AID aid);

		bool Destroy(AID aid);

		void DestroyAll();

		bool WakeUp(AID aid);

		void WakeUpAll();

		// message system additions
		void DispatchMessage(AgentMessage msg);
        
		void ResumeAgentTransferred(AgentPersistent persistedAgent, int ticket);
	}

	/// <summary>
	/// Default is 0, the value of an unset field of this type.
	/// </summary>
	public enum SourceOfInterrupt
	{
		Default,
		ResponseOfTransferRequest,
		TransferSuccesfull,
		TransferFailed
	}

	/// <summary>
	/// Values are implicit, 0 to 6 in declaration order; if they travel between runtimes, inserting
	/// or reordering members breaks peers.
	/// </summary>
	public enum TransferMessage
	{
		MoveRequest,
		ResponseToARequest,
		Request,
		SuccesfullEnd,
		UnSuccesfullEnd,
		Abort,
		SuccesfullAck
	}
}
