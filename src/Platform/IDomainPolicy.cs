/*
 * Declares an internal policy that derives an AID from an AID and a template name.
 */
namespace AgentService.Platform
{
	using AgentService.Platform.AMS;

	// domain interface
	internal interface IDomainPolicy
	{
		AID GetAIDfor(AID aid, string templateName);
	}
}
