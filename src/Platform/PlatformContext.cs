/*
 * Gives platform modules a shared context: paths and a description captured from the platform, a
 * command poster, and two registries kept in hashtables. AddEvent creates a custom event by name
 * and hands back a token. Handlers attach by name with Register, while RaiseEvent and RemoveEvent
 * find the event by token. Standard events are fired through raise, and a module may trigger some
 * of them with RaiseStandardEvent only by passing the token GetToken gave it. Event sinks are
 * registered under a unique descriptor name, fed through PumpEvent, and removed only with the
 * token returned at registration.
 */
using System;
using System.Collections;
using System.Reflection;



using AgentService.Platform.AMS;
using AgentService.Platform.Commands;



namespace  AgentService.Platform
{
	public class PlatformContext : IPlatformContext, IEventSinkManager, IEventManager
	{

		private IPlatform	platform;


		/// <summary>
		/// Maps a custom event name to its CustomEventInfo; every access locks this map's SyncRoot.
		/// </summary>
		private Hashtable customEventMap;
		/// <summary>
		/// Maps a sink descriptor name to its EventSinkInfo; the name is the key, so a second sink
		/// with the same name is refused.
		/// </summary>
		private Hashtable eventSinkMap;


		#region Standard events

		/// <summary>
		/// An event with no subscribers is skipped by raise, so firing it does nothing until a
		/// handler attaches.
		/// </summary>
		public event PlatformEventHandler OnAgentCreated;
		public event PlatformEventHandler OnAgentResumed;
		public event PlatformEventHandler OnAgentStopped;
		public event PlatformEventHandler OnAgentWokenUp;
		public event PlatformEventHandler OnMessageSent;
		public event PlatformEventHandler OnMessageReceived;
		public event PlatformEventHandler OnMessageBatch;
		public event PlatformEventHandler OnConversationRequested;

		public event PlatformEventHandler OnConversationAccepted;
		public event PlatformEventHandler OnConversationRefused;
		public event PlatformEventHandler OnConversationClosed;

		public event PlatformEventHandler OnAgentPersisted;
		public event PlatformEventHandler OnAssemblyUploaded;
		public event PlatformEventHandler OnAssemblyRemoved;

		#endregion


		/// <summary>
		/// Paths and description are copied once here, so the getters do not see later changes in
		/// the configuration. IsFirstStart, by contrast, reads the configuration on every call.
		/// </summary>
		public PlatformContext( IPlatform platform )
		{
			this.platform = platform;
			this.description = platform.Description;
			this.platformBaseDir = platform.Configuration.BaseDirPath;
			this.platformCoreBinPath = platform.Configuration.CoreModulesBinPath;
			this.platformCoreConfPath = platform.Configuration.CoreModulesConfPath;
			this.platformAddConfPath = platform.Configuration.AdditionalModulesConfPath;
			this.platformAddBinPath = platform.Configuration.AdditionalModulesBinPath;
						

			this.customEventMap = new Hashtable();
			this.eventSinkMap = new Hashtable();
		}


		#region IPlatformContext Members

		private String platformBaseDir;
		private String platformCoreConfPath;
		private String platformCoreBinPath;
		private String platformAddConfPath;
		private String platformAddBinPath;
		private IPlatformDescription description;

		public String PlatformBaseDir
		{
			get
			{
				return platformBaseDir;
			}
		}

		public String PlatformCoreConfPath
		{
			get
			{
				return this.platformCoreConfPath;
			}
		}

		public String PlatformCoreBinPath
		{
			get
			{
				return this.platformCoreBinPath;
			}
		}

		public String PlatformAddConfPath
		{
			get
			{
				return this.platformAddConfPath;
			}
		}

		public String PlatformAddBinPath
		{
			get
			{
				return this.platformAddBinPath;
			}
		}

		public IPlatformDescription Description
		{
			get
			{
				return this.description;
			}
		}

		public bool IsFirstStart
		{
			get
			{
				return this.platform.Configuration.IsFirstStart;
			}
		}

		/// <summary>
		/// Needs the platform given to the constructor to be the concrete Platform type; any other
		/// IPlatform makes the cast throw InvalidCastException.
		/// </summary>
		public void PostCommand(PlatformCommand cmd)
		{
			((Platform)this.platform).commandContext.PostCommand(cmd);
		}

		/// <summary>
		/// Creates a custom event under a new name and returns its token. If the name is already
		/// present, the existing event is left alone and 0 is returned, so a caller cannot obtain
		/// the token of an event created elsewhere.
		/// </summary>
		public int AddEvent(string evtName)
		{
			lock( this.customEventMap.SyncRoot )
			{
				CustomEventInfo evtInfo = this.customEventMap[evtName] as CustomEventInfo;
				if( evtInfo == null && evtName != null  )
				{
					evtInfo = new CustomEventInfo(evtName);
					this.customEventMap.Add( evtName, evtInfo );
					return evtInfo.Token;
				}
				return 0;
			}

		}


		/// <summary>
		/// The map is keyed by name, not token, so this scans the values for the token and then
		/// removes the entry by its name. Returns false when no event carries the token.
		/// </summary>
		public bool RemoveEvent(int token)
		{
			lock( this.customEventMap.SyncRoot )
			{
				CustomEventInfo evtToRemove = null;
				foreach( CustomEventInfo evtInfo in this.customEventMap.Values )
				{
					if (evtInfo.Token == token) 
					{
						evtToRemove = evtInfo;
						break;
					}
				}

				if( evtToRemove != null )
				{
					this.customEventMap.Remove( evtToRemove.Name );
					return true;
				}

				return false;
			}
		}


		/// <summary>
		/// Raises the first event whose token matches. Handlers run while the map's lock is held,
		/// so other threads calling AddEvent, Register and the like wait until they finish.
		/// </summary>
		public bool RaiseEvent(int token, PlatformEventArgs args)
		{
			lock( this.customEventMap.SyncRoot )
			{
				foreach( CustomEventInfo evtInfo in this.customEventMap.Values )
				{
					if (evtInfo.Token == token) 
					{
						evtInfo.Raise( this, args );
						return true;
					}
				}
				return false;
			}
		}


		/// <summary>
		/// Works only for names already created with AddEvent; otherwise it returns false and the
		/// handler is not kept. Adding the same handler twice makes it run twice.
		/// </summary>
		public bool Register(string evtName, PlatformEventHandler handler)
		{
			lock(this.customEventMap.SyncRoot)
			{
				CustomEventInfo evtInfo = this.customEventMap[evtName] as CustomEventInfo;
				if( evtInfo != null )
				{
					evtInfo.Handlers += handler;
					return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Returns true whenever the event exists, even if this handler was never attached, since
		/// removing an absent delegate changes nothing.
		/// </summary>
		public bool Deregister(string evtName, PlatformEventHandler handler)
		{
			lock(this.customEventMap.SyncRoot)
			{
				CustomEventInfo evtInfo = this.customEventMap[evtName] as CustomEventInfo;
				if( evtInfo != null )
				{
					evtInfo.Handlers -= handler;
					return true;
				}
				return false;
			}

		}


		/// <summary>
		/// A module may raise only the standard events that match its role. The Messaging module's
		/// hash code unlocks the message events and conversation accepted, refused and closed. The
		/// Storage module's hash code unlocks assembly upload and removal. Any other token or event
		/// type, including agent events and ConversationRequested, is silently ignored; those can
		/// be fired only through raise.
		/// </summary>
		public void RaiseStandardEvent(PlatformEvent eventType, PlatformEventArgs args, int token)
		{
			if( token == this.platform.Messaging.GetHashCode() &&
				( eventType == PlatformEvent.ConversationAccepted || 
				eventType == PlatformEvent.ConversationClosed || 
				eventType == PlatformEvent.ConversationRefused ||
				eventType == PlatformEvent.MessageBatch ||
				eventType == PlatformEvent.MessageReceived ||
				eventType == PlatformEvent.MessageSent ) )
			{
				raise( eventType, args );
			}
			else if ( token == this.platform.Storage.GetHashCode() &&
				( eventType == PlatformEvent.AssemblyRemoved ||
				eventType == PlatformEvent.AssemblyUploaded ) )
			{
				raise( eventType, args );
			}
		}

		/// <summary>
		/// Issues the token that RaiseStandardEvent checks. The module is compared by reference
		/// with the Messaging and Storage modules, and that module's hash code is returned; any
		/// other module gets 0.
		/// </summary>
		public int GetToken( AgentService.Platform.Modules.IPlatformModule module )
		{
			if( module == this.platform.Messaging ) return this.platform.Messaging.GetHashCode();
			if( module == this.platform.Storage ) return this.platform.Storage.GetHashCode();
			return 0;
		}

		/// <summary>
		/// Invokes the event that matches the type, with this context as sender. A type with no
		/// case, or an event with no subscribers, does nothing.
		/// </summary>
		internal void raise(PlatformEvent eventType, PlatformEventArgs args)
		{
			switch( eventType )
			{
				case PlatformEvent.AgentCreated:
					if( this.OnAgentCreated != null) OnAgentCreated(this, args);
					break;
				case PlatformEvent.AgentPersisted:
					if( this.OnAgentPersisted != null) OnAgentPersisted(this, args);
					break;
				case PlatformEvent.AgentResumed:
					if( this.OnAgentResumed != null) OnAgentResumed(this, args);
					break;
				case PlatformEvent.AgentStopped:
					if( this.OnAgentStopped != null) OnAgentStopped(this, args);
					break;
				case PlatformEvent.AgentWokenUp:
					if( this.OnAgentWokenUp != null) OnAgentWokenUp(this, args);
					break;
				case PlatformEvent.AssemblyUploaded:
					if( this.OnAssemblyUploaded != null) OnAssemblyUploaded(this, args);
					break;
				case PlatformEvent.AssemblyRemoved:
					if( this.OnAssemblyRemoved != null) OnAssemblyRemoved(this, args);
					break;
				case PlatformEvent.MessageSent:
					if( this.OnMessageSent != null) OnMessageSent(this, args);
					break;
				case PlatformEvent.MessageReceived:
					if( this.OnMessageReceived != null) OnMessageReceived( this, args);
					break;
				case PlatformEvent.MessageBatch:
					if( this.OnMessageBatch != null) OnMessageBatch( this, args);
					break;
				case PlatformEvent.ConversationRequested:
					if( this.OnConversationRequested != null) OnConversationRequested(this, args);
					break;
				case PlatformEvent.ConversationAccepted:
					if( this.OnConversationAccepted != null) OnConversationAccepted(this, args);
					break;
				case PlatformEvent.ConversationRefused:
					if( this.OnConversationRefused != null) OnConversationRefused(this, args);
					break;
				case PlatformEvent.ConversationClosed:
					if( this.OnConversationClosed != null) OnConversationClosed(this, args);
					break;
				default:
					break;
			}
		}

		#endregion

		#region IEventSinkManager Members


		/// <summary>
		/// Returns a new array holding the descriptors, so callers can iterate it after the lock is
		/// released without seeing later registrations.
		/// </summary>
		public EventSinkDescriptor[] GetRegisteredSinks()
		{
			EventSinkDescriptor[] list;
			lock( this.eventSinkMap.SyncRoot )
			{
				 list = new EventSinkDescriptor[this.eventSinkMap.Count];
				int count = 0;
				foreach( EventSinkInfo evtInfo in this.eventSinkMap.Values )
				{
					list[count++] = evtInfo.Descriptor;
				}			
				return list;
			}
		}


		/// <summary>
		/// On success, the token is the hash code of the new EventSinkInfo, and the caller must
		/// keep it in order to deregister. On any failure the token stays 0. Uniqueness is checked
		/// by descriptor name only.
		/// </summary>
		public SinkStatusCodes RegisterEventSink(  EventSinkDescriptor evtSink, PlatformEventSinkHandler handler, out int token)
		{
			token = 0;
			if( evtSink==null || handler == null )
			{
				return SinkStatusCodes.SinkInvalidEvent;
			}
			lock( this.eventSinkMap.SyncRoot )
			{
				EventSinkInfo eventInfo = this.eventSinkMap[evtSink.Name] as EventSinkInfo;
				if( eventInfo != null )
				{
					return SinkStatusCodes.SinkAlreadyExists;
				}
				eventInfo = new EventSinkInfo( evtSink, handler );
				token = eventInfo.GetHashCode();
				this.eventSinkMap.Add( eventInfo.Descriptor.Name, eventInfo );
			}
			
			return SinkStatusCodes.SinkOk;

		}


		/// <summary>
		/// Removal needs the name lookup to succeed and the token to equal the hash code of the
		/// stored EventSinkInfo, so one registrant cannot remove another's sink by name alone.
		/// </summary>
		public SinkStatusCodes DeregisterEventSink( EventSinkDescriptor evtSink, int token)
		{
			if( evtSink == null )
			{
				return SinkStatusCodes.SinkInvalidEvent;
			}
			lock( this.eventSinkMap.SyncRoot )
			{
				EventSinkInfo eventInfo = this.eventSinkMap[evtSink.Name] as EventSinkInfo;
				if( eventInfo == null )
				{
					return SinkStatusCodes.SinkNotFound;
				}
				if( eventInfo.GetHashCode() != token )
				{
					return SinkStatusCodes.SinkNotOwned;
				}
				this.eventSinkMap.Remove( eventInfo.Descriptor.Name );
			}

			return SinkStatusCodes.SinkOk;
		}


		/// <summary>
		/// Delivers the event only if evt is an instance of the sink's declared EventType,
		/// subclasses included. Absorb runs while the sink map's lock is held.
		/// </summary>
		public SinkStatusCodes PumpEvent( string evtName, PlatformSinkEvent evt)
		{
			lock( this.eventSinkMap.SyncRoot )
			{
				EventSinkInfo eventInfo = this.eventSinkMap[evtName] as EventSinkInfo;
				if( eventInfo == null )
				{
					return SinkStatusCodes.SinkNotFound;
				}
				if( eventInfo.Descriptor.EventType.IsInstanceOfType( evt ) )
				{
					eventInfo.Absorb( new PlatformSinkEventArgs( evtName, evt ) );
					return SinkStatusCodes.SinkOk;
				}
				return SinkStatusCodes.SinkInvalidEvent;
			}
		}


		#endregion


		/// <summary>
		/// Compares with Equals against the array from GetRegisteredSinks, so the result follows
		/// EventSinkDescriptor's own equality rather than the name used as key.
		/// </summary>
		public bool IsEventSinkRegistered(EventSinkDescriptor evtSinkDescriptor)
		{
			EventSinkDescriptor[] registered = this.GetRegisteredSinks();
			foreach( EventSinkDescriptor registeredEventSink in registered )
			{
				if( evtSinkDescriptor.Equals( registeredEventSink ) )
				{
					return true;
				}
			}

			return false;
		}

	}



}
