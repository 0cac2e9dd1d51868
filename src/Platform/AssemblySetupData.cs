/*
 * Holds one assembly entry for a batch run: BatchBase hands Path and Overwrite to the module
 * uploader for each entry, in setup order.
 */
namespace AgentService.Platform {
    public class AssemblySetupData {
        protected string path;
        protected bool bOverwrite;

        public string Path {
            get { return path; }
            set { path = value; }
        }
        public bool Overwrite {
            get { return bOverwrite; }
            set { bOverwrite = value; }
        }

        public AssemblySetupData() {
        }

        public AssemblySetupData(string path, bool bOverwrite) {
            this.bOverwrite = bOverwrite;
            this.path = path;
        }
    }
}
