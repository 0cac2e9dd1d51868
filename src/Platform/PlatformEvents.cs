/*
 * Lists the standard platform events and declares the handler delegates for events and event
 * sinks.
 */
namespace AgentService.Platform
{
	using System;

	using AgentService.Agent.Behaviour;
	using AgentService.Agent.Runtime;
	using AgentService.Platform.AMS;

	/// <summary>
	/// Enum for standard events in the platform.
	/// </summary>
	public enum PlatformEvent
	{
		/// <summary>
		/// Members take implicit values from zero in declaration order, so inserting or reordering
		/// members changes their numbers.
		/// </summary>
		AgentCreated,
		
		AgentResumed,
		
		AgentStopped,
		
		AgentWokenUp,

		AgentPersisted,

		MessageBatch,
		
		MessageSent,
		
		MessageReceived,
		
		ConversationRequested,
		
		ConversationAccepted,
		
		ConversationRefused,
		
		ConversationClosed,

		AssemblyRemoved,

		AssemblyUploaded,

		/// <summary>
		/// Custom stands for any event outside the standard set.
		/// </summary>
		Custom
	}
	
	public delegate void PlatformEventHandler(object sender, PlatformEventArgs args);
	
	public delegate void PlatformEventSinkHandler(object sender, PlatformSinkEventArgs args);

}
