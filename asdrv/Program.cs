using System;
using System.IO;
using AgentService.Platform;
using AgentService.Platform.Configuration;

namespace AgentService
{
	/// <summary>
	/// The AgentService platform starter.
	///   asdrv install &lt;install file&gt;    installs a platform
	///   asdrv uninstall &lt;install file&gt;  uninstalls it
	///   asdrv                           binds to the platform installed in the folder of asdrv.exe,
	///                                   starts and runs it, and shuts it down at the end of its input
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string home = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			PlatformController controller = new PlatformController(new FileSystem(home));
			ManagerFactory factory = new XmlManagerFactory();
			string mode = args.Length > 1 ? args[0] : "";
			switch (mode)
			{
				case "install":
					return controller.InstallPlatform(args[1], factory) ? 0 : 1;
				case "uninstall":
					return controller.Uninstall(args[1], factory) ? 0 : 1;
				default:
					controller.BindToPlatform(Path.Combine(Platform.Platform.ConfDir, Platform.Platform.DefaultConfigurationFile), factory);
					if (controller.PlatformState != PlatformState.Idle) return 1;
					controller.StartPlatform();
					controller.RunPlatform();
					while (Console.In.ReadLine() != null) { }
					controller.ShutdownPlatform();
					return 0;
			}
		}
	}
}
