/*
 * Defines the contract for an agent: lifecycle and behaviour events, identity and state
 * properties, knowledge and behaviour collections, and operations to initiate, activate, bind to a
 * runtime, move and persist itself. GetPersistent and ResumeFrom exchange the agent's data through
 * an AgentPersistent, the serializable snapshot that also carries the config file bytes. The two
 * regions group the behaviour controls and the knowledge locking and persistence calls.
 */
using AgentService.Platform.AMS;
using AgentService.Platform.Modules;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;

namespace AgentService.Agent
{
    /// <summary>
    /// AgentDelegate handlers receive only the AID; the other two delegates follow the
    /// sender-plus-arguments event pattern.
    /// </summary>
    public delegate void AgentDelegate(AID sender);
    public delegate void PersistAgentDelegate(object sender, PersistenceEventArgs args);
    public delegate void BehaviourDelegate(object sender, BehaviourArgs args);

    public interface IAgent
    {
        event AgentDelegate OnActivateAgent;
        event AgentDelegate OnReleaseAgent;
        event AgentDelegate OnStopAgent;
        event AgentDelegate OnTerminateAgent;
        event PersistAgentDelegate OnPersistAgent;
        event BehaviourDelegate OnNewBehaviour;
        event BehaviourDelegate OnStartBehaviour;
        event BehaviourDelegate OnTerminateBehaviour;
        event BehaviourDelegate OnSuspendBehaviour;
        event BehaviourDelegate OnWakeUpBehaviour;

        AID AID { get; set; }
        AgentState State { get; set; }
        bool IsPersistent { get; }
        AgentPersistent Persistent { get; set; }
        KnowledgeCollection Knowledges { get; }
        BehaviourCollection Behaviours { get; }
        TypeDescriptorCollection KnowledgeTypes { get; }
        TypeDescriptorCollection BehaviourTypes { get; }
        AgentProfile Profile { get; }
        string ConfigFileName { get;}

        void Initiate(string configFile);
        void Activate();
        void SetTemplate(AgentTemplate template);
        void CommitMove(bool bIsSourceInstance);
        void Bind(IRuntimeEx runtime);
        void ResumeFrom(AgentPersistent agentPersistent);
        AgentPersistent GetPersistent();

        #region Behaviours management functions

        void SubmitBehaviour(Behaviour.Behaviour behaviour, bool bStart);
        void SuspendBehaviour(Behaviour.Behaviour behaviour);
        void SuspendAllBehaviours();
        void WakeUpBehaviour(Behaviour.Behaviour behaviour);
        void WakeUpAllBehaviours();
        void RemoveBehaviour(Behaviour.Behaviour behaviour);
        void RemoveAllBehaviours();
        void StartBehaviours(params string[] behaviourNames);
        void StartAllBehaviours();
        void Stop();
        void Stop(bool bAbort);
        #endregion
        #region knowledges management functions
        /// <summary>
        /// Any number of knowledges can be locked in one call through params, while
        /// ReleaseKnowledge takes only the behaviour, so release works per behaviour rather than
        /// per knowledge.
        /// </summary>
        void LockKnowledge(Behaviour.Behaviour lockingBehaviour, params Knowledge.Knowledge[] myKnowledgeList);
        void PersistChanges(object sender);
        void ReleaseKnowledge(Behaviour.Behaviour releaseBehaviour);
        #endregion

    }
}
