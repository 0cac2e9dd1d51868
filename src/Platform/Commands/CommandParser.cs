/*
 * Turns lines of console text into platform commands, one per call to NextCommand. Blank lines are
 * skipped, the first word picks the command, and the trimmed rest of the line goes to that
 * command's ParseArguments. An unknown name or rejected arguments produce a RefusedCommand
 * instead. End of input yields one Shutdown command and null on every later call, tracked by
 * bEnded.
 */
using System.IO;

using AgentService.Agent;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;

namespace AgentService.Platform.Commands
{
	/// <summary>
	/// A simple parser for consoles commands.
	/// </summary>
	public class CommandParser
	{
        private TextReader input;
        
        public CommandParser(TextReader input)
        {
            this.input = input;
        }
        
        private bool bEnded = false;

        /// <summary>
        /// Reads the next command, one a line: its name, then its arguments.
        /// The end of the input gives a shutdown command, then null.
        /// </summary>
        public PlatformCommand NextCommand()
        {
            string line;
            do
            {
                line = input.ReadLine();
            } while (line != null && line.Trim().Length == 0);
            if (line == null)
            {
                if (bEnded) return null;
                bEnded = true;
                return ControllerCommand.Shutdown();
            }
            line = line.Trim();
            // Only a space or tab separates the name from the arguments. For example, "kill  bob "
            // trims to "kill  bob" and splits at index 4, giving name "kill" and args "bob".
            int blank = line.IndexOfAny(new char[] { ' ', '\t' });
            string name = blank < 0 ? line : line.Substring(0, blank);
            string args = blank < 0 ? "" : line.Substring(blank + 1).Trim();
            PlatformCommand cmd;
            switch (name)
            {
                case "run": cmd = ControllerCommand.Run(); break;
                case "stop": cmd = ControllerCommand.Stop(); break;
                case "restart": cmd = ControllerCommand.Restart(); break;
                case "shutdown": cmd = ControllerCommand.Shutdown(); break;
                case "create": cmd = new CreateAgentCommand(); break;
                // These five names share AgentsCommand, which receives the name so it can tell
                // which action was asked for.
                case "activate":
                case "suspend":
                case "wakeup":
                case "kill":
                case "list": cmd = new AgentsCommand(name); break;
                default: return new RefusedCommand("Unknown command: " + name);
            }
            if (!cmd.ParseArguments(args))
                return new RefusedCommand("Wrong arguments for " + name + ": " + args);
            return cmd;
        }
    }
}
