namespace AgentService.Platform.MTS
{
	/// <summary>
	/// The states of a conversation. The spellings of the same state share one value.
	/// </summary>
	public enum ConversationState
	{
		/// <summary>
		/// Aliases share one value, so a switch can name only one of them, and ToString of a shared
		/// value may return any of its names.
		/// </summary>
		Initial = 0,
		INITIATED = Initial,
		Requested,
		RECEIVING = Requested,
		Accepted,
		ACCEPTED = Accepted,
		ACTIVE = Accepted,
		Communicating,
		REPLYING = Communicating,
		Rejected,
		REJECTED = Rejected,
		DENIED = Rejected,
		Completed,
		COMPLETED = Completed,
		Failed,
		FAILED = Failed,
		Closed = Failed,
		CLOSED = Failed,
		UNKNOWN,
		MC_ENDED,
		MC_TERMINATED,
		MC_TERMINATING
	}
}
