using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Policy;
using System.Threading;


using AgentService.Platform.Configuration;
using AgentService.Platform.Modules;
using AgentService.Platform.Commands;


#region AgentService Framework
namespace AgentService.Platform
{
	/// <summary>
	/// The Platform Controller defines the objects and methods to control the 
	/// complete AgentService Platform:
	///  - Install / Uninstall the platform
	///  - Platform configuration reading and writing
	///  - Platform start/stop
	/// </summary>
	 [Serializable]
	public class PlatformController : IPlatformController, ICommandContext
	{
		/// <summary>
		/// Set in RunPlatform only when System.WcfServer.Enable is true, and cleared again in
		/// StopPlatform.
		/// </summary>
		AgentService.WCFServer.ASWCFServer wcfserver = null;
		#region Members 

		private ModuleController    modules;
		private ServiceController   services; 
		private System.Runtime.Remoting.Channels.Tcp.TcpChannel platformChannel = null;
        private Platform            platform;

		private AgentService.Platform.Commands.CommandQueue	    cmdQueue;
		private Thread shellThread;
		private Thread cmdThread;
		bool bBound = false;
		bool bRunShell = false;

		private PlatformConsole	    console;
		private ICommandContext     cmdContext = null;
		/// <summary>
		/// Filled by the Platform constructor in BindToPlatform and passed with every SetState
		/// call.
		/// </summary>
		protected int               platformToken;

		private AgentService.Platform.Configuration.FileSystem fileSystem = null;
		private AgentService.Platform.Commands.CommandParser    cmdParser = null;
        #endregion Members
        #region Input Output

        /// <summary>
        /// Get the WCFServer instance if created. Else it is null
        /// </summary>
        public AgentService.WCFServer.ASWCFServer WCFServer
        {
            get { return wcfserver; }
        }
        /// <summary>
        /// Get the console, for writing into consols.
        /// </summary>
        public IConsole Console
        {
            get { return console;}
        }
        /// <summary>
        /// Get the modules of the platform
        /// </summary>
        public IModuleController Modules
        {
            get{ return modules;}
        }
        /// <summary>
        /// Get the services of the platform
        /// </summary>
        public IServiceController Services
        {
            get{ return services;}
        }
        /// <summary>
        /// Get the state of the bound platform
        /// </summary>
        public PlatformState PlatformState
        {
            get
            {
                // When not bound, this returns the default (zero) value of the enum. PostCommand
                // and checkCommand compare against that value.
                if (platform != null)
                {
                    return platform.State;
                }
                else return default(PlatformState);
            }
        }
        /// <summary>
        /// Get the description of the bound platform, or null if not bound
        /// </summary>
        public IPlatformDescription PlatformDescription
        {
            get
            {
                if (platform == null) return null; else return platform.Description;
            }
        }
        #endregion Input Output
        #region Constructors

        /// <summary>
        /// Constructs a platform controller
        /// </summary>
        /// <param name="console"></param>
        /// <param name="fileSystem"></param>
        public PlatformController
            (             
                PlatformConsole console,
                AgentService.Platform.Configuration.FileSystem fileSystem
            )
        {
            this.console = console;
			this.fileSystem = fileSystem;
		}
        /// <summary>
        /// Build a platform Controler usin the system console as default console
        /// </summary>
        /// <param name="fileSystem"></param>
        public PlatformController
            (
                AgentService.Platform.Configuration.FileSystem fileSystem
            
            )
        {
            // Falls back to the process's standard output, error and input streams.
            console = new PlatformConsole(System.Console.Out, System.Console.Error, System.Console.In);
            this.fileSystem = fileSystem;
        }
        /// <summary>
        /// Build a platform controller using the given main console (normal writer and error writer)
        /// </summary>
        /// <param name="mainConsole"></param>
        /// <param name="errorConsole"></param>
        /// <param name="inputConsole"></param>
        /// <param name="fileSystem">The file System manipulator</param>
        public PlatformController
            (
                TextWriter mainConsole,
                TextWriter errorConsole,
                TextReader inputConsole,
                AgentService.Platform.Configuration.FileSystem fileSystem
            )
        {
            console = new PlatformConsole(mainConsole, errorConsole, inputConsole);
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Build a platform controller using the specified main console ( writer and error writer)
        /// </summary>
        /// <param name="mainConsole"></param>
        /// <param name="errorConsole"></param>
        /// <param name="warningConsole"></param>
        /// <param name="inputConsole"></param>
        /// <param name="fileSystem">The file System manipulator</param>
        public PlatformController
            (
                TextWriter mainConsole,
                TextWriter errorConsole,
                TextWriter warningConsole,
                TextReader inputConsole,
                AgentService.Platform.Configuration.FileSystem fileSystem
            )
        {
            // mainConsole is passed in two positions of the PlatformConsole constructor.
            console = new PlatformConsole(mainConsole,errorConsole,warningConsole,mainConsole,inputConsole);
            this.fileSystem = fileSystem;
        }
        #endregion Constructors

        #region Install Uninstall Platform

        /// <summary>
        /// Install the platform
        /// </summary>
        /// <param name="installFile">Configuration File to be used to install the platform</param>
        /// <param name="managerFactory">The ManagerFactory to create the specific managers to manipulate the installation file</param>
        /// <returns>True on success, else false</returns>
        public bool InstallPlatform ( string installFile, ManagerFactory managerFactory)
		{
			console.WriteLineMessage("Installing AgentService platform..");
			InstallationData installData = null;
				
			// open and read the installation file
			console.WriteMessage("  [Install] - 1 - Initializing the installer...");
			InstallManager installer = managerFactory.CreateInstallManager(installFile);
            console.AppendMessage(string.Format("..{0} [OK]",managerFactory.Format));
			console.WriteMessage("  [Install] - 2 - Reading the installation file...");
			installData = installer.Read();
			
			if(installData!= null)
			{
				if(!installData.HasErrors)
				{
					console.AppendMessage("..[OK]");
					try
					{
						//add the terminator slash
						string baseDir = installData.BaseDirPath;
						// Makes sure the base path ends with the separator. For example, "C:\AS"
						// becomes "C:\AS\" on Windows, and "/opt/as" becomes "/opt/as/" on Mono
						// under Unix.
						if(!installData.BaseDirPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						{
							baseDir += Path.DirectorySeparatorChar;
						}
																
						//create directory structure
						console.WriteLineMessage("  [Install] - 3 - Creating directory structure...");
						console.WriteLineMessage("       - base directory : " + baseDir);
						fileSystem.CreatePlatformBaseDirectory(baseDir);
						console.WriteLineMessage("       - modules sub-directories");
						fileSystem.CreateModulesDirectories();
						console.WriteLineMessage("       - agents sub-directory");
						fileSystem.CreateAgentsDirectory();
						console.WriteLineMessage("       - configuration sub-directory");
						fileSystem.CreateConfigurationDirectory();

						//copy files
						console.WriteLineMessage("  [Install] - 4 - Copying files..");
                        console.WriteLineMessage("       - AgentService interface library : AgentServiceInterface.dll");
                        fileSystem.CopyAgentServiceCoreFile("AgentServiceInterface.dll");
                        console.WriteLineMessage("       - AgentService library : AgentService.dll");
                        fileSystem.CopyAgentServiceCoreFile("AgentService.dll");
                        console.WriteLineMessage("       - xml support (runs in Mono and .NET only): xmlconf.dll");
                        fileSystem.CopyAgentServiceCoreFile("xmlconf.dll");
                        console.WriteLineMessage("       - utilities : utilities.dll");
                        fileSystem.CopyAgentServiceCoreFile("utilities.dll");
                        console.WriteLineMessage("       - CompactFormatterPlus : CompactFormatterPlus.dll");
                        fileSystem.CopyAgentServiceCoreFile("CompactFormatterPlus.dll");
                        console.WriteLineMessage("       - ADOHelper : ADOHelper.dll");
                        fileSystem.CopyAgentServiceCoreFile("ADOHelper.dll");
                        console.WriteLineMessage("       - ISerial : ISerial.dll");
                        fileSystem.CopyAgentServiceCoreFile("ISerial.dll");
                        console.WriteLineMessage("       - AgentService Platform starter : asdrv.exe");
                        fileSystem.CopyAgentServiceCoreFile("asdrv.exe");
                        
                        console.WriteLineMessage("  [Install] - 5 - Copying DLLs core modules..");
                        console.WriteMessage("       - Storage module ...");
                        // Core modules are copied with the last argument true. Additional modules
                        // are copied with false.
                        fileSystem.CopyModule(installData.Storage.AssemblyName, null, true);
                        console.AppendMessage(".. [OK]");
						console.WriteMessage("       - Persistence module ...");
						fileSystem.CopyModule(installData.Persistence.AssemblyName, null, true);
                        console.AppendMessage(".. [OK]");
						console.WriteMessage("       - Messaging module ...");
						fileSystem.CopyModule(installData.Messaging.AssemblyName, null, true);
                        console.AppendMessage(".. [OK]");
						console.WriteMessage("       - Logging module ...");
						fileSystem.CopyModule(installData.Logging.AssemblyName, null, true);
                        console.AppendMessage(".. [OK]");
						
						console.WriteLineMessage("  [Install] - 6 - Copying DLLs for additional modules..");
						if(installData.AdditionalModules.Length>0)
						{
							foreach(ModuleInfo mInfo in installData.AdditionalModules)
							{
								console.WriteMessage(string.Format("       - Module {0} ...", mInfo.FullTypeName));
								fileSystem.CopyModule(mInfo.AssemblyName, null, false);
								console.AppendMessage(".. [OK]");
							}
						}
						else
						{
							console.WriteLineMessage("       no additional modules selected for installation");
						}
						//generate default configuration file
						console.WriteMessage("  [Install] - 7 - Creating default configuration file..");
						string confDir = Path.Combine(installData.BaseDirPath,Platform.ConfDir);
						// The default configuration is written to the file system's default
						// configuration path, not to the install file.
						installer.ConfigurationFile = fileSystem.DefaultConfPath;
						installer.GenerateDefaultConfigurationFile(installData);
						// A non-null InfoMessage means generation failed. That failure is
						// reported, but the method still returns true and the copied files stay in
						// place.
						if(installer.InfoMessage!= null)
						{
							console.AppendMessage(".. [NO]");
							console.WriteError("[ERROR] - unable to generate the configuration file : " + installer.InfoMessage);
							console.WriteLineMessage("Installation with errors");
						}
						else
						{
							console.AppendMessage(".. [OK]");
							console.WriteLineMessage("Installation Successful");
						}
						return true;
					}
					catch(IOException ioex)
					{
						console.WriteError("[ERROR] io exception : " + ioex.Message);
					}
				}
				else
				{
					console.AppendMessage(".. [NO]");
					console.WriteError("[ERROR] - installation file has errors: " + installData.ErrorMessage);
				}

			}
			else
			{
				console.WriteLineMessage(".. [ERROR]");
			}
			//problems during installation, rollback
			console.WriteMessage("Rolling back installation...");	
			// When Read returned null, nothing was created yet, so there is nothing to delete.
			if(installData != null )
			{
				try  
				{ 
					fileSystem.DeletePlatformTree(); 
				}
				catch(IOException ioex1)
				{
					console.WriteError ("[ERROR] - Could not completely roll back installation [ex:{0}]", ioex1.Message);
				}
			}
			console.AppendMessage(" .. [OK]");
			console.WriteLineMessage("Installation failed");
			return false;
		}//end platform - install

        /// <summary>
        /// Uninstall the AgentService platform.
        /// </summary>
        /// <param name="installFile">Installation file used</param>
        /// <param name="managerFactory">Manager Factory used to get the correct installer</param>
        /// <returns>True on success, else false</returns>
		public bool Uninstall( string installFile, ManagerFactory managerFactory)
		{
		
			InstallManager installer;
			console.WriteLineMessage("Uninstalling the AgentService platform...");
			console.WriteMessage("  [Uninstall] - 1 - Initializing the installer... ");
			installer = managerFactory.CreateInstallManager(installFile);
			console.AppendMessage(string.Format(".. {0} [OK]",managerFactory.Format));
			console.WriteMessage("  [Uninstall] - 2 - Reading the installation file...");
			InstallationData installData = installer.Read();
			if(installData!= null)
			{
				console.AppendMessage(".. [OK]");
				console.WriteMessage("  [Uninstall] - 3 - Checking and stopping the platform...");
				console.AppendMessage(".. [OK]");
				console.WriteLineMessage("  [Uninstall] - 4 - Uninstalling modules..");
				console.WriteMessage("     - uninstalling additional modules...");
				console.AppendMessage(".. [OK]");
				console.WriteLineMessage("     - uninstalling core modules...");
				console.WriteMessage("       - logging...");
				console.AppendMessage(".. [OK]");
				console.WriteMessage("       - messaging...");
				console.AppendMessage(".. [OK]");
				console.WriteMessage("       - persistence...");
				console.AppendMessage(".. [OK]");
				console.WriteMessage("       - storage...");
				console.AppendMessage(".. [OK]");
				console.WriteLineMessage("Uninstall successful");
				// Nothing is deleted on disk here. The user is told to remove the base directory.
				console.WriteLineMessage(string.Format(" Remove the {0} directory ad all the contained folders.",installData.BaseDirPath));
				return true;
			}
			else
			{
				console.AppendMessage(".. [ERROR]");
				console.WriteError("unable to read configuration file!");
				console.WriteLineMessage("Uninstall aborted");
				return false;
			}//end else
		}//end platform - uninstall
        #endregion Install Uninstall Platform

        #region BindTo Start Stop Run Restart Shutdown Platform

        /// <summary>
        /// Binds the platform controller to a specific platform. This method must be called
        /// before any control to the platform is given.
        /// </summary>
        /// <param name="configFile"></param>
        /// <param name="managerFactory"></param>
        public void BindToPlatform(string configFile, ManagerFactory managerFactory)
        {
            // A second call while bound is ignored, so only one platform, queue and router thread
            // exist per bind.
            if(!bBound)
            {
                // The Platform constructor hands back the token that every later SetState call
                // must present.
                platform = new Platform(configFile,managerFactory,console,fileSystem, out platformToken);
                platform.commandContext = this;
                modules = new ModuleController(platform);
                services = new ServiceController(platform);
                cmdQueue = new LinkedCommandQueue();

                // bBound has to be true before the thread starts. routeCommands loops on it and
                // would return at once if it were still false.
                cmdThread = new Thread(new ThreadStart(routeCommands));

                bBound = true;
                cmdThread.Start();
            }
        }
        /// <summary>
        /// Unbind the platform controller from the current platform
        /// </summary>
        public void UnBind()
        {
            if (bBound)
            {
                // Clearing bRunShell stops the shell loop once its current NextCommand returns.
                // Clearing bBound makes the router exit after its next resume.
                bRunShell = false;
                bBound = false;
                //wake the command router up, so that it sees the unbinding and ends
                while(cmdThread.IsAlive)
                {
                    lock(cmdThread)
                    {
                        if(cmdThread.ThreadState == ThreadState.Suspended)
                            cmdThread.Resume();
                    }
                    Thread.Sleep(10);
                }
            }
        }
        /// <summary>
        /// Start the defined platform. Must be called first.
        /// </summary>
        public void StartPlatform()
        {
            // Start is accepted only from Idle, which is the state BindToPlatform and
            // ShutdownPlatform leave the platform in.
            if(platform.State != PlatformState.Idle)
            {
                console.WriteError("Invalid call! Platform is not in Idle state.");
                return;
            }
            platform.SetState(PlatformState.Starting, platformToken);

            console.WriteLineMessage("Platform Starts... ");
            // The module bin paths must be added to the probing path before any module is loaded.
            // Without them, assemblies in those directories would not be found.
            AppDomain.CurrentDomain.AppendPrivatePath( platform.Configuration.CoreModulesBinPath );
            AppDomain.CurrentDomain.AppendPrivatePath( platform.Configuration.AdditionalModulesBinPath );

            console.WriteLineMessage("\t[Starting] - 1 - Loading Core Modules... ");
            if(!platform.LoadCoreModules())
            {
                    RollBack(PlatformState.Idle);
                    return;
            }
            console.WriteLineMessage("\t[Starting] - 2 - Loading Additional Modules... ");

            bool bResult = platform.LoadAdditionalModules();
            // A failed core module always rolls back. A failed additional module rolls back only
            // when SkipFailedModules is false.
            if( !bResult && !platform.Configuration.SkipFailedModules)
            {
                RollBack(PlatformState.Idle);
                return;
            }
            platform.SetState(PlatformState.Ready,platformToken);
            console.WriteLineMessage("Platform ready.");
        }
        /// <summary>
        /// Set the platform in runnning mode. 
        /// </summary>
        public void RunPlatform()
        {
            if(platform.State == PlatformState.Ready)
            {
                platform.SetState(PlatformState.Activating,platformToken);
                console.WriteLineMessage("Platform activating...");

                console.WriteLineMessage("\t[Activating] - 1 - Activating Factory... ");
                if(!platform.ActivateFactory())
                {
                    RollBack(PlatformState.Ready);
                    return;
                }
                console.WriteLineMessage("\t[Activating] - 2 - Activating Core Agents... " );
                if( !platform.ActivateCoreAgents())
                {
                    RollBack(PlatformState.Ready);
                    return;
                }
                // bool.Parse accepts only "true" or "false" in any letter case. Any other text
                // throws.
                bool bUseWCFServer = bool.Parse(platform.Configuration.Properties["System.WcfServer.Enable"]);
                if(bUseWCFServer)
                {
                    string ip = platform.Configuration.Properties["System.WcfServer.IP"];
                    string port = platform.Configuration.Properties["System.WcfServer.TCPPort"];
            
                    string url = "http://" + ip + ":"+port+"/";
                    console.WriteLineMessage("\t[Activating] - 3 - Starting WCF Server... ");
                    // The WCF server starts after the core agents and before the user agents, so
                    // it is already listening when user agents activate.
                    wcfserver = new AgentService.WCFServer.ASWCFServer(new Uri(url), platform);
                    wcfserver.startServer();
                }
                string idx;
                // The step number shifts by one when the WCF step is skipped.
                if(bUseWCFServer)  idx = "4"; else idx = "3";

                console.WriteLineMessage("\t[Activating] - " + idx + " - Activating User Agents... " );
                if(!platform.ActivateUserAgents())
                {
                    RollBack(PlatformState.Ready);
                    return;
                }
                platform.SetState(PlatformState.Running,platformToken);
                console.WriteLineMessage("Platform Running");
            }
            else console.WriteError("Invalid Call, Cannot Run the platform. Platform is not in the ready state.");
        }//end platform - run
        /// <summary>
        /// Stop the platform. Passivate the user and core agents and persits them.
        /// The PlatformController must be Bound to the platform otherwise , the operation will fail.
        /// The Platform state will be Ready mode (the System will not be released)
        /// </summary>
        public void StopPlatform()
        {
            if(platform.State == PlatformState.Running)
            {
                console.WriteLineMessage("Platform is stopping..");
                platform.SetState(PlatformState.Stopping,platformToken);

                // Stop order is the reverse of the activation order: WCF server, then user agents,
                // then core agents. The step labels count down to mirror the start steps.
                if(wcfserver != null)
                {
                    console.WriteLineMessage("\t[Stopping] - 3 - Stopping WCFServer...");
                    wcfserver.stopServer();
                    // Clearing the field means a later ShutdownPlatform does not stop this server
                    // a second time.
                    wcfserver = null;
                }
                console.WriteLineMessage("\t[Stopping] - 2 - Stopping and Persisting User Agents...");
                platform.StopAndPersistUserAgents();
                console.WriteLineMessage("\t[Stopping] - 1 - Stopping and Persisting Core Agents...");
                platform.StopAndPersistCoreAgents();
                // Stopping ends in Ready, not Idle, so the modules stay loaded and RunPlatform can
                // be called again.
                platform.SetState(PlatformState.Ready,platformToken);
                console.WriteLineMessage("Platform Stopped [ready mode].");
            }
            else console.WriteError("Invalid Call, Cannot Stop the platform. Platform is not running.");
        }
        /// <summary>
        /// Restart the platform. This calls directly shutdown then start the platform. Platform
        /// platform must be in Ready mode to accept that call
        /// </summary>
        public void RestartPlatform()
        {
            // A restart from Running or Ready goes through a full shutdown to Idle. StartPlatform
            // then leaves the platform in Ready, not Running.
            if(platform.State == PlatformState.Running || platform.State == PlatformState.Ready)
            {
                ShutdownPlatform();
            }
            if(platform.State == PlatformState.Idle)
            {
                StartPlatform();
            }
            else
            {
                console.WriteLineMessage("Invalid call. Cannot Restart platform.");
            }
        }
        /// <summary>
        /// Unload all modules and release resources. If the platform is running, stop the platform.
        /// </summary>
        public void ShutdownPlatform()
        {
            if(platform.State == PlatformState.Running)
            {
                // StopPlatform leaves the platform in Ready, so the shutdown branch below is
                // entered next.
                StopPlatform();
            }
            if(platform.State == PlatformState.Ready)
            {
                bool bResult = false;
                platform.SetState(PlatformState.Closing,platformToken);

                console.WriteLineMessage("Platform is Shutting Down... ");
                // The server can still be set here when Ready was reached by a RollBack after the
                // WCF server had been started in RunPlatform.
                if(wcfserver != null)
                {
                    console.WriteLineMessage("\t[Shutting] - 4 - Stopping WCFServer...");
                     wcfserver.stopServer();
                }
               
                console.WriteLineMessage("\t[Shutting] - 3 - Unloading Additional Modules...");
                bResult = platform.UnloadAdditionalModules();
                
                console.WriteLineMessage("\t[Shutting] - 2 - Unloading Core Modules...");
                bResult = platform.UnloadCoreModules();

                console.WriteMessage("\t[Shutting] - 1 - Writing to Configuration File...");
                // IsFirstStart is set to false inside a BeginUpdate/EndUpdate pair and then
                // written to the configuration file, so the next start no longer counts as the
                // first.
                platform.Configuration.BeginUpdate();
                platform.Configuration.IsFirstStart = false;
                platform.Configuration.EndUpdate();
                if(platform.WriteToConfigurationFile())
                {
                    console.AppendMessage(".. [OK]");
                }
                else
                    console.AppendMessage(".. [ERROR]");
                console.WriteLineMessage("Platform shut down.");
                
                // Only a platform back in Idle is accepted by StartPlatform again.
                platform.SetState(PlatformState.Idle,platformToken);
            }
            else
            {
                console.WriteError("Invalid call!, Platform is not in the ready state");
            }
        }//end platform - shutdown
        /// <summary>
        /// Rollback the platform to the backState
        /// </summary>
        /// <param name="backState"></param>
        private void RollBack(PlatformState backState)
        {
            console.WriteLineMessage("Rolling Back action...");
            // Only the state is set back here. RollBack does not unload anything.
            platform.SetState(backState,platformToken);
            console.WriteLineMessage("Rollback done.");
        }

        #endregion BindTo Start Stop Run Restart Shutdown Platform
        #region IO / OutputBinding
        /// <summary>
        /// Bind the platform controller to an input command stream ( eg. System.Console.In )
        /// </summary>
        /// <param name="commandConsole"></param>
        public void BindToInput(TextReader commandConsole)
        {
            // An existing parser means a shell thread was started earlier. That thread is aborted
            // and cleared, because a Thread cannot be started twice and a new one is needed.
            if(cmdParser!=null)
            {
                shellThread.Abort();
                shellThread = null;
            }
            if(commandConsole != null)
            {
                
                cmdParser = new CommandParser(commandConsole);
                if(shellThread == null)
                {
                    bRunShell = true;
                    shellThread = new Thread(new ThreadStart(runShell));
                }
                shellThread.Start();
            }
        }
        /// <summary>
        /// Bind to output streams
        /// </summary>
        /// <param name="mainConsole"></param>
        /// <param name="errorConsole"></param>
        /// <param name="platformConsole"></param>
        public void BindToOutputs(TextWriter mainConsole, TextWriter errorConsole,  TextWriter platformConsole)
        {
            console.Error =  errorConsole;
            console.Main = mainConsole;
            // The platform writer is wrapped in a DefaultPlatformConsole before it becomes the
            // blackboard.
            console.BlackBoard = new DefaultPlatformConsole(platformConsole);
        }
        public void BindToOutputs(TextWriter mainConsole, TextWriter errorConsole, TextWriter warningConsole, TextWriter platformConsole)
        {
            console.Error = errorConsole;
            console.Main = mainConsole;
            console.Warning = warningConsole;
            console.BlackBoard = new DefaultPlatformConsole(platformConsole);
        }
        
		#endregion IO / OutputBinding
		#region Command Execution
		/// <summary>
		/// Run the shell. This methiod is run in a separate thread and acts as command dispatcher
		/// </summary>
		private void runShell()
		{
			//this is executed in its own thread
			while(bRunShell)
			{
				PlatformCommand cmd = cmdParser.NextCommand();
				// A null command from the parser ends the shell loop. That null is still handed to
				// PostCommand on this pass.
				bRunShell = cmd != null;
				PostCommand(cmd);
			}
		}
		/// <summary>
		/// Run the Command sender. process commands. This thread suspend if the queue is empty and resumes when 
		/// some commands are put into the queue. Commands are only executed when the state of the commands are valid
		/// and the shell and the PlatformController are in the the corresponding states.
		/// </summary>
		private void routeCommands()
		{
			while(bBound)
			{
			    while(!cmdQueue.IsEmpty)
				{
                    bool valid;
                    PlatformCommand cmd = null;
                                        
                    lock(cmdQueue)
                    {
					    // Dequeue runs under the same lock on cmdQueue that PostCommand takes for
					    // EnQueue.
					    cmd = cmdQueue.DeQueue();
                    }
					valid = checkCommand(cmd);
					if(valid)
					{
						// Commands run on the router thread with this controller as their context,
						// not on the shell thread that parsed them.
						cmd.Execute(this);
					}
					else console.WriteError("Command refused: not allowed while the platform is {0}", this.PlatformState);
				}
				// The router suspends itself once the queue is empty. PostCommand and UnBind
				// resume it, and the outer loop then re-checks bBound, which is how UnBind ends
				// this thread.
				cmdThread.Suspend();
			}
		}
		/// <summary>
		/// Check if the command is valid. 
		/// </summary>
		/// <param name="cmd">The command to be validated</param>
		/// <returns>True if the command can be executed; False otherwise</returns>
		private bool checkCommand(PlatformCommand cmd)
		{
			// The Transient bit marks in-between states. While the platform is in one, every
			// command is refused, and a command whose own state carries that bit is never
			// accepted.
			if( ((int)this.PlatformState & (int)PlatformState.Transient) >0)return false;
			if( ((int)cmd.State & (int)PlatformState.Transient) >0)return false;
			if( cmd.MatchExact)
			{
				return cmd.State == this.PlatformState;
			}
			else
			{
				// Without MatchExact, a command is allowed in its own state and in every state
				// with a higher numeric value, so the enum order defines which states count as
				// later.
				return ((int)cmd.State ) <= ( (int)this.PlatformState );
			}
		}

		
		/// <summary>
		/// Add the command to the queue of commands.
		/// </summary>
		/// <param name="cmd"></param>
		public void PostCommand(PlatformCommand cmd)
		{
			//can post commands only if there is a successfull bind.
			if((int)this.PlatformState > (int)PlatformState.Idle)
			{
				// cmdQueue stays null until BindToPlatform runs, so a post before binding is
				// dropped.
				if(cmdQueue != null)
				{
					lock(cmdQueue)
					{
						cmdQueue.EnQueue(cmd);
					}
					// The caller blocks here, polling every 10 ms, until the router has drained
					// the queue. On return the command has been dequeued, but it may still be
					// executing.
					while(!cmdQueue.IsEmpty)
					{
						// Resume is done under the same lock on cmdThread that UnBind uses, so the
						// two callers do not both test and resume the router at once.
						lock(cmdThread)
						{
							if(cmdThread.ThreadState == ThreadState.Suspended)
								cmdThread.Resume();
						}
						Thread.Sleep(10);
					}
				}
			}
		}


		#endregion Command Execution
		#region Other Services

        public System.Exception StartRemotingService(int port, bool bSecureChannel)
        {
            //check the port value
            if (port > 1024 && port < 65536)
            {
                try
                {
                    return new NotImplementedException("Remoting Service is not implemented");
                }
                catch (Exception rex)
                {
                    if (platformChannel != null)
                    {
                        StopRemotingService();
                    }
                    return rex;
                }
            }
            else
                return new Exception(string.Format("Port {0} is not valid. Must be between 1024 and 65536", port));

        }
        public System.Exception StopRemotingService()
        {
            //stop the remoting service and --DO NOT-- remove the remoting manager.
            try
			{
				//must also unregister the channel, not only the remoting service
				if (platformChannel != null) ChannelServices.UnregisterChannel(platformChannel);
				// Errors are returned, not thrown. A null return means success.
				return null;
			}
			catch(System.Runtime.Remoting.RemotingException rex)
			{
				return rex;
			}
			catch(System.Security.SecurityException sex)
			{
				return sex;
			}
		}
		#endregion Other Services
	}//end platform
}

#endregion AgentService Framework
