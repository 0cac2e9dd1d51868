using System;

namespace AgentService.Platform.MTS
{
	/// <summary>
	/// Tells whether a message is accepted by a filter
	/// </summary>
	public delegate bool MessageFilterDelegate(AgentMessage message);

	/// <summary>
	/// Selects the messages of a queue
	/// </summary>
	[Serializable]
	public class MessageFilter
	{
		/// <summary>
		/// This is null after the protected constructor or a null predicate; Match then accepts
		/// every message.
		/// </summary>
		private MessageFilterDelegate match;

		/// <summary>
		/// Creates a filter that accepts every message, for subclasses that override Match
		/// </summary>
		protected MessageFilter()
		{
		}
		/// <summary>
		/// Creates a filter that accepts the messages the predicate accepts
		/// </summary>
		public MessageFilter(MessageFilterDelegate match)
		{
			this.match = match;
		}
		/// <summary>
		/// Tells whether the message is accepted
		/// </summary>
		public virtual bool Match(AgentMessage message)
		{
			// Because the class is [Serializable], the predicate's target must be serializable for
			// the filter to be serialized.
			return match == null || match(message);
		}
	}
}
