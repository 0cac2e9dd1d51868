namespace AgentService.Agent.Runtime
{
	using System.Collections.Generic;
	using System.ServiceModel;
	using AgentService.Ontology;
    using AgentService.Platform.AMS;
    using AgentService.Platform.MTS;
    using AgentService.Platform.Modules;

	#region Interface IRemoteMsgClient

	/// <summary>
	/// WCF ServiceContract interface for the messaging client of remote agents with WCF Messaging module.
	/// </summary>
	[ServiceContract()]
	[ServiceKnownType(typeof(ConversationBody))]
	[ServiceKnownType(typeof(AgentService.Platform.MTS.MessageBodyItem))]
	[ServiceKnownType(typeof(AgentService.Platform.MTS.MessageBodyItemCollection))]
	[ServiceKnownType(typeof(AgentService.Ontology.OntologyTypeDescriptor))]
	[ServiceKnownType(typeof(TypeDescriptor))]
    public interface IRemoteMsgClient : IRuntimeBindable
    {
		/// <summary>
		/// Called when a foreign agent trys to initiate a conversation.
		/// </summary>
		event ConversationDelegate OnIncomingConversation;

        /// <summary>
        /// Opens a conversation between remote aids.
        /// </summary>
        [OperationContract(Name = "OpenConversation_AID")]
		[ServiceKnownType(typeof(RemoteConversation))]
        IConversation OpenConversation(AID from, AID to);

		/// <summary>
		/// Opens an ontological conversation between remote aids.
		/// </summary>
        [OperationContract(Name = "OpenConversation_AID_Ontology")]
		[ServiceKnownType(typeof(RemoteOntologicalConversation))]
		IOntologicalConversation OpenConversation(AID from, AID to, Ontology onto);

        /// <summary>
        /// Check if no more messages are pending.
        /// </summary>
        [OperationContract]
        bool HasMessages(AID aid);

		/// <summary>
		/// Sends a message to the MTS gateway.
		/// </summary>
        [OperationContract]
		[ServiceKnownType(typeof(ConversationBody))]
        bool SendMessage(AgentMessage message);

		/// <summary>
		/// Remove first message from queue of messages waiting for agent with <paramref name="aid"/>.
		/// </summary>
        [OperationContract(Name="ReceiveMessage")]
        AgentMessage ReceiveMessage(AID aid);

		/// <summary>
		/// Remove message in queue of messages waiting for agent with <paramref name="aid"/>.
		/// </summary>
        [OperationContract(Name="ReceiveMessage_Filter_Blocking")]
		AgentMessageCollection ReceiveMessage(AID aid, MessageFilter filter, bool blocking);

        /// <summary>
        /// Peek at first message in queue.
        /// </summary>
        [OperationContract]
        AgentMessage PeekMessage(AID aid);

        /// <summary>
        /// Get all the messages pending for the agent with <paramref name="aid"/>.
        /// </summary>
        [OperationContract]
        AgentMessageCollection GetAllMessages(AID aid, bool bRemove);

        /// <summary>
        /// Get all messages for a conversation identified by <paramref name="identifier"/>.
        /// </summary>
        [OperationContract(Name="GetAllMessages_id_brem")]
        AgentMessageCollection GetAllMessages(AID aid, string identifier, bool bRemove);


        /// <summary>
        /// Waits for a message for <paramref name="aid"/>.
        /// </summary>
		[OperationContract]
        AgentMessage WaitForMessage(AID aid);

		/// <summary>
		/// Delete all messages that match <paramref name="message"/> irrespective of content.
		/// Only removes if equal from sender, receivers, replyTo, conversationId and message type.
		/// </summary>
		[OperationContract]
		bool RemoveMessage(AID aid, AgentMessage message);

        /// <summary>
        /// Gets a message from the queue.
        /// </summary>
        [OperationContract]
        AgentMessage GetMessage(AID aid, string convId, bool bRemove);

		/// <summary>
		/// Close a conversation.
		/// </summary>
		[OperationContract]
		void CloseConversation(AID aid, string convId);
		
		/// <summary>
		/// Remove a conversation from list.
		/// </summary>
		[OperationContract]
		void RemoveConversation(AID aid, string convId);

		/// <summary>
		/// Get list with description of open conversations for an AID.
		/// </summary>
		/// <param name="aid"> The AID we want to know about its conversations. </param>
		/// <returns> The conversations descriptions ended in a list. </returns>
		[OperationContract]
        [ServiceKnownType(typeof(RemoteConversationDescriptor))]
		List<RemoteConversationDescriptor> GetConversationsList(AID aid);

        /// <summary>
        /// Confirms the presence of a new conversation.
        /// </summary>
        /// <param name="aid"></param>
        /// <param name="convId"></param>
		[OperationContract]
		void AcceptConversation(AID aid, string convId);

        /// <summary>
        /// Refuses the presence of a new conversation.
        /// </summary>
        /// <param name="aid"></param>
        /// <param name="convId"></param>
		[OperationContract]
		void RejectConversation(AID aid, string convId);
	}

	#endregion
}
