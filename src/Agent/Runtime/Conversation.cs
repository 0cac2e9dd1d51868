/*
 * Runs one two-party conversation between an owner and a peer over the agent's message client. The
 * initiating constructor sends an opening body on the shared "ServiceMessage" queue and starts a
 * handshake thread that turns the peer's Reply, Deny or Close into ACTIVE, DENIED or CLOSED. The
 * receiving constructor rebuilds the other side from that opening message, and Accept or Reject
 * answers it. Once active, content travels under the conversation id, and the send, receive and
 * wait methods move the state to REPLYING, or to UNKNOWN on misuse. The caller's thread and the
 * handshake thread share the state field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using System.Threading;
using AgentService.Ontology;
using System.Runtime.Serialization;

namespace AgentService.Agent.Runtime
{
    /// <summary>
    /// This class manage a conversation
    /// </summary>
    [Serializable]
    [DataContract]
    public class Conversation : IConversation
    {

        #region Private Fields
        /// <summary>
        /// Key under which a ConversationStatusCode is stored in a ConversationBody by Reject,
        /// Signal and Close, and read back by handleSignal and the handshake loop.
        /// </summary>
        protected static readonly string StatusCodeLabel = "code";
        /// <summary>
        /// Protocol string put on every control message built here: opening, reply, deny, signal
        /// and close.
        /// </summary>
        public static readonly string Acl = "ags:conversation";

        /// <summary>
        /// Cast to DefaultMsgClient in the constructors, so any other IMsgClient implementation
        /// throws InvalidCastException there.
        /// </summary>
        private DefaultMsgClient msgClient;
        private AID owner;
        private AID peer;
        /// <summary>
        /// Read and written both by the caller's thread and by the handshake thread; only Close and
        /// the handshake take the instance lock around changes.
        /// </summary>
        internal ConversationState state;
        internal ConversationStatusCode statusCode = ConversationStatusCode.NONE;
        /// <summary>
        /// Generated by the initiator and taken from the opening body by the receiver, so both
        /// sides filter their queues by the same id.
        /// </summary>
        private string convId;
        [DataMember]
        private bool bRemoved = false;
        [DataMember]
        private bool bRunHandShake = true;

        [DataMember]
        private ConversationBody body;
        [DataMember]
        private MessageEnvelope envelope;
        private int maxAttempts = 5;
        [DataMember]
        private int attempts;
        #endregion

        #region Constructors
        /// <summary>
        /// Initiating side: validates the client and both AIDs, starts in INITIATED with a fresh
        /// GUID as id, sends the opening body to the peer on the "ServiceMessage" queue, then
        /// starts the handshake thread. The message goes out before the thread exists, so a fast
        /// reply waits in the queue until the first poll.
        /// </summary>
        internal Conversation(IMsgClient msgClient, AID owner, AID peer, OntologyTypeDescriptor ontology)
        {
            if (msgClient == null)
                throw new ArgumentNullException("msgClient", "null reference to the message client?");
            this.msgClient = (DefaultMsgClient)msgClient;
            if (owner == null)
                throw new ArgumentNullException("owner", "null aid?");
            this.owner = owner;
            if (peer == null)
                throw new ArgumentNullException("peer", "null aid?");
            this.peer = peer;
            this.state = ConversationState.INITIATED;
            attempts = 0;
            // generate a unique conversation id
            convId = Guid.NewGuid().ToString();
            // prepare the first message
            ConversationBody body = new ConversationBody(convId, this.owner);
            body.Ontology = ontology;
            AgentMessage message = new AgentMessage(Conversation.Acl, body, this.peer);
            message.ConversationId = "ServiceMessage";
            this.msgClient.SendMessage(message);
            /* start the handshake thread */
            Thread hsThr = new Thread(new ThreadStart(handleHandShake));
            // Named after the creating thread plus a suffix; an unnamed creator gives just the
            // suffix.
            hsThr.Name = string.Format("{0}#conv:handshake", Thread.CurrentThread.Name);
            hsThr.Priority = ThreadPriority.Highest;
            hsThr.Start();
        }

        internal Conversation(IMsgClient msgClient, AID owner, AID peer)
            : this(msgClient, owner, peer, new OntologyTypeDescriptor())
        {
            // intentionally empty
        }

        /// <summary>
        /// Receiving side built from the opening message: the owner is the first addressee, the
        /// peer is the sender, and the id comes from the opening ConversationBody. No handshake
        /// thread runs here, and the state stays RECEIVING until Accept or Reject.
        /// </summary>
        internal Conversation(IMsgClient msgClient, AgentMessage message, OntologyTypeDescriptor ontology)
        {
            if (msgClient == null)
                throw new ArgumentNullException("msgClient", "null reference to the message client?");
            this.msgClient = (DefaultMsgClient)msgClient;
            if (message == null)
                throw new ArgumentNullException("message", "null message?");
            owner = message.Envelope.To[0];
            peer = message.Envelope.From;
            this.state = ConversationState.RECEIVING;
            body = message.Body as ConversationBody;
            convId = body.ConvId;
            attempts = 0;
        }

        internal Conversation(IMsgClient msgClient, AgentMessage message)
            : this(msgClient, message, new OntologyTypeDescriptor())
        {
            // intentionally empty
        }

        #endregion

        #region Properties
        [DataMember]
        public AID Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        [DataMember]
        public AID Peer
        {
            get { return peer; }
            set { peer = value; }
        }

        [DataMember]
        public ConversationState State
        {
            get { return state; }
            set { state = value; }
        }

        [DataMember]
        public ConversationStatusCode StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        public string ConvId
        {
            get { return convId; }
        }

        [DataMember]
        public int MaxAttempts
        {
            get { return maxAttempts; }
            // Values of zero or below are ignored, keeping the previous value (5 by default).
            set { if (value > 0) maxAttempts = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Polls the state every 10 ms and returns true for ACTIVE, REPLYING or COMPLETED, false
        /// for DENIED or FAILED.
        /// </summary>
        public bool WaitForAck(TimeSpan timeout)
        {
            int to = (int)timeout.TotalMilliseconds;
            // Number of remaining 10 ms ticks. Example: a 2 s timeout gives to = 2000 and acc =
            // 200; the post-decrement lets 200 checks pass and the 201st ends the loop after one
            // more sleep, so about 2.01 s in all.
            int acc = to / 10;
            bool bWait = true;
            while (bWait)
            {
                switch (state)
                {
                    case ConversationState.ACTIVE:
                    case ConversationState.REPLYING:
                        return true;
                    case ConversationState.DENIED:
                    case ConversationState.FAILED:
                        return false;
                    case ConversationState.COMPLETED:
                        return true;
                    default:
                        // With a zero or negative timeout bWait never changes, so the wait lasts
                        // until the state leaves the pending states.
                        if (to > 0) bWait = (acc-- > 0);
                        Thread.Sleep(10);
                        break;
                }
            }

            // Reached only after the timeout; rechecks in case the handshake thread set ACTIVE
            // during the last sleep.
            return state == ConversationState.ACTIVE || state == ConversationState.REPLYING;
        }

        /// <summary>
        /// Use this method to accept a incoming conversation
        /// </summary>
        public void Accept()
        {
            // Works only once, on the receiving side: the opening body goes back with verb Reply,
            // which the initiator's handshake turns into ACTIVE. Any other state, including a
            // second Accept after ACTIVE, becomes UNKNOWN.
            if (state == ConversationState.RECEIVING)
            {
                body.Verb = ConversationProtocol.Reply;
                AgentMessage m = new AgentMessage(Conversation.Acl, body, peer);
                m.ConversationId = "ServiceMessage";
                msgClient.SendMessage(m);
                state = ConversationState.ACTIVE;
            }
            else
                state = ConversationState.UNKNOWN;
        }

        /// <summary>
        /// Use this method to reject a incoming conversation, the client
        /// will be notified with an incomplete acknowledge
        /// </summary>
        public void Reject()
        {
            Reject(ConversationStatusCode.INVALID);
        }

        /// <summary>
        /// Refuses a conversation, and a reasion can be supplied.
        /// </summary>
        /// <param name="code">The reasion for the refusal.</param>
        public void Reject(ConversationStatusCode code)
        {
            // The conversation is taken off the message client and flagged removed before the Deny
            // body, which holds the status code, is sent; the initiator's handshake copies that
            // code into its StatusCode and sets DENIED.
            if (state == ConversationState.RECEIVING)
            {
                body.Verb = ConversationProtocol.Deny;
                body.Add(StatusCodeLabel, code);
                state = ConversationState.DENIED;
                msgClient.RemoveConversation(this);
                bRemoved = true;
                AgentMessage m = new AgentMessage(Conversation.Acl, body, peer);
                m.ConversationId = "ServiceMessage";
                msgClient.SendMessage(m);
            }
            else
                state = ConversationState.UNKNOWN;
        }

        /// <summary>
        /// Signals an unexpected condition to the peer.
        /// </summary>
        /// <param name="code">The reasion for signaling.</param>
        public void Signal(ConversationStatusCode code)
        {
            // Only in REPLYING, after at least one message was sent or received. The signal is a
            // fresh body sent under the conversation id rather than "ServiceMessage", so it lands
            // in the peer's content queue, where the peer's handleSignal reads its code.
            if (state == ConversationState.REPLYING)
            {
                ConversationBody body = new ConversationBody(this.convId, this.owner, ConversationProtocol.Signal);
                body.Verb = ConversationProtocol.Signal;
                body.Add(StatusCodeLabel, code);
                AgentMessage m = new AgentMessage(Conversation.Acl, body, peer);
                m.ConversationId = convId;
                msgClient.SendMessage(m);
            }
        }

        /// <summary>
        /// Checks wether a message is already avaislable.
        /// </summary>
        /// <returns>True if there is at least one message, false otherwise.</returns>
        public bool HasMessages()
        {
            if (state == ConversationState.ACTIVE || state == ConversationState.REPLYING ||
                state == ConversationState.COMPLETED)
            {
                // Passing false only looks at the queue; the message stays there for
                // ReceiveMessage.
                return msgClient.GetMessage(convId, false) != null;
            }

            // INITIATED gives false without changing state, since the handshake may still succeed.
            if (state == ConversationState.INITIATED)
                return false;
            else if (state == ConversationState.FAILED)
            {
                // FAILED removes the conversation once and moves to UNKNOWN, so later calls just
                // return false.
                if (!bRemoved)
                {
                    msgClient.RemoveConversation(this);
                    bRemoved = true;
                }
                state = ConversationState.UNKNOWN;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Sends a message to the peer of the conversation
        /// </summary>
        /// <param name="content">The MessageContent</param>
        /// <returns>True if the message is correctly sent, false otherwise.</returns>
        public bool SendMessage(MessageBody content)
        {
            // Content goes out only in ACTIVE or REPLYING; a successful send moves to REPLYING.
            if (state == ConversationState.ACTIVE || state == ConversationState.REPLYING)
            {
                if (envelope == null)
                {
                    envelope = new MessageEnvelope();
                    // The To list is emptied before the peer is added, so the envelope holds only
                    // the peer.
                    envelope.To.RemoveAll();
                    envelope.To.Add(peer);
                }
                AgentMessage message = new AgentMessage(envelope, content, convId);
                bool result = msgClient.SendMessage(message);
                if (result)
                {
                    state = ConversationState.REPLYING;
                }
                return result;

            }

            // Before the handshake ends (INITIATED) or before Accept (RECEIVING) the send is
            // refused but the state is kept; any other state becomes UNKNOWN.
            if (state == ConversationState.INITIATED ||
                state == ConversationState.RECEIVING)
            {
                return false;
            }

            state = ConversationState.UNKNOWN;
            return false;
        }

        /// <summary>
        /// This method permits to receive an incoming message.
        /// </summary>
        /// <returns>An AgentMessage or null if none is available.</returns>
        public AgentMessage ReceiveMessage()
        {
            AgentMessage message = null;
            if (state == ConversationState.ACTIVE || state == ConversationState.REPLYING ||
                state == ConversationState.COMPLETED)
            {
                // Passing true takes the message off the queue. The first message moves ACTIVE to
                // REPLYING.
                message = msgClient.GetMessage(convId, true);
                if (message != null)
                {
                    if (state == ConversationState.ACTIVE)
                    {
                        state = ConversationState.REPLYING;
                    }
                    // Any ConversationBody counts as control, not content: it is consumed and null
                    // is returned. A caller therefore sees null both for an empty queue and for a
                    // signal, and StatusCode tells the two apart.
                    if (handleSignal(message.Body))
                    {
                        message = null;
                    }
                }
            }
            else if (state != ConversationState.INITIATED)
            {
                state = ConversationState.UNKNOWN;
            }

            return message;
        }

        /// <summary>
        /// This method permits to watch an incoming message but not to remove it from the Agent Queue.
        /// </summary>
        /// <returns>An AgentMessage or null if none is available.</returns>
        public AgentMessage PeekMessage()
        {
            AgentMessage message = null;
            // Unlike ReceiveMessage, COMPLETED is not accepted here: every state other than
            // ACTIVE, REPLYING and INITIATED becomes UNKNOWN.
            if (state == ConversationState.ACTIVE || state == ConversationState.REPLYING)
            {
                message = msgClient.GetMessage(convId, false);
                if (message != null)
                {
                    state = ConversationState.REPLYING;
                    // A control body found by peeking stays in the queue, so repeated peeks keep
                    // returning null until ReceiveMessage consumes it.
                    if (handleSignal(message.Body))
                    {
                        return null;
                    }
                }
            }
            else if (state != ConversationState.INITIATED &&
                     state != ConversationState.INITIATED)
            {
                state = ConversationState.UNKNOWN;
            }


            return message;
        }

        /// <summary>
        /// Waits forever that a message occurs.
        /// </summary>
        /// <returns>An AgentMessagea</returns>
        public AgentMessage WaitForMessage()
        {
            // Blocks with no timeout. From INITIATED it polls every 1.5 s until the handshake
            // thread changes the state; if the peer denied, doWaitForMessage then returns null at
            // once.
            if (state == ConversationState.ACTIVE || state == ConversationState.REPLYING)
            {
                return doWaitForMessage();
            }

            if (state == ConversationState.INITIATED)
            {
                while (state == ConversationState.INITIATED)
                {
                    Thread.Sleep(1500);
                }
                return doWaitForMessage();
            }

            state = ConversationState.UNKNOWN;
            return null;

        }

        /// <summary>
        /// Polls every 50 ms. FAILED, UNKNOWN or DENIED, set by Close, Stop or the handshake, end
        /// the wait with null after removing the conversation once.
        /// </summary>
        private AgentMessage doWaitForMessage()
        {
            AgentMessage message = null;
            do
            {
                if (state == ConversationState.FAILED || state == ConversationState.UNKNOWN || state == ConversationState.DENIED)
                {
                    if (!bRemoved)
                    {
                        msgClient.RemoveConversation(this);
                        bRemoved = true;
                    }
                    return null;
                }

                // The queue is read without removing anything, and the first message is then
                // removed explicitly.
                AgentMessageCollection msgs = msgClient.GetAllMessages(convId, false);
                if (msgs.Count != 0)
                {
                    message = msgs[0];
                    msgClient.RemoveMessage(message);
                    if (message != null)
                    {
                        // Here a control body updates StatusCode but is still returned to the
                        // caller, unlike in ReceiveMessage.
                        handleSignal(message.Body);
                    }
                    state = ConversationState.REPLYING;
                    break;
                }
                Thread.Sleep(50);
            } while (message == null);

            return message;
        }

        public void Close() { Close(ConversationStatusCode.NONE); }

        /// <summary>
        /// Closes the conversation with a closing reasion code
        /// </summary>
        /// <param name="code">The reason of the closing</param>
        public void Close(ConversationStatusCode code)
        {
            // Same lock the handshake thread takes, so this close message does not interleave with
            // a Deny, Reply or Close the handshake is applying.
            lock (this)
            {
                if (state != ConversationState.COMPLETED &&
                    state != ConversationState.UNKNOWN &&
                    state != ConversationState.DENIED)
                {
                    // The peer's AID goes in as initiator because the handshake loop matches a
                    // body's Initiator against its own owner.
                    ConversationBody body = new ConversationBody(convId, peer, ConversationProtocol.Close);
                    body.Add(StatusCodeLabel, code);
                    AgentMessage msg = new AgentMessage(Conversation.Acl, body, peer);
                    msg.ConversationId = "ServiceMessage";
                    msgClient.SendMessage(msg);

                }
            }

            // Removal and the final FAILED state happen even when no close message was sent, so
            // Close can be called again; afterwards the receive, wait and check methods return
            // null or false and set UNKNOWN.
            if (!bRemoved)
            {
                msgClient.CloseConversation(convId);
                bRemoved = true;
            }

            state = ConversationState.FAILED;
        }
        #endregion

        #region implementation

        /// <summary>
        /// Returns true for any ConversationBody and false for other content. Only a Signal verb
        /// updates StatusCode, and a value under the code key that is not a status code gives
        /// UNKNOWN.
        /// </summary>
        private bool handleSignal(MessageBody body)
        {
            ConversationBody conBody = body as ConversationBody;
            if (conBody != null)
            {
                if (conBody.Verb == ConversationProtocol.Signal)
                {
                    try
                    {
                        statusCode = (ConversationStatusCode)conBody[StatusCodeLabel];
                    }
                    catch (InvalidCastException)
                    {
                        statusCode = ConversationStatusCode.UNKNOWN;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Polls the "ServiceMessage" queue every second and takes only messages meant for this
        /// conversation: sent by the peer, with a ConversationBody whose id and initiator name
        /// match. Deny, Reply and Close end the thread.
        /// </summary>
        private void handleHandShake()
        {
            while (bRunHandShake)
            {
                AgentMessageCollection msgs = msgClient.GetAllMessages("ServiceMessage", false);
                foreach (AgentMessage msg in msgs)
                {
                    if (msg.Envelope.From.Equals(peer))
                    {
                        ConversationBody body = msg.Body as ConversationBody;
                        if (body != null)
                        {
                            // check if this conversation id matches the local convId
                            if (body.ConvId.Equals(convId) &&
                                body.Initiator.Name.Equals(owner.Name))
                            {
                                // Removed before the verb is checked, so a matching message with
                                // any other verb is consumed and polling goes on.
                                msgClient.RemoveMessage(msg);
                                if (body.Verb == ConversationProtocol.Deny)
                                {
                                    lock (this)
                                    {
                                        state = ConversationState.DENIED;
                                        statusCode = (ConversationStatusCode)body[StatusCodeLabel];
                                        msgClient.RemoveConversation(this);
                                    }
                                    return;
                                }
                                else if (body.Verb == ConversationProtocol.Reply)
                                {
                                    lock (this)
                                    {
                                        state = ConversationState.ACTIVE;
                                    }
                                    return;
                                }
                                else if (body.Verb == ConversationProtocol.Close)
                                {
                                    lock (this)
                                    {
                                        state = ConversationState.CLOSED;
                                        msgClient.RemoveConversation(this);
                                    }
                                    return;
                                }
                            }
                            else { /* not a true message */ }
                        }
                        else
                        {
                            /* not a correct message */
                        }
                    }
                    else
                    {
                        /* not my pair */
                    }
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Ends the handshake loop at its next check, after the current one-second sleep, and sets
        /// FAILED so blocked waits return null.
        /// </summary>
        internal void Stop()
        {
            bRunHandShake = false;
            state = ConversationState.FAILED;
        }


        #endregion

    }
}
