namespace AgentService.Agent.Runtime
{
	using System;

	using AgentService.Platform.AMS;
	using AgentService.Platform.DF;
	
	#region Interface IYellowPagesServer

	/// <summary>
	/// Interface for the YP server of the platform. Allows registration and querying.
	/// </summary>
	public interface IYellowPagesServer
	{
		/// <summary>
		/// The same four search overloads as the WCF client, without operation names because this
		/// interface is not a service contract.
		/// </summary>
		DFAgentDescription[] SearchAgent(ServiceDescription sd);

		DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags);

		DFAgentDescription[] SearchAgent(ServiceDescription sd, SearchConstraints constraint);

		DFAgentDescription[] SearchAgent(ServiceDescription sd,	ServiceComparison flags, SearchConstraints constraint);

		void Register(DFAgentDescription description);
		
		void Edit(DFAgentDescription description);
		
		/// <summary>
		/// Deregistration here always needs the AID; there is no parameterless form.
		/// </summary>
		void Deregister(AgentService.Platform.AMS.AID aid);
	}

	#endregion

	#region Helper Enums

	
	/// <summary>
	/// Names a search overload shape: description plus constraints, or description, comparison
	/// flags and constraints.
	/// </summary>
	public enum SearchAgentType
	{
		ServiceAndConstraints,
		ServiceFlagsAndConstraints
	}

	#endregion

	/// <summary>
	/// Delegate raised when a message arrives.
	/// </summary>
	public delegate void MessageArrivedDelegate(object sender, MessageArgument args);
}
