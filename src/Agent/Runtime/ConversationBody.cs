using System;
using System.Runtime.Serialization;
using AgentService.Ontology;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// The body of the messages that open, accept, reject, signal and close a conversation
	/// </summary>
	[Serializable]
	[DataContract]
	public class ConversationBody : MessageBody
	{
		[DataMember] private string convId;
		[DataMember] private AID initiator;
		/// <summary>
		/// Verb defaults to Propose, so the two-argument constructor builds the body that opens a
		/// conversation.
		/// </summary>
		[DataMember] private ConversationProtocol verb = ConversationProtocol.Propose;
		[DataMember] private OntologyTypeDescriptor ontology = new OntologyTypeDescriptor();

		/// <summary>
		/// Creates the body that proposes the conversation convId
		/// </summary>
		public ConversationBody(string convId, AID initiator)
		{
			this.convId = convId;
			this.initiator = initiator;
		}
		/// <summary>
		/// Creates the body of a step of the conversation convId
		/// </summary>
		public ConversationBody(string convId, AID initiator, ConversationProtocol verb) : this(convId, initiator)
		{
			// This runs after the chained two-argument constructor, so it replaces the Propose
			// default.
			this.verb = verb;
		}

		public string ConvId { get { return convId; } }
		public AID Initiator { get { return initiator; } }
		public ConversationProtocol Verb { get { return verb; } set { verb = value; } }
		/// <summary>
		/// Ontology starts as an empty descriptor rather than null when the object is built through
		/// a constructor.
		/// </summary>
		public OntologyTypeDescriptor Ontology { get { return ontology; } set { ontology = value; } }
	}
}
