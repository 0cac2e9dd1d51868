/*
 * Runs whole platforms through Installed and checks message delivery between the agents defined
 * with these tests. Run sets the messaging module's ImprovedClient option, so the theories run the
 * same agents with both clients. WaitFor polls the shared output until an agent's line appears,
 * since agents finish at their own pace. Agents are created by type name, activated together, and
 * judged by the lines they write, apart from the outside-client test, which also calls the
 * services directly.
 */
using System.IO;
using System.Threading;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using Xunit;

namespace AgentService.Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// A platform whose agents get the messaging module's client, or the DefaultMsgClient
        /// </summary>
        static PlatformController Run(Installed p, StringWriter output, bool improvedClient)
        {
            // The first bind on a fresh folder installs the core modules, so it comes before the
            // edit of their messaging.conf; p.Run then binds again and reads the edited file.
            p.Bind(new SyncOutput());
            string conf = Path.Combine(p.BaseDir, "modules/core/conf/messaging.conf");
            // bool.ToString gives True or False, so it is lowered to match the file: false writes
            // "ImprovedClient false". If the file lacks "ImprovedClient true", nothing changes.
            File.WriteAllText(conf, File.ReadAllText(conf).Replace("ImprovedClient true", "ImprovedClient " + improvedClient.ToString().ToLower()));
            return p.Run(output);
        }

        static void WaitFor(StringWriter output, string text)
        {
            // Polls up to 400 × 25 ms = 10 s, then asserts, so a line that never appears fails the
            // test.
            for (int i = 0; i < 400 && !output.ToString().Contains(text); i++) Thread.Sleep(25);
            Assert.Contains(text, output.ToString());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnAgentReceivesTheMessagesOfAnother(bool improvedClient)
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = Run(p, output, improvedClient);
                // The names must be those the behaviours address, such as "receiver" for
                // SenderAgent.
                controller.Services.CreateAgent(typeof(ReceiverAgent).FullName, "receiver", null, false);
                controller.Services.CreateAgent(typeof(SenderAgent).FullName, "sender", null, false);
                controller.Services.CreateAgent(typeof(BlockerAgent).FullName, "blocker", null, false);
                controller.Services.ActivateAllAgents();
                // Waits for the blocker's line first, then for all agents to end, before reading
                // the other lines.
                WaitFor(output, "[blocker] woken by blocker");
                controller.Services.WaitForAllAgents();
                Assert.Contains("[sender] to nobody: False", output.ToString());
                Assert.Contains("[receiver] waited first, peeked first, removed True, received second from sender, left False", output.ToString());
                Assert.Contains("[blocker] looked while blocked: False", output.ToString());
                controller.ShutdownPlatform();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AConversationIsAcceptedCarriesMessagesAndClosesAndTheDefaultTemplateRejects(bool improvedClient)
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = Run(p, output, improvedClient);
                controller.Services.CreateAgent(typeof(AcceptorAgent).FullName, "acceptor", null, false);
                controller.Services.CreateAgent(typeof(RejecterAgent).FullName, "rejecter", null, false);
                controller.Services.CreateAgent(typeof(OpenerAgent).FullName, "opener", null, false);
                controller.Services.ActivateAllAgents();
                // Each line comes from a different step of the exchange and the agents run
                // concurrently, so each one is awaited.
                WaitFor(output, "[acceptor] served ping to opener, then closed");
                WaitFor(output, "[opener] accepted True, answer pong");
                WaitFor(output, "[opener] unknown ontology denied 1");
                WaitFor(output, "[opener] waiting on the refused one ended True");
                WaitFor(output, "[opener] acknowledged False, rejected True");
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void AnOutsideClientTalksToAnAgentAndTheQueuesCanBeFilteredAndCleared()
        {
            using (Installed p = new Installed())
            {
                StringWriter output = new SyncOutput();
                PlatformController controller = p.Run(output);
                controller.Services.CreateAgent(typeof(ReceiverAgent).FullName, "receiver", null, false);
                // An agent that exists gets no client from GetMsgClient; a name with no agent,
                // like outside, gets one.
                Assert.Null(controller.Services.GetMsgClient("receiver"));
                IMsgService client = controller.Services.GetMsgClient("outside");
                AID receiver = new AID("receiver", "test");
                foreach (string text in new[] { "first", "second" })
                {
                    MessageBody body = new MessageBody();
                    body.Add("text", text);
                    // Both messages reach receiver's queue before it is activated.
                    Assert.True(client.SendMessage(new AgentMessage("", body, receiver)));
                }
                // The no-conversation filter matches both plain messages, so the count is 2.
                Assert.Equal(2, controller.Services.FilterMessage(receiver, NoConvFilter()).Count);
                controller.Services.ActivateAllAgents();
                controller.Services.WaitForAllAgents();
                // The envelope's sender is the client's name, outside.
                Assert.Contains("received second from outside", output.ToString());

                AgentMessage reply = new AgentMessage("", new MessageBody(), new AID("outside", "test"));
                // A second client, agentless, replies to outside; the first client then holds
                // exactly that message and nothing after receiving it.
                Assert.True(controller.Services.GetMsgClient("agentless").SendMessage(reply));
                Assert.True(client.HasMessages());
                Assert.Equal("agentless", client.ReceiveMessage().Envelope.From.Name);
                Assert.False(client.HasMessages());

                // One message is queued for agentless, then ClearAllMessages empties its queue, so
                // the filter finds 0.
                client.SendMessage(new AgentMessage("", new MessageBody(), new AID("agentless", "test")));
                Assert.True(controller.Services.ClearAllMessages(new AID("agentless", "test")));
                Assert.Equal(0, controller.Services.FilterMessage(new AID("agentless", "test"), NoConvFilter()).Count);
                controller.ShutdownPlatform();
            }
        }

        /// <summary>
        /// Shared filter instance that leaves out conversation messages.
        /// </summary>
        static MessageFilter NoConvFilter()
        {
            return AgentService.Agent.Runtime.NoConvMessageFilter.Instance;
        }
    }
}
