/*
 * Two MessageFilter subclasses defined by predicates. One passes messages whose conversation ID
 * equals a given string. The other, shared through a static instance, passes only messages that
 * have no ConversationBody and whose conversation ID is "SimpleMessage".
 */
using System;

using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
	[Serializable]
	public class NoConvMessageFilter : MessageFilter
	{
		private static NoConvMessageFilter instance = new NoConvMessageFilter();
		
		public static NoConvMessageFilter Instance
		{
			get { return instance; }
		}
		
		public NoConvMessageFilter()
			: base((msg) => msg.Body as ConversationBody == null && msg.ConversationId.Equals("SimpleMessage"))
		{
		}
	}
	
	/// <summary>
	/// A message filter class based on conversation ID.
	/// </summary>
	public class ConvMessageFilter : MessageFilter
	{
		#region Publics
		protected string convId;
		public string ConvId { get { return convId; } }
		public ConvMessageFilter(string convId) : base(msg => msg.ConversationId == convId) { this.convId = convId; }
		#endregion
	}
}
