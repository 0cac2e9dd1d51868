/*
 * Template for the AMS agent. Its attribute makes Agent.Initiate register AMSKnowledge as a type,
 * and Initiate then creates one strongly persistent instance of it named "DefaultAMSKnowledge".
 * Resuming and terminating add nothing, and every incoming conversation is rejected and closed.
 */
#region Using Directives

using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Platform.Modules;
using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;
#endregion
namespace AgentService.Platform.AMS
{
    [AgentKnowledges(typeof(AMSKnowledge))]
    public class AMSTemplate : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext)
        {
                // The knowledge is created only on a fresh start; after a restore it comes from
                // the persisted data, since Resume creates nothing.
                factoryContext.CreateKnowledge(typeof(AMSKnowledge),
                    "DefaultAMSKnowledge",
                    PersistenceMode.StrongPersistent );
        }

        public override void  Resume(ITypeContext typeContext, IFactoryContext factoryContext)
        {
        }

        public override void Terminate()
        { }

        public override void HandleConversation(IAgentContext sender, ConversationArgs args)
        {
            args.Conversation.Reject();
            args.Conversation.Close();
        }
    }
}
