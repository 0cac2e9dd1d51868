using System;
using AgentService.Agent.Behaviour;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Platform.Modules.Default
{
	/// <summary>
	/// Arguments contained in the IncomingMessageEvent
	/// </summary>
	public class IncomingMessageEventArgs : EventArgs
	{
		private AID agentId;
		/// <summary>
		/// Public setter lets any holder of these args replace the AID after construction.
		/// </summary>
		public AID aid 
		{
			get { return this.agentId; }
			set { this.agentId = value; }
		}

		/// <summary>
		/// Creates a new instance of IncomingMessageEventArgs with the given AID
		/// </summary>
		/// <param name="aid">The AID of the agent</param>
		public IncomingMessageEventArgs(AID aid)	
		{
			this.aid = aid;
		}
	}

	/// <summary>
	/// Arguments contained in the IncomingConversationMessageEvent
	/// </summary>
	public class IncomingConversationMessageEventArgs : EventArgs
	{
		private string convId;
		/// <summary>
		/// The conversation id of the incoming conversation message
		/// </summary>
		public string ConversationId
		{
			get{return convId;}
			// Private setter fixes the conversation id at construction, unlike aid, which any
			// handler can reassign.
			private set{convId=value;}
		}
		
		private AID agentId;
		/// <summary>
		/// The AID of the agent the incoming conversation message is directed to
		/// </summary>
		public AID aid 
		{
			get { return this.agentId; }
			set { this.agentId = value; }
		}

		/// <summary>
		/// Creates a new instance of IncomingConversationMessageEventArgs with the given parameters
		/// </summary>
		/// <param name="convId">The conversation id of the message</param>
		/// <param name="aid">The AID of the agent the conversation message is directed to</param>
		public IncomingConversationMessageEventArgs(string convId, AID aid)	
		{
			// Neither argument is checked, so a null or empty id or a null AID is stored as given.
			ConversationId=convId;
			this.aid = aid;
		}
	}
}
