/*
 * Drives PlatformController through its lifecycle on a folder prepared by Installed. Each test
 * binds a controller with p.Bind, or brings it up with p.Run, and steps it through Start, Run,
 * Stop, Restart, Shutdown or UnBind. It then checks PlatformState together with the lines written
 * to a SyncOutput. Several tests rewrite the XML at p.ConfPath between steps, so the next Bind, or
 * the next Platform built by Bound, reads the edited file. The first Bind on a fresh folder
 * installs the core modules and writes conf/install.rep; later binds on that folder find the
 * repository instead.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AgentService.Platform;
using AgentService.Platform.Configuration;
using Xunit;

namespace AgentService.Tests
{
    public class LifecycleTests
    {
        [Fact]
        public void FirstBindInstallsTheCoreModulesAndTheNextBindsTheRepository()
        {
            using (Installed p = new Installed())
            {
                // The first Bind on this folder installs, so its output holds the install messages
                // checked below.
                StringWriter first = new SyncOutput();
                PlatformController controller = p.Bind(first);
                Assert.Contains("Installing Core Modules...", first.ToString());
                // One type line per default module is written during install; Occurrences counts
                // the type prefix, so four modules give 4.
                Assert.Equal(4, Occurrences(first.ToString(), "type : AgentService.Platform.Modules.Default."));
                Assert.True(File.Exists(Path.Combine(p.BaseDir, "conf/install.rep")));
                // Starting and shutting down once means the second Bind runs against a folder that
                // has already been through a full start.
                controller.StartPlatform();
                controller.ShutdownPlatform();

                StringWriter second = new SyncOutput();
                // The second Bind finds install.rep and binds it instead of installing, and the
                // platform stays Idle until StartPlatform.
                Assert.Equal(PlatformState.Idle, p.Bind(second).PlatformState);
                Assert.Contains("Binding installation information repository..... [OK]", second.ToString());
            }
        }

        [Fact]
        public void StartLoadsTheFourModulesAndAMissingModuleTypeRollsBackToIdle()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Bind(output);
                controller.StartPlatform();
                Assert.Equal(PlatformState.Ready, controller.PlatformState);
                // These four are the default modules; each must report its own [OK] line during
                // start.
                foreach (string module in new[] { "DefaultStorage", "DefaultMessaging", "DefaultPersistence", "DefaultLogging" })
                    Assert.Contains(".. " + module + " [OK]", output.ToString());
                Assert.Contains("Platform ready.", output.ToString());
                controller.ShutdownPlatform();

                // Renaming the logging module's type to one that does not exist makes loading it
                // fail; the start must then roll back to Idle rather than leave the platform
                // Ready.
                File.WriteAllText(p.ConfPath, File.ReadAllText(p.ConfPath).Replace("Default.LoggingModule", "Default.NoSuchModule"));
                PlatformController broken = p.Bind(new SyncOutput());
                broken.StartPlatform();
                Assert.Equal(PlatformState.Idle, broken.PlatformState);
            }
        }

        [Fact]
        public void RunStopRunShutdownAndRestart()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Bind(output);
                controller.StartPlatform();
                controller.RunPlatform();
                Assert.Equal(PlatformState.Running, controller.PlatformState);
                Assert.Contains("Platform Running", output.ToString());

                // Stop from Running returns to Ready, not Idle, so RunPlatform can follow without
                // another Start.
                controller.StopPlatform();
                Assert.Equal(PlatformState.Ready, controller.PlatformState);
                Assert.Contains("Platform Stopped [ready mode].", output.ToString());

                controller.RunPlatform();
                Assert.Equal(PlatformState.Running, controller.PlatformState);

                controller.ShutdownPlatform();
                Assert.Equal(PlatformState.Idle, controller.PlatformState);
                Assert.Contains("Platform shut down.", output.ToString());
                // Reads the configuration back from disk: after a full run and shutdown,
                // IsFirstStart must be false in the saved file.
                Assert.False(new XmlManagerFactory().CreateConfigurationManager(p.ConfPath).Read().IsFirstStart);

                // Restart is called from Ready and must end in Ready again.
                controller.StartPlatform();
                controller.RestartPlatform();
                Assert.Equal(PlatformState.Ready, controller.PlatformState);
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void ANewControllerOnTheSameFolderResumesThePlatform()
        {
            using (Installed p = new Installed())
            {
                PlatformController first = p.Bind(new SyncOutput());
                first.StartPlatform();
                first.RunPlatform();
                first.ShutdownPlatform();

                // A second controller bound on the same folder skips installation and can start
                // and run straight away.
                PlatformController second = p.Bind(new SyncOutput());
                second.StartPlatform();
                second.RunPlatform();
                Assert.Equal(PlatformState.Running, second.PlatformState);
                second.ShutdownPlatform();
            }
        }

        [Fact]
        public void UnbindEndsTheCommandRouterWaitingForCommands()
        {
            using (Installed p = new Installed())
            {
                PlatformController controller = p.Bind(new SyncOutput());
                // The router thread is private, so it is read through reflection from the
                // cmdThread field; renaming that field breaks this test.
                Thread router = (Thread)typeof(PlatformController).GetField("cmdThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
                // Polls up to 200 × 10 ms = 2 s until the router reports Suspended, so UnBind
                // reaches it while it waits for commands; if it never suspends, the test goes on
                // after 2 s.
                for (int i = 0; i < 200 && router.ThreadState != ThreadState.Suspended; i++) Thread.Sleep(10);
                controller.UnBind();
                // Join returns false if the thread is still alive after 2000 ms, which fails the
                // test.
                Assert.True(router.Join(2000));
            }
        }

        [Fact]
        public void RunStopAndRunAgainReopensTheWcfServer()
        {
            using (Installed p = new Installed())
            {
                // Listening on port 0 makes the OS pick a free port; the listener is stopped at
                // once so the WCF server can take that port.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                listener.Stop();
                // Turns the WCF server on and swaps the configured "8383" for the free port; both
                // replacements depend on the exact attribute text in the file.
                File.WriteAllText(p.ConfPath, File.ReadAllText(p.ConfPath)
                    .Replace("\"System.WcfServer.Enable\" Value=\"false\"", "\"System.WcfServer.Enable\" Value=\"true\"").Replace("\"8383\"", "\"" + port + "\""));
                PlatformController controller = p.Bind(new SyncOutput());
                controller.StartPlatform();
                controller.RunPlatform();
                controller.StopPlatform();
                // Running again after Stop must reopen the server; the WSDL request below only
                // succeeds if it listens on the port.
                controller.RunPlatform();
                Assert.Equal(PlatformState.Running, controller.PlatformState);
                using (WebClient web = new WebClient())
                    Assert.Contains("wsdl", web.DownloadString("http://127.0.0.1:" + port + "/ASwpc/?wsdl"));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void RunCreatesTheFactoryTheConfigurationNames()
        {
            using (Installed p = new Installed())
            {
                // Inserts two properties as the first children of Properties, naming
                // ConfiguredFactory and the assembly file that holds it.
                File.WriteAllText(p.ConfPath, File.ReadAllText(p.ConfPath).Replace("<Properties>", "<Properties>" +
                    "<Property Key=\"system.factory.typename\" Value=\"AgentService.Tests.ConfiguredFactory\" /><Property Key=\"system.factory.assembly\" Value=\"AgentService.Tests.dll\" />"));
                PlatformController controller = p.Run(new SyncOutput());
                Assert.Equal(PlatformState.Running, controller.PlatformState);
                // Created must be 1: Run made the factory the configuration names, and made it
                // once.
                Assert.Equal(1, ConfiguredFactory.Created);
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void UninstallGivesAModuleItsInstallationInfoAndRefusesAModuleTypeThatIsGone()
        {
            // Installs the default modules plus one additional module, RecordingModule from the
            // test assembly, with its own config file.
            using (Installed p = new Installed(Installed.Modules + "<AdditionalModules><Module AssemblyName='AgentService.Tests.dll' " +
                "FullTypeName='AgentService.Tests.RecordingModule' ConfigFile='recording.conf' /></AdditionalModules>"))
            {
                PlatformController controller = p.Bind(new SyncOutput());
                controller.StartPlatform();
                controller.ShutdownPlatform();
                // The configuration after one start and shutdown is kept so it can be restored
                // after the failing uninstall.
                string conf = File.ReadAllText(p.ConfPath);

                // With the module's type renamed to one that does not exist, UninstallModule must
                // refuse and return false.
                File.WriteAllText(p.ConfPath, conf.Replace("Tests.RecordingModule", "Tests.NoSuchModule"));
                Assert.False(Bound(p).UninstallModule("AgentService.Tests.NoSuchModule", false));
                // Restores the real configuration; Bound then builds a new Platform that reads it
                // again.
                File.WriteAllText(p.ConfPath, conf);
                Assert.True(Bound(p).UninstallModule(typeof(RecordingModule).FullName, false));
                // Uninstalled is no longer null, so the module received its installation info, and
                // its entry has been taken out of the configuration file.
                Assert.NotNull(RecordingModule.Uninstalled);
                Assert.DoesNotContain("RecordingModule", File.ReadAllText(p.ConfPath));
            }
        }

        /// <summary>
        /// Builds a Platform directly, without a controller, over the fixture's folder; each call
        /// reads the configuration file as it is on disk at that moment, which is why it is called
        /// after each edit.
        /// </summary>
        static Platform.Platform Bound(Installed p)
        {
            int token;
            StringWriter output = new SyncOutput();
            return new Platform.Platform(Platform.Platform.ConfDir + Platform.Platform.DefaultConfigurationFile, new XmlManagerFactory(),
                new PlatformConsole(output, output, TextReader.Null), new FileSystem(p.BaseDir), out token);
        }

        static int Occurrences(string text, string part)
        {
            // Each removed match shortens the text by part.Length, so the difference divided by
            // that length counts non-overlapping matches: "abab" with "ab" gives (4 - 0) / 2 = 2.
            // part must not be empty, since its length is the divisor.
            return (text.Length - text.Replace(part, "").Length) / part.Length;
        }
    }
}
