/*
 * Keeps the platform's registry of agents, drives their life-cycle states and carries out the
 * handshake that moves an agent to another platform. Register and RegisterMobile fill the
 * registries, and Activate, Suspend, WakeUp, Resume and Deregister keep the active, suspended,
 * waiting and transit sets in step with each agent's State. For a move, Move and DispatchMessage
 * queue transfer messages in messageQueue and signal checkMessagesInterruptEvent. The
 * CheckMessages thread then dispatches each message, handing MoveRequests to a MoveAgent thread
 * through pendingMoveRequests and waking that thread through sourceOfInterrupt, currentMessage and
 * moveAgentInterruptEvent. ActivateCheckMessagesThread has to run before Move or DispatchMessage,
 * because it creates the event they signal. On the receiving platform, a ticket saved in
 * receivedTickets lets ResumeAgentTransferred rebuild the agent exactly once.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using AgentService.Agent;
using AgentService.Agent.Runtime;
using AgentService.Agent.Knowledge;
using AgentService.Platform;
using AgentService.Platform.Modules;
using AgentService.Platform.MTS;
using AgentService.Generic;
namespace AgentService.Platform.AMS
{
    #region AMS (Agent Management System) class

    //AmS extends Agent
	public class AMS : Agent.Agent, IAMS
	{
		/// <summary>
		/// Held as the concrete Platform, not IPlatform, so that internal members such as
		/// activeHandle, activeAgents and onTerminateAgent can be reached.
		/// </summary>
		private Platform platform;
        /// <summary>
        /// The live agent instances, looked up by AID through IndexOf; most state changes take this
        /// lock first.
        /// </summary>
        internal AgentCollection agents;
        /// <summary>
        /// AIDs of agents known through RegisterMobile; only identities are kept here, never agent
        /// instances.
        /// </summary>
        internal AIDCollection mobileAgents;
        /// <summary>
        /// AIDs whose agent is running; an AID is added as State becomes Active and removed as it
        /// leaves that state.
        /// </summary>
        private AIDCollection activeAgents;
        /// <summary>
        /// Descriptions of locally registered agents; stored as the "RegisteredAgents" knowledge
        /// item by updateKnowledge, and ResumeFrom swaps in the stored collection.
        /// </summary>
        private AgentDescriptionCollection registeredAgents;
        /// <summary>
        /// Descriptions of agents registered through RegisterMobile; these are never persisted.
        /// </summary>
        private AgentDescriptionCollection registeredMobileAgents;        
        /// <summary>
        /// AIDs whose behaviours were suspended through Suspend or SuspendAll; ResumeAgent and
        /// WakeUp take them out again.
        /// </summary>
        private AIDCollection suspendedAgents;
        /// <summary>
        /// AIDs in the Waiting state; only Resume adds to this set, and only WakeUpAll releases it.
        /// </summary>
        private AIDCollection waitingAgents;
		/// <summary>
		/// Answers name searches over both registries; see DefaultWhitePagesServer below.
		/// </summary>
		private IWhitePagesServer whitePages;

        /// <summary>
        /// FIFO of transfer-protocol messages, both local MoveRequests from Move and remote AMS
        /// messages from DispatchMessage; CheckMessages consumes it from index 0.
        /// </summary>
        private AgentMessageCollection messageQueue;
        /// <summary>
        /// True while a MoveAgent thread is running or about to start; it is written under the
        /// pendingMoveRequests lock, and CheckMessages forwards transfer replies only while it is
        /// set.
        /// </summary>
        private bool isMoveAgentThreadActive;
        /// <summary>
        /// Null until ActivateCheckMessagesThread creates it; filled by CheckMessages and drained
        /// by MoveAgent.
        /// </summary>
        private Queue pendingMoveRequests;
        /// <summary>
        /// Tickets this platform accepted as a destination; each one is removed either by an Abort
        /// or by the single ResumeAgentTransferred call that uses it.
        /// </summary>
        private ArrayList receivedTickets;
        private Thread moveAgentThread;
        /// <summary>
        /// Tells MoveAgent why its wait ended; CheckMessages writes it before setting
        /// moveAgentInterruptEvent, and MoveAgent sets it back to Default. If the wait times out it
        /// stays Default.
        /// </summary>
        private SourceOfInterrupt sourceOfInterrupt;
        /// <summary>
        /// Agents stopped for a move; whichever path removes an AID from this set (commit, restart,
        /// Execute, Abort) is the one that goes on handling that agent.
        /// </summary>
        private AIDCollection transitAgents;
        private Thread checkMessagesThread;
        /// <summary>
        /// As a manual-reset event it stays signalled until CheckMessages resets it; it is created
        /// in ActivateCheckMessagesThread, so Move and DispatchMessage need that call to have
        /// happened first.
        /// </summary>
        internal ManualResetEvent checkMessagesInterruptEvent; //this is used to wake up the thread
        /// <summary>
        /// Created on the first MoveAgent run and reset on later runs.
        /// </summary>
        private ManualResetEvent moveAgentInterruptEvent;
        /// <summary>
        /// CheckMessages checks this after each wake-up, so to stop the thread you set it and then
        /// signal checkMessagesInterruptEvent.
        /// </summary>
        internal bool bTerminateCMThread;
        /// <summary>
        /// Carries the destination's ResponseToARequest from CheckMessages to MoveAgent; MoveAgent
        /// takes it and sets it to null under currentMessageLock.
        /// </summary>
        private AgentMessage currentMessage;
        private readonly object currentMessageLock = new object();
        /// <summary>
        /// A random value chosen once per AMS instance and stored in every AgentDescription it
        /// creates.
        /// </summary>
        private int token;

        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate while registrations change.
        /// </summary>
        public AgentDescriptionCollection RegisteredAgents
        {
            get
            {
                lock (registeredAgents)
                {
                    AgentDescriptionCollection cln = new AgentDescriptionCollection(registeredAgents.Count);
                    cln.Add(registeredAgents);
                    return cln;
                }
            }
        }

        /// <summary>
        /// Same snapshot copy as RegisteredAgents, taken from the mobile registry.
        /// </summary>
        public AgentDescriptionCollection RegisteredMobileAgents
        {
            get
            {
                lock (registeredMobileAgents)
                {
                    AgentDescriptionCollection cln = new AgentDescriptionCollection(registeredMobileAgents.Count);
                    cln.Add(registeredMobileAgents);
                    return cln;
                }
            }
        }

        public IWhitePagesServer WhitePages
        {
            get { return whitePages; }
        }

		/// <summary>
		/// Builds the AMS's own AID from the platform's AMS name and platform name, and creates
		/// every collection except pendingMoveRequests; no thread starts here.
		/// </summary>
		public AMS(IPlatform platform) 
		{
            this.platform = (Platform)platform;
            this.aid = new AID(this.platform.amsName, this.platform.Description.Name);

            agents = new AgentCollection();
            registeredAgents = new AgentDescriptionCollection();
            registeredMobileAgents = new AgentDescriptionCollection();
            activeAgents = new AIDCollection();
            mobileAgents = new AIDCollection();
            suspendedAgents = new AIDCollection();
            waitingAgents = new AIDCollection();
            whitePages = new DefaultWhitePagesServer(this);

            messageQueue = new AgentMessageCollection();
            
            receivedTickets = new ArrayList();
            transitAgents = new AIDCollection();
            currentMessage = new AgentMessage();
            token = new Random().Next();
		}

        /// <summary>
        /// Adds the agent to both the registry and agents without starting it; its description
        /// starts as Unknown, and Activate or ActivateAll starts it later. A second registration of
        /// the same AID throws, and nothing is changed. When bPersist is true, the agent's
        /// persistent form is written before the registry knowledge is saved again.
        /// </summary>
        public void Register(IAgent agent, string configFile, bool bPersist) 
        {
            lock (registeredAgents)
            {
                if (!registeredAgents.Contains(agent.AID))
                {
                    // The description records the AID, an empty second argument, the Unknown
                    // state, the persistence flag and this AMS's token.
                    AgentDescription agentDesc = new AgentDescription(agent.AID, "", AgentState.Unknown, bPersist,token);
                    registeredAgents.Add(agentDesc);
                    agents.Add(agent);
                    if (bPersist)
                    {
                        platform.Persistence.PersistAgent(agent.GetPersistent());
                    }
                    // Rewrites the persisted "RegisteredAgents" knowledge so that a restart
                    // through ResumeFrom sees this registration.
                    updateKnowledge();
                }
                else
                {
                    throw new AgentServiceException("Cannot register twice the same agent");
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the AID is already registered locally; it throws
        /// when the AID is already registered as mobile, and otherwise returns true. The two locks
        /// are taken one after the other, not nested, and nothing is persisted.
        /// </summary>
        public bool RegisterMobile(AID aid)
        {
            bool bNotRegistered;
            lock (registeredAgents)
            {
                bNotRegistered = !registeredAgents.Contains(aid);
            }

            if (bNotRegistered)
            {
                lock (registeredMobileAgents)
                {
                    if (!registeredMobileAgents.Contains(aid))
                    {
                        AgentDescription agentDesc = new AgentDescription(aid, "", AgentState.Unknown, false, token);
                        registeredMobileAgents.Add(agentDesc);
                        mobileAgents.Add(aid);
                        return true;
                    }
                    else
                    {
                        throw new AgentServiceException("Cannot register twice the same agent");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing for an AID with no instance; otherwise it adds the AID to activeAgents
        /// without checking other sets, and sets State before calling Activate.
        /// </summary>
        public void Activate(AID aid)
        {
            int index;
            IAgent agent;

            lock (agents)
            {
                index = agents.IndexOf(aid);
                if (index > -1)
                {
                    agent = agents[index];
                    activeAgents.Add(aid);
                    agent.State = AgentState.Active;
                    agent.Activate();
                }
            }
        }

        /// <summary>
        /// Starts only agents still in the Unknown state, that is, registered through Register but
        /// never activated; all other agents are left as they are.
        /// </summary>
        public void ActivateAll()
        {
            lock (agents)
            {
                foreach (IAgent agent in agents)
                {
                    if (agent.State == AgentState.Unknown)
                    {
                        activeAgents.Add(agent.AID);
                        agent.State = AgentState.Active;
                        agent.Activate();
                    }
                }
            }
        }
        /// <summary>
        /// Brings back an agent instance whose State was restored from persistence, but only if its
        /// AID is registered. It files the AID into the set that matches that State. Unknown is
        /// treated as Active, and only those two cases call Activate; Killed agents are left out of
        /// every set.
        /// </summary>
        public void Resume(IAgent agent)
        {
            bool bFound = false;

            lock (registeredAgents)
            {
                if (registeredAgents.Contains(agent.AID))
                {
                    bFound = true;
                }
            }

            if (bFound)
            {
                lock (agents)
                {
                    // A recreated instance is added once here; a Resume on an instance already in
                    // agents does not add it a second time.
                    if (!agents.Contains(agent))
                    {
                        agents.Add(agent);
                    }

                    switch (agent.State)
                    {
                        case AgentState.Active:                            
                            agent.Activate();
                            activeAgents.Add(agent.AID);
                            break;

                        case AgentState.Unknown:
                            agent.State = AgentState.Active;
                            agent.Activate();
                            activeAgents.Add(agent.AID);
                            break;

                        case AgentState.Suspended:
                            suspendedAgents.Add(agent.AID);
                            break;

                        case AgentState.Waiting:
                            waitingAgents.Add(agent.AID);
                            break;

                        case AgentState.Transit:
                            transitAgents.Add(agent.AID);
                            break;

                        case AgentState.Killed:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the AID was registered. The AID leaves the state set that matches the
        /// agent's current State, the instance is removed and marked Killed, and the registration
        /// is dropped. The persisted copy is deleted only when the instance reports IsPersistent.
        /// Locks are taken as agents, then registeredAgents.
        /// </summary>
        public bool Deregister(AID aid, bool bDestroy)
        {
            bool result = false;

            lock (agents)
            lock (registeredAgents)
            {
                int indexReg = registeredAgents.IndexOf(aid);
                if (indexReg > -1)
                {
                    int indexAg = agents.IndexOf(aid);
                    if (indexAg > -1)
                    {
                        try
                        {
                            IAgent agent = agents[indexAg];
                            // Stays false when no instance exists, so a registration without an
                            // instance is removed without touching persistence.
                            result = agent.IsPersistent;

                            switch (agent.State)
                            {
                                case AgentState.Active:
                                    activeAgents.Remove(aid);
                                    break;

                                case AgentState.Suspended:
                                    suspendedAgents.Remove(aid);
                                    break;

                                case AgentState.Waiting:
                                    waitingAgents.Remove(aid);
                                    break;
                                case AgentState.Transit:
                                    transitAgents.Remove(aid);
                                    break;
                            }

                            // C# locks are re-entrant for the owning thread, so this inner lock on
                            // agents, already held, does not block.
                            lock (agents)
                            {
                                agents.Remove(agent);
                            }

                            agent.State = AgentState.Killed;
                            // With bDestroy false the behaviours are left alone; Destroy passes
                            // false because it has already removed them.
                            if (bDestroy)
                            {
                                agent.SuspendAllBehaviours();
                                agent.RemoveAllBehaviours();
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                    }

                    // The registration is removed even when no matching instance was found.
                    registeredAgents.Remove(aid);
                    if (result)
                    {
                        platform.Persistence.RemoveAgent(aid);
                    }
                    updateKnowledge();
                }

                return (indexReg > -1);
            }
        }

        /// <summary>
        /// Returns true when the AID was in the mobile registry; the AID is removed from both
        /// mobileAgents and registeredMobileAgents.
        /// </summary>
        public bool DeregisterMobile(AID aid)
        {
            lock(registeredMobileAgents)
            {
                int indexReg = registeredMobileAgents.IndexOf(aid);
                if (indexReg > -1)
                {
                    int indexAg = mobileAgents.IndexOf(aid);
                    if (indexAg > -1)
                    {
                        try
                        {
                            lock (mobileAgents)
                            {
                                mobileAgents.Remove(aid);
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                    }

                    registeredMobileAgents.Remove(aid);                    
                }

                return (indexReg > -1);
            }
        }

        /// <summary>
        /// Four random bytes become an Int32, and masking with int.MaxValue clears the sign bit, so
        /// every ticket falls in 0..int.MaxValue. Example: bytes FF FF FF FF read as -1, and -1
        /// &amp; 0x7FFFFFFF gives 2147483647.
        /// </summary>
        private static int NextTicket(RandomNumberGenerator generator)
        {
            byte[] bytes = new byte[4];
            generator.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }

        /// <summary>
        /// Thread body started by CheckMessages that handles queued MoveRequests one at a time
        /// until the queue is empty. For each request it sends a transfer Request, waits for the
        /// destination's reply and checks its sender and ticket. It then lets the first
        /// IMobilityModule ship the agent and waits for SuccesfullEnd or UnSuccesfullEnd. It
        /// finishes with a SuccesfullAck plus a local commit, or an Abort and/or a local restart. A
        /// single timeout budget covers both waits.
        /// </summary>
        private void MoveAgent()
        {
            // Set straight away; the count check below clears it again if the queue turns out to
            // be empty.
            isMoveAgentThreadActive = true;
            // Resetting on later runs keeps a signal left over from an earlier run from ending the
            // first wait at once.
            if (moveAgentInterruptEvent == null)
            {
                moveAgentInterruptEvent = new ManualResetEvent(false);
            }
            else
            {
                moveAgentInterruptEvent.Reset();
            }
            TimeSpan timeout;
            int requestsToProcess, ticket;
            MoveRequest moveRequest;
            // A cryptographic generator, created per thread run, that supplies the tickets.
            RandomNumberGenerator ticketGenerator = RandomNumberGenerator.Create();
            AID destinationAMS;
            MessageBody body;
            AgentMessage msg;

            bool moveResult;
            TimeSpan realTimeout;
            long initTime, endTime, elapsed;
            int index;

            // Uses the same lock CheckMessages takes when it enqueues. Either this thread sees a
            // newly added request, or CheckMessages sees the flag cleared and starts a new thread.
            lock (pendingMoveRequests)
            {
                requestsToProcess = pendingMoveRequests.Count;
                isMoveAgentThreadActive = requestsToProcess > 0;
            }

            while (requestsToProcess > 0)
            {
                lock (pendingMoveRequests)
                {
                    moveRequest = (MoveRequest)pendingMoveRequests.Dequeue();
                }

                timeout = moveRequest.Timeout;
                // A fresh ticket for each request; the destination stores it and must send it back
                // unchanged (checked below).
                ticket = NextTicket(ticketGenerator);
                // The AMS on the destination platform receives every protocol message for this
                // move.
                destinationAMS = new AID(AID.AMS, moveRequest.DestinationPlatform);
                //REQUEST TO DESTINATION PLATFORM

                body = new MessageBody();
                body.Add("transferMessage", TransferMessage.Request);
                body.Add("timeout", moveRequest.Timeout);
                body.Add("ticket", ticket);
                msg = new AgentMessage("", body, new AID[] { destinationAMS });
                msg.Envelope.Date = DateTime.Now;
                msg.Envelope.From = new AID(AID.AMS, platform.Configuration.PlatformDescription.Name);
                platform.Messaging.SendMessage(msg);
                //---
                initTime = DateTime.Now.Ticks;
                // The return value is ignored; sourceOfInterrupt alone decides whether a reply
                // came, and after a timeout it is still Default.
                moveAgentInterruptEvent.WaitOne(timeout, false);

                // A manual-reset event stays signalled, so it must be reset before the next wait
                // can block.
                moveAgentInterruptEvent.Reset();
                //re-calibrate real timeout
                endTime = DateTime.Now.Ticks;
                // DateTime ticks and TimeSpan ticks are both 100 ns units, so the difference
                // converts directly. Example: with a 10 s timeout and a reply after 3 s, 7 s is
                // left for the transfer.
                elapsed = endTime - initTime;
                timeout = timeout.Subtract(new TimeSpan(elapsed));


                //CONFIRM OR REJECT
                msg = null;      
         
                // Only a reply signal lets the move go on; taking currentMessage and setting it to
                // null stops a later request from reading the same reply again.
                if (sourceOfInterrupt == SourceOfInterrupt.ResponseOfTransferRequest)
                {
                    sourceOfInterrupt = SourceOfInterrupt.Default;
                    lock (currentMessageLock)
                    {
                        msg = currentMessage;
                        currentMessage = null;
                    }
                }
                else
                {
                    // The destination is told to drop the ticket, and the agent is restarted here
                    // as if it had never left.
                    AbortMoveOperation(ticket, destinationAMS, moveRequest.AidOfAgentToMove);
                    //AGENT IS NOT TRANSFERRED
                    RestartAgentNotTransferred(moveRequest);
                    // The count must be read again before continue, because the loop condition is
                    // based on it.
                    lock (pendingMoveRequests)
                    {
                        requestsToProcess = pendingMoveRequests.Count;
                        isMoveAgentThreadActive = requestsToProcess > 0;
                    }
                    continue;
                }
                Console.WriteLine("Prosecuzione..");

                // A reply from another platform, or one carrying another ticket, is treated as a
                // failed handshake.
                if (msg.Envelope.From.HapName != moveRequest.DestinationPlatform || (int)msg.Body["ticket"] != ticket)
                {
                    //AGENT IS NOT TRANSFERRED AND SEND ABORT TO DESTINATION AMS
                    AbortMoveOperation(ticket, destinationAMS, moveRequest.AidOfAgentToMove);
                    RestartAgentNotTransferred(moveRequest);
                    lock (pendingMoveRequests)
                    {
                        requestsToProcess = pendingMoveRequests.Count;
                        isMoveAgentThreadActive = requestsToProcess > 0;
                    }
                    continue;
                }

                // "value" is the destination's accept flag (it accepts only when it is mobile),
                // and "timeout" is the timeout it sent back.
                moveResult = (bool)msg.Body["value"];
                realTimeout = (TimeSpan)msg.Body["timeout"];

                // CompareTo returns -1 when realTimeout is shorter, so the smaller budget wins.
                // Example: 7 s remaining and 10 s sent back keeps 7 s.
                if (moveResult) 
                {
                    //TRANSFER
                    if (realTimeout.CompareTo(timeout) == -1)
                    {
                        //realTimeout shortens timeout
                        timeout = realTimeout;
                    }
                    //initial check
                    AgentPersistent agentPersistent = null;
                    AgentProfile agentProfile = null;
                    // A snapshot is taken only if the agent is still in transit and still has an
                    // instance; otherwise the request falls through to the restart path.
                    lock (transitAgents)
                    {
                        index = transitAgents.IndexOf(moveRequest.AidOfAgentToMove);
                        if (index > -1)
                        {
                            index = agents.IndexOf(moveRequest.AidOfAgentToMove);
                            if (index > -1)
                            {
                                IAgent agentToMove = agents[index];
                                agentPersistent = agentToMove.GetPersistent();
                                agentProfile = agentToMove.Profile;
                            }
                        }
                    }

                    if (agentPersistent != null)
                    {
                        // The ticket travels inside the profile handed to the mobility module.
                        agentProfile.Ticket = ticket;
                        // Modules are checked in order, and the break below ends the loop after
                        // the first module that implements IMobilityModule, whatever its outcome.
                        foreach (IPlatformModule module in platform.Modules)
                        {
                            Type module_iface = module.GetType().GetInterface(typeof(IMobilityModule).FullName);
                            if (module_iface != null)
                            {
                                // Time spent inside the module's MoveAgent call also comes out of
                                // the remaining timeout.
                                long initCounter = DateTime.Now.Ticks;
                                bool bMoveStarted = ((IMobilityModule)module).MoveAgent(agentProfile, agentPersistent, moveRequest.DestinationPlatform);
                                if (bMoveStarted)
                                {
                                    long endCounter = DateTime.Now.Ticks;
                                    long elapsedCounter = endCounter - initCounter;
                                    timeout = timeout.Subtract(new TimeSpan(elapsedCounter));
                                    bool bSucceeded = false;
                                    bool bFailed = false;
                                    // A negative TimeSpan is clamped to zero, so a used-up budget
                                    // becomes an immediate check of sourceOfInterrupt rather than
                                    // an invalid negative wait.
                                    moveAgentInterruptEvent.WaitOne(timeout < TimeSpan.Zero ? TimeSpan.Zero : timeout, false);
                                    // With neither flag set, the wait timed out, and the abort
                                    // below is sent.
                                    if (sourceOfInterrupt == SourceOfInterrupt.TransferSuccesfull)
                                    {
                                        bSucceeded = true;
                                    }
                                    else if (sourceOfInterrupt == SourceOfInterrupt.TransferFailed)
                                    {
                                        bFailed = true;
                                    }
                                    sourceOfInterrupt = SourceOfInterrupt.Default;

                                    // On success the destination gets a SuccesfullAck naming the
                                    // agent, which makes its CheckMessages run Execute on its
                                    // copy; the local instance is then committed as moved.
                                    if (bSucceeded)
                                    {
                                        //TRANSFERT SUCCESSFUL!
                                        //--
                                        body = new MessageBody();
                                        body.Add("transferMessage", TransferMessage.SuccesfullAck);
                                        body.Add("aid", moveRequest.AidOfAgentToMove);
                                        msg = new AgentMessage("", body, new AID[] { destinationAMS });
                                        msg.Envelope.Date = DateTime.Now;
                                        msg.Envelope.From = new AID(AID.AMS, platform.Configuration.PlatformDescription.Name);
                                        platform.Messaging.SendMessage(msg);
                                        //--
                                        //this OP must be transactionate
                                        lock (transitAgents)
                                        {
                                            // Checking and removing under the transitAgents lock
                                            // makes sure that only one of commit, Abort or restart
                                            // claims the agent.
                                            index = transitAgents.IndexOf(moveRequest.AidOfAgentToMove);
                                            if (index > -1)
                                            {
                                                transitAgents.Remove(moveRequest.AidOfAgentToMove);
                                                index = agents.IndexOf(moveRequest.AidOfAgentToMove);
                                                if (index > -1)
                                                {
                                                    IAgent agentToMove = agents[index];
                                                    agentToMove.CommitMove(true);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the destination reported the failure itself, no
                                        // Abort is sent back; after a timeout, the Abort tells it
                                        // to drop the ticket and its copy.
                                        if (!bFailed)
                                        {
                                            AbortMoveOperation(ticket, destinationAMS, moveRequest.AidOfAgentToMove);
                                        }
                                        //TRANSFERT FAILURE!
                                        RestartAgentNotTransferred(moveRequest);
                                    }
                                }
                                else
                                {
                                    //TRANSFERT FAILURE!
                                    RestartAgentNotTransferred(moveRequest);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        //TRANSFERT FAILURE!
                        RestartAgentNotTransferred(moveRequest);
                    }
                }
                else
                {
                    //TRANSFERT FAILURE!
                    RestartAgentNotTransferred(moveRequest);
                }
                // The count is read again under the lock, and the flag is cleared when nothing is
                // left, ending the thread.
                lock (pendingMoveRequests)
                {
                    requestsToProcess = pendingMoveRequests.Count;
                    isMoveAgentThreadActive = requestsToProcess > 0;
                }
            }
        }

        /// <summary>
        /// Thread body that sleeps until signalled, resets the event, then drains messageQueue and
        /// dispatches each message by its "transferMessage" value. It plays both roles of the
        /// protocol. As the source it starts moves and wakes MoveAgent; as the destination it
        /// answers requests, runs acknowledged agents and handles Abort. When bTerminateCMThread is
        /// set and the event is signalled, the loop ends and leftover messages are discarded.
        /// </summary>
        private void CheckMessages()
        {   
            while (!bTerminateCMThread)
            {
                // Blocks until Move, DispatchMessage or a shutdown signals the event.
                checkMessagesInterruptEvent.WaitOne();

                if (!bTerminateCMThread)
                {                    
                    Console.WriteLine("Message arrived...");
                    // Resetting before draining means a Set that comes in during the drain is not
                    // lost: the next WaitOne returns at once, and the count is read again at the
                    // end of each message.
                    checkMessagesInterruptEvent.Reset();
                    int messagesNumber;
                    AgentMessage msg;
                    MoveRequest moveRequest;
                    int index;
                    IAgent agentToMove;
                    TimeSpan streamTimeout;
                    int ticket;
                    AID destinationPlatform;
                    MessageBody body;
                    AgentMessage response;
                    AID sourceAID;
                    string name;
                    bool requireDomain;
                    string domain;
                    AID localAID;
                    bool bFailed;

                    lock (messageQueue)
                    {
                        messagesNumber = messageQueue.Count;
                    }
                    while (messagesNumber > 0)
                    {
                        msg = null;
                        lock (messageQueue)
                        {
                            msg = messageQueue[0];
                            messageQueue.Remove(msg);
                        }
                        
                        // Every queued message has to carry a "transferMessage" entry; any message
                        // type not listed in the switch is dropped without effect.
                        switch ((TransferMessage)msg.Body["transferMessage"])
                        {
                            // Local request from Move: the agent is stopped, marked Transit, and
                            // moved from activeAgents to transitAgents before the request is
                            // queued for MoveAgent.
                            case TransferMessage.MoveRequest:
                                moveRequest = msg.Body["moveRequest"] as MoveRequest;

                                lock (agents)
                                {
                                    index = agents.IndexOf(moveRequest.AidOfAgentToMove);
                                    if (index > -1)
                                    {
                                        agentToMove = agents[index];
                                        agentToMove.Stop();
                                        agentToMove.State = AgentState.Transit;
                                    }
                                }
                                lock (activeAgents)
                                {
                                    if (activeAgents.Contains(moveRequest.AidOfAgentToMove))
                                    {
                                        activeAgents.Remove(moveRequest.AidOfAgentToMove);
                                    }
                                }

                                lock (transitAgents)
                                {
                                    transitAgents.Add(moveRequest.AidOfAgentToMove);
                                }

                                // Same lock MoveAgent uses for its count check, so at most one
                                // MoveAgent thread is started while the flag is true.
                                lock (pendingMoveRequests)
                                {
                                    pendingMoveRequests.Enqueue(moveRequest);
                                    if (!isMoveAgentThreadActive)
                                    {
                                        isMoveAgentThreadActive = true;
                                        moveAgentThread = new Thread(new ThreadStart(this.MoveAgent));
                                        moveAgentThread.Name = "moveAgent";
                                        moveAgentThread.Start();
                                    }
                                }
                                break;

                            // Request from a source AMS: the reply goes to the AMS on the sender's
                            // platform, and it accepts exactly when this platform is mobile.
                            case TransferMessage.Request:
                                streamTimeout = (TimeSpan)msg.Body["timeout"];
                                ticket = (int)msg.Body["ticket"];
                                
                                destinationPlatform = new AID(AID.AMS, msg.Envelope.From.HapName);
                                //RESPONSE                                    
                                body = new MessageBody();
                                body.Add("transferMessage", TransferMessage.ResponseToARequest);
                                if (platform.Description.Mobile)
                                {              
                                    //accetto
                                    body.Add("value", true);
                                    //save ticket                                    
                                    lock (receivedTickets)
                                    {
                                        // Storing the ticket is what later allows a single
                                        // ResumeAgentTransferred with it, or lets an Abort cancel
                                        // it.
                                        receivedTickets.Add(ticket);
                                    }
                                }
                                else
                                {
                                    //rifiuto
                                    body.Add("value", false);
                                }
                                // The requested timeout and the ticket are sent back unchanged;
                                // the source checks the ticket and may shorten its budget to this
                                // timeout.
                                body.Add("timeout", streamTimeout);
                                body.Add("ticket", ticket);

                                response = new AgentMessage("", body, new AID[] { destinationPlatform });
                                response.Envelope.Date = DateTime.Now;
                                response.Envelope.From = new AID(AID.AMS, platform.Configuration.PlatformDescription.Name);
                                platform.Messaging.SendMessage(response);
                                break;

                            // A reply that arrives when no MoveAgent thread is running is dropped.
                            // The message is stored before the signal is raised so that MoveAgent
                            // finds it when it wakes.
                            case TransferMessage.ResponseToARequest:
                                if (isMoveAgentThreadActive)
                                {
                                    lock (currentMessageLock)
                                    {
                                        currentMessage = msg;
                                    }
                                    sourceOfInterrupt = SourceOfInterrupt.ResponseOfTransferRequest;
                                    moveAgentInterruptEvent.Set();
                                }
                                break;

                            // Destination reports the transfer's outcome; this wakes MoveAgent's
                            // second wait.
                            case TransferMessage.SuccesfullEnd:
                                if (isMoveAgentThreadActive)
                                {
                                    sourceOfInterrupt = SourceOfInterrupt.TransferSuccesfull;
                                    moveAgentInterruptEvent.Set();
                                }
                                break;

                            case TransferMessage.UnSuccesfullEnd:
                                if (isMoveAgentThreadActive)
                                {
                                    sourceOfInterrupt = SourceOfInterrupt.TransferFailed;
                                    moveAgentInterruptEvent.Set();
                                }
                                break;

                            // Destination side: the AID is rebuilt with this platform's name,
                            // keeping name and domain, and Execute starts the agent if it is still
                            // in transit. Example: agent "a" from platform P1 becomes ("a", local
                            // platform name).
                            case TransferMessage.SuccesfullAck:
                                sourceAID = (AID)msg.Body["aid"];
                                name = sourceAID.Name;
                                requireDomain = sourceAID.RequireDomain;
                                domain = sourceAID.DomainName;
                                localAID = new AID(name, platform.Configuration.PlatformDescription.Name, requireDomain, domain);
                                this.Execute(localAID);
                                break;
                            // Removing the ticket makes any later ResumeAgentTransferred with it
                            // do nothing.
                            case TransferMessage.Abort:
                                ticket = (int)msg.Body["ticket"];
                                lock (receivedTickets)
                                {
                                    if (receivedTickets.Contains(ticket))
                                    {
                                        receivedTickets.Remove(ticket);
                                    }
                                }
                                // bFailed becomes true whether or not the AID was in transit, so
                                // Destroy runs for every Abort; when no local agent has that AID,
                                // Destroy only logs an error.
                                bFailed = false;
                                sourceAID = (AID)msg.Body["aid"];
                                name = sourceAID.Name;
                                requireDomain = sourceAID.RequireDomain;
                                domain = sourceAID.DomainName;
                                localAID = new AID(name, platform.Configuration.PlatformDescription.Name, requireDomain, domain);
                                lock (transitAgents)
                                {
                                    if (transitAgents.Contains(localAID))
                                    {
                                        transitAgents.Remove(localAID);
                                    }
                                    bFailed = true;
                                }
                                if (bFailed)
                                {
                                    Destroy(localAID);
                                }
                                break;
                        }

                        // The count is read again so messages queued during this pass are handled
                        // before the thread waits again.
                        lock (messageQueue)
                        {
                            messagesNumber = messageQueue.Count;
                        }
                    }
                }
            }
            // Runs only after the loop exits, discarding unprocessed messages.
            messageQueue.Clear();
        }

        /// <summary>
        /// Puts an agent back after a move that did not happen, but only if it is still in transit;
        /// removing it from transit is the claim, and an agent already claimed is left alone. A
        /// system request simply reactivates the existing instance. Otherwise the instance is
        /// committed and a new one is created from its snapshot, restored and activated.
        /// </summary>
        private void RestartAgentNotTransferred(MoveRequest moveRequest)
        {            
            int index;
            AgentPersistent agentPersistent = null;
            lock (transitAgents)
            {
                index = transitAgents.IndexOf(moveRequest.AidOfAgentToMove);
                if (index > -1)
                {
                    transitAgents.Remove(moveRequest.AidOfAgentToMove);
                }
                else
                {
                    return;                    
                }
            }
            if (moveRequest.IsSystemRequest)
            {
                Activate(moveRequest.AidOfAgentToMove);
            }
            else
            {
                // platform.activeAgents is raised here and lowered after CreateAgent, both under
                // platform.activeHandle.
                lock (platform.activeHandle)
                {
                    platform.activeAgents++;
                } 
                lock (agents)
                {
                    index = agents.IndexOf(moveRequest.AidOfAgentToMove);
                    if (index > -1)
                    {
                        IAgent agentToMove = agents[index];
                        agentPersistent = agentToMove.GetPersistent();
                        // The old instance is committed before its replacement is created under
                        // the same AID.
                        agentToMove.CommitMove(true);
                    }
                }

                if (agentPersistent != null)
                {
                    //NOTE: create file; this is needed because createAgent requires file
                    string agentPath = Path.Combine(platform.Configuration.BaseDirPath, Platform.AgentsDir);
                    agentPath = Path.Combine(agentPath, Platform.AgentsConfSubDir);
                    string agentConfigFile = agentPersistent.ConfigFileName + ".dll";
                    agentPath = Path.Combine(agentPath, agentConfigFile);
                    agentPersistent.WriteConfigFile(agentPath);
                    
                    // Recreates the agent from the saved type name, AID name, config file name and
                    // domain settings.
                    platform.CreateAgent(agentPersistent.AgentTypeName, agentPersistent.AID.Name, agentPersistent.ConfigFileName, true, true, agentPersistent.AID.RequireDomain, agentPersistent.AID.DomainName);
                    
                    lock (platform.activeHandle)
                    {
                        platform.activeAgents--;
                    }
                    lock (activeAgents)
                    {
                        activeAgents.Add(moveRequest.AidOfAgentToMove);
                    }

                    // The new instance is found by AID, restored from the snapshot, marked Active
                    // and started.
                    lock (agents)
                    {
                        index = agents.IndexOf(moveRequest.AidOfAgentToMove);
                        if (index > -1)
                        {
                            IAgent agentToMove = agents[index];
                            agentToMove.ResumeFrom(agentPersistent);
                            agentToMove.State = AgentState.Active;
                            agentToMove.Activate();
                        }
                    }
                }
            }                        
        }

        /// <summary>
        /// Stores the current registeredAgents in the "RegisteredAgents" item of the first
        /// knowledge base, loads that knowledge back and persists it under the AMS's AID.
        /// ResumeFrom reads the same item, so the first knowledge base must contain it.
        /// </summary>
        private void updateKnowledge()
        {
            KnowledgePersistent kp = this.Knowledges[0].GetPersistent();
            (kp.Items["RegisteredAgents"] as KnowledgeItem).instance = this.registeredAgents;

            this.Knowledges[0].ResumeFrom(kp);
            platform.Persistence.PersistKnowledge(this.AID, kp.Name, kp);
        }

        /// <summary>
        /// Sends an Abort with the ticket and the agent's AID; on the receiving AMS, CheckMessages
        /// drops the ticket and destroys its copy of the agent.
        /// </summary>
        private void AbortMoveOperation(int ticket, AID destinationAID, AID transferredAgentAID)
        {
            MessageBody body = new MessageBody();
            body.Add("transferMessage", TransferMessage.Abort);
            body.Add("ticket", ticket);
            body.Add("aid", transferredAgentAID);
            AgentMessage msg = new AgentMessage("", body, new AID[] { destinationAID });
            msg.Envelope.Date = DateTime.Now;
            msg.Envelope.From = new AID(AID.AMS, platform.Configuration.PlatformDescription.Name);
            platform.Messaging.SendMessage(msg);
        }

        /// <summary>
        /// Must be called before Move or DispatchMessage. Each call creates a new event, and any
        /// pending move requests are cleared before a new CheckMessages thread starts.
        /// </summary>
        internal void ActivateCheckMessagesThread()
        {
            //preparing MTS (message transfer system) environment
            checkMessagesInterruptEvent = new ManualResetEvent(false);
            if (pendingMoveRequests == null)
            {
                pendingMoveRequests = new Queue();
                isMoveAgentThreadActive = false;
            }
            else
            {
                pendingMoveRequests.Clear();
            }
            checkMessagesThread = new Thread(new ThreadStart(CheckMessages));
            checkMessagesThread.Name = "checkMessages";
            checkMessagesThread.Start();
        }

        /// <summary>
        /// After the base restore, the registry reference is replaced by the collection kept in the
        /// knowledge item; agents and the state sets are not rebuilt here.
        /// </summary>
        public override void ResumeFrom(AgentPersistent persistent)
        {
            base.ResumeFrom(persistent);
            KnowledgePersistent kp = this.Knowledges[0].GetPersistent();

            KnowledgeItem item = kp.Items["RegisteredAgents"] as KnowledgeItem;                        
            this.registeredAgents = item.Instance as AgentDescriptionCollection;                        
        }

        /// <summary>
        /// Starts an agent only if its AID is in transit, taking it out first so it is started
        /// once; a second call returns without effect. The destination's SuccesfullAck handling
        /// calls this.
        /// </summary>
        public void Execute(AID aid)
        {
            int index;
            IAgent agent;

            lock (transitAgents)
            {
                if (transitAgents.Contains(aid))
                {
                    transitAgents.Remove(aid);
                }
                else
                {
                    return;
                }
            }

            lock (activeAgents)
            {
                activeAgents.Add(aid);
            }

            lock (agents)
            {
                index = agents.IndexOf(aid);
                if (index > -1)
                {
                    agent = agents[index];
                    agent.State = AgentState.Active;
                    agent.Activate();
                }
            }
        }

        /// <summary>
        /// Does nothing when this platform is not mobile. Otherwise the request is queued as a
        /// local message with no receivers and handled by CheckMessages. The timeout covers both
        /// handshake waits in MoveAgent.
        /// </summary>
        public void Move(AID aid, string destination, TimeSpan timeout, bool bIsSystemRequest)
        {
            bool amIMobile = platform.Description.Mobile;
            if (amIMobile)
            {   

                MoveRequest moveRequest = new MoveRequest(aid, destination, timeout, bIsSystemRequest);

                MessageBody messageBody = new MessageBody();
                messageBody.Add("transferMessage", TransferMessage.MoveRequest);
                messageBody.Add("moveRequest", moveRequest);
                AgentMessage agentMessage = new AgentMessage("", messageBody, new AID[] { });

                lock (messageQueue)
                {
                    messageQueue.Add(agentMessage);
                }
                checkMessagesInterruptEvent.Set();
            }
        }

        /// <summary>
        /// Works only for agents in suspendedAgents. The return value is the persistence result for
        /// persistent agents; a non-persistent agent is resumed but false is returned.
        /// </summary>
        public bool ResumeAgent(AID aid)
        {
            int index = agents.IndexOf(aid);
            if (index > -1)
            {
                IAgent agent = agents[index];
                index = suspendedAgents.IndexOf(aid);
                if (index > -1)
                {
                    lock (registeredAgents)
                    {
                        suspendedAgents.Remove(aid);
                        agent.State = AgentState.Active;
                        activeAgents.Add(aid);
                        agent.WakeUpAllBehaviours();
                        index = registeredAgents.IndexOf(aid);
                        if (index > -1)
                        {
                            if (registeredAgents[index].IsPersistent)
                            {
                                return platform.Persistence.PersistAgent(agent.GetPersistent());
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works only for agents in activeAgents. Like ResumeAgent, it returns true only when a
        /// persistent agent's state was written, so false does not prove the agent stayed active.
        /// </summary>
        public bool Suspend(AID aid)
        {
            int index;
            IAgent agent;            

            lock (agents)
            {
                index = agents.IndexOf(aid);
                if (index > -1)
                {
                    agent = agents[index];
                    index = activeAgents.IndexOf(aid);
                    if (index > -1)
                    {
                        agent.SuspendAllBehaviours();
                        activeAgents.Remove(aid);
                        agent.State = AgentState.Suspended;
                        suspendedAgents.Add(aid);

                        lock (registeredAgents)
                        {
                            index = registeredAgents.IndexOf(aid);
                            if (index > -1)
                            {
                                if (registeredAgents[index].IsPersistent)
                                {
                                    return platform.Persistence.PersistAgent(agent.GetPersistent());
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Suspends every active agent and persists the persistent ones, ignoring each write's
        /// result; every element must be an Agent.Agent for the cast in the loop.
        /// </summary>
        public void SuspendAll()
        {
            int index;

            lock (agents)
            {
                foreach (Agent.Agent agent in agents)
                {
                    index = activeAgents.IndexOf(agent.AID);
                    if (index > -1)
                    {
                        agent.SuspendAllBehaviours();
                        activeAgents.Remove(agent.AID);
                        agent.State = AgentState.Suspended;
                        suspendedAgents.Add(agent.AID);

                        lock (registeredAgents)
                        {
                            index = registeredAgents.IndexOf(agent.AID);
                            if (index > -1)
                            {
                                if (registeredAgents[index].IsPersistent)
                                {
                                    platform.Persistence.PersistAgent(agent.GetPersistent());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls Stop on the instance without changing State or any state set; it returns true
        /// whenever the AID has an instance.
        /// </summary>
        public bool StopAgent(AID aid)
        {
            int index;

            lock (agents)
            {
                index = agents.IndexOf(aid);
                if (index > -1)
                {
                    agents[index].Stop();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Behaviours are removed here, so Deregister is called with bDestroy false; Deregister
        /// still removes the state-set entry, the registration and any persisted copy.
        /// </summary>
        public bool Destroy(AID aid)
        {  
            int index = agents.IndexOf(aid);
            if (index > -1)
            {
                IAgent agent = agents[index];
                agent.SuspendAllBehaviours();
                agent.RemoveAllBehaviours();
                Deregister(aid, false);
                return true;
                
            }
            else
            {
                platform.Console.WriteError("Agent [Name: {0}] not destroyed. Reason: agent not found.", new object[] { aid.GlobalName }); 
                return false;
            }
        }

        /// <summary>
        /// Going from the last index down keeps the remaining indexes valid if onTerminateAgent
        /// removes an agent from agents during the loop. Each agent's template is terminated
        /// between suspending and removing its behaviours.
        /// </summary>
        public void DestroyAll() 
        {
            lock (agents)
            {
                for (int i = agents.Count - 1; i >= 0; i--)
                {
                    Agent.Agent agent = (Agent.Agent)agents[i];
                    agent.SuspendAllBehaviours();
                    agent.template.Terminate();
                    agent.RemoveAllBehaviours();
                    platform.onTerminateAgent(agent.AID);
                }
            }
        }

        /// <summary>
        /// Same move from suspended to active as ResumeAgent, but under the agents lock and without
        /// persisting; it returns true only when the agent was suspended.
        /// </summary>
        public bool WakeUp(AID aid)
        {
            int index;
            IAgent agent;
            
            lock (agents)
            {
                index = agents.IndexOf(aid);
                if (index > -1)
                {
                    agent = agents[index];
                    index = suspendedAgents.IndexOf(aid);
                    if (index > -1)
                    {
                        suspendedAgents.Remove(aid);
                        agent.State = AgentState.Active;
                        activeAgents.Add(aid);
                        agent.WakeUpAllBehaviours();
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Releases only agents in waitingAgents; suspended agents stay suspended.
        /// </summary>
        public void WakeUpAll()
        {
            int index;

            lock (agents)
            {
                foreach (Agent.Agent agent in agents)
                {
                    index = waitingAgents.IndexOf(agent.AID);
                    if (index > -1)
                    {
                        waitingAgents.Remove(agent.AID);
                        agent.State = AgentState.Active;
                        activeAgents.Add(agent.AID);
                        agent.WakeUpAllBehaviours();
                    }
                }
            }
        }

        #region Messaging
        /// <summary>
        /// Logs every incoming message, but queues for CheckMessages only those sent by an AMS,
        /// identified by the sender name AID.AMS; all other messages are logged and dropped here.
        /// </summary>
        public void DispatchMessage(AgentMessage msg)
        {
            platform.Console.Main.WriteLine("[{0}] {1} - [{2}] : {3}", 
                platform.Description.Name, 
                DateTime.Now,
                "AMS",
                "Message received from " + msg.Envelope.From.Name);

                if (msg.Envelope.From.Name == AID.AMS)
                {
                    lock (messageQueue)
                    {
                        messageQueue.Add(msg);
                    }
                    checkMessagesInterruptEvent.Set();
                }
        }     
   
        #endregion

        #region AMS remote methods

        /// <summary>
        /// Destination side of a transfer. The ticket must be in receivedTickets and is used up, so
        /// a second call with it does nothing. The agent gets a config file, a new AID on this
        /// platform, a fresh instance restored from the snapshot, and Resume. SuccesfullEnd then
        /// goes to the source AMS on the agent's old platform.
        /// </summary>
        public void ResumeAgentTransferred(AgentPersistent persistedAgent, int ticket)
        {
            bool result = false;
            lock (receivedTickets)
            {
                if (receivedTickets.Contains(ticket))
                {
                    receivedTickets.Remove(ticket);
                    result = true;
                }
            }

            // An unknown or already used ticket gets no reply, so the source's wait ends on its
            // timeout and it sends an Abort.
            if (result)
            {
                MessageBody expectedResultMsgBody = new MessageBody();
                // A null snapshot still uses up the ticket but sends nothing back.
                if (persistedAgent == null)
                {

                    return;
                }
                else
                {
                    expectedResultMsgBody.Add("transferMessage", TransferMessage.SuccesfullEnd);

                    string agentPath = Path.Combine(platform.Configuration.BaseDirPath, Platform.AgentsDir);
                    agentPath = Path.Combine(agentPath, Platform.AgentsConfSubDir);
                    string agentConfigFile = persistedAgent.ConfigFileName + ".dll";
                    agentPath = Path.Combine(agentPath, agentConfigFile);
                    persistedAgent.WriteConfigFile(agentPath);
                    
                    // The old platform name is saved before SetAID replaces it, because the
                    // SuccesfullEnd has to go back there.
                    string oldHapName = persistedAgent.AID.HapName;
                    
                    AID newAID = new AID(persistedAgent.AID.Name, platform.Configuration.PlatformDescription.Name, persistedAgent.AID.RequireDomain, persistedAgent.AID.DomainName);
                    persistedAgent.SetAID(newAID);

                    platform.CreateAgent(persistedAgent.AgentTypeName, persistedAgent.AID.Name, persistedAgent.ConfigFileName, true, true, persistedAgent.AID.RequireDomain, persistedAgent.AID.DomainName);
                    
                    lock (agents)
                    {
                        int index = agents.IndexOf(newAID);
                        if (index > -1)
                        {
                            IAgent agent = agents[index];
                            agent.ResumeFrom(persistedAgent);
                            // Resume files the AID by its restored State; a restored Transit state
                            // puts it in transitAgents, which is what Execute needs when
                            // SuccesfullAck arrives.
                            Resume(agent);
                        }
                    }

                    AgentMessage expectedResultMessage = new AgentMessage("", expectedResultMsgBody, new AID[] { new AID(AID.AMS, oldHapName) });
                    expectedResultMessage.Envelope.Date = DateTime.Now;
                    expectedResultMessage.Envelope.From = new AID(AID.AMS, platform.Configuration.PlatformDescription.Name);
                    platform.Messaging.SendMessage(expectedResultMessage);                    
                }
            }
            else if(ticket == -1)
            {
                return;
            }
        }

        #endregion

        /// <summary>
        /// Answers white-pages queries from both registries, searching local registrations before
        /// mobile ones and locking each registry while it is read.
        /// </summary>
        private class DefaultWhitePagesServer : IWhitePagesServer
        {
            private AMS ams;
			public DefaultWhitePagesServer(AMS ams)
			{
                this.ams = ams;
            }
            
            /// <summary>
            /// Regex.Match finds the pattern anywhere in the name unless it is anchored; for
            /// example, "ag" matches "myagent". An invalid pattern throws ArgumentException on its
            /// first Match, so each caught block adds nothing and the result is empty; an empty
            /// registry never runs Match.
            /// </summary>
            public AgentDescription[] Search(string pattern)
            {   
                AgentDescriptionCollection pagesList = new AgentDescriptionCollection();
                try
                {
                    lock (ams.registeredAgents)
                    {
                        foreach (AgentDescription agentDesc in ams.registeredAgents)
                        {
                            Match myPattern = Regex.Match(agentDesc.AID.Name, pattern);
                            if (myPattern.Success)
                            {
                                pagesList.Add(agentDesc);
                            }
                        }
                    }
                }
                catch (ArgumentException)
                {
                }

                try
                {
                    lock (ams.registeredMobileAgents)
                    {
                        foreach (AgentDescription agentDesc in ams.registeredMobileAgents)
                        {
                            Match myPattern = Regex.Match(agentDesc.AID.Name, pattern);
                            if (myPattern.Success)
                            {
                                pagesList.Add(agentDesc);
                            }
                        }
                    }
                }
                catch (ArgumentException)
                {
                }
                
                // The matches are copied into a new array, local ones first.
                AgentDescription[] result = new AgentDescription[pagesList.Count];
                pagesList.CopyTo(result, 0);                
                return result;
            }

            /// <summary>
            /// Uses ordinal, case-sensitive equality; the first local match wins over a mobile one,
            /// and null means no name matched.
            /// </summary>
            public AgentDescription SearchExact(string name)
            {
                lock (ams.registeredAgents)
                {
                    foreach (AgentDescription agentDesc in ams.registeredAgents)
                    {
                        if (agentDesc.AID.Name.Equals(name))
                        {
                            return agentDesc;
                        }
                    }
                }
                lock (ams.registeredMobileAgents)
                {
                    foreach (AgentDescription agentDesc in ams.registeredMobileAgents)
                    {
                        if (agentDesc.AID.Name.Equals(name))
                        {
                            return agentDesc;
                        }
                    }
                }

                return null;
            }

        }
    }    	
    #endregion
}
