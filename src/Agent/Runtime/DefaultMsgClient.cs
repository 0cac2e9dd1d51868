using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using AgentService.Agent;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Ontology;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// Default IMsgClient implementation
	/// </summary>
	public class DefaultMsgClient : IMsgClient, IMsgService, IRuntimeBindable
	{
		// Range is a safety value for the maximum range of counter module that might be used to avoid possible
		// conflicts with some conversation sharing the same ID
		private const int Range = 50;
		private const int Threshold = 45;

		/// <summary>
		/// This delegates must be called from message client creator to figure the creation of the incoming conversation
		/// generated from a peer agent
		/// </summary>
		ConversationDelegate incomingConversation;

		/// <summary>
		/// Event indicating an incoming conversation
		/// </summary>
		public event ConversationDelegate OnIncomingConversation
		{
            // Synchronized on an instance accessor locks on this. That is the same monitor used by
            // lock(this), so subscribing waits while the polling thread is scanning messages.
            [MethodImpl(MethodImplOptions.Synchronized)]
			add { incomingConversation += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
			remove { incomingConversation -= value; }
		}


		/// <summary>
		/// AID of thw msg client owner
		/// </summary>
		AID aid;

		/// <summary>
		/// MTS gateway interface
		/// </summary>
		IMTSGateway mtsGateway;

		/// <summary>
		/// Array representing the currently active conversations
		/// </summary>
		ArrayList activeConversations;

		/// <summary>
		/// Array representing the currently opening conversations
		/// </summary>
		ArrayList tempConversations;

		/// <summary>
		/// Free queue, should be used to avoid conversation clashing
		/// </summary>
		Queue freeQueue;
		
		/// <summary>
		/// Synch flag for acquiring exclusive access
		/// </summary>
		object synchFlag = new object();

		/// <summary>
		/// Number of conversation ids currently assigned
		/// </summary>
		int counter = 0;

		/// <summary>
		/// boolean indicating if the counter value oveflowed 49
		/// </summary>
		bool bFull = false;

		/// <summary>
		/// Flag setting to stop the active conversations
		/// </summary>
		bool bSnoop = true;

		/// <summary>
		/// Flag indicating if the polling thread has stopped
		/// </summary>
		bool bPollingStopped = true;

		/// <summary>
		/// List of conversations opened on this message client
		/// </summary>
		IConversationCollection conversations;

        internal DefaultMsgClient(IAgent agent, IMTSGateway mtsGateway)
        {
            this.aid = agent.AID;
            this.mtsGateway = mtsGateway;

            // NOTE: we don't need to protect the activeConversations and tempConversations
            // arraylist since operation on them are serialized by DefaultMsgClient object
            // acquiring reviw prevails on the other operations, and the its invocation
            // time interview is too restrict
            activeConversations = new ArrayList();
            tempConversations = new ArrayList();

            // create the colletion of conversations
            conversations = new IConversationCollection();

            // attach the event to the activated event handler
            agent.OnActivateAgent += new AgentDelegate(Activate);
        }

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        internal DefaultMsgClient()
        {
        }


		/// <summary>
		/// When activated the message client creates a thread for polling the conversation queue 
		/// </summary>
		private void Activate(AID sender)
		{
            Thread pollingThread = new Thread(new ThreadStart(pollingQueue));
            pollingThread.Name = String.Format("{0}#msgclient:polling", aid.Name);
			
			pollingThread.Start();
		}


        /// <summary>
        /// Anche the message client is bind to the agent (meaning is ready
        /// to check the agent state) we attach the released event handler
        /// </summary>
        /// <param name="proxy"></param>
		public void BindEvents(IAgentEventProxy proxy)
		{
			// A new delegate over the same target and method compares equal, so the matching -= in
			// UnbindEvents removes this handler.
			proxy.OnReleaseAgent += new AgentDelegate(stopConversations);
		}


		/// <summary>
		/// When not bind anymore to the agent, remove the event handler
		/// </summary>
		public void UnbindEvents(IAgentEventProxy proxy)
		{
			proxy.OnReleaseAgent -= new AgentDelegate(stopConversations);
		}


		public AgentDelegate GetStopAgentDelegate()
		{
			return new AgentDelegate(this.stopConversations);
		}


		/// <summary>
		/// Opens a new (outgoing) conversation
		/// </summary>
		/// <param name="to">The destination AID</param>
		/// <returns>A valid instance of a conversation object</returns>
		public IConversation OpenConversation(AID to)
		{
			Conversation conv = new Conversation(this, aid, to);

			// add to the list of open conversations...
			conversations.Add(conv);
			return conv;
		}


		/// <summary>
		/// Opens a new (outgoing) ontology based conversation
		/// </summary>
		/// <param name="to">The destination AID</param>
		/// <returns>A valid instance of a conversation object</returns>
		public IOntologicalConversation OpenConversation(AID to, AgentService.Ontology.Ontology onto)
		{
			OntologicalConversation conv = new OntologicalConversation(this, aid, to, onto);

			// add to the list of open conversations...
			conversations.Add(conv);
			return conv;
		}


		/// <summary>
		/// Checks the availability of messages to be read
		/// </summary>
		/// <returns>True if there is at least one message in the MTS</returns>
		public bool HasMessages()
		{
			lock (this)
			{
				return mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, false) != null; 
			}
		}


		/// <summary>
		/// Sends a message
		/// </summary>
		/// <param name="message">Message to be send</param>
		/// <returns>True if message has been send</returns>
		public bool SendMessage(AgentMessage message)
		{
			// prima passo nella busta alcuni riferimenti, gli altri li lascio su client base
			message.Envelope.Date = DateTime.Now;
			// From is always overwritten with the owner AID, replacing any value set by the
			// caller.
			message.Envelope.From = aid;

			return mtsGateway.SendMessage(message);
		}


		/// <summary>
		/// Receives a message not assigned to any conversation
		/// </summary>
		/// <returns></returns>
		public AgentMessage ReceiveMessage()
		{
			lock (this)
			{
				return mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, true);
			}
		}

		/// <summary>
		/// Get a message belonging to a conversation with id convId, optionally removing it from the queue
		/// </summary>
		/// <param name="convId"></param>
		/// <returns></returns>
		public AgentMessage GetMessage(string convId, bool bRemove)
		{
			AgentMessage message = null;

			// "ServiceMessage" and "SimpleMessage" are reserved identifiers. They are never
			// fetched here, and the method returns null for them.
			if ( !convId.Equals("ServiceMessage") && !convId.Equals("SimpleMessage"))
			{
				// costruisco il filtro
				ConvMessageFilter filter = new ConvMessageFilter(convId);
				message = mtsGateway.GetMessage(aid, filter, bRemove);
			}

			return message;
		}


		/// <summary>
		/// Receives a message, based on the filter specified
		/// </summary>
		/// <param name="filter">The filter to be applied</param>
		/// <returns>A list of messages satisfating the filter</returns>
		public AgentMessageCollection ReceiveMessage(MessageFilter filter, bool blocking)
		{
			AgentMessageCollection messages;

			while (true)
			{
				lock (this)
				{
					messages = mtsGateway.GetMessages(aid, filter, 0, true);
				}

				if ((messages.Count != 0) || !blocking)
				{
					break;
				}

				// The lock is released during the sleep, so the polling thread and other readers
				// can run between attempts.
				Thread.Sleep(100);
			}

			return messages;
		}


		/// <summary>
		/// Returns a message without extracting it from MTS
		/// </summary>
		/// <returns></returns>
		public AgentMessage WaitForMessage()
		{
			AgentMessage message;

			try
			{
				while (true)
				{
					lock (this)
					{
						message = mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, false);
						if (message != null)
						{
							return message;
						}
					}

					// Sleeping outside the lock keeps the polling thread from being blocked for
					// the whole second.
					Thread.Sleep(1000);
				}
			}
			catch (ThreadAbortException)
			{
				return null;
			}
		}


		/// <summary>
		/// Returns a message without extracting it from MTS
		/// </summary>
		/// <returns></returns>
		public AgentMessage PeekMessage()
		{
			lock (this)
			{
				return mtsGateway.GetMessage(aid, NoConvMessageFilter.Instance, false);	
			}
		}

		/// <summary>
		/// Returns all the messages in the message queue
		/// </summary>
		/// <returns></returns>
		public AgentMessageCollection GetAllMessages(string identifier, bool bRemove)
		{
			// prima costruisco il filtro
			MessageFilter filter = new MessageFilter(delegate(AgentMessage msg)
					{
						// ritorno i messaggi per cui esiste una conversazione aperta con
						// quel id oppure sono messaggi semplici di testo oppure messaggi
						// di servizio
						return ( (!identifier.Equals("SimpleMessage") 
                                        && msg.ConversationId.Equals(identifier)) ||
								(identifier.Equals("SimpleMessage")
                                        && msg.ConversationId.Equals("ServiceMessage")));
					});

			lock (this)
			{
				return mtsGateway.GetMessages(aid, filter, 0, bRemove);
			}
		}


		/// <summary>
		/// Returns all the messages in the message queue
		/// </summary>
		/// <returns></returns>
		public AgentMessageCollection GetAllMessages(bool bRemove)
		{
			lock (this)
			{
				return mtsGateway.GetMessages(aid, NoConvMessageFilter.Instance, 0, bRemove);
			}
		}


		/// <summary>
		/// Removes the given message from the message queue
		/// </summary>
		/// <returns></returns>
		public bool RemoveMessage(AgentMessage message)
		{
			lock (this)
			{
				return mtsGateway.RemoveMessage(aid, message);
			}
		}

		#region GetIdMethod

		/// <summary>
		/// Gets a new conversation ID given the peer AID. The returned value intervals range from 0 (zero) to 50.
		/// If no value is available the call waits until one is released
		/// </summary>
		/// <param name="peer">The AID with which conversation has to be established</param>
		/// <param name="conversationId">The initial proposed conversation Id
		/// If the id is already assigned by this client a new one is issued
		/// </param>
		/// <returns></returns>
		public int GetNewConversationId(AID peer, int conversationId)
		{

			while (true)
			{
				lock (synchFlag)
				{
					// Zero means no proposal. It is never issued either: the random draw rejects 0
					// and the free queue starts at 1.
					if (conversationId != 0)
					{
						// se già utilizzato restituisco
						if (activeConversations.IndexOf(conversationId) == -1)
						{
							// controllo l'id offerto sia libero
							if (tempConversations.IndexOf(conversationId) == -1)
							{
								// lo dichiaro e incremento i riferimenti
								tempConversations.Add(conversationId);
								counter++;

								// Usable ids are 1 to 49, so bFull turns true when counter reaches
								// Range - 1 = 49. After that createNewId returns -1 and the caller
								// keeps sleeping until an id is freed.
								bFull = (counter == Range -1);

								// Above Threshold, ids are handed out from freeQueue instead of
								// the random draw. The queue is built only once, from the ids 1 to
								// 49 found in neither list. conversationId was just added to
								// tempConversations, so it is left out.
								if (counter > Threshold)
								{
									if (freeQueue == null)
									{
										// creo la queue dei numeri validi
										freeQueue = new Queue();
										for (int i = 1; i < Range; i++)
										{
											if (!this.activeConversations.Contains(i) 
												&& !this.tempConversations.Contains(i))
											{
												freeQueue.Enqueue(i);
											}
										}
									}
									else
									{
										// If the queue already exists, the accepted id has to
										// leave it, or createNewId could dequeue it again. Queue
										// has no Remove, so it is rebuilt without that value,
										// keeping the order of the others.
										if (freeQueue.Contains(conversationId))
										{
											// è ragionevole credere che il numero dev'essere rimosso dalla coda
											// io ne faccio una copia
											Queue temp = new Queue();
											int n;
											while(freeQueue.Count > 0)
											{
												n = (int) freeQueue.Dequeue();
												if ( n != conversationId)
													temp.Enqueue(n);
											}

											// porto la coda temporanea su free queue
											freeQueue = temp;
										}
									}
								}
								return conversationId;
							}
						}
					}

					// creo un nuovo id
					int result = this.createNewId(this.aid, conversationId);
					if (result > -1)
					{
						// assegno il valore generato
						this.tempConversations.Add(result);
						return result;
					}
				}

				// The sleep is outside the lock so that other threads can release ids while this
				// one waits. The loop has no timeout.
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Releases the conversationID from both the open and opening conversations
		/// </summary>
		/// <param name="conversationId"></param>
		internal void RemoveConversationId(string conversationId)
		{
			int id;
			int.TryParse(conversationId, out id);

			lock (synchFlag)
			{
				// release se in lista
				if (activeConversations.Contains(id))
				{
					activeConversations.Remove(id);
				}
			}
		}

		/// <summary>
		/// Releases the given conversation id if still in temporary conversation mode
		/// </summary>
		/// <param name="conversationId"></param>
		public void RemoveTempConversationId(string conversationId)
		{
			int id;
			int.TryParse(conversationId, out id);

			lock (synchFlag)
			{
				// release se in lista
				if (tempConversations.Contains(id))
				{
					tempConversations.Remove(id);
				}
			}
		}


		/// <summary>
		/// Remove the conversation from both the conversations id collection and the open conversations collection
		/// </summary>
		/// <param name="conv"></param>
		public void RemoveConversation(Conversation conv)
		{
			// remove the conv id from the list of opening/active conv id
			RemoveConversationId(conv.ConvId);

			// remove the conversation from the collection of open conversations
			conversations.Remove(conv);
		}


		/// <summary>
		/// Promotes the given temp conversation id (if present) to active.
		/// </summary>
		/// <param name="convId"></param>
		public void PromoteConversationId(int convId)
		{

			lock (synchFlag)
			{
				// inserisco nella lista
				activeConversations.Add(convId);
			}

			return;
		}


		/// <summary>
		/// Given the AID and the convId creates a new Id module Range, or returns -1
		/// </summary>
		/// <param name="aid">The hosting agent AID</param>
		/// <param name="convId">The initial propose conversation id</param>
		/// <returns>On success a value between 0 and 50, otherwise -1</returns>
		private int createNewId(AID aid, int convId)
		{
			int result = 0;

			// This check must come before the random draw: with all 49 ids from 1 to 49 in use,
			// the do-while below could never find a free value and would loop forever.
			if (this.bFull)
				return -1;

			// stesso discorso fatto per getId
			if (counter > Threshold)
			{
				if (freeQueue == null)
				{
					// creo la queue dei numeri validi
					freeQueue = new Queue();
					
					// converto il generatore in un queue
					for (int i = 1; i <Range; i++)
					{
						if (!this.activeConversations.Contains(i) 
							&& !this.tempConversations.Contains(i))
						{
							freeQueue.Enqueue(i);
						}
					}
				}

				// Dequeue on an empty Queue throws InvalidOperationException. It is turned into -1
				// so the caller waits and retries.
				try
				{
					result = (int) freeQueue.Dequeue();
				}
				catch (InvalidOperationException)
				{
					// tutti esauriti
					return -1;
				}
			}
			else
			{
				// genero tramite il generatore di numeri random - senza pregiudicare quelli di conversazione
				// in atto
				Random rand = new Random(aid.GetHashCode());
				bool result_ok;

				do
				{
					// prima generazione a livello di AID
					result = rand.Next() % Range;

					result_ok = (
									(activeConversations.IndexOf(result) == -1) && 
									(tempConversations.IndexOf(result) == -1) &&
									(result != convId)
								) && result != 0;
				} while (!result_ok);
			}


			// incremento le referenze
			counter++;
			this.bFull = (this.counter == Range -1);

			return result;
		}
		
		/// <summary>
		/// Deresese the counter value and remove the given id from the active counter
		/// </summary>
		/// <param name="convId"></param>
		/// <returns></returns>
		private void freeConversationId(int convId)
		{
			// Ids that are not positive were never counted, so counter is left alone.
			if (convId > 0)
			{
				counter--;
				bFull = false;

				// set the free item in the queue
				if (counter > Threshold)
				{
					try
					{
						freeQueue.Enqueue(convId);
					}
					catch (NullReferenceException) {}
					return;
				}
			}
			else
			{
				return;
			}

			// clear the queue because the number of free objects
			// is not too high
			freeQueue = null;
		}

		#endregion

		/// <summary>
		/// Stops the client polling thread
		/// </summary>
		private void stopConversations(AID sender)
		{
            // bPollingStopped is a boolean that indicates
            // whether the polling thread was started or not
            if (sender.Equals(this.aid) && !this.bPollingStopped)
            {
                // setto il flag
                bSnoop = false;

                // chiamo stop per chiudere la conversazioe
                Conversation conv;
                foreach (object o in conversations)
                {
                    conv = (Conversation)o;
                    conv.Stop();
                }

                // attendo che si siano chiuse
                while (!this.bPollingStopped)
                {
                    Thread.Sleep(10);
                }
            }
		}
		

		/// <summary>
		/// Method looking at the remote peer to figure out whether new conversation requests are being attempted
		/// It's invoked by polling thread.
		/// </summary>
		private void pollingQueue()
		{
			// bPollingStopped starts true, so stopConversations does nothing until this thread has
			// actually started. It then waits for the flag to be set back at the end of this
			// method.
			this.bPollingStopped = false;

			while (bSnoop)
			{
				// prendo i messaggi di servizio
				lock (this)
				{
					// GetAllMessages takes lock(this) again on the same thread. Monitor locks are
					// reentrant, so this does not block. Messages are not removed here: each
					// handled verb removes its own message, and messages with any other verb stay
					// queued and are seen again on every cycle.
					AgentMessageCollection messages = this.GetAllMessages("ServiceMessage", false);
					foreach (AgentMessage msg in messages)
					{
						// the following variables are used only if you are entering the waiting state
						ConversationBody body = msg.Body as ConversationBody;

						// unica operazione interessata è il proposedConversationId
						switch (body.Verb)
						{
							case ConversationProtocol.Propose:
							{
								// Tolgo il messaggio e lo passo al delegato
								this.mtsGateway.RemoveMessage(this.aid, msg);
								Conversation conv;
								// If the conversation cannot be built, for example because the
								// ontology type is not loaded, the peer gets a rejection and the
								// message is dropped.
								try { conv = this.GetConversation(msg); }
								catch (Exception) { new Conversation(this, msg).Reject(); break; }
					
								// aggiungo all'elenco delle conversazioni
								conversations.Add(conv);

								// chiamo il delegato
								ConversationArgs args = new ConversationArgs(conv);
								// Handlers run on the polling thread while lock(this) is held.
								incomingConversation(this, args);
					
								break;
							}

							case ConversationProtocol.Close:
							{
								// tolgo il messaggio
								this.mtsGateway.RemoveMessage(this.aid, msg);
								
								// ottengo l'id della conversazione e la chiudo
								ConversationBody closeBody = msg.Body as ConversationBody;
								if (closeBody != null)
								{
									this.CloseConversation(closeBody.ConvId);
								}
								break;
							}
						}
					}
				}
				Thread.Sleep(100);
			}
			
			this.bPollingStopped = true;
		}


		/// <summary>
		/// Returns the conversation object based upon the ontology type received
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		private Conversation GetConversation(AgentMessage msg)
		{
			ConversationBody body = msg.Body as ConversationBody;
			Conversation conv;
			
			if (body.Ontology.Name == "native")
			{
				conv = new Conversation(this, msg);
			}
			else
			{
				// whats the assembly
				foreach(System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					// The first loaded assembly that defines the type wins. The type must expose a
					// static Instance property returning the Ontology.
					if (assembly.GetType(body.Ontology.FullTypeName) != null)
					{
						Type t = assembly.GetType(body.Ontology.FullTypeName);

						System.Reflection.PropertyInfo pi = t.GetProperty("Instance");
						AgentService.Ontology.Ontology onto = (AgentService.Ontology.Ontology) pi.GetValue(null, null);

						// crea conversazione ontologica
						conv = new OntologicalConversation(this, msg, onto);

						return conv;
					}
				}

				throw new Exception("Unable to find the assembly containing the ontology " + body.Ontology.Name);
			}

			return conv;
		}


		/// <summary>
		/// Closes the conversation with the specified convId
		/// </summary>
		/// <param name="convId"></param>
		public void CloseConversation(string convId)
		{
			bool bClose = false;
			
			// this code is critical for other conversation performances, so I change
			// temporarly the thread's priority to speed up these
			lock (synchFlag)
			{
				// this struct is critical
				// getting thread to speed up these critical operations
				ThreadPriority oldPriority = Thread.CurrentThread.Priority;

				// starting new priority
				Thread.CurrentThread.Priority = ThreadPriority.Highest;

				// Ids are stored as int but matched by their string form, so a convId such as "07"
				// does not match 7.
				for (int i = 0; i < activeConversations.Count; i++)
				{
					int k = (int)activeConversations[i];
					if (k.ToString().Equals(convId))
					{
						// remove from the list
						activeConversations.Remove(k);

						// also release the used conv id
						this.freeConversationId(k);
						bClose = true;
						// Leaving the loop right after Remove keeps the index from running over
						// the shortened list.
						break;
					}
				}

				// restore thread priority
				Thread.CurrentThread.Priority = oldPriority;

				// if conversation is found, remove it
				{
					foreach (Conversation conv in conversations)
					{
						if (conv.ConvId == convId)
						{
                            // The state is set before removal, so code still holding this object
                            // sees it as closed.
                            conv.state = ConversationState.Closed;
							conversations.Remove(conv);
							// The break stops the enumeration from continuing over the collection
							// it just changed.
							break;
						}
					}
				}
			}
		}
	}
}
