/*
 * Runs one conversation between an owner agent and a peer agent on top of a RemoteMsgClient.
 * Handshake traffic goes under the fixed conversation id "ServiceMessage", and data goes under a
 * per-conversation GUID. The initiating side sends a request and polls on a background thread for
 * the peer's Reply, Deny or Close. The responding side is built from that request in the Requested
 * state and answers with Accept or Reject. The state field, written by both the caller and the
 * handshake thread, decides what each operation may do, and out-of-turn calls mostly set Failed.
 * Incoming messages whose body is a ConversationBody are treated as control traffic, consumed and
 * not returned.
 */
using System;
using System.Threading;
using AgentService.Ontology;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// this class represents a remote conversation which associates two agents.
	/// </summary>
	[Serializable]
	[System.Runtime.Serialization.DataContract]
	public class RemoteConversation: IConversation
	{
		/// <summary>
		/// Key under which a ConversationStatusCode is stored in a ConversationBody, for Reject,
		/// Signal and Close, and read back by handleSignal and the handshake thread.
		/// </summary>
		protected static readonly string StatusCodeLabel = "code";

		/// <summary>
		/// conversation message acl
		/// </summary>
		public static readonly string Acl = "ags:conversation" ;
		
		private RemoteMsgClient msgClient;
		private AID owner;
		private AID peer;
		/// <summary>
		/// Internal and written from both the caller's thread and the handshake thread. Only the
		/// handshake writes, Close's send check and the Close message take lock(this).
		/// </summary>
		internal ConversationState state;
		private string convId;
		[System.Runtime.Serialization.DataMember]
		private ConversationBody body;
		[System.Runtime.Serialization.DataMember]
		private MessageEnvelope envelope;
		
		[System.Runtime.Serialization.DataMember]
		public AID Owner
		{
			get { return this.owner; }
			set { this.owner = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public AID Peer
		{
			get { return this.peer; }
			set { this.peer = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public ConversationState State
		{
			get { return this.state; }
			set { this.state = value; }
		}

		[System.Runtime.Serialization.DataMember]
		public ConversationStatusCode StatusCode
		{
			get { return statusCode; }
			set { statusCode = value; }
		}

		/// <summary>
		/// Updated from an incoming Signal (handleSignal) or Deny (handshake thread).
		/// </summary>
		internal ConversationStatusCode statusCode = ConversationStatusCode.StatusOk;
		[System.Runtime.Serialization.DataMember]
		private bool bRemoved = false;
		[System.Runtime.Serialization.DataMember]
		private bool bRunHandShake = true ;
		[System.Runtime.Serialization.DataMember]
		public string ConvId
		{
			get { return convId; }
			set { convId = value; }
		}

		/// <summary>
		/// Initiator side. It validates its arguments, picks a fresh GUID as convId, sends a
		/// request body carrying that id and the owner as initiator, and starts the handshake
		/// thread. The state stays Initial until that thread sees the peer's answer.
		/// </summary>
		internal RemoteConversation(RemoteMsgClient msgClient, AID owner, AID peer, OntologyTypeDescriptor ontology)
		{
			if(msgClient == null) throw new ArgumentNullException("msgClient","null reference to the message client?");
			this.msgClient = msgClient ;

			if(owner == null) throw new ArgumentNullException("owner","null aid?"); 
			this.owner = owner ;
		
			if(peer == null) throw new ArgumentNullException("peer","null aid?"); 
			this.peer = peer ;

			this.state = ConversationState.Initial;
			this.convId = Guid.NewGuid().ToString();
			ConversationBody conBody = new ConversationBody(convId,this.owner);
			conBody.Ontology = ontology;
			AgentMessage message = new AgentMessage(Conversation.Acl,conBody,new AID[]{this.peer});
			message.Envelope.From = owner;
			// The request goes out under the shared "ServiceMessage" id so the peer receives it
			// apart from data traffic, which is tagged with convId.
			message.ConversationId = "ServiceMessage";
			this.msgClient.SendMessage(message);
				
			// The thread is named after the creating thread plus a handshake suffix and runs at
			// Highest priority.
			new Thread(this.handleHandShake)
			{
				Name = string.Format("{0}#conv:handshake", Thread.CurrentThread.Name),
				Priority = ThreadPriority.Highest
			}.Start();
		}

		internal RemoteConversation(RemoteMsgClient msgClient, AID owner, AID peer) : this(msgClient, owner, peer,new OntologyTypeDescriptor())
		{
		}

		/// <summary>
		/// Responder side. The owner is the first recipient of the request, the peer is its sender,
		/// and convId is taken from the request body. The direct cast throws InvalidCastException
		/// if the body is not a ConversationBody.
		/// </summary>
		internal RemoteConversation(RemoteMsgClient msgClient ,AgentMessage message, OntologyTypeDescriptor ontology)
		{
			if(msgClient == null) throw new ArgumentNullException("msgClient","null reference to the message client?");
			this.msgClient = msgClient ;
		
			if(message == null) throw new ArgumentNullException("message","null message?"); 

			this.owner = message.Envelope.To[0];
			this.peer = message.Envelope.From ;
			this.state = ConversationState.Requested;
			
			this.body = message.Body as ConversationBody ;
			this.convId = ((ConversationBody)message.Body).ConvId ;
		}

		internal RemoteConversation(RemoteMsgClient msgClient, AgentMessage message) : this(msgClient, message, new OntologyTypeDescriptor())
		{
		}

		#region Conversation Members

		public bool WaitForAck(TimeSpan timeout)
		{
			// Polls every 10 ms. The timeout is divided into 10 ms ticks: for 30 ms, timeOutValue
			// is 3, and retry stays true through 3, 2 and 1 and turns false at 0, so it sleeps 4
			// times. With a timeout of 0 or less, retry never turns false.
			int totalValue = (int)timeout.TotalMilliseconds ;
			int timeOutValue = totalValue/10 ;
			bool retry = true; 


			while(retry)
			{
				switch(state)
				{
					case ConversationState.Accepted:
					case ConversationState.Communicating:
						return true;
					case ConversationState.Rejected:
					case ConversationState.Closed:
						return false ;
					case ConversationState.Completed:
						return true;
					default:
						if(totalValue>0)
							retry = (timeOutValue--)>0 ;
						Thread.Sleep(10);
						break;
				}
			}

			// Rechecked after the timeout because the handshake thread may have changed the state
			// during the last sleep. Here Completed counts as false.
			return state == ConversationState.Accepted || state == ConversationState.Communicating ;
		}

		public void Accept()
		{
			// Only a pending request can be accepted. It sends the Reply verb under
			// "ServiceMessage", marks the conversation Accepted and promotes convId for the owner
			// on the client. In any other state nothing is sent and the state becomes Failed.
			if(state == ConversationState.Requested)
			{
				this.body.Verb = ConversationProtocol.Reply ;
				AgentMessage message = new AgentMessage(Conversation.Acl, this.body, new AID[]{this.peer});				
				message.ConversationId = "ServiceMessage";
				message.Envelope.From = owner ;
				this.msgClient.SendMessage(message);
				this.state = ConversationState.Accepted;
				msgClient.PromoteConversationId(this.owner,this.convId);
			}
			else
			{
				this.state = ConversationState.Failed;
			}
		}

		public void Reject()
		{
			this.Reject(ConversationStatusCode.StatusOperation);
		}

		public void Reject(ConversationStatusCode code)
		{
			// The Deny carries the status code so the initiator's handshake thread can store it.
			// The conversation is removed from the client before the Deny is sent. A call outside
			// Requested sends nothing and sets Failed.
			if(this.state == ConversationState.Requested)
			{
				this.body.Verb = ConversationProtocol.Deny ;
				this.body.Add(StatusCodeLabel,code);
				this.state = ConversationState.Rejected;
				this.msgClient.RemoveConversation(this);
				this.bRemoved = true ;
				AgentMessage message = new AgentMessage(Conversation.Acl,this.body,new AID[]{this.peer});
				message.Envelope.From = owner ;
				message.ConversationId = "ServiceMessage";
				this.msgClient.SendMessage(message);
			}
			else
			{
				this.state = ConversationState.Failed;
			}
		}

		public void Signal(ConversationStatusCode code)
		{
			// Only sent while Communicating, and under convId rather than "ServiceMessage", so the
			// peer meets it in its normal receive path, where handleSignal consumes it. In other
			// states the call does nothing.
			if(state == ConversationState.Communicating)
			{
				ConversationBody conBody = new ConversationBody(this.convId,this.owner,ConversationProtocol.Signal);
				conBody.Verb = ConversationProtocol.Signal ;
				conBody.Add(StatusCodeLabel,code);
				AgentMessage message = new AgentMessage(Conversation.Acl, conBody, new AID[]{this.peer});
				message.Envelope.From = owner ;
				message.ConversationId = convId ;
				this.msgClient.SendMessage(message);
			}
		}

		public bool HasMessages()
		{
			// Uses the same client call as PeekMessage. A Closed conversation is removed once and
			// then moved to Failed, so later calls just return false.
			if(this.state == ConversationState.Accepted || this.state == ConversationState.Communicating || this.state== ConversationState.Completed)
			{
				return this.msgClient.GetMessage(this.owner,this.convId,false) != null ;
			}
			else if(this.state== ConversationState.Initial)
			{
				return false ;
			}
			else if(this.state == ConversationState.Closed)
			{
				if(!bRemoved)
				{
					this.msgClient.RemoveConversation(this);
					bRemoved = true ;
				}

				this.state = ConversationState.Failed ;
				return false;
			}
			else 
				return false ;
		}

		public bool SendMessage(MessageBody content)
		{
			// The first successful send moves Accepted to Communicating. Initial and Requested
			// return false and keep their state, since the handshake may still finish. Any other
			// state becomes Failed.
			if(this.state == ConversationState.Accepted || this.state == ConversationState.Communicating)
			{
				if(envelope == null)
				{
					envelope = new MessageEnvelope();
					envelope.To.RemoveAll();
					envelope.To.Add(this.peer);
					envelope.From = this.owner;
				}


				AgentMessage message = new AgentMessage(this.envelope,content,convId);
				bool tmpFlag = this.msgClient.SendMessage(message);
				if(tmpFlag)
				{
					this.state = ConversationState.Communicating ;
				}

				return tmpFlag ;
				
			}
			else if(this.state == ConversationState.Initial || this.state == ConversationState.Requested)
			{
				return false ;
			}
			else
			{
				this.state = ConversationState.Failed;
				return false ;
			}
		}

		public AgentMessage ReceiveMessage()
		{
			AgentMessage message = null ;
			
			// Completed is allowed here, unlike in PeekMessage and SendMessage. A received control
			// message is consumed and null is returned, so null does not always mean the queue was
			// empty.
			if(this.state == ConversationState.Accepted || this.state == ConversationState.Communicating  || this.state == ConversationState.Completed)
			{
				message = this.msgClient.GetMessage(this.owner,this.convId,true);
                if (message != null)
                {
                    if (this.state == ConversationState.Accepted)
                    {
                        this.state = ConversationState.Communicating;
                    }

                    if (handleSignal(message.Body))
                    {
                        message = null;
                    }

                }
			}
			else if(state == ConversationState.Initial)
			{
				 
			}
			else
			{
				// Initial is left unchanged so a call made before the handshake completes does no
				// harm. Requested and the closed states become Failed.
				this.state = ConversationState.Failed;
			}
			return message ;
		}

		public AgentMessage PeekMessage()
		{
			AgentMessage message = null ;

			if (this.state == ConversationState.Accepted || this.state == ConversationState.Communicating)
			{
				message = this.msgClient.GetMessage(this.owner,this.convId,false);
                if (message != null)
                {
                    // Set even when the peeked message turns out to be a control message that is
                    // then hidden by returning null.
                    this.state = ConversationState.Communicating;
                }

				if(message != null && handleSignal(message.Body))
				{
					return null ;
				}
			}
			else if(state == ConversationState.Initial)
			{
				 
			}
			else
			{
				this.state = ConversationState.Failed ;
			}
			return message ;
		}

		public AgentMessage WaitForMessage()
		{
			if(this.state == ConversationState.Accepted || this.state == ConversationState.Communicating)
			{
				return doWaitForMessage();
			}
			else if(this.state == ConversationState.Initial )
			{
				// Waits in 1.5 s steps for the handshake thread to move the state out of Initial.
				// If it moves to Rejected or Closed, doWaitForMessage returns null. Requested is
				// not waited on and becomes Failed.
				do
				{
					Thread.Sleep(1500);
				}while(this.state == ConversationState.Initial);
				return doWaitForMessage();
			}
			else
			{
				this.state = ConversationState.Failed;
				return null ;
			}
		}

		private AgentMessage doWaitForMessage()
		{
            AgentMessage message = null;
			// Loops without pausing until a data message arrives. Closed, Failed or Rejected ends
			// the wait with null and removes the conversation once. Control messages are consumed
			// and skipped.
			do
			{
                if (this.state == ConversationState.Closed || this.state == ConversationState.Failed || this.state == ConversationState.Rejected)
                {
                    if (!bRemoved)
                    {
                        this.msgClient.RemoveConversation(this);
                        this.bRemoved = true;
                    }
                    return null ;
                }
				AgentMessageCollection messages = this.msgClient.GetAllMessages(this.owner,this.convId,false);
				if(messages.Count!=0)
				{
					message = messages[0];
					// The first message is removed explicitly because it was fetched with the same
					// non-removing call PeekMessage uses.
					this.msgClient.RemoveMessage(this.owner,message);
					this.state = ConversationState.Communicating;
					if(message!=null && handleSignal(message.Body))
					{
						message = null;
						continue;
					}
					break;
				}
			}while(message == null);
			return message ;
		}

		public void Close()
		{
			this.Close(ConversationStatusCode.StatusOk);
		}

		public void Close(ConversationStatusCode code)
		{
			// Same lock the handshake thread takes when changing state, so the state check and the
			// send happen together with respect to that thread. Completed, Failed and Rejected
			// send no Close message.
			lock(this)
			{
                if (state != ConversationState.Completed && state != ConversationState.Failed && state != ConversationState.Rejected)
                {
                    // The peer is given as initiator because the receiving side's handshake thread
                    // matches the initiator's name against its own owner.
                    ConversationBody conBody = new ConversationBody(convId, peer, ConversationProtocol.Close);
                    conBody.Add(StatusCodeLabel, code);
                    AgentMessage message = new AgentMessage(ImprovedConversation.Acl, conBody, new AID[] { peer });
                    message.ConversationId = "ServiceMessage";
                    message.Envelope.From = owner;
                    this.msgClient.SendMessage(message);
                }
			}
			if(!bRemoved)
			{
				this.msgClient.CloseConversation(this.owner,this.convId);
				bRemoved = true ;
			}
			
			// Set unconditionally, so a Close from any state leaves the conversation Closed.
			this.state = ConversationState.Closed;
		}
		#endregion

		private bool handleSignal(MessageBody body)
		{
			// Any ConversationBody counts as control traffic and returns true. Only the Signal
			// verb updates statusCode, and a stored value that is not a status code gives
			// StatusError.
			ConversationBody  conBody = body as ConversationBody ;
			if(conBody!=null)
			{
				if(conBody.Verb == ConversationProtocol.Signal)
				{
					try
					{
						statusCode = (ConversationStatusCode)conBody[StatusCodeLabel] ;
					}
					catch(InvalidCastException)
					{
						statusCode = ConversationStatusCode.StatusError ;
					}
				}
				return true ;
			}
			else
				return false ;
		}

		private void handleHandShake()
		{
			// Every second, scans the owner's "ServiceMessage" queue for a message from the peer
			// with this convId and the owner as initiator. That message is removed. Deny sets
			// Rejected with its code, Reply sets Communicating and promotes the id, and Close sets
			// Closed; each of these ends the thread. A matched message with another verb is
			// removed and polling continues. Non-matching messages are left queued for others.
			while(bRunHandShake)
			{
				AgentMessageCollection messages = this.msgClient.GetAllMessages(this.owner,"ServiceMessage",false);

				foreach(AgentMessage tmpMsg in messages)
				{
					if(tmpMsg.Envelope.From.Equals(this.peer))
					{
						ConversationBody tmpBody = tmpMsg.Body as ConversationBody;
						if(tmpBody!=null)
						{
							if(tmpBody.ConvId.Equals(this.convId) && tmpBody.Initiator.Name.Equals(this.owner.Name))
							{
								this.msgClient.RemoveMessage(this.owner,tmpMsg);
						
								if(tmpBody.Verb == ConversationProtocol.Deny)
								{
									lock(this)
									{
										this.state = ConversationState.Rejected;
										this.statusCode = (ConversationStatusCode)tmpBody[StatusCodeLabel];
										this.msgClient.RemoveConversation(this);
										return;
									}
								}
								else if(tmpBody.Verb == ConversationProtocol.Reply)
								{
									lock(this)
									{
										this.state = ConversationState.Communicating;
										this.msgClient.PromoteConversationId(this.owner,tmpBody.ConvId);
										return;
									}
								}
								else if(tmpBody.Verb == ConversationProtocol.Close)
								{
									lock(this)
									{
										this.state = ConversationState.Closed;
										this.msgClient.RemoveConversation(this.owner,this.convId);
										return;
									}
								}
							}
						}
					}
				}
				Thread.Sleep(1000);
			}
		}

		internal void Stop()
		{
			// Stops the handshake loop after its current sleep and marks the conversation Closed.
			// The client is not notified.
			this.bRunHandShake = false ;
			this.state = ConversationState.Closed;
		}

	}
}
