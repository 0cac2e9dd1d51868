/*
 * Drives whole platforms end to end through Installed and a PlatformController. The tests cover
 * assembly storage by platform state, agent creation and completion, suspend, wake-up and kill,
 * directory searches, ordering between behaviours, deregistration, lock contention and failed
 * moves. Agents from this test assembly report by writing tagged lines such as "[ticker] tick" to
 * the shared output. Because those agents run on their own threads, the tests count the lines and
 * poll with WaitUntil instead of asserting at once. PlatformOf gives direct access to the
 * platform's AMS and messaging module.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.Modules;
using AgentService.Platform.MTS;
using Xunit;

namespace AgentService.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// The number of times the text stands in the output, read while agents write to it
        /// </summary>
        static int Count(StringWriter output, string text)
        {
            string all;
            lock (output) all = output.ToString();
            // Each occurrence shrinks the text by text.Length, so the length difference divided by
            // it gives the count: for "tick tick" and "tick", 9 minus 1 is 8, and 8 divided by 4
            // is 2.
            return (all.Length - all.Replace(text, "").Length) / text.Length;
        }

        static void WaitUntil(Func<bool> condition)
        {
            // Tries up to 200 times, 25 ms apart, for about five seconds. The final check makes a
            // timeout fail the test instead of passing silently.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(25);
            Assert.True(condition());
        }

        static Platform.Platform PlatformOf(PlatformController controller)
        {
            // Reads the controller's private field by name through reflection. If that field is
            // renamed, GetField returns null and this line throws.
            return (Platform.Platform)typeof(PlatformController).GetField("platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        }

        [Fact]
        public void UploadedAssembliesAreListedAndOnlyChangedInTheReadyState()
        {
            using (Installed p = new Installed())
            {
                PlatformController controller = p.Bind(new SyncOutput());
                // StartPlatform without RunPlatform leaves the platform ready but not running, so
                // the upload must succeed. A null error means success.
                controller.StartPlatform();
                string assembly = Path.Combine(Installed.Home, "AgentService.Tests.dll");
                Assert.Null(controller.Modules.UpLoadAssembly(assembly, false));
                Assert.Contains(controller.Modules.GetStoredAssemblies(), a => a.Name == "AgentService.Tests");
                Assert.Contains(controller.Modules.GetStoredAgentTemplates(), t => t.FullTypeName == typeof(TickerAgent).FullName);
                Assert.Contains(controller.Modules.GetStoredBehaviours(), t => t.FullTypeName == typeof(TickingBehaviour).FullName);
                Assert.Contains(controller.Modules.GetStoredKnowledges(), t => t.FullTypeName == typeof(CounterKnowledge).FullName);
                Assert.Equal(4, controller.Modules.GetInstalledModules(false).Length);

                controller.RunPlatform();
                // While the platform runs, removal is refused with an error. After StopPlatform
                // the same call succeeds and the assembly's templates disappear.
                Assert.NotNull(controller.Modules.RemoveAssembly("AgentService.Tests.dll"));
                controller.StopPlatform();
                Assert.Null(controller.Modules.RemoveAssembly("AgentService.Tests.dll"));
                Assert.Empty(controller.Modules.GetStoredAgentTemplates());
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void AnAgentRunsItsBehaviourToItsEndAndLeavesTheWhitePages()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Run(output);
                AID aid = controller.Services.CreateAgent(typeof(CounterAgent).FullName, "counter", null, false);
                Assert.NotNull(aid);
                Assert.NotNull(controller.Services.SearchExactAgent("counter"));
                // A second agent with a taken name and an agent of an unknown type both make
                // CreateAgent return null.
                Assert.Null(controller.Services.CreateAgent(typeof(CounterAgent).FullName, "counter", null, false));
                Assert.Null(controller.Services.CreateAgent("No.Such.Agent", "nobody", null, false));

                controller.Services.ActivateAllAgents();
                controller.Services.WaitForAllAgents();
                // Once its behaviour ends, the counter has written its line exactly once, left the
                // white pages and written to its own log file under logs.
                Assert.Equal(1, Count(output, "[counter] counted 1"));
                Assert.Null(controller.Services.SearchExactAgent("counter"));
                Assert.Contains("counted", File.ReadAllText(Path.Combine(p.BaseDir, "logs", "counter@test.log")));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void SuspendedAgentsWakeUpAndKilledAgentsStop()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Run(output);
                AID ticker = controller.Services.CreateAgent(typeof(TickerAgent).FullName, "ticker", null, false);
                AID other = controller.Services.CreateAgent(typeof(TickerAgent).FullName, "other", null, false);
                controller.Services.ActivateAgent(ticker, other);
                WaitUntil(() => Count(output, "[ticker] tick") > 2);

                controller.Services.SuspendAgent(ticker);
                // A tick already under way when SuspendAgent returns may still be written, so one
                // extra tick is tolerated. The same slack applies after the kill.
                int suspended = Count(output, "[ticker] tick");
                Thread.Sleep(200);
                Assert.True(Count(output, "[ticker] tick") <= suspended + 1);

                // A fresh AID with the same name and platform finds the agent, since AIDs compare
                // on those two fields.
                Assert.True(controller.Services.WakeUpAgent(new AID("ticker", "test")));
                WaitUntil(() => Count(output, "[ticker] tick") > suspended + 3);

                controller.Services.KillAgent(new AID("ticker", "test"));
                Assert.Null(controller.Services.SearchExactAgent("ticker"));
                int killed = Count(output, "[ticker] tick");
                Thread.Sleep(200);
                Assert.True(Count(output, "[ticker] tick") <= killed + 1);

                // KillEmAll must empty the registry at once, and WaitForAllAgents then waits for
                // the killed agents to finish.
                controller.Services.KillEmAll();
                Assert.Empty(controller.Services.GetRegisteredAgents());
                controller.Services.WaitForAllAgents();
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void WhitePagesAreSearchedFromTheControllerAndFromABehaviour()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Run(output);
                AID counter1 = controller.Services.CreateAgent(typeof(CounterAgent).FullName, "counter1", null, false);
                controller.Services.CreateAgent(typeof(CounterAgent).FullName, "counter2", null, false);
                controller.Services.CreateAgent(typeof(SearcherAgent).FullName, "searcher", null, false);

                // The pattern matches counter1 and counter2 but not searcher, so two of the three
                // registered agents are found.
                Assert.Equal(2, controller.Services.SearchAgent("count.*").Length);
                Assert.Equal(counter1, controller.Services.SearchExactAgent("counter1").AID);
                Assert.Equal(counter1, controller.Services.GetAgentDescription(new AID("counter1", "test")).AID);
                Assert.Equal(3, controller.Services.GetRegisteredAgents().Length);

                controller.Services.ActivateAgent(new AID("searcher", "test"));
                // The searcher's behaviour runs the same searches from inside the platform and
                // reports its count and whether the exact search succeeded.
                WaitUntil(() => Count(output, "[searcher] found 2 counters, exact True") == 1);
                controller.ShutdownPlatform();
            }
        }
    
        [Fact]
        public void ABehaviourWaitsForTheTerminationOfAnother()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Run(output);
                controller.Services.CreateAgent(typeof(WaiterAgent).FullName, "waiter", null, false);
                controller.Services.ActivateAllAgents();
                controller.Services.WaitForAllAgents();
                // IndexOf returns -1 for a missing line, which fails each ordering check, so these
                // assertions prove both that each line is present and that it comes after "first
                // done".
                string all = output.ToString();
                Assert.True(all.IndexOf("[waiter] first done") > -1);
                Assert.True(all.IndexOf("[waiter] second after first") > all.IndexOf("[waiter] first done"));
                Assert.True(all.IndexOf("[waiter] third after sleepers") > all.IndexOf("[waiter] first done"));
                Assert.True(all.IndexOf("[waiter] fourth after sleepers") > all.IndexOf("[waiter] first done"));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void AnAgentDeregisteredToBeDestroyedStops()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Run(output);
                AID ticker = controller.Services.CreateAgent(typeof(TickerAgent).FullName, "ticker", null, false);
                controller.Services.ActivateAgent(ticker);
                WaitUntil(() => Count(output, "[ticker] tick") > 2);
                // Deregistering with destruction requested must stop the ticking as a kill does,
                // and no line may say the agent was not destroyed.
                Assert.True(PlatformOf(controller).ams.Deregister(ticker, true));
                int destroyed = Count(output, "[ticker] tick");
                Thread.Sleep(200);
                Assert.True(Count(output, "[ticker] tick") <= destroyed + 1);
                Assert.DoesNotContain("not destroyed", output.ToString());
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void SuspendingAnAgentWhileOthersDeregisterDoesNotDeadlock()
        {
            using (Installed p = new Installed())
            {
                PlatformController controller = p.Run(new SyncOutput());
                AMS ams = PlatformOf(controller).ams;
                AID advertiser = controller.Services.CreateAgent(typeof(AdvertiserAgent).FullName, "advertiser", null, false);
                controller.Services.ActivateAgent(advertiser);
                // The advertiser counts as registered once a search for its news service finds it.
                WaitUntil(() => controller.Services.SearchAgent(new Platform.DF.ServiceDescription { Type = "news" }).Length == 1);
                bool done = false;
                // One thread suspends and wakes the advertiser in a loop while the other creates
                // and deregisters 300 agents, so both contend for the AMS at once. Background
                // threads cannot keep a hung test process alive.
                Thread suspending = new Thread(() => { while (!done) { ams.Suspend(advertiser); ams.WakeUp(advertiser); } }) { IsBackground = true };
                Thread deregistering = new Thread(() =>
                {
                    for (int i = 0; i < 300; i++)
                        ams.Deregister(controller.Services.CreateAgent(typeof(CounterAgent).FullName, "counter" + i, null, false), false);
                    done = true;
                }) { IsBackground = true };
                suspending.Start();
                deregistering.Start();
                // A deadlock shows up as a join that times out. The deregistering thread gets 20
                // seconds, then the suspender gets 2 seconds to see done and leave its loop.
                Assert.True(deregistering.Join(20000) && suspending.Join(2000));
                controller.ShutdownPlatform();
            }
        }

        /// <summary>
        /// The ticket of the next transfer request the platform sends to the AMS of the platform "far"
        /// </summary>
        static int RequestedTicket(IMessagingModule messaging, AID far)
        {
            // Each pass drains every message queued for far and skips anything but transfer
            // requests. The sleep in the loop header runs between passes, giving about five
            // seconds in all.
            for (int i = 0; i < 200; i++, Thread.Sleep(25))
                for (AgentMessage m = messaging.ReceiveMessage(far); m != null; m = messaging.ReceiveMessage(far))
                    if ((TransferMessage)m.Body["transferMessage"] == TransferMessage.Request) return (int)m.Body["ticket"];
            throw new TimeoutException("no transfer request");
        }

        [Fact]
        public void AnAgentWhoseMoveFailsRunsAgainOnItsPlatform()
        {
            // SlowMobilityModule is loaded as an additional module, and the configuration is
            // edited to make the platform mobile before it runs.
            using (Installed p = new Installed(Installed.Modules + "<AdditionalModules><Module AssemblyName='AgentService.Tests.dll' " +
                "FullTypeName='AgentService.Tests.SlowMobilityModule' ConfigFile='mobility.conf' /></AdditionalModules>"))
            {
                File.WriteAllText(p.ConfPath, File.ReadAllText(p.ConfPath).Replace("Mobile=\"false\"", "Mobile=\"true\""));
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Run(output);
                Platform.Platform platform = PlatformOf(controller);
                AID ticker = controller.Services.CreateAgent(typeof(TickerAgent).FullName, "ticker", null, true);
                controller.Services.ActivateAgent(ticker);
                AID far = new AID(AID.AMS, "far");
                // A queue for far's AMS catches the transfer requests each move sends, so the test
                // can read them and play far's part.
                platform.Messaging.CreateAgentQueue(far);

                // far does not answer: the agent is created again here, active
                platform.ams.Move(ticker, "far", TimeSpan.FromMilliseconds(200), false);
                // Far never answers within 200 ms, so the move gives up and the agent is created
                // again here. That makes two creation lines in all, and ticking resumes.
                RequestedTicket(platform.Messaging, far);
                WaitUntil(() => Count(output, "Created agent [Name: ticker]") == 2);
                int ticks = Count(output, "[ticker] tick");
                WaitUntil(() => Count(output, "[ticker] tick") > ticks);
                Assert.True(controller.Services.SuspendAgent(ticker));
                Assert.True(controller.Services.WakeUpAgent(ticker));

                // far answers with a stale ticket, then accepts but the mobility module outlasts the timeout
                for (int stale = 1; stale >= 0; stale--)
                {
                    platform.ams.Move(ticker, "far", TimeSpan.FromMilliseconds(500), false);
                    MessageBody body = new MessageBody();
                    body.Add("transferMessage", TransferMessage.ResponseToARequest);
                    body.Add("value", true);
                    body.Add("timeout", TimeSpan.FromMilliseconds(500));
                    // With stale 1 the ticket is one past the requested one, so the answer is
                    // rejected: 3 creations and no move. With stale 0 the ticket matches and the
                    // module is invoked once but outlasts the 500 ms timeout: 4 creations and one
                    // move.
                    body.Add("ticket", RequestedTicket(platform.Messaging, far) + stale);
                    AgentMessage answer = new AgentMessage("", body, new AID[] { new AID(AID.AMS, "test") });
                    answer.Envelope.From = far;
                    platform.Messaging.SendMessage(answer);
                    WaitUntil(() => Count(output, "Created agent [Name: ticker]") == 4 - stale);
                    Assert.Equal(1 - stale, SlowMobilityModule.Moves);
                }
                controller.ShutdownPlatform();
            }
        }
    }
}
