/*
 * Persistence client for a single agent. Knowledge is stored by handing the agent's AID, the
 * knowledge name and its persistent form to a persistence module.
 */
using AgentService.Agent.Runtime;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Behaviour;
using AgentService.Ontology;
using AgentService.Platform.MTS;
using AgentService.Platform.AMS;

namespace AgentService.Agent.Runtime
{
	public class DefaultPersistenceClient : IPersistenceClient, IRuntimeBindable
	{
        private AID aid;
        private Platform.Modules.IPersistenceModule module;

        public DefaultPersistenceClient(AID aid, Platform.Modules.IPersistenceModule module)
        {
            this.aid = aid;
            this.module = module;
        }

        #region IPersistenceClient Members

        public void PersistKnowledge(Knowledge.Knowledge knowledge)
        {
            module.PersistKnowledge(aid, knowledge.Name, knowledge.GetPersistent());
        }

        /// <summary>
        /// Single items are not persisted: this returns false without touching the module.
        /// </summary>
        public bool PersistKnowledgeItem(string kName, string iName, object iValue)
        {
            return false;
        }

        #endregion

        #region IRuntimeBindable Members

        /// <summary>
        /// Event binding and unbinding do nothing here, so agent events never reach this client.
        /// </summary>
        public void BindEvents(IAgentEventProxy proxy)
        {
        }

        public void UnbindEvents(IAgentEventProxy proxy)
        {
        }

        #endregion
    }
}
