/*
 * Runs the directory facilitator as an agent whose AID combines the platform's dfName with the
 * platform name. It keeps agent descriptions in a collection that it shares with the
 * DefaultYellowPagesServer built in the constructor. Deregister passes the call to that server
 * while locking it, and always reports true. ResumeFrom refills the shared collection from
 * persisted state.
 */
using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;

using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Platform.Modules;
using AgentService.Platform.Modules.Default;

namespace AgentService.Platform.DF
{
	public class DF : AgentService.Agent.Agent
	{
		#region Private Fields

		
		private DFAgentDescriptionCollection agentDescriptions;
		private IYellowPagesServer ypServer;
		private IPlatform platform;

		#endregion Private Fields


		#region Constructors

		public DF(IPlatform platform)
		{
			this.platform = platform;
			this.aid = new AID(this.platform.dfName, this.platform.Description.Name);			
			this.agentDescriptions = new DFAgentDescriptionCollection();
			this.ypServer = new DefaultYellowPagesServer( agentDescriptions, this.aid, this.platform);

		}

		#endregion Constructors


		public bool Deregister(AID aid)
		{
			lock(ypServer)
			{
				ypServer.Deregister(aid);
			}
			return true;

		}

		#region Attributes

		internal DFAgentDescriptionCollection AgentDescriptions
		{
			get
			{ 
				return agentDescriptions;
			}
			
		}

	
		public IYellowPagesServer YellowPages
		{
			get
			{
				return ypServer;
			}
		
		}

		#endregion Attributes

		public override void ResumeFrom(AgentPersistent persistent)
		{
			base.ResumeFrom (persistent);
			// Assumes the first knowledge holds an "AgentDescriptions" item whose instance is a
			// DFAgentDescriptionCollection. Restored entries are appended to the existing
			// collection, which the yellow pages server also reads.
			KnowledgePersistent knowPersist = Knowledges[0].GetPersistent();
			foreach (DFAgentDescription description in (DFAgentDescriptionCollection)((KnowledgeItem)knowPersist.Items["AgentDescriptions"]).Instance)
				agentDescriptions.Add(description);
		}

		#region Messaging


		public void DispatchMessage(AgentMessage msg)
		{

		}

		#endregion
	}
}
