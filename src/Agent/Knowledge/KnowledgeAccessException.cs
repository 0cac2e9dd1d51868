/*
 * Signals use of a knowledge item that the calling behaviour has not locked.
 */
namespace AgentService.Agent.Knowledge
{
	public class KnowledgeAccessException : KnowledgeException
	{
		public KnowledgeAccessException(string knowledgeName) : base(knowledgeName, "The knowledge is not locked by the behaviour") {}
	}
}
