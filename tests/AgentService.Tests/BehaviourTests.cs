/*
 * Tests the behaviour life cycle and knowledge locking on an agent built directly, with no running
 * platform. NewAgent gives a bare agent with a CounterAgent template and an AID. Looping spins on
 * its own behaviour thread, and the test watches it through volatile fields. Because behaviours
 * run asynchronously, conditions are polled with WaitFor instead of being asserted once.
 */
using System.Threading;
using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Platform;
using AgentService.Platform.AMS;
using Xunit;

namespace AgentService.Tests
{
    public class BehaviourTests
    {
        /// <summary>
        /// Counts until it is told to stop
        /// </summary>
        class Looping : Behaviour
        {
            /// <summary>
            /// Both fields are volatile: the behaviour thread writes Count and the test reads it,
            /// while the test writes Done and the behaviour reads it.
            /// </summary>
            public volatile int Count;
            public volatile bool Done;
            public Looping(string name) : base(name) { }
            protected override void Run()
            {
                while (!Done) { Count++; Thread.Sleep(5); }
            }
        }

        /// <summary>
        /// Returns at once from Run; it serves as a second behaviour, or as a plain holder of
        /// knowledge locks.
        /// </summary>
        class Idle : Behaviour
        {
            public Idle(string name) : base(name) { }
            protected override void Run() { }
        }

        static Agent.Agent NewAgent()
        {
            Agent.Agent agent = new Agent.Agent(false);
            agent.SetTemplate(new CounterAgent());
            agent.AID = new AID("agent", "test");
            return agent;
        }

        /// <summary>
        /// Polls up to 200 times at 10 ms, about 2 seconds. It then asserts once more, so a timeout
        /// fails the test.
        /// </summary>
        static void WaitFor(System.Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void ABehaviourMovesFromReadyToRunningToSuspendedAndBackToItsEnd()
        {
            Agent.Agent agent = NewAgent();
            Looping looping = new Looping("loop");
            looping.SetOwner(agent);
            agent.SubmitBehaviour(looping, false);
            agent.SubmitBehaviour(new Idle("idle"), false);
            Assert.Equal(BehaviourState.Ready, looping.State);

            agent.StartBehaviours("loop");
            Assert.Equal(BehaviourState.Running, looping.State);
            WaitFor(() => looping.Count > 3);

            agent.SuspendBehaviour(looping);
            Assert.Equal(BehaviourState.Suspended, looping.State);
            // The first pause lets any step already in progress finish before sampling. The
            // unchanged count after another 100 ms shows that suspension really halts the thread.
            Thread.Sleep(50);
            int suspendedAt = looping.Count;
            Thread.Sleep(100);
            Assert.Equal(suspendedAt, looping.Count);

            agent.WakeUpBehaviour(looping);
            Assert.Equal(BehaviourState.Running, looping.State);
            WaitFor(() => looping.Count > suspendedAt + 3);

            // Setting Done ends the while loop, so Run returns and the behaviour reaches
            // Terminated on its own.
            looping.Done = true;
            WaitFor(() => looping.State == BehaviourState.Terminated);
            // Only the loop was started, and the test expects just the terminated loop to leave
            // the list, so the never-started idle behaviour is the single entry left.
            Assert.Equal(1, agent.Behaviours.Count);
        }

        [Fact]
        public void KnowledgeIsChangedOnlyByTheBehaviourHoldingItsLock()
        {
            Agent.Agent agent = NewAgent();
            CounterKnowledge counter = new CounterKnowledge("counter", PersistenceMode.Persistent);
            agent.Knowledges.Add(counter);
            Idle holder = new Idle("holder"), other = new Idle("other");
            holder.SetOwner(agent);
            other.SetOwner(agent);

            // While holder owns the lock, another behaviour can neither take the lock nor read
            // through the indexer, but holder may call Update.
            agent.LockKnowledge(holder, counter);
            counter["count", holder] = 5;
            Assert.Throws<KnowledgeLockedException>(() => agent.LockKnowledge(other, counter));
            Assert.Throws<KnowledgeAccessException>(() => counter["count", other]);
            counter.Update(holder);
            agent.ReleaseKnowledge(holder);

            // After release, both Update and a second release through the agent throw.
            Assert.Throws<KnowledgeUnlockedException>(() => counter.Update(holder));
            Assert.Throws<KnowledgeUnlockedException>(() => agent.ReleaseKnowledge(holder));
            agent.LockKnowledge(other, counter);
            // The value written under holder's lock survives the release and is visible to the
            // next lock holder.
            Assert.Equal(5, counter["count", other]);
            other.ReleaseKnowledge(true);
            Assert.False(counter.IsLocked);
            // A second ReleaseKnowledge(true) on the behaviour is expected not to throw, unlike
            // agent.ReleaseKnowledge.
            other.ReleaseKnowledge(true);
        }
    }
}
