/*
 * Internal callback type that receives only the sender object, without arguments.
 */
namespace AgentService.Agent.Knowledge
{
    internal delegate void KnowledgeChangedDelegate(object sender);
}
