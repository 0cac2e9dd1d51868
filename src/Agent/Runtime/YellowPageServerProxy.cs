/*
 * Wraps an IYellowPagesServer in a MarshalByRefObject, so callers in another application domain
 * receive a reference to this wrapper instead of a copy of the server. Every member forwards its
 * arguments unchanged to the wrapped server and returns its result, so exceptions from that server
 * reach the caller as they are.
 */
using System;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// Remotable wrapper that forwards all calls to a yellow pages server.
	/// </summary>
    internal class YellowPageServerProxy : MarshalByRefObject, AgentService.Agent.Runtime.IYellowPagesServer
	{
		/// <summary>
		/// Set once by the constructor and never replaced.
		/// </summary>
		IYellowPagesServer yellow;
		
		public YellowPageServerProxy(IYellowPagesServer yps)
		{
			yellow = yps;
		}
		
		#region IYellowPagesServer Members

		/// <summary>
		/// The four SearchAgent overloads map one-to-one to the same overloads on the wrapped
		/// server.
		/// </summary>
		public AgentService.Platform.DF.DFAgentDescription[] SearchAgent(AgentService.Platform.DF.ServiceDescription sd)
		{
			return yellow.SearchAgent(sd);
		}

		public AgentService.Platform.DF.DFAgentDescription[] SearchAgent(AgentService.Platform.DF.ServiceDescription sd, AgentService.Platform.DF.ServiceComparison flags)
		{
			return yellow.SearchAgent(sd,flags);
		}

		public AgentService.Platform.DF.DFAgentDescription[] SearchAgent(AgentService.Platform.DF.ServiceDescription sd, AgentService.Platform.DF.SearchConstraints constraint)
		{
			return yellow.SearchAgent(sd,constraint);
		}

		public AgentService.Platform.DF.DFAgentDescription[] SearchAgent(AgentService.Platform.DF.ServiceDescription sd, AgentService.Platform.DF.ServiceComparison flags, AgentService.Platform.DF.SearchConstraints constraint)
		{
			return yellow.SearchAgent(sd,flags,constraint);
		}

		/// <summary>
		/// Register, Edit and Deregister change the wrapped server's entries; the wrapper keeps no
		/// state of its own.
		/// </summary>
		public void Register(AgentService.Platform.DF.DFAgentDescription description)
		{
			yellow.Register(description);
		}

		public void Edit(AgentService.Platform.DF.DFAgentDescription description)
		{
			yellow.Edit(description);
		}

		public void Deregister(AgentService.Platform.AMS.AID aid)
		{
			yellow.Deregister(aid);
		}

		#endregion
	}
}
