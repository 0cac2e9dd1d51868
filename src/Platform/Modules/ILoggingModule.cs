namespace AgentService.Platform.Modules
{
    using System;
    using System.Collections.Specialized;
    using System.Xml.Serialization;

    using AgentService.Agent;
    using AgentService.Agent.Runtime;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.Modules.Default;

	/// <summary>
	/// Level severity for the logging system.
	/// </summary>
	[Serializable]
	public enum LoggingLevel { Info, Warning, Alert, Critical, Panic }
	
	/// <summary>
	/// Implements the logging semantics / bussiness rules for the logging module.
	/// </summary>
	public interface ILoggingModule : IPlatformModule
	{
		/// <summary>
		/// Level and Format can be changed at runtime; the directory and extension are read-only.
		/// </summary>
		LoggingLevel Level { get; set; }
		string Format { get; set; }
        string BaseLoggingDirectory { get; }
        string LogExtension { get; }
		void Append(LoggingLevel level, string message);
		void Clear();
		System.Collections.Specialized.StringCollection GetMessages();
		
		//
		// Module Clients
		//
		bool HasClient { get; }
		/// <summary>
		/// Each client is bound to one agent AID and an int token.
		/// </summary>
		ILogClient CreateClient(AID aid, int token);
	}
}
