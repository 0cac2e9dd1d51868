using System;
using System.Xml.Serialization;

namespace AgentService.Platform.Modules
{
	/// <summary>
	/// What the platform knows of an installed module
	/// </summary>
	public interface IModuleInfo
	{
	}

	/// <summary>
	/// The information needed to load a module: its assembly, its type and its configuration file,
	/// and the key of its installation information in the repository
	/// </summary>
	[Serializable]
	public class ModuleInfo : IModuleInfo
	{
		/// <summary>
		/// The file name of the assembly holding the module
		/// </summary>
		[XmlAttribute] public string AssemblyName { get; set; }
		/// <summary>
		/// The full name of the module type
		/// </summary>
		[XmlAttribute] public string FullTypeName { get; set; }
		/// <summary>
		/// The configuration file of the module, relative to the modules configuration folder
		/// </summary>
		[XmlAttribute] public string ConfigFile { get; set; }
		/// <summary>
		/// The key of the module's installation information in the install repository
		/// </summary>
		[XmlAttribute] public string Key { get; set; }
	}

	/// <summary>
	/// The kinds of module a platform loads
	/// </summary>
	public enum ModuleCategory
	{
		/// <summary>
		/// STORAGE, PERSISTENCE, COMMUNICATION and LOGGING are the core kinds the platform installs
		/// itself. Any other category makes a core install return false.
		/// </summary>
		STORAGE,
		PERSISTENCE,
		COMMUNICATION,
		LOGGING,
		/// <summary>
		/// At load time, additional modules of this kind are attached the same way as the others.
		/// </summary>
		AGENT_DEPENDENT
	}

	/// <summary>
	/// The last error of a module
	/// </summary>
	public interface IModuleError
	{
		/// <summary>
		/// When the platform reports attach and detach failures, it dereferences this without a
		/// null check.
		/// </summary>
		IPlatformModule OriginatingModule { get; }
		string Description { get; }
		Exception Exception { get; }
	}

	/// <summary>
	/// The error of a module operation
	/// </summary>
	[Serializable]
	public class ModuleError : IModuleError
	{
		private int code;
		private IPlatformModule module;
		private string description;
		private Exception exception;

		/// <summary>
		/// Use this overload for an error without an underlying exception; Exception is then null.
		/// </summary>
		public ModuleError(int code, IPlatformModule module, string description)
			: this(code, module, description, null)
		{
		}

		public ModuleError(int code, IPlatformModule module, string description, Exception exception)
		{
			this.code = code;
			this.module = module;
			this.description = description;
			this.exception = exception;
		}

		public int Code { get { return code; } }
		public IPlatformModule OriginatingModule { get { return module; } }
		public string Description { get { return description; } }
		public Exception Exception { get { return exception; } }
	}
}
