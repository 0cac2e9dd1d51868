using System;
using System.Runtime.Serialization;

namespace AgentService.Platform.AMS
{
	/// <summary>
	/// The Agent Identifier: the name of an agent inside the platform (hap) where it lives.
	/// </summary>
	/// <remarks>
	/// Two AIDs are equal when they have the same name and the same platform name.
	/// </remarks>
	[Serializable]
	[DataContract]
	public class AID
	{
		/// <summary>
		/// The name of the AMS agent of every platform
		/// </summary>
		public static readonly string AMS = "ams";

		/// <summary>
		/// All five fields are data members, so an AID crosses WCF with its domain and addresses.
		/// Only name and hapName take part in equality.
		/// </summary>
		[DataMember] private string name;
		[DataMember] private string hapName;
		[DataMember] private bool requireDomain;
		[DataMember] private string domainName = "";
		[DataMember] private string[] addresses = new string[0];

		/// <summary>
		/// Creates the identifier of the agent name living in the platform hapName
		/// </summary>
		public AID(string name, string hapName) : this(name, hapName, false, "")
		{
		}
		/// <summary>
		/// Creates the identifier of an agent belonging to a domain
		/// </summary>
		public AID(string name, string hapName, bool requireDomain, string domainName)
		{
			this.name = name;
			this.hapName = hapName;
			this.requireDomain = requireDomain;
			// A null domain becomes "", so DomainName is never null.
			this.domainName = domainName ?? "";
		}
		/// <summary>
		/// Creates the identifier of an agent belonging to a domain and reachable at the given address
		/// </summary>
		public AID(string name, string hapName, bool requireDomain, string domainName, string address)
			: this(name, hapName, requireDomain, domainName)
		{
			// A null address leaves the empty array.
			if (address != null) addresses = new string[] { address };
		}

		/// <summary>
		/// Gets the name of the agent
		/// </summary>
		public string Name { get { return name; } }
		/// <summary>
		/// Gets the name of the platform where the agent lives
		/// </summary>
		public string HapName { get { return hapName; } }
		/// <summary>
		/// Gets the name unique among platforms: name@hap
		/// </summary>
		public string GlobalName { get { return name + "@" + hapName; } }
		/// <summary>
		/// Gets whether the agent requires a domain
		/// </summary>
		public bool RequireDomain { get { return requireDomain; } }
		/// <summary>
		/// Gets the domain of the agent
		/// </summary>
		public string DomainName { get { return domainName; } }
		/// <summary>
		/// Gets the transport addresses of the agent
		/// </summary>
		public string[] Addresses { get { return addresses; } }

		public override bool Equals(object obj)
		{
			AID other = obj as AID;
			// requireDomain, domainName and addresses are ignored. Two AIDs that differ only in
			// those fields are equal and share a Hashtable key.
			return !ReferenceEquals(other, null) && other.name == name && other.hapName == hapName;
		}

		public static bool operator ==(AID a, AID b)
		{
			// Handles null on either side without calling Equals on null.
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(AID a, AID b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			// Hashing GlobalName stays consistent with Equals, since GlobalName is built from the
			// same two fields.
			return GlobalName.GetHashCode();
		}

		public override string ToString()
		{
			return GlobalName;
		}
	}
}
