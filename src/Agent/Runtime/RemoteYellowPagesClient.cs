/*
 * Forwards yellow-pages searches, registrations, edits and deregistrations to the
 * IYellowPagesServer given at construction. Each call holds a lock on that server object, so calls
 * through this client, and any other code locking the same object, reach the server one at a time.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.XPath;
using AgentService.Agent;
using AgentService.Platform.AMS;
using AgentService.Platform.DF;
using AgentService.Platform.Configuration;

namespace AgentService.Agent.Runtime
{
    /// <summary>
    /// WCF keeps one instance of this class for every call and accepts messages whatever endpoint
    /// address they carry.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
    public class RemoteYellowPagesClient : IYellowPagesClient, IRuntimeBindable
    {
        /// <summary>
        /// The server every call forwards to and locks on.
        /// </summary>
        public RemoteYellowPagesClient(IYellowPagesServer yellowPagesServer)
        {
            this.yellowPagesServer = yellowPagesServer;
        }

        // DFAgent Interface

        public DFAgentDescription[] SearchAgent(ServiceDescription sd)
        {
            lock ( yellowPagesServer ) {
            return yellowPagesServer.SearchAgent(sd);
            }
        }

        /// <summary>
        /// The flags and constraint overloads pass their arguments through unchanged.
        /// </summary>
        public DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags)
        {
            lock ( yellowPagesServer ) {
            return yellowPagesServer.SearchAgent(sd, flags);
            }
        }

        public DFAgentDescription[] SearchAgent(ServiceDescription sd, SearchConstraints constraint)
        {
            lock ( yellowPagesServer ) {
            return yellowPagesServer.SearchAgent(sd, constraint);
            }
        }
        
        public DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags, SearchConstraints constraint)
        {
            lock ( yellowPagesServer ) {
            return yellowPagesServer.SearchAgent(sd, flags, constraint);
            }
        }

        public void Register(DFAgentDescription description)
        {
            lock ( yellowPagesServer ) {
            yellowPagesServer.Register(description);
            }
        }

        public void Edit(DFAgentDescription description)
        {
            lock ( yellowPagesServer ) {
            yellowPagesServer.Edit(description);
            }
        }

        public void Deregister()
        {
        }

        public void Deregister(AID aid)
        {
            lock ( yellowPagesServer ) {
            yellowPagesServer.Deregister(aid);
            }
        }

        public void BindEvents(IAgentEventProxy proxy)
        {
        }

        public void UnbindEvents(IAgentEventProxy proxy)
        {

        }

        // Implementation

        IYellowPagesServer yellowPagesServer;
    }
}
