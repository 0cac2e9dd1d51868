/*
 * Declares the WCF contract agents use to search, register, edit and deregister yellow-pages
 * entries. Its operations mirror IYellowPagesServer, and event binding comes through
 * IRuntimeBindable.
 */
namespace AgentService.Agent.Runtime
{
	using System.ServiceModel;

	using AgentService.Platform.DF;
	
	#region Interface IYellowPagesClient

	/// <summary>
	/// WCF ServiceContract interface for the YP client of agents or platforms with WCF inconming/outgoing divergency.
	/// </summary>
	[ServiceContract()]
	[ServiceKnownType(typeof(AgentService.Platform.Modules.AgentTemplateDescriptor))]
	[ServiceKnownType(typeof(AgentService.Platform.Modules.KnowledgeDescriptor))]
	[ServiceKnownType(typeof(AgentService.Platform.Modules.BehaviourDescriptor))]
	public interface IYellowPagesClient : IRuntimeBindable
    {
		/// <summary>
		/// WCF needs a unique name for each operation, so every SearchAgent overload carries its
		/// own OperationContract Name.
		/// </summary>
		[OperationContract(Name = "SearchAgent_Description")]
		DFAgentDescription[] SearchAgent(ServiceDescription sd);

		[OperationContract(Name = "SearchAgent_Description_Comparison")]
		DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags);

		[OperationContract(Name = "SearchAgent_Description_Constraint")]
		DFAgentDescription[] SearchAgent(ServiceDescription sd, SearchConstraints constraint);

		/// <summary>
		/// Combines both refinements: the comparison flags and the search constraints.
		/// </summary>
		[OperationContract(Name = "SearchAgent_Description_Comparison_Constraint")]
		DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags, SearchConstraints constraint);
		
		/// <summary>
		/// Register and Edit both take a full DFAgentDescription.
		/// </summary>
		[OperationContract]
		void Register(DFAgentDescription description);

		[OperationContract]
		void Edit(DFAgentDescription description);

		/// <summary>
		/// Has no OperationContract attribute, so WCF does not expose it; remotely only the AID
		/// overload below can be called.
		/// </summary>
		void Deregister();

		[OperationContract]
		void Deregister(AgentService.Platform.AMS.AID aid);
	}

	#endregion
}
