/*
 * Knowledge error with a fixed message saying the named knowledge is not locked by the behaviour.
 */
using AgentService.Generic;

namespace AgentService.Agent.Knowledge
{
	public class KnowledgeUnlockedException : KnowledgeException
	{
		public KnowledgeUnlockedException(string knowledgeName) : base (knowledgeName, "The knowledge is not locked by the bahaviour")
		{
		}
	}
}
