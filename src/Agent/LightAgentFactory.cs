/*
 * Builds agents, and the platform's AMS, DF and MTS service agents, for one platform. CreateAgent
 * looks a template name up in platform storage, loads its assembly from the configured base
 * directory and instantiates the named class. If that class is an AgentTemplate, it wraps it in a
 * new Agent, which is then bound to the runtime. BindToRunTime assembles the agent's messaging,
 * logging, persistence, yellow pages, white pages, mobility and console clients from the
 * platform's modules, then subscribes the platform's persist, activate and terminate handlers. The
 * release methods and Dispose do nothing. The parameterless constructor leaves platform null, so
 * the create methods need a factory built with a platform.
 */
using System;
using System.Reflection;
using System.Globalization;

using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.DF;
using AgentService.Platform.MTS;
using AgentService.Platform.Modules;
using AgentService.Agent.Runtime;

namespace AgentService.Agent
{
	/// <summary>
    /// The light version of the Agent Factory
	/// </summary>
	public class LightAgentFactory : AbstractAgentFactory
	{
		AgentService.Platform.Platform platform;
		
		public LightAgentFactory(AgentService.Platform.Platform platform)
		{
			this.platform = platform;
		}
		
		public LightAgentFactory()
		{
			this.platform = null;
		}
		
		#region AbstractAgentFactory Members
		public override IAgent CreateAgent(AID aid, string fullTemplateName, bool bPersist)
		{
			// A null descriptor means storage could not resolve the template name; the else branch
			// then reports the storage module's last error and returns null.
			TypeDescriptor template = platform.Storage.GetAssemblyFor(fullTemplateName);
			if (template != null)
			{
				IAgent agent;
				// The assembly file is the descriptor's assembly name plus ".dll", joined to the
				// configured base directory; for example, a name Foo becomes Foo.dll under that
				// directory.
				string templatePath = template.AssemblyName + ".dll";
				// Load the necessary assembly
				templatePath = System.IO.Path.Combine(platform.Configuration.BaseDirPath, templatePath);
				Assembly templateAssembly = Assembly.LoadFrom(templatePath);
				// Create an instance from the library
				object instance = templateAssembly.CreateInstance(fullTemplateName, true, BindingFlags.CreateInstance, null, null, CultureInfo.CurrentCulture, null);
				// Assign the template
				AgentTemplate agentTemplate = instance as AgentTemplate;
				
				// CreateInstance is called ignoring case and with no constructor arguments. A null
				// instance, or one that is not an AgentTemplate, yields a null agent, which is
				// returned without binding and without a console message.
				if (agentTemplate != null)
				{
					agent = new Agent(bPersist);
					agent.SetTemplate(agentTemplate);
					agent.AID = aid;
				}
				else
					agent = null;
				
				if (agent != null)
				{
					BindToRunTime(agent);
					platform.Console.WriteLineMessage("Created agent [Name: " + aid.Name + "]");
				}
				
				return agent;
			}
			else
			{
				IModuleError error = platform.Storage.GetLastError();
				platform.Console.WriteError("Agent type {0} not found in storage. Details: {1}", fullTemplateName, error.Exception != null ? error.Exception.Message + error.Exception.StackTrace : "no details");
				return null;
			}
		}
		
		public override void ReleaseAgent(AID aid)
		{
		}
		
		public override AgentService.Platform.AMS.AMS CreateAMS()
		{
			AgentService.Platform.AMS.AMS ams = new AgentService.Platform.AMS.AMS(platform);
			// Create the ams template.
			AgentService.Platform.AMS.AMSTemplate amsTemplate = new AgentService.Platform.AMS.AMSTemplate();
			// Assign it to the agent
			ams.SetTemplate(amsTemplate);
			return ams;
		}

		public override void ReleaseAMS()
		{
		}

		public override DF CreateDF()
		{
			AgentService.Platform.DF.DF df = new AgentService.Platform.DF.DF(platform);
			// Create the DF template.
			AgentService.Platform.DF.DFTemplate dfTemplate = new AgentService.Platform.DF.DFTemplate();
			// Assign it to the agent
			df.SetTemplate(dfTemplate);
			return df;
		}

		public override void ReleaseDF()
		{
		}

		public override MTS CreateMTS()
		{
			AgentService.Platform.MTS.MTS mts = new AgentService.Platform.MTS.MTS(platform);
			// Create its template.
			AgentService.Platform.MTS.MTSTemplate mtsTemplate = new AgentService.Platform.MTS.MTSTemplate();
			// Assign it to the agent
			mts.SetTemplate(mtsTemplate);
			return mts;
		}

		public override void ReleaseMTS()
		{
		}
		
		public override void Dispose()
		{
		}
		
		#endregion
		
		/// <summary>
		/// Binds the agent to the run time
		/// </summary>
		/// <param name="agent"></param>
		protected override void BindToRunTime(IAgent agent)
		{
			IMsgClient msgClient = null;
			// When the messaging module supplies clients, the created client is cast to
			// ImprovedMsgClient to attach the agent and the MTS gateway, so such a module must
			// return that type. Otherwise a DefaultMsgClient is built directly.
			if (platform.Messaging.HasClient)
			{
				msgClient = platform.Messaging.CreateClient(agent.AID);
				((ImprovedMsgClient)msgClient).SetAgent(agent);
				((ImprovedMsgClient)msgClient).SetMTSGateway(platform.mts);
			}
			else
				msgClient = new DefaultMsgClient(agent, platform.mts);
			
			// Each client is keyed to the agent's AID, and the logging client also takes the
			// agent's hash code.
			ILogClient loggingClient = platform.Logging.CreateClient(agent.AID, agent.GetHashCode());
			IPersistenceClient persistenceClient = platform.Persistence.CreateClient(agent.AID);
			IYellowPagesClient ypClient = new DefaultYellowPagesClient(agent.AID, platform.YellowPageSvc);
			IWhitePagesClient wpClient = new DefaultWhitePagesClient(agent.AID, platform.WhitePageSvc);
			IAgentConsole consoleBlackBoard = platform.Console.BlackBoard;
			IMobilityClient mobilityClient = new DefaultMobilityClient(platform.ams);
			ConsoleProxy proxy = new ConsoleProxy(agent.AID.Name, consoleBlackBoard);
			IRuntimeEx runtime = new DefaultRuntime(agent, msgClient, persistenceClient, loggingClient, ypClient, wpClient, mobilityClient, proxy);
			agent.Bind(runtime);
			
			// Plug in the necessary hooks
			agent.OnPersistAgent += platform.persistAgent;
			// Each agent event is subscribed to the platform's matching handler; nothing in this
			// class unsubscribes them.
			agent.OnActivateAgent += platform.onActivateAgent;
			agent.OnTerminateAgent += platform.onTerminateAgent;
		}
	}
}
