/*
 * Describes one agent by its full and platform names, a template type descriptor, arrays of
 * knowledge and behaviour descriptors, and an integer ticket. These can be supplied by the full
 * constructor or restored from .NET runtime serialization, which reads and writes the same six
 * named entries. Apart from Ticket, every value is read-only after construction.
 */
namespace AgentService.Agent
{
	using System;
	using System.Runtime.Serialization;

	using AgentService.Platform.AMS;
	using AgentService.Platform.Modules;

	[Serializable]
	public class AgentProfile : ISerializable
	{
		private string agentFullName;
		private string platformName;

		/// <summary>
		/// Neither the parameterless nor the full constructor assigns the ticket, so it stays 0
		/// until the Ticket setter or deserialization sets it.
		/// </summary>
		private int ticket;

		private TypeDescriptor agentTemplateDescriptor;
		private TypeDescriptor[] knowledgeDescriptors;
		private TypeDescriptor[] behaviourDescriptors;

		public string AgentFullName { get { return agentFullName; } }
		/// <summary>
		/// Returns the text before the first '@': "alice@home" gives "alice", and a name with no
		/// '@' is returned whole. A null full name, as the parameterless constructor leaves it,
		/// makes Split throw.
		/// </summary>
		public string AgentSimpleName
		{
			get
			{
				string[] tokens = this.agentFullName.Split(new char[] { '@' });
				return tokens[0];
			}
		}
		public string PlatformName { get { return platformName; } }

		public TypeDescriptor AgentTemplateDescriptor { get { return agentTemplateDescriptor; } }
		public TypeDescriptor[] KnowledgeDescriptors { get { return knowledgeDescriptors; } }
		public TypeDescriptor[] BehaviourDescriptors { get { return behaviourDescriptors; } }

		public int Ticket
		{
			get { return this.ticket; }
			set { this.ticket = value; }
		}
		
		/// <summary>
		/// Only the template descriptor is created; the names and both descriptor arrays stay null.
		/// </summary>
		public AgentProfile()
		{
			this.agentTemplateDescriptor = new TypeDescriptor();
			this.behaviourDescriptors = null;
			this.knowledgeDescriptors = null;
		}

		public AgentProfile(TypeDescriptor[] behaviourTypes, TypeDescriptor[] knowledgeTypes, TypeDescriptor agentTemplateType, string agentFullName, string platformName)
		{
			this.behaviourDescriptors = behaviourTypes;
			this.knowledgeDescriptors = knowledgeTypes;
			this.agentTemplateDescriptor = agentTemplateType;
			this.agentFullName = agentFullName;
			this.platformName = platformName;
		}

		#region SERIALIZATION

		/// <summary>
		/// Reads back exactly the keys GetObjectData writes, so a key renamed on only one side
		/// stops round-tripping for that field.
		/// </summary>
		public AgentProfile(SerializationInfo info, StreamingContext context)
		{
			this.agentFullName = (string)info.GetValue("agentFullName", typeof(string));
			this.platformName = (string)info.GetValue("platformName", typeof(string));
			this.agentTemplateDescriptor = (TypeDescriptor)info.GetValue("agentTemplateDescriptor", typeof(TypeDescriptor));
			this.behaviourDescriptors = (TypeDescriptor[])info.GetValue("behaviourDescriptors", typeof(TypeDescriptor[]));
			this.knowledgeDescriptors = (TypeDescriptor[])info.GetValue("knowledgeDescriptors", typeof(TypeDescriptor[]));
			this.ticket = (int)info.GetValue("ticket", typeof(int));
		}
		
		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue("agentFullName", this.agentFullName);
			info.AddValue("platformName", this.platformName);
			info.AddValue("agentTemplateDescriptor", this.agentTemplateDescriptor);
			info.AddValue("behaviourDescriptors", this.behaviourDescriptors);
			info.AddValue("knowledgeDescriptors", this.knowledgeDescriptors);
			info.AddValue("ticket", this.ticket);
		}

		#endregion
	}
}
