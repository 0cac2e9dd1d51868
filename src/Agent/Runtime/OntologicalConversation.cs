/*
 * Each class hands its base a descriptor built from the given ontology, so the proposal names the
 * ontology by type name and full type name instead of "native".
 */
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// A conversation whose proposal names the ontology its messages follow
	/// </summary>
	public class OntologicalConversation : Conversation, IOntologicalConversation
	{
		internal OntologicalConversation(IMsgClient msgClient, AID owner, AID peer, AgentService.Ontology.Ontology ontology)
			: base(msgClient, owner, peer, new AgentService.Ontology.OntologyTypeDescriptor(ontology))
		{
		}

		/// <summary>
		/// On the answering side the descriptor comes from the ontology argument, not from the
		/// received proposal.
		/// </summary>
		internal OntologicalConversation(IMsgClient msgClient, AgentMessage message, AgentService.Ontology.Ontology ontology)
			: base(msgClient, message, new AgentService.Ontology.OntologyTypeDescriptor(ontology))
		{
		}
	}

	/// <summary>
	/// A remote conversation whose proposal names the ontology its messages follow
	/// </summary>
	public class RemoteOntologicalConversation : RemoteConversation, IOntologicalConversation
	{
		internal RemoteOntologicalConversation(RemoteMsgClient msgClient, AID owner, AID peer, AgentService.Ontology.Ontology ontology)
			: base(msgClient, owner, peer, new AgentService.Ontology.OntologyTypeDescriptor(ontology))
		{
		}

		/// <summary>
		/// Same as the local answering constructor, through a RemoteMsgClient.
		/// </summary>
		internal RemoteOntologicalConversation(RemoteMsgClient msgClient, AgentMessage message, AgentService.Ontology.Ontology ontology)
			: base(msgClient, message, new AgentService.Ontology.OntologyTypeDescriptor(ontology))
		{
		}
	}
}
