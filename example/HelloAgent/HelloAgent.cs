using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;
using AgentService.Platform.Modules;

namespace HelloAgent
{
	/// <summary>
	/// How many times the agent said hello
	/// </summary>
	public class Greetings : Knowledge
	{
		public Greetings() { }

		public Greetings(string name, PersistenceMode mode) : base(name, mode)
		{
			AddItem("count", typeof(int), 0);
		}
	}

	/// <summary>
	/// Says hello three times, counting in the Greetings knowledge, then ends
	/// </summary>
	public class Greet : Behaviour
	{
		private Greetings greetings;

		public Greet(string name, Greetings greetings) : base(name)
		{
			this.greetings = greetings;
		}

		protected override void Run()
		{
			for (int i = 0; i < 3; i++)
			{
				Owner.LockKnowledge(this, greetings);
				int count = (int)greetings["count", this] + 1;
				greetings["count", this] = count;
				greetings.Update(this);
				Owner.ReleaseKnowledge(this);
				Runtime.Console.AppendMessage("hello #" + count);
				Runtime.LogSvc.Append(LoggingLevel.Info, "said hello #" + count);
				System.Threading.Thread.Sleep(500);
			}
		}
	}

	/// <summary>
	/// An agent that greets and ends
	/// </summary>
	[AgentKnowledges(typeof(Greetings))]
	[AgentBehaviours(typeof(Greet))]
	public class HelloTemplate : AgentTemplate
	{
		public override void Initiate(IFactoryContext factoryContext)
		{
			factoryContext.CreateKnowledge(typeof(Greetings), "greetings", PersistenceMode.StrongPersistent);
			factoryContext.CreateBehaviour(typeof(Greet), "greet", "greetings");
		}

		public override void Terminate()
		{
		}
	}
}
