/*
 * Agent-level exception that passes its message unchanged to the shared base exception.
 */
using AgentService.Generic;

namespace AgentService.Agent
{
    public class AgentException : AgentServiceException
    {
        public AgentException(string message)
            : base(message)
        {
        }
    }
}
