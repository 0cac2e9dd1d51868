using System;
using System.IO;
using System.Threading;
using AgentService.Platform;
using AgentService.Platform.Configuration;

namespace AgentService
{
	/// <summary>
	/// The AgentService platform starter.
	///   asdrv install &lt;install file&gt;    installs a platform
	///   asdrv uninstall &lt;install file&gt;  uninstalls it
	///   asdrv batch &lt;batch file&gt;       runs a batch on the platform installed in the folder of asdrv.exe
	///   asdrv                           binds to that platform, starts and runs it, and reads platform
	///                                   commands from its input; the end of the input shuts the platform down
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// the five services of the WCF server each keep pool threads waiting for requests
			ThreadPool.SetMinThreads(64, 64);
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
			}
			controller.BindToPlatform(Path.Combine(Platform.Platform.ConfDir, Platform.Platform.DefaultConfigurationFile), factory);
			if (controller.PlatformState != PlatformState.Idle) return 1;
			if (mode == "batch")
			{
				new XmlBatch().Run(controller, args[1]);
			}
			else
			{
				controller.StartPlatform();
				controller.RunPlatform();
				controller.BindToInput(Console.In);
				// a restart passes through Idle: the platform is shut down when it stays Idle
				do
				{
					while (controller.PlatformState != PlatformState.Idle) Thread.Sleep(200);
					Thread.Sleep(500);
				} while (controller.PlatformState != PlatformState.Idle);
			}
			Environment.Exit(0);
			return 0;
		}
	}
}
