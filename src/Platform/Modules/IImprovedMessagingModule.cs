/*
 * Declares per-agent subscription to incoming messages, conversations and conversation messages.
 * Each kind has its own delegate type, whose arguments come from the Default module's event-args
 * classes. Every Register method has a matching Deregister method.
 */
namespace AgentService.Platform.Modules
{
	using AgentService.Platform.AMS;
	using AgentService.Platform.MTS;

	/// <summary>
	/// The sender is typed as object and the payload comes in the args.
	/// </summary>
	public delegate void IncomingMessage(object sender, AgentService.Platform.Modules.Default.IncomingMessageEventArgs args);
	
	public delegate void IncomingConversation(object sender, AgentService.Platform.Modules.Default.IncomingConversationEventArgs args);
	
	public delegate void IncomingConversationMessage(object sender, AgentService.Platform.Modules.Default.IncomingConversationMessageEventArgs args);
	
	
	/// <summary>
	/// Handlers are registered per AID, so one module can serve separate listeners for different
	/// agents.
	/// </summary>
	public interface IImprovedMessagingModule
	{
		void RegisterToIncomingMessage(IncomingMessage messageIncoming, AID agent);

		void RegisterToIncomingConversation(IncomingConversation conversationIncoming, AID agent);
		
		void RegisterToIncomingConversationMessage(IncomingConversationMessage conversationIncoming, AID agent);
		
		/// <summary>
		/// Each Deregister method takes the same handler type and AID as its Register counterpart.
		/// </summary>
		void DeregisterToIncomingMessage(IncomingMessage messageIncoming, AID agent);
		
		void DeregisterToIncomingConversation(IncomingConversation conversationIncoming, AID agent);
		
		void DeregisterToIncomingConversationMessage(IncomingConversationMessage conversationIncoming, AID agent);
	}
}
