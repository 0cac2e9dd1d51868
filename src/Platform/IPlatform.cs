namespace AgentService.Platform
{
    using System;

    using AgentService.Agent;
    using AgentService.Agent.Behaviour;
    using AgentService.Agent.Runtime;
    using AgentService.Platform.AMS;
    using AgentService.Platform.Commands;
    using AgentService.Platform.Configuration;
    using AgentService.Platform.Modules;
    using AgentService.Platform.MTS;
    
	/// <summary>
	/// Provides description about a particular platform. 
	/// Hides platform implementation and allows services
	/// to be exposed using a black box (dynamic) mechanism.
	/// </summary>
	public interface IPlatform
	{
		/// <summary>
		/// These are the names of the platform's own agents. The MTS builds its AID from mtsName
		/// and the description's Name.
		/// </summary>
		string amsName { get; }

		string mtsName { get; }

		string dfName { get; }

		IPlatformDescription    Description		{ get; }
		IYellowPagesServer      YellowPageSvc	{ get; }
		IWhitePagesServer       WhitePageSvc	{ get; }
		AgentService.Platform.Configuration.Configuration Configuration	{ get; }
		PlatformState           State			{ get; }
		IPlatformConsole        Console			{ get; }
		IStorageModule          Storage			{ get; }
		IMessagingModule        Messaging		{ get; }
		IPersistenceModule      Persistence		{ get; }
		ILoggingModule          Logging			{ get; }
		IPlatformModule[]		Modules			{ get; }
		
		AgentService.Platform.AMS.AMS ams		{ get; }
		/// <summary>
		/// This is the gateway agents send and fetch messages through. An MTSProxy can wrap one so
		/// it is reached by reference from another application domain.
		/// </summary>
		IMTSGateway				mts				{ get; }
		bool InstallModule(ModuleInfo modInfo);
		bool UninstallModule(string typeName, bool bRemoveAssembly);

		AID CreateAgent(string agentTemplate, string agentName, string configFile, bool bPersist);
		AID CreateAgent(string agentTemplate, string agentName, string configFile, bool bPersist, bool bCreateForResume, bool bDomain);
		AID CreateAgent(string agentTemplate, string agentName, string configFile, bool bPersist, bool bCreateForResume, bool bDomain, string domainName);

		/// <summary>
		/// It has the (sender, args) shape of an event handler, so it can be subscribed directly to
		/// a persistence event.
		/// </summary>
		void persistAgent(object sender, PersistenceEventArgs args);
		/// <summary>
		/// Both callbacks receive only the AID of the agent concerned.
		/// </summary>
		void onActivateAgent(AID sender);
		void onTerminateAgent(AID sender);
	}
	
	/// <summary>
	/// Executes the batch file in the following way: read the platform file and start all platforms.
	/// </summary>
	public interface IPlatformBatch
	{
		void Run(PlatformController controller);

		void Run(PlatformController controller, string configFile);
	}

	/// <summary>
	/// Binds the services offered by the platform
	/// to the core architecture.
	/// Management of events and even sinks.
	/// </summary>
	public interface IPlatformContext : IEventSinkManager, IEventManager
	{
		/// <summary>
		/// The other paths are combined with this base. The storage module, for one, finds its bank
		/// file under PlatformBaseDir combined with PlatformCoreConfPath.
		/// </summary>
		string PlatformBaseDir { get; }
		
		string PlatformCoreConfPath { get; }
		
		string PlatformCoreBinPath { get; }
		
		string PlatformAddConfPath { get; }
		
		string PlatformAddBinPath { get; }

		/// <summary>
		/// This is the same description the platform exposes, reachable from a module through its
		/// context.
		/// </summary>
		IPlatformDescription Description { get; }
		
		bool IsFirstStart { get; }

		void PostCommand(PlatformCommand cmd);
	}
    
	/// <summary>
	/// Represents the shell pumping cycle for queued platform console commands.
	/// </summary>
	public interface IPlatformShell
	{
		void SwitchToInput(System.IO.TextReader inputConsole);
		/// <summary>
		/// Output is split three ways so platform messages can go to a different writer from the
		/// main and error streams.
		/// </summary>
		void SwitchToOutputs(System.IO.TextWriter mainConsole, System.IO.TextWriter errorConsole, System.IO.TextWriter platformConsole);
	}

}
