/*
 * Routes platform output to separate writers. PlatformConsole prefixes each message with a tag and
 * the current local time and sends it to the main, error or warning writer. DefaultPlatformConsole
 * serves as the agent blackboard: it tags each line with its source and serializes writes by
 * locking its writer. Every PlatformConsole constructor funnels into the six-argument one, which
 * rejects a null writer, reader or blackboard. The writers can be replaced through the properties
 * only while the in-use flag is clear, and warnings are dropped entirely while suppression is on.
 */
using System;
namespace AgentService.Platform
{

    [Serializable()]
    public class PlatformConsole : IPlatformConsole, IConsole
	{
        #region IPlatformConsole Members

        /// <summary>
        /// While this is true, every console setter throws instead of replacing its writer; the
        /// constructor starts it false.
        /// </summary>
        private bool bUseConsoles;
		private System.IO.TextWriter mainConsole;
        private System.IO.TextWriter warningConsole;
        private System.IO.TextWriter errorConsole;
        private AgentService.Platform.IAgentConsole blackBoard;
        private System.IO.TextReader inputConsole;

        private bool bSuppressWarnings;

        public System.IO.TextWriter Main
        {
            get { return this.mainConsole; }
            set 
            {
                // Null is checked before the in-use flag, and both failures surface as
                // InvalidOperationException, not ArgumentNullException.
                if (value == null)
                    throw new InvalidOperationException("Main Console cannot be null!");

                if (!this.bUseConsoles)
                    this.mainConsole = value;
                else
                    throw new InvalidOperationException("Cannot assign the console while is in use.");
            }
        }

        public System.IO.TextWriter Warning
        {
            get { return this.warningConsole; }
            set
            {
                if (value == null)
                {
                    throw new InvalidOperationException("Warning Console cannot be null!");
                }

                if (!this.bUseConsoles)
                {
                    this.warningConsole = value;
                }
                else
                {
                    throw new InvalidOperationException("Cannot assign the console while is in use.");
                }
            }
        }

        public System.IO.TextWriter Error
        {
            get { return this.errorConsole; }
            set
            {
                if (value == null)
                {
                    throw new InvalidOperationException("Error Console cannot be null!");
                }

                if (!this.bUseConsoles)
                {
                    this.errorConsole = value;
                }
                else
                {
                    throw new InvalidOperationException("Cannot assign the console while is in use.");
                }
           }
        }

        public AgentService.Platform.IAgentConsole BlackBoard
        {
            get { return this.blackBoard; }
            set 
            {
                if (value == null)
                {
                    throw new InvalidOperationException("Error Console cannot be null!");
                }

                if (!this.bUseConsoles)
                {
                    this.blackBoard = value;
                }
                else
                {
                    throw new InvalidOperationException("Cannot assign the console while is in use.");
                }
            }
        }

        public System.IO.TextReader Input
        {
            get { return this.inputConsole; }
            set
            {
                if (value == null)
                {
                    throw new InvalidOperationException("Error Console cannot be null!");
                }

                if (!this.bUseConsoles)
                {
                    this.inputConsole = value;
                }
                else
                {
                    throw new InvalidOperationException("Cannot assign the console while is in use.");
                }
            }
        }

        /// <summary>
        /// Both WriteWarning overloads read this at call time, so a change takes effect on the next
        /// warning. Unlike the writers, it can be changed while the consoles are in use.
        /// </summary>
        public bool SuppressWarnings
        {
            get { return this.bSuppressWarnings; }
            set { this.bSuppressWarnings = value; }
        }

		/// <summary>
		/// With the defaults, main and warning output go to Console.Out and errors go to
		/// Console.Error. The blackboard is a DefaultPlatformConsole on Console.Out, input comes
		/// from Console.In, and warnings are shown.
		/// </summary>
		public PlatformConsole() : this(Console.Out, Console.Error, Console.Out, new DefaultPlatformConsole(), Console.In, false)
		{}

        /// <summary>
        /// The warning writer reuses mainConsole and the blackboard also wraps mainConsole, so all
        /// non-error output lands on one writer.
        /// </summary>
        public PlatformConsole(System.IO.TextWriter mainConsole, System.IO.TextWriter errorConsole, System.IO.TextReader inputConsole)
            : this(mainConsole, errorConsole, mainConsole, new DefaultPlatformConsole(mainConsole), inputConsole, false)
		{}

        /// <summary>
        /// Only the blackboard goes to platformConsole here; warnings still share mainConsole.
        /// </summary>
        public PlatformConsole(System.IO.TextWriter mainConsole, System.IO.TextWriter errorConsole, System.IO.TextWriter platformConsole, System.IO.TextReader inputConsole)
            : this(mainConsole, errorConsole, mainConsole, new DefaultPlatformConsole(platformConsole), inputConsole, false)
        { }

        public PlatformConsole(System.IO.TextWriter mainConsole, System.IO.TextWriter errorConsole, AgentService.Platform.IAgentConsole platformConsole, System.IO.TextReader inputConsole)
            : this(mainConsole, errorConsole, mainConsole, platformConsole, inputConsole, false)
        { }

        public PlatformConsole(System.IO.TextWriter mainConsole, System.IO.TextWriter errorConsole, System.IO.TextWriter warningConsole, System.IO.TextWriter platformConsole, System.IO.TextReader inputConsole)
            : this(mainConsole, errorConsole, warningConsole, new DefaultPlatformConsole(platformConsole), inputConsole, false)
        { }

        public PlatformConsole(System.IO.TextWriter mainConsole, System.IO.TextWriter errorConsole, System.IO.TextWriter warningConsole, AgentService.Platform.IAgentConsole platformConsole, System.IO.TextReader inputConsole)
            : this(mainConsole, errorConsole, warningConsole, platformConsole, inputConsole, false)
        { }

        /// <summary>
        /// The checks run in the order main, warning, error, blackboard, input, so the first null
        /// in that order is the parameter named in the ArgumentNullException. Earlier fields are
        /// already assigned at that point, but the instance is never returned.
        /// </summary>
        public PlatformConsole(System.IO.TextWriter mainConsole, System.IO.TextWriter errorConsole, System.IO.TextWriter warningConsole, AgentService.Platform.IAgentConsole platformConsole, System.IO.TextReader inputConsole, bool bSuppressWarnings)
        {
            bUseConsoles = false;
            this.bSuppressWarnings = bSuppressWarnings;

            if (mainConsole == null)
            {
                throw new ArgumentNullException("mainConsole", "mainConsole cannot be null, use default constructor or specify System.Console.Out");
            }

            this.mainConsole = mainConsole;

            if (warningConsole == null)
            {
                throw new ArgumentNullException("warningConsole", "warningConsole cannot be null, use default constructor or specify System.Console.Out");
            }

            this.warningConsole = warningConsole;

            if (errorConsole == null)
            {
                throw new ArgumentNullException("errorConsole", "errorConsole cannot be null, use default constructor or specify System.Console.Error");
            }

            this.errorConsole = errorConsole;

            if (platformConsole == null)
            {
                throw new ArgumentNullException("platformConsole", "platformConsole cannot be null, use default constructor");
            }

            this.blackBoard = platformConsole;

            if (inputConsole == null)
            {
                throw new ArgumentNullException("inputConsole", "inputConsole cannot be null, use default constructor or specify System.Console.In");
            }

            this.inputConsole = inputConsole;
        }

        public void WriteLineMessage(string message)
        {
            // The output looks like "[AgentService] <DateTime.Now in the current culture's default
            // format> message", followed by a newline.
            this.mainConsole.WriteLine("[AgentService] {0} {1}", DateTime.Now, message);
        }

        /// <summary>
        /// This writes no newline, so a following AppendMessage can finish the same line, because
        /// AppendMessage writes its text without a prefix and then ends the line.
        /// </summary>
        public void WriteMessage(string message)
        {
            this.mainConsole.Write("[AgentService] {0} {1}", DateTime.Now, message);
        }

        public void AppendMessage(string message)
        {
            this.mainConsole.WriteLine(message);
        }

        public void WriteError(string message)
        {
            this.errorConsole.WriteLine("[ERROR] {0} {1}", DateTime.Now, message);
        }

        /// <summary>
        /// message is used as a format string. For example, WriteError("missing {0} of {1}", 2, 5)
        /// writes "[ERROR] &lt;time&gt; missing 2 of 5". Placeholders that do not match args make
        /// string.Format throw FormatException.
        /// </summary>
        public void WriteError(string message, params object[] args)
        {
            message = string.Format(message, args);
            this.errorConsole.WriteLine("[ERROR] {0} {1}", DateTime.Now, message);
        }

        public void WriteWarning(string message)
        {
            if (!bSuppressWarnings)
            {
                this.warningConsole.WriteLine("[WARNING] {0} {1}", DateTime.Now, message);
            }
        }

        public void WriteWarning(string message, params object[] args)
        {
            if (!bSuppressWarnings)
            {
                // Formatting happens only inside the check, so suppressed warnings never call
                // string.Format, and a bad format string goes unnoticed while suppression is on.
                message = string.Format(message, args);
                this.warningConsole.WriteLine("[WARNING] {0} {1}", DateTime.Now, message);
            }
        }

        #endregion
    }

    /// <summary>
    /// Default blackboard: each call writes one line prefixed with the source in square brackets.
    /// </summary>
    [Serializable()]
    public class DefaultPlatformConsole : AgentService.Platform.IAgentConsole
    {
        #region IAgentConsole Members

        private System.IO.TextWriter console;

        /// <summary>
        /// Keeps the writer Console.Out returns at construction time, so a later Console.SetOut
        /// does not redirect this instance.
        /// </summary>
        public DefaultPlatformConsole()
        {
            this.console = System.Console.Out;
        }

        public DefaultPlatformConsole(System.IO.TextWriter console)
        {
            if (console == null)
                throw new ArgumentNullException("console", "System.IO.TextWriter console, cannot be null, use default constructor instead");

            this.console = console;
        }

        public void AppendMessage(string source, string message, params object[] objects)
        {
            // The lock is on the writer object itself, so every DefaultPlatformConsole sharing
            // that writer is serialized against the others, not just this instance.
            lock (this.console)
            {
                // The prefixed text becomes the format string for objects. For example, source
                // "Agent", message "got {0}" and objects {7} print "[Agent] got 7". Braces inside
                // source are parsed as placeholders too.
                string fmsg = string.Format("[{0}] {1}", source, message);
                this.console.WriteLine(fmsg, objects);
                // The flush happens while the lock is held, so the whole line reaches the writer's
                // target before another caller writes.
                this.console.Flush();
            }
        }

        public void AppendMessage(string source, string message)
        {
            lock (this.console)
            {
                // Here message is a format argument, not a format string, so braces in it are
                // printed literally; this overload does not flush.
                this.console.WriteLine("[{0}] {1}", source, message);
            }
        }

        #endregion
    }
}
