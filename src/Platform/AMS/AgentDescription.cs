using System;
using System.Runtime.Serialization;

namespace AgentService.Platform.AMS
{
	/// <summary>
	/// The description of an agent registered in the white pages of the AMS
	/// </summary>
	[Serializable]
	[DataContract]
	public class AgentDescription
	{
		/// <summary>
		/// Both [Serializable] and [DataMember] apply, so these fields go through binary and data
		/// contract serialization alike; renaming a field changes the serialized form.
		/// </summary>
		[DataMember] private AID aid;
		[DataMember] private string ownership;
		[DataMember] private AgentState state;
		[DataMember] private bool persistent;
		[DataMember] private int token;

		/// <summary>
		/// Creates the description of a registered agent
		/// </summary>
		/// <param name="aid">the identifier of the agent</param>
		/// <param name="ownership">the owner of the agent</param>
		/// <param name="state">the state of the agent</param>
		/// <param name="persistent">true if the agent is persisted</param>
		/// <param name="token">the token of the AMS that registered the agent</param>
		public AgentDescription(AID aid, string ownership, AgentState state, bool persistent, int token)
		{
			// Arguments are stored as given; a null aid makes AgentDescriptionCollection.IndexOf
			// throw when it reaches this description.
			this.aid = aid;
			this.ownership = ownership;
			this.state = state;
			this.persistent = persistent;
			this.token = token;
		}

		/// <summary>
		/// Gets the identifier of the agent
		/// </summary>
		public AID AID { get { return aid; } }
		/// <summary>
		/// Gets whether the agent is persisted
		/// </summary>
		public bool IsPersistent { get { return persistent; } }
	}
}
