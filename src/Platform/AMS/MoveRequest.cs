/*
 * Serializable description of a request to move an agent to another platform: which agent, the
 * destination, a timeout and whether the system issued it. Only the behaviour type and name can
 * change after construction. The other values are fixed by the constructor that ran.
 */
using System;

namespace AgentService.Platform.AMS
{
    [Serializable]
    public class MoveRequest
    {
        #region Members
        private AID aidOfAgentToMove;
        private string destinationPlatform;
        private Type behaviourType;
        private string behaviourName;
        private bool bIsSystemRequest;
        private TimeSpan timeout;
        #endregion
        #region Properties
        public AID AidOfAgentToMove
        {
            get { return aidOfAgentToMove; }
        }
        public string DestinationPlatform
        {
            get { return destinationPlatform; }
        }
        public Type BehaviourType
        {
            get { return behaviourType; }
            set { behaviourType = value; }
        }

        public string BehaviourName
        {
            get { return behaviourName; }
            set { behaviourName = value; }
        }
        public bool IsSystemRequest
        {
            get { return bIsSystemRequest; }
        }
        public TimeSpan Timeout
        {
            get { return timeout; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves the agent null, the destination and behaviour name empty and the timeout zero,
        /// with IsSystemRequest false by field default.
        /// </summary>
        public MoveRequest()
        {
            aidOfAgentToMove = null;
            destinationPlatform = String.Empty;
            behaviourType = null;
            behaviourName = String.Empty;
            timeout = new TimeSpan();
        }
        /// <summary>
        /// Behaviour type and name start unset here and are filled through their setters
        /// afterwards.
        /// </summary>
        public MoveRequest(AID aidOfAgentToMove, 
                           string destinationPlatform, 
                           TimeSpan timeout,
                           bool bIsSystemRequest)
        {
            this.aidOfAgentToMove = aidOfAgentToMove;
            this.destinationPlatform = destinationPlatform;
            this.behaviourType = null;
            this.behaviourName = String.Empty;
            this.bIsSystemRequest = bIsSystemRequest;
            this.timeout = timeout;
        }
        #endregion

    }
}
