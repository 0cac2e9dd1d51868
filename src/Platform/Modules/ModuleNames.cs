/*
 * Gathers the fully qualified interface names of the platform modules as string constants.
 */
namespace AgentService.Platform.Modules
{
	/// <summary>
	/// A "namespace" for the constants which contain module names
	/// </summary>
	public class ModuleNames
	{
		/// <summary>
		/// Each value is a namespace-qualified interface name, so it must change if that interface
		/// is renamed or moved.
		/// </summary>
		public static readonly string Module = "AgentService.Platform.Modules.IPlatformModule";
		public static readonly string Storage = "AgentService.Platform.Modules.IStorageModule";
		public static readonly string Messaging = "AgentService.Platform.Modules.IMessagingModule";
		public static readonly string Logging = "AgentService.Platform.Modules.ILoggingModule";
		public static readonly string Persistence = "AgentService.Platform.Modules.IPersistenceModule";

		public ModuleNames()
		{
		}
	}
}
