/*
 * Publishes the agent platform over HTTP as five WCF services: registration, white pages, yellow
 * pages, messaging and an events dispatcher. Each has its own ServiceHost under a sub-path of one
 * base address. The constructor builds the service objects on the platform's AMS, MTS, messaging
 * module and page services, and reads message size, check time and a debug flag from the platform
 * configuration. It then adds endpoints and replaces each operation's serializer with one that
 * also knows the contract's declared known types. startServer opens the hosts, and stopServer
 * closes them and ends the register client's polling thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using AgentService.Agent.Runtime;
using AgentService.Platform;
using AgentService.Platform.Modules;

namespace AgentService.WCFServer
{
    /// <summary>
    /// This class represents a WCF server instatiation of this Agent Service.
    /// <seealso cref="AgentService.Platform.Platform"/>
    /// </summary>
    public class ASWCFServer
    {
        private Uri address;
        private Platform.Platform platform;
        private BasicHttpBinding remBinding, wpBinding, ypBinding, msgBinding, evdspBinding;
        private AgentService.Agent.Runtime.RemoteRegisterClient remc;
        private RemoteWhitePagesClient wpc;
        private AgentService.Agent.Runtime.RemoteYellowPagesClient ypc;
        private AgentService.Agent.Runtime.RemoteMsgClient msgc;
        private AgentService.Agent.Runtime.RemoteEventsDispatcher evdsp;
        private ServiceHost remsvc, wpsvc, ypsvc, msgsvc, evdspsvc;
        private Uri remUri, wpUri, ypUri, msgUri, evdspUri;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="add">HTTP address (host and port) of the server.</param>
        /// <param name="plat">refernece to the agent platform.</param>
        public ASWCFServer(Uri add, Platform.Platform plat)
        {
            platform = plat;
            address = add;
            string ad = address.ToString();
            remBinding = new BasicHttpBinding();
            wpBinding = new BasicHttpBinding();
            ypBinding = new BasicHttpBinding();
            msgBinding = new BasicHttpBinding();
            evdspBinding = new BasicHttpBinding();
            // Only the messaging binding is enlarged, with all three of its limits set to the same
            // configured size. The other bindings keep WCF defaults, and a non-numeric value makes
            // int.Parse throw.
            int msgSize = int.Parse(platform.Configuration.Properties["System.WcfServer.MsgSize"]);
            msgBinding.MaxReceivedMessageSize = msgSize;
            msgBinding.MaxBufferSize = msgSize;
            msgBinding.MaxBufferPoolSize = msgSize;
            remUri = new Uri(ad + "ASremc/");
            wpUri = new Uri(ad + "ASwpc/");
            ypUri = new Uri(ad + "ASypc/");
            msgUri = new Uri(ad + "ASmsgc/");
            evdspUri = new Uri(ad + "ASevdsp/");
            // The messaging client is created first because the events dispatcher and the register
            // client both take it. The cast requires the platform's messaging module to implement
            // IImprovedMessagingModule.
            msgc = new AgentService.Agent.Runtime.RemoteMsgClient(plat.MTS, (IImprovedMessagingModule)plat.Messaging);
            evdsp = new AgentService.Agent.Runtime.RemoteEventsDispatcher(msgc, (IImprovedMessagingModule)plat.Messaging);
            int time = int.Parse(platform.Configuration.Properties["System.WcfServer.CheckTime"]);
            remc = new AgentService.Agent.Runtime.RemoteRegisterClient(plat.AMS, plat.MTS, msgc, evdsp, time);
            wpc = new RemoteWhitePagesClient(plat.WhitePageSvc);
            ypc = new AgentService.Agent.Runtime.RemoteYellowPagesClient(plat.YellowPageSvc);
            // Each host gets a service object rather than a type, so all requests to a service
            // reach that one instance.
            remsvc = new ServiceHost(remc, remUri);
            wpsvc = new ServiceHost(wpc, wpUri);
            ypsvc = new ServiceHost(ypc, ypUri);
            msgsvc = new ServiceHost(msgc, msgUri);
            evdspsvc = new ServiceHost(evdsp, evdspUri);
            //debug metadata
            ServiceMetadataBehavior remb = new ServiceMetadataBehavior();
            ServiceMetadataBehavior wpb = new ServiceMetadataBehavior();
            ServiceMetadataBehavior ypb = new ServiceMetadataBehavior();
            ServiceMetadataBehavior msgb = new ServiceMetadataBehavior();
            ServiceMetadataBehavior evdspb = new ServiceMetadataBehavior();

            // HttpGetEnabled exposes each service's metadata through HTTP GET at its base address.
            remb.HttpGetEnabled = true;
            wpb.HttpGetEnabled = true;
            ypb.HttpGetEnabled = true;
            msgb.HttpGetEnabled = true;
            evdspb.HttpGetEnabled = true;

            remsvc.Description.Behaviors.Add(remb);
            wpsvc.Description.Behaviors.Add(wpb);
            ypsvc.Description.Behaviors.Add(ypb);
            msgsvc.Description.Behaviors.Add(msgb);
            evdspsvc.Description.Behaviors.Add(evdspb);

            if (bool.Parse(platform.Configuration.Properties["System.WcfServer.Debug"]))
            {
                // Find runs only on the messaging host, so exception details go into faults only
                // for that service. This relies on ServiceHost adding a ServiceDebugBehavior by
                // default.
                ServiceDebugBehavior sdb = msgsvc.Description.Behaviors.Find<ServiceDebugBehavior>();
                sdb.IncludeExceptionDetailInFaults = true;

                // In debug mode each endpoint's address is fixed at localhost port 8383 while it
                // listens on the configured URI, so clients see that address whatever the base
                // address is.
                remsvc.AddServiceEndpoint(typeof(IRemoteRegisterClient),
                    remBinding, "http://localhost:8383/ASremc/", remUri);
                wpsvc.AddServiceEndpoint(typeof(IWhitePagesClient),
                    wpBinding, "http://localhost:8383/ASwpc/", wpUri);
                ypsvc.AddServiceEndpoint(typeof(IYellowPagesClient),
                    ypBinding, "http://localhost:8383/ASypc/", ypUri);
                msgsvc.AddServiceEndpoint(typeof(IRemoteMsgClient),
                    msgBinding, "http://localhost:8383/ASmsgc/", msgUri);
                evdspsvc.AddServiceEndpoint(typeof(IRemoteEventsDispatcher),
                    evdspBinding, "http://localhost:8383/ASevdsp/", evdspUri);
            }
            else
            {
                remsvc.AddServiceEndpoint(typeof(IRemoteRegisterClient),
                    remBinding, remUri);
                wpsvc.AddServiceEndpoint(typeof(IWhitePagesClient),
                    wpBinding, wpUri);
                ypsvc.AddServiceEndpoint(typeof(IYellowPagesClient),
                    ypBinding, ypUri);
                msgsvc.AddServiceEndpoint(typeof(IRemoteMsgClient),
                    msgBinding, msgUri);
                evdspsvc.AddServiceEndpoint(typeof(IRemoteEventsDispatcher),
                    evdspBinding, evdspUri);
            }
            // Known types are patched only after every endpoint exists, because the patch reads
            // each endpoint's contract description.
            foreach (ServiceHost host in new ServiceHost[] { remsvc, wpsvc, ypsvc, msgsvc, evdspsvc })
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                    AddKnownTypes(endpoint.Contract);
        }

        /// <summary>
        /// Gives the serializers of a contract's operations the known types its [ServiceKnownType] attributes
        /// name, for the runtimes that do not read them (Mono); a client's ChannelFactory needs them too.
        /// </summary>
        public static void AddKnownTypes(ContractDescription contract)
        {
            // Contract-level attributes are read again for each operation, so every operation gets
            // the contract's types plus its own method's types.
            foreach (OperationDescription operation in contract.Operations)
            {
                List<object> attributes = new List<object>(contract.ContractType.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), true));
                attributes.AddRange(operation.SyncMethod.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), true));
                List<Type> knownTypes = new List<Type>();
                foreach (ServiceKnownTypeAttribute known in attributes) knownTypes.Add(known.Type);
                // Removing the default serializer behaviour leaves the derived one as the
                // operation's only DataContract serializer behaviour.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation, knownTypes));
            }
        }

        /// <summary>
        /// Serializer behaviour whose serializers also receive the attribute-named types.
        /// </summary>
        private class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
        {
            private List<Type> knownTypes;

            public KnownTypesSerializerBehavior(OperationDescription operation, List<Type> knownTypes) : base(operation)
            {
                this.knownTypes = knownTypes;
            }

            /// <summary>
            /// Types already known to the operation come first and the attribute types are
            /// appended, so a type named both ways appears twice in the list.
            /// </summary>
            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> operationKnownTypes)
            {
                List<Type> all = new List<Type>(operationKnownTypes);
                all.AddRange(knownTypes);
                return new DataContractSerializer(type, name, ns, all);
            }
        }
        /// <summary>
        /// This method starts AS WCF server.
        /// </summary>
        public void startServer()
        {
           // Hosts open one by one, and if one fails, those opened before it stay open.
           remsvc.Open();
           wpsvc.Open();
           ypsvc.Open();
           msgsvc.Open();
           evdspsvc.Open();
        }
        /// <summary>
        /// This method stops AS WCF server.
        /// </summary>
        public void stopServer()
        {
            remsvc.Close();
            wpsvc.Close();
            ypsvc.Close();
            msgsvc.Close();
            evdspsvc.Close();
            // The register client's polling thread is ended only after every host has been closed.
            remc.KillPollingThread();
        }
    }
}
