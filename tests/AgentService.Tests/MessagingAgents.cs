/*
 * Defines agents and behaviours for the messaging tests. Each AgentTemplate's Initiate creates its
 * behaviours by name through the factory context, and each behaviour reports what it saw through
 * Runtime.Console.AppendMessage; the tests look for those lines, prefixed with the agent's name,
 * in the platform output. Sender and receiver use the plain message calls in a fixed order, and
 * the blocker pairs two behaviours of one class around a filtered blocking receive. Opener,
 * acceptor and rejecter take a conversation through proposal, acceptance, exchange, close and
 * rejection. Agent names such as "receiver", "acceptor" and "rejecter" are hard-coded, so the
 * tests must create agents with those names.
 */
using System.Threading;
using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Tests
{
    /// <summary>
    /// Sends two messages to "receiver" and one to an agent that does not exist
    /// </summary>
    public class SendingBehaviour : Behaviour
    {
        public SendingBehaviour(string name) : base(name) { }

        /// <summary>
        /// Puts the text under the "text" key, the key every behaviour here reads; the first
        /// AgentMessage argument is left empty, as in the other plain messages of these tests.
        /// </summary>
        internal static AgentMessage Text(string text, AID to)
        {
            MessageBody body = new MessageBody();
            body.Add("text", text);
            return new AgentMessage("", body, to);
        }

        protected override void Run()
        {
            // Receivers are addressed with the owner's own HapName.
            string hap = Owner.AID.HapName;
            // The send to an agent that does not exist goes first and its result is logged; the
            // test expects False.
            Runtime.Console.AppendMessage("to nobody: " + Runtime.MessageSvc.SendMessage(Text("lost", new AID("nobody", hap))));
            // first is sent before second; the receiver's expected line depends on this order.
            Runtime.MessageSvc.SendMessage(Text("first", new AID("receiver", hap)));
            Runtime.MessageSvc.SendMessage(Text("second", new AID("receiver", hap)));
        }
    }

    [AgentBehaviours(typeof(SendingBehaviour))]
    public class SenderAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(SendingBehaviour), "send"); }
        public override void Terminate() { }
    }

    /// <summary>
    /// Reads the two messages of the sender with each call of the message service
    /// </summary>
    public class ReceivingBehaviour : Behaviour
    {
        public ReceivingBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            IMsgService messages = Runtime.MessageSvc;
            // WaitForMessage returns the first message without taking it off the queue, which is
            // why the peek still sees first; the loop then polls every 20 ms until both messages
            // are queued, so the steps below do not race the sender's second message.
            AgentMessage waited = messages.WaitForMessage();
            while (messages.GetAllMessages(false).Count < 2) Thread.Sleep(20);
            AgentMessage peeked = messages.PeekMessage();
            // Removing the peeked message leaves only second, so ReceiveMessage returns second and
            // HasMessages ends False.
            bool removed = messages.RemoveMessage(peeked);
            AgentMessage received = messages.ReceiveMessage();
            Runtime.Console.AppendMessage(string.Format("waited {0}, peeked {1}, removed {2}, received {3} from {4}, left {5}",
                waited.Body["text"], peeked.Body["text"], removed, received.Body["text"], received.Envelope.From.Name, messages.HasMessages()));
        }
    }

    [AgentBehaviours(typeof(ReceivingBehaviour))]
    public class ReceiverAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(ReceivingBehaviour), "receive"); }
        public override void Terminate() { }
    }

    /// <summary>
    /// "block" waits for a message saying wake; "look" looks at the queue meanwhile, then sends that message to its own agent
    /// </summary>
    public class BlockingBehaviour : Behaviour
    {
        public BlockingBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            // Both behaviours share this class and are told apart by the names given in
            // BlockerAgent.Initiate.
            if (Name == "block")
            {
                // Blocks until a message whose text is wake arrives, and takes the first match;
                // the literal comes first in Equals, so a null text is simply no match.
                AgentMessage wake = Runtime.MessageSvc.ReceiveMessage(new MessageFilter(m => "wake".Equals(m.Body["text"])), true)[0];
                Runtime.Console.AppendMessage("woken by " + wake.Envelope.From.Name);
                return;
            }
            // Sleeps 200 ms so block is already waiting, then logs HasMessages; the test expects
            // False, as nothing has been sent yet.
            Thread.Sleep(200);
            Runtime.Console.AppendMessage("looked while blocked: " + Runtime.MessageSvc.HasMessages());
            // Sends wake to its own agent, so block logs its own agent as the sender: "woken by
            // blocker".
            Runtime.MessageSvc.SendMessage(SendingBehaviour.Text("wake", Owner.AID));
        }
    }

    [AgentBehaviours(typeof(BlockingBehaviour))]
    public class BlockerAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext)
        {
            factoryContext.CreateBehaviour(typeof(BlockingBehaviour), "block");
            factoryContext.CreateBehaviour(typeof(BlockingBehaviour), "look");
        }
        public override void Terminate() { }
    }

    /// <summary>
    /// An ontology without the Instance property that receivers look for
    /// </summary>
    public class PlainOntology : AgentService.Ontology.Ontology { }

    /// <summary>
    /// Proposes a conversation of an ontology "acceptor" cannot load; opens a conversation with "acceptor",
    /// says ping, waits for the answer and closes; then opens one with "rejecter", which refuses it
    /// </summary>
    public class OpeningBehaviour : Behaviour
    {
        public OpeningBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            string hap = Owner.AID.HapName;
            // A proposal body with a fresh GUID and the owner's AID, carrying PlainOntology, which
            // acceptor cannot load.
            ConversationBody proposal = new ConversationBody(System.Guid.NewGuid().ToString(), Owner.AID);
            proposal.Ontology = new AgentService.Ontology.OntologyTypeDescriptor(new PlainOntology());
            // Sent as a raw message with the Acl and the ServiceMessage conversation id rather
            // than through OpenConversation, so acceptor answers with the Deny that is counted
            // below.
            Runtime.MessageSvc.SendMessage(new AgentMessage(Conversation.Acl, proposal, new AID("acceptor", hap)) { ConversationId = "ServiceMessage" });
            IConversation conversation = Runtime.MessageSvc.OpenConversation(new AID("acceptor", hap));
            // Waits up to 10 s for acceptance; the test expects True.
            bool accepted = conversation.WaitForAck(System.TimeSpan.FromSeconds(10));
            MessageBody ping = new MessageBody();
            ping.Add("text", "ping");
            conversation.SendMessage(ping);
            // Blocks until the pong from ServingBehaviour arrives.
            AgentMessage answer = conversation.WaitForMessage();
            // Closing ends the serving side's second WaitForMessage with null, which it logs as
            // closed.
            conversation.Close();
            Runtime.Console.AppendMessage("accepted " + accepted + ", answer " + answer.Body["text"]);
            // Matches conversation bodies with the Deny verb; only the raw proposal above should
            // draw one, so the test expects 1.
            MessageFilter denials = new MessageFilter(m => m.Body is ConversationBody && ((ConversationBody)m.Body).Verb == ConversationProtocol.Deny);
            Runtime.Console.AppendMessage("unknown ontology denied " + Runtime.MessageSvc.ReceiveMessage(denials, false).Count);

            IConversation refused = Runtime.MessageSvc.OpenConversation(new AID("rejecter", hap));
            // Rejecter refuses the conversation, so WaitForMessage returns null instead of
            // blocking; afterwards WaitForAck gives False and the state is Rejected.
            Runtime.Console.AppendMessage("waiting on the refused one ended " + (refused.WaitForMessage() == null));
            Runtime.Console.AppendMessage("acknowledged " + refused.WaitForAck(System.TimeSpan.FromSeconds(10)) + ", rejected " + (refused.State == ConversationState.Rejected));
        }
    }

    [AgentBehaviours(typeof(OpeningBehaviour))]
    public class OpenerAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(OpeningBehaviour), "open"); }
        public override void Terminate() { }
    }

    /// <summary>
    /// Answers pong to the ping of the conversation handed to it, then waits until the peer closes it
    /// </summary>
    public class ServingBehaviour : Behaviour
    {
        public ServingBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            while (conversations.Count == 0) Thread.Sleep(20);
            // The loop above polls every 20 ms until AcceptorAgent.HandleConversation adds a
            // conversation to this behaviour; only the first one is served.
            IConversation conversation = conversations[0];
            AgentMessage ping = conversation.WaitForMessage();
            MessageBody pong = new MessageBody();
            pong.Add("text", "pong");
            conversation.SendMessage(pong);
            // After pong, the next wait ends with null once the opener closes; a real message
            // would be logged as more.
            AgentMessage end = conversation.WaitForMessage();
            Runtime.Console.AppendMessage("served " + ping.Body["text"] + " to " + conversation.Peer.Name + ", then " + (end == null ? "closed" : "more"));
        }
    }

    /// <summary>
    /// Accepts conversations and hands them to its serving behaviour
    /// </summary>
    [AgentBehaviours(typeof(ServingBehaviour))]
    public class AcceptorAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(ServingBehaviour), "serve"); }
        public override void Terminate() { }

        public override void HandleConversation(IAgentContext sender, ConversationArgs args)
        {
            // The conversation is accepted and then given to the behaviour named "serve", which
            // must match the name used in Initiate.
            args.Conversation.Accept();
            sender.AddConversation("serve", args.Conversation);
        }
    }

    /// <summary>
    /// Waits; its template keeps the default answer to conversations: it rejects them
    /// </summary>
    [AgentBehaviours(typeof(TickingBehaviour))]
    public class RejecterAgent : AgentTemplate
    {
        /// <summary>
        /// With no HandleConversation override, incoming conversations get the template's default
        /// answer, which the opener sees as a rejection.
        /// </summary>
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(TickingBehaviour), "wait"); }
        public override void Terminate() { }
    }

    /// <summary>
    /// Answers the first message it gets with an echo of its text, then ends
    /// </summary>
    public class EchoingBehaviour : Behaviour
    {
        public EchoingBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            // Waits until a message is queued, then takes it off with ReceiveMessage and echoes
            // its text to the envelope's sender: "hi" comes back as "echo: hi".
            Runtime.MessageSvc.WaitForMessage();
            AgentMessage message = Runtime.MessageSvc.ReceiveMessage();
            MessageBody body = new MessageBody();
            body.Add("text", "echo: " + message.Body["text"]);
            Runtime.MessageSvc.SendMessage(new AgentMessage("", body, message.Envelope.From));
        }
    }

    [AgentBehaviours(typeof(EchoingBehaviour))]
    public class EchoAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(EchoingBehaviour), "echo"); }
        public override void Terminate() { }
    }
}
