/*
 * Forwards each runtime service and behaviour call to a DefaultRuntime that the public constructor
 * builds from the agent and its service clients; that instance is all the proxy holds.
 */
using System;
using System.Xml.Serialization;

using AgentService.Platform;
using AgentService.Agent.Behaviour;
using AgentService.Platform.MTS;
using AgentService.Platform.AMS;
using AgentService.Platform.DF;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;

namespace AgentService.Agent.Runtime
{
    /// <summary>
    /// Classe proxy per la runtime specifica
    /// </summary>
    public class DefaultRuntimeProxy : IRuntimeEx, IRuntime {
        /// <summary>
        /// The wrapped runtime that answers every property and method of the proxy.
        /// </summary>
        private IRuntimeEx runtime;


        #region Runtime Properties
        public IMsgClient MessageSvc
        {
            get { return runtime.MessageSvc; }
        }
        public IPersistenceClient PersistenceSvc {
            get { return runtime.PersistenceSvc; }
        }
        public ILogClient LogSvc {
            get { return runtime.LogSvc; }
        }
        public IYellowPagesClient YPageSvc {
            get { return runtime.YPageSvc; }
        }

        public IWhitePagesClient WPageSvc {
            get { return runtime.WPageSvc; }
        }
        public IMobilityClient MobilitySvc
        {
            get { return this.runtime.MobilitySvc; }
        }

        public ConsoleProxy Console
        {
            get { return runtime.Console; }
        }
        #endregion

        public DefaultRuntimeProxy(IAgent agent, IMsgClient msgClient, IPersistenceClient prsClient,
            ILogClient logClient, IYellowPagesClient ypClient, IWhitePagesClient wpClient, 
            IMobilityClient mobClient, ConsoleProxy platformConsole)
        {
            runtime = new DefaultRuntime(agent, msgClient, prsClient, logClient, ypClient, wpClient, mobClient, platformConsole);
        }

        /// <summary>
        /// Leaves runtime null, so usable instances come only from the public constructor.
        /// </summary>
        private DefaultRuntimeProxy() : base() { 
            /* private default constructor */
        }

        #region Behaviour Agent Runtime Members

        /// <summary>
        /// The clone comes straight from the wrapped runtime and is not wrapped in a new proxy.
        /// </summary>
        public IRuntime Clone(Behaviour.Behaviour behaviour)
        {
            return runtime.Clone(behaviour);
        }

        public IBehaviourContext Context
        {
            get { return runtime.Context; }
        }

		#endregion
	}
}
