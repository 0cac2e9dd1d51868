using System;
using System.IO;
using System.Xml.Serialization;

namespace AgentService.Platform.Configuration
{
	/// <summary>
	/// A batch read from an XML file: the assemblies to upload and the agents to run.
	/// Relative assembly paths are taken from the folder of the batch file.
	/// </summary>
	public class XmlBatch : BatchBase
	{
		protected override BatchSetupData ReadSetup()
		{
			BatchSetupData data;
			using (StreamReader reader = new StreamReader(conf))
				data = (BatchSetupData)new XmlSerializer(typeof(BatchSetupData), new XmlRootAttribute("Batch")).Deserialize(reader);
			string folder = Path.GetDirectoryName(Path.GetFullPath(conf));
			foreach (AssemblySetupData assembly in data.Assemblies)
				assembly.Path = Path.Combine(folder, assembly.Path);
			return data;
		}
	}
}
