using System;
using System.Runtime.Serialization;
using AgentService.Platform.AMS;

namespace AgentService.Platform.MTS
{
	/// <summary>
	/// The envelope of a message: who sends it, to whom, and when
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(AID))]
	public class MessageEnvelope
	{
		[DataMember] private AID from;
		/// <summary>
		/// To has no setter; receivers change through the collection itself.
		/// </summary>
		[DataMember] private AIDCollection to = new AIDCollection();
		/// <summary>
		/// The date is set in local time when the envelope is created, not when the message is
		/// sent. Assign Date to change it.
		/// </summary>
		[DataMember] private DateTime date = DateTime.Now;

		/// <summary>
		/// Gets or sets the sender
		/// </summary>
		public AID From { get { return from; } set { from = value; } }
		/// <summary>
		/// Gets the receivers
		/// </summary>
		public AIDCollection To { get { return to; } }
		/// <summary>
		/// Gets or sets the date of sending
		/// </summary>
		public DateTime Date { get { return date; } set { date = value; } }
	}
}
