namespace AgentService.Platform.AMS
{
	/// <summary>
	/// The states of an agent in the platform
	/// </summary>
	/// <remarks>AS_NULL and INITIATED name the same state as Unknown: registered but not yet active</remarks>
	public enum AgentState
	{
		Unknown = 0,
		/// <summary>
		/// The aliases share 0, so ToString may print any of the three names.
		/// </summary>
		AS_NULL = Unknown,
		INITIATED = Unknown,
		Active,
		Suspended,
		Waiting,
		Transit,
		Killed,
		AS_TERMINATED
	}
}
