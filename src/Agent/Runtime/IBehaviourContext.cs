/*
 * Extends the agent context with four WaitForTermination overloads that select behaviours by type
 * or by name, one or several at once through params arrays.
 */
using System;
using AgentService.Agent.Runtime;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{    
    public interface IBehaviourContext : IAgentContext
    {
        #region behaviours life cycle related methods
        void WaitForTermination(Type behaviourType);
        void WaitForTermination(params Type[] behaviourTypes);
        void WaitForTermination(string behaviourName);
        void WaitForTermination(params string[] behaviourNames);
        #endregion
    }
}
