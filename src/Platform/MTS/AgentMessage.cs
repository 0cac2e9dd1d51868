using System;
using System.Runtime.Serialization;
using AgentService.Platform.AMS;

namespace AgentService.Platform.MTS
{
	/// <summary>
	/// A message exchanged by agents: an envelope (sender, receivers, date), a body and
	/// the id of the conversation it belongs to.
	/// </summary>
	/// <remarks>
	/// A plain message belongs to the conversation "SimpleMessage"; the handshake messages of
	/// a conversation belong to "ServiceMessage"; the other messages of a conversation carry its id.
	/// </remarks>
	[Serializable]
	[DataContract]
	public class AgentMessage
	{
		/// <summary>
		/// The conversation id of a message that belongs to no conversation
		/// </summary>
		public static readonly string SimpleMessage = "SimpleMessage";

		/// <summary>
		/// Each instance gets a fresh id. Equals and GetHashCode use only the id, so a deserialized
		/// copy equals its source, while two messages with identical content do not.
		/// </summary>
		[DataMember] private string id = Guid.NewGuid().ToString();
		[DataMember] private string acl = "";
		[DataMember] private MessageEnvelope envelope = new MessageEnvelope();
		[DataMember] private MessageBody body;
		/// <summary>
		/// The default of SimpleMessage makes a message built without a conversation a plain
		/// message.
		/// </summary>
		[DataMember] private string conversationId = SimpleMessage;

		/// <summary>
		/// Creates an empty message
		/// </summary>
		public AgentMessage() : this("", new MessageBody(), new AID[0])
		{
		}
		/// <summary>
		/// Creates a message for one receiver
		/// </summary>
		public AgentMessage(string acl, MessageBody body, AID to) : this(acl, body, new AID[] { to })
		{
		}
		/// <summary>
		/// Creates a message for several receivers
		/// </summary>
		public AgentMessage(string acl, MessageBody body, AID[] to)
		{
			this.acl = acl;
			this.body = body;
			// The receivers are added to the envelope's own list; the array itself is not kept.
			foreach (AID aid in to) envelope.To.Add(aid);
		}
		/// <summary>
		/// Creates a message of a conversation with the given envelope
		/// </summary>
		public AgentMessage(MessageEnvelope envelope, MessageBody body, string conversationId)
		{
			// The envelope is stored by reference, so later changes to it show in this message.
			// The acl stays empty here.
			this.envelope = envelope;
			this.body = body;
			this.conversationId = conversationId;
		}

		/// <summary>
		/// Gets the envelope: sender, receivers and date
		/// </summary>
		public MessageEnvelope Envelope { get { return envelope; } }
		/// <summary>
		/// Gets the body of the message
		/// </summary>
		public MessageBody Body { get { return body; } }
		/// <summary>
		/// Gets the communication language of the message
		/// </summary>
		public string Acl { get { return acl; } }
		/// <summary>
		/// Gets or sets the id of the conversation the message belongs to
		/// </summary>
		public string ConversationId
		{
			get { return conversationId; }
			set { conversationId = value; }
		}

		/// <summary>
		/// Creates the answer to this message: from its receiver to its sender, in the same conversation
		/// </summary>
		/// <param name="bCopyBody">true to give the answer the items of this message's body</param>
		public AgentMessage Reply(bool bCopyBody)
		{
			// AddRange makes new items holding the same values, so replacing a value in the reply
			// leaves this message's body unchanged.
			MessageBody replyBody = new MessageBody();
			if (bCopyBody) replyBody.Items.AddRange(body.Items);
			// The reply goes to this message's sender and gets its own id and a new envelope date.
			AgentMessage reply = new AgentMessage(acl, replyBody, envelope.From);
			// Only the first receiver becomes the reply's sender. With no receivers, the reply's
			// sender stays null.
			if (envelope.To.Count > 0) reply.envelope.From = envelope.To[0];
			// This keeps the answer in the same conversation, SimpleMessage included.
			reply.conversationId = conversationId;
			return reply;
		}

		/// <summary>
		/// Two messages are equal when one is a copy of the other
		/// </summary>
		public override bool Equals(object obj)
		{
			AgentMessage other = obj as AgentMessage;
			return other != null && other.id == id;
		}

		/// <summary>
		/// The hash code uses the same id as Equals, keeping the two consistent.
		/// </summary>
		public override int GetHashCode()
		{
			return id.GetHashCode();
		}
	}
}
