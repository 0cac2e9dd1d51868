/*
 * Wraps a white pages server in a MarshalByRefObject so it can be used by reference across
 * application domains, forwarding both searches unchanged.
 */
using System;
using AgentService.Platform.AMS;


namespace AgentService.Agent.Runtime
{
	internal class WhitePagesServerProxy : MarshalByRefObject, IWhitePagesServer
	{
		private IWhitePagesServer wps;
		public WhitePagesServerProxy( IWhitePagesServer white)
		{
			wps = white;
		}

		#region IWhitePagesServer Members

		public AgentDescription[] Search(string pattern)
		{
			return wps.Search( pattern );
		}

		public AgentDescription SearchExact(string name)
		{
			return wps.SearchExact( name );
		}

		#endregion
	}
}
