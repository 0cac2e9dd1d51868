/*
 * Defines whether an endpoint is a platform or a console.
 */
namespace AgentService.Platform.MTS
{
    using System;
	using System.Xml.Serialization;

    using AgentService.Agent;
    using AgentService.Agent.Runtime;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.Modules;

    public enum PlatformType
	{
		/// <summary>
		/// XmlEnum pins the serialized text, so renaming a member does not change the XML.
		/// </summary>
		[XmlEnum("Platform")] Platform,
		[XmlEnum("Console")] Console
	}
}
