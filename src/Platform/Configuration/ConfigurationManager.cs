using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;

namespace AgentService.Platform.Configuration
{
	/// <summary>
	/// Classes that represent a general configuration manager
	/// </summary>
	public abstract class ConfigurationManager
	{
		public virtual string File
		{
			// Null unless a subclass is backed by a file.
			get { return null; }
		}

		/// <summary>
		/// Save the current configuration to the source
		/// </summary>
		public virtual void Write(Configuration conf)
		{
		}

		/// <summary>
		/// Load the configuration from the source
		/// </summary>
		public virtual Configuration Read()
		{
			// The base class has no source, so callers must handle a null configuration unless a
			// subclass overrides this.
			return null;
		}

		protected ConfigurationManager()
		{
		}
	}
}
