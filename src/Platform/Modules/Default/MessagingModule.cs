using System;
using System.Collections.Generic;
using System.IO;
using AgentService.Agent.Runtime;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;

namespace AgentService.Platform.Modules.Default
{
	/// <summary>
	/// The default messaging module: a FIFO queue of messages for each registered agent of the platform.
	/// Messages to the platform's ams, mts and df are notified to them; the agents waiting for a message,
	/// a conversation or a conversation message are called back when one lands in their queue.
	/// </summary>
	/// <remarks>
	/// Its configuration file holds "key value" lines: FederationConfig names the file of the platforms
	/// federated with the DF, ImprovedClient tells whether agents get the module's own client.
	/// </remarks>
	public class MessagingModule : DefaultModule, IMessagingModule, IImprovedMessagingModule
	{
		private Dictionary<AID, List<AgentMessage>> queues = new Dictionary<AID, List<AgentMessage>>();
		private Callbacks incomingMessage = new Callbacks();
		private Callbacks incomingConversation = new Callbacks();
		private Callbacks incomingConversationMessage = new Callbacks();
		private bool hasClient = true;

		public event MessageEventHandler NotifyAMS;
		public event MessageEventHandler NotifyMTS;
		public event MessageEventHandler NotifyDF;

		public MessagingModule() : base("DefaultMessaging", "carries the messages of the agents through queues in memory", ModuleCategory.COMMUNICATION)
		{
		}

		private string configFile(IPlatformContext context, ModuleInfo info)
		{
			return Path.Combine(Path.Combine(context.PlatformBaseDir, context.PlatformCoreConfPath), info.ConfigFile ?? "messaging.conf");
		}

		/// <summary>
		/// Writes the module's configuration file when it is missing
		/// </summary>
		public override bool Install(IPlatformContext context, ModuleInfo info, ref InstallationInfo instInfo)
		{
			string file = configFile(context, info);
			if (!File.Exists(file))
			{
				File.WriteAllText(file,
					"# messaging module: \"key value\" lines\n" +
					"# the XML file, relative to the platform folder, listing the platforms federated with the DF\n" +
					"FederationConfig federation.xml\n" +
					"# true: agents get the module's client (ImprovedMsgClient); false: the DefaultMsgClient\n" +
					"ImprovedClient true\n");
			}
			return base.Install(context, info, ref instInfo);
		}

		protected override bool OnAttach()
		{
			foreach (string line in File.ReadAllLines(configFile(context, info)))
			{
				string[] option = line.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (option.Length == 2 && option[0] == "ImprovedClient")
					hasClient = bool.Parse(option[1]);
			}
			return true;
		}

		public override bool Detach()
		{
			lock (queues) queues.Clear();
			return true;
		}

		public bool HasClient { get { return hasClient; } }

		public IMsgClient CreateClient(AID aid)
		{
			return new ImprovedMsgClient(this);
		}

		public string TransportProfile { get { return "local"; } }

		public bool CreateAgentQueue(AID aid)
		{
			lock (queues)
			{
				if (queues.ContainsKey(aid)) return Fail("agent " + aid.Name + " has a queue already");
				queues.Add(aid, new List<AgentMessage>());
				return true;
			}
		}

		public bool RemoveAgentQueue(AID aid)
		{
			lock (queues)
			{
				if (!queues.Remove(aid)) return Fail("agent " + aid.Name + " has no queue");
				return true;
			}
		}

		/// <summary>
		/// Delivers the message to each of its receivers; false when some receiver could not be reached
		/// </summary>
		public bool SendMessage(AgentMessage message)
		{
			if (message == null || message.Envelope.To.Count == 0)
				return Fail("the message has no receiver");
			string platformName = context.Description.Name;
			List<AID> delivered = new List<AID>();
			string failure = null;
			foreach (AID to in message.Envelope.To)
			{
				MessageEventHandler notify = null;
				if (to.HapName == platformName)
				{
					if (to.Name == AID.AMS) notify = NotifyAMS;
					else if (to.Name == "mts") notify = NotifyMTS;
					else if (to.Name == "df") notify = NotifyDF;
				}
				bool queued;
				lock (queues)
				{
					List<AgentMessage> queue;
					queued = queues.TryGetValue(to, out queue);
					if (queued) queue.Add(message);
				}
				if (queued) delivered.Add(to);
				if (notify != null) notify(message);
				else if (!queued) failure = "agent " + to.GlobalName + " has no queue on platform " + platformName;
			}
			foreach (AID to in delivered)
			{
				if (message.ConversationId == "ServiceMessage")
					incomingConversation.Call(to, d => ((IncomingConversation)d)(this, new IncomingConversationEventArgs(to)));
				else if (message.ConversationId == AgentMessage.SimpleMessage)
					incomingMessage.Call(to, d => ((IncomingMessage)d)(this, new IncomingMessageEventArgs(to)));
				else
					incomingConversationMessage.Call(to, d => ((IncomingConversationMessage)d)(this, new IncomingConversationMessageEventArgs(message.ConversationId, to)));
			}
			return failure == null || Fail(failure);
		}

		public bool HasMessages(AID aid)
		{
			lock (queues)
			{
				List<AgentMessage> queue;
				return queues.TryGetValue(aid, out queue) && queue.Count > 0;
			}
		}

		public AgentMessage ReceiveMessage(AID aid)
		{
			return GetMessage(aid, null, true);
		}

		/// <summary>
		/// Gets the first message of the queue the filter accepts, null when none; it never waits
		/// </summary>
		public AgentMessage GetMessage(AID aid, MessageFilter filter, bool bRemove)
		{
			AgentMessageCollection found = GetMessages(aid, filter, 1, bRemove);
			return found.Count > 0 ? found[0] : null;
		}

		/// <summary>
		/// Gets the messages of the queue the filter accepts, at most max of them (0: all)
		/// </summary>
		public AgentMessageCollection GetMessages(AID aid, MessageFilter filter, int max, bool bRemove)
		{
			AgentMessageCollection found = new AgentMessageCollection();
			lock (queues)
			{
				List<AgentMessage> queue;
				if (!queues.TryGetValue(aid, out queue)) return found;
				foreach (AgentMessage message in queue)
				{
					if (max > 0 && found.Count == max) break;
					if (filter == null || filter.Match(message)) found.Add(message);
				}
				if (bRemove)
					foreach (AgentMessage message in found) queue.Remove(message);
			}
			return found;
		}

		public bool RemoveMessage(AID aid, AgentMessage message)
		{
			lock (queues)
			{
				List<AgentMessage> queue;
				return queues.TryGetValue(aid, out queue) && queue.Remove(message);
			}
		}

		public void ClearAllMessages()
		{
			lock (queues)
				foreach (List<AgentMessage> queue in queues.Values) queue.Clear();
		}

		public bool ClearAllMessages(AID aid)
		{
			lock (queues)
			{
				List<AgentMessage> queue;
				if (!queues.TryGetValue(aid, out queue)) return Fail("agent " + aid.Name + " has no queue");
				queue.Clear();
				return true;
			}
		}

		#region IImprovedMessagingModule Members

		public void RegisterToIncomingMessage(IncomingMessage messageIncoming, AID agent) { incomingMessage.Add(agent, messageIncoming); }
		public void RegisterToIncomingConversation(IncomingConversation conversationIncoming, AID agent) { incomingConversation.Add(agent, conversationIncoming); }
		public void RegisterToIncomingConversationMessage(IncomingConversationMessage conversationIncoming, AID agent) { incomingConversationMessage.Add(agent, conversationIncoming); }
		public void DeregisterToIncomingMessage(IncomingMessage messageIncoming, AID agent) { incomingMessage.Remove(agent, messageIncoming); }
		public void DeregisterToIncomingConversation(IncomingConversation conversationIncoming, AID agent) { incomingConversation.Remove(agent, conversationIncoming); }
		public void DeregisterToIncomingConversationMessage(IncomingConversationMessage conversationIncoming, AID agent) { incomingConversationMessage.Remove(agent, conversationIncoming); }

		#endregion

		/// <summary>
		/// The callbacks registered for each agent. A callback registered several times is counted,
		/// called once, and dropped when deregistered as many times.
		/// </summary>
		private class Callbacks
		{
			private Dictionary<AID, Dictionary<Delegate, int>> registered = new Dictionary<AID, Dictionary<Delegate, int>>();

			public void Add(AID aid, Delegate callback)
			{
				lock (registered)
				{
					Dictionary<Delegate, int> counts;
					if (!registered.TryGetValue(aid, out counts)) registered[aid] = counts = new Dictionary<Delegate, int>();
					int count;
					counts.TryGetValue(callback, out count);
					counts[callback] = count + 1;
				}
			}

			public void Remove(AID aid, Delegate callback)
			{
				lock (registered)
				{
					Dictionary<Delegate, int> counts;
					int count;
					if (registered.TryGetValue(aid, out counts) && counts.TryGetValue(callback, out count))
					{
						if (count > 1) counts[callback] = count - 1;
						else counts.Remove(callback);
					}
				}
			}

			public void Call(AID aid, Action<Delegate> call)
			{
				Delegate[] callbacks;
				lock (registered)
				{
					Dictionary<Delegate, int> counts;
					if (!registered.TryGetValue(aid, out counts)) return;
					callbacks = new Delegate[counts.Count];
					counts.Keys.CopyTo(callbacks, 0);
				}
				foreach (Delegate callback in callbacks) call(callback);
			}
		}
	}
}
