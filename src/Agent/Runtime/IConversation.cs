using System;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// A conversation between two agents: opened by one, accepted or rejected by the other,
	/// then carrying the messages they exchange until one of them closes it.
	/// </summary>
	public interface IConversation
	{
		/// <summary>
		/// The agent holding this side of the conversation
		/// </summary>
		AID Owner { get; }
		/// <summary>
		/// The agent on the other side
		/// </summary>
		AID Peer { get; }
		/// <summary>
		/// The id shared by both sides
		/// </summary>
		string ConvId { get; }
		/// <summary>
		/// The state of the conversation
		/// </summary>
		ConversationState State { get; }
		/// <summary>
		/// The last status code signalled or given at rejection
		/// </summary>
		ConversationStatusCode StatusCode { get; }
		/// <summary>
		/// Waits until the peer accepts or rejects the conversation; true if accepted
		/// </summary>
		bool WaitForAck(TimeSpan timeout);
		/// <summary>
		/// Accept and Reject apply only to a conversation proposed by the peer.
		/// </summary>
		void Accept();
		void Reject();
		void Reject(ConversationStatusCode code);
		void Signal(ConversationStatusCode code);
		bool HasMessages();
		/// <summary>
		/// Returns whether the message was sent.
		/// </summary>
		bool SendMessage(MessageBody content);
		AgentMessage ReceiveMessage();
		AgentMessage PeekMessage();
		/// <summary>
		/// Blocks until a message arrives or the conversation ends.
		/// </summary>
		AgentMessage WaitForMessage();
		void Close();
		void Close(ConversationStatusCode code);
	}

	/// <summary>
	/// A conversation whose messages follow an ontology
	/// </summary>
	public interface IOntologicalConversation : IConversation
	{
	}

	/// <summary>
	/// The reason given when a conversation is rejected, signalled or closed.
	/// The spellings of the same reason share one value.
	/// </summary>
	[Serializable]
	public enum ConversationStatusCode
	{
		/// <summary>
		/// Aliases share a value, so they cannot be told apart at run time. ToString may return
		/// either spelling, and a switch cannot list both names as separate cases.
		/// </summary>
		StatusOk = 0,
		NONE = StatusOk,
		StatusOperation,
		INVALID = StatusOperation,
		StatusError,
		UNKNOWN = StatusError
	}

	/// <summary>
	/// Handles a conversation opened by another agent
	/// </summary>
	public delegate void ConversationDelegate(object sender, ConversationArgs args);

	/// <summary>
	/// The conversation an agent is asked to take part in
	/// </summary>
	public class ConversationArgs : EventArgs
	{
		private IConversation conversation;

		/// <summary>
		/// The conversation is stored as given; it is not checked for null.
		/// </summary>
		public ConversationArgs(IConversation conversation)
		{
			this.conversation = conversation;
		}

		/// <summary>
		/// Gets the conversation
		/// </summary>
		public IConversation Conversation { get { return conversation; } }
	}
}
