/*
 * Wraps a Platform and forwards agent lifecycle, white-page and yellow-page lookups, and messaging
 * calls to its AMS, WhitePageSvc, YellowPageSvc and Messaging members. Lifecycle methods that take
 * several AIDs handle each one in turn and fold the per-agent results into one boolean, so a
 * single failure makes the call return false while the remaining AIDs are still processed.
 * WaitForAllAgents waits on the platform's activeHandle monitor, and GetMsgClient hands out a
 * standalone message client for any name not held by a registered agent.
 */
using System;
using System.Threading;

using AgentService.Agent;
using AgentService.Ontology;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.DF;
using AgentService.Platform.MTS;
using AgentService.Agent.Runtime;
using AgentService.Platform.Modules;


namespace AgentService.Platform
{
	/// <summary>
	/// Gives access to the agents, directories and messaging of a platform.
	/// </summary>
	[Serializable]
	public class ServiceController : IServiceController
	{
		private Platform platform;
	
		public ServiceController(Platform platform) 
		{
			this.platform = platform;
		}

		/// <summary>
		/// Copies the AID of each registered description into an array sized from Count, in
		/// enumeration order.
		/// </summary>
		public AID[] GetRegisteredAgents() 
		{
			AgentDescriptionCollection ad = platform.AMS.RegisteredAgents;
			AID[] aids = new AID[ad.Count];
			int i = 0;
			foreach(AgentDescription ag in ad) 
			{
				aids[i] = ag.AID;
				++i;
			}
			return aids;
		}

		public AID CreateAgent(string type, string name, string config, 
			                   bool bPersist) 
		{
			return platform.CreateAgent(type, name, config, bPersist);
		}
		
		/// <summary>
		/// A fixed false is inserted between bPersist and bDomain in the platform call.
		/// </summary>
		public AID CreateAgent(string type, string name, string config, 
			                   bool bPersist, bool bDomain) 
		{
			return platform.CreateAgent(type, name, config, 
				                        bPersist, false, bDomain);
		}
		public AID CreateAgent(string type, string name, string config, 
			                   bool bPersist, string domainName) 
		{
			// A null or empty domain name falls back to the overload above with bDomain set to
			// true, and any other name is passed on with the same flags.
			if(domainName == "" || domainName == null)
				return CreateAgent(type, name, config, bPersist, true);
			else 
				return platform.CreateAgent(type, name, config, 
				                            bPersist, false, true, domainName);
		}

		public void ActivateAgent(params AID[] aids) 
		{
			foreach(AID aid in aids) 
			{
				platform.AMS.Activate(aid);
			}
		}
		
		public void ActivateAllAgents() 
		{
			platform.AMS.ActivateAll();
		}

		/// <summary>
		/// Waits only while the platform is active and activeAgents is above zero, and it returns
		/// after a single pulse on activeHandle. Because activeAgents is checked under the same
		/// lock as the wait, the call returns at once when no agents are active.
		/// </summary>
		public void WaitForAllAgents() 
		{
			if(platform.State == Platform.AP_ACTIVE) 
			{
				lock(platform.activeHandle) 
				{
					if(platform.activeAgents > 0) 
						Monitor.Wait(platform.activeHandle);
				}
			}
		}
		
		/// <summary>
		/// For each AID, the agent at that AID's index in the AMS list is stopped only if its AID
		/// still matches and it is registered, and that check runs under a lock on
		/// RegisteredAgents. onTerminateAgent is then called for the AID whether or not an agent
		/// was stopped. An exception is printed, sets the result to false, and processing moves on
		/// to the next AID.
		/// </summary>
		public bool KillAgent(params AID[] aids) 
		{
			int Num, nIndex;
			IAgent pAgent;
			bool bRes = true;
			foreach(AID aid in aids) 
			{
				try 
				{
					Num = platform.AMS.agents.Count;
				
					for(int j = 0; j < Num; ++j) 
					{
						nIndex = platform.AMS.agents.IndexOf(aid);

						pAgent = platform.AMS.agents[nIndex];

						lock(platform.AMS.RegisteredAgents) 
						{
							if(pAgent.AID == aid && 
								platform.AMS.RegisteredAgents.Contains(aid)) 
							{
								Console.WriteLine("Stopping agent " + aid.Name);
								pAgent.Stop(false);
								pAgent = null;
								break;
							}
						}
					}
					platform.onTerminateAgent(aid);
				} 
				catch(Exception e) 
				{
					Console.WriteLine(e.Message+ " "+e.StackTrace);
					bRes = false;
				}
			}			
			return bRes;
		}
		
		public void KillEmAll() 
		{
			platform.AMS.DestroyAll();
		}


		public bool SuspendAgent(params AID[] aids) 
		{
			bool bRes = true;
			foreach(AID aid in aids) 
			{
				// Suspend is evaluated before bRes, so every AID is suspended even after an
				// earlier failure. For example, results of true, false and true give false.
				bRes = platform.AMS.Suspend(aid) && bRes;
			}
			return bRes;
		}
		
		public void SuspendAllAgents() 
		{
			platform.AMS.SuspendAll();
		}



		public bool WakeUpAgent(params AID[] aids) 
		{
			bool bRes = true;
			foreach(AID aid in aids) 
			{
				// WakeUp runs for every AID for the same reason as in SuspendAgent.
				bRes = platform.AMS.WakeUp(aid) && bRes;
			}
			return bRes;
		}

		public void WakeUpAllAgents()
		{
			platform.AMS.WakeUpAll();
		}

		/// <summary>
		/// Matches with AID.Equals in a linear scan and returns null when no registered description
		/// matches.
		/// </summary>
		public AgentDescription GetAgentDescription(AID aid) 
		{
			foreach(AgentDescription ad in platform.AMS.RegisteredAgents) 
			{
				if(ad.AID.Equals(aid)) 
				{
					return ad;
				}
			}
			return null;
		}
		
		public AgentDescription[] SearchAgent(string pattern) 
		{
			return platform.WhitePageSvc.Search(pattern);
		}
		

		public AgentDescription SearchExactAgent(string name) 
		{
			return platform.WhitePageSvc.SearchExact(name);
		}

		public DFAgentDescription[] SearchAgent(ServiceDescription sd) 
		{
			return platform.YellowPageSvc.SearchAgent(sd);
		}
		
		public DFAgentDescription[] SearchAgent(ServiceDescription sd, 
			                                    SearchConstraints constraint) 
		{
			return platform.YellowPageSvc.SearchAgent(sd, constraint);
		}
		
		public void Register(DFAgentDescription description) 
		{
			platform.YellowPageSvc.Register(description);
		}
		
		public void Edit(DFAgentDescription description) 
		{
			platform.YellowPageSvc.Edit(description);
		}
		
		public void Deregister(AID aid) 
		{
			platform.YellowPageSvc.Deregister(aid);
		}
		public IMsgService GetMsgClient(string clientId) 
		{
			// The client id combined with the platform's name forms the AID that is checked
			// against the registered agents.
			AID tmpAID = new AID(clientId, platform.Description.Name);
			// do not give the message client to an actual running agent
			if(platform.AMS.RegisteredAgents.Contains(tmpAID)) 
				return null;
			else 
				return new MsgBatchService(tmpAID, platform.MTS);
		}

		public AgentMessageCollection FilterMessage(AID aid, MessageFilter filter) 
		{
			return platform.Messaging.GetMessages(aid, 
				                                  filter, 0, false);
		}
		
		public void ClearAllMessages() 
		{
			platform.Messaging.ClearAllMessages();
		}
		
		public bool ClearAllMessages(AID aid) 
		{
			return platform.Messaging.ClearAllMessages(aid);
		}
	}
}
