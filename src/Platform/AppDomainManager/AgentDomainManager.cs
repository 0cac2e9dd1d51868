using System;
using System.Security;

using AgentService.Agent;
using AgentService.Platform;
using AgentService.Platform.Utility;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Exceptions;

namespace AgentService.Agent.Runtime 
{
	public class AgentDomainManager : AppDomainManager, IAgentDomainManager
	{
	}
}
