/*
 * Declares the contract for every module the platform hosts: identity and category, capability
 * checks by interface name, error reporting, attaching to and detaching from a platform context,
 * and install and uninstall.
 */
namespace AgentService.Platform.Modules
{
	using AgentService.Platform;

	/// <summary>
	/// Base interface for the modules hosted by the platform.
	/// </summary>
	public interface IPlatformModule
	{
		string Name { get; }

		string Description { get; }

		ModuleCategory Category { get; }

		bool IsMain { get; }

		bool CanSupport(string capabilityInterface);

		IModuleError GetLastError();

		bool Attach(IPlatformContext hostingPlatform, ModuleInfo info);

		bool Detach();

		/// <summary>
		/// Install fills the InstallationInfo passed by ref, and UnInstall later takes such a
		/// record back.
		/// </summary>
		bool Install(IPlatformContext context, ModuleInfo info, ref InstallationInfo instInfo);

		bool UnInstall(InstallationInfo instInfo);
	}
}
