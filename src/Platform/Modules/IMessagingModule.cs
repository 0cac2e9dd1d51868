namespace AgentService.Platform.Modules
{
    using AgentService.Agent.Runtime;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.MTS;

	/// <summary>
	/// Notification handlers receive only the message, with no sender object and no AID, so
	/// anything about the recipient has to be read from the message itself. The NotifyAMS,
	/// NotifyMTS and NotifyDF events all use this shape.
	/// </summary>
	public delegate void MessageEventHandler(AgentMessage message);

	/// <summary>
	/// Creates instances of agent clients which are able to communicate
	/// with the messaging module. Called when an agent is loaded / awakened.
	/// This is the preferred way of obtaining clients to the messaging module.
	/// </summary>
	public interface IMessagingClientFactory
	{
		/// <summary>
		/// Creates a messaging client for this AID instance.
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		IMsgClient CreateClient(AID aid);
	}

	/// <summary>
	/// This interface defines the coordination semantics between agents in the platform.
	/// Is designed to be subclassed for particular methods of transport across platforms.
	/// </summary>
	public interface IMessagingModule : IPlatformModule
	{
		//
		// Management API
		//

		/// <summary>
		/// Creates a queue for an agent. This method should be used by the platform
		/// when registering new agents. Agent behaviours SHOULD NOT CALL THIS DIRECTLY.
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		bool CreateAgentQueue(AID aid);

		/// <summary>
		/// Removes the queue of an agent.
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		bool RemoveAgentQueue(AID aid);

		/// <summary>
		/// Preferred way of obtaining messaging clients for access to messaging services.
		/// Created when an agent instance is loaded, where its implied an agent
		/// identifier is being created.
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		IMsgClient CreateClient(AID aid);
		
		/// <summary>
		/// Defines wheter or not a particular messaging module supports
		/// creation of client objects.
		/// </summary>
		bool HasClient { get; }

		//
		// Coordination API
		//

		/// <summary>
		/// Check if the message queue of an agent is empty.
		/// </summary>
		/// <param name="aid"></param>
		/// <returns></returns>
		bool HasMessages(AID aid);

		/// <summary>
		/// Send the specified message, according to MTS.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		bool SendMessage(AgentMessage message);

		/// <summary>
		/// Remove first message in queue of messages waiting for agent with <paramref name="aid"/>.
		/// Should block or else throw an exception.
		/// </summary>
		/// <returns></returns>
		AgentMessage ReceiveMessage(AID aid);

		/// <summary>
		/// Remove message in queue of messages waiting for agent with <paramref name="aid"/>.
		/// Should block or else throw an exception.
		/// </summary>
		/// <returns></returns>
		AgentMessageCollection GetMessages(AID aid, MessageFilter filter, int max, bool bRemove);

		/// <summary>
		/// Retrieves a message from the queue.
		/// </summary>
		AgentMessage GetMessage(AID aid, MessageFilter filter, bool bRemove);

		/// <summary>
		/// Delete all messages that match <paramref name="message"/> irrespective of content.
		/// Only removes if equal from sender, receivers, replyTo, conversationId and message type.
		/// </summary>
		bool RemoveMessage(AID aid, AgentMessage message);

		/// <summary>
		/// Pass a notify agent with message argument so the message module
		/// can dispatch messages efficiently (no polling).
		/// This event dispatches the non-filtered messages.
		/// </summary>
		event MessageEventHandler NotifyAMS;
		/// <summary>
		/// NotifyMTS and NotifyDF are separate events that share the NotifyAMS handler type.
		/// Attaching to one of them delivers nothing raised on the others, so a subscriber has to
		/// attach to each event it wants.
		/// </summary>
		event MessageEventHandler NotifyMTS;
		event MessageEventHandler NotifyDF;

		/// <summary>
		/// Clear all messages in the message queue.
		/// </summary>
		void ClearAllMessages();

		/// <summary>
		/// Clear all messages that are addressed to an agent but aren't delivered.
		/// </summary>
		bool ClearAllMessages(AID aid);

		/// <summary>
		/// Concrete name for the underlying message transport (TCP, HTTP, and so on ...)
		/// </summary>
		string TransportProfile { get; }
	}
}
