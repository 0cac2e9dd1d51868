/*
 * Carries a conversation's peer AID, conversation id and state as a data contract so they can be
 * serialized; the parameterless constructor leaves all three at their defaults.
 */
using System.Runtime.Serialization;
using AgentService.Platform.AMS;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// To be remoted
	/// </summary>
	[DataContract]
	public class RemoteConversationDescriptor
	{
		private AID peer;

		[DataMember]
		public AID Peer
		{
			
			set{ peer = value;}
			get{ return peer;}
		}
		
		private string convId;
		[DataMember]
		public string ConvId
		{
			
			set{ convId = value;}
			get{ return convId;}
		}
		private Platform.MTS.ConversationState state;
		[DataMember]
		public Platform.MTS.ConversationState State
		{
			
			set{ state = value;}
			get{ return state;}
		}

		public RemoteConversationDescriptor()
		{
		}

		/// <summary>
		/// Sets all three fields at once.
		/// </summary>
		public RemoteConversationDescriptor(AID aid, string id, Platform.MTS.ConversationState thestate)
		{
			peer = aid;
			convId = id;
			state = thestate;
		}
	}
}
