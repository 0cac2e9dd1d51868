/*
 * Wraps an ILoggingModule in a MarshalByRefObject, so code on the other side of a remoting
 * boundary calls the module through a reference to this proxy rather than a copy. Every property
 * and method forwards straight to the wrapped module and returns its result, so each call blocks
 * until the module's own call finishes.
 */
using System;

using AgentService.Platform;
using AgentService.Platform.AMS;

using AgentService.Platform.Modules;
using System.Collections.Specialized;

namespace AgentService.Agent.Runtime
{

    // This class is a remote proxy

    // The methods of this class must be blocking with respect to the original
    // module call. This is a requirement of the log module specification .

	class LogModuleProxy:MarshalByRefObject,ILoggingModule
	{
	
		/// <summary>
		/// Assigned once by the constructor and never replaced; every member reads through it, so a
		/// null passed to the constructor surfaces as a NullReferenceException on the first
		/// forwarded call.
		/// </summary>
		private ILoggingModule logmodule;

        public LoggingLevel Level
		{
			get
			{
                return logmodule.Level;
			}
			set
			{
                logmodule.Level = value;
			}
		}

		public string Format
		{
			get
			{
                return logmodule.Format;
			}
			set 
			{
                logmodule.Format = value;
			}
		}

		public string BaseLoggingDirectory
		{
			get { return logmodule.BaseLoggingDirectory; }
		}

		public string LogExtension
		{
			get { return logmodule.LogExtension; }
		}

		public void Append(LoggingLevel level, string message)
		{
            logmodule.Append(level, message);
		}

		public void Clear()
		{
            logmodule.Clear();
		}

        public StringCollection GetMessages()
		{
            return logmodule.GetMessages();
		}

		public bool HasClient
		{
			get { return logmodule.HasClient; }
		}

        /// <summary>
        /// The client is created by the wrapped module, and the proxy returns it as is without
        /// wrapping it.
        /// </summary>
        public ILogClient CreateClient(AID aid, int token)
		{
            return logmodule.CreateClient(aid, token);
		}

		public string Name
		{
			get { return logmodule.Name; }	
		}

		public string Description
		{
			get { return logmodule.Description ;}
		}

		public ModuleCategory Category
		{
			get { return logmodule.Category; }
		}

		public bool IsMain
		{
			get { return logmodule.IsMain; }
		}

		public bool CanSupport(string capabilityInterface)
		{
            return logmodule.CanSupport(capabilityInterface);
		}

		public IModuleError GetLastError()
		{
            return logmodule.GetLastError();
		}

		public bool Attach(IPlatformContext hostingPlatform, ModuleInfo info)
		{
            return logmodule.Attach(hostingPlatform, info);
		}

		public bool Detach()
		{
            return logmodule.Detach();
		}

		/// <summary>
		/// The ref InstallationInfo is passed through, so any value the module assigns reaches the
		/// caller of the proxy.
		/// </summary>
		public bool Install(IPlatformContext context, ModuleInfo info, ref InstallationInfo instInfo)
		{
            return logmodule.Install(context, info, ref instInfo);
		}

		public bool UnInstall(InstallationInfo instInfo)
		{
            return logmodule.UnInstall(instInfo);
		}

		public LogModuleProxy(ILoggingModule obj)
		{
			logmodule = obj;
		}			
	}
}
