/*
 * Declares a WCF service contract for registering and deregistering a platform by identifier, and
 * a mobile agent, given by its AID, against a platform identifier.
 */
namespace AgentService.Agent.Runtime
{
	using System.ServiceModel;
	
	using AgentService.Platform.AMS;
	using AgentService.Platform.MTS;
		
	#region Interface IRemoteRegisterClient
		
	/// <summary>
	/// WCF ServiceContract interface for the client of remote agents.
	/// </summary>
    [ServiceContract()]
    public interface IRemoteRegisterClient
    {
		
        /// <summary>
        /// Only platform registration takes a user name and password; the other three operations
        /// take just the identifiers.
        /// </summary>
        [OperationContract]
        bool RegisterPlatform(string platID, string user, string pwd);

        [OperationContract]
        bool DeregisterPlatform(string platID);

        [OperationContract]
		bool RegisterMobile(AID aid, string platID);
		
		[OperationContract]
		bool DeregisterMobile(AID aid, string platID);

    #endregion
	}
}
