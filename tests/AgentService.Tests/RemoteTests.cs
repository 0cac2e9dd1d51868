/*
 * Tests the platform's WCF server from the side of a remote platform: logging in and registering,
 * messaging with local agents, white and yellow pages, conversations, event polling, and dropping
 * a platform that stops polling. Serve enables the server in the configuration on a free loopback
 * port, writes the user list and runs the platform. Client opens a channel to one service under
 * that URL, and Registered logs in "remote-platform" and registers the Visitor agent on it. Most
 * tests call Serve, then Registered where needed, work through the clients and end with
 * ShutdownPlatform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using AgentService.Agent.Runtime;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.DF;
using AgentService.Platform.MTS;
using Xunit;

namespace AgentService.Tests
{
    public class RemoteTests
    {
        /// <summary>
        /// A running platform serving remote clients on a free port of this machine, its users in users.xml
        /// </summary>
        static PlatformController Serve(Installed p, SyncOutput output, out string url, int checkTime = 60)
        {
            // Raises the pool's minimum so up to 100 worker and I/O threads start on demand
            // without the pool's gradual injection, while calls on both client and server block.
            ThreadPool.SetMinThreads(100, 100);
            // HTTP requests then send their body at once instead of first waiting for a
            // 100-Continue answer.
            ServicePointManager.Expect100Continue = false;
            // Port 0 lets the operating system pick a free port; the listener is stopped right
            // after to free that port for the server.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            p.Bind(new SyncOutput());
            // Each Replace only changes a setting whose text in the file is exactly that default.
            // For example "8383" becomes the chosen port, such as 50123.
            File.WriteAllText(p.ConfPath, File.ReadAllText(p.ConfPath)
                .Replace("\"System.WcfServer.Enable\" Value=\"false\"", "\"System.WcfServer.Enable\" Value=\"true\"")
                .Replace("\"System.WcfServer.TCPPort\" Value=\"8383\"", "\"System.WcfServer.TCPPort\" Value=\"" + port + "\"")
                .Replace("\"System.WcfServer.CheckTime\" Value=\"60\"", "\"System.WcfServer.CheckTime\" Value=\"" + checkTime + "\""));
            // The one user remote/secret is what Registered logs in with; the first remote test
            // expects the password "wrong" to be refused.
            File.WriteAllText(Path.Combine(p.BaseDir, "users.xml"), "<Users><User userid='remote' password='secret' /></Users>");
            // Relative paths, such as users.xml, then resolve against the installation folder.
            Environment.CurrentDirectory = p.BaseDir;
            url = "http://127.0.0.1:" + port + "/";
            return p.Run(output);
        }

        static T Client<T>(string url, string service)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new BasicHttpBinding { UseDefaultWebProxy = false }, new EndpointAddress(url + service + "/"));
            // The known types are added to the contract before CreateChannel, so the channel is
            // built with them.
            AgentService.WCFServer.ASWCFServer.AddKnownTypes(factory.Endpoint.Contract);
            return factory.CreateChannel();
        }

        /// <summary>
        /// Serves both as the sender of every test message and as the mobile agent registered on
        /// the remote platform.
        /// </summary>
        static readonly AID Visitor = new AID("visitor", "remote-platform");

        static IRemoteRegisterClient Registered(string url)
        {
            IRemoteRegisterClient register = Client<IRemoteRegisterClient>(url, "ASremc");
            // Both registrations must return true, with the platform first, before the agent is
            // registered on it.
            Assert.True(register.RegisterPlatform("remote-platform", "remote", "secret"));
            Assert.True(register.RegisterMobile(Visitor, "remote-platform"));
            return register;
        }

        /// <summary>
        /// Polls the events of the remote platform until one carries the given content
        /// </summary>
        static void WaitForEvent(IRemoteEventsDispatcher events, object content)
        {
            // Up to 30 polls, 100 ms apart, which is about 3 s. An event matches when it is
            // MessageReceived and its content equals the given value, such as a conversation id.
            for (int i = 0; i < 30; i++)
            {
                if (events.GetAllEvents("remote-platform").Any(e => e.Type == PlatformEvent.MessageReceived && content.Equals(e.Content))) return;
                Thread.Sleep(100);
            }
            // Fails with the awaited content in the message.
            Assert.True(false, "no event for " + content);
        }

        static AgentMessage Text(string text, AID to)
        {
            MessageBody body = new MessageBody();
            body.Add("text", text);
            AgentMessage message = new AgentMessage("", body, to);
            // The From field is what lets the local agent address its answer back to the visitor.
            message.Envelope.From = Visitor;
            return message;
        }

        [Fact]
        public void ARemoteAgentTalksWithALocalAgentThroughItsRegisteredPlatform()
        {
            using (Installed p = new Installed())
            {
                string url;
                PlatformController controller = Serve(p, new SyncOutput(), out url);
                controller.Services.CreateAgent(typeof(EchoAgent).FullName, "echo", null, false);
                controller.Services.ActivateAllAgents();
                // A wrong password must make RegisterPlatform return false.
                Assert.False(Client<IRemoteRegisterClient>(url, "ASremc").RegisterPlatform("remote-platform", "remote", "wrong"));
                IRemoteRegisterClient register = Registered(url);
                IRemoteMsgClient messages = Client<IRemoteMsgClient>(url, "ASmsgc");

                // the visitor waits on the server for the answer while it sends through the same client
                RemoteMsgClient served = (RemoteMsgClient)typeof(AgentService.WCFServer.ASWCFServer).GetField("msgc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller.WCFServer);
                AgentMessage waited = null;
                // A background thread cannot keep the test process alive if the wait never
                // returns.
                Thread waiting = new Thread(() => waited = served.WaitForMessage(Visitor)) { IsBackground = true };
                waiting.Start();
                // Gives the waiting thread 300 ms to start waiting before the message is sent.
                Thread.Sleep(300);
                Assert.True(messages.SendMessage(Text("hi", new AID("echo", "test"))));
                // Bounds the wait for the answer to 10 s.
                Assert.True(waiting.Join(10000));
                Assert.Equal("echo: hi", waited.Body["text"]);
                WaitForEvent(Client<IRemoteEventsDispatcher>(url, "ASevdsp"), "SimpleMessage");
                // The same answer is expected here too, after WaitForMessage has already returned
                // it.
                AgentMessage reply = messages.ReceiveMessage(Visitor);
                Assert.Equal("echo: hi", reply.Body["text"]);
                Assert.Equal("echo", reply.Envelope.From.Name);

                // The mobile agent is deregistered before its platform.
                Assert.True(register.DeregisterMobile(Visitor, "remote-platform"));
                Assert.True(register.DeregisterPlatform("remote-platform"));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void AMessageForARemoteAgentIsStillTakenAfterItsPlatformLeft()
        {
            using (Installed p = new Installed())
            {
                string url;
                PlatformController controller = Serve(p, new SyncOutput(), out url);
                IRemoteRegisterClient register = Registered(url);
                Assert.True(register.DeregisterPlatform("remote-platform"));
                // Sending to the visitor must still return true after its platform has been
                // deregistered.
                Assert.True(Client<IRemoteMsgClient>(url, "ASmsgc").SendMessage(Text("late", Visitor)));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void ARemoteClientSearchesTheWhiteAndYellowPagesAndRegistersAService()
        {
            using (Installed p = new Installed())
            {
                string url;
                PlatformController controller = Serve(p, new SyncOutput(), out url);
                controller.Services.CreateAgent(typeof(EchoAgent).FullName, "echo", null, false);
                IWhitePagesClient whitePages = Client<IWhitePagesClient>(url, "ASwpc");
                // The pattern "ec.*" must match exactly one agent, echo.
                Assert.Equal("echo", whitePages.Search("ec.*").Single().AID.Name);
                Assert.Equal("echo", whitePages.SearchExact("echo").AID.Name);

                IYellowPagesClient yellowPages = Client<IYellowPagesClient>(url, "ASypc");
                DFAgentDescription description = new DFAgentDescription { Aid = Visitor };
                description.Services.Add(new ServiceDescription { Name = "guide", Type = "guiding" });
                yellowPages.Register(description);
                DFAgentDescription found = yellowPages.SearchAgent(new ServiceDescription { Type = "guiding" }).Single();
                // A registration made through the remote yellow pages client is expected both
                // remotely and in the platform's own Services.
                Assert.Equal(Visitor, found.Aid);
                Assert.Equal("visitor", controller.Services.SearchAgent(new ServiceDescription { Type = "guiding" }).Single().Aid.Name);
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void ARemoteAgentHoldsAConversationWithALocalAgent()
        {
            using (Installed p = new Installed())
            {
                string url;
                SyncOutput output = new SyncOutput();
                PlatformController controller = Serve(p, output, out url);
                controller.Services.CreateAgent(typeof(AcceptorAgent).FullName, "acceptor", null, false);
                controller.Services.ActivateAllAgents();
                Registered(url);
                IRemoteMsgClient messages = Client<IRemoteMsgClient>(url, "ASmsgc");

                IConversation conversation = messages.OpenConversation(Visitor, new AID("acceptor", "test"));
                // Opening the conversation is expected to leave it in the Communicating state at
                // once.
                Assert.Equal(ConversationState.Communicating, conversation.State);
                AgentMessage ping = Text("ping", new AID("acceptor", "test"));
                // Carrying the conversation id ties the ping to the conversation just opened.
                ping.ConversationId = conversation.ConvId;
                Assert.True(messages.SendMessage(ping));
                // For conversation messages the awaited event content is the conversation id, not
                // a message text.
                WaitForEvent(Client<IRemoteEventsDispatcher>(url, "ASevdsp"), conversation.ConvId);
                Assert.Equal("pong", messages.GetMessage(Visitor, conversation.ConvId, false).Body["text"]);
                // The earlier call with false is expected to leave the pong in place, since this
                // call with true still gets it.
                Assert.Equal("pong", messages.GetMessage(Visitor, conversation.ConvId, true).Body["text"]);

                messages.CloseConversation(Visitor, conversation.ConvId);
                // Polls up to 100 times, 50 ms apart, which is about 5 s, for the acceptor's
                // closing line.
                for (int i = 0; i < 100 && !output.ToString().Contains("[acceptor] served ping to visitor, then closed"); i++) Thread.Sleep(50);
                Assert.Contains("[acceptor] served ping to visitor, then closed", output.ToString());
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void APlatformThatStopsPollingIsDropped()
        {
            using (Installed p = new Installed())
            {
                string url;
                // The check time is set to 1 instead of the default 60.
                PlatformController controller = Serve(p, new SyncOutput(), out url, 1);
                Registered(url);
                Assert.NotNull(controller.Services.SearchExactAgent("visitor"));
                // Nothing polls the events during these 3.5 s, so the server is expected to have
                // dropped the visitor and its platform by the end.
                Thread.Sleep(3500);
                Assert.Null(controller.Services.SearchExactAgent("visitor"));
                // The dropped platform is expected to have no events left.
                Assert.Empty(Client<IRemoteEventsDispatcher>(url, "ASevdsp").GetAllEvents("remote-platform"));
                controller.ShutdownPlatform();
            }
        }
    }
}
