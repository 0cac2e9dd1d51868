namespace AgentService.Platform.Configuration
{
	/// <summary>
	/// base class for managing the installation data of a platform.
	/// </summary>
	public abstract class InstallManager
	{
		/// <summary>
		/// the base returns null, so callers must cope with no message.
		/// </summary>
		public virtual string InfoMessage
		{
			get { return null; }
		}

		/// <summary>
		/// gets a string representing the installation file for the platform.
		/// </summary>
		public virtual string InstallationFile
		{
			get { return null; }
		}

		/// <summary>
		/// gets or sets a string representing the configuration file for the platform.
		/// </summary>
		public virtual string ConfigurationFile
		{
			get { return null; }
			// the setter discards the value; a derivation overriding one accessor must override
			// both or the getter still returns null.
			set { }
		}

		/// <summary>
		/// gets or sets a platform desription object, which can be used to retrieve
		/// installation specific information.
		/// </summary>
		public virtual PlatformDescription PlatformDescription
		{
			get { return null; }
			set { }
		}

		/// <summary>
		/// reads in an installation file (all the platform configuration data)
		/// </summary>
		/// <returns>read <see cref="InstallationData"/> object</returns>
		public virtual InstallationData Read()
		{
			return null;
		}

		/// <summary>
		/// generate a default (empty) configuration file.
		/// </summary>
		/// <param name="inst"><see cref="InstallationData"/> to serialize</param>
		/// <returns>true if default file generated, false otherwise</returns>
		public virtual bool GenerateDefaultConfigurationFile(InstallationData inst)
		{
			// reports success without writing anything and ignores inst, so true does not mean a
			// file exists.
			return true ;
		}
	}
}
