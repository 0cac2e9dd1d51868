/*
 * Tests the default storage, messaging and persistence modules one at a time, outside a running
 * platform. xUnit builds a new ModuleTests for each test, so each gets its own Installed folder
 * and a Platform bound over it, and Dispose releases the folder afterwards. Attached hands a
 * module the platform context and its ModuleInfo from the configuration, and fails the test if
 * Attach returns false. Attaching a second, fresh module of the same kind shows what the first one
 * kept beyond its own instance.
 */
using System;
using System.IO;
using System.Linq;
using AgentService.Agent;
using AgentService.Agent.Runtime;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.Configuration;
using AgentService.Platform.Modules;
using AgentService.Platform.Modules.Default;
using AgentService.Platform.MTS;
using Xunit;

namespace AgentService.Tests
{
    /// <summary>
    /// The default modules attached to a platform bound in a temp folder
    /// </summary>
    public class ModuleTests : IDisposable
    {
        /// <summary>
        /// A field initializer, so the folder exists before the constructor builds the Platform
        /// over installed.BaseDir.
        /// </summary>
        readonly Installed installed = new Installed();
        readonly Platform.Platform platform;
        readonly PlatformContext context;

        public ModuleTests()
        {
            int token;
            StringWriter output = new SyncOutput();
            // Built directly rather than through a controller; console output goes to a SyncOutput
            // the tests never read, and input is empty.
            platform = new Platform.Platform(Platform.Platform.ConfDir + Platform.Platform.DefaultConfigurationFile, new XmlManagerFactory(),
                new PlatformConsole(output, output, TextReader.Null), new FileSystem(installed.BaseDir), out token);
            context = new PlatformContext(platform);
        }

        public void Dispose() { installed.Dispose(); }

        T Attached<T>(T module, ModuleInfo info) where T : IPlatformModule
        {
            // Returns the module itself so attaching and assigning fit in one expression.
            Assert.True(module.Attach(context, info));
            return module;
        }

        static AgentMessage Message(string convId, params AID[] to)
        {
            MessageBody body = new MessageBody();
            // The conversation id serves as both the content and the ConversationId; several
            // receivers let one send reach several queues.
            body.Add("content", convId);
            AgentMessage message = new AgentMessage("", body, to);
            message.ConversationId = convId;
            return message;
        }

        [Fact]
        public void MessagingDeliversToEachReceiverInOrderAndFilters()
        {
            MessagingModule messaging = Attached(new MessagingModule(), platform.Configuration.MessagingModule);
            AID a = new AID("a", "test"), b = new AID("b", "test");
            Assert.True(messaging.CreateAgentQueue(a));
            Assert.True(messaging.CreateAgentQueue(b));
            // A second queue for an equal AID is refused.
            Assert.False(messaging.CreateAgentQueue(new AID("a", "test")));

            int conversations = 0, conversationMessages = 0, plain = 0;
            messaging.RegisterToIncomingConversation((s, e) => conversations++, a);
            IncomingConversationMessage onConvMessage = (s, e) => conversationMessages++;
            messaging.RegisterToIncomingConversationMessage(onConvMessage, b);
            // Registered twice, yet the count below is 1: a repeated registration for the same
            // agent does not double the calls.
            messaging.RegisterToIncomingConversationMessage(onConvMessage, b);
            messaging.RegisterToIncomingMessage((s, e) => plain++, b);

            // SimpleMessage to a and b raises only b's plain handler, conv-1 to b raises the
            // conversation message handler, and ServiceMessage to a raises a's incoming
            // conversation handler, so each counter ends at 1.
            Assert.True(messaging.SendMessage(Message("SimpleMessage", a, b)));
            Assert.True(messaging.SendMessage(Message("conv-1", b)));
            Assert.True(messaging.SendMessage(Message("ServiceMessage", a)));
            Assert.Equal(1, conversations);
            Assert.Equal(1, conversationMessages);
            Assert.Equal(1, plain);

            // b's queue keeps arrival order: SimpleMessage, then conv-1.
            Assert.Equal(new[] { "SimpleMessage", "conv-1" }, messaging.GetMessages(b, null, 0, false).Cast<AgentMessage>().Select(m => m.ConversationId));
            // true takes the match off the queue, so the same filter with false then finds
            // nothing.
            Assert.Equal("conv-1", messaging.GetMessage(b, new ConvMessageFilter("conv-1"), true).ConversationId);
            Assert.Null(messaging.GetMessage(b, new ConvMessageFilter("conv-1"), false));
            // a holds SimpleMessage and ServiceMessage; the no-conversation filter keeps only
            // SimpleMessage, and a limit of 1 likewise returns one.
            Assert.Single(messaging.GetMessages(a, NoConvMessageFilter.Instance, 0, false).Cast<AgentMessage>());
            Assert.Single(messaging.GetMessages(a, null, 1, false).Cast<AgentMessage>());

            // The first message is SimpleMessage; once it is removed, ReceiveMessage yields
            // ServiceMessage and the queue is empty.
            AgentMessage first = messaging.GetMessage(a, null, false);
            Assert.True(messaging.RemoveMessage(a, first));
            Assert.Equal("ServiceMessage", messaging.ReceiveMessage(a).ConversationId);
            Assert.False(messaging.HasMessages(a));

            // A receiver with no queue makes the send fail and leaves an error with a description;
            // reading its messages gives an empty result.
            Assert.False(messaging.SendMessage(Message("SimpleMessage", new AID("nobody", "test"))));
            Assert.NotNull(messaging.GetLastError().Description);
            Assert.Empty(messaging.GetMessages(new AID("nobody", "test"), null, 0, true).Cast<AgentMessage>());
        }

        [Fact]
        public void MessagesToTheAmsAreNotifiedNotQueued()
        {
            MessagingModule messaging = Attached(new MessagingModule(), platform.Configuration.MessagingModule);
            AgentMessage notified = null;
            // ams gets no queue here; a message to it is raised through NotifyAMS as the very
            // instance that was sent.
            messaging.NotifyAMS += m => notified = m;
            AgentMessage message = Message("SimpleMessage", new AID("ams", "test"));
            Assert.True(messaging.SendMessage(message));
            Assert.Same(message, notified);
        }

        [Fact]
        public void PersistenceKeepsAgentsAndKnowledgeAcrossModules()
        {
            AID aid = new AID("bob", "test");
            Agent.Agent agent = new Agent.Agent(true);
            agent.AID = aid;
            // A strong-persistent counter knowledge is attached before the agent is persisted.
            agent.Persistent.PersistedKnowledges.Add(new CounterKnowledge("counter", Agent.Knowledge.PersistenceMode.StrongPersistent).GetPersistent());
            PersistenceModule persistence = Attached(new PersistenceModule(), platform.Configuration.PersistenceModule);
            Assert.True(persistence.PersistAgent(agent.GetPersistent()));

            // A new copy of the knowledge with count set to 7 replaces the stored one through
            // PersistKnowledge.
            Agent.Knowledge.KnowledgePersistent changed = new CounterKnowledge("counter", Agent.Knowledge.PersistenceMode.StrongPersistent).GetPersistent();
            ((Agent.Knowledge.KnowledgeItem)changed.Items["count"]).instance = 7;
            Assert.True(persistence.PersistKnowledge(aid, "counter", changed));

            AgentPersistent resumed = null;
            // Resumed through a fresh module, so the data outlives the first module; it still
            // holds one knowledge, now with count 7.
            Assert.True(Attached(new PersistenceModule(), platform.Configuration.PersistenceModule).ResumeAgent(aid, ref resumed));
            Assert.Equal(aid, resumed.AID);
            Assert.Single(resumed.PersistedKnowledges.Cast<object>());
            Assert.Equal(7, ((Agent.Knowledge.KnowledgeItem)resumed.PersistedKnowledges[0].Items["count"]).Instance);

            // After removal, resuming the same AID fails.
            Assert.True(persistence.RemoveAgent(aid));
            Assert.False(persistence.ResumeAgent(aid, ref resumed));
        }

        [Fact]
        public void StorageIndexesTheTypesOfAnUploadedAssemblyAndKeepsThem()
        {
            StorageModule storage = Attached(new StorageModule(), platform.Configuration.StorageModule);
            string assembly = typeof(CounterAgent).Assembly.Location;
            // Adds the test assembly by its file name under Installed.Home; adding the same file
            // again is refused.
            Assert.True(storage.AddAssembly(Path.Combine(Installed.Home, Path.GetFileName(assembly)), false));
            Assert.False(storage.AddAssembly(Path.Combine(Installed.Home, Path.GetFileName(assembly)), false));

            // A fresh module still lists the agent template, behaviour and knowledge types of that
            // assembly, so the index is kept.
            StorageModule reattached = Attached(new StorageModule(), platform.Configuration.StorageModule);
            Assert.Contains(reattached.GetStoredAgentTemplates(), t => t.FullTypeName == typeof(CounterAgent).FullName);
            Assert.Contains(reattached.GetStoredBehaviours(), t => t.FullTypeName == typeof(CountingBehaviour).FullName);
            Assert.Contains(reattached.GetStoredKnowledges(), t => t.FullTypeName == typeof(CounterKnowledge).FullName);
            TypeDescriptor template = reattached.GetAssemblyFor(typeof(CounterAgent).FullName);
            // The descriptor's AssemblyName plus .dll names a file in the folder; an unknown type
            // yields null.
            Assert.True(File.Exists(Path.Combine(installed.BaseDir, template.AssemblyName + ".dll")));
            Assert.Null(reattached.GetAssemblyFor("No.Such.Agent"));

            // Removing by file name empties the template list, as this assembly held the only
            // templates stored in the fresh folder.
            Assert.True(reattached.RemoveAssembly(Path.GetFileName(assembly)));
            Assert.Empty(reattached.GetStoredAgentTemplates());
        }
    }
}
