/*
 * Agent template for the directory facilitator: it names DFKnowledge in its knowledge attribute,
 * creates that knowledge on first start and refuses every conversation.
 */
using AgentService.Agent;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;
using AgentService.Platform.Modules;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Platform.DF;
using AgentService.Platform.MTS;

namespace AgentService.Platform.DF
{
	[AgentService.Agent.AgentKnowledges(typeof(DFKnowledge))]
	public class DFTemplate : AgentService.Agent.AgentTemplate
	{
		public override void Initiate(AgentService.Agent.Runtime.IFactoryContext factoryContext)
		{
			// No extra arguments are passed, so DFKnowledge is built through its (name, mode)
			// constructor.
			factoryContext.CreateKnowledge(
				typeof(DFKnowledge),
				"DefaultDFKnowledge",
				AgentService.Agent.Knowledge.PersistenceMode.StrongPersistent);
		}

		public override void Resume(AgentService.Agent.Runtime.ITypeContext typeContext, AgentService.Agent.Runtime.IFactoryContext factoryContext)
		{
		}

		public override void Terminate()
		{
		}

		/// <summary>
		/// Each incoming conversation is rejected and then closed.
		/// </summary>
		public override void HandleConversation(IAgentContext sender, ConversationArgs args)
		{
			args.Conversation.Reject();
			args.Conversation.Close();
		}
	}
}
