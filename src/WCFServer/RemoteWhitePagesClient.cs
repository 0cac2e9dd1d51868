using System;
using AgentService.Platform.AMS;
using AgentService.Agent.Runtime;

namespace AgentService.WCFServer
{
   /// <summary>
   /// One instance serves every call, so both searches serialize on this object's lock. Messages
   /// are accepted whatever their target address.
   /// </summary>
   [System.ServiceModel.ServiceBehaviorAttribute(InstanceContextMode=System.ServiceModel.InstanceContextMode.Single,AddressFilterMode=System.ServiceModel.AddressFilterMode.Any)]
	class RemoteWhitePagesClient :IWhitePagesClient,IRuntimeBindable
	{
        #region Constructor methods

        /// <summary>
        /// Every search is forwarded to this server; it is not checked for null here.
        /// </summary>
        public RemoteWhitePagesClient(IWhitePagesServer whitePagesServer)
        {
            this.whitePagesServer = whitePagesServer;
        }
        #endregion

        #region IWhitePagesClient methods


        public AgentDescription[] Search(string pattern)
        {
            // The remote white pages client is a WCF service, that can follow two instancing models
            // (creation of the client per call or just one client), for this mode, only one client is shared
            // between all threads, so the access method must be reentrant

            lock (this)
            {   
                return whitePagesServer.Search( pattern);
            }
        }

        public AgentDescription SearchExact(string name)
        {
            // The remote white pages client is a WCF service, that can follow two instancing models
            // (creation of the client per call or just one client), for this mode, only one client is shared
            // between all threads, so the access method must be reentrant
            lock (this)
            {
                return whitePagesServer.SearchExact(name);
            }
        }

        #endregion

        #region IRuntimeBindable Members

        public void BindEvents(IAgentEventProxy proxy)
        {

        }

        public void UnbindEvents(IAgentEventProxy proxy)
        {

        }

        #endregion




        #region Class fields

        /// <summary>
        /// Assigned only in the constructor; every call through it runs under the lock on this
        /// instance.
        /// </summary>
        IWhitePagesServer whitePagesServer;
        #endregion
    }

}
