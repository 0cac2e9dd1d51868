using System;
using System.IO;
using System.Reflection;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;
using AgentService.Platform.Commands;
using AgentService.Platform.DF;
using AgentService.Platform.Modules;
using AgentService.Platform.MTS;

namespace AgentService.Platform
{
	/// <summary>
	/// The name and capabilities of a platform
	/// </summary>
	public interface IPlatformDescription
	{
		string Name { get; }
		bool Mobile { get; }
	}

	/// <summary>
	/// Controls a platform: its state and its services
	/// </summary>
	public interface IPlatformController
	{
		IServiceController Services { get; }
	}

	/// <summary>
	/// What a platform command is executed against: the controller of a platform
	/// </summary>
	public interface ICommandContext
	{
		PlatformState PlatformState { get; }
		IPlatformDescription PlatformDescription { get; }
		IConsole Console { get; }
		IServiceController Services { get; }
		void RunPlatform();
		void StopPlatform();
		void RestartPlatform();
		void ShutdownPlatform();
		/// <summary>
		/// Queues a command for execution
		/// </summary>
		void PostCommand(PlatformCommand cmd);
	}

	/// <summary>
	/// The agents, directories and messaging of a running platform
	/// </summary>
	public interface IServiceController
	{
		AID[] GetRegisteredAgents();
		AID CreateAgent(string type, string name, string config, bool bPersist);
		AID CreateAgent(string type, string name, string config, bool bPersist, bool bDomain);
		AID CreateAgent(string type, string name, string config, bool bPersist, string domainName);
		void ActivateAgent(params AID[] aids);
		void ActivateAllAgents();
		void WaitForAllAgents();
		bool KillAgent(params AID[] aids);
		void KillEmAll();
		bool SuspendAgent(params AID[] aids);
		void SuspendAllAgents();
		bool WakeUpAgent(params AID[] aids);
		void WakeUpAllAgents();
		AgentDescription GetAgentDescription(AID aid);
		AgentDescription[] SearchAgent(string pattern);
		AgentDescription SearchExactAgent(string name);
		DFAgentDescription[] SearchAgent(ServiceDescription sd);
		DFAgentDescription[] SearchAgent(ServiceDescription sd, SearchConstraints constraint);
		void Register(DFAgentDescription description);
		void Edit(DFAgentDescription description);
		void Deregister(AID aid);
		IMsgService GetMsgClient(string clientId);
		AgentMessageCollection FilterMessage(AID aid, MessageFilter filter);
		void ClearAllMessages();
		bool ClearAllMessages(AID aid);
	}

	/// <summary>
	/// The modules and stored assemblies of a platform
	/// </summary>
	public interface IModuleController
	{
		IModuleInfo[] GetInstalledModules(bool bAdditional);
		AssemblyName[] GetStoredAssemblies();
		AgentTemplateDescriptor[] GetStoredAgentTemplates();
		BehaviourDescriptor[] GetStoredBehaviours();
		KnowledgeDescriptor[] GetStoredKnowledges();
		string GetLogFile(AID aid);
		IModuleError UpLoadAssembly(string asmPath, bool bReplaceIfExists);
		IModuleError RemoveAssembly(string asmPath);
	}

	/// <summary>
	/// An agent to create in a batch
	/// </summary>
	public class AgentSetupData
	{
		public string Name { get; set; }
		public string FullTypeName { get; set; }
		public string ConfigFile { get; set; }
		public bool Persist { get; set; }
		public bool UseDomain { get; set; }
		public string DomainName { get; set; }
	}

	/// <summary>
	/// The console where the platform writes what it does
	/// </summary>
	public interface IPlatformConsole
	{
		TextWriter Main { get; }
		IAgentConsole BlackBoard { get; }
		void WriteLineMessage(string message);
		void WriteMessage(string message);
		void AppendMessage(string message);
		void WriteError(string message);
		void WriteError(string message, params object[] args);
		void WriteWarning(string message, params object[] args);
	}

	/// <summary>
	/// The input and outputs of a platform controller
	/// </summary>
	public interface IConsole
	{
		TextWriter Main { get; }
		TextWriter Error { get; }
		TextReader Input { get; }
	}

	/// <summary>
	/// The console where agents write
	/// </summary>
	public interface IAgentConsole
	{
		void AppendMessage(string source, string message);
		void AppendMessage(string source, string message, params object[] objects);
	}
}
