/*
 * Serializable set of five conversation message kinds, numbered 0 to 4.
 */
using System;

namespace AgentService.Agent.Runtime
{
    [Serializable]
    public enum ConversationProtocol
    {
        Propose = 0,
        Reply = 1,
        Deny = 2,
        Close = 3,
        Signal = 4
    };
}
