/*
 * Abstract contract that reports a format name and builds configuration and install managers from
 * file paths.
 */
using System;

namespace AgentService.Platform.Configuration
{
    // Abstract factory defining front-end to configuration
    public abstract class ManagerFactory
    {
        /// <summary>
        /// Each concrete subclass must supply its own format string.
        /// </summary>
        public abstract String Format { get; }
        public abstract ConfigurationManager CreateConfigurationManager(String configFile);
        public abstract InstallManager CreateInstallManager(String installFile);
    }
}
