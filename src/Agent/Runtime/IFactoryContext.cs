using System;
using AgentService.Agent.Knowledge;

namespace AgentService.Agent.Runtime
{
    public interface IFactoryContext
    {
        /// <summary>
        /// That enbales the creation of behaviours
        /// </summary>
        void CreateBehaviour(Type type, string name, params string[] knowledges);
        /// <summary>
        /// Unlike CreateBehaviour, it takes a PersistenceMode, and args is an untyped params list.
        /// </summary>
        void CreateKnowledge(Type type, string name, PersistenceMode pMode, params object[] args);
    }
}
