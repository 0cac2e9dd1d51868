/*
 * Runtime-bindable logging client that appends messages at a level and opens or closes sessions by
 * token.
 */
using AgentService.Platform.Modules;

namespace AgentService.Agent.Runtime
{
    public interface ILogClient : IRuntimeBindable
    {
        void Append(LoggingLevel level, string message);
        void CloseSession(int token);
        void OpenSession(int token);
    }
}
