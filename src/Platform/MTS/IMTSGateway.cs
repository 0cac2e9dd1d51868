namespace AgentService.Platform.MTS
{
	using System.Xml.Serialization;

    using AgentService.Agent;
    using AgentService.Agent.Runtime;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.Modules;

	/// <summary>
	/// Interface for the agent communication system storage component. Decouples
	/// internal storage implementation from message passing interfaces.
	/// </summary>
	public interface IMTSGateway
	{
        #region IMTSGateway Members
		/// <summary>
		/// Every call names the agent whose queue it works on.
		/// </summary>
		bool HasMessages(AID aid);

		bool SendMessage(AgentMessage message);

        /// <summary>
        /// bRemove tells whether the returned messages are taken out of the agent's queue or left
        /// in it.
        /// </summary>
        AgentMessageCollection GetMessages(AID aid, MessageFilter filter, int max, bool bRemove);

        AgentMessage GetMessage(AID aid, MessageFilter filter, bool bRemove);

		bool RemoveMessage(AID aid, AgentMessage message);
        #endregion
	}
}
