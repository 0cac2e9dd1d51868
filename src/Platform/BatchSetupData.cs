/*
 * Holds batch run settings: whether to wait for Return first, and ordered assembly and agent
 * lists. The constructor creates both lists empty and they have no setters, so callers fill them
 * in place.
 */
using System.Collections.ObjectModel;

namespace AgentService.Platform {
    public class BatchSetupData {
        protected bool bWaitToStart;
        protected Collection<AssemblySetupData> assemblies;
        protected Collection<AgentSetupData> agents;

        public bool WaitToStart {
            get { return bWaitToStart; }
            set { bWaitToStart = value; }
        }
        public Collection<AssemblySetupData> Assemblies {
            get { return assemblies; }
        }
        public Collection<AgentSetupData> Agents {
            get { return agents; }
        }

        public BatchSetupData() {
            agents = new Collection<AgentSetupData>();
            assemblies = new Collection<AssemblySetupData>();
        }
    }
}
