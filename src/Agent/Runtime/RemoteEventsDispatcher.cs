/*
 * Queues platform events for remote clients that poll for them, grouped by the platform each agent
 * was registered from. Registered agents are subscribed to the messaging module's message and
 * conversation message notifications, and the message client's incoming conversation event is
 * subscribed once. Each handler wraps the notification in a RemoteEvent, and AddEvent files it
 * under the agent's platform by looking the AID up in Identifiers. A client drains its platform's
 * queue with GetAllEvents, which also stamps the platform's entry in Timings, the last-contact
 * times that the timeout checker reads.
 */
namespace AgentService.Agent.Runtime
{
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.MTS;
    using AgentService.Platform.Modules;
    using AgentService.Platform.Modules.Default;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Class to provide polling
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
    class RemoteEventsDispatcher : IRemoteEventsDispatcher
    {
        /// <summary>
        /// Contains the timings of each platform
        /// </summary>
        public Hashtable Timings
        {
            get
            {
                // Returns the live table, not a copy; RemoteRegisterClient locks on it before
                // iterating or changing it, as this class does.
                return timings;
            }
        }

        /// <summary>
        /// Maps each platform ID to the DateTime of its registration or of its most recent
        /// GetAllEvents call.
        /// </summary>
        private Hashtable timings = new Hashtable();

        /// <summary>
        /// Contains mapping between the aids the events
        /// </summary>
        private Hashtable Events = new Hashtable();

        /// <summary>
        /// Contains mapping between platforms and aids
        /// </summary>
        private Hashtable Identifiers = new Hashtable();


        /// <summary>
        /// Source of incoming conversation notifications; its event is subscribed in the
        /// constructor.
        /// </summary>
        private RemoteMsgClient msgClient;

        /// <summary>
        /// Module used to subscribe and unsubscribe each registered agent for message arrival
        /// callbacks.
        /// </summary>
        private IImprovedMessagingModule msgmod;
        /// <summary>
        /// Dispatcher
        /// </summary>
        /// <param name="msgClient"></param>
        /// <param name="msg"></param>
        public RemoteEventsDispatcher(RemoteMsgClient msgClient, IImprovedMessagingModule msg)
        {
            this.msgClient = msgClient;
            this.msgmod = msg;
            // Subscribed once for the whole client; the handler routes each conversation by its
            // owner, so conversations for agents missing from Identifiers are dropped by AddEvent.
            this.msgClient.OnIncomingConversation += new ConversationDelegate(msgClient_OnIncomingConversation);
        }

        private void OnMessageArrive(object sender, IncomingMessageEventArgs args)
        {
            // Plain messages carry the string SimpleMessage as payload, while conversation
            // messages carry their conversation ID, so the remote side can tell them apart.
            this.AddEvent(args.aid, new RemoteEvent(args.aid, PlatformEvent.MessageReceived, null, "SimpleMessage"));
        }

        private void OnConversationMessageArrive(object sender, IncomingConversationMessageEventArgs args)
        {
            this.AddEvent(args.aid, new RemoteEvent(args.aid, PlatformEvent.MessageReceived,null, args.ConversationId));
        }

        private void msgClient_OnIncomingConversation(object sender, ConversationArgs args)
        {   
            // The cast expects the client to raise RemoteConversation instances; the descriptor
            // snapshots the peer, ID and state at the time of the request.
            RemoteConversation conv = (RemoteConversation)args.Conversation;
            RemoteConversationDescriptor temp = new RemoteConversationDescriptor(conv.Peer, conv.ConvId, conv.State);
            this.AddEvent(conv.Owner,new RemoteEvent(conv.Owner,PlatformEvent.ConversationRequested,null,temp));
        }

        /// <summary>
        /// Registered a platform
        /// </summary>
        /// <param name="platID">The platform ID</param>
        /// <returns></returns>
        public bool AddPlatform(string platID)
        {

            lock (Events)
            {
                // A platform can be added only once; a second call returns false and leaves its
                // queue and timing untouched.
                if (Events.Contains(platID))
                {
                    return false;
                }
                else
                {
                    // register the platform
                    Events.Add(platID, new List<RemoteEvent>());
                    
                    // register it in the timings object
                    lock (timings)
                    {
                        // Starting the lease at registration gives a platform that never polls one
                        // full timeout period before it expires.
                        timings.Add(platID, DateTime.Now);
                    }
                    return true;
                }
            }
        }

        public bool RemovePlatform(string platID)
        {
            lock (Events)
            {
                if (Events.Contains(platID))
                {
                    // Takes timings inside Events, the same nesting order as AddPlatform and
                    // GetAllEvents.
                    lock (timings)
                    {
                        timings.Remove(platID);
                    }
                    Events.Remove(platID);
                    return true;
                }
                else
                {
                    // An unknown platform returns false; agents mapped to it in Identifiers stay
                    // mapped, and their later events are refused by AddEvent.
                    return false;
                }
            }
        }
        /// <summary>
        /// Get alle the Events which are to be performed by the remote client
        /// </summary>
        /// <param name="platID">The ID of the platform</param>
        /// <returns>A List of RemoteEvent</returns>
        public List<RemoteEvent> GetAllEvents(string platID)
        {
            List<RemoteEvent> res = new List<RemoteEvent>();
            lock (Events)
            {

                if (Events.Contains(platID))
                {
                    // Copying and clearing under the same lock means an event added concurrently
                    // lands either in this result or in the next call's; an unknown platID gets an
                    // empty list and no timing update.
                    foreach (RemoteEvent ev in (List<RemoteEvent>)Events[platID])
                    {
                        res.Add(ev);
                    }
                    ((List<RemoteEvent>)Events[platID]).Clear();
                    lock (timings)
                    {
                        // Each poll renews the platform's lease; the indexer also adds an entry
                        // for a platform created through RegisterAgent without AddPlatform.
                        timings[platID] = DateTime.Now;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Registers an AID
        /// </summary>
        /// <param name="aid">The AID to be added</param>
        /// <returns></returns>
        public bool RegisterAgent(AID aid, string platID)
        {
            lock (Events)
            {
                if (!Events.Contains(platID))
                {
                    // Creates the platform's queue if missing but no timing entry, so such a
                    // platform escapes the timeout check until its first poll.
                    Events.Add(platID, new List<RemoteEvent>());
                }
            }
            lock (Identifiers)
            {
                if (Identifiers.Contains(aid))
                {
                    // Each AID maps to one platform; re-registering, even from another platform,
                    // returns false and keeps the first mapping.
                    return false;
                }
                else
                {
                    Identifiers.Add(aid, platID);
                    this.msgmod.RegisterToIncomingMessage(new IncomingMessage(OnMessageArrive), aid);
                    this.msgmod.RegisterToIncomingConversationMessage(new IncomingConversationMessage(OnConversationMessageArrive), aid);
                    return true;
                }
            }
        }
        /// <summary>
        /// Deregistered the AID
        /// </summary>
        /// <param name="aid">AID to be removed</param>
        /// <returns></returns>
        public bool DeRegisterAgent(AID aid, string platID)
        {
            lock (Identifiers)
            {
                if (Identifiers.Contains(aid))
                {
                    // platID is not consulted; the AID is removed from whichever platform it was
                    // mapped to.
                    Identifiers.Remove(aid);
                    this.msgmod.DeregisterToIncomingMessage(new IncomingMessage(OnMessageArrive), aid);
                    this.msgmod.DeregisterToIncomingConversationMessage(new IncomingConversationMessage(OnConversationMessageArrive), aid);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool AddEvent(AID to, RemoteEvent ev)
        {
            string agentPlatformID;
            // Identifiers is released before Events is taken, so this method never holds both
            // locks at once.
            lock (Identifiers)
            {
                if (Identifiers.Contains(to))
                {
                    agentPlatformID = (string)Identifiers[to];
                }
                else
                {
                    agentPlatformID = null;
                }
            }
            // Events for unregistered AIDs, or for AIDs whose platform has been removed, are
            // dropped and reported with false.
            if (agentPlatformID != null)
            {
                lock (Events)
                {
                    if (!Events.Contains(agentPlatformID)) return false;
                    ((List<RemoteEvent>)Events[agentPlatformID]).Add(ev);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
