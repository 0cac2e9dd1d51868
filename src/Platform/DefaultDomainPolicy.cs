/*
 * Builds a copy of the given AID that keeps the name, HAP name, domain requirement and first
 * address. An empty domain name is replaced by the agent's own name, so an agent "bob" with no
 * domain gets domain "bob".
 */
using AgentService.Agent;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.Configuration;
using AgentService.Platform.Modules;

namespace AgentService.Platform
{
	internal class DefaultDomainPolicy : IDomainPolicy
	{
		public DefaultDomainPolicy()
		{
		}
		
		#region IDomainPolicy Members
		public AID GetAIDfor(AID aid, string templateName)
		{
			AID newAID;
			if (aid.DomainName == "")
			{
				newAID = new AID(aid.Name, aid.HapName, aid.RequireDomain, aid.Name, aid.Addresses[0]);
			}
			else
			{
				newAID = new AID(aid.Name, aid.HapName, aid.RequireDomain, aid.DomainName, aid.Addresses[0]);
			}
			
			return newAID;
		}
		#endregion
	}
}
