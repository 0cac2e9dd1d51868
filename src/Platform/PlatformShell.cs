using System;
using System.IO;
using AgentService.Platform.Commands;

namespace AgentService.Platform
{
	/// <summary>
	/// the PlatformShell class is the base of a command prompt which reads platform
	/// commands from an input source.  the PlatformShell maintains a reference to
	/// that input source.
	/// 
	/// all methods are *non blocking*.  the platform shell does not queue chained
	/// I/O operations or commands, and there is *no internal thread management*.
	/// </summary>
	public class PlatformShell
	{
		/// <summary>
		/// the default constructor uses the console input as input source.
		/// 
		/// a PlatformShell initialised with this constructor
		/// can be reconfigured using the methods provided.
		/// </summary>
		public PlatformShell()
		{
			// no check is needed here; every other path that assigns input rejects null, so the
			// field is never null.
			input = Console.In;
		}

		/// <summary>
		/// preferred constructor.
		/// </summary>
		/// <param name="input">platform shell input</param>
		/// <exception cref="ArgumentNullException"><paramref name="input"/> is null</exception>
		public PlatformShell(TextReader input)
		{
			// keeps input non-null from construction onward.
			if(input == null)
				throw new ArgumentNullException("input", "TextReader object cannot be null");
			this.input = input;
		}

		/// <summary>
		/// returns the next command to be executed by the platform.
		/// 
		/// this method is non blocking; this implementation has no
		/// command available and always returns <c>null</c>.
		/// </summary>
		/// <returns>the next command, or <c>null</c></returns>
		public PlatformCommand NextCommand()
		{
			// input is never read, which keeps this non blocking; callers must treat null as no
			// command yet rather than as end of input.
			return null;
		}

		/// <summary>
		/// destructively switch to a new input source.
		/// 
		/// the new input source is switched immediately.  the results of this
		/// operation are undefined if you call this method while there is an
		/// outstanding blocking call to the input source.
		/// </summary>
		/// <param name="input">the new input source</param>
		/// <exception cref="ArgumentNullException"><paramref name="input"/> is null</exception>
		public void SwitchToInput(TextReader input)
		{
			if(input == null)
				throw new ArgumentNullException("input", "cannot assign a null input");

			// the previous reader is dropped without being closed, so whoever supplied it keeps
			// responsibility for disposing it.
			this.input = input;
		}

		/// <summary>
		/// switch to new outputs.
		/// 
		/// this implementation ignores the given outputs and does *not* throw
		/// exceptions if you pass in <c>null</c>.
		/// </summary>
		/// <param name="mainConsole">new main console</param>
		/// <param name="errorConsole">new error console</param>
		public void SwitchToOutputs(TextWriter mainConsole, TextWriter errorConsole)
		{
		}

		#region private/internal

		/// <summary>
		/// input source.  initialized in the constructor.  replaced using <see cref="SwitchToInput"/>
		/// </summary>
		private TextReader input;

		#endregion
	}
}
