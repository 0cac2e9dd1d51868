using System;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Ontology;
using AgentService.Platform.MTS;
using AgentService.Platform.AMS;
using System.Threading;

namespace AgentService.Agent.Runtime
{
    /// <summary>
    /// A stripped down implementation of the IMsgService interface for the Messaging Client
    /// </summary>
    public class MsgBatchService : IMsgService
    {
        /// <summary>
        /// Every send, read and removal below goes through the MTS under this one aid, so it must
        /// be the aid registered in the constructor.
        /// </summary>
        private AID aid;
        private MTS mts;
        public event ConversationDelegate OnIncomingConversation;

        #region Constructors
        /// <summary>
        /// The basic constructor
        /// </summary>
        /// <param name="clientAid">The aid of the messaging client containing this MsgService.</param>
        /// <param name="mts">The agent's MTS</param>
        public MsgBatchService(AID clientAid, MTS mts)
        {
            aid = clientAid;
            this.mts = mts;
            // The client is registered with the MTS once, here, before any send or receive uses
            // the aid.
            this.mts.Register(aid);
        }
        #endregion
        #region IMsgService Members

        /// <summary>
        /// The messaging client is not an agent, so it does not stop agents.
        /// </summary>
        /// <returns></returns>
        public AgentDelegate GetStopAgentDelegate()
        {
            // Always throws, because the messaging client has no owning agent whose stop delegate
            // could be handed out.
            throw new InvalidOperationException("The message client does not have an owning agent");
        }

        /// <summary>
        /// Currently throws an exception when called. Later when the client can handle conversations this may change.
        /// </summary>
        /// <param name="to">AID of the client</param>
        /// <returns></returns>
        public IConversation OpenConversation(AID to)
        {
            throw new NotSupportedException("Could not handle conversations");
        }

        /// <summary>
        /// Currently throws an exception when called. Later when the client can handle conversations this may change.
        /// </summary>
        /// <param name="to">AID of the client</param>
        /// <returns></returns>
        public IOntologicalConversation OpenConversation(AID to, Ontology.Ontology onto)
        {
            throw new NotSupportedException("Could not handle conversations");
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.HasMessages()">IMsgService interface.</see>
        /// </summary>
        /// <returns></returns>
        public bool HasMessages()
        {
            // Peeks without removing (false), so asking never changes the queue. A null result
            // means no message passes NoConvMessageFilter.
            return mts.GetMessage(aid, NoConvMessageFilter.Instance, false) != null;
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.SendMessage(AgentService.Platform.MTS.AgentMessage)">IMsgService interface.</see>
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <returns></returns>
        public bool SendMessage(AgentMessage message)
        {
            // Date and sender are written into the caller's message object, so a From set by the
            // caller is replaced by this client's aid.
            message.Envelope.Date = DateTime.Now;
            message.Envelope.From = aid;
            return mts.SendMessage(message);
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.ReceiveMessage()">IMsgService interface.</see>
        /// </summary>
        /// <returns>The first message in the queue</returns>
        public AgentMessage ReceiveMessage()
        {
            // Unlike HasMessages and PeekMessage, this removes the message it returns (true). It
            // returns null when nothing passes the filter.
            return mts.GetMessage(aid, NoConvMessageFilter.Instance, true);
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.ReceiveMessage(MTS.MessageFilter, bool)">IMsgService interface.</see>
        /// </summary>
        /// <param name="filter">Used to filter which message to return</param>
        /// <param name="blocking">true if the call should block until a message has arrived</param>
        /// <returns></returns>
        public AgentService.Platform.MTS.AgentMessageCollection ReceiveMessage(MessageFilter filter, bool blocking)
        {
            AgentMessageCollection returnValue;

            while (true)
            {
                lock (this)
                {
                    // Matching messages leave the queue as they are fetched (true).
                    returnValue = mts.GetMessages(aid, filter, 0, true);
                }
                // A non-blocking call returns after one fetch, possibly with an empty collection.
                // A blocking call polls every 100 ms until something matches.
                if (returnValue.Count != 0 || !blocking) break;
                // The sleep is outside the lock, so other calls on this service can take it
                // between polls.
                Thread.Sleep(100);
            }
            return returnValue;
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.WaitForMessage()">IMsgService interface.</see>
        /// </summary>
        /// <returns></returns>
        public AgentMessage WaitForMessage()
        {
            AgentMessage value;
            try
            {
                while (true)
                {
                    lock (this)
                    {
                        // Peeks without removing, so the message returned stays queued until
                        // ReceiveMessage or RemoveMessage takes it.
                        value = mts.GetMessage(aid, NoConvMessageFilter.Instance, false);
                        if (value != null) return value;
                    }
                    // Polls once a second and has no timeout.
                    Thread.Sleep(1000);
                }
            }
            catch (ThreadAbortException)
            {
                value = null;
            }
            return value;
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.PeekMessage()">IMsgService interface.</see>
        /// </summary>
        /// <returns></returns>
        public AgentMessage PeekMessage()
        {
            lock (this)
            {
                return mts.GetMessage(aid, NoConvMessageFilter.Instance, false);
            }
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.GetAllMessages(bool)">IMsgService interface.</see>
        /// </summary>
        /// <returns></returns>
        public AgentMessageCollection GetAllMessages(bool bRemove)
        {
            lock (this)
            {
                // bRemove decides whether the returned messages also leave the queue.
                return mts.GetMessages(aid, NoConvMessageFilter.Instance, 0, bRemove);
            }
        }

        /// <summary>
        /// Implementation of the <see cref="AgentService.Platform.MTS.IMsgService.RemoveMessage(AgentService.Platform.MTS.AgentMessage)">IMsgService interface.</see>
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool RemoveMessage(AgentMessage message)
        {
            // Removes only from this client's queue; the result is whatever the MTS reports.
            return mts.RemoveMessage(aid, message);
        }

        #endregion

    }
}
