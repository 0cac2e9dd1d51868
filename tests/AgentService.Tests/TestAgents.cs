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
            Owner.LockKnowledge(this, counter);
            counter["count", this] = (int)counter["count", this] + 1;
            counter.Update(this);
            Owner.ReleaseKnowledge(this);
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
            factoryContext.CreateKnowledge(typeof(CounterKnowledge), "counter", PersistenceMode.StrongPersistent);
            factoryContext.CreateBehaviour(typeof(CountingBehaviour), "count", "counter");
        }

        public override void Terminate() { }
    }
}
