/*
 * Implements the message-service interface as a WCF service with no mailbox behind it.
 * Conversation calls and the owner lookup throw, sending and removal report false, and HasMessages
 * reports false. Every receive, wait or peek returns at once with a newly created empty message or
 * collection, so no call ever blocks.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using AgentService.Agent;
using AgentService.Ontology;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Platform.DF;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// InstanceContextMode.Single makes WCF route every client's calls to one shared instance.
	/// </summary>
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.Single)]
	public class RemoteMsgBatchService : IMsgService
	{
		AID aid;
		MTS mts;

		public event ConversationDelegate OnIncomingConversation;

		public RemoteMsgBatchService() 		
		{

		}


		/// <summary>
		/// There is no owning agent to stop, so callers get an exception instead of a delegate.
		/// </summary>
		public AgentDelegate GetStopAgentDelegate(){
			throw new InvalidOperationException("The message client does not have an owning agent");
		}

		public IConversation OpenConversation(AID to) 
		{
			throw new NotSupportedException("Could not handle conversations");
		}
		

		public IOntologicalConversation OpenConversation(AID to, AgentService.Ontology.Ontology onto)
		{
			throw new NotSupportedException("Could not handle conversations");
		}


		public bool HasMessages(){
			return false;
		}

		public bool SendMessage(AgentMessage message)
		{           
			return false;
		}


		/// <summary>
		/// Returns a new empty message rather than null, so a non-null result does not mean a
		/// message arrived.
		/// </summary>
		public AgentMessage ReceiveMessage(){
			return new AgentMessage();
		}

		/// <summary>
		/// The filter and the blocking flag are not consulted, and the result is always a new empty
		/// collection.
		/// </summary>
		public AgentMessageCollection ReceiveMessage(MessageFilter filter, bool blocking){
			return new AgentMessageCollection();
		}

		public AgentMessage WaitForMessage(){
			return new AgentMessage();
		}

		public AgentMessage PeekMessage(){
			return new AgentMessage();
		}



		public AgentMessageCollection GetAllMessages(bool bRemove){
			return new AgentMessageCollection();
		}

		public bool RemoveMessage(AgentMessage message)
		{
			return false;
		}

	}
}
