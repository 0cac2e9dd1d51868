/*
 * Tests installation, rollback, a failed uninstall and binding, mostly through the Installed
 * fixture, which installs in its constructor. The first test checks the created tree and copied
 * files, then reads the configuration back through XmlManagerFactory. The other tests break the
 * install file, the uninstall input or the configuration, and check the messages and states that
 * result.
 */
using System.IO;
using AgentService.Platform;
using AgentService.Platform.Configuration;
using Xunit;

namespace AgentService.Tests
{
    public class InstallTests
    {
        [Fact]
        public void InstallCreatesTheTreeAndAConfigurationThatReadsBack()
        {
            using (Installed p = new Installed())
            {
                // The install output serves as the failure message, so a failed run shows why.
                Assert.True(p.Result, p.Output.ToString());
                Assert.Contains("Installation Successful", p.Output.ToString());
                foreach (string dir in new[] { "modules/core/bin", "modules/core/conf", "modules/additional/bin", "modules/additional/conf", "agents/conf" })
                    Assert.True(Directory.Exists(Path.Combine(p.BaseDir, dir)), dir);
                // The assemblies are expected to be copied from the test folder into the base
                // directory, and AgentService.dll is also expected in modules/core/bin.
                foreach (string file in new[] { "AgentServiceInterface.dll", "AgentService.dll", "xmlconf.dll", "utilities.dll", "CompactFormatterPlus.dll", "ADOHelper.dll", "ISerial.dll", "asdrv.exe", "modules/core/bin/AgentService.dll" })
                    Assert.True(File.Exists(Path.Combine(p.BaseDir, file)), file);

                Configuration conf = new XmlManagerFactory().CreateConfigurationManager(p.ConfPath).Read();
                Assert.False(conf.HasErrors, conf.ErrorMessage);
                // A fresh install reads back as a first start.
                Assert.True(conf.IsFirstStart);
                Assert.Equal("test", conf.PlatformDescription.Name);
                Assert.Equal(p.BaseDir, conf.BaseDirPath);
                // These module values come straight from the attributes in Installed.Modules.
                Assert.Equal("AgentService.Platform.Modules.Default.MessagingModule", conf.MessagingModule.FullTypeName);
                Assert.Equal("messaging.conf", conf.MessagingModule.ConfigFile);
                Assert.Equal("AgentService.dll", conf.StorageModule.AssemblyName);
                // The WcfServer properties are present even though the install file sets none.
                Assert.Equal("false", conf.Properties["System.WcfServer.Enable"]);
                Assert.Equal("127.0.0.1", conf.Properties["System.WcfServer.IP"]);
                Assert.True(conf.Properties.ContainsKey("System.WcfServer.CheckTime"));
            }
        }

        [Fact]
        public void InstallNamingAMissingModuleAssemblyRollsBack()
        {
            // Drops the logging ConfigFile and points the logging module at Missing.dll. The
            // install must fail and leave no base directory behind.
            using (Installed p = new Installed(Installed.Modules.Replace("ConfigFile='logging.conf'", "").Replace("AgentService.dll' FullTypeName='AgentService.Platform.Modules.Default.LoggingModule", "Missing.dll' FullTypeName='Missing")))
            {
                Assert.False(p.Result);
                Assert.Contains("Installation failed", p.Output.ToString());
                Assert.False(Directory.Exists(p.BaseDir));
            }
        }

        [Fact]
        public void UninstallOfAnUnreadableFileIsAborted()
        {
            StringWriter output = new SyncOutput();
            // The controller is rooted at the test folder, with no install file there. Uninstall
            // returns false for the missing path.
            PlatformController controller = new PlatformController(output, output, TextReader.Null, new FileSystem(Installed.Home));
            Assert.False(controller.Uninstall(Path.Combine(Installed.Home, "no-such-install.xml"), new XmlManagerFactory()));
            Assert.Contains("Uninstall aborted", output.ToString());
        }

        [Fact]
        public void BindReadsTheConfigurationAndABrokenOneLeavesThePlatformNotReady()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                p.Bind(output);
                Assert.Contains("Reading configuration file..... [OK]", output.ToString());

                // An unclosed root element makes the configuration unreadable, so binding ends in
                // the ERROR state.
                File.WriteAllText(p.ConfPath, "<PlatformConfiguration>");
                output = new SyncOutput();
                PlatformController broken = p.Bind(output);
                Assert.Equal(PlatformState.ERROR, broken.PlatformState);
                Assert.Contains("Platform not ready", output.ToString());
            }
        }
    }
}
