/*
 * Defines the platform commands for controlling the platform, creating agents, acting on agents
 * and refusing a line. Each command hands its base class the PlatformState it needs and whether
 * that state must match exactly. ParseArguments receives the text after the command word and
 * stores what Execute later uses, so it must succeed before Execute runs against an
 * ICommandContext.
 */
using System;
using AgentService.Platform.AMS;

namespace AgentService.Platform.Commands
{
	/// <summary>
	/// A command of the controller itself: run, stop, restart or shut down the platform
	/// </summary>
	public class ControllerCommand : PlatformCommand
	{
		/// <summary>
		/// The ICommandContext call this command makes, fixed by the factory method that built it.
		/// </summary>
		private Action<ICommandContext> operation;

		private ControllerCommand(PlatformState state, bool bMatchExact, Action<ICommandContext> operation)
			: base(state, bMatchExact)
		{
			this.operation = operation;
		}

		/// <summary>
		/// Each factory binds one controller call, so one class serves all four commands: Run needs
		/// exactly Ready and Stop exactly Running.
		/// </summary>
		public static ControllerCommand Run() { return new ControllerCommand(PlatformState.Ready, true, c => c.RunPlatform()); }
		public static ControllerCommand Stop() { return new ControllerCommand(PlatformState.Running, true, c => c.StopPlatform()); }
		public static ControllerCommand Restart() { return new ControllerCommand(PlatformState.Ready, false, c => c.RestartPlatform()); }
		public static ControllerCommand Shutdown() { return new ControllerCommand(PlatformState.Ready, false, c => c.ShutdownPlatform()); }

		public override bool ParseArguments(string args)
		{
			// Only an empty string passes, so "run now" or even "run " with a trailing space is
			// rejected.
			return args.Length == 0;
		}

		public override void Execute(ICommandContext cmdCtx)
		{
			operation(cmdCtx);
		}
	}

	/// <summary>
	/// create &lt;type&gt; &lt;name&gt; [persist]: creates an agent
	/// </summary>
	public class CreateAgentCommand : PlatformCommand
	{
		private string type;
		private string name;
		private bool persist;

		public CreateAgentCommand() : base(PlatformState.Running, true) { }

		public override bool ParseArguments(string args)
		{
			string[] words = AgentsCommand.Words(args);
			// "Hello h1 persist" gives type Hello, name h1 and persist true, and "Hello h1" gives
			// persist false. "Hello h1 keep" and a lone "Hello" are rejected.
			if (words.Length < 2 || words.Length > 3 || (words.Length == 3 && words[2] != "persist")) return false;
			type = words[0];
			name = words[1];
			persist = words.Length == 3;
			return true;
		}

		public override void Execute(ICommandContext cmdCtx)
		{
			// No agent configuration file is passed; a null AID means creation failed, and then
			// nothing is printed.
			AID aid = cmdCtx.Services.CreateAgent(type, name, null, persist);
			if (aid != null) cmdCtx.Console.Main.WriteLine("Agent {0} created", aid.GlobalName);
		}
	}

	/// <summary>
	/// An operation on agents named by the command (all of them when none is named):
	/// activate, suspend, wakeup, kill or list
	/// </summary>
	public class AgentsCommand : PlatformCommand
	{
		private string operation;
		private string[] names;

		public AgentsCommand(string operation) : base(PlatformState.Running, true)
		{
			this.operation = operation;
		}

		internal static string[] Words(string args)
		{
			// RemoveEmptyEntries keeps runs of spaces or tabs from producing empty names; an empty
			// string gives no words.
			return args.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public override bool ParseArguments(string args)
		{
			names = Words(args);
			// list takes no names; the other operations take any number, and none means every
			// agent.
			return operation != "list" || names.Length == 0;
		}

		public override void Execute(ICommandContext cmdCtx)
		{
			IServiceController services = cmdCtx.Services;
			// With no names, the registered agents are used and the loop below does nothing;
			// otherwise each name becomes an AID on this platform.
			AID[] aids = names.Length == 0 ? services.GetRegisteredAgents() : new AID[names.Length];
			for (int i = 0; i < names.Length; i++)
				aids[i] = new AID(names[i], cmdCtx.PlatformDescription.Name);
			switch (operation)
			{
				case "activate":
					// activate and kill have dedicated calls for all agents, while suspend and
					// wakeup pass the registered agents' AIDs.
					if (names.Length == 0) services.ActivateAllAgents(); else services.ActivateAgent(aids);
					break;
				case "suspend":
					services.SuspendAgent(aids);
					break;
				case "wakeup":
					services.WakeUpAgent(aids);
					break;
				case "kill":
					if (names.Length == 0) services.KillEmAll(); else services.KillAgent(aids);
					break;
				case "list":
					foreach (AID aid in aids) cmdCtx.Console.Main.WriteLine(aid.GlobalName);
					cmdCtx.Console.Main.WriteLine("{0} agents", aids.Length);
					// Returning here skips the "done" line, so list prints only its agents and
					// their count.
					return;
			}
			cmdCtx.Console.Main.WriteLine("{0}: done", operation);
		}
	}

	/// <summary>
	/// A line the shell could not read: it is refused with a message
	/// </summary>
	public class RefusedCommand : PlatformCommand
	{
		private string message;

		public RefusedCommand(string message) : base(PlatformState.Ready, false)
		{
			this.message = message;
		}

		public override bool ParseArguments(string args)
		{
			// Any argument text is accepted, so this command can always be executed.
			return true;
		}

		public override void Execute(ICommandContext cmdCtx)
		{
			cmdCtx.Console.Error.WriteLine(message);
		}
	}
}
