using System;

using AgentService.Platform.AMS;


namespace AgentService.Platform.Modules.Default
{	
	public class IncomingConversationEventArgs : EventArgs
	{
		private AID az;
		
		public AID aid
		{
			get { return az; }
			set { az = value; }
		}

		public IncomingConversationEventArgs(AID aid) : base()
		{
			this.aid = aid;
		}
	}
}
