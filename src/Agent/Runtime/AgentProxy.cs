/*
 * Wraps an agent built from a template type loaded out of an assembly file and forwards its IAgent
 * members to it, so the agent can be reached by reference from outside its application domain
 * through MarshalByRefObject. The constructor stores the platform and its server endpoints,
 * creates the agent and then calls Bind. Bind turns those stored servers into per-agent clients,
 * gives them to the agent as its runtime and hooks the platform's persist, activate and terminate
 * handlers. All members read the single agent field, which Terminate clears.
 */
using System;
using AgentService.Agent.Behaviour;
using AgentService.Platform;
using AgentService.Platform.Modules;
using AgentService.Agent.Knowledge;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;

namespace AgentService.Agent.Runtime
{
	public class AgentProxy : MarshalByRefObject, IAgent
	{
		/// <summary>
		/// The wrapped agent; the constructor leaves it set only when the template loads, and
		/// Terminate sets it back to null.
		/// </summary>
		private IAgent agent;
		#region External artifacts
		/// <summary>
		/// Platform-side servers that Bind reads to build the agent's clients, so they must be
		/// assigned before Bind runs.
		/// </summary>
		private IMTSGateway mts;
		private ILoggingModule log;
		private IYellowPagesServer yps;
		private IWhitePagesServer wps;
		private IAMS ams;
		private IPlatform platform;
		#endregion

		/// <summary>
		/// The named type is created with its parameterless constructor, since the argument array
		/// is empty. If the type is missing, or is found but is not an AgentTemplate, the template
		/// is null and an AgentException is thrown.
		/// </summary>
		public AgentProxy(bool bPersist, string TemplateName, string assemblyFile, AID aid, IPlatform plat, IMTSGateway mtsp, ILoggingModule logp, IYellowPagesServer ypsp, IWhitePagesServer wpsp, IAMS amsp)
		{
			try
			{
				//memorize platform
				platform = plat;

				#region binds round-trip receivers
				mts = mtsp;
				log = logp;
				yps = ypsp;
				wps = wpsp;
				ams = amsp;
				#endregion

				string actualdir = Path.GetDirectoryName(Path.GetFullPath(assemblyFile));
				Assembly assembly = Assembly.LoadFrom(assemblyFile);
				// The ignoreCase argument is true, so a TemplateName of "myagent.template" also
				// matches a type named "MyAgent.Template".
				object inst = assembly.CreateInstance(TemplateName, true, BindingFlags.CreateInstance, null, new object []{}, System.Globalization.CultureInfo.CurrentCulture, null);
				AgentTemplate template = inst as AgentTemplate;
				if (template != null)
				{
					// The template and AID are set before Bind because Bind passes agent.AID to
					// the log, persistence, yellow pages and white pages clients and to the
					// console proxy.
					agent = new Agent(bPersist);
					agent.SetTemplate(template);
					agent.AID = aid;
					//bind agent to platform
					Bind(null);
					platform.Console.WriteLineMessage("Created agent [Name: " + aid.Name + "] in AppDomain [" + Thread.GetDomain().FriendlyName + "]");	
				}
				else
					throw new AgentException(TemplateName + " is not an agent template");
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Handlers are added to and removed from the wrapped agent's own events, so each accessor
		/// needs agent to be non-null.
		/// </summary>
		public event AgentDelegate OnActivateAgent
		{
			add{agent.OnActivateAgent += value;}
			remove{agent.OnActivateAgent -= value;}
		}

		public event AgentDelegate OnReleaseAgent
		{
			add{agent.OnReleaseAgent += value;}
			remove{agent.OnReleaseAgent -= value;}
		}

		public event AgentDelegate OnStopAgent
		{
			add{agent.OnStopAgent += value;}
			remove{agent.OnStopAgent -= value;}
		}

		public event AgentDelegate OnTerminateAgent
		{
			add{agent.OnTerminateAgent += value;}
			remove{agent.OnTerminateAgent -= value;}
		}
		public event PersistAgentDelegate OnPersistAgent
		{
			add{agent.OnPersistAgent += value;}
			remove{agent.OnPersistAgent -= value;}
		}
		public event BehaviourDelegate OnNewBehaviour
		{
			add{agent.OnNewBehaviour += value;}
			remove{agent.OnNewBehaviour -= value;}
		}

		public event BehaviourDelegate OnStartBehaviour
		{
			add{agent.OnStartBehaviour += value;}
			remove{agent.OnStartBehaviour -= value;}
		}

		public event BehaviourDelegate OnTerminateBehaviour
		{
			add{agent.OnTerminateBehaviour += value;}
			remove{agent.OnTerminateBehaviour -= value;}
		}
		public event BehaviourDelegate OnSuspendBehaviour
		{
			add{agent.OnSuspendBehaviour += value;}
			remove{agent.OnSuspendBehaviour -= value;}
		}

		public event BehaviourDelegate OnWakeUpBehaviour
		{
			add{agent.OnWakeUpBehaviour += value;}
			remove{agent.OnWakeUpBehaviour -= value;}
		}

		public AID AID
		{
			get{return agent.AID;}
			set{agent.AID=value;}
		}

		public AgentState State
		{
			get{ return agent.State;}
			set{agent.State = value;}
		}	

		public bool IsPersistent
		{
			get{return agent.IsPersistent;}
		}

		public AgentPersistent Persistent
		{
			get{return agent.Persistent; }
			set {agent.Persistent= value;}
		}

		public KnowledgeCollection Knowledges
		{
			get {return agent.Knowledges;}
		}

		public BehaviourCollection Behaviours
		{
			get {return agent.Behaviours;}
		}

		public TypeDescriptorCollection KnowledgeTypes
		{
			get{return agent.KnowledgeTypes;}
		}

		public TypeDescriptorCollection BehaviourTypes
		{
			get{return agent.BehaviourTypes;}
		}

		public AgentProfile Profile
		{
			get{return agent.Profile;}
		}

		public string ConfigFileName
		{
			get{return agent.ConfigFileName;}
		}
		
		public void Initiate(string configFile)
		{
			agent.Initiate(configFile);
		}

		public void Activate()
		{
			agent.Activate();
		}

		public void SetTemplate(AgentTemplate template)
		{
			agent.SetTemplate(template);
		}
		
		public void CommitMove(bool bIsSourceInstance)
		{
			agent.CommitMove(bIsSourceInstance);
		}
		
		/// <summary>
		/// Builds a fresh set of clients around the stored servers and the agent's current AID,
		/// wraps them in a DefaultRuntime and binds that runtime to the agent. The fake argument is
		/// not read. Each call also adds another subscription for the platform's persist, activate
		/// and terminate handlers, so after two calls each handler runs twice per event.
		/// </summary>
		public void Bind(IRuntimeEx fake)
		{
			//bind agent to platform
			IMsgClient msgcli = new DefaultMsgClient(agent, mts);
			// The log client is given the agent's hash code along with its AID.
			ILogClient logcli = new DefaultLogClient(agent.AID, log, agent.GetHashCode());
			IPersistenceClient persistcli = platform.Persistence.CreateClient(agent.AID);
			IYellowPagesClient ypagescli = new DefaultYellowPagesClient(agent.AID, yps);
			IWhitePagesClient wpagescli = new DefaultWhitePagesClient(agent.AID, wps);
			IAgentConsole blackboard = platform.Console.BlackBoard;
			IMobilityClient mobcli = new DefaultMobilityClient(ams);

            // The console client is built over the platform console's blackboard, under the
            // agent's name.
            ConsoleProxy consolecli = new ConsoleProxy(agent.AID.Name, blackboard);

			// DefaultRuntime creates its behaviour context from this same agent instance.
			IRuntimeEx runtime = new DefaultRuntime(agent, msgcli, persistcli, logcli, ypagescli, wpagescli, mobcli, consolecli);
			
			agent.Bind(runtime);
			// The platform handlers are subscribed only after agent.Bind has received the runtime.
			agent.OnPersistAgent += new PersistAgentDelegate(platform.persistAgent);
			agent.OnActivateAgent += new AgentDelegate(platform.onActivateAgent);
			agent.OnTerminateAgent += new AgentDelegate(platform.onTerminateAgent);
		}
		
		public void ResumeFrom(AgentPersistent agentPersistent)
		{
			agent.ResumeFrom(agentPersistent);
		}
		
		public AgentPersistent GetPersistent()
		{
			return agent.GetPersistent();
		}

		public void SubmitBehaviour(AgentService.Agent.Behaviour.Behaviour behaviour, bool bStart)
		{
			agent.SubmitBehaviour(behaviour, bStart);
		}
        
		public void SuspendBehaviour(AgentService.Agent.Behaviour.Behaviour behaviour)
		{
			agent.SuspendBehaviour(behaviour);
		}
        
		public void SuspendAllBehaviours()
		{
			agent.SuspendAllBehaviours();
		}
        
		public void WakeUpBehaviour(AgentService.Agent.Behaviour.Behaviour behaviour)
		{
			agent.WakeUpBehaviour(behaviour);
		}
        
		public void WakeUpAllBehaviours()
		{
			agent.WakeUpAllBehaviours();
		}
        
		public void RemoveBehaviour(AgentService.Agent.Behaviour.Behaviour behaviour)
		{
			agent.RemoveBehaviour(behaviour);
		}

        public void RemoveAllBehaviours()
		{
			agent.RemoveAllBehaviours();
		}
		
		public void StartBehaviours(params string [] behaviourNames)
		{
			agent.StartBehaviours(behaviourNames);
		}

		public void StartAllBehaviours()
		{
			agent.StartAllBehaviours();
		}

		public void Stop()
		{
			agent.Stop();
		}

		public void Stop(bool bAbort)
		{
			agent.Stop(bAbort);
		}
		
		public void LockKnowledge(AgentService.Agent.Behaviour.Behaviour lockingBehaviour, params AgentService.Agent.Knowledge.Knowledge [] myKnowledgeList)
		{
			agent.LockKnowledge(lockingBehaviour, myKnowledgeList);
		}
        
		public void PersistChanges(object sender)
		{
			agent.PersistChanges(sender);
		}
        
		public void ReleaseKnowledge(AgentService.Agent.Behaviour.Behaviour releaseBehaviour)
		{
			agent.ReleaseKnowledge(releaseBehaviour);
		}
        
		/// <summary>
		/// Does not forward to the agent and only drops the reference. Any event, property or
		/// method of this proxy used afterwards dereferences a null agent.
		/// </summary>
		public void Terminate()
		{
			this.agent = null;
		}
	}
}
