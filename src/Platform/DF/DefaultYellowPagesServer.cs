/*
 * Keeps this platform's DF agent descriptions and answers service searches over them, optionally
 * fanning a search out to the federated platforms listed in an XML file. A remote search sends a
 * DFBodyMessage to the df agent of each federated platform, then waits on an AutoResetEvent keyed
 * by the transaction ID while ReplyToRemoteDF, the incoming-message handler, queues each reply and
 * signals it. The same handler answers queries from other platforms by running the search here
 * with one less depth, so requests pass from platform to platform until depth reaches zero. Access
 * to descriptions locks on that collection, and the two transaction tables are locked together
 * through incomingMessageHashtable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections;
using AgentService.Platform.AMS;
using AgentService.Platform;
using AgentService.Agent.Runtime;
using System.Threading;
using AgentService.Platform.MTS;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;
using AgentService.Platform.Modules;
using System.IO;
using AgentService.Generic;
namespace AgentService.Platform.DF
{
    public class DefaultYellowPagesServer : IYellowPagesServer
    {       
        /// <summary>
        /// Shared registration list; every read and write in this class locks on it.
        /// </summary>
        DFAgentDescriptionCollection descriptions;
        AID df;
        IPlatform platform;
        /*The hashtable is used to save the AresetEvent used during the communication between
         * federated DFs. If, by mistake, we received a message from a remote DF that corresponds
         * to an old communication (due to time outs) it won't be added in the hashtable because the lookup
         * will fail. If a correct message is received the AutoResetEvent if find into the hashtable and 
         * the message gets the A(uto)ResetEvent allowing the memory to be released*/
        private Hashtable incomingMessageHashtable;
        /* This hashtable is used to store the descriptions of the agents that have been registered with remote DFs
         * based on a specific request done by the DF that has started the discovery process (using AOT_Type)*/
        private Hashtable remoteAgentDescriptionHashtable;
        /* The following field holds the name of the file containing the list of platforms under the federation*/
        private string federationConfigFile;

        /// <summary>
        /// Order matters: the federation file name has to be read before any search, and both
        /// tables have to exist before CreateDFQueue registers ReplyToRemoteDF, since a reply
        /// handled earlier would lock on a null table.
        /// </summary>
        public DefaultYellowPagesServer(DFAgentDescriptionCollection descriptions, AID df, IPlatform platform)
        {
            this.descriptions = descriptions;
            this.platform = platform;
            this.df = df;
            ReadConfigFile();
            remoteAgentDescriptionHashtable = new Hashtable();
            incomingMessageHashtable = new Hashtable();
            CreateDFQueue();
        }
        
        #region Search functions
        public DFAgentDescription[] SearchAgent(ServiceDescription sd)
        {
            return doSearchAgent(sd, ServiceComparison.TypeOnly,-1);
        }

        public DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags)
        {
            return doSearchAgent(sd, flags, -1);
        }

        // Questo metodo effettua la ricerca locale, seguendo le specifiche ServiceComparison
        private DFAgentDescription[] doSearchAgent(ServiceDescription sd, ServiceComparison flags, int maxResult)
        {
            // maxResult 0 returns nothing; a negative value, such as the -1 used by the plain
            // overloads, never equals count, so no limit applies.
            if (maxResult == 0)
                return new DFAgentDescription[0];

            int count = 0;
            DFAgentDescriptionCollection result = new DFAgentDescriptionCollection();
            lock (descriptions)
            {
                foreach (DFAgentDescription d in descriptions)
                {
                    if (d.Services.Count > 0)
                    {
                        foreach (ServiceDescription s in d.Services)
                        {
                            // A description is added once for each of its services that matches,
                            // so it can appear, and count toward maxResult, more than once; the
                            // Breadth and Depth paths remove such repeats, while Local and the
                            // plain overloads keep them.
                            if (s.Match(sd, flags) == true)
                            {
                                count++;
                                result.Add(d);
                                if (count == maxResult)
                                {
                                    break;
                                }
                            }
                        }
                        // Also ends the outer loop once the limit is reached inside the inner one.
                        if (count == maxResult) break;
                    }
                }

                if (result.Count > 0)
                {
                    DFAgentDescription[] ret = new DFAgentDescription[result.Count];
                    result.CopyTo(ret, 0);
                    return ret;
                }
                else
                    return new DFAgentDescription[0];
            }
        }

        /// <summary>
        /// Local searches only here, with TypeOnly matching. Breadth with MaxDepth below 1 returns
        /// nothing at all, not even local hits; otherwise peers receive a Depth constraint with the
        /// same depth and limit, and local results are placed ahead of remote ones before
        /// duplicates are removed. Depth always searches locally first and adds peer results only
        /// when MaxDepth is at least 1. Any other method returns null.
        /// </summary>
        public DFAgentDescription[] SearchAgent(ServiceDescription sd, SearchConstraints constraint)
        {
            switch (constraint.Method)
            {
                case SearchMethod.Local:  
                    return doSearchAgent(sd, ServiceComparison.TypeOnly, constraint.MaxResults);
                case SearchMethod.Breadth:
                    if (constraint.MaxDepth < 1)
                    {
                        return new DFAgentDescription[0];
                    }
                    /* in breadth first search the configuration of the remote server must be set to depth first with
                     * the same parameters in order to avoid looping between platforms*/
                    SearchConstraints depthSearchConstraints = new SearchConstraints(constraint.MaxDepth, constraint.MaxResults, SearchMethod.Depth);
                    // MaxResults caps each platform's local search separately, so merged results
                    // can exceed it: a limit of 5 with two answering peers at depth 1 can give up
                    // to 15 before duplicates are dropped.
                    DFAgentDescription[] ret=ContactFederatedPlatforms(sd, depthSearchConstraints);

                    return RemoveDuplicates(doSearchAgent(sd, ServiceComparison.TypeOnly, constraint.MaxResults).Concat(ret).ToArray());
                case SearchMethod.Depth:
                    /* for depth first search first of all local DFs should be searched*/
                    DFAgentDescription[] localAgentDescriptions = doSearchAgent(sd, ServiceComparison.TypeOnly, constraint.MaxResults);
                    if (constraint.MaxDepth < 1)
                    {
                        return RemoveDuplicates(localAgentDescriptions);
                    }
                    else
                    {
                        // The constraint is sent on unchanged; the receiving platform lowers
                        // MaxDepth by one before searching.
                        DFAgentDescription[] remoteAgentDescriptions = ContactFederatedPlatforms( sd, constraint);
                        DFAgentDescription[] agentDescriptions = new DFAgentDescription[localAgentDescriptions.Length + remoteAgentDescriptions.Length];
                        localAgentDescriptions.CopyTo(agentDescriptions, 0);
                        remoteAgentDescriptions.CopyTo(agentDescriptions, localAgentDescriptions.Length);
                        return RemoveDuplicates(agentDescriptions);
                    }
                default:
                    return null;

            }
        }
        /// <summary>
        /// Same routing as the overload above, but the caller's comparison flags are used for the
        /// local search and passed to peers instead of TypeOnly.
        /// </summary>
        public DFAgentDescription[] SearchAgent(ServiceDescription sd, ServiceComparison flags, SearchConstraints constraint)
        {
            switch (constraint.Method)
            {
                case SearchMethod.Local:
                    return doSearchAgent(sd, flags, constraint.MaxResults);
                case SearchMethod.Breadth:
                    if (constraint.MaxDepth < 1)
                    {
                        return new DFAgentDescription[0];
                    }
                    SearchConstraints depthSearchConstraints = new SearchConstraints(constraint.MaxDepth, constraint.MaxResults, SearchMethod.Depth);
                    DFAgentDescription[] ret = ContactFederatedPlatforms(sd, depthSearchConstraints,flags);

                    return RemoveDuplicates(doSearchAgent(sd, flags, constraint.MaxResults).Concat(ret).ToArray());
                case SearchMethod.Depth:
                    /* for depth first search first of all local DFs should be searched*/
                    DFAgentDescription[] localAgentDescriptions = doSearchAgent(sd, flags, constraint.MaxResults);
                    if (constraint.MaxDepth < 1)
                    {
                        return RemoveDuplicates(localAgentDescriptions);
                    }
                    else
                    {
                        DFAgentDescription[] remoteAgentDescriptions = ContactFederatedPlatforms(sd, constraint,flags);
                        DFAgentDescription[] agentDescriptions = new DFAgentDescription[localAgentDescriptions.Length + remoteAgentDescriptions.Length];
                        localAgentDescriptions.CopyTo(agentDescriptions, 0);
                        remoteAgentDescriptions.CopyTo(agentDescriptions, localAgentDescriptions.Length);
                        return RemoveDuplicates(agentDescriptions);
                    }
                default:
                    return null;

            }
        }

        /// <summary>
        /// Keeps the first occurrence of each agent, in input order, as judged by Contains; every
        /// check scans the kept list, so the cost grows with the square of the count.
        /// </summary>
        private DFAgentDescription[] RemoveDuplicates(DFAgentDescription[] agents)
        {
            Collection<DFAgentDescription> duplicateFreeList = new Collection<DFAgentDescription>();
            List<DFAgentDescription> returnedlist =new List<DFAgentDescription>();
            foreach (DFAgentDescription agent in agents)
            {
                if (!Contains(duplicateFreeList, agent))
                {
                    returnedlist.Add(agent);
                    duplicateFreeList.Add(agent);
                }
            }
            return returnedlist.ToArray();
            
        }

        private Boolean Contains(Collection<DFAgentDescription> agents, DFAgentDescription agent)
        {

            foreach (DFAgentDescription item in agents)
            {
                // Two descriptions count as the same agent when both AID Name and HapName are
                // equal; their services are not compared.
                if ((item.Aid.Name == agent.Aid.Name) && (item.Aid.HapName == agent.Aid.HapName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Packs the search, including the flags, into a DFBodyMessage query and hands it to
        /// SendMessageToRemoteDFs; the overload below does the same without flags.
        /// </summary>
        private DFAgentDescription[] ContactFederatedPlatforms(ServiceDescription sd, SearchConstraints constraint,ServiceComparison flags)
        {
            DFBodyMessage body = new DFBodyMessage();
            body.SearchAgent(sd, flags,constraint);
            return SendMessageToRemoteDFs(body);
        }

        private DFAgentDescription[] ContactFederatedPlatforms(ServiceDescription sd, SearchConstraints constraint)
        {
            DFBodyMessage body = new DFBodyMessage();
            body.SearchAgent(sd, constraint);
            return SendMessageToRemoteDFs(body);
        }

        /// <summary>
        /// Registers the transaction, sends one query per federated entry of type Platform, then
        /// waits once for each message actually sent and returns all reply arrays concatenated.
        /// With no federation entries or no successful sends it returns an empty array without
        /// waiting.
        /// </summary>
        private DFAgentDescription[] SendMessageToRemoteDFs(DFBodyMessage body)
        {
            DFAgentDescription[] localDFAgentDescriptions = new DFAgentDescription[0];
            DFAgentDescription[] remoteDFAgentDescriptions = localDFAgentDescriptions;
            // The federation file is read again on every remote search, so changes to it apply to
            // the next search.
            Federation platforms = DeSerializeFederationData();
            lock (incomingMessageHashtable)
            {
                // Both entries are added before any message goes out, so an early reply finds
                // them; Hashtable.Add throws if this TransactionID is already pending.
                incomingMessageHashtable.Add(body.TransactionID, new AutoResetEvent(false));
                remoteAgentDescriptionHashtable.Add(body.TransactionID, new Collection<DFAgentDescription[]>());
            }
            int sentMessage = 0;
            foreach (RemotePlatform platform in platforms.Platforms)
            {
                if (platform.TypeOfPlatform == PlatformType.Platform)
                {
                    // Each peer is addressed as the agent named df on that platform; a failed send
                    // is skipped and not waited for.
                    AID to = new AID("df", platform.Name);
                    AgentMessage message = new AgentMessage();
                    message.Envelope.From = df;
                    message.Envelope.To.Add(to);
                    message.Body.Add("content", body); 
                    if (this.platform.Messaging.SendMessage(message))
                    {
                        sentMessage++;
                    }
                    else
                    {
                        continue;
                    }
                }

            }
            // Each wait lasts up to 10 seconds per level of depth, so MaxDepth 2 allows 20 seconds
            // per expected reply; on a forwarding platform the depth it was given is already one
            // lower.
            int waitTime=10000*body.SearchConstraints.MaxDepth;
            // Each pass takes at most the first queued reply, whether the wait was signalled or
            // timed out. Two replies arriving together set the event only once, but the second
            // stays queued and is taken on a later pass.
            for (int i = 0; i < sentMessage; i++)
            {
                ((AutoResetEvent)incomingMessageHashtable[body.TransactionID]).WaitOne(waitTime, true);
                lock (incomingMessageHashtable)
                if (((Collection<DFAgentDescription[]>)remoteAgentDescriptionHashtable[body.TransactionID]).Count == 0)
                {
                    continue;
                }
                else
                {
                    // Builds a new array holding everything gathered so far, followed by this
                    // reply's descriptions.
                    remoteDFAgentDescriptions = new DFAgentDescription[localDFAgentDescriptions.Length + ((Collection<DFAgentDescription[]>)remoteAgentDescriptionHashtable[body.TransactionID])[0].Length];
                    localDFAgentDescriptions.CopyTo(remoteDFAgentDescriptions, 0);
                    ((Collection<DFAgentDescription[]>)remoteAgentDescriptionHashtable[body.TransactionID])[0].CopyTo(remoteDFAgentDescriptions, localDFAgentDescriptions.Length);
                    localDFAgentDescriptions = remoteDFAgentDescriptions;
                    ((Collection<DFAgentDescription[]>)remoteAgentDescriptionHashtable[body.TransactionID]).RemoveAt(0);
                    continue;
                }
            }
            lock (incomingMessageHashtable)
            {
                // Once the entries are removed, ReplyToRemoteDF ignores any reply that arrives
                // after the waits have ended.
                incomingMessageHashtable.Remove(body.TransactionID);
                remoteAgentDescriptionHashtable.Remove(body.TransactionID);
            }
            return remoteDFAgentDescriptions;
        }

        private Federation DeSerializeFederationData()
        {
            // If ReadConfigFile found no FederationConfig line, federationConfigFile is null and
            // Path.Combine throws here.
            string Filename = Path.Combine(platform.Configuration.BaseDirPath, federationConfigFile);

            // Without the file, a default-constructed Federation is returned instead of an error;
            // otherwise the XML is deserialized and the reader is closed even if that fails.
            if (File.Exists(Filename))
            {
                XmlSerializer s = new XmlSerializer(typeof(Federation));
                XmlReader r = null;

                try
                {
                    r = XmlReader.Create(Filename);
                    return (Federation)s.Deserialize(r);
                }
                finally
                {
                    if (r != null)
                    {
                        r.Close();
                    }
                }
            }
            else
                return new Federation();
        }

        /// <summary>
        /// Reads the messaging module's config file line by line, skipping lines that start with #
        /// and empty lines, and splits every other line at its first space into a trimmed name and
        /// value. Only FederationConfig is used, and a later one replaces an earlier one:
        /// 'FederationConfig federation.xml' sets federationConfigFile to federation.xml. A
        /// non-comment line without a space makes IndexOf return -1 and Substring throw. The result
        /// is always true.
        /// </summary>
        protected bool ReadConfigFile()
        {
            string path = Path.Combine(platform.Configuration.BaseDirPath, platform.Configuration.CoreModulesConfPath);
            path = Path.Combine(path, platform.Configuration.MessagingModule.ConfigFile);
            bool returnValue = true;
           
            // A missing file makes the StreamReader constructor throw, which propagates out of the
            // DF constructor.
            using (System.IO.StreamReader file= new System.IO.StreamReader(path))
                {
                    string line=string.Empty;;
                    while ((line = file.ReadLine()) != null)
                    {
                        if (!line.StartsWith("#") && line !=string.Empty)
                        {
                            int indexBlank = line.IndexOf(' ');
                            string optionName = line.Substring(0, indexBlank).Trim();
                            string optionValue = line.Substring(indexBlank).Trim();
                            
                            switch(optionName)
                            {
                                case ("FederationConfig"):
                                    federationConfigFile = optionValue;                                   
                                    break;                                    
                            }
                        }
                    }
            }
            
            return returnValue;
        }
        #endregion

        #region Web service management

        /* <summary>
         * Register the given description with the DF. Note that the information
         * in the description (<code>dfd</code>) is added to that already
         * registered by the agent.
         * </summary>
         * <param name="description>
         *  DFAgentDescription to be registered with the DF
         * </param>
         */

        public void Register(DFAgentDescription description)
        {
            // Null is ignored; a description the collection already reports as contained is not
            // added again, and nothing is merged into an existing entry.
            if (description == null)
                return;

            lock (descriptions)
            {
                if (!descriptions.Contains(description))
                {
                    descriptions.Add(description);
                }
            }
        }

        /* <summary>
        * Edit an existing agent registration with this DF. Note that
        * the registration is replaced by the given description.
        * </summary>
        * <param name="description">
        * DFAgentDescription to be registered with the DF
        * </param>
        */
        public void Edit(DFAgentDescription description)
        {
            if (description == null)
                return;

            lock (descriptions)
            {
                // The entry is found by AID and replaced whole; an unregistered AID changes
                // nothing.
                int idx = descriptions.IndexOf(description.Aid);
                if (idx > -1)
                {
                    descriptions[idx] = description;
                }
            }
        }

        /* <summary>
        * Deregister with a DF.
        * </summary>
        * <param name="aid">
        * AID of the agent to be deregistered with the DF
        * </param>
        */
        public void Deregister(AID aid)
        {
            lock (descriptions)
            {
                // Removal is by AID, under the same lock as searches.
                descriptions.Remove(aid);
            }
        }
        #endregion

        private void CreateDFQueue()
        {
            // The queue for the DF's AID is created first, because queries from other platforms
            // and replies to this DF's own requests both arrive there.
            platform.Messaging.CreateAgentQueue(df);
            // ReplyToRemoteDF is registered as the incoming-message callback only when the
            // messaging module implements IImprovedMessagingModule; otherwise nothing in this
            // class reads the queue.
            if (platform.Messaging is AgentService.Platform.Modules.IImprovedMessagingModule)
            {
                ((AgentService.Platform.Modules.IImprovedMessagingModule)platform.Messaging).RegisterToIncomingMessage(ReplyToRemoteDF, df);
            }
        }

        public void ReplyToRemoteDF(Object sender, EventArgs args)
        {
            // Takes one message from the DF queue per call; null means nothing was waiting.
            AgentMessage incomingMessage = platform.Messaging.ReceiveMessage(df);
            if (incomingMessage != null)
            {
                DFBodyMessage dfmessage = incomingMessage.Body["content"] as DFBodyMessage;
                if (dfmessage != null)
                {
                    if (dfmessage.MessageType == DFMessageType.Query)
                    {
                        DFAgentDescription[] innerAgentDescriptions = new DFAgentDescription[0];
                        // Depth is lowered by one before searching again, which ends the chain: a
                        // query sent with MaxDepth 2 is searched here with 1, forwarded once more,
                        // and searched at the next platform with 0, where Depth searches locally
                        // only.
                        SearchConstraints constraint = new SearchConstraints(dfmessage.SearchConstraints.MaxDepth - 1, dfmessage.SearchConstraints.MaxResults, dfmessage.SearchConstraints.Method);
                        // ServiceAndConstraints uses the overload that matches by TypeOnly;
                        // otherwise the comparison sent with the query is applied.
                        if (dfmessage.SearchType == SearchAgentType.ServiceAndConstraints)
                        {
                            innerAgentDescriptions = this.SearchAgent(dfmessage.ServiceDescription, constraint);
                        }
                        else
                        {
                            innerAgentDescriptions = this.SearchAgent(dfmessage.ServiceDescription, dfmessage.ServiceComparison, constraint);
                        }
                        DFBodyMessage reply = new DFBodyMessage();
                        // The reply carries the query's TransactionID, so the asking platform can
                        // match it to its pending wait.
                        reply.setReply(innerAgentDescriptions, dfmessage.TransactionID);
                        AgentMessage message = incomingMessage.Reply(false);
                        message.Body.Add("content", reply);
                        platform.Messaging.SendMessage(message);
                    }
                    else lock (incomingMessageHashtable)
                    {
                        // Any other message type is treated as a reply: it is queued and signalled
                        // only while its transaction is still registered, so late replies are
                        // dropped.
                        Collection<DFAgentDescription[]> pending = remoteAgentDescriptionHashtable[dfmessage.TransactionID] as Collection<DFAgentDescription[]>;
                        AutoResetEvent signal = incomingMessageHashtable[dfmessage.TransactionID] as AutoResetEvent;
                        if (pending != null && signal != null)
                        {
                            pending.Add(dfmessage.AgentDescriptions);
                            signal.Set();
                        }
                    }
                }
                else
                {
                    // Content that is not a DFBodyMessage throws out of the handler.
                    throw new System.Exception("The DF is unable to manage the received message"); 
                }
            }
        }
    }
}
