namespace AgentService.Platform
{
	using AgentService.Platform.Modules;

	/// <summary>
	/// Offers two event channels: fixed standard events, and custom events added by name and
	/// addressed afterwards by an int token.
	/// </summary>
	public interface IEventManager
	{
		#region Standard Events - Do not override underlying int value.

		/// <summary>
		/// Triggered when an AID instance has been created.
		/// </summary>
		event PlatformEventHandler OnAgentCreated;

		/// <summary>
		/// Triggered when an AID instance has been resurrected.
		/// </summary>
		event PlatformEventHandler OnAgentResumed;

		/// <summary>
		/// Triggered when an AID instance has been stopped
		/// </summary>
		event PlatformEventHandler OnAgentStopped;

		/// <summary>
		/// Triggered when an AID instance has been woken up.
		/// </summary>
		event PlatformEventHandler OnAgentWokenUp;

		event PlatformEventHandler OnMessageSent;

		event PlatformEventHandler OnMessageReceived;

		event PlatformEventHandler OnMessageBatch;

		/// <summary>
		/// Triggered when an AID requests a conversation with remote AID.
		/// Initiator.
		/// </summary>
		event PlatformEventHandler OnConversationRequested;

		/// <summary>
		/// Triggered when remote AID accept a conversation previously requested.
		/// Initiator.
		/// </summary>
		event PlatformEventHandler OnConversationAccepted;

		/// <summary>
		/// Triggered when remote AID refuse a conversation previously requested.
		/// Initiator.
		/// </summary>
		event PlatformEventHandler OnConversationRefused;

		/// <summary>
		/// Triggered when a previous defined conversation has been closed.
		/// Initiator or Partner.
		/// </summary>
		event PlatformEventHandler OnConversationClosed;

		event PlatformEventHandler OnAgentPersisted;

		event PlatformEventHandler OnAssemblyUploaded;

		event PlatformEventHandler OnAssemblyRemoved;

		#endregion

		/// <summary>
		/// Standard events are raised by PlatformEvent value rather than by name, together with an
		/// int token.
		/// </summary>
		void RaiseStandardEvent(PlatformEvent eventType, PlatformEventArgs args, int token);

		/// <summary>
		/// A token is obtained per platform module.
		/// </summary>
		int GetToken(IPlatformModule module);

		/// <summary>
		/// The returned token is what RaiseEvent and RemoveEvent take, while handlers still
		/// register and deregister by event name.
		/// </summary>
		int AddEvent(string evtName);

		bool RemoveEvent(int token);

		bool RaiseEvent(int token, PlatformEventArgs args);

		bool Register(string evtName, PlatformEventHandler handler);

		bool Deregister(string evtName, PlatformEventHandler handler);
	}
}
