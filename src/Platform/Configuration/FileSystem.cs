/*
 * Builds and fills a platform directory tree from files in a running directory. The constructor
 * requires the running directory to exist. CreatePlatformBaseDirectory then sets the base path
 * that DefaultConfPath, the Create and Copy methods and DeletePlatformTree all build on, so it
 * must be called first. Copies read from the running directory, overwrite existing files and need
 * their target directories created beforehand.
 */
using System;
using System.IO;

namespace AgentService.Platform.Configuration {
    public class FileSystem {
        private string runningDir;
        protected string platformBaseDir;
        private string modulesDir = "modules";
        private string coreDir = "core";
        private string additionalDir = "additional";
        private string binDir = "bin";
        private string confDir = "conf";
        private string agentsDir = "agents";

        /// <summary>
        /// Null until the base directory is set; otherwise base/conf joined with the platform's
        /// default configuration file name.
        /// </summary>
        public string DefaultConfPath {
            get {
                if (platformBaseDir != null) {
                    string path = Path.Combine(platformBaseDir, confDir);
                    return Path.Combine(path, Platform.DefaultConfigurationFile);
                    
                }
                else
                    return null;
            }
        }

        public string RunningDir {
            get { return runningDir; }
        }

        public string PlatformBaseDir {
            get { return platformBaseDir; }
        }

        public FileSystem(string runningDir) {
            if (!Directory.Exists(runningDir)) {
                throw new ArgumentException("directory does not exists", "runningDir");
            }
            this.runningDir = runningDir;
        }

        /// <summary>
        /// Resolves a file name against the running directory, the source for every copy.
        /// </summary>
        public string GetPathFor(string file) {
            return Path.Combine(runningDir, file);
        }

        public void CopyAgentServiceCoreFile(string file, string relPath) {
            // Targets base/relPath/file, for instance base/lib/x.dll for file x.dll and relPath
            // lib.
            string to = Path.Combine(platformBaseDir, relPath);
            to = Path.Combine(to, file);
            File.Copy(GetPathFor(file), to, true);            
        }
        public void CopyAgentServiceCoreFile(string file) {
            string to = Path.Combine(platformBaseDir, file);
            File.Copy(GetPathFor(file), to, true);
        }

        public void CreatePlatformBaseDirectory(string path) {
            Directory.CreateDirectory(path);
            platformBaseDir = path;
        }

        /// <summary>
        /// Creates base/modules with core and additional subfolders, each holding bin and conf.
        /// </summary>
        public void CreateModulesDirectories() {
            Directory.CreateDirectory(Path.Combine(platformBaseDir, modulesDir));
            string core = Path.Combine(platformBaseDir, Path.Combine(modulesDir, coreDir));
            Directory.CreateDirectory(core);
            Directory.CreateDirectory(Path.Combine(core, binDir));
            Directory.CreateDirectory(Path.Combine(core, confDir));
            string additional = Path.Combine(platformBaseDir, Path.Combine(modulesDir, additionalDir));
            Directory.CreateDirectory(additional);
            Directory.CreateDirectory(Path.Combine(additional, binDir));
            Directory.CreateDirectory(Path.Combine(additional, confDir));
        }

        /// <summary>
        /// Creates base/agents and its conf subfolder.
        /// </summary>
        public void CreateAgentsDirectory() {
            string agents = Path.Combine(platformBaseDir, agentsDir);
            Directory.CreateDirectory(agents);
            Directory.CreateDirectory(Path.Combine(agents, confDir));
        }

        public void CreateConfigurationDirectory() {
            Directory.CreateDirectory(Path.Combine(platformBaseDir, confDir));
        }
        
        public void CopyModule(string moduleFile, string configFile, bool isCore) {
            // isCore chooses core or additional: CopyModule("m.dll", "m.cfg", true) copies to
            // base/modules/core/bin/m.dll and base/modules/core/conf/m.cfg.
            string modulesCategory = isCore ? coreDir : additionalDir;
            string modDir = Path.Combine(modulesDir, modulesCategory);
            string modPath = Path.Combine(platformBaseDir, modDir);
            string path = Path.Combine(modPath, binDir);
            path = Path.Combine(path, moduleFile);
            File.Copy(GetPathFor(moduleFile), path, true);
            // A null configFile copies only the module.
            if (configFile != null) {
                path = Path.Combine(modPath, confDir);
                path = Path.Combine(path, configFile);
                File.Copy(GetPathFor(configFile), path, true);
            }
        }

        public void DeletePlatformTree() {
            // Deletes recursively, and does nothing when no base directory was set or it is
            // already gone.
            if (platformBaseDir != null && Directory.Exists(platformBaseDir)) {
                Directory.Delete(platformBaseDir, true);
            }
        }
    }
}
