/*
 * Builds a copy of the given AID with its name, HAP name and first address, but with the domain
 * requirement false and an empty domain name.
 */
using AgentService.Agent;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.Configuration;
using AgentService.Platform.Modules;

namespace AgentService.Platform
{
	internal class NoDomainPolicy : IDomainPolicy
	{
		public NoDomainPolicy()
		{
		}

		#region IDomainPolicy Members
		public AID GetAIDfor(AID aid, string templateName)
		{
			return new AID(aid.Name, aid.HapName, false, "", aid.Addresses[0]);
		}
		#endregion
	}
}
