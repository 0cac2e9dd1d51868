/*
 * Forwards agent move requests to an AMS, using a five-minute timeout when none is given and
 * always passing false as the last argument.
 */
using System;

using AgentService.Platform.AMS;

namespace AgentService.Agent.Runtime
{
	public class DefaultMobilityClient : IMobilityClient
	{
		public static readonly TimeSpan DefaultTimeout = new TimeSpan(0,5,0);
		private IAMS ams;


		public DefaultMobilityClient(IAMS ams)
		{
			this.ams = ams;
		}

		#region IMobilityClient members

		public void Move(AID aid, String destination)
		{
			Move( aid, destination, DefaultTimeout );
		}

		public void Move(AID aid, String destination, TimeSpan timeout)
		{
			ams.Move( aid, destination, timeout, false );
		}

		#endregion

	}
}
