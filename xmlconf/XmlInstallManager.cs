/*
 * Turns an XML install file into installation data, and that data into the platform's first
 * configuration file. Read deserializes the file and copies the base directory and modules into
 * InstallationData. When the required fields are present, it stores a platform description in the
 * manager. GenerateDefaultConfigurationFile writes that stored description, so it needs a
 * successful Read or the PlatformDescription setter first. ConfigurationFile must also be set
 * before writing, because the write goes to that path.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using AgentService.Platform.Modules;

namespace AgentService.Platform.Configuration
{
	/// <summary>
	/// The install file: where the platform goes, what it is called and which modules it loads
	/// </summary>
	[XmlRoot("Installation")]
	public class XmlInstallation
	{
		[XmlAttribute] public string BaseDir;
		public XmlPlatform Platform;
		public ModuleInfo Storage;
		public ModuleInfo Persistence;
		public ModuleInfo Messaging;
		public ModuleInfo Logging;
		/// <summary>
		/// Starts as an empty array; Read still falls back to an empty array with ?? if this is
		/// null.
		/// </summary>
		[XmlArrayItem("Module")] public ModuleInfo[] AdditionalModules = new ModuleInfo[0];
	}

	/// <summary>
	/// Reads an XML install file and writes the configuration of the installed platform
	/// </summary>
	public class XmlInstallManager : InstallManager
	{
		private string installFile;
		private string configurationFile;
		private string infoMessage;
		/// <summary>
		/// Replaced only when Read finds all required fields; after an incomplete file it keeps any
		/// earlier value.
		/// </summary>
		private PlatformDescription description;

		public XmlInstallManager(string installFile)
		{
			this.installFile = installFile;
		}

		public override string InfoMessage { get { return infoMessage; } }
		public override string InstallationFile { get { return installFile; } }
		public override string ConfigurationFile
		{
			get { return configurationFile; }
			set { configurationFile = value; }
		}
		public override PlatformDescription PlatformDescription
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Reads the install file; null when it cannot be read
		/// </summary>
		public override InstallationData Read()
		{
			XmlInstallation xml;
			try
			{
				xml = XmlManagerFactory.Load<XmlInstallation>(installFile);
			}
			catch (Exception)
			{
				// Any load failure, such as a missing file or malformed XML, gives null, while a
				// readable but incomplete file gives data with ErrorMessage set.
				return null;
			}
			InstallationData data = new InstallationData
			{
				BaseDirPath = xml.BaseDir,
				Storage = xml.Storage,
				Persistence = xml.Persistence,
				Messaging = xml.Messaging,
				Logging = xml.Logging,
				AdditionalModules = xml.AdditionalModules ?? new ModuleInfo[0]
			};
			// Only the first failing check is reported: a file lacking both Platform and Logging
			// gets only the base directory message.
			if (xml.BaseDir == null || xml.Platform == null || xml.Platform.Name == null)
				data.ErrorMessage = "the base directory and the platform name are required";
			else if (xml.Storage == null || xml.Persistence == null || xml.Messaging == null || xml.Logging == null)
				data.ErrorMessage = "the four core modules are required";
			else
				description = new PlatformDescription(xml.Platform.Name, false, xml.Platform.Mobile, "");
			return data;
		}

		/// <summary>
		/// Writes the configuration of a platform installed from the given data, ready for its first bind
		/// </summary>
		public override bool GenerateDefaultConfigurationFile(InstallationData inst)
		{
			char sep = Path.DirectorySeparatorChar;
			// BaseDirPath becomes absolute, resolved against the current directory if relative;
			// module paths stay relative and use the OS separator, e.g. modules/core/bin on Linux.
			Configuration conf = new Configuration
			{
				PlatformDescription = description,
				IsFirstStart = true,
				RepositoryFile = AgentService.Platform.Platform.ConfDir + "install.rep",
				BaseDirPath = Path.GetFullPath(inst.BaseDirPath),
				CoreModulesBinPath = "modules" + sep + "core" + sep + "bin",
				CoreModulesConfPath = "modules" + sep + "core" + sep + "conf",
				AdditionalModulesBinPath = "modules" + sep + "additional" + sep + "bin",
				AdditionalModulesConfPath = "modules" + sep + "additional" + sep + "conf",
				StorageModule = inst.Storage,
				PersistenceModule = inst.Persistence,
				MessagingModule = inst.Messaging,
				LoggingModule = inst.Logging,
				AdditionalModules = inst.AdditionalModules
			};
			// The WCF server starts disabled on loopback port 8383; MsgSize 1048576 is 1024 ×
			// 1024.
			conf.Properties["System.WcfServer.Enable"] = "false";
			conf.Properties["System.WcfServer.IP"] = "127.0.0.1";
			conf.Properties["System.WcfServer.TCPPort"] = "8383";
			conf.Properties["System.WcfServer.MsgSize"] = "1048576";
			conf.Properties["System.WcfServer.CheckTime"] = "60";
			conf.Properties["System.WcfServer.Debug"] = "false";
			try
			{
				new XmlConfigurationManager(configurationFile).Write(conf);
				// Cleared on success so an earlier failure's message is not shown again.
				infoMessage = null;
				return true;
			}
			catch (Exception e)
			{
				infoMessage = e.Message;
				return false;
			}
		}
	}
}
