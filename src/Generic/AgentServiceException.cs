/*
 * Root of the service's exception types, which uses a fixed default text when built without a
 * message.
 */
using System;

namespace AgentService.Generic
{
	public class AgentServiceException : Exception
	{
		public static readonly string DefaultMessage = "AgentService Exception";

		public AgentServiceException() : base(DefaultMessage)
		{

		}
		public AgentServiceException(string message) : base(message)
		{
		}
	}
}
