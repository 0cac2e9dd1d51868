using AgentService.Agent.Knowledge;
using AgentService.Agent;

namespace AgentService.Platform.AMS
{
	/// <summary>
	/// Contains the knowledge about the agents in the platform
	/// </summary>
	public class AMSKnowledge : Knowledge
	{
		/// <summary>
		/// Creates a new AMSKnowledge
		/// </summary>
		public AMSKnowledge()  : base()
		{
		}

		/// <summary>
		/// Only this constructor seeds an empty RegisteredAgents collection; the parameterless one
		/// adds no items.
		/// </summary>
		public AMSKnowledge(string name, PersistenceMode pMode) : base (name,pMode)
		{
			AddItem("RegisteredAgents",typeof(AgentDescriptionCollection),new AgentDescriptionCollection());
		}
	} // AMSKnowledge
}
