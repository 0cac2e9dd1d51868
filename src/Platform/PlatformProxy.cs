/*
 * Exposes an IPlatform through a MarshalByRefObject, so callers in another application domain
 * reach the wrapped platform by reference. Every property and method forwards unchanged to the
 * platform passed to the constructor, with no checks or state of its own. Results such as Storage
 * or Console come from the wrapped platform, so whether they cross the boundary by value or by
 * reference depends on their own types.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

using AgentService;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.Commands;
using AgentService.Platform.Modules;
using AgentService.Platform.MTS;
using AgentService.Platform.Configuration;
using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;

namespace AgentService.Platform
{
	/// <summary>
	/// A simple class to allow the creation of platforms in remote domains
	/// </summary>
	public class PlatformProxy : MarshalByRefObject, IPlatform
	{
		/// <summary>
		/// Set only by the constructor. A null argument leaves it null, and every member then
		/// throws NullReferenceException on first use.
		/// </summary>
		private IPlatform platform;

		#region IPlatform members
		public string amsName 
		{ 
			get { return platform.amsName;}
		}
		public string mtsName 
		{ 
			get { return platform.mtsName;}
		}
		public string dfName 
		{ 
			get { return platform.dfName; }
		}
		
		public IPlatformDescription Description 
		{ 
			get { return platform.Description; }
		}

		public AgentService.Agent.Runtime.IYellowPagesServer YellowPageSvc 
		{ 
			get { return platform.YellowPageSvc; }
		}
		public AgentService.Agent.Runtime.IWhitePagesServer WhitePageSvc 
		{ 
			get { return platform.WhitePageSvc; }
		}
		
		public AgentService.Platform.Configuration.Configuration Configuration 
		{ 
			get { return platform.Configuration; }
		}
		
		public PlatformState State 
		{ 
			get { return platform.State; }
		}
		public IPlatformConsole Console 
		{ 
			get { return platform.Console; }
		}
		
		public IStorageModule Storage 
		{ 
			get { return platform.Storage; }
		}
		public IMessagingModule Messaging 
		{ 
			get { return platform.Messaging; }
		}
		public IPersistenceModule Persistence 
		{ 
			get { return platform.Persistence; }
		}
		public ILoggingModule Logging 
		{ 
			get { return platform.Logging; }
		}
		
		public IPlatformModule[] Modules 
		{ 
			get { return platform.Modules; }
		}
		
		public AgentService.Platform.AMS.AMS ams 
		{ 
			get { return platform.ams; }
		}
		public IMTSGateway mts 
		{
			get { return platform.mts; }
		}
		
		/// <summary>
		/// The wrapped platform is not copied, so changes to it are seen through the proxy at once.
		/// </summary>
		public PlatformProxy(IPlatform obj)
		{
			this.platform = obj;
		}

		public bool InstallModule(ModuleInfo modInfo)
		{
			return platform.InstallModule(modInfo);
		}

		public bool UninstallModule(string typeName, bool bRemoveAssembly)
		{
			return platform.UninstallModule(typeName, bRemoveAssembly);
		}

		public AID CreateAgent(string agentTemplate, string agentName, string configFile, bool bPersist)
		{
			return platform.CreateAgent(agentTemplate, agentName, configFile, bPersist);
		}
		
		/// <summary>
		/// The three CreateAgent overloads pass their arguments through exactly as given; any
		/// handling of omitted options belongs to the wrapped platform.
		/// </summary>
		public AID CreateAgent(string agentTemplate, string agentName, string configFile, bool bPersist, bool bCreateForResume, bool bDomain)
		{
			return platform.CreateAgent(agentTemplate, agentName, configFile, bPersist, bCreateForResume, bDomain);
		}
		
		public AID CreateAgent(string agentTemplate, string agentName, string configFile, bool bPersist, bool bCreateForResume, bool bDomain, string domainName)
		{
			return platform.CreateAgent(agentTemplate, agentName, configFile, bPersist, bCreateForResume, bDomain, domainName);
		}
		
		/// <summary>
		/// The persist, activate and terminate handlers match those LightAgentFactory attaches to
		/// agent events, and they pass sender and arguments straight through.
		/// </summary>
		public void persistAgent(object sender, AgentService.Agent.PersistenceEventArgs args)
		{
			platform.persistAgent(sender, args);
		}

		public void onActivateAgent(AID sender)
		{
			platform.onActivateAgent(sender);
		}

		public void onTerminateAgent(AID sender)
		{
			platform.onTerminateAgent(sender);
		}

		#endregion
	}
}
