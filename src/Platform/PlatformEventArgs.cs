using System;

namespace AgentService.Platform
{
	/// <summary>
	/// The arguments of a platform event
	/// </summary>
	public class PlatformEventArgs : EventArgs
	{
	}

	/// <summary>
	/// An event pumped into an event sink
	/// </summary>
	public class PlatformSinkEventArgs : EventArgs
	{
		private string name;
		private PlatformSinkEvent sinkEvent;

		public PlatformSinkEventArgs(string name, PlatformSinkEvent sinkEvent)
		{
			this.name = name;
			this.sinkEvent = sinkEvent;
		}

		public string Name { get { return name; } }
		public PlatformSinkEvent Event { get { return sinkEvent; } }
	}

	/// <summary>
	/// Describes an event sink: its name and the type of the events it absorbs
	/// </summary>
	public class EventSinkDescriptor
	{
		private string name;
		private Type eventType;

		public EventSinkDescriptor(string name, Type eventType)
		{
			this.name = name;
			this.eventType = eventType;
		}

		public string Name { get { return name; } }
		public Type EventType { get { return eventType; } }

		public override bool Equals(object obj)
		{
			EventSinkDescriptor other = obj as EventSinkDescriptor;
			return other != null && other.name == name && other.eventType == eventType;
		}

		/// <summary>
		/// Equal descriptors always share a name, so hashing the name alone agrees with Equals. A
		/// null name throws here.
		/// </summary>
		public override int GetHashCode()
		{
			return name.GetHashCode();
		}
	}

	/// <summary>
	/// A custom event added to the platform context and the handlers registered to it
	/// </summary>
	internal class CustomEventInfo
	{
		/// <summary>
		/// Shared by all instances, so tokens are unique across every custom event. The first token
		/// is 1.
		/// </summary>
		private static int lastToken = 0;
		private string name;
		private int token;
		public PlatformEventHandler Handlers;

		public CustomEventInfo(string name)
		{
			this.name = name;
			// Interlocked keeps two events created at the same time from getting the same token.
			token = System.Threading.Interlocked.Increment(ref lastToken);
		}

		public string Name { get { return name; } }
		public int Token { get { return token; } }

		public void Raise(object sender, PlatformEventArgs args)
		{
			// The local copy means a handler removed on another thread between the check and the
			// call can't leave a null delegate to invoke.
			PlatformEventHandler handlers = Handlers;
			if (handlers != null) handlers(sender, args);
		}
	}

	/// <summary>
	/// An event sink registered to the platform context and its handler
	/// </summary>
	internal class EventSinkInfo
	{
		private EventSinkDescriptor descriptor;
		private PlatformEventSinkHandler handler;

		public EventSinkInfo(EventSinkDescriptor descriptor, PlatformEventSinkHandler handler)
		{
			this.descriptor = descriptor;
			this.handler = handler;
		}

		public EventSinkDescriptor Descriptor { get { return descriptor; } }

		public void Absorb(PlatformSinkEventArgs args)
		{
			// The handler receives this sink info as its sender, not the platform.
			handler(this, args);
		}
	}
}
