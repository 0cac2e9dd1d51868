using System;
using System.Linq;

using AgentService.Agent;
using AgentService.Platform.AMS;

namespace AgentService.Agent
{
	/// <summary>
	/// An attribute that describes the required list of knowledge
	/// that a class of agents requires.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class KnowledgeAttribute : Attribute
	{
		protected Type[] types;
		
		#region Publics
		
		/// <summary>
		/// Return a reference to the knowledge list
		/// </summary>
		public Type[] Types
		{
			get { return this.types; }
		}
		#endregion
		
		public KnowledgeAttribute(params Type[] types)
		{
			this.types = types;
		}
		
		/// <summary>
		/// Equal only when both hold the same types in the same order. A null types array makes
		/// SequenceEqual throw.
		/// </summary>
		public override bool Equals(object obj)
		{
			KnowledgeAttribute comp = obj as KnowledgeAttribute;
			if (comp == null)
			{
				return false;
			}
			else
				return comp.types.SequenceEqual(this.types);
		}
		
		/// <summary>
		/// Equal type lists give equal hashes. The product ignores order, wraps on overflow, and
		/// becomes 0 if any name hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 1;
			foreach(Type type in this.types)
				hash *= type.ToString().GetHashCode();
			return hash;
		}
	}
	
	/// <summary>
	/// An attribute that describes the required list of knowledge
	/// that a class of agents requires.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class AgentKnowledgesAttribute : Attribute
	{
		protected Type[] types;
		public Type[] Types
		{
			get { return this.types; }
		}
		
		public AgentKnowledgesAttribute(params Type[] types)
		{
			this.types = types;
		}
		
		/// <summary>
		/// Same equality rule as KnowledgeAttribute: same types, same order.
		/// </summary>
		public override bool Equals(object obj)
		{
			AgentKnowledgesAttribute comp = obj as AgentKnowledgesAttribute;
			if (comp == null)
				return false;
			else
				return comp.types.SequenceEqual(this.types);
		}
		
		/// <summary>
		/// Same multiplicative hash as KnowledgeAttribute.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 1;
			foreach(Type type in this.types)
				hash *= type.ToString().GetHashCode();
			return hash;
		}
	}
	
	/// <summary>
	/// An attribute that describes the required list of behaviours
	/// that a class of agents requires.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class AgentBehavioursAttribute : Attribute
	{
		protected Type[] types;
		public Type[] Types
		{
			get { return this.types; }
		}
		
		public AgentBehavioursAttribute(params Type[] types)
		{
			this.types = types;
		}
		
		/// <summary>
		/// Same equality and hash rules as KnowledgeAttribute.
		/// </summary>
		public override bool Equals(object obj)
		{
			AgentBehavioursAttribute comp = obj as AgentBehavioursAttribute;
			if (comp == null)
				return false;
			else
				return comp.types.SequenceEqual(this.types);
		}
		
		public override int GetHashCode()
		{
			int hash = 1;
			foreach(Type type in this.types)
				hash *= type.ToString().GetHashCode();
			return hash;
		}
	}
}
