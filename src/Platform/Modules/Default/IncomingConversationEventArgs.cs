/*
 * Event data for an incoming conversation, carrying the AID of the agent involved.
 */
using System;

using AgentService.Platform.AMS;


namespace AgentService.Platform.Modules.Default
{	
	public class IncomingConversationEventArgs : EventArgs
	{
		private AID agentId;
		
		public AID aid
		{
			get { return agentId; }
			set { agentId = value; }
		}

		public IncomingConversationEventArgs(AID aid) : base()
		{
			this.aid = aid;
		}
	}
}
