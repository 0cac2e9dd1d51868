/*
 * Forwards every message transport call unchanged to a wrapped gateway. Deriving from
 * MarshalByRefObject lets callers in another application domain reach it through a reference
 * rather than a copy.
 */
using System;
using AgentService.Generic;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Platform.MTS
{
	public class MTSProxy : MarshalByRefObject, IMTSGateway
	{
		private IMTSGateway mts = null;
        #region Constructor
		/// <summary>
		/// A null gateway is accepted here and fails only on the first forwarded call.
		/// </summary>
		public MTSProxy(IMTSGateway obj)
		{
			mts = obj;		
		}
        #endregion
        #region IMTSGateway Members

		public bool HasMessages(AID aid)
		{
			return mts.HasMessages(aid);
		}

		public bool SendMessage(AgentMessage message)
		{
			return mts.SendMessage(message);
		}

		public AgentMessageCollection GetMessages(AID aid, MessageFilter filter, int max, bool bRemove)
		{
			return mts.GetMessages(aid, filter, max, bRemove);
		}

		public AgentMessage GetMessage(AID aid, MessageFilter filter, bool bRemove)
		{
			return mts.GetMessage(aid, filter, bRemove);
		}

		public bool RemoveMessage(AID aid, AgentMessage message)
		{
			return mts.RemoveMessage(aid, message);
		}

        #endregion
    }
}
