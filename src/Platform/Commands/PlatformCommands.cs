using System;

/*
 * Naming convention :
 * Commands : Command
 * Parameters : parameter (the first lower-case letter)
 */

namespace AgentService.Platform.Commands {
    /// <summary>
    /// Abstract class from which all Commands must inherit.
    /// </summary>
    /// 
    /// <remarks>
    /// The class PlatformCommand defines the basics for all Commands that can be executed by the CommandDispatcher.
    /// The inheritors must overload the Execute() and ParseArguments(string) methods, to perform their labor.
    /// </remarks>
    public abstract class PlatformCommand {
        /// <summary>
        /// State and MatchExact together decide in which platform states the dispatcher may run the
        /// command.
        /// </summary>
        private PlatformState state;
        private bool bMatchExact;

        /// <summary>
        /// Main method, is called by the CommandDispatcher to offer it's services.
        /// </summary>
        /// <param name="cmdCtx">Command Execution Context.</param>
        public abstract void Execute(ICommandContext cmdCtx);

        /// <summary>
        /// Called by the CommandDispatcher, to get the information necesary to use it services.
        /// </summary>
        /// <param name="args">String containing arguments (format required by the Command).</param>
        public abstract bool ParseArguments(string args);
        
        /// <summary>
        /// Property that indicates in what PlatformState is allowed to execute the Command
        /// </summary>
        public PlatformState State {
            get { return state; }
        }
	
         /// <summary>
        /// Property that indicates whether the State must match the current state exactly
        /// </summary>
        public bool MatchExact {
	 // True means the current state must equal State; false means State is an ORed set of allowed
	 // states.
	 get { return bMatchExact; }
        }
        /// <summary>
        /// Create a new PlatformCommand allowing to be executed in AllStates State.
        /// </summary>
        public PlatformCommand() {
            // The default pairs All with exact matching; use the other constructor to pass false.
            state = PlatformState.All;
            bMatchExact = true;
        }

        /// <summary>
        /// Create a new PlatformCommand in a determinated State.
        /// </summary>
        /// <param name="state">States ORed with the allowed execute States.</param>
        /// <param name="bMatchExact">flag to check the state (exact value | composition of possible current values )</param>
        public PlatformCommand(PlatformState state, bool bMatchExact) {
            this.state = state;
            this.bMatchExact = bMatchExact;           
        }
    }
}
