/*
 * Declares the behaviour lifecycle states, a parameterless delegate type, and the scheduler
 * contract for adding, starting, suspending, waking and removing behaviours and reading or
 * changing their thread priorities.
 */
using System;
using System.Threading;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;
using AgentService.Platform.MTS;

namespace AgentService.Agent.Behaviour
{
    [Serializable]
    public enum BehaviourState
    {
        /// <summary>
        /// Unknown is 0, so it is the value a BehaviourState field holds before anything sets it.
        /// </summary>
        Unknown = 0,
        Ready = 1,
        Running = 2,
        Suspended = 3,
        Terminated = 4
    };

    public delegate void BehaviourThreadDelegate();

    public interface IBehaviourScheduler
    {
        void Add(Behaviour behaviour);
        void Add(Behaviour behaviour, ThreadPriority priority);
        void Remove(Behaviour behaviour);
        void RemoveAll(bool bModifyState);
        void Start(Behaviour behaviour);
        void StartAll();
        void WakeUp(Behaviour behaviour);
        void WakeUpAll();
        void Suspend(Behaviour behaviour);
        void SuspendAll();
        ThreadPriority GetPriority(Behaviour behaviour);
        void ChangePriority(Behaviour behaviour, ThreadPriority priority);
    };
}
