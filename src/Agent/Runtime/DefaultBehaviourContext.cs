using System;
using AgentService.Agent.Behaviour;
using AgentService.Platform.Modules;
using AgentService.Platform.MTS;
using AgentService.Agent.Runtime;
using AgentService.Agent.Knowledge;
using System.Collections;
using System.Threading;

namespace AgentService.Agent.Runtime{
    using Behaviour = AgentService.Agent.Behaviour.Behaviour;

	/// <summary>
	/// Adds the ability to wait for other behaviours to terminate, by type or by name. Only the
	/// instance built by the public constructor subscribes to agent events. Clones made for each
	/// behaviour share its tables and syncFlag, so waits registered through any clone are signalled
	/// by the master's handlers.
	/// </summary>
	public class DefaultBehaviourContext :DefaultAgentContext,IBehaviourContext{

        // Run-time data structures for WaitForTermination
        private class WaitForTypeValue
        {
           public WaitingBehaviourCollection waitingBehaviours;
           /// <summary>
           /// instances counts the live behaviours of one type. waitingBehaviours holds the handles
           /// of the behaviours waiting on that type.
           /// </summary>
           public int instances = 0;

          public WaitForTypeValue(int instances,WaitingBehaviourCollection waitingBehaviours)
          {
              this.instances = instances;
              this.waitingBehaviours = waitingBehaviours;
          }
        }
        
        private Hashtable waitForTypes;
        private Hashtable waitForNames;

		public DefaultBehaviourContext(IAgent agent):base(agent)
		{
            waitForTypes = new Hashtable();
            waitForNames = new Hashtable();
            attachHandlers();
		}

        /// <summary>
        /// This constructor neither creates tables nor attaches handlers. Clone supplies the shared
        /// ones.
        /// </summary>
        private DefaultBehaviourContext(IAgent agent,Behaviour behaviour,DefaultBehaviourContext master):
            base(agent)
        {
            this.behaviour = behaviour;
            this.master = master;
        }

        // Clone shares all internal unserlying structures
        public DefaultBehaviourContext Clone(Behaviour behaviour)
        {
            DefaultBehaviourContext ret = new DefaultBehaviourContext(this.Agent,
                                                                     behaviour,this);
            // Sharing syncFlag makes each clone's wait registration exclusive with the master's
            // event handlers.
            ret.syncFlag = this.syncFlag;
            ret.waitForTypes = this.waitForTypes;
            ret.waitForNames = this.waitForNames;
            
            return ret;
        }


        private void attachHandlers()
        {
            newDelegate = new BehaviourDelegate(onNewBehaviour);
            terminateDelegate = new BehaviourDelegate(onTerminateBehaviour); 
            Agent.OnNewBehaviour += newDelegate;
            Agent.OnTerminateBehaviour += terminateDelegate;
        }

        private void detachHandlers()
        {
            Agent.OnNewBehaviour -= newDelegate;
            Agent.OnTerminateBehaviour -= terminateDelegate;    
            newDelegate = null;
            terminateDelegate = null;
        }

        private Behaviour behaviour;
        private Object syncFlag = new Object();
        private BehaviourDelegate newDelegate;
        private BehaviourDelegate terminateDelegate;
        private DefaultBehaviourContext master;

        #region IBehaviourContext members

        public void WaitForTermination(Type behaviourType)
        {
            bool waitForIt = false;
            WaitingBehaviour handle = null;

            // Solves the critical section
            lock(syncFlag)
            {
                // Registration happens under syncFlag and the wait happens outside it. Waiting
                // while holding syncFlag would stop onTerminateBehaviour from ever signalling.
                waitForIt = doWaitForTermination(behaviourType,out handle);   
            }


            if (waitForIt)
            {
                lock (handle)
                {
                    // Monitor.Wait needs the handle's lock, and IsBusy is read under that same
                    // lock.
                    if (handle.IsBusy) Monitor.Wait(handle);
                }
            }
        }

        public void WaitForTermination(params Type[] behaviourTypes)
        {
            bool waitForIt = false;
            WaitingBehaviour handle = null;
            WaitingBehaviour handleAux = null;
          
            lock (syncFlag)
            {
                // All types are registered in one syncFlag hold, so no event interleaves. Later
                // types find the handle added for earlier ones through the hash-code search, so
                // the handle waited on below is shared by all of them.
                for (int i = 0; i < behaviourTypes.Length; i++)
                {
                    // doWaitForTermination returns true if it is wating for
                    // this wait operation masks n-instances
                    waitForIt |= doWaitForTermination(behaviourTypes[i], out handleAux);
                    if (handleAux != null) // Waits for anyone that is waiting
                        handle = handleAux;
                }
            }
          

            if (waitForIt)
            {
                lock (handle)
                {
                    if (handle.IsBusy) Monitor.Wait(handle);
                }
            }
        }

        // The method result is used because of the reentrance problems
        private bool doWaitForTermination(Type behaviourType,out WaitingBehaviour handle)
        {
            TypeDescriptor desc = new TypeDescriptor(behaviourType);
            handle = null;

            // Security Violation
            if (this.behaviour.GetType() == behaviourType)
                {
                    return false;
                }

            lock (Agent.BehaviourTypes)
            {
                // Only registered behaviour types can be waited for.
                if (!Agent.BehaviourTypes.Contains(desc))
                return false;
            }

            int instances = 0;


            // Checks if somebody has waited for this behaviour 
            // and knows the number of instances
            WaitForTypeValue waitValue = waitForTypes[behaviourType] as WaitForTypeValue;
            // The first waiter on a type counts the non-terminated instances. Zero means there is
            // nothing to wait on, and nothing is recorded.
            if (waitValue == null)
            {
           
                // Its the first time that somebody waits for this behaviour
                // Needs to count the instances to avoid, starvation
                lock(Agent.Behaviours)
                {
                    int total = Agent.Behaviours.Count;
                    for (int i=0;i < total;i++)
                    {
                       Behaviour behaviourAux = Agent.Behaviours[i];
                       if (behaviourAux.GetType() == behaviourType &&
                           behaviourAux.State != BehaviourState.Terminated)
                       {
                           instances++;
                       }
                    }

                    // In fact nobody is waiting for this behaviour, security check
                    if (instances == 0)
                    {
                        // It is impossible to wait for this behaviour
                        return false;
                    }   
                }

               
               WaitingBehaviourCollection waitingBehaviours = new WaitingBehaviourCollection();
               waitValue = new WaitForTypeValue(instances,waitingBehaviours);
                // Now this type can be waited.
               waitForTypes.Add(behaviourType,waitValue);
                
            }
            else
                instances = waitValue.instances;

            WaitingBehaviour handleAux = null;
            // Handles are keyed by the waiting behaviour's hash code, so one behaviour reuses a
            // single handle across every type it waits on.
            int behaviourHashCode = this.behaviour.GetHashCode();
            // Searches a zombie behaviour that may be reused
            foreach (Type behaviourTypeAux in waitForTypes.Keys)
            {
            
                WaitForTypeValue valueAux = waitForTypes[behaviourTypeAux] as WaitForTypeValue;
                foreach (WaitingBehaviour handleAux1 in valueAux.waitingBehaviours)
                    if (handleAux1.BehaviourHashCode == behaviourHashCode)
                    {
                        handleAux = handleAux1;
                        break;
                    }      
            }

            if (handleAux == null)
            {
                // A new handle starts from the current instance count of the type.
                handleAux = new WaitingBehaviour(behaviour.GetHashCode(),instances);
            }
            else
                // Because all waiting operations mask the same number of instances
                // The wait operation masks the counter
                handleAux.MultipleWait(instances);

            // Adds the handle because it can be waited another time
            waitValue.waitingBehaviours.Add(handleAux);

            handle = handleAux;

            return true;
        }

        public void WaitForTermination(string behaviourName)
        {
            bool waitForIt = false;
            WaitingBehaviour handle = null;

            // Solves the critical section
            lock (syncFlag)
            {
                waitForIt = doWaitForTermination(behaviourName, out handle);
            }


            if (waitForIt)
            {
                lock (handle)
                {
                    if (handle.IsBusy)
                    {
                        Monitor.Wait(handle);
                    }
                }
            }
        }

        public void WaitForTermination(params string[] behaviourNames)
        {
            bool waitForIt = false;
            WaitingBehaviour handle = null;
            WaitingBehaviour handleAux = null;
            // Make atomic operation if any takes over the wait
            lock (syncFlag)
            {
                // Makes the waitForTermination atomic
                for (int i = 0; i < behaviourNames.Length; i++)
                {
                    // doWaitForTermination returns true if it is wating for
                    // this wait operation masks n-instances
                    waitForIt |= doWaitForTermination(behaviourNames[i], out handleAux);
                    if (handleAux != null) // Waits for anyone that is waiting
                        handle = handleAux;
                }
            }


            if (waitForIt)
            {
                lock (handle)
                {
                    if (handle.IsBusy)
                    {
                        Monitor.Wait(handle);
                    }
                }
            }
        }

        // The method result is used because of the reentrance problems
        private bool doWaitForTermination(string behaviourName, out WaitingBehaviour handle)
        {
            handle = null;

            // Security Violation, some times can be detected at registration time
            if (behaviour.Name.CompareTo(behaviourName) == 0)
            {
                return false;
            }

            // Needs to check that the behaviour exists
            string[] behavioursNames = this.BehaviourNames;
            bool exists = false;

            for (int i = 0; i < behavioursNames.Length; i++)
                if (behavioursNames[i].CompareTo(behaviourName) == 0)
                {
                    exists = true;
                    break;
                }

            if (!exists)
            {
                return false;
            }

            // Also needs to check that there is at least one instance alive
            lock(Agent.Behaviours)
            {
                exists = false;

                foreach (Behaviour behaviourAux in Agent.Behaviours)
                {

                    if (behaviourAux.Name.CompareTo(behaviourName) == 0 &&
                        behaviourAux.State != BehaviourState.Terminated)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    return false;
                }
            }


            WaitingBehaviour handleAux = null;
            int behaviourHashCode = this.behaviour.GetHashCode();
            // Searches a zombie behaviour that may be reused
           
            foreach (WaitingBehaviourCollection waitingBehaviours in waitForNames.Values)
            {
                foreach(WaitingBehaviour handleAux1 in waitingBehaviours)
                {
                    if (handleAux1.BehaviourHashCode == behaviourHashCode)
                    {
                        handleAux = handleAux1;
                        handleAux.Wait();
                        handle = handleAux;
                        break;
                    }
                }

                if (handleAux != null)
                    break;
            }

            if (handleAux == null)
            {
                handleAux = new WaitingBehaviour(behaviour.GetHashCode(),1);
                handle = handleAux;
            }

            // Only registers interest on this kind of names
            WaitingBehaviourCollection waitingCollection = 
                waitForNames[behaviourName] as WaitingBehaviourCollection;

            // The first waiter on a name creates that name's list.
            if (waitingCollection == null)
            {
                waitingCollection = new WaitingBehaviourCollection();
                waitForNames.Add(behaviourName, waitingCollection);
            }

            // Adds the handle because it can be waited another time
            waitingCollection.Add(handleAux);
         

            return true;
        }    
        #endregion

        internal void onNewBehaviour(object sender, BehaviourArgs args)
        {
            // Checks if somebody is waiting before entering critical section
            lock (syncFlag)
            {
                if (args.Name == null)
                {
                    // Definitive behaviour registration Notification for its
                    // instances. The alive notification was delivered
                    // at behaviour submition time
                    return;
                }

                // Only checks instances registered at the time this method is entered
                WaitForTypeValue waitValue = waitForTypes[args.Type] as WaitForTypeValue;
                // Only types that already have waiters are tracked. A new instance raises the
                // count and calls Wait on every handle, so existing waiters also wait for it.
                if (waitValue != null)
                {
                    waitValue.instances++;
                    foreach (WaitingBehaviour handle in waitValue.waitingBehaviours)
                    {
                        handle.Wait();
                    }
                }
            }
        }

        internal void onTerminateBehaviour(object sender, BehaviourArgs args)
        {
            // Checks if somebody is waiting before entering critical section
            lock (syncFlag)
            {
                if (args.Name == null)
                {
                    // Definitive behaviour registration Notification for its
                    // instances. The alive notification was delivered
                    // at behaviour submition time
                    return;
                }

                // Only checks instances registered at the time this method is entered
                WaitForTypeValue waitValue = waitForTypes[args.Type] as WaitForTypeValue;
                if (waitValue != null)
                {
                  
                        // Each termination lowers the count and signals every handle on the type.
                        // At zero the entry is dropped, so the next waiter recounts from
                        // Agent.Behaviours.
                        waitValue.instances--;
                    foreach (Object behaviourAux in waitValue.waitingBehaviours)
                    {
                        WaitingBehaviour handle = (WaitingBehaviour)behaviourAux;
                        handle.Signal();
                    }

                    if (waitValue.instances == 0)
                        waitForTypes.Remove(args.Type);
                }

                // Name waiters are all signalled, and the name's list is removed, on the first
                // termination with that name, even if other instances with the name remain.
                WaitingBehaviourCollection waitingHandles =
                    waitForNames[args.Name] as WaitingBehaviourCollection;

                if (waitingHandles != null)
                {
                    foreach (Object behaviourAux in waitingHandles)
                    {
                        WaitingBehaviour handle = (WaitingBehaviour)behaviourAux;
                        handle.Signal();
                    }

                    // All behaviour names must finish
                    waitForNames.Remove(args.Name);
                }
            }
        }
    }
}
