using System;
using AgentService.Agent.Runtime;

namespace AgentService.Platform.DF
{
	/// <summary>
	/// The content of a message between the DFs of federated platforms: a search request or its reply
	/// </summary>
	[Serializable]
	public class DFBodyMessage
	{
		/// <summary>
		/// Every new message gets a fresh transaction ID; setReply overwrites it with the query's
		/// ID so the waiting sender can match the reply.
		/// </summary>
		private string transactionID = Guid.NewGuid().ToString();
		/// <summary>
		/// A message stays a query until setReply is called.
		/// </summary>
		private DFMessageType messageType = DFMessageType.Query;
		private SearchAgentType searchType;
		private ServiceDescription serviceDescription;
		private ServiceComparison serviceComparison;
		private SearchConstraints searchConstraints;
		/// <summary>
		/// Empty by default, so a query carries no descriptions rather than null.
		/// </summary>
		private DFAgentDescription[] agentDescriptions = new DFAgentDescription[0];

		/// <summary>
		/// Makes this message a search by service and constraints
		/// </summary>
		public void SearchAgent(ServiceDescription sd, SearchConstraints constraints)
		{
			// This form leaves the comparison at its zero value; the receiver tells the two forms
			// apart by SearchType.
			searchType = SearchAgentType.ServiceAndConstraints;
			serviceDescription = sd;
			searchConstraints = constraints;
		}
		/// <summary>
		/// Makes this message a search by service, comparison and constraints
		/// </summary>
		public void SearchAgent(ServiceDescription sd, ServiceComparison flags, SearchConstraints constraints)
		{
			searchType = SearchAgentType.ServiceFlagsAndConstraints;
			serviceDescription = sd;
			serviceComparison = flags;
			searchConstraints = constraints;
		}
		/// <summary>
		/// Makes this message the reply to the search of the given transaction
		/// </summary>
		public void setReply(DFAgentDescription[] descriptions, string transactionID)
		{
			messageType = DFMessageType.Reply;
			agentDescriptions = descriptions;
			this.transactionID = transactionID;
		}

		public string TransactionID { get { return transactionID; } }
		public DFMessageType MessageType { get { return messageType; } }
		public SearchAgentType SearchType { get { return searchType; } }
		public ServiceDescription ServiceDescription { get { return serviceDescription; } }
		public ServiceComparison ServiceComparison { get { return serviceComparison; } }
		public SearchConstraints SearchConstraints { get { return searchConstraints; } }
		public DFAgentDescription[] AgentDescriptions { get { return agentDescriptions; } }
	}
}
