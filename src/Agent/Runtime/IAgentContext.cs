using AgentService.Platform.AMS;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
    /// <summary>
    /// Rappresenta una property che offre informazioni sul contesto di esecuzione dell'agente
    /// </summary>
    public interface IAgentContext : IFactoryContext
    {
        string[] BehaviourNames { get; }

        /// <summary>
        /// The conversation is attached to a behaviour identified by its name, not by an instance.
        /// </summary>
        void AddConversation(string behaviourName, IConversation conversation);
        void StartBehaviour(string behaviourName);
    }
}
