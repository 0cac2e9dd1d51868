/*
 * WCF service contract, bindable to a runtime, for storing a whole knowledge or one named item
 * with its value.
 */
using System.ServiceModel;
using AgentService.Agent.Knowledge;

namespace AgentService.Agent.Runtime
{
    [ServiceContract]
    public interface IPersistenceClient : IRuntimeBindable
    {
        [OperationContract]
        void PersistKnowledge(Knowledge.Knowledge knowledge);
        [OperationContract]
        bool PersistKnowledgeItem(string kName, string iName, object iValue);
    }
}
