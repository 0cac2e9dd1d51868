using System.Threading;
using AgentService.Agent;
using AgentService.Platform.Modules;
using AgentService.Platform.Modules.Default;

namespace AgentService.Tests
{
    /// <summary>
    /// An additional module that keeps the installation information its uninstall is given
    /// </summary>
    public class RecordingModule : DefaultModule, IPlatformModule
    {
        /// <summary>
        /// Static, so the value carries over from one test to the next.
        /// </summary>
        public static InstallationInfo Uninstalled;

        public RecordingModule() : base("Recording", "records its uninstall", ModuleCategory.AGENT_DEPENDENT) { }

        protected override bool OnAttach() { return true; }

        /// <summary>
        /// Hides the base method; because the class lists IPlatformModule again, calls through that
        /// interface reach this one.
        /// </summary>
        public new bool UnInstall(InstallationInfo instInfo)
        {
            Uninstalled = instInfo;
            return true;
        }
    }

    /// <summary>
    /// A mobility module that takes its time to hand an agent over and counts the agents it is given
    /// </summary>
    public class SlowMobilityModule : DefaultModule, IMobilityModule
    {
        public static int Moves;

        public SlowMobilityModule() : base("SlowMobility", "moves agents slowly", ModuleCategory.AGENT_DEPENDENT) { }

        protected override bool OnAttach() { return true; }

        /// <summary>
        /// Handlers are dropped and the event is never raised.
        /// </summary>
        public event MobilityEventHandler agentTransferred { add { } remove { } }

        /// <summary>
        /// Counts every call and holds the caller for 800 ms before reporting success.
        /// </summary>
        public bool MoveAgent(AgentProfile profile, AgentPersistent agentPersisted, string destinationPlatform)
        {
            Moves++;
            Thread.Sleep(800);
            return true;
        }
    }

    /// <summary>
    /// An agent factory a platform's configuration names
    /// </summary>
    public class ConfiguredFactory : LightAgentFactory
    {
        /// <summary>
        /// Static, counting every construction across all platforms in the process.
        /// </summary>
        public static int Created;

        public ConfiguredFactory(Platform.Platform platform) : base(platform) { Created++; }
    }
}
