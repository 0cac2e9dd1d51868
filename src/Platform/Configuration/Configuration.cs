using System.Collections.Generic;
using System.Threading;
using AgentService.Platform.Modules;

namespace AgentService.Platform.Configuration
{
	/// <summary>
	/// The configuration of an installed platform: its description, its folders, its modules and its properties.
	/// A configuration manager reads and writes it.
	/// </summary>
	public class Configuration
	{
		private string errorMessage;

		/// <summary>
		/// Gets whether the configuration could not be read
		/// </summary>
		public bool HasErrors { get { return errorMessage != null; } }
		/// <summary>
		/// Gets or sets what made the configuration unreadable
		/// </summary>
		public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; } }

		public IPlatformDescription PlatformDescription { get; set; }
		/// <summary>
		/// Gets or sets whether the platform was never bound: its modules still have to be installed
		/// </summary>
		public bool IsFirstStart { get; set; }
		/// <summary>
		/// Gets or sets whether the platform starts when some additional module fails to load
		/// </summary>
		public bool SkipFailedModules { get; set; }
		/// <summary>
		/// Gets or sets the file of the install repository, relative to the base folder
		/// </summary>
		public string RepositoryFile { get; set; }
		public string BaseDirPath { get; set; }
		public string CoreModulesBinPath { get; set; }
		public string CoreModulesConfPath { get; set; }
		public string AdditionalModulesBinPath { get; set; }
		public string AdditionalModulesConfPath { get; set; }
		public ModuleInfo StorageModule { get; set; }
		public ModuleInfo PersistenceModule { get; set; }
		public ModuleInfo MessagingModule { get; set; }
		public ModuleInfo LoggingModule { get; set; }
		public ModuleInfo[] AdditionalModules { get; set; } = new ModuleInfo[0];
		/// <summary>
		/// Gets the named settings of the platform
		/// </summary>
		public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

		/// <summary>
		/// Starts a change of the configuration: no other thread changes or writes it until EndUpdate
		/// </summary>
		public void BeginUpdate()
		{
			Monitor.Enter(this);
		}

		/// <summary>
		/// Ends a change of the configuration
		/// </summary>
		public void EndUpdate()
		{
			Monitor.Exit(this);
		}

		/// <summary>
		/// Removes an additional module
		/// </summary>
		public void RemoveModule(ModuleInfo module)
		{
			List<ModuleInfo> modules = new List<ModuleInfo>(AdditionalModules);
			modules.Remove(module);
			AdditionalModules = modules.ToArray();
		}
	}

	/// <summary>
	/// What an install file says: the base folder of the platform, its core modules and its additional modules
	/// </summary>
	public class InstallationData
	{
		private string errorMessage;

		public bool HasErrors { get { return errorMessage != null; } }
		public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; } }
		public string BaseDirPath { get; set; }
		public ModuleInfo Storage { get; set; }
		public ModuleInfo Persistence { get; set; }
		public ModuleInfo Messaging { get; set; }
		public ModuleInfo Logging { get; set; }
		public ModuleInfo[] AdditionalModules { get; set; } = new ModuleInfo[0];
	}
}
