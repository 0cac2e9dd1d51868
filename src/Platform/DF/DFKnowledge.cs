/*
 * Knowledge item that, when built with a name and mode, starts with an empty AgentDescriptions
 * collection.
 */
using AgentService.Agent.Knowledge;

namespace AgentService.Platform.DF
{
	public class DFKnowledge : Knowledge
	{
		public DFKnowledge()
		{
		}

		public DFKnowledge(string name, PersistenceMode pMode):base(name,pMode)
		{
			AddItem("AgentDescriptions",typeof(DFAgentDescriptionCollection),new DFAgentDescriptionCollection());
		}
	}
}
