/*
 * Converts between the platform's Configuration and XmlPlatformConfiguration, the shape of its XML
 * file. Read loads the file through XmlManagerFactory, checks the required elements and copies
 * each field across. A failure is reported through ErrorMessage and is not thrown. Write takes a
 * snapshot under the Configuration's monitor, which BeginUpdate and EndUpdate also hold, and saves
 * it after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AgentService.Platform.Modules;

namespace AgentService.Platform.Configuration
{
	/// <summary>
	/// A named setting of the platform
	/// </summary>
	public class XmlProperty
	{
		/// <summary>
		/// Each entry of the Properties dictionary is stored as an element with Key and Value
		/// attributes.
		/// </summary>
		[XmlAttribute] public string Key;
		[XmlAttribute] public string Value;
	}

	/// <summary>
	/// The configuration file of an installed platform
	/// </summary>
	[XmlRoot("PlatformConfiguration")]
	public class XmlPlatformConfiguration
	{
		/// <summary>
		/// These two flags are attributes of the root element; everything below is a child element.
		/// </summary>
		[XmlAttribute] public bool IsFirstStart;
		[XmlAttribute] public bool SkipFailedModules;
		public XmlPlatform Platform;
		public string BaseDir;
		public string RepositoryFile;
		public string CoreModulesBin;
		public string CoreModulesConf;
		public string AdditionalModulesBin;
		public string AdditionalModulesConf;
		public ModuleInfo StorageModule;
		public ModuleInfo PersistenceModule;
		public ModuleInfo MessagingModule;
		public ModuleInfo LoggingModule;
		/// <summary>
		/// Each additional module is an element named Module, and a missing list stays empty.
		/// </summary>
		[XmlArrayItem("Module")] public ModuleInfo[] AdditionalModules = new ModuleInfo[0];
		[XmlArrayItem("Property")] public XmlProperty[] Properties = new XmlProperty[0];
	}

	/// <summary>
	/// Reads and writes the XML configuration file of a platform
	/// </summary>
	public class XmlConfigurationManager : ConfigurationManager
	{
		private string file;

		public XmlConfigurationManager(string file)
		{
			this.file = file;
		}

		public override string File { get { return file; } }

		/// <summary>
		/// Reads the configuration; a configuration that cannot be read carries the reason as its error
		/// </summary>
		public override Configuration Read()
		{
			Configuration conf = new Configuration();
			XmlPlatformConfiguration xml;
			try
			{
				// Any exception from loading, such as a missing file or malformed XML, ends up as
				// the error text, so the caller checks HasErrors.
				xml = XmlManagerFactory.Load<XmlPlatformConfiguration>(file);
			}
			catch (Exception e)
			{
				conf.ErrorMessage = e.Message;
				return conf;
			}
			// Only the platform, the base folder and the four core modules are required; the other
			// paths and the repository file may be null.
			if (xml.Platform == null || xml.BaseDir == null || xml.StorageModule == null || xml.PersistenceModule == null
				|| xml.MessagingModule == null || xml.LoggingModule == null)
			{
				conf.ErrorMessage = "the platform, its base directory and its four core modules are required";
				return conf;
			}
			// Only Name and Mobile come from the file.
			conf.PlatformDescription = new PlatformDescription(xml.Platform.Name, false, xml.Platform.Mobile, "");
			conf.IsFirstStart = xml.IsFirstStart;
			conf.SkipFailedModules = xml.SkipFailedModules;
			conf.BaseDirPath = xml.BaseDir;
			conf.RepositoryFile = xml.RepositoryFile;
			conf.CoreModulesBinPath = xml.CoreModulesBin;
			conf.CoreModulesConfPath = xml.CoreModulesConf;
			conf.AdditionalModulesBinPath = xml.AdditionalModulesBin;
			conf.AdditionalModulesConfPath = xml.AdditionalModulesConf;
			conf.StorageModule = xml.StorageModule;
			conf.PersistenceModule = xml.PersistenceModule;
			conf.MessagingModule = xml.MessagingModule;
			conf.LoggingModule = xml.LoggingModule;
			// The null guards keep AdditionalModules and the property loop from working on null
			// when the serializer yields no array.
			conf.AdditionalModules = xml.AdditionalModules ?? new ModuleInfo[0];
			foreach (XmlProperty property in xml.Properties ?? new XmlProperty[0])
				conf.Properties[property.Key] = property.Value;
			return conf;
		}

		/// <summary>
		/// Writes the configuration, waiting for any change of it to end
		/// </summary>
		public override void Write(Configuration conf)
		{
			XmlPlatformConfiguration xml;
			// This is the same monitor BeginUpdate holds, so a change in progress finishes before
			// the snapshot is taken. The monitor is reentrant, so a thread inside BeginUpdate can
			// still call Write.
			lock (conf)
			{
				List<XmlProperty> properties = new List<XmlProperty>();
				foreach (KeyValuePair<string, string> property in conf.Properties)
					properties.Add(new XmlProperty { Key = property.Key, Value = property.Value });
				xml = new XmlPlatformConfiguration
				{
					IsFirstStart = conf.IsFirstStart,
					SkipFailedModules = conf.SkipFailedModules,
					Platform = new XmlPlatform { Name = conf.PlatformDescription.Name, Mobile = conf.PlatformDescription.Mobile },
					BaseDir = conf.BaseDirPath,
					RepositoryFile = conf.RepositoryFile,
					CoreModulesBin = conf.CoreModulesBinPath,
					CoreModulesConf = conf.CoreModulesConfPath,
					AdditionalModulesBin = conf.AdditionalModulesBinPath,
					AdditionalModulesConf = conf.AdditionalModulesConfPath,
					StorageModule = conf.StorageModule,
					PersistenceModule = conf.PersistenceModule,
					MessagingModule = conf.MessagingModule,
					LoggingModule = conf.LoggingModule,
					AdditionalModules = conf.AdditionalModules,
					Properties = properties.ToArray()
				};
			}
			// The save runs outside the lock, so file I/O does not hold up threads that want to
			// change the configuration.
			XmlManagerFactory.Save(file, xml);
		}
	}
}
