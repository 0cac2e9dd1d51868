namespace AgentService.Agent.Knowledge
{
    /// <summary>
    /// The exception to be thrown if the knowledge to be locked is already locked
    /// </summary>
    public class KnowledgeLockedException : KnowledgeException
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="KnowledgeLockedException"/> class.
        /// </summary>
        /// <param name="knowledgeName">The name of the knowledge</param>
        public KnowledgeLockedException(string knowledgeName)
            : base(knowledgeName, "the knowledge is already locked by the same behaviour")
        {
        }
    }
}
