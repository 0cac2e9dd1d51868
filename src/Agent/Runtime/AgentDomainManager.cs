/*
 * Declares an AppDomainManager subclass for agents that adds no members of its own.
 */
using System;
using System.Security;

using AgentService.Agent;
using AgentService.Platform;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;

namespace AgentService.Agent.Runtime 
{
	public class AgentDomainManager : AppDomainManager, IAgentDomainManager
	{
	}
}
