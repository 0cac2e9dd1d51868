using System.Runtime.Remoting.Lifetime;

using AgentService.Platform;
using AgentService.Platform.DF;
using AgentService.Agent.Behaviour;
using AgentService.Platform.AMS;
using AgentService.Agent.Runtime;

namespace AgentService.Agent.Runtime {
	/// <summary>
	/// Questa implementazione incapsula l'object di yellow pages per la runtime usata dall'agente
	/// </summary>
	public class DefaultYellowPagesClient : IYellowPagesClient, IRuntimeBindable {
        private AID aid;
        private IYellowPagesServer yellowPagesServer;

        public DefaultYellowPagesClient(AID aid, IYellowPagesServer yellowPagesServer)
        {
            this.aid = aid;
            this.yellowPagesServer = yellowPagesServer;
        }

		#region IYellowPagesClient Members

		/// <summary>
		/// Cerca un agente dall'interno della yellow pages nota dalla runtime
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.29.32
		/// <seealso cref="IYellowPagesClient.SearchAgent(ServiceDescription, ServiceComparison, SearchConstraints)"/>
		/// </remarks>
		public DFAgentDescription[] SearchAgent(ServiceDescription sd) { 
			// Locks the server instance rather than this client, so every client sharing that
			// server object is serialized.
			lock (yellowPagesServer) {
				return yellowPagesServer.SearchAgent(sd);
			}
		}

		/// <summary>
		/// Cerca un agente dall'interno della yellow pages nota dalla runtime
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.29.50
		/// <seealso cref="IYellowPagesClient.SearchAgent(ServiceDescription, ServiceComparison, SearchConstraints)"/>
		/// </remarks>
		public DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags) { 
			lock (yellowPagesServer) {
				return yellowPagesServer.SearchAgent(sd, flags);
			}
		}

		/// <summary>
		/// Cerca un agente dall'interno della yellow pages nota dalla runtime
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.30.09
		/// <seealso cref="IYellowPagesClient.SearchAgent(ServiceDescription, ServiceComparison, SearchConstraints)"/>
		/// </remarks>
		public DFAgentDescription[] SearchAgent(ServiceDescription sd, SearchConstraints constraint) { 
			lock (yellowPagesServer) {
				return yellowPagesServer.SearchAgent(sd, constraint);
			}
		}

		/// <summary>
		/// Cerca un agente dall'interno della yellow pages nota dalla runtime
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.30.15
		/// <seealso cref="IYellowPagesClient.SearchAgent(ServiceDescription, ServiceComparison, SearchConstraints)"/>
		/// </remarks>
		public DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags, SearchConstraints constraint) { 
			lock (yellowPagesServer) {
				return yellowPagesServer.SearchAgent(sd, flags, constraint);
			}
		}

		/// <summary>
		/// Registra l'agente come specificato dalla descrizione nelle yellow pages indicate dalla runtime
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.30.26
		/// <seealso cref="IYellowPagesClient.Register(DFAgentDescription)"/>
		/// </remarks>
		public void Register(DFAgentDescription description) {
			lock (yellowPagesServer) {
				// Overwrites the caller's description with this agent's AID, so an agent can only
				// register itself. The passed object is modified.
				description.Aid = aid;
				yellowPagesServer.Register(description);
			}
		}

		/// <summary>
		/// Aggiorna la registrazione dell'agente come specificato dalla descrizione nelle yellow pages indicate dalla runtime
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.31.10
		/// <seealso cref="IYellowPagesClient.Edit(DFAgentDescription)"/>
		/// </remarks>
		public void Edit(DFAgentDescription description) {
			lock (yellowPagesServer) {
				// As in Register: the description's Aid is replaced, so only this agent's entry is
				// edited.
				description.Aid = aid;
				yellowPagesServer.Edit(description);
			}
		}

		/// <summary>
		/// Deregistra gli agent description relative all'agente nelle yellow pages nota dalla runtime 
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.31.39
		/// <seealso cref="IYellowPagesClient.Deregister"/>
		/// </remarks>
		public void Deregister() {
			lock (yellowPagesServer) {
				// Removes only the registrations of the agent this client was built for.
				yellowPagesServer.Deregister(aid);
			}
		}

		/// <summary>
		/// Deregistra gli agent description del agente specificato nelle yellow pages nota dalla runtime 
		/// </summary>
		/// <remarks>
		/// Created: 18/10/2004 17.31.54
		/// <seealso cref="IYellowPagesClient.Deregister(AgentService.Platform.AMS.AID)"/>
		/// </remarks>
		public void Deregister(AID aid) { 
			// The parameter hides the field, so this deregisters the agent passed in, not the
			// owner.
			lock (yellowPagesServer) {
				yellowPagesServer.Deregister(aid);
			}
		}
        #endregion

 		#region IRuntimeBindable Members

		/// <summary>
		/// <see cref="IRuntimeBindable.BindEvents"/>
		/// </summary>
		/// <remarks>
		/// <para>
		/// Created: 16/12/2004 14.40.44
		/// </para>
		/// <para>See also: <seealso cref="IYellowPagesClient"/></para>
		/// </remarks>
		public void BindEvents(IAgentEventProxy proxy) {}

		/// <summary>
		/// <see cref="IRuntimeBindable.UnbindEvents"/>
		/// </summary>
		/// <remarks>
		/// <para>
		/// Created: 16/12/2004 14.40.44
		/// </para>
		/// <para>See also: <seealso cref="IYellowPagesClient"/></para>
		/// </remarks>
		public void UnbindEvents(IAgentEventProxy proxy) {}
        #endregion
    }
}
