using System;

using AgentService.Agent.Behaviour;
using AgentService.Platform.AMS;
using AgentService.Platform.Modules;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// Bundles the platform module clients an agent uses with a behaviour context, so a behaviour
	/// reaches every service through one object.
	/// </summary>
	public class DefaultRuntime: IRuntimeEx, IRuntime
	{
	
		private IMsgClient msg;
		private IPersistenceClient prs;
		private ILogClient log;
		private IYellowPagesClient yPages;
		private IWhitePagesClient wPages;
		private IMobilityClient mob;
		private ConsoleProxy console;
		/// <summary>
		/// Module for sending and receiving messages
		/// </summary>
		public IMsgClient MessageSvc 
		{ 
			get{return msg;}
		}

		/// <summary>
		/// Module for persisting the agent
		/// </summary>
		public IPersistenceClient PersistenceSvc 
		{ 
			get{return prs;}
		}

		/// <summary>
		/// Module for logging
		/// </summary>
		public ILogClient LogSvc 
		{ 
			get{return log;}
		}

		/// <summary>
		/// Module for querying the YellowPages
		/// </summary>
		public IYellowPagesClient YPageSvc 
		{ 
			get{return yPages;}
		}

		/// <summary>
		/// Module for querying the WhitePages
		/// </summary>
		public IWhitePagesClient WPageSvc 
		{ 
			get{return wPages;}
		}

		/// <summary>
		/// Module for performing mobility of agent
		/// </summary>
		public IMobilityClient MobilitySvc 
		{ 
			get{return mob;}
		}

        public ConsoleProxy Console
        {
            get { return console; }
        }

		/// <summary>
		/// Creation
		/// </summary>
		public DefaultRuntime(IAgent agent, IMsgClient msgClient, IPersistenceClient prsClient, ILogClient logClient, IYellowPagesClient ypClient, IWhitePagesClient wpClient, IMobilityClient mobClient, ConsoleProxy platformConsole)
		{
			//init modules
			msg = msgClient;
			log = logClient;
			prs = prsClient;
			yPages = ypClient;
			wPages = wpClient;
			// The context starts out bound only to the agent; Clone swaps in a context tailored to
			// a behaviour.
			context = new DefaultBehaviourContext(agent);
			console = platformConsole;
			mob = mobClient;
		}

		/// <summary>
		/// Only Clone uses this, filling every field through its object initializer; a field left
		/// out there stays null in the clone.
		/// </summary>
		private	DefaultRuntime()
		{
			
		}

		/// <summary>
		/// Get a clone copy of myself but with the given facility being tailored to the passed behaviour
		/// </summary>
		/// <param name="behaviour">The Behaviour that trials the clone instance</param>
		/// <returns>The clone service instance</returns>
		public IRuntime Clone(AgentService.Agent.Behaviour.Behaviour behaviour)
		{
			// Module clients are shared by reference between the original and every clone; only
			// the context differs per behaviour.
			return new DefaultRuntime()
			{
				context = this.context.Clone(behaviour),
				msg = this.msg,
				prs = this.prs,
				log = this.log,
				yPages = this.yPages,
				wPages = this.wPages,
				console = this.console,
				mob = this.mob
			};
		}

		/// <summary>
		/// Get all the services provided by the Context Module
		/// </summary>
		public IBehaviourContext Context
		{
			get{return context;}
		}

		#region Private Members
		private DefaultBehaviourContext context;
		#endregion
	}
}
