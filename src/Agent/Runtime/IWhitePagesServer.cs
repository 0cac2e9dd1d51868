namespace AgentService.Agent.Runtime
{
	using AgentService.Platform.AMS;

	#region  Interface IWhitePagesServer

	/// <summary>
	/// Interface for white pages server.
	/// </summary>
	public interface IWhitePagesServer
	{
		/// <summary>
		/// Searches the registered agents by pattern.
		/// </summary>
		AgentDescription[] Search(string pattern);

		/// <summary>
		/// Matches the full name rather than a pattern, returning a single description.
		/// </summary>
		AgentDescription SearchExact(string name);
	}

	#endregion
}
