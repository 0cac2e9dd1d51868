using System;
using AgentService.Agent;
using AgentService.Agent.Runtime;
using AgentService.Platform;

namespace AgentService.Platform.MTS
{
	/// <summary>
	/// Template of the message transport service agent.
	/// </summary>
	[Serializable]
	public class MTSTemplate : AgentTemplate
	{
		#region AgentTemplate override methods
		
		public override void Initiate(IFactoryContext factoryContext)
		{
			// Skip all these
		}
		
		public override void Resume(ITypeContext typeContext, IFactoryContext factoryContext)
		{
			// Skip all these
		}
		
		public override void Terminate()
		{
			// Skip all these
		}
		
		/// <summary>
		/// The transport agent takes no conversations. Each one offered is rejected and then
		/// closed, so none stays open.
		/// </summary>
		public override void HandleConversation(IAgentContext sender, ConversationArgs args)
		{
			args.Conversation.Reject();
			args.Conversation.Close();
		}
		
		#endregion
	}
}
