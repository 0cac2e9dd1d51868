namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// The manager of the application domains that agents run in
	/// </summary>
	public interface IAgentDomainManager
	{
	}
}
