using System;
using System.Collections.Specialized;
using System.IO;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;

namespace AgentService.Platform.Modules.Default
{
	/// <summary>
	/// The default logging module: a log file for each agent, and one for the module's own messages,
	/// in the platform's logs folder
	/// </summary>
	public class LoggingModule : DefaultModule, ILoggingModule
	{
		private string folder;
		private StringCollection messages = new StringCollection();

		public LoggingModule() : base("DefaultLogging", "writes the agents' logs in files of the platform folder", ModuleCategory.LOGGING)
		{
			Level = LoggingLevel.Info;
			Format = "{0} - [{1}] - {2}";
		}

		protected override bool OnAttach()
		{
			folder = PlatformFolder("logs");
			return true;
		}

		public LoggingLevel Level { get; set; }
		public string Format { get; set; }
		public string BaseLoggingDirectory { get { return folder; } }
		public string LogExtension { get { return ".log"; } }

		/// <summary>
		/// Logs a message of the platform, if its level is not under the module's level
		/// </summary>
		public void Append(LoggingLevel level, string message)
		{
			if (level < Level) return;
			string line = string.Format(Format, DateTime.Now, level, message);
			lock (messages)
			{
				messages.Add(line);
				File.AppendAllText(Path.Combine(folder, "platform" + LogExtension), line + Environment.NewLine);
			}
		}

		public void Clear()
		{
			lock (messages)
			{
				messages.Clear();
				File.Delete(Path.Combine(folder, "platform" + LogExtension));
			}
		}

		public StringCollection GetMessages()
		{
			lock (messages)
			{
				StringCollection copy = new StringCollection();
				foreach (string line in messages) copy.Add(line);
				return copy;
			}
		}

		public bool HasClient { get { return true; } }

		public ILogClient CreateClient(AID aid, int token)
		{
			return new DefaultLogClient(aid, this, token);
		}
	}
}
