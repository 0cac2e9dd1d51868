/*
 * Messaging client that combines the message service and runtime binding with a stop-agent
 * delegate.
 */
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
    public interface IMsgClient : IMsgService, IRuntimeBindable
    {
        AgentDelegate GetStopAgentDelegate();
    }
}
