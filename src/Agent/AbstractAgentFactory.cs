using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Platform.DF;

namespace AgentService.Agent {
	/// <summary>
	/// Every member is abstract, so this class holds no state and each container's subclass
	/// supplies all the behaviour. The release methods for AMS, DF and MTS take no argument, so a
	/// subclass has to keep its own reference to the service it created in order to release it.
	/// Dispose here is an ordinary abstract method: the class does not implement IDisposable, so a
	/// using statement cannot call it and callers must invoke it explicitly.
	/// </summary>
	public abstract class AbstractAgentFactory {
		#region Public Methods
		
		/// <summary>
		/// This method allows the dinamic creation of Agent instances inside a platform. The specified agent template must be already registred in the platform and accessible.
		/// </summary>
		/// <param name="aid">The Agent Identifier; every Agent inside a Container must have distinct AID, otherwise the method will fail</param>
		/// <param name="fullTemplateName">The name of the template iside the container, like AgentSample.BaseAgent</param>
		/// <param name="bPersistent">In this parameter the caller specify if the agent must be persistent or not. See <see cref="Persistence"/></param>
		/// <returns></returns>
		public abstract IAgent CreateAgent(AID aid, string fullTemplateName, bool bPersistent);

		/// <summary>
		/// Releases an Agent already instantiated inside a Container; the specified AID must specify a name of an Agent currently alive otherwise will fail silently
		/// </summary>
		/// <param name="aid">The name of the Agent to release</param>
		public abstract void ReleaseAgent(AID aid);
		
		/// <summary>
		/// Create an instance of an <see cref="AMS"/> inside the calling container, this instance will not advertise the container inside the platform.
		/// </summary>
		/// <returns>A new instance of the specified service</returns>
		public abstract AMS CreateAMS();

		/// <summary>
		/// Releases an instance of an <see cref="AMS"/>; only instances created by this factory can be released by it.
		/// </summary>
		public abstract void ReleaseAMS();
		
		/// <summary>
		/// Create an instance of an <see cref="DF"/> inside the calling container, this instance will not advertise the container inside the platform.
		/// </summary>
		/// <returns>A new instance of the specified service</returns>
		public abstract DF CreateDF();
		
		/// <summary>
		/// Releases an instance of an <see cref="DF"/>; only instances created by this factory can be released by it.
		/// </summary>
		public abstract void ReleaseDF();
		
		/// <summary>
		/// Create an instance of an <see cref="MTS"/> inside the calling container, this instance will not advertise the container inside the platform.
		/// </summary>
		/// <returns>A new instance of the specified service</returns>
		public abstract MTS CreateMTS();

		/// <summary>
		/// Releases an instance of an <see cref="MTS"/>; only instances created by this factory can be released by it.
		/// </summary>
		public abstract void ReleaseMTS();

		/// <summary>
		/// This method is used to begin the destroying of an AgentService Container released by an <see cref="IAgent"/> instance.
		/// </summary>
		public abstract void Dispose();
		#endregion

		#region Protected Methods
		
		/// <summary>
		/// This method is used to bind the calling Agent to his internal interface, this method is Container dependend but is called by any istance inherited class
		/// and is used internally to bind the newly created Agent to his registration interface.
		/// </summary>
		/// <param name="agent">A <see cref="IAgent"/> instance to bind with the container specific IAgentInterface</param>
		protected abstract void BindToRunTime(IAgent agent);
		#endregion
		
	}
}
