/*
 * Binds one agent's name to a platform console so callers can append messages without repeating
 * the name. Each call forwards to the console with the stored name first.
 */
using System;
using AgentService.Platform;

namespace AgentService.Agent.Runtime
{
    [Serializable]
    public class ConsoleProxy
    {
        private string agentName;
        private IAgentConsole console;

        public ConsoleProxy(string agentName, IAgentConsole console)
        {
            // The arguments are checked in order, so a null name throws before the console is
            // looked at, and no partly built proxy can exist.
            if (agentName == null)
            {
                throw new ArgumentNullException("agentName", "Reference to the agent name cannot be null");
            }
            this.agentName = agentName;

            if (console == null)
            {
                throw new ArgumentNullException("console", "Reference to the platform console cannot be null");
            }
            this.console = console;
        }

        public void AppendMessage(string message, params object[] args)
        {
            console.AppendMessage(agentName, message, args);
        }

        public void AppendMessage(string message)
        {
            console.AppendMessage(agentName, message);
        }
    }
}
