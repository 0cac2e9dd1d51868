namespace AgentService.Platform.Modules
{
    using System;
    using System.Xml.Schema;
    using System.Reflection;

    using AgentService.Agent;
    using AgentService.Agent.Runtime;
    using AgentService.Platform;
    using AgentService.Platform.AMS;

	/// <summary>
	/// Enumeration for basic storage actions.
	/// </summary>
	public enum StorageActions { 
		/// <summary>
		/// The actions mirror the assembly management methods and the query methods of
		/// IStorageModule.
		/// </summary>
		AddAssembly, 
		CopyAssembly,
		RemoveAssembly,
		QueryTemplates, 
		QueryAssemblies, 
		QueryKnowledges,
		QueryBehaviours,
		QueryType
	}

	
	/// <summary>
	/// Interface to be implemented by common types of storage media, like Databases,
	/// Document Oriented databases, or Environment Variables.
	/// </summary>
	public interface IStorageModule : IPlatformModule
	{
		//
		// Assembly management operations
		//

		/// <summary>
		/// Clear the global storage bank.
		/// </summary>
		/// <returns></returns>
		bool ClearStorage();

		/// <summary>
		/// Stores an assembly.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="bReplaceIfExists"></param>
		/// <returns></returns>
		bool AddAssembly(string path, bool bReplaceIfExists);

		/// <summary>
		/// Removes an assembly.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		bool RemoveAssembly(string name);

		/// <summary>
		/// Copies an assembly from the bank to another location.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="newPath"></param>
		/// <returns></returns>
		bool CopyAssembly(string name, string newPath);

		//
		// Storage query operations
		//
		TypeDescriptor GetAssemblyFor(string template);

		/// <summary>
		/// Returns assembly names rather than loaded assemblies.
		/// </summary>
		AssemblyName[] GetDependentAssemblies(string assemblyName);

		/// <summary>
		/// Synchronize the assemblies across all platforms.
		/// </summary>
		/// <returns></returns>
		bool Synchronize();

		/// <summary>
		/// Stored assemblies are listed as names.
		/// </summary>
		AssemblyName[]	GetStoredAssemblies();

		AgentTemplateDescriptor[]	GetStoredAgentTemplates();

		/// <summary>
		/// Lookup by type name; the plural forms filter by assembly name instead.
		/// </summary>
		AgentTemplateDescriptor		GetStoredAgentTemplateFor(string typename);

		AgentTemplateDescriptor[]    GetStoredAgentTemplatesFor(string assemblyname);

		/// <summary>
		/// Each query kind has a form returning all entries and a form restricted to one assembly
		/// name.
		/// </summary>
		BehaviourDescriptor[]		GetStoredBehaviours();

		BehaviourDescriptor[]		GetStoredBehavioursFor(string assemblyname);

		KnowledgeDescriptor[]		GetStoredKnowledges();

		KnowledgeDescriptor[]		GetStoredKnowledgesFor(string assemblyname);
	}
}
