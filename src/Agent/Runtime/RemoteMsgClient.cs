/*
 * Gives agents messaging and conversation handling on top of an MTS gateway and a messaging
 * module. Registering an AID creates its wait events, flags and conversation collections in
 * hashtables keyed by that AID, then starts a polling thread. That thread reads conversation
 * service messages, opens conversations on Propose and closes them on Close, then sleeps until the
 * module signals a new incoming conversation. Gateway reads and writes are serialized with
 * lock(this), while the per-agent tables use synchFlag. stopConversations ends the polling thread
 * by clearing its flag and waking it.
 */
namespace AgentService.Agent.Runtime
{
	using System;
	using System.Runtime.Remoting;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using System.ServiceModel;
	using System.Threading;
	using System.Runtime.CompilerServices;

	using AgentService.Platform.AMS;
	using AgentService.Platform.Modules;
	using AgentService.Platform.MTS;
	using AgentService.Platform.Modules.Default;
	using AgentService.Ontology;

	/// <summary>
	/// WCF keeps one instance for all callers and lets calls run concurrently, which is why the
	/// shared tables and gateway access are guarded by locks.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode=ConcurrencyMode.Multiple,
	InstanceContextMode=InstanceContextMode.Single,
	AddressFilterMode=AddressFilterMode.Any)]
	public class RemoteMsgClient : IRemoteMsgClient, IRuntimeBindable
	{
		#region PRIVATE MEMBER

		/// <summary>
		/// Stays null after the single-argument constructor until SetMTSGateway is called; every
		/// message method dereferences it.
		/// </summary>
		private IMTSGateway mtsGateway;
		private IImprovedMessagingModule module;

		#endregion

		#region PUBLIC MEMBER

		public event ConversationDelegate OnIncomingConversation;
		public event MessageArrivedDelegate OnMessageArrive;

		#endregion

		#region PRIVATE MEMBER

		/// <summary>
		/// Guards the per-agent hashtables and active-conversation lists; gateway access uses
		/// lock(this) instead.
		/// </summary>
		private object synchFlag = new object();
		/// <summary>
		/// One AutoResetEvent per AID that wakes that agent's polling thread; a Set with no waiter
		/// stays pending for the next WaitOne.
		/// </summary>
		private Hashtable autoEventPollingQueue = new Hashtable();
		private Hashtable autoEventWaitForMessage = new Hashtable();
		private Hashtable autoEventConversationWaitForMessage = new Hashtable();
		/// <summary>
		/// Per-AID flag that keeps the polling loop running while true.
		/// </summary>
		private Hashtable bSnoop = new Hashtable();
		/// <summary>
		/// Per-AID flag the polling thread sets false when it starts and true when it exits;
		/// stopConversations waits on it.
		/// </summary>
		private Hashtable bPollingStopped = new Hashtable();
		private Hashtable conversations = new Hashtable(); // collections of IConversation
		private Hashtable activeConversations = new Hashtable(); // collections of conversation ids

		#endregion
		
		#region CONSTRUCTOR&INIT
		
		public RemoteMsgClient(IMTSGateway mtsGateway, IImprovedMessagingModule mod)
		{
			this.module = mod;
			this.mtsGateway = mtsGateway;
		}

		public RemoteMsgClient(IImprovedMessagingModule msgModule)
		{
			this.module = msgModule;
		}

		/// <summary>
		/// Any failing Add, such as registering the same AID twice, is caught and reported as
		/// false. The polling thread is started last because it reads bSnoop and the polling event
		/// for this AID.
		/// </summary>
		public bool RegisterAgent(AID aid)
		{
			bool registered = true;
			lock (this.synchFlag)
			{
				try
				{
					#region Polling AutoReset
					this.autoEventPollingQueue.Add(aid, new AutoResetEvent(false));
					this.autoEventWaitForMessage.Add(aid, new AutoResetEvent(false));
					bSnoop.Add(aid, true);
					bPollingStopped.Add(aid, true);
					#endregion

					#region WaitForMsg AutoReset
					this.autoEventConversationWaitForMessage.Add(aid, new Hashtable());
					#endregion

					this.conversations.Add(aid, new IConversationCollection());
					this.activeConversations.Add(aid, new ArrayList());

					this.Activate(aid);
				}
				catch (Exception)
				{
					registered = false;
				}
			}
			return registered;
		}

		/// <summary>
		/// Removing a key Hashtable does not hold does not throw. An AID that was never registered
		/// still fails in stopConversations, where unboxing the missing flag throws, so it returns
		/// false.
		/// </summary>
		public bool DeRegisterAgent(AID aid)
		{
			bool success = true;
			lock (this.synchFlag)
			{
				try
				{
					// Ends the polling thread first, because its loop still reads the bSnoop and
					// event entries removed below.
					this.stopConversations(aid);
					#region Polling AutoReset
					this.autoEventPollingQueue.Remove(aid);
					this.autoEventWaitForMessage.Remove(aid);
					this.bSnoop.Remove(aid);
					this.bPollingStopped.Remove(aid);
					#endregion

					#region WaitForMsg AutoReset
					this.autoEventConversationWaitForMessage.Remove(aid);
					#endregion
					this.activeConversations.Remove(aid);
					this.conversations.Remove(aid);
				}
				catch (Exception)
				{
					success = false;
				}
			}
			return success;
		}
		
		public void SetMTSGateway(IMTSGateway gateway)
		{
			this.mtsGateway = gateway;
		}
		#endregion

		#region METHODS
		
		/// <summary>
		/// The thread is named from the agent, e.g. Name "alice" gives "alice#msgclient:polling",
		/// and it runs pollingQueue until bSnoop is cleared.
		/// </summary>
		public void Activate(AID sender)
		{
			ThreadStart pollingQueueStart = new ThreadStart(delegate {pollingQueue(sender);});
			new Thread(pollingQueueStart) { Name = string.Format("{0}#msgclient:polling", sender.Name) }.Start();
		}

		/// <summary>
		/// When the agent is released, its polling and conversations are stopped; UnbindEvents
		/// removes an equal delegate built from the same method.
		/// </summary>
		public void BindEvents(IAgentEventProxy proxy)
		{
			proxy.OnReleaseAgent += new AgentDelegate(this.stopConversations);
		}
		
		public void UnbindEvents(IAgentEventProxy proxy)
		{
			proxy.OnReleaseAgent -= new AgentDelegate(this.stopConversations);
		}
		#endregion

		#region CONVERSATIONMETHODS

		/// <summary>
		/// Blocks the caller, checking every 500 ms with no time limit, until the conversation's
		/// state becomes Communicating or REJECTED.
		/// </summary>
		public IConversation OpenConversation(AID from, AID to)
		{
			RemoteConversation conv = new RemoteConversation(this, from, to);
			((IConversationCollection)this.conversations[from]).Add(conv);
			while (conv.state != ConversationState.Communicating && conv.state != ConversationState.REJECTED)
			{
				Thread.Sleep(500);
			}
			return conv;
		}

		public IOntologicalConversation OpenConversation(AID from, AID to, Ontology onto)
		{
			RemoteOntologicalConversation conv = new RemoteOntologicalConversation(this, from, to, onto);
			((IConversationCollection)conversations[from]).Add(conv);
			while (conv.state != ConversationState.Communicating && conv.state != ConversationState.REJECTED)
			{
				Thread.Sleep(500);
			}
			return conv;
		}

		#endregion

		#region IMESSAGING
		public bool HasMessages(AID aid)
		{
			AgentMessage message;
			lock (this)
			{
				message = this.mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance,false);
				return (message != null);
			}
		}

		public bool SendMessage(AgentMessage message)
		{
			bool sent;
			lock (this)
			{
				// Stamps local time on the envelope just before handing it to the gateway,
				// overwriting any earlier date.
				message.Envelope.Date = DateTime.Now;
				Console.WriteLine("{0} sto per spedire il messaggio", message.Envelope.From.GlobalName);
				sent = this.mtsGateway.SendMessage(message);
				Console.WriteLine("msg spedito da {0}", message.Envelope.From.GlobalName);
			}
			return sent;
		}

		public AgentMessage ReceiveMessage(AID aid)
		{
			lock (this)
			{
				return this.mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, true);
			}
		}

		public AgentMessage GetMessage(AID aid, string convId, bool bRemove)
		{
			AgentMessage message = null;
			// The two reserved identifiers always yield null without querying the gateway; any
			// other id filters messages by that conversation.
			if (!convId.Equals("ServiceMessage") && !convId.Equals("SimpleMessage"))
			{
				ConvMessageFilter filter = new ConvMessageFilter(convId);
				message = this.mtsGateway.GetMessage(aid, filter, bRemove);
			}
			return message;
		}
		
		public AgentMessageCollection ReceiveMessage (AID aid, MessageFilter filter, bool blocking)
		{
			AgentMessageCollection messages;
			while (true)
			{
				lock (this)
				{
					messages = this.mtsGateway.GetMessages(aid, filter, 0, true);
				}
				// When blocking, re-queries every 100 ms and releases the lock between tries;
				// without blocking, the first result is returned even if empty.
				if(messages.Count != 0 || !blocking)break;
				Thread.Sleep(100);
			}
			return messages;
		}

		public AgentMessage WaitForMessage(AID aid)
		{
			AgentMessage msg;
			try
			{
				while (true)
				{
					// The callback is registered before the queue is checked, so a message
					// arriving between the check and WaitOne still sets the event.
					// ActivateWaitForMessage deregisters itself, so registration is repeated on
					// each pass.
					this.module.RegisterToIncomingMessage(new IncomingMessage(this.ActivateWaitForMessage), aid);
					lock (this)
					{
						msg = this.mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, false);
						if (msg != null) return msg;
					}
					((AutoResetEvent)this.autoEventWaitForMessage[aid]).WaitOne();
				}
			}
			catch(ThreadAbortException)
			{
				msg = null;
			}
			return msg;

		}

		public AgentMessage PeekMessage(AID aid)
		{
			lock (this)
			{
				return this.mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, false);
			}
		}

		public AgentMessageCollection GetAllMessages(AID aid, string identifier, bool bRemove)
		{
			// "SimpleMessage" selects messages whose conversation id is "ServiceMessage"; any
			// other identifier, e.g. "c42", selects messages with exactly that id. The && terms
			// bind before the ||.
			MessageFilter filter = new MessageFilter(
			delegate(AgentMessage msg) 
			{return (!identifier.Equals("SimpleMessage") && msg.ConversationId.Equals(identifier)
			|| (identifier.Equals("SimpleMessage") && msg.ConversationId.Equals("ServiceMessage")));});
			
			lock (this)
			{
				return this.mtsGateway.GetMessages(aid, filter, 0, bRemove);
			}
		}

		public AgentMessageCollection GetAllMessages(AID aid, bool bRemove)
		{
			lock (this)
			{
				return this.mtsGateway.GetMessages(aid, NoConvMessageFilter.Instance, 0, bRemove);
			}
		}

		public bool RemoveMessage(AID aid, AgentMessage message)
		{
			lock (this)
			{
				return this.mtsGateway.RemoveMessage(aid, message);
			}
		}
		#endregion

		#region HIDE_METHODS
		/// <summary>
		/// The id is dropped from the active list under the lock, then the conversation object is
		/// removed from the collection outside it.
		/// </summary>
		public void RemoveConversation(RemoteConversation conv)
		{
			lock (this.synchFlag)
			{
				if (((ArrayList)this.activeConversations[conv.Owner]).Contains(conv.ConvId))
				{
					((ArrayList)this.activeConversations[conv.Owner]).Remove(conv.ConvId);
				}
			}
			((IConversationCollection)this.conversations[conv.Owner]).Remove(conv);
		}
		public void RemoveConversation(AID aid, string convId)
		{
			lock (this.synchFlag)
			{
				if (((ArrayList)this.activeConversations[aid]).Contains(convId))
				{
					((ArrayList)this.activeConversations[aid]).Remove(convId);
				}
			}
			((IConversationCollection)this.conversations[aid]).Remove(convId);
		}

		private void stopConversations(AID sender)
		{
			if(sender.Equals(sender))
			{
				// Acts only while polling runs. It clears bSnoop and sets the event so the
				// sleeping thread wakes, sees the flag and exits, stops each conversation, then
				// spins in 10 ms steps until the thread marks itself stopped.
				if (!(bool)bPollingStopped[sender])
				{
					bSnoop[sender] = false;
					this.ActivatePollingQueue(this, new IncomingConversationEventArgs(sender));
					foreach (RemoteConversation c in (IConversationCollection)this.conversations[sender])
						c.Stop();
					while (!(bool)bPollingStopped[sender]) Thread.Sleep(10);
				}
			}
		}
		#endregion

		#region POLLING
		/// <summary>
		/// Loops while bSnoop is true. Each pass scans service messages without removing them,
		/// removes only the Propose and Close messages it handles, then registers for the next
		/// incoming conversation and waits on the event.
		/// </summary>
		private void pollingQueue(AID aid)
		{
			bPollingStopped[aid] = false;
			string identifier = "";
			while ((bool)bSnoop[aid])
			{
				lock (this)
				{
					AgentMessageCollection messages = this.GetAllMessages(aid, "ServiceMessage", false);
					foreach (AgentMessage message in messages)
					{
						ConversationBody body = message.Body as ConversationBody;
						identifier = body.ConvId.ToString();
						// Messages with any other verb are left in the queue.
						switch (body.Verb)
						{
							case ConversationProtocol.Propose:
								this.mtsGateway.RemoveMessage(aid, message);
								IConversation insConv;
								// If the conversation cannot be built, for example because the
								// ontology type is not loaded, the proposal is answered with a
								// rejection and nothing is raised.
								try { insConv = this.GetConversation(message); }
								catch (Exception) { new RemoteConversation(this, message).Reject(); break; }
								((IConversationCollection)this.conversations[aid]).Add(insConv);
								ConversationArgs args = new ConversationArgs(insConv);
								if (this.OnIncomingConversation != null) this.OnIncomingConversation(this, args);
								break;

							case ConversationProtocol.Close:
								this.mtsGateway.RemoveMessage(aid, message);
								ConversationBody messageBody = message.Body as ConversationBody;
								if(messageBody != null)this.CloseConversation(aid, messageBody.ConvId);
								break;

							default:
								break;
						}
					}
				}
				module.RegisterToIncomingConversation(new IncomingConversation(this.ActivatePollingQueue), aid);
				((AutoResetEvent)autoEventPollingQueue[aid]).WaitOne();
			}
			// Lets stopConversations' wait end.
			bPollingStopped[aid] = true;
		}
		#endregion

		#region POLLINGMANAGER
		/// <summary>
		/// CloseConversation only acts on ids added here, so a conversation whose id was never
		/// promoted cannot be closed through it.
		/// </summary>
		public void PromoteConversationId(AID aid, string convId)
		{
			lock (this.synchFlag)
			{
				((ArrayList)this.activeConversations[aid]).Add(convId);
			}
			
		}

		private void ActivatePollingQueue(object sender, IncomingConversationEventArgs args)
		{
			((AutoResetEvent)this.autoEventPollingQueue[args.aid]).Set();
		}

		/// <summary>
		/// Deregisters before setting the event, so each registration made in WaitForMessage wakes
		/// it once.
		/// </summary>
		private void ActivateWaitForMessage(object sender, IncomingMessageEventArgs args)
		{
			this.module.DeregisterToIncomingMessage(new IncomingMessage(this.ActivateWaitForMessage), args.aid);
			((AutoResetEvent)this.autoEventWaitForMessage[args.aid]).Set();
		}

		/// <summary>
		/// Looks up the event waiting on this specific conversation; when present it is set,
		/// removed and the callback deregistered, so each wait is released once.
		/// </summary>
		private void ActivateConversationWaitForMessage(object sender, IncomingConversationMessageEventArgs args)
		{
			AutoResetEvent aEvent = ((Hashtable)autoEventConversationWaitForMessage[args.aid])[args.ConversationId] as AutoResetEvent;
			if (aEvent != null)
			{
				aEvent.Set();
				((Hashtable)autoEventConversationWaitForMessage[args.aid]).Remove(args.ConversationId);
				module.DeregisterToIncomingConversationMessage(new IncomingConversationMessage(this.ActivateConversationWaitForMessage), args.aid);
			}
		}
		#endregion



		#region HIDE_METHODS
		/// <summary>
		/// An ontology named "native" gives a plain RemoteConversation. Any other is found by its
		/// full type name in the loaded assemblies, and its singleton is read from a static
		/// Instance property. The resulting exceptions are caught by pollingQueue, which rejects
		/// the proposal.
		/// </summary>
		private IConversation GetConversation(AgentMessage msg)
		{
			ConversationBody body = msg.Body as ConversationBody;
			IConversation conv;
			if (body.Ontology.Name == "native")
			{
				conv = new RemoteConversation(this, msg);
			}
			else
			{
				Type ontology = null;
				bool found = false;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (a.GetType(body.Ontology.FullTypeName) != null) 
					{
						found = true;
						ontology = a.GetType(body.Ontology.FullTypeName);
						break;
					}
				}
				if (!found) throw new Exception("Unable to find the assembly containing the ontology " + body.Ontology.Name);
				PropertyInfo prop = ontology.GetProperty("Instance");
				Ontology inst = (Ontology)prop.GetValue(null, null);
				conv = new RemoteOntologicalConversation(this, msg, inst);
			}
			return conv;
		}

		/// <summary>
		/// Closes only when the id is in the active list, which it removes; a Close arriving later
		/// for the same id, such as one echoed back by the peer, then does nothing. The matching
		/// conversation is marked CLOSED, dropped, and a Close message is sent to its peer.
		/// </summary>
		public void CloseConversation(AID aid, string convId)
		{
			bool remove = false;
			lock (this.synchFlag)
			{
				ThreadPriority priority = Thread.CurrentThread.Priority;
				
				// Priority is raised only during the scan of the active list and restored before
				// any message is sent.
				Thread.CurrentThread.Priority = ThreadPriority.Highest;
				
				for (int i = 0; i < ((ArrayList)activeConversations[aid]).Count; i++)
				{
					string convFound = (String)((ArrayList)activeConversations[aid])[i];
					if (convFound.Equals(convId))
					{
						((ArrayList)activeConversations[aid]).Remove(convFound);
						remove = true;
						break;
					}
				}
				Thread.CurrentThread.Priority = priority;
				if (remove)
				{
					foreach (RemoteConversation c in (IConversationCollection)this.conversations[aid])
					{
						if (c.ConvId.Equals(convId))
						{
							AID peer = c.Peer;
							AID owner = c.Owner;
							c.state = ConversationState.CLOSED;
							((IConversationCollection)this.conversations[aid]).Remove(convId);
							ConversationBody cb = new ConversationBody(convId, peer, ConversationProtocol.Close);
							AgentMessage msg = new AgentMessage(RemoteConversation.Acl, cb, new AID[] { peer });
							msg.Envelope.From = owner;
							// Tagged as a service message so the receiving side's polling loop
							// picks up the Close.
							msg.ConversationId = "ServiceMessage";
							this.SendMessage(msg);
							// Stops the foreach at once, since the collection was just modified.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns a snapshot of descriptors taken under the lock; an unregistered AID gives an
		/// empty list.
		/// </summary>
		public List<RemoteConversationDescriptor> GetConversationsList(AID aid)
		{
			List<RemoteConversationDescriptor> list = new List<RemoteConversationDescriptor>();
			lock (this.synchFlag)
			{
				if (this.conversations.Contains(aid))
				{
					IConversationCollection collection = ((IConversationCollection)this.conversations[aid]);
					for (int i = 0; i < collection.Count; i++)
						list.Add(new RemoteConversationDescriptor(collection[i].Peer, collection[i].ConvId, collection[i].State));
				}
			}
			return list;
		}

		/// <summary>
		/// Accepts every conversation whose id matches, not just the first. The AID must be
		/// registered, since its collection is used without a check; RejectConversation behaves the
		/// same way.
		/// </summary>
		public void AcceptConversation(AID aid, string convId)
		{
			IConversationCollection collection = ((IConversationCollection)this.conversations[aid]);
			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i].ConvId.Equals(convId))
					((RemoteConversation)collection[i]).Accept();
			}
		}

		public void RejectConversation(AID aid, string convId)
		{
			IConversationCollection collection = ((IConversationCollection)this.conversations[aid]);
			for (int i = 0; i < collection.Count; i++)
			{
				if (collection[i].ConvId.Equals(convId))
					((RemoteConversation)collection[i]).Reject();
			}
		}

		#endregion
	}
}
