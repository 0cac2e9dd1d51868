using System;
using System.Collections;
using System.Runtime.Serialization;

namespace AgentService.Platform.Modules
{
	/// <summary>
	/// Describes a type of an agent assembly: its full name and the simple name of its assembly.
	/// Two descriptors of the same type are equal.
	/// </summary>
	[Serializable]
	[DataContract]
	public class TypeDescriptor
	{
		[DataMember] private string fullTypeName;
		[DataMember] private string assemblyName;

		/// <summary>
		/// Used for serialization. Both names stay null until the [DataMember] fields are filled.
		/// </summary>
		public TypeDescriptor()
		{
		}

		/// <summary>
		/// type must not be null. Only the simple assembly name is kept, so version and culture are
		/// lost.
		/// </summary>
		public TypeDescriptor(Type type)
		{
			fullTypeName = type.FullName;
			assemblyName = type.Assembly.GetName().Name;
		}

		/// <summary>
		/// The full name of the type
		/// </summary>
		public string FullTypeName { get { return fullTypeName; } }
		/// <summary>
		/// The simple name of the assembly holding the type
		/// </summary>
		public string AssemblyName { get { return assemblyName; } }

		/// <summary>
		/// Two descriptors are equal when both the full type name and the simple assembly name
		/// match. Subclasses compare equal to a base descriptor of the same type.
		/// </summary>
		public override bool Equals(object obj)
		{
			TypeDescriptor other = obj as TypeDescriptor;
			return other != null && other.fullTypeName == fullTypeName && other.assemblyName == assemblyName;
		}

		/// <summary>
		/// Hashes the type name alone. This is consistent with Equals because equal descriptors
		/// share that name. The ?? keeps a default-constructed descriptor hashable.
		/// </summary>
		public override int GetHashCode()
		{
			return (fullTypeName ?? "").GetHashCode();
		}

		public override string ToString()
		{
			return fullTypeName;
		}
	}

	/// <summary>
	/// Describes an agent template stored in the storage module
	/// </summary>
	[Serializable]
	public class AgentTemplateDescriptor : TypeDescriptor
	{
		public AgentTemplateDescriptor(Type type) : base(type) { }
	}

	/// <summary>
	/// Describes a behaviour stored in the storage module
	/// </summary>
	[Serializable]
	public class BehaviourDescriptor : TypeDescriptor
	{
		public BehaviourDescriptor(Type type) : base(type) { }
	}

	/// <summary>
	/// Describes a knowledge stored in the storage module
	/// </summary>
	[Serializable]
	public class KnowledgeDescriptor : TypeDescriptor
	{
		public KnowledgeDescriptor(Type type) : base(type) { }
	}

	/// <summary>
	/// Represents a collection of type descriptors
	/// </summary>
	[Serializable]
	public class TypeDescriptorCollection : CollectionBase
	{
		public void Add(TypeDescriptor descriptor) { List.Add(descriptor); }

		/// <summary>
		/// Goes through Equals, so a different descriptor instance for the same type counts as
		/// present.
		/// </summary>
		public bool Contains(TypeDescriptor descriptor) { return List.Contains(descriptor); }

		public void CopyTo(TypeDescriptor[] array, int index) { InnerList.CopyTo(array, index); }
	}
}
