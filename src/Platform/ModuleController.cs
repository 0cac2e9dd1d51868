/*
 * Answers module queries for a platform. It lists the configured modules and forwards the stored
 * assembly, template, behaviour and knowledge listings to the platform's storage. Assemblies can
 * be added or removed only while the platform is READY_TO_RUN. Errors come back as an IModuleError
 * instead of an exception, and null means success.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

using AgentService.Platform.Modules;
using AgentService.Agent;
using AgentService.Platform.AMS;
using AgentService.Agent.Runtime;
using AgentService.Platform.MTS;

namespace AgentService.Platform
{
	/// <summary>
	/// This class implements the interface <see cref="IModuleController"/>
	/// </summary>
	/// <remarks>
	/// <para>
	/// Created: 18/11/2004 09.32.28
	/// </para>
	/// <para>See also: <seealso cref="IModuleController"/></para>
	/// </remarks>
	[Serializable]
	public class ModuleController : IModuleController {

		#region Private Members
		/// <summary>
		/// Read on every call, so results follow the platform's current configuration, storage and
		/// state.
		/// </summary>
		private Platform platform;
		#endregion
		
		public ModuleController(Platform platform) {
			this.platform = platform;
		}

		#region IModuleController Members

		/// <summary>
		/// <see cref="IModuleController.GetInstalledModules"/>
		/// </summary>
		public IModuleInfo[] GetInstalledModules(bool bAdditional) {
			IModuleInfo[] res;
			// Only used when bAdditional is true.
			IModuleInfo[] additional = platform.Configuration.AdditionalModules;
			// Four fixed slots for messaging, logging, persistence and storage, in that order;
			// additional modules follow from index 4. Example: with 3 additional modules and
			// bAdditional true, size is 7 and res[4] to res[6] hold them.
			int size = 4;
			if (bAdditional) size += additional.Length;
			// The array's runtime type is ModuleInfo[], so every module stored into it must be a
			// ModuleInfo or the store throws ArrayTypeMismatchException.
			res = new ModuleInfo[size];

			res[0] = platform.Configuration.MessagingModule;
			res[1] = platform.Configuration.LoggingModule;
			res[2] = platform.Configuration.PersistenceModule;
			res[3] = platform.Configuration.StorageModule;
			
			if (bAdditional) additional.CopyTo(res, 4);
			
			return res;
		}

		/// <summary>
		/// <see cref="IModuleController.GetStoredAssemblies"/>
		/// </summary>
		public AssemblyName[] GetStoredAssemblies() { return platform.Storage.GetStoredAssemblies(); }

		/// <summary>
		/// <see cref="IModuleController.GetStoredAgentTemplates"/>
		/// </summary>
		public AgentTemplateDescriptor[] GetStoredAgentTemplates() { return platform.Storage.GetStoredAgentTemplates(); }

		/// <summary>
		/// <see cref="IModuleController.GetStoredBehaviours"/>
		/// </summary>
		public BehaviourDescriptor[] GetStoredBehaviours() { return platform.Storage.GetStoredBehaviours(); }
		/// <summary>
		/// <see cref="IModuleController.GetStoredKnowledges"/>
		/// </summary>
		public KnowledgeDescriptor[] GetStoredKnowledges() { return platform.Storage.GetStoredKnowledges(); }

		/// <summary>
		/// <see cref="IModuleController.GetLogFile"/>
		/// </summary>
		public string GetLogFile(AID aid) {
            return null;
		}

		/// <summary>
		/// <see cref="IModuleController.UpLoadAssembly"/>
		/// </summary>
		public IModuleError UpLoadAssembly(string asmPath, bool bReplaceIfExists) {
			// In any other state a ModuleError with code -1 and no originating module is returned.
			// Otherwise a failed add returns the storage's last error.
			if (platform.State == PlatformState.READY_TO_RUN) {
				if (!platform.Storage.AddAssembly(asmPath, bReplaceIfExists)) {
					return platform.Storage.GetLastError();
				}
				else
					return null;
			}
			else
				return new ModuleError(-1, null, "cannot Add assemblies while platform is not in the Ready state");
		}

		/// <summary>
		/// <see cref="IModuleController.RemoveAssembly"/>
		/// </summary>
		public IModuleError RemoveAssembly(string asmPath) {
			// Same rules as UpLoadAssembly: READY_TO_RUN only, null on success, the storage's last
			// error on failure.
			if (platform.State == PlatformState.READY_TO_RUN) {
				if (!platform.Storage.RemoveAssembly(asmPath)) {
					return platform.Storage.GetLastError();
				}
				else
					return null;
			}
			else
				return new ModuleError(-1, null, "cannot Add assemblies while platform is not in the Ready state");
		}

		public AgentMessageCollection FilterMessage(AID aid, MessageFilter filter) {
            return null;
		}

		public void ClearAllMessages() {
        }

        public bool ClearAllMessages(AID aid) {
            return false;
        }
        #endregion

    }
}
