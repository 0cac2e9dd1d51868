using AgentService.Agent;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;

namespace AgentService.Platform.MTS
{
	/// <summary>
	/// The messaging service of an agent: messages and conversations with other agents
	/// </summary>
	public interface IMsgService
	{
		/// <summary>
		/// Raised when another agent opens a conversation with the owner of the service
		/// </summary>
		event ConversationDelegate OnIncomingConversation;
		/// <summary>
		/// Gets the delegate that stops the owner of the service
		/// </summary>
		AgentDelegate GetStopAgentDelegate();
		/// <summary>
		/// Opens a conversation with another agent
		/// </summary>
		IConversation OpenConversation(AID to);
		/// <summary>
		/// Opens a conversation with another agent on an ontology
		/// </summary>
		IOntologicalConversation OpenConversation(AID to, AgentService.Ontology.Ontology onto);
		/// <summary>
		/// Tells whether plain messages wait in the queue
		/// </summary>
		bool HasMessages();
		/// <summary>
		/// Sends a message
		/// </summary>
		bool SendMessage(AgentMessage message);
		/// <summary>
		/// Takes the first plain message of the queue, null if none
		/// </summary>
		AgentMessage ReceiveMessage();
		/// <summary>
		/// Takes the messages the filter accepts, waiting for one if blocking
		/// </summary>
		AgentMessageCollection ReceiveMessage(MessageFilter filter, bool blocking);
		/// <summary>
		/// Waits for a plain message
		/// </summary>
		AgentMessage WaitForMessage();
		/// <summary>
		/// Gets the first plain message of the queue without taking it, null if none
		/// </summary>
		AgentMessage PeekMessage();
		/// <summary>
		/// Gets every plain message of the queue
		/// </summary>
		AgentMessageCollection GetAllMessages(bool bRemove);
		/// <summary>
		/// Removes a message from the queue
		/// </summary>
		bool RemoveMessage(AgentMessage message);
	}
}
