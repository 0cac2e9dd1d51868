/*
 * Signals that a named behaviour is absent, putting the name into the message.
 */
using System;

namespace AgentService.Agent.Behaviour
{
	public class BehaviourNotExistException : BehaviourException
	{
		public BehaviourNotExistException(String behaviourName) : base("The behaviour " + behaviourName + " not exist"){}
	}

}
