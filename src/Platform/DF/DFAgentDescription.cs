using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AgentService.Platform.AMS;

namespace AgentService.Platform.DF
{
	/// <summary>
	/// The description of an agent in the yellow pages: the agent and the services it offers
	/// </summary>
	[Serializable]
	[DataContract]
	public class DFAgentDescription
	{
		[DataMember] private AID aid;
		/// <summary>
		/// Initialised empty so a newly constructed description always has a Services list to add
		/// to.
		/// </summary>
		[DataMember] private List<ServiceDescription> services = new List<ServiceDescription>();

		/// <summary>
		/// Gets or sets the agent offering the services
		/// </summary>
		public AID Aid { get { return aid; } set { aid = value; } }
		/// <summary>
		/// Gets the services the agent offers
		/// </summary>
		public List<ServiceDescription> Services { get { return services; } }
	}

	/// <summary>
	/// Which fields of two service descriptions must match
	/// </summary>
	[Flags]
	public enum ServiceComparison
	{
		/// <summary>
		/// The values are bit flags: NameAndType sets both bits, so both fields must match.
		/// </summary>
		NameOnly = 1,
		TypeOnly = 2,
		NameAndType = NameOnly | TypeOnly
	}

	/// <summary>
	/// A service offered by an agent
	/// </summary>
	[Serializable]
	[DataContract]
	public class ServiceDescription
	{
		/// <summary>
		/// The name of the service
		/// </summary>
		[DataMember] public string Name;
		/// <summary>
		/// The type of the service
		/// </summary>
		[DataMember] public string Type;

		/// <summary>
		/// Tells whether this service matches the searched one on the fields the comparison names
		/// </summary>
		public bool Match(ServiceDescription sd, ServiceComparison flags)
		{
			// A field whose flag is not set is ignored, so with no flags every service matches.
			// Strings compare by ordinal equality, so a null field matches only null.
			if ((flags & ServiceComparison.NameOnly) != 0 && Name != sd.Name) return false;
			if ((flags & ServiceComparison.TypeOnly) != 0 && Type != sd.Type) return false;
			return true;
		}
	}
}
