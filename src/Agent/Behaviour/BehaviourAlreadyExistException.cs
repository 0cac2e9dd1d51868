/*
 * Reports a behaviour name that is already present and puts that name in the message.
 */
namespace AgentService.Agent.Behaviour
{
	public class BehaviourAlreadyExistException : BehaviourException
	{
		public BehaviourAlreadyExistException(string behaviourName) : base("The behaviour " + behaviourName + " already exist")
		{
		}
	}
}
