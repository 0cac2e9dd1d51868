/*
 * Builds knowledges and behaviours for one agent through reflection, but only for types the agent
 * lists in KnowledgeTypes or BehaviourTypes; other types are ignored without error. Knowledge
 * constructors receive (name, mode, extra args), and behaviour constructors receive (name,
 * knowledge objects looked up by name in agent.Knowledges). Both methods lock agent.Knowledges
 * while reading or changing it.
 */
using System;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;

namespace AgentService.Agent.Runtime
{
	[Serializable]
	public class DefaultFactoryContext : IFactoryContext
	{
		private IAgent agent;
		public DefaultFactoryContext(IAgent agent)
		{
			this.agent = agent;
		}
		
		#region IFactoryContext members
		
		/// <summary>
		/// A type not found in agent.KnowledgeTypes leaves the agent unchanged.
		/// </summary>
		public void CreateKnowledge(Type type, string name, Knowledge.PersistenceMode pMode, params object[] args)
		{
			Platform.Modules.TypeDescriptor kDescriptor = new Platform.Modules.TypeDescriptor(type);
			
			lock(agent.Knowledges)
			{
				if(agent.KnowledgeTypes.Contains(kDescriptor))
				{
					Knowledge.Knowledge knowledge = null;
				
					if(args.Length == 0)
					{
						//knowledges created by the constructor taking name and persistence mode
						knowledge = Activator.CreateInstance(type, new object[]{name,pMode}) as Knowledge.Knowledge;
					}
					else
					{
						// Name and mode are placed first; for args {x, y} the constructor gets
						// {name, pMode, x, y}.
						object[] arguments = new object[args.Length + 2];
						arguments[0] = name;
						arguments[1] = pMode;
						for(int i = 0; i < args.Length; i++)
							arguments[i + 2] = args[i];
				
						//knowledges created by constructor with parameters
						knowledge = Activator.CreateInstance(type, arguments) as Knowledge.Knowledge;
					}
					
					// The handler is attached before the knowledge joins the agent, so every later
					// change is sent to agent.PersistChanges.
					knowledge.OnPersistKnowledge += new Knowledge.KnowledgeChangedDelegate(agent.PersistChanges);
					agent.Knowledges.Add(knowledge);
				}
			}
		}

		public void CreateBehaviour(Type type, string name, params string[] knowledges)
		{
			// Slot 0 holds the name, so matched knowledges fill from slot 1 and numKnowledges
			// counts filled slots plus one.
			object[] parameters = new object[knowledges.Length + 1];
			parameters[0] = name;
			int numKnowledges = 1;
			Platform.Modules.TypeDescriptor bDescriptor = new Platform.Modules.TypeDescriptor(type);
			
			lock(agent.Knowledges)
			{
				//validate knowledges
				foreach(string knwString in knowledges)
					foreach(Knowledge.Knowledge knw in agent.Knowledges)
					{
						// Only the first knowledge with a matching name is taken for each
						// requested name.
						if(knw.Name.Equals(knwString))
						{
							parameters[numKnowledges] = knw;
							numKnowledges++;
							break;
						}
					}
			}
					
			// The behaviour is built only if every name matched: for names {"a", "b"} with only
			// "a" present, numKnowledges is 2 against a length of 3, so nothing is created.
			if(parameters.Length == numKnowledges)
			{
				lock(agent.BehaviourTypes)
				{
					if(agent.BehaviourTypes.Contains(bDescriptor))
					{
						Behaviour.Behaviour bhv = Activator.CreateInstance(type, parameters) as Behaviour.Behaviour;
						bhv.SetOwner(agent);
						
						//if the agent is persistent the behaviour will be persisted too
						if(agent.IsPersistent)
						{
							lock(agent.Persistent)
							{
								// The persisted record keeps the knowledge names, not the objects,
								// together with the type's full name and a Ready state.
								BehaviourPersistent bp = new BehaviourPersistent(name, BehaviourState.Ready, type.FullName, knowledges);
								agent.Persistent.PersistedBehaviours.Add(bp);
							}
						}
						
						agent.SubmitBehaviour(bhv, false);
					}
				}
			}
		}
		#endregion IFactoryContext members	
	} // DefaultFactoryContext
}
