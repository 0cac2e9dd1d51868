/*
 * Three persistence levels for knowledge, numbered 0 to 2.
 */
namespace AgentService.Agent.Knowledge
{
    public enum PersistenceMode
    {
        NotPersistent = 0,
        Persistent = 1,
        StrongPersistent = 2
    }
}
