/*
 * Base exception for behaviour errors, which falls back to a fixed default text when no message is
 * given.
 */
using System;
using AgentService.Generic;

namespace AgentService.Agent.Behaviour
{
	public class BehaviourException : AgentServiceException
	{
		public static readonly string DefaultMessage = "Behavour Exception";

		public BehaviourException() : base(DefaultMessage)
		{
		
		}

		public BehaviourException(string message) : base(message)
		{
		}
	}
}
