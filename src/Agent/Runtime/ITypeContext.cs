namespace AgentService.Agent.Runtime
{
	using System;

	/// <summary>
	/// Keeps record of
	/// knowledge and behaviour types.
	/// </summary>
	public interface ITypeContext
	{
		/// <summary>
		/// Registers behaviour types that inherit 
		/// from the behaviour class.
		/// </summary>
		/// <param name="type"></param>
		void RegisterBehaviourTypes(params Type[] type);
		
		/// <summary>
		/// Registers knowledge types that inherit 
		/// from the base knowledge class.
		/// </summary>
		/// <param name="type"></param>
		void RegisterKnowledgeTypes(params Type[] type);		
	}
}
