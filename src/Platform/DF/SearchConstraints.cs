using System;
using System.Runtime.Serialization;

namespace AgentService.Platform.DF
{
	/// <summary>
	/// How a search spreads over the federated platforms
	/// </summary>
	public enum SearchMethod
	{
		/// <summary>
		/// Local, Breadth and Depth are the only ways the search can spread; the field holding the
		/// choice is a data member, so it is serialized along with the depth and result limits.
		/// </summary>
		Local,
		Breadth,
		Depth
	}

	/// <summary>
	/// The limits of a search in the yellow pages
	/// </summary>
	[Serializable]
	[DataContract]
	public class SearchConstraints
	{
		/// <summary>
		/// Only the fields are data members; the read-only properties just return them after
		/// deserialization.
		/// </summary>
		[DataMember] private int maxDepth;
		[DataMember] private int maxResults;
		[DataMember] private SearchMethod method;

		/// <summary>
		/// Creates the limits of a search
		/// </summary>
		/// <param name="maxDepth">how many platforms away the search goes</param>
		/// <param name="maxResults">how many results at most, -1 for all</param>
		/// <param name="method">how the search spreads</param>
		public SearchConstraints(int maxDepth, int maxResults, SearchMethod method)
		{
			this.maxDepth = maxDepth;
			this.maxResults = maxResults;
			this.method = method;
		}

		/// <summary>
		/// There are no setters, so the limits are fixed once created. MaxResults of -1 means all
		/// results.
		/// </summary>
		public int MaxDepth { get { return maxDepth; } }
		public int MaxResults { get { return maxResults; } }
		public SearchMethod Method { get { return method; } }
	}
}
