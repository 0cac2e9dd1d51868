using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;

namespace AgentService.Agent.Runtime
{
	internal class RemoteRuntime : IRuntimeEx
	{

		public IMsgClient MessageSvc
		{
			get
			{
				return this.msg;
			}
		}

		public IPersistenceClient PersistenceSvc
		{
			get
			{
				return this.prs;
			}
		}

		public ILogClient LogSvc
		{
			get
			{
				return this.log;
			}
		}

		public IYellowPagesClient YPageSvc
		{
			get
			{
				return this.yPages;
			}
		}

		public IWhitePagesClient WPageSvc
		{
			get
			{
				return this.wPages;
			}
		}

		public IMobilityClient MobilitySvc
		{
			get
			{
				return this.mob;
			}
		}

		public ConsoleProxy Console
		{
			get
			{
				return this.console;
			}
		}

		private IMsgClient msg;
		private IPersistenceClient prs;
		private ILogClient log;
		private IYellowPagesClient yPages;
		private IWhitePagesClient wPages;
		private IMobilityClient mob;
		private ConsoleProxy console;

		private DefaultBehaviourContext context;

		public RemoteRuntime(IAgent agent, Uri server, ConsoleProxy platformConsole) 
		{


		}

		/// <summary>
		/// Only Clone uses this constructor, filling every field through an object initializer.
		/// </summary>
		private RemoteRuntime(){}

		/// <summary>
		/// Behaviour context.
		/// </summary>
		public IBehaviourContext Context
		{
			get
			{
				return context;
			}
		}

		#region IRuntime Members

		/// <summary>
		/// Clone the runtime to share it between behaviour.
		/// </summary>
		/// <param name="behaviour"></param>
		/// <remarks>
		/// This mechanism is upgrade to <code>IRuntime</code> to avoid concurrency. In fact, the context 
		/// must be different for every instance of behaviour and cannot be shared, even the other remote 
		/// artifacts can be shared. It is also possible, probably, to implement the other remote 
		/// artifacts as singleton. Despite, in this case, there is no advantage comparing to the clone 
		/// method, because each time a behaviour is instantiated there is the context to initialize. 
		/// </remarks>
		public IRuntime Clone( AgentService.Agent.Behaviour.Behaviour behaviour) 
		{
			// context.Clone must receive the behaviour so the new context belongs to it alone.
			return new RemoteRuntime() { context = context.Clone(behaviour), msg = msg, prs = prs, log = log, yPages = yPages, wPages = wPages, console = console, mob = mob};
		}

		#endregion
	}
	
}
