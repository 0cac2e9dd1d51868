namespace AgentService.Agent.Runtime
{
	using System;
	using System.IO;

	using AgentService.Agent;
	using AgentService.Platform.AMS;
	using AgentService.Platform.Modules;

	/// <summary>
	/// Implementation of the ILogClient interface
	/// </summary>
	public class DefaultLogClient : ILogClient, IRuntimeBindable
	{
		/// <summary>
		/// bOpen is true only between OpenSession and CloseSession. bClosed is set once and never
		/// cleared, so a session cannot be reopened.
		/// </summary>
		private bool bOpen;
		private bool bClosed;

		/// <summary>
		/// The logging module providing directory, extension and level
		/// </summary>
		private ILoggingModule loggingModule;

		/// <summary>
		/// Stream for writing text into files
		/// </summary>
		private StreamWriter writer;

		/// <summary>
		/// The agent id
		/// </summary>
		private AID aid;
		/// <summary>
		/// Open and close calls must carry this token; calls with any other token are ignored.
		/// </summary>
		private int sessionId;
		private string loggingPath;

		/// <summary>
		/// Contructor
		/// </summary>
		public DefaultLogClient(AID aid, ILoggingModule loggingModule, int token)
		{
			if (loggingModule == null) 
				throw new ArgumentNullException("loggingModule", "logging module cannot be null");

			this.loggingModule = loggingModule;
			this.loggingPath = this.loggingModule.BaseLoggingDirectory;
			// Ensures the base directory ends with the separator, e.g. "logs" becomes "logs/"
			// where '/' is the separator.
			if (!loggingPath.EndsWith(Path.DirectorySeparatorChar + ""))
			{
				loggingPath += Path.DirectorySeparatorChar;
			}

			if (aid == null) 
				throw new ArgumentNullException("aid", "AID cannot be null");
			this.aid = aid;

			// One file per agent, named after its global name plus the module's extension. It is
			// opened at construction in append mode, so earlier content is kept.
			string filePath = Path.Combine(loggingPath, aid.GlobalName + this.loggingModule.LogExtension);
			// 2nd argument is true to append data after this file
			writer = new StreamWriter(filePath, true);

			bOpen	= false;
			this.sessionId = token;
		}

		/// <summary>
		/// Appends the given message to the output stream
		/// </summary>
		/// <param name="message"></param>
		/// <param name="level"></param>
		public void Append(LoggingLevel level, string message)
		{
            // this is a very critical section because writing could lock the runtime attempting to print logging messages
            lock (writer)
			{
				// Append throws before OpenSession and after CloseSession, because in both cases
				// bOpen is false.
				if (!bOpen)
					throw new InvalidOperationException("Session is not open");

				if (this.bClosed)
					throw new InvalidOperationException("Session is closed");

				// Messages below the module's current level are dropped without error.
				if (level >= loggingModule.Level)
					writer.WriteLine("{0} - [{1}] - {2}", DateTime.Now, level, message);
			}
		}


		/// <summary>
		/// Close the logging session with the provided token. All the new logging events
		/// will be ignored
		/// </summary>
		/// <param name="token"></param>
		public void CloseSession(int token)
		{
			// A token mismatch is ignored silently rather than thrown.
			if (this.sessionId != token)
				return;

			if (!bClosed)
			{
				lock (this.writer)
				{
					// The writer is closed even if the session was never opened, so the file is
					// released either way.
					if (bOpen)
					{
						writer.WriteLine("{0} - [{1}] - Logging session closed.", DateTime.Now, LoggingLevel.Info);
						writer.Close();
						bOpen = false;
					}
					else
						writer.Close();
				}

				bClosed = true;
			}
		}


		/// <summary>
		/// Opens the logging session with the provided token. Should you attempting to open the session
		/// with a wrong token the request will be ignored silently
		/// </summary>
		/// <param name="token"></param>
		public void OpenSession(int token)
		{
			if (this.sessionId != token)
				return;

			// Reopening is refused because the writer has already been closed.
			if (bClosed) 
				throw new InvalidOperationException("Cannot re-open a logging session");

			lock (this.writer)
			{
				// A second OpenSession is harmless; only the first one writes the "opened" line.
				if (!bOpen) 
				{
					bOpen = true;
					writer.WriteLine("{0} - [{1}] - Logging session opened.", DateTime.Now, LoggingLevel.Info);
					return;
				}
			}
		}

		/// <summary>
		/// Get the logger client as cloned object
		/// </summary>
		/// <returns></returns>
		public ILogClient Clone()
		{
			// Returns this same instance, so every "clone" shares one writer and one session
			// state.
			return this;
		}


		/// <summary>
		/// Bind the logging client to the agent
		/// </summary>
		/// <param name="proxy"></param>
		public void BindEvents(IAgentEventProxy proxy)
		{
			// bind the logging session to the activated/released agent events
			proxy.OnActivateAgent	+= new AgentDelegate(this.doOpenSession);
			// The log session follows the agent's lifetime: it opens on activation and closes on
			// release.
			proxy.OnReleaseAgent	+= new AgentDelegate(this.doCloseSession);
		}


		public void UnbindEvents(IAgentEventProxy proxy)
		{
			// Removal works because delegates built on the same instance method compare equal.
			proxy.OnActivateAgent	-= new AgentDelegate(this.doOpenSession);
			proxy.OnReleaseAgent	-= new AgentDelegate(this.doCloseSession);
		}

		/// <summary>
		/// The AID argument is ignored; the client always uses its own token.
		/// </summary>
		private void doOpenSession(AID aid)
		{
			this.OpenSession(this.sessionId);
		}

		private void doCloseSession(AID aid)
		{
			this.CloseSession(this.sessionId);
		}
	}
}
