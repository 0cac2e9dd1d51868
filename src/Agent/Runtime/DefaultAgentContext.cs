/*
 * Gives code running inside an agent a guarded view of that agent: it lists behaviour names,
 * attaches conversations to a named behaviour, and creates knowledge items and behaviours from
 * registered types. Each operation goes through the wrapped IAgent and locks the agent's shared
 * collections (Behaviours, Knowledges, Persistent) while reading or changing them. The active flag
 * gates every public member: when it is false, reads and conversation registration throw
 * InvalidOperationException, while the two create methods return without effect.
 */
using System;
using AgentService.Platform.MTS;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Platform.Modules;

namespace AgentService.Agent.Runtime{
    using Behaviour = AgentService.Agent.Behaviour.Behaviour;
    using Knowledge = AgentService.Agent.Knowledge.Knowledge;

	public class DefaultAgentContext:IAgentContext{

        /// <summary>
        /// Set true by the constructor and checked first by each IAgentContext member; the field is
        /// internal, so other runtime classes in the assembly can read or change it.
        /// </summary>
        internal bool active;

        #region Loopback Functions

        // Lightweight code supports hierarchies and cascade termination through IAgent interface

        internal IAgent Agent
        {
            get { return this.agent; }
        }

        #endregion



        private IAgent agent;

        public DefaultAgentContext(IAgent agent)
		{
            this.agent = agent;
            this.active = true;
		}

        #region IAgentContext Members

        public string[] BehaviourNames
        {
            get 
            {
                if (!active)
                    throw new InvalidOperationException("Cannot access property BehaviourNames outside in this context");

                // Names are copied while the Behaviours lock is held, so the returned array is a
                // snapshot that later additions or removals do not change.
                string[] ret = null;

                lock (agent.Behaviours)
                {
                    int count = agent.Behaviours.Count;

                    ret = new string[count];

                    for (int i = 0; i < count; i++)
                    {
                        ret[i] = agent.Behaviours[i].Name;
                    }
                }

                return ret;
            }
        }

        public void AddConversation(string behaviourName, IConversation conversation)
        {
            // Conversations that are already ended, terminated or terminating are refused, as is
            // any call while the context is inactive; the state is included in the message.
            if (!active || conversation.State == ConversationState.MC_ENDED
                || conversation.State == ConversationState.MC_TERMINATED
                || conversation.State == ConversationState.MC_TERMINATING)
                throw new InvalidOperationException("Cannot Add the conversation state is " + conversation.State);

            Behaviour bhvAux = null;
            lock (agent.Behaviours)
            {
                // The scan has no break, so if several behaviours share the name, the last one in
                // the list receives the conversation.
                foreach (Behaviour bhv in agent.Behaviours)
                {
                    if (bhv.Name.CompareTo(behaviourName) == 0)
                    {
                        bhvAux = bhv;
                    }
                }
            }

            if (bhvAux != null)
            {
                lock (bhvAux.conversations)
                {

                    bhvAux.conversations.Add(conversation);
                }
            }
            else
                throw new InvalidOperationException("The behaviour " + behaviourName + " does not exist");
        }

        public void StartBehaviour(string behaviourName)
        {
            if (!active)
                throw new InvalidOperationException("Cannot access property BehaviourNames outside in this context");
        }

        public void CreateKnowledge(Type type, string name, PersistenceMode pMode, params Object[] args)
        {
            // Security Check. Only creates a knowledge item of a registered type.
            TypeDescriptor desc = new TypeDescriptor(type);
            // Unregistered types and an inactive context are ignored without any error, so callers
            // get no signal that nothing was created.
            if (active)
            {
                // The Agent Object in this context is obtained through the loopback port

                lock (agent.Knowledges)
                {
                    // Security check:  must use a registered type (its search is quick enough)
                    if (agent.KnowledgeTypes.Contains(desc))
                    {
                        Knowledge know = null;
 
                        if (args.Length == 0)
                        {
                            know = Activator.CreateInstance(type, new Object[] { name, pMode })
                                as Knowledge;
                        }
                        else
                        {
                            // More complex constructur. Obtain the arguments
                            Object[] constructorArgs = new Object[args.Length + 2];
                            // Constructor arguments are always the name, then the persistence
                            // mode, then the extra args in order; for args {5, "x"} the array is
                            // {name, pMode, 5, "x"}.
                            constructorArgs[0] = name;
                            constructorArgs[1] = pMode;

                            for (int i = 0; i < args.Length; i++)
                            {
                                constructorArgs[i + 2] = args[i];
                            }

                            know = Activator.CreateInstance(type,
                                              constructorArgs) as Knowledge;
                        }

                        // PersistChanges is hooked before the item joins the list, so later
                        // changes the item reports are persisted by the agent.
                        know.OnPersistKnowledge +=
                            new KnowledgeChangedDelegate(agent.PersistChanges);

                        agent.Knowledges.Add(know);

                        // Strongly persistent items are written once immediately; other modes rely
                        // on the event handler alone.
                        if (know.Mode == PersistenceMode.StrongPersistent)
                        {
                            agent.PersistChanges(know);
                        }
                    }

                }
            }
        }

        public void CreateBehaviour(Type type, string name, params string[] knowledges)
        {
            TypeDescriptor desc = new TypeDescriptor(type);

            // Only createss registered behaviour types. If this context is active.
            if (active)
            {
                // Slot 0 holds the name, and each requested knowledge name fills the next slot
                // with the first item of that name. Unknown names are skipped without error, so
                // for knowledges {"a", "missing"} the array is {name, a, null}.
                Object[] constructorArgs = new Object[knowledges.Length + 1];
                constructorArgs[0] = name;

                int cnt = 1;

                lock (agent.Knowledges)
                {
                    foreach (string knowName in knowledges)
                    {
                        foreach (Knowledge know in agent.Knowledges)
                        {
                            if (know.Name.Equals(knowName))
                            {
                                constructorArgs[cnt] = know;
                                cnt++;
                                break;
                            }

                        }

                    }
                }

                // The type check comes after the knowledge lookup; an unregistered type ends the
                // call with nothing created or persisted.
                if (agent.BehaviourTypes.Contains(desc))
                {
                    // Create the instance, submit the behaviour and persist if is a persistent agent
                    Behaviour behaviour = Activator.CreateInstance(type,
                                                constructorArgs) as Behaviour;

                    behaviour.SetOwner(agent);

                    if (agent.IsPersistent)
                    {
                        // Create the Behaviour persistent description
                        lock (agent.Persistent)
                        {
                            // If it is persistent there is need to create the 
                            // BehaviourPersistent
                            BehaviourPersistent bpersistent = new BehaviourPersistent(name,
                                                                                    BehaviourState.Ready,
                                                                                    type.FullName,
                                                                                    knowledges);
                            // The persisted record stores the Ready state, the type's full name
                            // and the knowledge names as passed, including any that were not
                            // found.
                            agent.Persistent.PersistedBehaviours.Add(bpersistent);
                        }
                    }


                    agent.SubmitBehaviour(behaviour, true);
                }
            }

        }
        #endregion
    }
}
