/*
 * Two agent templates used by the directory tests. Each template names its behaviour type in
 * AgentBehaviours and creates that behaviour by type in Initiate. ProvidingBehaviour makes one
 * pass through the yellow pages and reports the counts it saw on the console. AdvertisingBehaviour
 * registers and never returns, so its entry stays until the agent is killed.
 */
using AgentService.Agent;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Runtime;
using AgentService.Platform.DF;

namespace AgentService.Tests
{
    /// <summary>
    /// Registers a weather service, edits it into a forecast service, searches both and deregisters
    /// </summary>
    public class ProvidingBehaviour : Behaviour
    {
        public ProvidingBehaviour(string name) : base(name) { }

        /// <summary>
        /// No Aid is set on the description. The test expects the owner to read as the registering
        /// agent, so the service fills it in from the caller.
        /// </summary>
        static DFAgentDescription Offering(string type)
        {
            DFAgentDescription description = new DFAgentDescription();
            description.Services.Add(new ServiceDescription { Name = "svc", Type = type });
            return description;
        }

        int Found(string type)
        {
            return Runtime.YPageSvc.SearchAgent(new ServiceDescription { Type = type }).Length;
        }

        /// <summary>
        /// Counts are sampled between steps. The expected report "weather 0 forecast 1" shows that
        /// Edit replaces the registered services instead of adding to them.
        /// </summary>
        protected override void Run()
        {
            Runtime.YPageSvc.Register(Offering("weather"));
            DFAgentDescription[] found = Runtime.YPageSvc.SearchAgent(new ServiceDescription { Type = "weather" });
            // Reports "none" unless exactly one match was found.
            string owner = found.Length == 1 ? found[0].Aid.Name : "none";
            Runtime.YPageSvc.Edit(Offering("forecast"));
            int weather = Found("weather"), forecast = Found("forecast");
            Runtime.YPageSvc.Deregister();
            Runtime.Console.AppendMessage(string.Format("registered by {0}; after edit weather {1} forecast {2}; after deregister {3}",
                owner, weather, forecast, Found("forecast")));
        }
    }

    /// <summary>
    /// The attribute lists the behaviour type, and Initiate creates it under the name "provide".
    /// </summary>
    [AgentBehaviours(typeof(ProvidingBehaviour))]
    public class ProviderAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(ProvidingBehaviour), "provide"); }
        public override void Terminate() { }
    }

    /// <summary>
    /// Registers a service and keeps running until it is killed
    /// </summary>
    public class AdvertisingBehaviour : Behaviour
    {
        public AdvertisingBehaviour(string name) : base(name) { }

        /// <summary>
        /// The endless sleep loop keeps the registration alive; only killing the agent ends this
        /// behaviour.
        /// </summary>
        protected override void Run()
        {
            DFAgentDescription description = new DFAgentDescription();
            description.Services.Add(new ServiceDescription { Name = "news", Type = "news" });
            Runtime.YPageSvc.Register(description);
            while (true) System.Threading.Thread.Sleep(50);
        }
    }

    [AgentBehaviours(typeof(AdvertisingBehaviour))]
    public class AdvertiserAgent : AgentTemplate
    {
        public override void Initiate(IFactoryContext factoryContext) { factoryContext.CreateBehaviour(typeof(AdvertisingBehaviour), "advertise"); }
        public override void Terminate() { }
    }
}
