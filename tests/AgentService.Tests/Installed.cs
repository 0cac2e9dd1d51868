/*
 * A test fixture that installs a platform into its own fresh temporary folder through the XML
 * installer, taking source files from beside the test assembly. Install success and messages are
 * kept rather than thrown, so tests can check failures. Bind and Run create controllers over the
 * installed tree, and Dispose deletes the whole folder. SyncOutput wraps a StringWriter so that
 * agent threads and the test can share it.
 */
using System;
using System.IO;
using AgentService.Platform;
using AgentService.Platform.Configuration;

namespace AgentService.Tests
{
    /// <summary>
    /// A platform installed by the XML installer into a temp folder, from the files beside the tests
    /// </summary>
    public class Installed : IDisposable
    {
        /// <summary>
        /// Module elements spliced into the install XML with single-quoted attributes. InstallTests
        /// edits this text with Replace, so its exact substrings matter.
        /// </summary>
        public const string Modules = @"
  <Storage AssemblyName='AgentService.dll' FullTypeName='AgentService.Platform.Modules.Default.StorageModule' ConfigFile='storage.conf' />
  <Persistence AssemblyName='AgentService.dll' FullTypeName='AgentService.Platform.Modules.Default.PersistenceModule' ConfigFile='persistence.conf' />
  <Messaging AssemblyName='AgentService.dll' FullTypeName='AgentService.Platform.Modules.Default.MessagingModule' ConfigFile='messaging.conf' />
  <Logging AssemblyName='AgentService.dll' FullTypeName='AgentService.Platform.Modules.Default.LoggingModule' ConfigFile='logging.conf' />";

        /// <summary>
        /// Turns the assembly's CodeBase URI into a local path and keeps its directory. This is
        /// where the installer and uploads find the platform files and the tests' dll.
        /// </summary>
        public static readonly string Home = Path.GetDirectoryName(new Uri(typeof(Installed).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// The GUID "N" format gives 32 hex digits without hyphens, so each instance gets its own
        /// folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "as-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseDir;
        public readonly StringWriter Output = new SyncOutput();
        public bool Result;

        public Installed() : this(Modules) { }

        /// <summary>
        /// Only Folder is created here. BaseDir is a subfolder that the installer creates, so the
        /// rollback test can check that it is absent.
        /// </summary>
        public Installed(string modules)
        {
            Directory.CreateDirectory(Folder);
            BaseDir = Path.Combine(Folder, "platform");
            string installFile = Path.Combine(Folder, "install.xml");
            File.WriteAllText(installFile, "<Installation BaseDir='" + BaseDir + "'><Platform Name='test' />" + modules + "</Installation>");
            // The FileSystem is rooted at Home, where the installer reads its source files.
            PlatformController installer = new PlatformController(Output, Output, TextReader.Null, new FileSystem(Home));
            Result = installer.InstallPlatform(installFile, new XmlManagerFactory());
        }

        /// <summary>
        /// The same relative configuration path that Bind passes, placed under BaseDir.
        /// </summary>
        public string ConfPath { get { return Path.Combine(BaseDir, Platform.Platform.ConfDir + Platform.Platform.DefaultConfigurationFile); } }

        /// <summary>
        /// A controller bound to the platform, as asdrv binds it from the platform's folder
        /// </summary>
        public PlatformController Bind(TextWriter output)
        {
            // Rooted at BaseDir, so the relative configuration path resolves inside the
            // installation.
            PlatformController controller = new PlatformController(output, output, TextReader.Null, new FileSystem(BaseDir));
            controller.BindToPlatform(Platform.Platform.ConfDir + Platform.Platform.DefaultConfigurationFile, new XmlManagerFactory());
            return controller;
        }

        /// <summary>
        /// A controller running the platform, with the tests' own agents uploaded
        /// </summary>
        public PlatformController Run(TextWriter output)
        {
            PlatformController controller = Bind(output);
            controller.StartPlatform();
            // The tests' assembly is uploaded after StartPlatform and before RunPlatform, so tests
            // can create their agents by type name once the platform runs.
            controller.Modules.UpLoadAssembly(Path.Combine(Home, "AgentService.Tests.dll"), true);
            controller.RunPlatform();
            return controller;
        }

        public void Dispose()
        {
            // Only IOException is swallowed, for example a folder still in use. Other exceptions
            // still fail the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}

namespace AgentService.Tests
{
    /// <summary>
    /// The output of a platform, written by its agents' threads while the test reads it
    /// </summary>
    public class SyncOutput : StringWriter
    {
        /// <summary>
        /// Each override locks on the writer itself, the same lock ToString takes, so a snapshot
        /// never interleaves with a write in progress.
        /// </summary>
        public override void Write(char value) { lock (this) base.Write(value); }
        public override void Write(string value) { lock (this) base.Write(value); }
        public override void Write(char[] buffer, int index, int count) { lock (this) base.Write(buffer, index, count); }
        public override string ToString() { lock (this) return base.ToString(); }
    }
}
