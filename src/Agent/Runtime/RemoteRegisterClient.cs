/*
 * Handles sign-in of remote platforms and registration of their mobile agents, and expires
 * platforms that stop polling. A platform registers once a user ID and password match a User
 * element in users.xml. Its agents are then registered with the AMS, MTS, remote message client
 * and events dispatcher, while RegisteredAID records which AIDs belong to which platform. A thread
 * started in the constructor wakes every checkTime seconds, finds platforms whose dispatcher
 * timing is older than checkTime seconds, deregisters their agents and removes the platform.
 */
namespace AgentService.Agent.Runtime
{
    using System;
    using System.ServiceModel;
    using AgentService.Platform;
    using AgentService.Platform.AMS;
    using AgentService.Platform.MTS;
    using AgentService.Platform.Modules;
    using System.Xml;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Collections;
    using System.Threading;

    /// <summary>
    /// Class to register remote clients
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
    class RemoteRegisterClient : IRemoteRegisterClient
    {
        private AMS aMS;
        private MTS mts;
        private RemoteMsgClient rmsgc;
        private RemoteEventsDispatcher rmevd;
        private bool polling;
        private int checkTime;
        /// <summary>
        /// Maps a platform ID to the List of AIDs registered from it; every change happens under
        /// its lock.
        /// </summary>
        private Hashtable RegisteredAID = new Hashtable();
        private Thread pollingThread;

        /// <summary>
        /// Read by the polling loop between sleeps; setting it to false ends the loop after the
        /// current wait.
        /// </summary>
        public bool doPolling { get => polling; set => polling = value; }

        public RemoteRegisterClient(AMS ams, MTS mts,RemoteMsgClient msgc,RemoteEventsDispatcher rmevd,int checkTime)
        {
            doPolling = true;
            aMS = ams;
            this.mts = mts;
            rmsgc = msgc;
            this.rmevd = rmevd;
            this.checkTime = checkTime;
            // checkTime serves both as the sleep interval and as the lease length, in seconds.
            pollingThread = new Thread(new ThreadStart(this.CheckTimeout));
            pollingThread.Start();
        }

        public bool RegisterPlatform(string platID, string user, string pwd)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XElement xml;
            using (XmlReader reader = XmlReader.Create("users.xml", settings))
            {
                xml = XElement.Load(reader);
            }

            XElement xUsers = xml.Element("Users");

            // Only direct User children of the root element are matched, by their userid and
            // password attributes; the first match decides.
            foreach (XElement xuser in xml.Elements("User"))
            {
                string iduser = xuser.Attribute("userid").Value;
                string idpwd = xuser.Attribute("password").Value;
                if (user.Equals(iduser) && pwd.Equals(idpwd))
                {
                    lock (RegisteredAID)
                        if (!RegisteredAID.Contains(platID)) RegisteredAID.Add(platID,new List<AID>());
                    // A platform signing in again keeps its existing AID list here, but the
                    // dispatcher returns false for the duplicate.
                    return this.rmevd.AddPlatform(platID);
                }
            }
            // No match, or no User elements at all, returns false without touching any table.
            return false;
        }

        public bool DeregisterPlatform(string platID)
        {
            lock (RegisteredAID)
                if (RegisteredAID.Contains(platID)) RegisteredAID.Remove(platID);
            return rmevd.RemovePlatform(platID);
        }

        public bool RegisterMobile(AID aid,string platID)
        {
            // platID must already be in RegisteredAID through RegisterPlatform; otherwise the
            // lookup yields null.
            lock (RegisteredAID)
                ((List<AID>)RegisteredAID[platID]).Add(aid);
            // All four registrations run even if an earlier one fails, and the result is true only
            // when every one succeeded.
            bool br1 = aMS.RegisterMobile(aid);
            bool br2 = mts.Register(aid);
            bool br3 = rmsgc.RegisterAgent(aid);
            bool br4 = this.rmevd.RegisterAgent(aid, platID);

            if (br1 && br2 && br3)
            {
                return br4;
            }
            else
                return false;
        }

        public bool DeregisterMobile(AID aid, string platID)
        {
            lock (RegisteredAID)
                ((List<AID>)RegisteredAID[platID]).Remove(aid);
            // The dispatcher is deregistered first, so AddEvent refuses further events for the
            // agent while it is removed from the other services.
            bool br4 = this.rmevd.DeRegisterAgent(aid,platID);
            bool br1 = aMS.DeregisterMobile(aid);
            bool br2 = mts.Deregister(aid);
            bool br3 = rmsgc.DeRegisterAgent(aid);
            if (br4 && br1 && br2)
            {
                return br3;
            }
            else
                return false;
        }

        public void CheckTimeout()
        {
            try
            {
                // Basta avere la leases di ciascun agent o platform
                while (doPolling)
                {
                    List<string> toRemove = new List<string>();
                    DateTime now = DateTime.Now;
                    lock (this.rmevd.Timings)
                    foreach (string key in this.rmevd.Timings.Keys)
                    {
                        DateTime dt = (DateTime)this.rmevd.Timings[key];
                        // Ticks are 100 ns, so dividing by 1,000,000 gives tenths of a second;
                        // with checkTime 5 and 7.3 s since the last poll, 73,000,000 / 1,000,000 =
                        // 73 > 50, so the platform expires.
                        if (((now.Ticks - dt.Ticks) / 1000000) > this.checkTime * 10)
                        {
                            List<AID> ToDelete = (List<AID>)RegisteredAID[key];
                            for (int i = 0; i < ToDelete.Count; i--, i++)
                            {

                                this.DeregisterMobile(ToDelete[i], key);
                            }
                            // Keys are collected and removed after the scan because the Timings
                            // table cannot change while it is enumerated.
                            toRemove.Add(key);
                        }
                    }
                    foreach (string key in toRemove)
                    {
                        lock (RegisteredAID)
                            RegisteredAID.Remove(key);
                        // Removes the platform from the dispatcher, which drops its queue and
                        // timing entry.
                        DeregisterPlatform(key);
                        lock (rmevd.Timings)
                            rmevd.Timings.Remove(key);
                    }
                    toRemove.Clear();
                    // Sleeps in seconds, the same unit as the lease.
                    Thread.Sleep(this.checkTime * 1000);
                }
            }
            catch (ThreadAbortException e)
            {
                // Stopping the thread
            }
        }

        public void KillPollingThread()
        {
            doPolling = false;
            pollingThread.Abort();
        }
    }

}
