/*
 * Holds the agents and behaviours the tests run on a platform. Each agent's Initiate creates its
 * knowledge and behaviours by name, and its attributes list their types. A behaviour reads and
 * writes the shared counter knowledge only between LockKnowledge and ReleaseKnowledge, and calls
 * Update before releasing. The behaviours report through Runtime.Console; the tests look for these
 * texts in the output with the agent's name in brackets in front, such as "[keeper] count 4".
 * WaiterAgent checks the order of behaviours through WaitForTermination: "second" waits for
 * "first" by name, and "third" and "fourth" wait for every SleepingBehaviour.
 */
using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;

namespace AgentService.Tests
{
    /// <summary>
    /// A knowledge holding a counter
    /// </summary>
    public class CounterKnowledge : Knowledge
    {
        public CounterKnowledge() { }
        public CounterKnowledge(string name, PersistenceMode mode) : base(name, mode)
        {
            // The count starts at 0 as an int, so the first increment writes 1.
            AddItem("count", typeof(int), 0);
        }
    }

    /// <summary>
    /// Adds one to the counter, then ends
    /// </summary>
    public class CountingBehaviour : Behaviour
    {
        private CounterKnowledge counter;
        public CountingBehaviour(string name, CounterKnowledge counter) : base(name) { this.counter = counter; }

        protected override void Run()
        {
            // The lock is held across the read, the write, Update and the console message, so that
            // message shows the value just stored.
            Owner.LockKnowledge(this, counter);
            counter["count", this] = (int)counter["count", this] + 1;
            counter.Update(this);
            Runtime.Console.AppendMessage("counted " + counter["count", this]);
            Owner.ReleaseKnowledge(this);
            // The log entry is written only after the knowledge has been released.
            Runtime.LogSvc.Append(AgentService.Platform.Modules.LoggingLevel.Info, "counted");
        }
    }

    /// <summary>
    /// An agent that counts once and ends
    /// </summary>
    [AgentKnowledges(typeof(CounterKnowledge))]
    [AgentBehaviours(typeof(CountingBehaviour))]
    public class CounterAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext)
        {
            // The name "counter" is what the third argument of the next call refers to, giving the
            // behaviour its CounterKnowledge.
            factoryContext.CreateKnowledge(typeof(CounterKnowledge), "counter", PersistenceMode.StrongPersistent);
            factoryContext.CreateBehaviour(typeof(CountingBehaviour), "count", "counter");
        }

        public override void Terminate() { }
    }

    /// <summary>
    /// Writes a tick on the console every few milliseconds until it is stopped
    /// </summary>
    public class TickingBehaviour : Behaviour
    {
        public TickingBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            // Never returns of itself; the loop ends only when its thread is stopped.
            while (true)
            {
                Runtime.Console.AppendMessage("tick");
                System.Threading.Thread.Sleep(20);
            }
        }
    }

    [AgentBehaviours(typeof(TickingBehaviour))]
    public class TickerAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext)
        {
            factoryContext.CreateBehaviour(typeof(TickingBehaviour), "tick");
        }

        public override void Terminate() { }
    }

    /// <summary>
    /// Searches the white pages for the counters and writes what it found
    /// </summary>
    public class SearchingBehaviour : Behaviour
    {
        public SearchingBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            // For example, with counter1 and counter2 registered it writes "found 2 counters,
            // exact true".
            Runtime.Console.AppendMessage("found " + Runtime.WPageSvc.Search("count.*").Length + " counters, exact "
                + (Runtime.WPageSvc.SearchExact("counter1") != null));
        }
    }

    [AgentBehaviours(typeof(SearchingBehaviour))]
    public class SearcherAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext)
        {
            factoryContext.CreateBehaviour(typeof(SearchingBehaviour), "search");
        }

        public override void Terminate() { }
    }

    /// <summary>
    /// Sleeps a while, then writes that it is done
    /// </summary>
    public class SleepingBehaviour : Behaviour
    {
        public SleepingBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            System.Threading.Thread.Sleep(300);
            Runtime.Console.AppendMessage(Name + " done");
        }
    }

    /// <summary>
    /// Waits for the termination of the behaviour "first", then writes so
    /// </summary>
    public class WaitingForFirstBehaviour : Behaviour
    {
        public WaitingForFirstBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            // Blocks until "first" has ended, so "second after first" comes after "first done".
            Runtime.Context.WaitForTermination("first");
            Runtime.Console.AppendMessage(Name + " after first");
        }
    }

    /// <summary>
    /// Waits for the termination of every sleeping behaviour, then writes so
    /// </summary>
    public class WaitingForSleepersBehaviour : Behaviour
    {
        public WaitingForSleepersBehaviour(string name) : base(name) { }

        protected override void Run()
        {
            // Waits by type rather than by name; in WaiterAgent the only SleepingBehaviour is
            // "first".
            Runtime.Context.WaitForTermination(typeof(SleepingBehaviour));
            Runtime.Console.AppendMessage(Name + " after sleepers");
        }
    }

    [AgentBehaviours(typeof(SleepingBehaviour), typeof(WaitingForFirstBehaviour), typeof(WaitingForSleepersBehaviour))]
    public class WaiterAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext)
        {
            factoryContext.CreateBehaviour(typeof(SleepingBehaviour), "first");
            factoryContext.CreateBehaviour(typeof(WaitingForFirstBehaviour), "second");
            // "third" and "fourth" both wait on the same type, so each writes its own line after
            // "first" ends.
            factoryContext.CreateBehaviour(typeof(WaitingForSleepersBehaviour), "third");
            factoryContext.CreateBehaviour(typeof(WaitingForSleepersBehaviour), "fourth");
        }

        public override void Terminate() { }
    }

    /// <summary>
    /// Counts in its strongly persistent knowledge every few milliseconds, writing each count and each message it gets
    /// </summary>
    public class PersistentCountingBehaviour : Behaviour
    {
        private CounterKnowledge counter;
        public PersistentCountingBehaviour(string name, CounterKnowledge counter) : base(name) { this.counter = counter; }

        protected override void Run()
        {
            while (true)
            {
                // The knowledge is released before the console write and the message check, so
                // waiting for a message never holds the lock.
                Owner.LockKnowledge(this, counter);
                int count = (int)counter["count", this] + 1;
                counter["count", this] = count;
                counter.Update(this);
                Owner.ReleaseKnowledge(this);
                Runtime.Console.AppendMessage("count " + count);
                AgentService.Platform.MTS.AgentMessage message = Runtime.MessageSvc.ReceiveMessage();
                // With no message waiting, ReceiveMessage gives null here and the loop simply
                // counts on.
                if (message != null) Runtime.Console.AppendMessage("got " + message.Body["text"]);
                // 30 ms between counts, so three counts take about 90 ms plus the time spent in
                // the loop.
                System.Threading.Thread.Sleep(30);
            }
        }
    }

    [AgentKnowledges(typeof(CounterKnowledge))]
    [AgentBehaviours(typeof(PersistentCountingBehaviour))]
    public class PersistentCounterAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext)
        {
            // The strong persistence of this knowledge is what lets the count go on from its
            // stored value after a restart in PersistenceTests.
            factoryContext.CreateKnowledge(typeof(CounterKnowledge), "counter", PersistenceMode.StrongPersistent);
            factoryContext.CreateBehaviour(typeof(PersistentCountingBehaviour), "count", "counter");
        }

        public override void Terminate() { }
    }
}
