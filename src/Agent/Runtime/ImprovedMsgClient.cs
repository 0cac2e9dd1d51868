namespace AgentService.Agent.Runtime
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using AgentService.Ontology;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.MTS;
    using AgentService.Platform.Modules;
    using AgentService.Platform.Modules.Default;

    /// <summary>
    /// This class implements an <see cref="IMsgClient"/> that interacts with
    /// <see cref="IMTSGateway"/> that implements the new <see cref="AgentService.Platform.MTS.MTS"/>
    /// implementation.
    /// </summary>
    public class ImprovedMsgClient : IMsgClient, IMsgService, IRuntimeBindable
    {
        /// <value>An array containing the coversation identifiers</value>
        /// <summary>
        /// Contains the conversations that are actually opened
        /// </summary>
        private ArrayList activeConversations;

        /// <summary>
        /// Maps a conversation id to the event that SubscribeToWaitForMessageEvent hands out. An
        /// entry lives until the first matching conversation message signals it. Hashtable.Add
        /// throws on a duplicate key, so one id can have only one pending wait.
        /// </summary>
        private Hashtable autoEventConversationWaitForMessage;

        /// <value>The identifier of the owner agent</value>
        /// <summary>
        /// Represents the owner agent
        /// </summary>
        private AID aid;

        /// <summary>
        /// This event is triggered when arrives a new conversation
        /// </summary>
        public event ConversationDelegate OnIncomingConversation
        {
            // Synchronized accessors lock on this instance, the same lock the message methods and
            // the polling pass take. Adding or removing a handler therefore waits while a polling
            // pass is running.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { incomingConversation += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { incomingConversation -= value; }
        }

        /// <summary>
        /// The Delegate wich will be called when a new conversation arrives
        /// </summary>
        private ConversationDelegate incomingConversation;

        /// <summary>
        /// An <see cref="AutoResetEvent"/> used to wake up the polling Thread
        /// </summary>
        private AutoResetEvent autoEventPollingQueue = new AutoResetEvent(false);

        /// <summary>
        /// The synch flag used in critical sections
        /// </summary>
        private object synchFlag = new object();

        /// <summary>
        /// Tells whether to stop or to go-on with the polling Thread
        /// </summary>
        private bool bSnoop = true;
        
        /// <summary>
        /// Tells whether the polling thread is needed
        /// </summary>
        private bool bPollingStopped = true;

        /// <value>The <see cref="IMessagingModule"/> module which enables this kind
        /// of message client to work fine, because we don't pass through the 
        /// <see cref="MTS"/> directly rather we pass through the module.
        /// </value>
        /// <summary>
        /// Associated messaging module
        /// </summary>
        private IImprovedMessagingModule module;

        /// <value>An array containing the temporary conversation identifiers</value>
        /// <summary>
        /// Contains temporary opened conversations
        /// </summary>
        private ArrayList tempConversations;

        /// <value>
        /// The <see cref="IConversationCollection"/> that has a reference to all 
        /// created conversations.
        /// </value>
        /// <summary>
        /// Contains a list of the conversations created by this message client.
        /// </summary>
        private IConversationCollection conversations;

        /// <summary>
        /// The reference to the <see cref="IMTSGateway">gateway</see> that handles conversations between agents
        /// </summary>
        private IMTSGateway mtsGateway;

        /// <summary>
        /// The object which wait for incoming messages
        /// </summary>
        private AutoResetEvent autoEventWaitForMessage = new AutoResetEvent(false);

        /// <summary>
        /// Creates a new <see cref="ImprovedMsgClient"/> with the given agent and mts-gateway
        /// </summary>
        /// <param name="agent">The owner of the message client</param>
        /// <param name="mtsGateway">The <see cref="MTS"/> gateway</param>
        public ImprovedMsgClient(IAgent agent, IMTSGateway mtsGateway)
        {
            // The AID is read before Activate is subscribed, because Activate uses aid.Name to
            // name the polling thread.
            aid = agent.AID;
            this.mtsGateway = mtsGateway;
            activeConversations = new ArrayList();
            tempConversations = new ArrayList();
            conversations = new IConversationCollection();
            // The polling thread is started only when the agent raises OnActivateAgent, not here.
            agent.OnActivateAgent += new AgentDelegate(this.Activate);
            autoEventConversationWaitForMessage = new Hashtable();
        }

        /// <summary>
        /// Creates a new <see cref="ImprovedMsgClient"/> with the given messaging module
        /// </summary>
        /// <param name="msgModule">The <see cref="IMessagingModule"/> of the platform</param>
        public ImprovedMsgClient(IImprovedMessagingModule msgModule)
        {
            // This constructor sets neither aid nor the gateway. SetAgent and SetMTSGateway must
            // both be called before the agent activates, or polling dereferences nulls.
            activeConversations = new ArrayList();
            tempConversations = new ArrayList();
            conversations = new IConversationCollection();
            module = msgModule;
            autoEventConversationWaitForMessage = new Hashtable();
        }


        /// <summary>
        /// Sets the specified agent as owner of this message client
        /// </summary>
        /// <param name="agent">The owner of the message client</param>
        public void SetAgent(IAgent agent)
        {

            // Every call adds another Activate handler, and each handler starts its own polling
            // thread on activation, so call this once per agent.
            agent.OnActivateAgent += new AgentDelegate(Activate);
            aid = agent.AID;
        }

        /// <summary>
        /// Sets the specified <see cref="IMTSGateway">gateway</see> the MTS that actually has to handle messages
        /// </summary>
        /// <param name="gateway">An <see cref="IMTSGateway"/> object</param>
        public void SetMTSGateway(IMTSGateway gateway)
        {
		    this.mtsGateway = gateway;
        }

        /// <summary>
        /// This event is delegated to the owner agent in order to properly prepare the messaging module
        /// </summary>
        /// <param name="sender">The <see cref="AID">sender</see> of the event</param>
        private void Activate(AID sender)
        {
            // The thread is a foreground thread by default, so it keeps the process alive until
            // bSnoop is cleared.
            Thread th = new Thread(new ThreadStart(this.pollingQueue));
            th.Name = string.Format("{0}#msgclient:polling", this.aid.Name);
            th.Start();
        }

        /// <summary>
        /// Binds the stop handlers of this message client to the release of the agent
        /// </summary>
        /// <param name="proxy">The proxy raising the agent events</param>
        public void BindEvents(IAgentEventProxy proxy)
        {
            // stopConversations ends the polling thread. stopWaitForMessage signals a thread
            // blocked in WaitForMessage so it checks the queue again.
            proxy.OnReleaseAgent += new AgentDelegate(stopConversations);
            proxy.OnReleaseAgent += new AgentDelegate(stopWaitForMessage);
        }

        /// <summary>
        /// Unbinds the stop handlers of this message client from the release of the agent
        /// </summary>
        /// <param name="proxy">The proxy raising the agent events</param>
        public void UnbindEvents(IAgentEventProxy proxy)
        {
            // A new delegate built on the same target and method compares equal, so this removes
            // the handlers added in BindEvents.
            proxy.OnReleaseAgent -= new AgentDelegate(stopConversations);
            proxy.OnReleaseAgent -= new AgentDelegate(stopWaitForMessage);
        }

        /// <summary>
        /// Gets the delegate which stops the conversations of this message client
        /// </summary>
        /// <returns>The stop delegate</returns>
        public AgentDelegate GetStopAgentDelegate()
        {
            return new AgentDelegate(stopConversations);
        }

        /// <summary>
        /// Stops the polling thread and all the conversations.
        /// </summary>
        private void stopConversations(AID sender)
        {
            // Acts only on the release of the owner agent. The order matters: clear bSnoop first,
            // then wake the thread so its WaitOne returns and the loop test fails. The
            // conversations are stopped next, and the caller spins until the thread sets
            // bPollingStopped. If polling never started, bPollingStopped is still true and nothing
            // is done.
            if (sender.Equals(this.aid))
            {
                // the polling thread must be stopped
                if (bPollingStopped == false)
                {
                    // stop snooping
                    bSnoop = false;
                    // wake-up snooping thread to come to his end.
                    ActivatePollingQueue(this, new EventArgs());
                    // stops all conversations
                    foreach (ImprovedConversation conv in conversations)
                        conv.Stop();
                    
                    // block any action till polling thread is stopped
                    while (!bPollingStopped)
                        Thread.Sleep(10);
                }

            }
        }

        /// <summary>
        /// The polling thread.
        /// This thread is supposed to wait for incoming conversation
        /// requests (ie. conversation messages with ConversationProtocol.Propose)
        /// </summary>
        private void pollingQueue()
        {
            // Cleared here and set again on exit; stopConversations waits on this flag.
            bPollingStopped = false;
            int i = 0; // index
            string s = ""; // conversation id

            // One pass per wake-up. With a module, the thread re-registers for incoming
            // conversations and waits indefinitely. Without one, it rescans every 100 ms.
            while (bSnoop)
            {
                // Same lock as the message methods, so no other thread reads or removes messages
                // during a scan. The conversation handler also runs inside this lock.
                lock (this) // enter crit
                {
                    // get the messages
                    AgentMessageCollection coll = GetAllMessages("ServiceMessage", false);
                    // The scan only peeks. Only Propose and Close messages are removed; other
                    // verbs stay queued for their conversations. Every "ServiceMessage" is
                    // expected to carry a ConversationBody.
                    foreach (AgentMessage msg in coll)
                    {
                        // extract the conversation body
                        ConversationBody body = msg.Body as ConversationBody;
                        s = body.ConvId.ToString();
                        // switch on the verb of the conversation
                        switch (body.Verb)
                        {
                            // The proposal is removed before the conversation is built, so a
                            // failing factory cannot make the same message be rescanned forever. A
                            // handler must be attached to OnIncomingConversation before a proposal
                            // arrives.
                            case ConversationProtocol.Propose:

                                // remove the message
                                mtsGateway.RemoveMessage(this.aid, msg);

                                // creates the conversation object
                                IConversation conv;
                                // Any factory failure, such as an ontology type that cannot be
                                // found, rejects the proposal. In that case nothing is added and
                                // no event is raised. The break leaves the switch, not the loop.
                                try { conv = GetConversation(msg); }
                                catch (Exception) { new ImprovedConversation(this, msg).Reject(); break; }
                                // adds the conversation to the collection of conversations
                                conversations.Add(conv);

                                // creates the conversations event args
                                ConversationArgs args1 = new ConversationArgs(conv);
                                // call the delegate wich should activate the owner agent
                                incomingConversation(this, args1);

                                break;
                            // CloseConversation acts only on ids that were promoted into
                            // activeConversations.
                            case ConversationProtocol.Close:
                                // removes the message
                                mtsGateway.RemoveMessage(this.aid, msg);

                                // fetch the conclusion message from the body
                                ConversationBody cb = msg.Body as ConversationBody;
                                // remove the conversation from the staffs
                                if (cb != null)
                                {
                                    this.CloseConversation(cb.ConvId);
                                }
                                break;
                        }
                    }
                } // end crit

                // register to incoming conversations; without a module, look again after a while
                if (module != null)
                    module.RegisterToIncomingConversation(new IncomingConversation(this.ActivatePollingQueue), this.aid);


                // wait for the event
                autoEventPollingQueue.WaitOne(module == null ? 100 : Timeout.Infinite);
            }

            // notify the snooping is over
            this.bPollingStopped = true;
        }

        /// <summary>
        /// Adds the given conversation Id to the collection of conversation Id
        /// </summary>
        /// <param name="convId">The conversation Id to be added</param>
        public void PromoteConversationId(string convId)
        {

            // ArrayList allows duplicates. Promoting an id twice needs two removals, because
            // Remove drops only the first occurrence.
            lock (synchFlag)
            {
                activeConversations.Add(convId);
            }
        }

        #region Conversation event handlers

        /// <summary>
        /// Called when an <see cref="Conversation">incoming (not locally originated)
        /// Conversation</see> is received
        /// </summary>
        /// <param name="sender">The sender of the event. This will be the <see cref="MessagingModule">module</see></param>
        /// <param name="args">The event generated</param>
        /// <remarks>
        /// This is the method called to deliver an incoming conversation,
        /// which implies that there is no point in trying to handle multi-tasking 
        /// here. Whatever needs to be done to handle multi-tasking is better done at the agent thread.
        /// </remarks>
        private void ActivatePollingQueue(object sender, EventArgs args)
        {
            // An AutoResetEvent stays set when nobody waits. A wake-up that arrives during a scan
            // makes the next WaitOne return at once instead of being lost.
            autoEventPollingQueue.Set();
        }

        #endregion

        #region IMsgClient Members

        #region Conversations & Conversation handling methods

        /// <summary>
        /// Opens a new <see cref="IOntologicalConversation">Conversation</see> with a given agent accordingly 
        /// to a specific <see cref="AgentService.Ontology.Ontology">Ontology</see>.
        /// </summary>
        /// <param name="to">The target <see cref="IAgent">Agent</see> for the new Conversation</param>
        /// <param name="onto">The <see cref="AgentService.Ontology.Ontology">Ontology</see> describing the new Conversation</param>
        /// <returns>The new Conversation</returns>
        public IOntologicalConversation OpenConversation(AID to, AgentService.Ontology.Ontology onto)
        {
            // The new conversation is tracked, but it is not active for CloseConversation until
            // its id is promoted.
            OntologicalConversation call = new OntologicalConversation(this, this.aid, to, onto);
            conversations.Add(call);
            return call;
        }

        /// <summary>
        /// Opens a new <see cref="IConversation">Conversation</see> with a given agent
        /// </summary>
        /// <param name="to">The target <see cref="IAgent">Agent</see> for the new Conversation</param>
        /// <returns>The new Conversation</returns>
        public IConversation OpenConversation(AID to)
        {
            // The owner AID is the local end of the new conversation.
            ImprovedConversation call = new ImprovedConversation(this, aid, to);
            conversations.Add(call);
            return call;
        }
               
        /// <summary>
        /// Checks if there are all messages that are not correlated to a particular 
        /// conversation Id.
        /// </summary>
        /// <remarks>
        /// Plase refer to the platform user manual for a list of conversation identifiers
        /// </remarks>
        /// <returns>true if there are messages not correlated to a particular conversation, false otherwise</returns>
        public bool HasMessages()
        {
            lock (this)
            {
                // Peeks only; the message stays in the queue.
                return mtsGateway.GetMessage(
                    aid,
                    NoConvMessageFilter.Instance,
                    false) != null;
            }
        }

        /// <summary>
        /// Close the given <see cref="ImprovedConversation"/>.
        /// </summary>
        /// <param name="conv"></param>
        public void RemoveConversation(ImprovedConversation conv)
        {

            // Removing an id that was never promoted is a no-op.
            RemoveConversationId(conv.ConvId);
            conversations.Remove(conv);
        }

        /// <summary>
        /// Close the given conversation
        /// </summary>
        /// <param name="conv"></param>
        public void RemoveConversation(Conversation conv)
        {
            RemoveConversationId(conv.ConvId);
            conversations.Remove(conv);
        }

        #endregion

        #region Message based methods

        /// <summary>
        /// Sends a message to a specified agent
        /// </summary>
        /// <param name="message">The message to be sent</param>
        /// <returns>False if error occurred, true otherwise</returns>
        public bool SendMessage(AgentMessage message)
        {
            // set the fields of the message envelope
            message.Envelope.Date = System.DateTime.Now;
            // Sender and date are always overwritten, whatever the caller set.
            message.Envelope.From = this.aid;

            // send the message via the gateway
            return mtsGateway.SendMessage(message);
        }

        /// <summary>
        /// Receives a message, or null if no message is arrived
        /// </summary>
        /// <returns>An AgentMessage object</returns>
        public AgentMessage ReceiveMessage()
        {
            AgentMessage msg = null;
            lock (this) // enter critical section
            {

                // take a message
                msg = mtsGateway.GetMessage(this.aid, NoConvMessageFilter.Instance, true);
            }

            return msg;
        }

        /// <summary>
        /// Gets the message which correlates with the given conversation identifier.
        /// </summary>
        /// <param name="convId">The conversation identifier used in the search</param>
        /// <param name="bRemove">If <c>true</c> the message is removed from the 
        /// collection of waiting messages</param>
        /// <returns>The <see cref="AgentMessage"/> object correlated with the given
        /// conversation identifier</returns>
        public AgentMessage GetMessage(string convId, bool bRemove)
        {
            AgentMessage msg = null;
            // "ServiceMessage" and "SimpleMessage" are reserved ids. For them, null is returned
            // without querying the gateway.
            if (!convId.Equals("ServiceMessage") && !convId.Equals("SimpleMessage"))
            {
                ConvMessageFilter filter = new ConvMessageFilter(convId);
                msg = mtsGateway.GetMessage(aid, filter, bRemove);
            }
            return msg;
        }
        

        /// <summary>
        /// Receives a message using the supplied filter.
        /// </summary>
        /// <param name="filter">The filter used to extract a specific message</param>
        /// <param name="blocking"></param>
        /// <returns> A <see cref="MessageFilter"/> object</returns>
        public AgentMessageCollection
            ReceiveMessage(MessageFilter filter, bool blocking)
        {
            AgentMessageCollection msgs;
            while(true)
            {
                lock (this)
                {
                    // Matching messages are removed from the queue.
                    msgs = mtsGateway.GetMessages(
                        aid, 
                        filter, 
                        0, 
                        true);
                }
                // In blocking mode, this returns only a non-empty collection, with no timeout. The
                // lock is released during each 100 ms sleep so other threads can use the queue.
                if (msgs.Count != 0 || !blocking)
                    break;

                Thread.Sleep(100);
            }

            return msgs;
             
        }
        

        /// <summary>
        /// Wait for a message to arrive it returns the message.
        /// </summary>
        /// <returns>The <see cref="AgentMessage">incoming message</see></returns>
        public AgentMessage WaitForMessage()
        {
            AgentMessage msg;
            try
            {
                while (true)
                {
                    // Registering before the check means a message that arrives between the check
                    // and WaitOne still sets the event. ActivateWaitForMessage deregisters after
                    // each signal, so every pass registers again.
                    if (module != null)
                        module.RegisterToIncomingMessage(new IncomingMessage(ActivateWaitForMessage),aid);
                    lock (this)
                    {
                        // Peeks only. The caller must still remove the message, for example
                        // through ReceiveMessage or RemoveMessage.
                        msg = mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, false);
                        if (msg != null)
                            return msg;
                    }

                    autoEventWaitForMessage.WaitOne(module == null ? 100 : Timeout.Infinite);
                }
            }
            catch (ThreadAbortException)
            {
                // Unless Thread.ResetAbort is called, the runtime raises ThreadAbortException
                // again when this catch block ends.
                return null;
            }
        }

        /// <summary>
        /// Waits for a message
        /// </summary>
        /// <returns>A message</returns>
        public AgentMessage PeekMessage()
        {
            // Returns at once, with null when no message is queued, and leaves the message in
            // place.
            AgentMessage msg;
            lock (this)
            {
                msg = mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, false);
            }

            return msg;
        }

        /// <summary>
        /// Returns all the messages of a given type stored in the queue
        /// </summary>
        /// <param name="identifier">"Message ID". Identifies the type of messages that need to be returned
        /// </param>
        /// <param name="bRemove">Whether the messages should be returned to calling client only or should also
        /// be removed from the queue ( false) or not ( true).
        /// </param>
        /// <returns>An ArrayList of messages</returns>
        public AgentMessageCollection GetAllMessages(string identifier, bool bRemove)
        {
            AgentMessageCollection msgs;
            MessageFilter filter = new MessageFilter(
                delegate(AgentMessage msg)
                {
                    // For "SimpleMessage", this selects messages whose conversation id is
                    // "ServiceMessage". Any other identifier needs an exact match. So
                    // "SimpleMessage" and "ServiceMessage" select the same messages, and a message
                    // whose id is "SimpleMessage" is never returned.
                    return (!identifier.Equals("SimpleMessage") && msg.ConversationId.Equals(identifier)) 
                        || identifier.Equals("SimpleMessage") && msg.ConversationId.Equals("ServiceMessage");
                }
            );
            // Re-entrant: the polling thread calls this while already holding the lock, which
            // Monitor allows.
            lock (this)
            {
                msgs = mtsGateway.GetMessages(aid, filter, 0, bRemove);
            }

            return msgs;
        }
        public AgentMessageCollection GetAllMessages(bool bRemove)
        {
            AgentMessageCollection msgs;
            lock (this)
            {
                msgs = mtsGateway.GetMessages(aid, NoConvMessageFilter.Instance, 0, bRemove);
            }

            return msgs;
        }


        /// <summary>
        /// Removes the specified messages from the queue.
        /// </summary>
        /// <param name="message">The Message:ID combination representing a message in the queue</param>
        /// <returns>True if removed without errors, false otherwise.</returns>
        public bool RemoveMessage(AgentMessage message)
        {
            lock (this)
            {
                return mtsGateway.RemoveMessage(this.aid, message);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Remove the specified conversation id
        /// </summary>
        /// <param name="conversationId">The conversation id to be removed</param>
        internal void RemoveConversationId(string conversationId)
        {
            lock (synchFlag)
            {
                if (activeConversations.Contains(conversationId))
                {
                    activeConversations.Remove(conversationId);
                }
            }
        }

        /// <summary>
        /// This is the function returning a <see cref="Conversation">Conversation</see> the use
        /// could gain by reading the first message of such a conversation. This is a factory function.
        /// </summary>
        /// <param name="msg">The first <see cref="AgentMessage">Message</see> of the new Conversation</param>
        /// <returns>
        /// The <see cref="Conversation">Conversation</see> or 
        /// <see cref="OntologicalConversation">OntologicalConversation</see> containing such message
        /// </returns>
        private IConversation GetConversation(AgentMessage msg)
        {
            // A "native" ontology gives a plain ImprovedConversation. Any other ontology type is
            // looked up by full name in the assemblies already loaded, and the first assembly that
            // defines it wins.
            ConversationBody body = msg.Body as ConversationBody;
            IConversation res = null;

            if (body.Ontology.Name == "native")
            {
                res = new ImprovedConversation(this, msg);
            }
            else
            {
                // we are looking for an ontology
                Type ontoType = null;
                bool bFound = false;
                // get the current appdomain
                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // try to get the type instance
                    if (a.GetType(body.Ontology.FullTypeName) != null)
                    {
                        bFound = true;
                        ontoType = a.GetType(body.Ontology.FullTypeName);
                        break;
                    }
                }
                
                // The polling thread catches this and rejects the proposal.
                if (!bFound)
                    throw new Exception("Unable to find the assembly containing the ontology " + body.Ontology.Name);

                // invoke the Instance property
                System.Reflection.PropertyInfo instanceProperty = ontoType.GetProperty("Instance");
                // The type needs a static Instance property returning an Ontology. A missing
                // property or a wrong type throws, which also leads to a reject.
                AgentService.Ontology.Ontology onto = (AgentService.Ontology.Ontology) instanceProperty.GetValue(null,null);

                res = new OntologicalConversation(this, msg, onto);
            }
            return res;
        }

        /// <summary>
        /// Closes the given conversation passing its Id.
        /// </summary>
        /// <param name="convId">The Id of the conversation to be terminated</param>
        public void CloseConversation(string convId)
        {
            // Only a promoted id closes anything. Only its first occurrence is dropped, and the
            // matching conversation is then marked Closed and removed from the collection.
            bool bFlag = false;
            ThreadPriority oldPriority;
            lock (synchFlag)
            {
                // temporarily set the priority to the highest one
                oldPriority = Thread.CurrentThread.Priority;
                // The priority is raised only for the scan of activeConversations and restored
                // before the collection is updated.
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                
                for (int i = 0; i < activeConversations.Count; i++)
                {
                    string sTx = (string) activeConversations[i];
                    if (sTx.Equals(convId))
                    {
                        // Removing by value is safe here only because the loop breaks right after.
                        activeConversations.Remove(sTx);
                        bFlag = true;
                        break;
                    }
                }

                Thread.CurrentThread.Priority = oldPriority;

                if (bFlag)
                {
                    foreach (ImprovedConversation conv in conversations)
                    {
                        if (conv.ConvId == convId)
                        {
                            conv.state = ConversationState.Closed;
                            conversations.Remove(conv);
                            // Leaving right after Remove means the enumerator never advances over
                            // the changed collection.
                            break;
                        }
                    }
                }
            }
        }

        #region Others
        /// <summary>
        /// Signals any thread blocked in WaitForMessage so it checks the queue again.
        /// </summary>
        private void stopWaitForMessage(AID sender)
        {
            ActivateWaitForMessage(this, new EventArgs());
        }

        /// <summary>
        /// This event is triggered when the side-effect-free-message arrives
        /// </summary>
        /// <param name="sender">The sender of the event. It must be an <see cref="AID"/>;</param>
        /// <param name="args">An empty <see cref="EventArgs"/></param>
        private void ActivateWaitForMessage(object sender, EventArgs args)
        {
            // One-shot: the handler is removed before the event is set, and WaitForMessage
            // registers it again on each pass.
            if (module != null)
                module.DeregisterToIncomingMessage(new IncomingMessage(ActivateWaitForMessage), aid);
            autoEventWaitForMessage.Set();
        }

        /// <summary>
        /// This event is triggered when the side-effect-free-message arrives
        /// </summary>
        /// <param name="sender">The sender of the event. It must be an <see cref="AID"/>;</param>
        /// <param name="args">The <see cref="IncomingConversationMessageEventArgs">args</see></param>
        private void ActivateConversationWaitForMessage(object sender, IncomingConversationMessageEventArgs args)
        {
            // The Hashtable indexer gives null for an unknown id, so messages for conversations
            // nobody waits on are ignored.
            AutoResetEvent e = autoEventConversationWaitForMessage[args.ConversationId] as AutoResetEvent;
            if (e != null)
            {
                e.Set();
                autoEventConversationWaitForMessage.Remove(args.ConversationId);
                // One registration is made per subscription, so each signalled wait removes
                // exactly one. Waits on other ids keep theirs.
                module.DeregisterToIncomingConversationMessage(new IncomingConversationMessage(ActivateConversationWaitForMessage), aid);
            }
        }

        /// <summary>
        /// This method is called to subscribe an id to the incoming conversation
        /// message, wich means, reply messages with the same conversation id.
        /// </summary>
        /// <param name="convId">The id wich is subscribed to the message of the output conversation</param>
        /// <returns></returns>
        public AutoResetEvent SubscribeToWaitForMessageEvent(string convId)
        {
            // create the event
            AutoResetEvent autoEv = new AutoResetEvent(false);
            // The entry is added before registering, so a reply that arrives right after
            // registration finds it. This needs a module, which only the module constructor sets.
            autoEventConversationWaitForMessage.Add(convId, autoEv);

            // subscribe
            module.RegisterToIncomingConversationMessage(
                new IncomingConversationMessage(ActivateConversationWaitForMessage),
                aid);

            // returns the object
            return autoEv;
        }

        #endregion

    }
}
