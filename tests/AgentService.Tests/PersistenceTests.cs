/*
 * Checks that a strongly persistent counter agent and the yellow pages registrations outlast
 * stopping and running a platform again, and a full shutdown followed by binding the installation
 * again. StartPersistentCounter creates the persistent agent "keeper" and the non-persistent
 * "ticker", then waits until keeper has counted at least to 3. The tests then read keeper's last
 * count from the output, restart, and expect the next line to be that count plus one. This shows
 * the count went on from its stored value instead of starting again from 0.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.DF;
using AgentService.Platform.MTS;
using Xunit;

namespace AgentService.Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// The last count the agent wrote
        /// </summary>
        static int LastCount(SyncOutput output, string agent)
        {
            // Reads every "[agent] count N" line written so far. For output "[keeper] count
            // 1\n[keeper] count 2" with agent "keeper" it returns 2.
            MatchCollection counts = Regex.Matches(output.ToString(), @"\[" + agent + @"\] count (\d+)");
            // With no matching line yet the result is 0.
            return counts.Count == 0 ? 0 : int.Parse(counts[counts.Count - 1].Groups[1].Value);
        }

        static void WaitUntil(Func<bool> condition)
        {
            // Checks at most 400 times, 25 ms apart, which is about 10 s.
            for (int i = 0; i < 400 && !condition(); i++) Thread.Sleep(25);
            // The condition is checked once more, so if it only became true during the last sleep
            // the test still passes; a timeout fails the test here.
            Assert.True(condition());
        }

        static void Send(PlatformController controller, string to, string text)
        {
            MessageBody body = new MessageBody();
            body.Add("text", text);
            // The sender client is named after the text, e.g. "client-hello", so each message
            // comes from a client of its own.
            controller.Services.GetMsgClient("client-" + text).SendMessage(new AgentMessage("", body, new AID(to, "test")));
        }

        static PlatformController StartPersistentCounter(Installed p, SyncOutput output)
        {
            PlatformController controller = p.Run(output);
            // Only keeper is created with the fourth argument true, and after the restart the
            // first test expects keeper to be found and ticker not.
            controller.Services.CreateAgent(typeof(PersistentCounterAgent).FullName, "keeper", null, true);
            controller.Services.CreateAgent(typeof(TickerAgent).FullName, "ticker", null, false);
            controller.Services.ActivateAllAgents();
            // Waiting for three counts means the knowledge has been updated several times before
            // the platform is stopped.
            WaitUntil(() => LastCount(output, "keeper") >= 3);
            return controller;
        }

        [Fact]
        public void APersistentAgentResumesItsKnowledgeAndBehavioursAfterStopAndRun()
        {
            using (Installed p = new Installed())
            {
                SyncOutput output = new SyncOutput();
                PlatformController controller = StartPersistentCounter(p, output);
                controller.StopPlatform();
                // Read after StopPlatform, so no later count line can be written while the value
                // is taken.
                int stoppedAt = LastCount(output, "keeper");

                controller.RunPlatform();
                Assert.NotNull(controller.Services.SearchExactAgent("keeper"));
                Assert.Null(controller.Services.SearchExactAgent("ticker"));
                // The trailing newline stops, e.g., "count 4" from matching the line "count 41".
                WaitUntil(() => output.ToString().Contains("[keeper] count " + (stoppedAt + 1) + "\n"));
                Send(controller, "keeper", "hello");
                WaitUntil(() => output.ToString().Contains("[keeper] got hello"));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void APersistentAgentComesBackInANewProcess()
        {
            using (Installed p = new Installed())
            {
                SyncOutput output = new SyncOutput();
                // The first controller is shut down completely before the installation is bound
                // again.
                StartPersistentCounter(p, output).ShutdownPlatform();
                int stoppedAt = LastCount(output, "keeper");

                // A fresh output keeps the first run's count lines from satisfying the wait below.
                SyncOutput second = new SyncOutput();
                // The second controller needs Bind, then StartPlatform, then RunPlatform before
                // its agents count again.
                PlatformController controller = p.Bind(second);
                controller.StartPlatform();
                controller.RunPlatform();
                WaitUntil(() => second.ToString().Contains("[keeper] count " + (stoppedAt + 1) + "\n"));
                Send(controller, "keeper", "again");
                WaitUntil(() => second.ToString().Contains("[keeper] got again"));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void TheYellowPagesSurviveStopAndRun()
        {
            using (Installed p = new Installed())
            {
                PlatformController controller = p.Run(new SyncOutput());
                DFAgentDescription description = new DFAgentDescription { Aid = new AID("shop", "test") };
                description.Services.Add(new ServiceDescription { Name = "shop", Type = "selling" });
                controller.Services.Register(description);
                controller.StopPlatform();
                controller.RunPlatform();
                // The registration made before the stop is found again by its service type alone.
                Assert.Equal("shop", controller.Services.SearchAgent(new ServiceDescription { Type = "selling" })[0].Aid.Name);
                controller.ShutdownPlatform();
            }
        }
    }
}
