/*
 * Drives a batch run of the platform from a setup object that subclasses build in ReadSetup. Run
 * with a config file stores the file name, reads the setup, then calls Run with the controller.
 * That overload starts the platform, uploads the listed assemblies, runs the platform, creates the
 * listed agents and calls Execute, stopping with a console error at the first failure. Every path
 * ends by waiting for Return and shutting the platform down.
 */
using System;
using AgentService.Platform.Configuration;
using System.IO;
using AgentService.Platform.Modules;
using AgentService.Platform.AMS;

namespace AgentService.Platform {
    public abstract class BatchBase : IPlatformBatch {
        protected string conf;
        protected BatchSetupData setup;
        protected IPlatformController controller;

        protected abstract BatchSetupData ReadSetup();

        public void Run(PlatformController controller, string configFile) {
            conf = configFile;
            // ReadSetup runs after conf is set so it can read the file name; the other Run
            // overload reads setup.WaitToStart at once, so setup must be set before it is called.
            setup = ReadSetup();
            Run(controller);
        }

        public void Run(PlatformController controller) {
            // The field is set first because CreateAgents and Execute use it rather than the
            // parameter.
            this.controller = controller;

            if (setup.WaitToStart) {
                controller.Console.Main.WriteLine("[Batch] - Press [Return] to start...");
                controller.Console.Input.ReadLine();
            } else {
                controller.Console.Main.WriteLine("[Batch] - Invoking platform start...");
            }

            #region Running Platform batch
            //Configurates the services running platform
            controller.StartPlatform();
            if (controller.PlatformState == PlatformState.Startup) {
                //Uploading assemblies
                IModuleError err=null;
                // Assemblies upload in list order and the loop stops at the first error, so later
                // ones are skipped and err describes the failing one.
                foreach (AssemblySetupData asm in setup.Assemblies) {
                    err = controller.Modules.UpLoadAssembly(asm.Path, asm.Overwrite);
                    if (err != null) {
                        break;
                    }
                }
                if (err == null) {
                    //Running platform services
                    controller.RunPlatform();
                    //Creating agents
                    if (controller.PlatformState == PlatformState.Running) {
                        bool creationOk = CreateAgents();                        
                        if (creationOk) {
                            Execute();
                        } else {
                            controller.Console.Error.WriteLine("Some error occurred while creating agents");
                        }
                    } else {
                        controller.Console.Error.WriteLine("Some error occurred during platform activation.");
                    }
                } else {
                    controller.Console.Error.WriteLine("Some error occurred when uploading the assembly: {0} - Details: {1}",
                            err.Description, err.Exception != null ? err.Exception.Message : "no details");
                }
            } else {
                controller.Console.Error.WriteLine("Could not start platform");
            }
            #endregion
            controller.Console.Main.WriteLine("[Batch] - Press [Return] to shut down..");
            controller.Console.Input.ReadLine();
            //Turnig off platform
            controller.ShutdownPlatform();
        }

        public virtual bool CreateAgents() {
            bool bOk = true;
            if (setup != null) {

                AID aid;
                foreach (AgentSetupData ags in setup.Agents) {
                    aid = null;
                    // Three overloads: with a domain but no domain name the bool flag is passed,
                    // with a name the name is passed, otherwise no domain argument is given.
                    if (ags.UseDomain) {
                        if (string.IsNullOrEmpty(ags.DomainName)) {
                            aid = controller.Services.CreateAgent(ags.FullTypeName, ags.Name, ags.ConfigFile, ags.Persist, ags.UseDomain);
                        } else {
                            aid = controller.Services.CreateAgent(ags.FullTypeName, ags.Name, ags.ConfigFile, ags.Persist, ags.DomainName);
                        }
                    } else {
                        aid = controller.Services.CreateAgent(ags.FullTypeName, ags.Name, ags.ConfigFile, ags.Persist);
                    }
                    // A null AID counts as failure and stops creating the remaining agents; with
                    // no setup the method returns true.
                    if (aid == null) {
                        bOk = false;
                        break;
                    }
                }
            }
            return bOk;
        }

        public virtual void Execute() {
            // Activates all agents and then waits on them; subclasses can override this step.
            controller.Services.ActivateAllAgents();
            controller.Services.WaitForAllAgents();
        }
    }
}
