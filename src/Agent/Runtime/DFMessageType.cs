/*
 * Marks a DF message as a search query or as its reply.
 */
namespace AgentService.Agent.Runtime
{
    public enum DFMessageType
    {
        Query =0,
        Reply =1
    }
}
