using System.Runtime.Serialization;
using AgentService.Platform;
using AgentService.Platform.AMS;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// An event waiting for a remote platform to fetch it: a message or a conversation for one of its agents
	/// </summary>
	[DataContract]
	[KnownType(typeof(RemoteConversationDescriptor))]
	public class RemoteEvent
	{
		/// <summary>
		/// Creates the event for an agent
		/// </summary>
		/// <param name="aid">the agent the event is for</param>
		/// <param name="type">what happened</param>
		/// <param name="sender">who raised it</param>
		/// <param name="content">the conversation id of a message, or the descriptor of a requested conversation</param>
		public RemoteEvent(AID aid, PlatformEvent type, object sender, object content)
		{
			Aid = aid;
			Type = type;
			Sender = sender;
			Content = content;
		}

		/// <summary>
		/// Public data members let the contract serializer carry all four fields. Content is typed
		/// object, hence the KnownType for the conversation descriptor.
		/// </summary>
		[DataMember] public AID Aid;
		[DataMember] public PlatformEvent Type;
		[DataMember] public object Sender;
		[DataMember] public object Content;
	}
}
