/*
 * Base class each agent's template extends: the Agent calls Initiate on a fresh start and Resume
 * after restoring, Terminate when the agent ends, Configure with an optional configuration file,
 * and HandleConversation for each incoming conversation. The defaults accept any configuration, do
 * nothing on resume and reject and close every conversation.
 */
#region  Using Directives

using System;
using System.Collections.Generic;
using AgentService.Platform.MTS;
using AgentService.Agent.Runtime;
#endregion

namespace AgentService.Agent
{
    [Serializable]
    public abstract class AgentTemplate
    {
        /// <summary>
        /// Created empty by the constructor for subclasses to use.
        /// </summary>
        protected Dictionary<string, object> settings;   
        
        public abstract void Initiate(IFactoryContext factoryContext);

        public abstract void Terminate();


        public AgentTemplate() 
        { 
            settings = new Dictionary<string, object>();
        }


        public virtual bool Configure(string configFile)
        {
            // The default accepts any file without reading it, so Agent.Initiate does not throw
            // for it.
            return true;
        }

        public virtual void Resume(
            ITypeContext typeContext,
            IFactoryContext factoryContext) 
        {

        }

        public virtual void HandleConversation(IAgentContext sender, ConversationArgs args)
        {
            // Conversations are rejected and then closed, so an agent whose template does not
            // override this takes no part in them.
            args.Conversation.Reject();
            args.Conversation.Close();
        }
    }
}
