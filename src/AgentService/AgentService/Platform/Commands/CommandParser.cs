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
        
        public PlatformCommand NextCommand()
        {
            return null;
        }
    }
}
