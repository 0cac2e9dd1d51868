using System;
using System.IO;
using System.Xml.Serialization;

namespace AgentService.Platform.Configuration
{
	/// <summary>
	/// Creates the managers of the XML installation and configuration files
	/// </summary>
	public class XmlManagerFactory : ManagerFactory
	{
		public override string Format { get { return "xml"; } }

		public override ConfigurationManager CreateConfigurationManager(string configFile)
		{
			return new XmlConfigurationManager(configFile);
		}

		public override InstallManager CreateInstallManager(string installFile)
		{
			return new XmlInstallManager(installFile);
		}

		/// <summary>
		/// Reads an XML file into an object of the given type
		/// </summary>
		internal static T Load<T>(string file)
		{
			using (StreamReader reader = new StreamReader(file))
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
		}

		/// <summary>
		/// Writes an object into an XML file
		/// </summary>
		internal static void Save<T>(string file, T data)
		{
			using (StreamWriter writer = new StreamWriter(file))
				new XmlSerializer(typeof(T)).Serialize(writer, data);
		}
	}

	/// <summary>
	/// The name and capabilities of a platform, as an XML element
	/// </summary>
	public class XmlPlatform
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public bool Mobile;
	}
}
