namespace AgentService.Platform
{
	/// <summary>
	/// The states of a platform. The spellings of the same state share one value;
	/// the states a platform passes through while changing carry the Transient bit.
	/// </summary>
	public enum PlatformState
	{
		ERROR = -1,
		Idle = 0,
		UNBOUND = Idle,
		Ready = 1,
		READY_TO_RUN = Ready,
		Startup = Ready,
		Running = 2,
		RUNNING = Running,
		All = Ready | Running,
		Transient = 0x10,
		Starting = Transient | 1,
		Activating = Transient | 2,
		Stopping = Transient | 3,
		Closing = Transient | 4
	}
}
