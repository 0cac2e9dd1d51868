/*
 * WCF service contract for Move; each overload gets its own operation Name, because a contract
 * cannot expose two operations under one name.
 */
using System;
using System.ServiceModel;
using AgentService.Platform.AMS;

namespace AgentService.Agent.Runtime
{
    [ServiceContract]
    public interface IMobilityClient
    {
        [OperationContract(Name = "Move_AID_Destination")]
        void Move(AID aid, string destination);

        [OperationContract(Name = "Move_AID_Destination_TimeOut")]
        void Move(AID aid, string destination, TimeSpan timeout);
    }
}
