/*
 * Exposes agent lifecycle and behaviour events to subscribers; unlike IAgent it declares no
 * persistence or wake-up event.
 */
namespace AgentService.Agent.Runtime
{
    public interface IAgentEventProxy
    {
        event AgentDelegate OnActivateAgent;
        event AgentDelegate OnStopAgent;
        event AgentDelegate OnReleaseAgent;
        event AgentDelegate OnTerminateAgent;
        event BehaviourDelegate OnNewBehaviour;
        event BehaviourDelegate OnStartBehaviour;
        event BehaviourDelegate OnSuspendBehaviour;
        event BehaviourDelegate OnTerminateBehaviour;
    }
}
