/*
 * Knowledge error that keeps the identifier of the knowledge involved next to the message and
 * exposes it read-only.
 */
using System;
using AgentService.Generic;

namespace AgentService.Agent.Knowledge
{
	public class KnowledgeException : AgentServiceException
	{
		private string knowId;

		public String KnowledgeIdentifier
		{
			get { return knowId; }
		}

		public KnowledgeException(string knowId, string message) : base (message)
		{
			this.knowId = knowId;
		}
	}
}
