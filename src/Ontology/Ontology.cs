using System;
using System.Runtime.Serialization;

namespace AgentService.Ontology
{
	/// <summary>
	/// The base of the ontologies that conversations follow. Each ontology exposes its
	/// single instance through a static property named Instance.
	/// </summary>
	public abstract class Ontology
	{
	}

	/// <summary>
	/// Names the ontology of a conversation in its messages; "native" for a plain conversation
	/// </summary>
	[Serializable]
	[DataContract]
	public class OntologyTypeDescriptor
	{
		/// <summary>
		/// The name of a plain conversation's ontology
		/// </summary>
		public static readonly string Native = "native";

		[DataMember] private string name = Native;
		[DataMember] private string fullTypeName;

		/// <summary>
		/// Describes the native ontology
		/// </summary>
		public OntologyTypeDescriptor()
		{
		}
		/// <summary>
		/// Describes the given ontology
		/// </summary>
		public OntologyTypeDescriptor(Ontology ontology)
		{
			name = ontology.GetType().Name;
			fullTypeName = ontology.GetType().FullName;
		}

		public string Name { get { return name; } }
		public string FullTypeName { get { return fullTypeName; } }
	}
}
