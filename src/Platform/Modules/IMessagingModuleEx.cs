/*
 * Extends the messaging module with overloads keyed by an integer conversation identifier.
 * Behaviours use them to send, receive, peek and check messages inside one conversation, opened
 * with OpenConversation and ended with CloseConversation.
 */
namespace AgentService.Platform.Modules
{
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Lifetime;

	using AgentService.Agent.Behaviour;
	using AgentService.Agent.Runtime;
	using AgentService.Platform.AMS;
	using AgentService.Platform.MTS;
	using AgentService.Platform.Modules.Default;

	
	/// <summary>
	/// Extended Messaging module interface.
	/// </summary>
	public interface IMessagingModuleEx : IMessagingModule, IPlatformModule
	{
		//
		// For conversation-enabled agent behaviours.
		//
		AgentMessage ReceiveMessage(AID aid, int convID);
		AgentMessage PeekMessage(AID aid, int convID);
		/// <summary>
		/// Conversation ids here are ints, whereas IRemoteMsgClient identifies conversations by
		/// string.
		/// </summary>
		bool SendMessage(AgentMessage message, int convID);
		IConversation OpenConversation(AID from, AID to);
		/// <summary>
		/// Takes only the id, with no AID, unlike the receive, peek and check calls.
		/// </summary>
		void CloseConversation(int convID);
		bool HasMessages(AID aid, int convID);
	}
}
