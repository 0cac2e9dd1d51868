using AgentService.Platform.MTS;

namespace AgentService.Platform.DF
{
	/// <summary>
	/// The platforms whose DFs a search may reach, read from the federation file
	/// </summary>
	public class Federation
	{
		/// <summary>
		/// The federated platforms
		/// </summary>
		public RemotePlatform[] Platforms = new RemotePlatform[0];
	}

	/// <summary>
	/// A federated platform
	/// </summary>
	public class RemotePlatform
	{
		/// <summary>
		/// The name of the platform
		/// </summary>
		public string Name;
		/// <summary>
		/// Whether it is a platform or a console
		/// </summary>
		public PlatformType TypeOfPlatform;
	}
}
