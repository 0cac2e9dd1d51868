/*
 * Declares how named event sinks are registered, deregistered and fed events, with each call
 * reporting a SinkStatusCodes value.
 */
namespace AgentService.Platform
{
	using AgentService.Platform.Modules;

	public interface IEventSinkManager
	{
		//
		// Sink registry management.
		//
		EventSinkDescriptor[] GetRegisteredSinks();

		/// <summary>
		/// The token comes back through the out parameter and must be passed again when
		/// deregistering.
		/// </summary>
		SinkStatusCodes RegisterEventSink(EventSinkDescriptor evtSink, PlatformEventSinkHandler handler, out int token);

		SinkStatusCodes DeregisterEventSink(EventSinkDescriptor evtSink, int token);

		SinkStatusCodes PumpEvent(string evtName, PlatformSinkEvent evt);
	}

	/// <summary>
	/// SinkOk is the only success code; the rest name distinct failure cases.
	/// </summary>
	public enum SinkStatusCodes
	{
		SinkOk,

		SinkNotFound,

		SinkAlreadyExists,

		SinkNotOwned,

		SinkInvalidEvent
	}
}
