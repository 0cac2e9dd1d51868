/*
 * The initiating side sends a Propose body under the shared "ServiceMessage" conversation id, then
 * a background thread polls that queue until a Reply or Deny for its convId arrives and moves
 * state to Accepted or Rejected. The answering side is built from the received proposal, starts in
 * Requested and answers through Accept or Reject. Once open, data messages travel under convId
 * itself, and any ConversationBody found among them is a control message that is consumed rather
 * than handed to the user. The state fields are written by the handshake thread and by callers and
 * read by polling loops. The bRemoved flag keeps removal from the message client to a single call.
 */
using System;
using System.Threading;
using AgentService.Ontology;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// A conversation carried by the ImprovedMsgClient: the initiator proposes it and a handshake
	/// thread waits for the peer to accept or reject it; both sides then exchange messages
	/// carrying the conversation id until one of them closes it.
	/// </summary>
	public class ImprovedConversation : IConversation
	{
		/// <summary>
		/// Key under which Deny, Signal and Close bodies carry their ConversationStatusCode; the
		/// handshake and handleSignal read it back with the same key.
		/// </summary>
		protected static readonly string StatusCodeLabel = "code";

		/// <summary>
		/// conversation message acl
		/// </summary>
		public static readonly string Acl = "ags:conversation";

		private ImprovedMsgClient msgClient;
		private AID owner;
		private AID peer;
		internal ConversationState state;
		internal ConversationStatusCode statusCode = ConversationStatusCode.StatusOk;
		private string convId;
		private ConversationBody body;
		/// <summary>
		/// Set once the conversation has been removed from msgClient, so Reject, Close, HasMessages
		/// and WaitForMessage never remove it twice.
		/// </summary>
		private bool bRemoved = false;
		/// <summary>
		/// Cleared by Close and Stop to end the handshake loop when no answer has come.
		/// </summary>
		private bool bRunHandShake = true;

		internal ImprovedConversation(ImprovedMsgClient msgClient, AID owner, AID peer, OntologyTypeDescriptor ontology)
		{
			if (msgClient == null) throw new ArgumentNullException("msgClient", "null reference to the message client?");
			if (owner == null) throw new ArgumentNullException("owner", "null aid?");
			if (peer == null) throw new ArgumentNullException("peer", "null aid?");
			this.msgClient = msgClient;
			this.owner = owner;
			this.peer = peer;
			this.state = ConversationState.Initial;
			// A fresh Guid per proposal; the answering side copies it from the proposal body.
			this.convId = Guid.NewGuid().ToString();
			ConversationBody conBody = new ConversationBody(convId, owner);
			conBody.Ontology = ontology;
			sendServiceMessage(conBody);
			// The proposal is already sent when polling starts; a calling thread named "greet"
			// yields a handshake thread named "greet#conv:handshake".
			new Thread(this.handleHandShake)
			{
				Name = string.Format("{0}#conv:handshake", Thread.CurrentThread.Name),
				IsBackground = true
			}.Start();
		}

		internal ImprovedConversation(ImprovedMsgClient msgClient, AID owner, AID peer)
			: this(msgClient, owner, peer, new OntologyTypeDescriptor())
		{
		}

		internal ImprovedConversation(ImprovedMsgClient msgClient, AgentMessage message)
		{
			if (msgClient == null) throw new ArgumentNullException("msgClient", "null reference to the message client?");
			if (message == null) throw new ArgumentNullException("message", "null message?");
			this.msgClient = msgClient;
			// The owner is the first recipient of the proposal and the peer is its sender.
			this.owner = message.Envelope.To[0];
			this.peer = message.Envelope.From;
			this.state = ConversationState.Requested;
			// Kept so Accept and Reject answer with the same convId and initiator, changing only
			// the verb and status code.
			this.body = (ConversationBody)message.Body;
			this.convId = body.ConvId;
		}

		public AID Owner { get { return owner; } }
		public AID Peer { get { return peer; } }
		public string ConvId { get { return convId; } }
		public ConversationState State { get { return state; } }
		public ConversationStatusCode StatusCode { get { return statusCode; } }

		#region Conversation Members

		public bool WaitForAck(TimeSpan timeout)
		{
			DateTime end = DateTime.Now + timeout;
			// A zero or negative timeout waits without limit; with two seconds it polls every 10
			// ms until the state leaves Initial or two seconds pass.
			while (state == ConversationState.Initial && (timeout <= TimeSpan.Zero || DateTime.Now < end))
				Thread.Sleep(10);
			return state == ConversationState.Accepted || state == ConversationState.Communicating || state == ConversationState.Completed;
		}

		public void Accept()
		{
			// Only a pending request can be accepted: a second Accept, or an Accept after Reject,
			// turns the state to Failed.
			if (state == ConversationState.Requested)
			{
				body.Verb = ConversationProtocol.Reply;
				sendServiceMessage(body);
				state = ConversationState.Accepted;
				msgClient.PromoteConversationId(convId);
			}
			else
				state = ConversationState.Failed;
		}

		public void Reject()
		{
			Reject(ConversationStatusCode.StatusOperation);
		}

		public void Reject(ConversationStatusCode code)
		{
			if (state == ConversationState.Requested)
			{
				body.Verb = ConversationProtocol.Deny;
				body.Add(StatusCodeLabel, code);
				state = ConversationState.Rejected;
				// Removal happens before the Deny is sent, and bRemoved stops a later Close from
				// removing it again.
				msgClient.RemoveConversation(this);
				bRemoved = true;
				sendServiceMessage(body);
			}
			else
				state = ConversationState.Failed;
		}

		public void Signal(ConversationStatusCode code)
		{
			if (state == ConversationState.Communicating)
			{
				ConversationBody conBody = new ConversationBody(convId, owner, ConversationProtocol.Signal);
				conBody.Add(StatusCodeLabel, code);
				// Sent under convId, not "ServiceMessage", so it arrives among the data messages,
				// where handleSignal consumes it; outside Communicating nothing is sent.
				msgClient.SendMessage(new AgentMessage(Acl, conBody, peer) { ConversationId = convId });
			}
		}

		public bool HasMessages()
		{
			// Completed still lets queued messages be read, while Closed only triggers the
			// removal.
			if (isOpen() || state == ConversationState.Completed)
				return msgClient.GetMessage(convId, false) != null;
			if (state == ConversationState.Closed) removeFromClient();
			return false;
		}

		public bool SendMessage(MessageBody content)
		{
			if (!isOpen())
			{
				// From Initial or Requested it just returns false, so the sender can retry once
				// accepted; from any other closed state the conversation becomes Failed.
				if (state != ConversationState.Initial && state != ConversationState.Requested)
					state = ConversationState.Failed;
				return false;
			}
			AgentMessage message = new AgentMessage("", content, peer);
			message.ConversationId = convId;
			bool sent = msgClient.SendMessage(message);
			if (sent) state = ConversationState.Communicating;
			return sent;
		}

		public AgentMessage ReceiveMessage()
		{
			if (!isOpen() && state != ConversationState.Completed) return null;
			return takeMessage(msgClient.GetMessage(convId, true));
		}

		public AgentMessage PeekMessage()
		{
			// A signal at the head updates statusCode and makes the peek return null.
			if (!isOpen()) return null;
			AgentMessage message = msgClient.GetMessage(convId, false);
			return message != null && handleSignal(message.Body) ? null : message;
		}

		/// <summary>
		/// Waits for the next message of the peer; null when the conversation is rejected or closed
		/// </summary>
		public AgentMessage WaitForMessage()
		{
			// Waits without limit for the handshake; after a rejection isOpen is false, so it
			// falls through to removal and returns null.
			while (state == ConversationState.Initial)
				Thread.Sleep(50);
			while (isOpen())
			{
				// A consumed signal yields null here, so the loop keeps polling.
				AgentMessage message = takeMessage(msgClient.GetMessage(convId, true));
				if (message != null) return message;
				Thread.Sleep(50);
			}
			removeFromClient();
			return null;
		}

		public void Close()
		{
			Close(ConversationStatusCode.StatusOk);
		}

		public void Close(ConversationStatusCode code)
		{
			lock (this)
			{
				// The lock serializes this check with the handshake thread's state changes; the
				// Close body names the peer in its initiator field.
				if (state != ConversationState.Completed && state != ConversationState.Failed && state != ConversationState.Rejected && state != ConversationState.Closed)
				{
					ConversationBody conBody = new ConversationBody(convId, peer, ConversationProtocol.Close);
					conBody.Add(StatusCodeLabel, code);
					sendServiceMessage(conBody);
				}
			}
			bRunHandShake = false;
			if (!bRemoved)
			{
				msgClient.CloseConversation(convId);
				removeFromClient();
			}
			// Set last, after removal, so HasMessages does not remove a second time.
			state = ConversationState.Closed;
		}
		#endregion

		private bool isOpen()
		{
			return state == ConversationState.Accepted || state == ConversationState.Communicating;
		}

		private void sendServiceMessage(ConversationBody conBody)
		{
			AgentMessage message = new AgentMessage(Acl, conBody, peer);
			// Every proposal, reply, denial and close travels under this one id, the queue that
			// handleHandShake scans.
			message.ConversationId = "ServiceMessage";
			msgClient.SendMessage(message);
		}

		private void removeFromClient()
		{
			if (!bRemoved)
			{
				msgClient.RemoveConversation(this);
				bRemoved = true;
			}
		}

		/// <summary>
		/// Gives the message taken from the queue to the user, unless it is a signal
		/// </summary>
		private AgentMessage takeMessage(AgentMessage message)
		{
			if (message == null) return null;
			if (state == ConversationState.Accepted) state = ConversationState.Communicating;
			return handleSignal(message.Body) ? null : message;
		}

		private bool handleSignal(MessageBody msgBody)
		{
			// Any ConversationBody counts as control and is swallowed; only a Signal changes
			// statusCode, and a code of another type becomes StatusError.
			ConversationBody conBody = msgBody as ConversationBody;
			if (conBody == null) return false;
			if (conBody.Verb == ConversationProtocol.Signal)
			{
				object obj = conBody[StatusCodeLabel];
				statusCode = obj is ConversationStatusCode ? (ConversationStatusCode)obj : ConversationStatusCode.StatusError;
			}
			return true;
		}

		private void handleHandShake()
		{
			while (bRunHandShake)
			{
				foreach (AgentMessage tmpMsg in msgClient.GetAllMessages("ServiceMessage", false))
				{
					ConversationBody tmpBody = tmpMsg.Body as ConversationBody;
					// Keeps answers from the peer to this convId and this owner's proposal,
					// skipping Propose bodies.
					if (tmpMsg.Envelope.From.Equals(peer) && tmpBody != null && tmpBody.ConvId == convId
						&& tmpBody.Initiator.Name == owner.Name && tmpBody.Verb != ConversationProtocol.Propose)
					{
						// Taken out of the queue before the state changes; a matching Close body
						// is removed too but leaves the loop running.
						msgClient.RemoveMessage(tmpMsg);
						lock (this)
						{
							if (tmpBody.Verb == ConversationProtocol.Deny)
							{
								statusCode = (ConversationStatusCode)tmpBody[StatusCodeLabel];
								state = ConversationState.Rejected;
								removeFromClient();
								return;
							}
							if (tmpBody.Verb == ConversationProtocol.Reply)
							{
								// A Reply opens the conversation and ends the thread, as a Deny
								// does above.
								state = ConversationState.Accepted;
								msgClient.PromoteConversationId(convId);
								return;
							}
						}
					}
				}
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Ends the handshake and marks the conversation Closed without sending a Close or removing
		/// it from msgClient.
		/// </summary>
		internal void Stop()
		{
			bRunHandShake = false;
			state = ConversationState.Closed;
		}
	}
}
