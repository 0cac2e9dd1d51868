/*
 * Exposes an IAMS implementation through a remotable wrapper whose members all forward unchanged
 * to the wrapped instance. The wrapper adds no checks, state or logic of its own, so its results
 * and exceptions are those of the wrapped object.
 */
namespace AgentService.Agent.Runtime
{
	using System;
	using AgentService.Platform.Modules.Default;
	using AgentService.Platform.Modules;
	using AgentService.Platform.AMS;
	using AgentService.Platform.MTS;

	/// <summary>
	/// Deriving from MarshalByRefObject makes .NET Remoting pass this object by reference, so calls
	/// made from another application domain run here against the wrapped IAMS instead of on a copy.
	/// </summary>
	class AMSProxy : MarshalByRefObject, IAMS
	{
		/// <summary>
		/// Set once by the constructor and never checked for null, so a null argument only fails
		/// when a member is first used.
		/// </summary>
		private IAMS ams;

		public AgentDescriptionCollection RegisteredAgents
		{
			get { return this.ams.RegisteredAgents; }
		}

		public IWhitePagesServer WhitePages
		{
			get { return this.ams.WhitePages; }
		}

		public AMSProxy(IAMS obj) {
			ams = obj;
		}

		#region IAMS
		public void Register(IAgent agent, string configFile, bool bPersist)
		{
			ams.Register(agent, configFile, bPersist);
		}

		public void Activate(AID aid)
		{
			ams.Activate(aid);
		}

		public void ActivateAll()
		{
			ams.ActivateAll();
		}

		public void Resume(IAgent agent)
		{
			ams.Resume(agent);
		}

		public bool Deregister(AID aid, bool bDestroy)
		{
			return ams.Deregister(aid, bDestroy);
		}

		public void ResumeFrom(AgentPersistent persistent)
		{
			ams.ResumeFrom(persistent);
		}

		public void Execute(AID aid)
		{
			ams.Execute(aid);
		}

		public void Move(AID aid, string destination, TimeSpan timeout, bool bIsSystemRequest)
		{
			ams.Move(aid, destination, timeout, bIsSystemRequest);
		}

		public bool ResumeAgent(AID aid)
		{
			return ams.ResumeAgent(aid);
		}

		public bool Suspend(AID aid)
		{
			return ams.Suspend(aid);
		}

		public void SuspendAll()
		{
			ams.SuspendAll();
		}

		public bool StopAgent(AID aid)
		{
			return ams.StopAgent(aid);
		}

		public bool Destroy(AID aid)
		{
			return ams.Destroy(aid);
		}

		public void DestroyAll()
		{
			ams.DestroyAll();
		}

		public bool WakeUp(AID aid)
		{
			return ams.WakeUp(aid);
		}

		public void WakeUpAll()
		{
			ams.WakeUpAll();
		}

		public void DispatchMessage(AgentMessage msg)
		{
			ams.DispatchMessage(msg);
		}

		public void ResumeAgentTransferred(AgentPersistent persistedAgent, int ticket)
		{
			ams.ResumeAgentTransferred(persistedAgent, ticket);
		}

		#endregion
	}
}
