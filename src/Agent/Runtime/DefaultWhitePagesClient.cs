/*
 * Gives one agent search access to the white pages server by forwarding lookups to it.
 */
using AgentService.Platform.AMS;
using AgentService.Platform.Modules;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// Summary description for WhitePagesClient.
	/// </summary>
	public class DefaultWhitePagesClient : IWhitePagesClient, IRuntimeBindable
	{
		public AgentDescription [] Search(string pattern)
		{
			// Locking on the client lets calls through one instance reach the server one at a
			// time. DefaultRuntime.Clone shares this instance with every behaviour.
			lock(this)
			{
				return whitePagesServer.Search(pattern);
			}
		}
		
		public AgentDescription SearchExact(string name)
		{
			lock(this)
			{
				return whitePagesServer.SearchExact(name);
			}
		}
		public DefaultWhitePagesClient(AID aid, IWhitePagesServer whitePagesServer)
		{
			this.aid = aid;
			this.whitePagesServer = whitePagesServer;
		}
		
		#region IRuntimeBindable Members
		
		/// <summary>
		/// Both binding hooks are empty, so the client reacts to no agent events.
		/// </summary>
		public void BindEvents(IAgentEventProxy proxy)
		{
		}

		public void UnbindEvents(IAgentEventProxy proxy)
		{
		}
		#endregion

		#region private members
		
		private IWhitePagesServer	whitePagesServer;
		private AID aid;
		
		#endregion
	}
}
