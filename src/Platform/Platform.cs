using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security.Cryptography;

using AgentService.Agent;
using AgentService.Agent.Runtime;

using AgentService.Generic;
using AgentService.Platform.Configuration;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Platform.Modules;

namespace AgentService.Platform {
	/// <summary>
	/// Platform class represents the platform itself using
	/// its functionality to startup the platform and manage the 
	/// life cycle of all modules and agents representing
	/// the running platform.
	/// </summary>
	public class Platform : IPlatform
	{
		#region FIELDS
		/// <summary>
		/// The name of the AMS inside the platform
		/// </summary>
		public readonly string AMSName = "ams";
		/// <summary>
		/// The name of the MTS inside the platform
		/// </summary>
		public readonly string MTSName = "mts";
		/// <summary>
		/// The name of the DF inside the platform
		/// </summary>
		public readonly string DFName = "df";
		
		/// <summary>
		/// this variable states weather the platfom is resuming or not
		/// when is false the platform is initiating else
		/// the platform is resuming
		/// </summary>
		bool bResume=true;

		/// <summary>
		/// the number of agents currently active
		/// </summary>
		internal int activeAgents = 0;

		/// <summary>
		/// the object used to synchronize access to activeAgents
		/// </summary>
		internal object activeHandle = new object();

		/// <summary>
		/// the running state of the platform
		/// </summary>
		public static readonly PlatformState AP_ACTIVE = PlatformState.Running;

		/// <summary>
		/// the controller executing the commands posted to the platform
		/// </summary>
		internal ICommandContext commandContext;

		#endregion

		#region DEFAULT PATHS AND FILES
		/// <summary>
		/// The default configuration file for the Platform
		/// </summary>
		public static readonly string DefaultConfigurationFile="platform.conf";
		/// <summary>
		/// The default folder in the base directory containing the Modules
		/// </summary>
		public static readonly string ModuleSubDir = "modules" + System.IO.Path.DirectorySeparatorChar;
		/// <summary>
		/// The default folder in the modules directory containing the Core Modules
		/// </summary>
		public static readonly string CoreSubDir = "core" + System.IO.Path.DirectorySeparatorChar;
		/// <summary>
		/// The default folder in the modules directory containing the User define modules
		/// </summary>
		public static readonly string AdditionalSubDir = "additional" + System.IO.Path.DirectorySeparatorChar;
		/// <summary>
		/// The default folder in the base directory containing the binaries of the platform
		/// </summary>
		public static readonly string BinDir = "bin" + System.IO.Path.DirectorySeparatorChar;
		/// <summary>
		/// The default folder in the base directory containing the configuration of the platform
		/// </summary>
		public static readonly string ConfDir = "conf" + System.IO.Path.DirectorySeparatorChar;
		/// <summary>
		/// The default folder in the base directory CONTAINING CONFIGURATION FILES FOR AGENTS
		/// </summary>
		public static readonly string AgentsDir = "agents" + System.IO.Path.DirectorySeparatorChar;
		/// <summary>
		/// The default folder in the AGENTS directory CONTAINING CONFIGURATION FILES FOR AGENTS
		/// </summary>
		public static readonly string AgentsConfSubDir = "conf" + System.IO.Path.DirectorySeparatorChar;
		#endregion

		#region PRIVATE FIELDS
		/// <summary>
		/// an instance of IPlatformDescription 
		/// </summary>
		IPlatformDescription description;

		/// <summary>
		/// an instance of IAgentDomainPolicy
		/// </summary>
		IDomainPolicy domainPolicy;

		/// <summary>
		/// an instace of Configuration
		/// </summary>
		Configuration.Configuration conf;

		/// <summary>
		/// path of configuration file
		/// </summary>
		string confFile;

		/// <summary>
		/// an instance of ConfigurationManager
		/// </summary>
		ConfigurationManager manager;

		/// <summary>
		/// the state of the platform
		/// </summary>
		PlatformState state;

		/// <summary>
		/// the instance of ManagerFactory used to instantiate Manager
		/// security sink
		/// </summary>
		ManagerFactory managerFactory;

		/// <summary>
		/// the instance of InstallRepository
		/// </summary>
		InstallRepository repository;


		/// <summary>
		/// the instance of FileSystem
		/// </summary>
		FileSystem pathManager;
		
		/// <summary>
		/// a random token used to identify this platform
		/// </summary>
		int securityToken;


		/// <summary>
		/// the instance of IPlatformConsole
		/// </summary>
		internal IPlatformConsole console;
		#endregion

		#region INTERNAL FIELDS
		/// <summary>
		/// the instance the AbstractAgentFactory
		/// </summary>
		AbstractAgentFactory agentFactory;	


		#region MODULES
		/// <summary>
		/// an instance of IStorage
		/// </summary>
		IStorageModule storage;

		/// <summary>
		///an instance of IMessagingModule
		/// </summary>
		IMessagingModule messaging;

		/// <summary>
		/// an instance of IPersistenceModule
		/// </summary>
		IPersistenceModule persistence;

		/// <summary>
		///  an instance of ILoggingModule
		/// </summary>
		ILoggingModule logging;
	
		/// <summary>
		/// an array containing an instance of each user additional module
		/// </summary>
		IPlatformModule[] modules;
		#endregion

		#region CONTEXT CLASSES AND SERVICE
		/// <summary>
		/// the instance of PlatformContext provided to Modules when loaded
		/// </summary>
		PlatformContext context;

		/// <summary>
		/// the instance of AMS
		/// </summary>
		internal AMS.AMS AMS;

		/// <summary>
		/// the instance of MTS
		/// </summary>
		internal MTS.MTS MTS;
		
		/// <summary>
		/// the instance of DF
		/// </summary>
		internal DF.DF DF;
		#endregion
		#endregion
		#region EXTERNAL PROPERTIES
		/// <summary>
		/// Gets the name of the AMS 
		/// </summary>
		public string amsName
		{
			get 
			{
				return AMSName;
			}
		}
		/// <summary>
		/// Gets the name of the MTS 
		/// </summary>
		public string mtsName
		{
			get 
			{
				return MTSName;
			}
		}
		/// <summary>
		/// Gets the name of the DF 
		/// </summary>
		public string dfName
		{
			get 
			{
				return DFName;
			}
		}
		/// <summary>
		/// Gets the description of the platform
		/// </summary>
		public IPlatformDescription Description
		{ 
			get 
			{
				return description;
			}
		}
		/// <summary>
		/// Gets the instance of the DF
		/// </summary>
		public IYellowPagesServer YellowPageSvc
		{ 
			get 
			{
				return DF.YellowPages;
			}
		}

		/// <summary>
		/// Gets the instance of the AMS
		/// </summary>
		public IWhitePagesServer WhitePageSvc
		{ 
			get 
			{
				return AMS.WhitePages;
			}
		}

		/// <summary>
		/// Gets the instance of the configuration file
		/// </summary>
		public Configuration.Configuration Configuration 
		{ 
			get 
			{
				return conf;
			}
		}

		/// <summary>
		/// Gets the current state of the platform
		/// </summary>
		public PlatformState State
		{
			get 
			{
				return state;
			}
		}

		/// <summary>
		/// Gets the instace of the IPlatformConsole
		/// </summary>
		public IPlatformConsole Console
		{
			get 
			{
				return console;
			}
		}

		/// <summary>
		/// Gets the instance of the IStorageModule 
		/// </summary>
		public IStorageModule Storage
		{
			get 
			{
				return storage;
			}
		}

		/// <summary>
		/// Gets the instance of the IMessagingModule 
		/// </summary>
		public IMessagingModule Messaging
		{
			get 
			{
				return messaging;
			}
		}

		/// <summary>
		/// Gets the instance of the IPersistenceModule 
		/// </summary>
		public IPersistenceModule Persistence
		{
			get 
			{
				return persistence;
			}
		}

		/// <summary>
		/// Gets the instance of the ILoggingModule 
		/// </summary>
		public ILoggingModule Logging
		{
			get 
			{
				return logging;
			}
		}

		/// <summary>
		/// Gets the array of IPlatformModule containing the additional modules the used has installed
		/// </summary>
		/// <remarks>the getter returns null if the platform is not running.</remarks>
		public IPlatformModule[] Modules
		{
			get 
			{
				return modules;
			}
		}

		/// <summary>
		/// Gets the AMS instance
		/// </summary>
		public AMS.AMS ams
		{
			get 
			{
				return AMS;
			}
		}

		/// <summary>
		/// Gets the MTS instance
		/// </summary>
		public IMTSGateway mts
		{
			get 
			{
				return MTS;
			}
		}
		#endregion

		#region EXTERNAL SERVICE

		/// <summary>
		/// Creates a new instance of Platform. 
		/// </summary>
		/// <param name="console">an instance of IPlatformConsole</param>
		/// <param name="path">an instance of FileSystem</param>
		/// <remarks>your solution will be highly coupled with platform. Please not use it.</remarks>
		public Platform(string confFile,
		                ManagerFactory managerFactory, 
		                IPlatformConsole console,
		                FileSystem path,
		                out int securityToken)
		{
			byte[] tokenBytes = new byte[4];
			using(RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(tokenBytes);
			}
			// Any 32-bit value, including negative or zero, is a valid token. SetState changes the
			// state only when it is given this value, and the out parameter hands it to the
			// caller.
			this.securityToken=BitConverter.ToInt32(tokenBytes,0);
			securityToken=this.securityToken;
			this.confFile = confFile;
			if(console==null)
			{
				throw new ArgumentNullException("console","Console object cannot be null!");
			}
			this.console=console;
			
			if(managerFactory==null)
			{
				throw new ArgumentNullException("managerFactory","Managers factory cannot be null");
			}
			this.managerFactory = managerFactory;
						
			if(path==null)
			{
				throw new ArgumentNullException("path","Path manager instance cannot be null");
			}
			pathManager = path;
			
			// GetReady runs last, so the console, factory and path manager are already set. It may
			// still leave the state as ERROR.
			state = PlatformState.UNBOUND;
			GetReady();
		}
		
		/// <summary>
		/// Install a new module in the platform
		/// </summary>
		/// <param name="modInfo">an instance of ModuleInfo containing the information about the module to register</param>
		/// <returns>
		/// true if the module has been registered
		/// false if an error occour
		/// </returns>
		/// <remarks>the moudle is not loaded.
		/// This methods can be executed only if the platform is not running.
		/// You must stop and restart the platform to install new software modules</remarks> 
		public bool InstallModule(ModuleInfo modInfo)
		{
			// Allowed only while UNBOUND, which is the not-running state.
			if(state==PlatformState.UNBOUND)
			{	
				// loads the module and find the right type
				// then create register and pass module informations
				Assembly assembly = LookupAssembly(modInfo.AssemblyName,Path.Combine(conf.BaseDirPath,conf.AdditionalModulesBinPath));
				if(assembly!=null)
				{
					// Additional modules are searched in the additional-modules bin folder and
					// must implement IPlatformModule, matched by full name.
					IPlatformModule module = (IPlatformModule)FindAndCreateModule(assembly,modInfo.FullTypeName, "AgentService.Platform.Modules.IPlatformModule");
					if(module!=null)
					{	
						//installs the module passing the informations about it
						InstallationInfo installInfo = null;
						string installInfoDir=Path.Combine(conf.BaseDirPath,conf.AdditionalModulesConfPath);
						console.WriteMessage(string.Format("Installing Module {0}...",modInfo.FullTypeName));
						// The module fills installInfo. Its repository key goes into modInfo.Key
						// so that UninstallModule can find it later.
						if(module.Install(context,modInfo,ref installInfo))
						{
							string key = repository.Add(installInfo);
							modInfo.Key=key;
							console.AppendMessage(".. [OK]");
							return true;
						}
					}
					console.AppendMessage(".. [ERROR]");
					// Reached both when the type was not created and when Install returned false.
					console.WriteError(string.Format("Unable to find type {0} : {1}",modInfo.FullTypeName,module!=null?module.GetLastError().Description:"module could not be created"));
					return false;
				}
				else
				{
					console.WriteError("Unable to find assembly!");
					return false;
				}
			}
			console.WriteError("Invalid call! Modules can be installed only while platform is not running.");
			return false;
		}

		/// <summary>
		/// Install a new core module in the platform
		/// </summary>
		/// <param name="modInfo">an instance of ModuleInfo containing the information about the module to register</param>
		/// <param name="category">the category of the core module to install</param>
		/// <returns>
		/// true if the core module has been registered
		/// false if an error occour
		/// </returns>
		/// <remarks>the moudle is not loaded.
		/// This methods must be executed only at the platform binding step.
		/// The method searches for the correct assembly and uses the correct configuration file, depending on the module's category. 
		/// </remarks> 
		private bool InstallCoreModule(ModuleInfo modInfo,ModuleCategory category)
		{
			IPlatformModule module =null;			   
			//loads the module and find the right type
			//then create register and pass module informations
			Assembly assembly = LookupAssembly(modInfo.AssemblyName,Path.Combine(conf.BaseDirPath,conf.CoreModulesBinPath));
			
			// The category decides which core interface name the type must implement.
			// AGENT_DEPENDENT has no core slot, so it fails.
			switch(category)
			{
				case ModuleCategory.COMMUNICATION :
					module = (IPlatformModule)FindAndCreateModule(assembly,modInfo.FullTypeName,ModuleNames.Messaging);
					break;

				case ModuleCategory.LOGGING :
					module = (IPlatformModule)FindAndCreateModule(assembly,modInfo.FullTypeName, ModuleNames.Logging);
					break;
				
				case ModuleCategory.PERSISTENCE :
					module = (IPlatformModule)FindAndCreateModule(assembly,modInfo.FullTypeName, ModuleNames.Persistence);
					break;
				
				case ModuleCategory.STORAGE :
					module = (IPlatformModule)FindAndCreateModule(assembly,modInfo.FullTypeName, ModuleNames.Storage);
					break;

				default:
					return false;
			}
			
			if(module==null)
			{
				return false;
			}
			InstallationInfo installInfo = null;
			string installInfoDir=Path.Combine(conf.BaseDirPath,conf.CoreModulesConfPath);
			if(module.Install(context,modInfo,ref installInfo))
			{
				string key = repository.Add(installInfo);
				modInfo.Key=key;
				return true;
			}
			console.WriteError(string.Format("Unable to install module {0} : {1}",modInfo.FullTypeName,module.GetLastError().Description));
			return false;
		}
		
		/// <summary>
		/// This method records in the repository that the module is uninstalled
		/// </summary>
		public bool UninstallModule(string typeName, bool bRemoveAssembly)
		{
			// Matches on the exact full type name, and only the first match is handled.
			if(state==PlatformState.UNBOUND)
			{
				console.WriteMessage(string.Format("Uninstalling module {0}...",typeName));
				foreach(ModuleInfo modInfo in conf.AdditionalModules)
				{
					if(modInfo.FullTypeName.CompareTo(typeName)==0)
					{
						Assembly assembly = LookupAssembly(modInfo.AssemblyName,Path.Combine(conf.BaseDirPath,conf.AdditionalModulesBinPath));
						IPlatformModule module = (IPlatformModule)FindAndCreateModule(assembly,typeName, "AgentService.Platform.Modules.IPlatformModule");
						// The repository is loaded before the installation info is read by the
						// module's key.
						repository.Resume();
						InstallationInfo installInfo = repository.GetItem(modInfo.Key);
						// The repository and configuration entries are removed only after the
						// module's own UnInstall succeeds. The method returns right after, so the
						// enumerated array is not read again.
						if(module!=null && module.UnInstall(installInfo))
						{
							repository.Remove(modInfo.Key);
							conf.RemoveModule(modInfo);
							WriteToConfigurationFile();
							console.AppendMessage(".. [OK]");
							return true;
						}
						console.AppendMessage(".. [ERROR]");
						console.WriteError("unable to uninstall module : "+(module!=null?module.GetLastError().Description:"module could not be created"));
						return false;
						
					}
				}
				console.AppendMessage(".. [ERROR]");
				console.WriteError("Unable to find module "+typeName);
				return false;
			}
			console.WriteError("Invalid call! Modules can be uninstalled only while platform is not running.");
			return false;
		}
		#endregion

		#region INTERNAL SERVICE
		/// <summary>
		/// Sets the state of the platform
		/// </summary>
		/// <param name="state">the state to set</param>
		/// <param name="token">the token needed to identify this platform</param>
		internal void SetState(PlatformState state,int token)
		{
			// A wrong token is ignored silently. The state is unchanged and nothing is reported.
			if(securityToken==token)
			this.state=state;
		}
		#endregion	

		/// <summary>
		/// Binds the platform. This method look for a configuration in the default
		/// or in a predefined location. When found this method pass on binding all core modules.
		/// </summary>
		private void GetReady()
		{
			// An existing thread name is kept and only produces a warning.
			if(Thread.CurrentThread.Name==null)
			{Thread.CurrentThread.Name="[AgentService]";} 
			else 
			{console.WriteWarning("Cannot set platform thread name, current thread name: {0}",Thread.CurrentThread.Name);}
			
			console.WriteLineMessage("Platform start-up");
			
			console.WriteMessage("  [Binding] - 1 - Reading configuration file...");
			// A configuration with errors leaves the state as ERROR and skips all binding. The
			// constructor still returns normally.
			conf = ReadConfigurationFile();
			if(conf.HasErrors)
			{
				state = PlatformState.ERROR;
				console.AppendMessage(".. [ERROR]");
				console.WriteError("[ERROR] platform configuration file: "+conf.ErrorMessage);
				console.WriteLineMessage("Platform not ready");
			}
			else
			{
				//loads the platform description
				description = conf.PlatformDescription;
				
				//creates the context class
				context = new PlatformContext(this);
				
				//set the platform to unbound state;
				state = PlatformState.UNBOUND;
				console.AppendMessage(".. [OK]");
				
				bool bCoreModulesInstalled;
				// First start: create the repository, then install the core modules and then the
				// additional ones. bResume is cleared on this path even if a core module fails, so
				// ActivateCoreAgents initiates the AMS and DF fresh instead of resuming them.
				if(conf.IsFirstStart)
				{
					// BeginUpdate and EndUpdate bracket the changes that installing makes, such as
					// each ModuleInfo.Key, before the configuration is written.
					conf.BeginUpdate();					
					bCoreModulesInstalled=true;
					
					//create the install repository
					console.WriteMessage("  [Binding] - 2 - Creating installation information repository...");
					string fullyQualifiedRepositoryPath = Path.Combine(pathManager.RunningDir,conf.RepositoryFile);
					repository = new InstallRepository(fullyQualifiedRepositoryPath);
					console.AppendMessage(".. [OK]");
					
					//install the core modules
					console.WriteLineMessage("  [Binding] - 3 - Installing Core Modules...");
					console.WriteMessage("      - Storage...");
					// Each core module is tried even if an earlier one failed, so every failure is
					// reported in one pass.
					if(!InstallCoreModule(conf.StorageModule,ModuleCategory.STORAGE))
					{
						console.AppendMessage(".. [ERROR]");
						bCoreModulesInstalled=false;
					}
					else
					{
						console.AppendMessage(".. [OK]");
						console.WriteLineMessage("         type : "+conf.StorageModule.FullTypeName);
						console.WriteLineMessage("         assembly : "+conf.StorageModule.AssemblyName);
						console.WriteLineMessage("         config file: "+conf.StorageModule.ConfigFile);
					}
					console.WriteMessage("      - Persistence...");
					if(!InstallCoreModule(conf.PersistenceModule,ModuleCategory.PERSISTENCE))
					{
						console.AppendMessage(".. [ERROR]");
						bCoreModulesInstalled=false;
					}
					else
					{
						console.AppendMessage(".. [OK]");
						console.WriteLineMessage("         type : "+conf.PersistenceModule.FullTypeName);
						console.WriteLineMessage("         assembly : "+conf.PersistenceModule.AssemblyName);
						console.WriteLineMessage("         config file: "+conf.PersistenceModule.ConfigFile);
					}
					console.WriteMessage("      - Messaging...");
					if(!InstallCoreModule(conf.MessagingModule,ModuleCategory.COMMUNICATION))
					{
						console.AppendMessage(".. [ERROR]");
						bCoreModulesInstalled=false;
					}
					else
					{
						console.AppendMessage(".. [OK]");
						console.WriteLineMessage("         type : "+conf.MessagingModule.FullTypeName);
						console.WriteLineMessage("         assembly : "+conf.MessagingModule.AssemblyName);
						console.WriteLineMessage("         config file: "+conf.MessagingModule.ConfigFile);
					}
					console.WriteMessage("      - Logging...");
					if(!InstallCoreModule(conf.LoggingModule,ModuleCategory.LOGGING))
					{
						console.AppendMessage(".. [ERROR]");
						bCoreModulesInstalled=false;
					}
					else
					{
						console.AppendMessage(".. [OK]");
						console.WriteLineMessage("         type : "+conf.LoggingModule.FullTypeName);
						console.WriteLineMessage("         assembly : "+conf.LoggingModule.AssemblyName);
						console.WriteLineMessage("         config file: "+conf.LoggingModule.ConfigFile);
					}
					//installs additional user modules, only if core modules 
					//where installed correctly
					if(bCoreModulesInstalled)
					{
						console.WriteLineMessage("  [Binding] - 4 - Installing Additional Modules...");
						if(conf.AdditionalModules.Length>0)
						{
							foreach(ModuleInfo s in conf.AdditionalModules)
							{	
								console.WriteMessage("      - Module ...");
								// InstallModule requires UNBOUND, which was set above.
								if(!InstallModule(s))
									console.AppendMessage(".. [ERROR]");
								else
								{
									console.AppendMessage(".. [OK]");
									console.WriteLineMessage("         type : "+s.FullTypeName);
									console.WriteLineMessage("         assembly : "+s.AssemblyName);
									console.WriteLineMessage("         config file: "+s.ConfigFile);
								}
							}
						}
						else
						{
							console.WriteLineMessage("    no additional modules selected for installation");
						}
					}
					else
					{
						console.WriteLineMessage("\tcould not complete installation of core modules, platform cannot start!");
					}
				
					//sets the resume flag off
					bResume=false;

					//it indicates that platform has been started at least once
					//so that next times the platform need not to  generate new entries
					//it writes the config file with the new Entries for the repository and 
					//created temporary directory		
					//writes the description of the modules that has been installed
					conf.EndUpdate();
					//notify to repository to store its data in itself
					repository.WriteData();
					//notifies the description manager 
					WriteToConfigurationFile();
				}
				else
				{
					// Later starts reopen the existing repository. bResume keeps its initial true,
					// so the core agents are resumed from persistence when it has them.
					console.WriteMessage("  [Binding] - 2 - Binding installation information repository...");
					string fullyQualifiedRepositoryPath = Path.Combine(this.Configuration.BaseDirPath,conf.RepositoryFile);
					repository = new InstallRepository(fullyQualifiedRepositoryPath,true);
					console.AppendMessage(".. [OK]");
				}
				console.WriteLineMessage("Platform bound [Idle mode]");
			}
		}
		
		/// <summary>
		/// Reads the platform configuration file
		/// </summary>
		/// <returns>an instance of PlatformConfiguration</returns>
		/// <remarks>the work is delegated to a manager</remarks>
		private Configuration.Configuration ReadConfigurationFile()
		{
			//Creates the ConfigurationManager and retrieves the configuration
			manager = null;

			// The configuration file name is resolved against the running directory.
			string confPath = Path.Combine(pathManager.RunningDir,confFile);

			manager = managerFactory.CreateConfigurationManager(confPath);
			return manager.Read();
		}
		
		/// <summary>
		/// Write the platform configuration file
		/// </summary>
		/// <returns>true if the file has been written correctly</returns>
		/// <remarks>the work is delegated to a configuration manager opportunely setted</remarks>
		internal bool WriteToConfigurationFile()
		{
			// A configuration with errors is never written back.
			if(!conf.HasErrors)
			{
				// Only IOException becomes a false result. Any other exception from the manager
				// propagates.
				try
				{
					string confPath = pathManager.GetPathFor(Path.Combine(ConfDir,confFile));
					// Write takes no path. The manager was created in ReadConfigurationFile for
					// the file it read.
					manager.Write(conf);
					return true;
				}
				catch(IOException ie)
				{
					console.WriteError("Unable to update configuration file, unexpected IO error :" + ie.Message);
					return false;
				}
			}
			else 
			{
				console.WriteError("Unable to update configuration file, configuration has errors.");
				return false;
			}
		}
		
		/// <summary>
		/// Load all the Core Modules
		/// </summary>
		/// <returns>true if all the modules are loaded</returns>
		internal bool LoadCoreModules()
		{
			// Modules load in the order storage, messaging, persistence, logging. The first
			// failure returns false and leaves the modules already attached in place.
			bool bStatus=false;
			string ConfigFilesBasePath=Path.Combine(conf.BaseDirPath,conf.CoreModulesConfPath);
			string AssemblyBasePath =Path.Combine(conf.BaseDirPath,conf.CoreModulesBinPath);
			
			//Instantiates the storage module
			console.WriteMessage("\t\t- Storage Module loading...");
			// LoadFrom throws when the file is missing, so a missing core assembly surfaces as an
			// exception rather than as false.
			Assembly assembly = LookupAssembly(conf.StorageModule.AssemblyName,AssemblyBasePath);
			console.AppendMessage(AssemblyBasePath);
			storage= (IStorageModule)FindAndCreateModule(assembly,conf.StorageModule.FullTypeName,ModuleNames.Storage);
			if(storage!=null)
			{
				//attach the modules which encapsulate the services of the platform
				bStatus = storage.Attach(context,conf.StorageModule);
				if(!bStatus)
				{
					IModuleError error = storage.GetLastError();
					console.AppendMessage(string.Format("Could not attach Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
					console.AppendMessage(".. [ERROR]");
					return false;
				}
				console.AppendMessage(string.Format(".. {0} [OK]",storage.Name));
			}
			else
			{
				console.AppendMessage(".. [ERROR]");
				return false;
			}

			//Instantiates the messaging module
			console.WriteMessage("\t\t- Messaging Module loading...");
			assembly = LookupAssembly(conf.MessagingModule.AssemblyName,AssemblyBasePath);
			messaging = (IMessagingModule)FindAndCreateModule(assembly,conf.MessagingModule.FullTypeName,ModuleNames.Messaging);
			if(messaging!=null)
			{
				//attch the modules which encapsulate the services of the platform
				bStatus = messaging.Attach(context,conf.MessagingModule);
				if(!bStatus)
				{
					IModuleError error = messaging.GetLastError();
					console.AppendMessage(".. [ERROR]");
					console.WriteError(string.Format("Could not attach Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
					return false;
				}
				console.AppendMessage(string.Format(".. {0} [OK]",messaging.Name));
			}
			else
			{
				console.AppendMessage(".. [ERROR]");
				return false;
			}
			
			//Instantiates the persistence module
			console.WriteMessage("\t\t- Persistence Module loading...");
			assembly = LookupAssembly(conf.PersistenceModule.AssemblyName,AssemblyBasePath);
			persistence = (IPersistenceModule)FindAndCreateModule(assembly,conf.PersistenceModule.FullTypeName,ModuleNames.Persistence);
			if(persistence!=null)
			{
				//attch the modules which encapsulate the services of the platform
				bStatus = persistence.Attach(context,conf.PersistenceModule);
				if(!bStatus)
				{
					IModuleError error = persistence.GetLastError();
					console.AppendMessage(".. [ERROR]");
					console.WriteError(string.Format("Could not attach Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
					return false;
				}
				console.AppendMessage(string.Format(".. {0} [OK]",persistence.Name));
			}
			else
			{
				console.AppendMessage(".. [ERROR]");
				return false;
			}
			
			//Instantiates the logging module
			console.WriteMessage("\t\t- Logging Module loading...");
			assembly = LookupAssembly(conf.LoggingModule.AssemblyName,AssemblyBasePath);
			logging= (ILoggingModule)FindAndCreateModule(assembly,conf.LoggingModule.FullTypeName,ModuleNames.Logging);
			if(logging!=null)
			{
				//attch the modules which encapsulate the services of the platform
				bStatus = logging.Attach(context,conf.LoggingModule);
				if(!bStatus)
				{
					IModuleError error = logging.GetLastError();
					console.AppendMessage(".. [ERROR]");
					console.WriteError(string.Format("Could not attach Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
					return false;
				}
				console.AppendMessage(string.Format(".. {0} [OK]",logging.Name));
			}
			else
			{
				console.AppendMessage(".. [ERROR]");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unload all the core modules
		/// </summary>
		/// <returns>true if all the core modules are unload</returns>
		internal bool UnloadCoreModules()
		{
			// Modules are detached in the reverse of load order, and each detach is attempted
			// whatever happened before. The returned flag is the outcome of the last one, storage.
			bool bStatus=false;
			IModuleError error=null;
			
			//Detach each module
			console.WriteMessage(string.Format("\t\t- Logging Module [{0}] ....",logging.Name));
			bStatus=logging.Detach();
			if(!bStatus)
			{
				error=logging.GetLastError();
				console.AppendMessage(".. [ERROR]");
				console.WriteError(string.Format("Could not detach Logging Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
			}
			else
				console.AppendMessage(".. [OK]");
			
			console.WriteMessage(string.Format("\t\t- Persistence Module [{0}] ....",persistence.Name));
			bStatus=persistence.Detach();
			if(!bStatus)
			{
				error=persistence.GetLastError();
				console.AppendMessage(".. [ERROR]");
				console.WriteError(string.Format("Could not detach Persistence Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
			}
			else
				console.AppendMessage(".. [OK]");
			
			console.WriteMessage(string.Format("\t\t- Messaging Module [{0}] ....",messaging.Name));
			bStatus=messaging.Detach();
			if(!bStatus)
			{
				error=messaging.GetLastError();
				console.AppendMessage(".. [ERROR]");
				console.WriteError(string.Format("Could not detach Messaging Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
			}
			else
				console.AppendMessage(".. [OK]");
					
			console.WriteMessage(string.Format("\t\t- Storage Module [{0}] ....",storage.Name));
			bStatus=storage.Detach();
			if(!bStatus)
			{
				error=storage.GetLastError();
				console.AppendMessage(".. [ERROR]");
				console.WriteError(string.Format("Could not detach Storage Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
			}
			else
				console.AppendMessage(".. [OK]");
			return bStatus;
		}

		/// <summary>
		/// Find the type searching inside the given assembly
		/// </summary>
		/// <param name="assembly">the assembly where look for type</param>
		/// <param name="fullTypeName">the fully qualified name of the type to search</param>
		/// <param name="moduleName">the fully qualified name of the interface that the type implement</param>
		/// <remarks>this function uses reflection</remarks>
		private object FindAndCreateModule(Assembly assembly, string fullTypeName, string moduleName)
		{
			// The type is matched by exact full name, and the interface by its full-name string
			// rather than by Type identity. Returns null when no exported type matches or the
			// match lacks the interface. CreateInstance needs a public parameterless constructor.
			object obj =null;
			bool bFind=false;

			//iterates on exported types
			Type[] types = assembly.GetExportedTypes();
			foreach(Type t in types)
			{
				//checks if the type has the searched name
				if(t.FullName.CompareTo(fullTypeName)==0)
				{
					//if so, retrieves the interface that it implements...
					Type[] interfaces = t.GetInterfaces();
					foreach(Type i in interfaces)
					{
						//and iterates on them untill
						if(i.FullName.CompareTo(moduleName)==0)
						{
							//found the right type 
							obj = assembly.CreateInstance(fullTypeName,false);
							// This writes to the process's standard output, not to the platform
							// console.
							System.Console.WriteLine(obj.ToString());
							return obj;		
						}
					}
					// Reported for each matching type that lacks the interface, and the search
					// goes on.
					console.WriteError(string.Format("Module [{0}] does not implement interface {1}",fullTypeName,moduleName));
				}
			}
			if(!bFind)
			{
				console.WriteError(string.Format("Could not finde Module [{0}] in assembly {1}",fullTypeName,assembly.FullName));
			}
			return obj;
		}
		
		/// <summary>
		/// Private utility method used to open an assembly
		/// </summary>
		/// <param name="assemblyName">the name of the assembly</param>
		/// <param name="path">a path containing this assembly</param>
		private Assembly LookupAssembly(string assemblyName, string path)
		{
			// An assembly already loaded in this AppDomain with the same simple name, compared
			// case-insensitively, is reused and the path is then ignored. For example, "Mod.dll"
			// matches a loaded "mod".
			string simpleName = Path.GetFileNameWithoutExtension(assemblyName);
			Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach(Assembly a in loadedAssemblies)
			{
				if(string.Compare(a.GetName().Name,simpleName,true)==0)
					return a;
			}
			string fullyQualifiedName = Path.Combine(path,assemblyName);
			// Otherwise the assembly loads from path joined with the file name. LoadFrom throws if
			// the file does not exist.
			return Assembly.LoadFrom(fullyQualifiedName);
		}

		/// <summary>
		/// Load the additional modules the users had registered.
		/// </summary>
		/// <returns>truen if all the modules are loaded</returns>
		internal bool LoadAdditionalModules()
		{
			bool bStatus=false;
			bool bAllAttached=true;
			// The array is sized to the configured count. A module that cannot be found or created
			// leaves a null slot, which UnloadAdditionalModules skips.
			modules=new IPlatformModule[conf.AdditionalModules.Length];
			if(modules.Length==0)
			{
				console.WriteLineMessage("\t\t- No Additional Modules to Load");
				return true;
			}
			string ConfigFilesBasePath=Path.Combine(conf.BaseDirPath,conf.AdditionalModulesConfPath);
			string AssemblyBasePath =Path.Combine(conf.BaseDirPath,conf.AdditionalModulesBinPath);
			for(int i =0;i<modules.Length;i++)
			{
				ModuleInfo inf = conf.AdditionalModules[i];

				Assembly assembly = LookupAssembly(inf.AssemblyName,AssemblyBasePath);
				modules[i]=
					(IPlatformModule)FindAndCreateModule(assembly,inf.FullTypeName, ModuleNames.Module);
				console.WriteMessage(string.Format("\t\t- loading Module [{0}]...",conf.AdditionalModules[i].FullTypeName));
				if(modules[i]!=null)
				{
					IPlatformModule module = modules[i];
					ModuleInfo info = conf.AdditionalModules[i];
					if(module.Category==ModuleCategory.AGENT_DEPENDENT)
					{
						// check if the module is agent dipentend, ex. agent mobility module
						bStatus=module.Attach(context,info);
					}
					else
					{
						//attach the modules which encapsulate the services of the platform
						bStatus=module.Attach(context,info);
					}
					if(!bStatus)
					{
						bAllAttached=false;
						IModuleError error = modules[i].GetLastError();
						console.AppendMessage(".. [ERROR]");
						console.WriteError(string.Format("Could not attach Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
					}
					else
					{
						console.AppendMessage(".. [OK]");
					}
				}
				else
				{
					bAllAttached=false;
					console.AppendMessage(".. [ERROR]");
				}
			}
			repository.Resume();
			// True only if every configured module was created and attached. Loading continues
			// past failures.
			return bAllAttached;
		}
		
		/// <summary>
		/// Unload the additional modules the users had registered.
		/// </summary>
		/// <returns>true if all the modules are loaded</returns>
		internal bool UnloadAdditionalModules()
		{
			bool bStatus=false;
			bool bAllDetached=true;
			// Relies on LoadAdditionalModules having created the array.
			if(modules.Length==0)
			{
				console.WriteLineMessage("\t\t- No Additional Modules to Unload");
				return true;
			}
			for(int i =0;i<modules.Length;i++)
			{
				if(modules[i]!=null)
				{
					console.WriteMessage(string.Format("\t\t- unloading Module [{0}]...",modules[i].Name));
					bStatus =modules[i].Detach();
					if(!bStatus)
					{
						bAllDetached=false;
						IModuleError error = modules[i].GetLastError();
						console.WriteError(string.Format("Could not detach Module[{0}] : {1}",error.OriginatingModule.Name,error.Description));
						console.AppendMessage(".. [ERROR]");
					}
					else
					{
						console.AppendMessage(".. [OK]");
					}
				}
			}
			return bAllDetached;
		}

		/// <summary>
		/// Activate the class which creates the agent inside appdomain
		/// and also the class which encapsulate the security policy of the system
		/// </summary>
		/// <returns></returns>
		internal bool ActivateFactory()
		{
			// A configured factory is used only when both system.factory keys are present. Any
			// failure falls back to LightAgentFactory, so bResult is true by the end.
			bool bResult=false;
			bool secResult=false;
			if(conf.Properties.ContainsKey("system.factory.typename") 
			   && conf.Properties.ContainsKey("system.factory.assembly"))
			{
			string factoryTypeName = conf.Properties["system.factory.typename"];
			string factoryAssemblyFileName = conf.Properties["system.factory.assembly"];
			try
			{
				console.WriteLineMessage(" \t - factory assembly: " + Path.Combine(Configuration.BaseDirPath,factoryAssemblyFileName) + " ");
				console.WriteLineMessage("\t\t - factory type: " + factoryTypeName + " ");
                // The factory assembly is resolved against BaseDirPath, and one that is already
                // loaded is reused.
                Assembly[] factoryAssemblies = { LookupAssembly(factoryAssemblyFileName,Configuration.BaseDirPath) };
                foreach (Assembly s in factoryAssemblies)
                {
                    Type[] types = s.GetTypes();
                    foreach (Type t in types)
                    {
                         // A type whose full name contains the configured name counts as a hit.
                         // The instance is still created from the configured name, with this
                         // platform passed as the only constructor argument.
                         if (t.FullName.Contains(factoryTypeName))
                        {
                            agentFactory = (AbstractAgentFactory)s.CreateInstance(factoryTypeName, false, BindingFlags.CreateInstance, null, new object[] { this }, null, null);
                            break;
                        }
                        
                    }
                    if (agentFactory != null)
                        break;
                   
                }
				// CreateInstance returns null when the type is not found, which also leads to the
				// default factory.
				bResult=agentFactory!=null;
			}
			catch(FileNotFoundException fe)
			{
				bResult=false;
				console.AppendMessage(string.Format("[ERROR] assembly not found using default factory - [{0}:{1}]",fe.GetType().FullName, fe.Message));
			}
			catch(TypeLoadException tle)
			{
				bResult=false;
				console.AppendMessage(string.Format("[ERROR] type not exist using default factory - [{0}:{1}]",tle.GetType().FullName, tle.Message));
			}
			catch(ArgumentNullException ane)
			{
				bResult=false;
				console.AppendMessage(string.Format("[ERROR] could not be null using default factory - [{0}:{1}]",ane.GetType().FullName, ane.Message));
			}
			catch(ArgumentException ae)
			{
				bResult=false;
				console.AppendMessage(string.Format("[ERROR] name error using default factory - [{0}:{1}]",ae.GetType().FullName, ae.Message));
			}
			}
			if(!bResult)
			{
				agentFactory=new LightAgentFactory(this);
				bResult=true;
			}

			// The domain policy follows the same scheme: both keys are needed, and any failure
			// falls back to DefaultDomainPolicy.
			if(conf.Properties.ContainsKey("system.policy.typename") 
			    && conf.Properties.ContainsKey("system.policy.assembly"))
			{
			    string securityPolicyClassName=conf.Properties["system.policy.typename"];
			    string securityPolicyAssemblyName=conf.Properties["system.policy.assembly"];
			try
			{
				console.WriteLineMessage("\t\t- policy assembly: " + securityPolicyAssemblyName + " ");
				Assembly policyAssembly = Assembly.LoadFrom(Path.Combine(Configuration.BaseDirPath,securityPolicyAssemblyName));
				console.WriteLineMessage("\t\t- policy type: " + securityPolicyClassName + " ");
				// throwOnError true turns a missing type into the TypeLoadException caught below,
				// instead of a null instance.
				policyAssembly.GetType(securityPolicyClassName,true);
				// The policy type needs a public parameterless constructor.
				domainPolicy=(IDomainPolicy)policyAssembly.CreateInstance(securityPolicyClassName, false, BindingFlags.CreateInstance, null, new object[]{}, null,null);
				secResult=true;
			}
			catch(FileNotFoundException fe)
			{
				secResult=false;
					console.AppendMessage(string.Format("[ERROR] assembly not found using DefaultDomainPolicy - [{0}:{1}]",fe.GetType().FullName, fe.Message));
			}
			catch(TypeLoadException tle)
			{
				secResult=false;
				console.AppendMessage(string.Format("[ERROR] type not exist using DefaultDomainPolicy - [{0}:{1}]",tle.GetType().FullName, tle.Message));
			}
			catch(ArgumentNullException ane)
			{
				secResult=false;
				console.AppendMessage(string.Format("[ERROR] could not be null using DefaultDomainPolicy - [{0}:{1}]",ane.GetType().FullName, ane.Message));
			}
			catch(ArgumentException ae)
			{
				secResult=false;
				console.AppendMessage(string.Format("[ERROR] name error using default DefaultDomainPolicy - [{0}:{1}]",ae.GetType().FullName, ae.Message));
			}
			}
			if(!secResult)
			{
				domainPolicy=new DefaultDomainPolicy();
				secResult=true;
			}
			// Both fallbacks force their flag true, so this returns true whenever it returns.
			return (!bResult)?false:secResult;
		}


		/// <summary>
		/// Activate the core agent AMS MTS DF.
		/// </summary>
		/// <returns></returns>
		internal bool ActivateCoreAgents()
		{
			//instantiates the AMS agent
			console.WriteMessage("\t\t- activating AMS (Agent Management System)...");
			// ActivateFactory and the module loading must have run first, since this uses
			// agentFactory, messaging, persistence and modules.
			this.AMS = agentFactory.CreateAMS();
			if(this.AMS==null)
			{
				console.WriteError("Could not Activate AMS!");
				console.AppendMessage(".. [ERROR]");
				return false;
			}
			this.AMS.AID = new AgentService.Platform.AMS.AID(AMSName,description.Name);
			messaging.NotifyAMS+=new MessageEventHandler(AMS.DispatchMessage);

			//if this is a mobility enabled Module, we need to register the AMS resolver method to the
			//event publisher that the module exposes
			Type iMobility;
			// Only the first additional module implementing IMobilityModule, found by interface
			// full name, gets the AMS subscribed.
			foreach(IPlatformModule m in modules)
			{
				iMobility=m.GetType().GetInterface(typeof(IMobilityModule).FullName);
				if(iMobility!=null)
				{
					((IMobilityModule)m).agentTransferred+=this.AMS.ResumeAgentTransferred;
						break;
				}
			}
			
			// If the AMS is not found in persistence, or right after a first start, it is
			// initiated and then persisted at once. That way the next start can resume it.
			AgentPersistent p = null;
			//retrieves the persistence information, if the AMS ever ran
			if(bResume && persistence.ResumeAgent(this.AMS.AID,ref p))
			{
				this.AMS.ResumeFrom(p);
			}
			else//platform needs to initiate
			{
				this.AMS.Initiate(null);
				bool bStatusP = persistence.PersistAgent(this.AMS.GetPersistent());
			}
			this.AMS.Activate();
			// Cleared before the thread starts. StopAndPersistCoreAgents sets it and signals the
			// event to end the thread.
			this.AMS.bTerminateCMThread = false;
			this.AMS.ActivateCheckMessagesThread();
			console.AppendMessage(".. [OK]");

			//instantiates the MTS agent
			console.WriteMessage("\t\t- activating MTS (Message Transport System)...");
			this.MTS = agentFactory.CreateMTS();
			if(this.MTS==null)
			{
				console.WriteError("Could not Activate MTS!");
				console.AppendMessage(".. [ERROR]");
				return false;
			}
			this.MTS.AID = new AgentService.Platform.AMS.AID(MTSName,description.Name);
			messaging.NotifyMTS+=new MessageEventHandler(MTS.DispatchMessage);
			// The MTS has no resume path and is initiated on every start.
			this.MTS.Initiate(null);
			this.MTS.Activate();
			console.AppendMessage(".. [OK]");

			//instantiates the DF agent
			console.WriteMessage("\t\t- activating DF (Directory Facilitator)...");
			this.DF = agentFactory.CreateDF();
			if(this.DF==null)
			{
				console.WriteError("Could not Activate DF!");
				console.AppendMessage(".. [ERROR]");
				return false;
			}
			this.DF.AID=new AgentService.Platform.AMS.AID(DFName,description.Name);
			messaging.NotifyDF+=new MessageEventHandler(DF.DispatchMessage);
			// p is passed by ref, and on success it carries the DF's stored state. On failure the
			// DF is initiated fresh.
			if(bResume && persistence.ResumeAgent(this.DF.AID,ref p)) this.DF.ResumeFrom(p);
			else this.DF.Initiate(null);
			this.DF.Activate();
			console.AppendMessage(".. [OK]");

			return true;
		}
		
		/// <summary>
		/// Stop and persist the core agents
		/// </summary>
		/// <returns></returns>
		internal bool StopAndPersistCoreAgents()
		{
			// Only the AMS and DF are persisted. The MTS is always initiated fresh.
			AgentPersistent p = null;
			
			//suspend the check messages thread
			console.WriteMessage(string.Format("\t\t- stopping and persisting {0} ...",AMS.AID.Name));
			
			// The flag is set before the event, so the woken check-messages thread sees it.
			AMS.bTerminateCMThread=true;
			
			AMS.checkMessagesInterruptEvent.Set();

			//retrives the persistence information
			p = AMS.GetPersistent();
			bool bStatus = persistence.PersistAgent(p);
			//the DF's knowledge keeps its registrations
			AgentService.Agent.Knowledge.KnowledgePersistent kp = DF.Knowledges[0].GetPersistent();
			((AgentService.Agent.Knowledge.KnowledgeItem)kp.Items["AgentDescriptions"]).instance = DF.AgentDescriptions;
			// Writes the current AgentDescriptions back into Knowledges[0], so that
			// DF.GetPersistent below carries the registrations.
			DF.Knowledges[0].ResumeFrom(kp);
			// This short-circuits: if the AMS failed to persist, the DF is not persisted either.
			bStatus = bStatus && persistence.PersistAgent(DF.GetPersistent());
			if(!bStatus)
			{
				console.AppendMessage(".. [ERROR]");
				console.WriteError("Could not persist AMS : "+persistence.GetLastError().Description);
			}
			else	
			{	
				agentFactory.ReleaseAMS();
				// Set again so that a later start of this instance resumes the core agents instead
				// of initiating them.
				bResume=true;
				console.AppendMessage(".. [OK]");
			}
			console.WriteLineMessage("\t\t- unloading any remaining AppDomain...");
			// The factory is disposed and dropped whatever the persist result. onTerminateAgent
			// checks it for null afterwards.
			agentFactory.Dispose();
			console.WriteLineMessage("\t\t  ... all AppDomain unloaded [OK]");
			agentFactory=null;
			// Returns true even when persisting failed. That failure is only reported on the
			// console.
			return true;
		}
		
		/// <summary>
		/// Resume all the persistent agent
		/// </summary>
		/// <returns></returns>
		internal bool ActivateUserAgents()
		{
			// Persistent registrations from the last run are recreated from storage, resumed,
			// registered with the MTS and handed to the AMS. Non-persistent ones are deregistered.
			bool bResult=true;
			//retrieves the collection of agents any type except the agent core
			AgentDescriptionCollection coll =this.AMS.RegisteredAgents;
			//for each IPersistent inside the collection get its issue and retrive it from the stream 
			foreach(AgentDescription d in coll)
			{
				if(d.IsPersistent)
				{
					console.WriteMessage(string.Format("\t\t- activating {0} ...",d.AID.Name));
					
					AgentPersistent p = null;
					bool bStatus = persistence.ResumeAgent(d.AID,ref p);
					if(bStatus)
					{
						//resumes from the collection of persistent
						AgentService.Agent.IAgent ag;
						// Created from the stored type name, with the persist flag set.
						ag = agentFactory.CreateAgent(d.AID,p.AgentTypeName,true);
						ag.ResumeFrom(p);
						MTS.Register(ag.AID);
						//activate the agent and register it with the AMS
						this.AMS.Resume(ag);
						console.AppendMessage(".. [OK]");
					}
					else
					{
						console.WriteError(string.Format("Could not activate agent {0}!",d.AID.Name));
						console.AppendMessage(".. [ERROR]");
						bResult=false;
					}
				}
				else
				{
					this.AMS.Deregister(d.AID,false);
				}
			}
			return bResult;
		}

		/// <summary>
		/// Stop all the active persistent agent
		/// </summary>
		internal bool StopAndPersistUserAgents()
		{
			bool bResult=true;
			// Takes the same lock that onTerminateAgent holds around AMS deregistration, so
			// entries are not removed mid-loop.
			lock(this.AMS.RegisteredAgents)
			{
				AgentDescriptionCollection coll =this.AMS.RegisteredAgents;
				// The count is taken once. An agent whose AMS entry is already gone is skipped.
				int count =coll.Count;

				//array list of agent aid, it is used to remove 
				//from agentFactory when all the agent used the AID
				System.Collections.ArrayList list= new System.Collections.ArrayList(count);
				//for each IPersistent inside the collection get its issue and retrive it from the stream

				for(int i=0; i<count;i++)
				{
					AgentDescription d= coll[i];
					int index = this.AMS.agents.IndexOf(d.AID);
					if(index<0) continue; //the agent terminated meanwhile
					AgentService.Agent.IAgent ag = this.AMS.agents[index];
					console.WriteMessage(string.Format("\t\t- stopping {0} ...",d.AID.Name));
					
					// The agent is stopped before its state is read, so the stored state is the
					// stopped one.
					ag.Stop();
					
					console.AppendMessage(".. [OK]");
					
					if(d.IsPersistent)
					{
						if(index>-1)
						{
						console.WriteMessage(string.Format("\t\t- persisting {0} ...",d.AID.Name));
						AgentPersistent p = ag.GetPersistent();
						bool bStatus=persistence.PersistAgent(p);
						// A failed persist makes the result false, but the loop goes on with the
						// other agents.
						bResult=bResult && bStatus;
						if(bStatus)
						{
						console.AppendMessage(".. [OK]");
						}
						else
						{
							console.AppendMessage(".. [ERROR]");
							console.WriteError(string.Format("Could not persist {0} : {1}",d.AID.Name,persistence.GetLastError().Description));
						}
						}
						else
						{
							throw new AgentServiceException(string.Format("Agent {0} is registered but not existent!",d.AID));
						}
					}
					// Every stopped agent, persistent or not, is released from the factory only
					// after all of them are stopped and persisted.
					list.Add(d.AID);
					ag=null;
				}
				foreach(AID aid in list)
				{
					agentFactory.ReleaseAgent(aid);
				}
			}
			return bResult;	
		}	
		#region PUBLIC SERVICE

		/// <summary>
		/// Creates an agent giving all parameters to the agentFactory
		/// @see CreateAgent
		/// </summary>
		public AID CreateAgent(string agentTemplate, string agentName 
		                       ,string configFile, bool bPersist)
		{
			// Defaults: not for resume, no domain, and an empty domain name.
			return CreateAgent(agentTemplate, agentName 
			                   ,configFile,  bPersist,false, false,"");
		}

		/// <summary>
		/// Creates an agent giving all parameters to the agentFactory
		/// @see CreateAgent
		/// </summary>
		public AID CreateAgent(string agentTemplate, string agentName 
		                       ,string configFile, bool bPersist,bool bCreateForResume, 
		                       bool bDomain)
		{
			return CreateAgent(agentTemplate, agentName 
			                   ,configFile,  bPersist,bCreateForResume, bDomain,"");
		}
		
		/// <summary>
		/// Gives an AId to agentFactory 
		/// </summary>
		/// <param name="agentTemplate">the typename of the agent to create</param>
		/// <param name="agentName">the name that identifies the agent within the running platform.
		/// An exception is generated if an agent already exists with the same name on the running platform.
		/// </param>
		/// <param name="configFile">the path of the config file fort the agent relative to the AGENT BASE DIR</param>
		/// <param name="bCreateForResume">if true the sevice does not pass configuration file, because it is not needed at resume level</param>
		public AID CreateAgent(string agentTemplate, string agentName 
		                       ,string configFile, bool bPersist,bool bCreateForResume, 
		                       bool bDomain,string domainName)
		{
			// Allowed only while RUNNING. Otherwise the call logs an error and returns null.
			if(state==PlatformState.RUNNING)
			{
				//Searches the local AMS cache, to find out if an AID with
				//the same name already exist.
				AgentDescription searchResult = WhitePageSvc.SearchExact(agentName);
				// The name must be unused on this platform. A duplicate returns null without
				// creating anything.
				if(searchResult==null)
				{
					// The domain policy may rewrite this AID. For example, NoDomainPolicy drops
					// the domain and keeps only the first address.
					AID theAID = new AID(agentName,description.Name,bDomain,domainName,messaging.TransportProfile);
					//give identity to the agent
					AID aid = domainPolicy.GetAIDfor(theAID,agentTemplate);
					IAgent agentInstance = agentFactory.CreateAgent(aid,
					                                           agentTemplate,
					                                           bPersist);
					if(agentInstance ==null)
					{
						console.WriteError(string.Format("Cannot create agent {0} of type {1}",agentName,agentTemplate));
					}
					else
					{
						try
						{
							// For resume, Initiate and the config copy are skipped because the
							// state comes from ResumeFrom.
							if(!bCreateForResume)
							{
								//then call the initiate on agent.
								agentInstance.Initiate(copyConfigFile(configFile));
								//puts the agent in INITIATED state.
								agentInstance.State=AgentState.INITIATED;
							}
							bool bStatus=MTS.Register(agentInstance.AID);
							
							AMS.Register(agentInstance,configFile,bPersist);
							
							return agentInstance.AID;
						}
						catch(Exception e)
						{
							// Any failure during initiation or registration stops the agent,
							// deregisters it and returns null instead of throwing.
							if(agentInstance!=null)
							{
								agentInstance.Stop(true);
								AMS.Deregister(theAID,true);
							}
							console.WriteError("Error creating agent [{0}] : {1}",agentName,e.Message);
							return null;
						}
					}
				}
				else
				{
					console.WriteError("Agent [name:{0}] already exists in the platform",agentName);
					return null;
				}
			}
			console.WriteError("Invalid call: cannot create agents while platform is not running");
			return null;
		}
		
		/// <summary>
		/// put in a given dir the configurarion file of the agent
		/// </summary>
		/// <param name="configFile">the path of the file to copy, relative to the base dir</param>
		protected string copyConfigFile(string configFile)
		{
			string newFile=null;
			// Null or empty input returns null. Otherwise the file is copied into agents/conf
			// under the base dir. For example, "cfg/a.xml" becomes "<base>/agents/conf/a.xml".
			if((configFile!="")&&(configFile!=null))
			{
				string fileName=Path.GetFileName(configFile);
				string AgentConfigDir=Path.Combine(this.Configuration.BaseDirPath,AgentsDir);
				string AgentConfigConfDir=Path.Combine(AgentConfigDir,AgentsConfSubDir);
				newFile=Path.Combine(AgentConfigConfDir,fileName);
				if(configFile==String.Empty)
				{
					newFile=String.Empty;
				}
				else
				{
					string confUserFile=System.IO.Path.Combine(this.Configuration.BaseDirPath,configFile);
					// The copy is skipped when source and destination are the same path.
					if(confUserFile.CompareTo(System.IO.Path.GetFullPath(newFile))!=0)
					{
						try
						{
							// An existing file with the same name is overwritten. IO errors are
							// ignored and the destination path is still returned.
							System.IO.File.Copy(confUserFile,newFile,true);
						}
						catch(System.IO.IOException)
						{
						}
					}
				}
			}
			return newFile;
		}



		#region EVENT HANDLER
		/// <summary>
		/// Save the state of an agent
		/// </summary>
		public void persistAgent(object sender,PersistenceEventArgs args)
		{
			// Locks on the persistence module so that concurrent agent threads persist one at a
			// time.
			lock(persistence)
			{
				AgentPersistent p = args.Persistent;
				//saves the persistence information
				bool bStatus=persistence.PersistAgent(p);
				if(!bStatus)
				{
					console.WriteError(string.Format("Could not persist agent {0}:{1}",p.AID.Name,persistence.GetLastError().Description));
				}
			}
		}

		/// <summary>
		/// Called from a different agent thread to persist an agent
		/// </summary>
		/// <param name="p">the persistent object to save</param>
		private void doPersistAgent(AgentPersistent p)
		{
			
		}

		/// <summary>
		/// Portion of code which needs to be executed when an agent
		/// is activated.
		/// </summary>
		/// <param name="sender">the AID of the agent that is now active</param>
		public void onActivateAgent(AID sender)
		{
			// activeAgents is guarded by activeHandle. onTerminateAgent pulses waiters when the
			// count drops to zero.
			try
			{
				System.Threading.Monitor.Enter(activeHandle);
				activeAgents++;
			}
			finally
			{
				System.Threading.Monitor.Exit(activeHandle);
			}
		}

		/// <summary>
		/// Portion of code which needs to be executed when an agent is
		/// terminated.		
		/// </summary>
		/// <remarks>The agent is deregistered from DF, MTS and AMS.</remarks>
		/// <param name="sender">the AID of the agent</param>
		public void onTerminateAgent(AID sender)
		{
			// Each deregistration is attempted even when an earlier one fails. Failures are only
			// reported.
			bool bTerminatedProperly = true;
			bool bDeregistered=false;
			//Attempts to remove the aid from the DF
			bDeregistered=DF.Deregister(sender);
			if(!bDeregistered)
			{
				console.WriteError("Could not deregister agent {0} from DF",sender.GlobalName);
				bTerminatedProperly=false;
			}

			//Attempts to remove the aid from the MTS
			bDeregistered=MTS.Deregister(sender);
			if(!bDeregistered)
			{
				console.WriteError("Could not deregister agent {0} from MTS",sender.GlobalName);
				bTerminatedProperly=false;
			}

			//Attempts to deregister the agent from the AMS
			lock(AMS.RegisteredAgents)
			{
				// Holds the same lock as StopAndPersistUserAgents, so a termination cannot change
				// the collection while it is being walked.
				bDeregistered=AMS.Deregister(sender,false);
			}
			if(!bDeregistered)
			{
				console.WriteError("Could not deregister agent {0} from AMS",sender.GlobalName);
				bTerminatedProperly=false;
			}

			//release the agent from class where it has been instantiated, unless the platform stopped meanwhile
			if(agentFactory!=null) agentFactory.ReleaseAgent(sender);
			
			if(!bTerminatedProperly)
			{
				console.WriteError("Agent ["+sender.GlobalName+"] did not terminate properly");
			}
			
			try
			{
				System.Threading.Monitor.Enter(activeHandle);
				// The count never goes below zero. PulseAll wakes every thread waiting on
				// activeHandle once the last agent has ended.
				if(activeAgents>0)
				{
					activeAgents--;
					if(activeAgents==0)
					{
						System.Threading.Monitor.PulseAll(activeHandle);
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(activeHandle);
			}	
		}
		#endregion
		#endregion
	}
}
