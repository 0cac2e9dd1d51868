namespace AgentService.Agent.Runtime
{
    using System.ServiceModel;
    using System.Runtime.Remoting;
    
	using AgentService.Platform.AMS;
	
	/// <summary>
	/// WCF ServiceContract interface for the client of remote agents.
	/// </summary>
	[ServiceContract()]
	public interface IWhitePagesClient : IRuntimeBindable
	{
		/// <summary>
		/// A pattern search can return several descriptions; SearchExact returns a single one.
		/// </summary>
		[OperationContract]
		AgentDescription[] Search(string pattern);

		[OperationContract]
		AgentDescription SearchExact(string name);
	}
}
