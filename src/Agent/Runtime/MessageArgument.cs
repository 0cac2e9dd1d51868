/*
 * Holds a message's recipient AID and conversation id as a mutable pair, set through the
 * constructor or the properties.
 */
using System;

using AgentService.Platform.AMS;

namespace AgentService.Agent.Runtime
{
	public class MessageArgument
	{
		private AID to;
		private String convId;

		public AID To
		{
			get
			{
				return to;
			}
			set
			{
				to = value;
			}
		}

		public String ConvId
		{
			get
			{
				return convId;
			}
			set
			{
				convId = value;
			}
		}

		public MessageArgument(AID to, String id)
		{
			this.to = to;
			this.convId = id;
		}
	}
}
