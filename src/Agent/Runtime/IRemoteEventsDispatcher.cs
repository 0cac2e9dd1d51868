/*
 * WCF service contract that returns all events for the platform identified by platID.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace AgentService.Agent.Runtime
{
    [ServiceContract]
    public interface IRemoteEventsDispatcher
    {
        [OperationContract]
        List<RemoteEvent> GetAllEvents(string platID);
    }
}
