/*
 * Tests that drive a platform controller through an XML batch file and through the text shell.
 * Batch writes a batch file into the fixture's temporary folder, and XmlBatch.Run consumes it with
 * a controller freshly bound by Installed.Bind. The shell test instead takes a running platform
 * from Installed.Run, feeds it a scripted command list through BindToInput, and polls until the
 * platform is Idle. Every test reads a SyncOutput, because agent threads write to it while the
 * test reads it.
 */
using System.IO;
using System.Threading;
using AgentService.Platform;
using AgentService.Platform.Configuration;
using Xunit;

namespace AgentService.Tests
{
    public class BatchAndShellTests
    {
        /// <summary>
        /// Builds the batch XML by concatenation, inserting the assembly path and type names as
        /// given, with Overwrite set to true. Agents are named by position, so two types give
        /// agent0 and agent1.
        /// </summary>
        static string Batch(Installed p, string assembly, params string[] agentTypes)
        {
            string agents = "";
            for (int i = 0; i < agentTypes.Length; i++)
                agents += "<AgentSetupData><Name>agent" + i + "</Name><FullTypeName>" + agentTypes[i] + "</FullTypeName></AgentSetupData>";
            // Each call uses the same file name, so a second Batch call in one test overwrites the
            // first file. The file lives under p.Folder, so disposing the fixture removes it.
            string file = Path.Combine(p.Folder, "test.batch.xml");
            File.WriteAllText(file, "<Batch><Assemblies><AssemblySetupData><Path>" + assembly + "</Path><Overwrite>true</Overwrite>"
                + "</AssemblySetupData></Assemblies><Agents>" + agents + "</Agents></Batch>");
            return file;
        }

        [Fact]
        public void ABatchUploadsRunsItsAgentsToTheirEndAndShutsDown()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Bind(output);
                // The tests' own assembly is loaded from Installed.Home, the folder beside the
                // test binary. The assertions follow at once with no waiting, so the test expects
                // Run to return only after both agents have ended and the platform has shut down.
                new XmlBatch().Run(controller, Batch(p, Path.Combine(Installed.Home, "AgentService.Tests.dll"), typeof(CounterAgent).FullName, typeof(CounterAgent).FullName));
                Assert.Contains("[agent0] counted 1", output.ToString());
                Assert.Contains("[agent1] counted 1", output.ToString());
                Assert.Contains("Platform shut down.", output.ToString());
                Assert.Equal(PlatformState.Idle, controller.PlatformState);
            }
        }

        [Fact]
        public void ABatchWithAMissingAssemblyOrAnUnknownAgentTypeSaysSoAndShutsDown()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Bind(output);
                // A bare relative name that does not exist is used to drive the assembly upload
                // into failure.
                new XmlBatch().Run(controller, Batch(p, "NoSuch.dll", typeof(CounterAgent).FullName));
                Assert.Contains("Some error occurred when uploading the assembly", output.ToString());
                Assert.Equal(PlatformState.Idle, controller.PlatformState);

                // A new writer and a newly bound controller keep the first case's error text out
                // of the second case's output.
                output = new SyncOutput();
                controller = p.Bind(output);
                new XmlBatch().Run(controller, Batch(p, Path.Combine(Installed.Home, "AgentService.Tests.dll"), "No.Such.Agent"));
                Assert.Contains("Some error occurred while creating agents", output.ToString());
                Assert.Equal(PlatformState.Idle, controller.PlatformState);
            }
        }

        [Fact]
        public void TheShellRunsCommandsRefusesUnknownOnesAndThoseOfAnotherStateAndShutsDownAtTheEnd()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                // Run has already uploaded the tests' assembly, so the shell can create
                // TickerAgent by its full type name.
                PlatformController controller = p.Run(output);
                // The script mixes valid commands with an unknown verb ("fly"), a create with one
                // argument, and commands given after stop while the platform is Ready. The
                // assertions expect a refusal in that state and a later list reporting 0 agents
                // once the ticker has been killed.
                controller.BindToInput(new StringReader(string.Join("\n",
                    "create " + typeof(TickerAgent).FullName + " ticker",
                    "list",
                    "fly away",
                    "create onlyonearg",
                    "activate ticker",
                    "kill ticker",
                    "stop",
                    "list",
                    "run",
                    "list")));
                // Polls at most 400 times at 25 ms, about 10 seconds, for the end of input to shut
                // the platform down. A timeout does not fail the test here; the Idle assertion
                // below does.
                for (int i = 0; i < 400 && controller.PlatformState != PlatformState.Idle; i++) Thread.Sleep(25);

                string all = output.ToString();
                Assert.Contains("Agent ticker@test created", all);
                // A listing names each agent on its own line before the count. Carriage returns
                // are removed so the check also holds with Windows line endings.
                Assert.Contains("ticker@test\n1 agents", all.Replace("\r", ""));
                Assert.Contains("Unknown command: fly", all);
                Assert.Contains("Wrong arguments for create", all);
                Assert.Contains("[ticker] tick", all);
                Assert.Contains("Command refused: not allowed while the platform is Ready", all);
                Assert.Contains("0 agents", all);
                Assert.Equal(PlatformState.Idle, controller.PlatformState);
                // Trailing whitespace is trimmed, so the shutdown message must be the last text
                // written to the output.
                Assert.EndsWith("Platform shut down.", all.TrimEnd());
            }
        }
    }
}
