using System;
using System.IO;

namespace AgentService.Platform.Modules.Default
{
	/// <summary>
	/// What the default core modules share: their identity, their last error, the platform they are attached to
	/// </summary>
	public abstract class DefaultModule : IPlatformModule
	{
		private string name;
		private string description;
		private ModuleCategory category;
		private IModuleError lastError;
		protected IPlatformContext context;
		protected ModuleInfo info;

		protected DefaultModule(string name, string description, ModuleCategory category)
		{
			this.name = name;
			this.description = description;
			this.category = category;
		}

		public string Name { get { return name; } }
		public string Description { get { return description; } }
		public ModuleCategory Category { get { return category; } }
		public bool IsMain { get { return true; } }

		public bool CanSupport(string capabilityInterface)
		{
			return GetType().GetInterface(capabilityInterface) != null;
		}

		public IModuleError GetLastError()
		{
			return lastError;
		}

		/// <summary>
		/// Records the error of a failed operation
		/// </summary>
		protected bool Fail(string description, Exception exception = null)
		{
			lastError = new ModuleError(-1, this, description, exception);
			return false;
		}

		/// <summary>
		/// Attaches the module to the platform that loaded it
		/// </summary>
		public bool Attach(IPlatformContext hostingPlatform, ModuleInfo info)
		{
			context = hostingPlatform;
			this.info = info;
			try
			{
				return OnAttach();
			}
			catch (Exception e)
			{
				return Fail(e.Message, e);
			}
		}

		/// <summary>
		/// Prepares the module to serve the attached platform
		/// </summary>
		protected abstract bool OnAttach();

		public virtual bool Detach()
		{
			return true;
		}

		/// <summary>
		/// Records the module's installation in the platform's repository
		/// </summary>
		public virtual bool Install(IPlatformContext context, ModuleInfo info, ref InstallationInfo instInfo)
		{
			instInfo = new ModuleInstallationInfo(info.FullTypeName);
			return true;
		}

		public bool UnInstall(InstallationInfo instInfo)
		{
			return true;
		}

		/// <summary>
		/// Gets a folder of the platform, creating it when missing
		/// </summary>
		protected string PlatformFolder(string folder)
		{
			string path = Path.Combine(context.PlatformBaseDir, folder);
			Directory.CreateDirectory(path);
			return path;
		}
	}

	/// <summary>
	/// The installation information of a default module: its type and when it was installed
	/// </summary>
	[Serializable]
	public class ModuleInstallationInfo : InstallationInfo
	{
		public readonly string FullTypeName;
		public readonly DateTime Installed = DateTime.Now;

		public ModuleInstallationInfo(string fullTypeName)
		{
			FullTypeName = fullTypeName;
		}
	}
}
