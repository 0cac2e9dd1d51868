/*
 * Registers behaviour and knowledge types for one agent, wrapping each accepted type in a
 * TypeDescriptor and adding it to the agent's matching collection.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using AgentService.Platform;
using AgentService.Platform.Modules;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Platform.Configuration;
using AgentService.Platform.DF;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Knowledge;
using AgentService.Agent.Runtime;
using AgentService.Agent;

namespace AgentService.Agent.Runtime
{
	/// <summary>
	/// Default implementation of the <see cref="ITypeContext"/>.
	/// </summary>
	[Serializable]
	public class DefaultTypeContext : ITypeContext
	{
		// The associated agent
		IAgent agent;

		/// <summary>
		/// A null agent is rejected at construction, so the register methods can use it without
		/// further checks.
		/// </summary>
		public DefaultTypeContext(IAgent agent)
		{
			if (agent == null)
				throw new ArgumentNullException("agent", "agent reference cannot be null");
			
			this.agent = agent;
		}
		
		#region ITypeContext members
		
		public void RegisterBehaviourTypes(params Type[] types)
		{
			if (types != null)
			{				
				for (int i = 0; i < types.Length; i++)
				{
					// IsSubclassOf excludes Behaviour itself and unrelated types, which are
					// skipped silently. A null array does nothing, but a null element throws here.
					// A type passed twice is added twice, because nothing checks for duplicates.
					if (types[i].IsSubclassOf(typeof(Behaviour.Behaviour)))
					{
						TypeDescriptor descriptor = new TypeDescriptor(types[i]);
						agent.BehaviourTypes.Add(descriptor);
					}
				}
			}
		}
		
		public void RegisterKnowledgeTypes(params Type[] types)
		{
			if (types != null)
			{
				for (int i = 0; i < types.Length; i++)
				{
					// Same filtering as for behaviours, tested against Knowledge.
					if (types[i].IsSubclassOf(typeof(Knowledge.Knowledge)))
					{
						TypeDescriptor descriptor = new TypeDescriptor(types[i]);
						agent.KnowledgeTypes.Add(descriptor);
					}
				}
			}
		}

		#endregion
	}
}
