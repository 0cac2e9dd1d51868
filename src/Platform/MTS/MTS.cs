/*
 * Agent that also serves as the platform's message transport gateway, passing registration,
 * sending, polling and removal of messages straight on to the platform's messaging module. Its
 * identifier is built from the platform's MTS name and description name. All calls except
 * Register, Deregister and DispatchMessage lock the instance, which is the same monitor the base
 * Agent locks for its event subscriptions.
 */
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.Modules;
using AgentService.Agent;
using AgentService.Agent.Runtime;
namespace AgentService.Platform.MTS
{
    public class MTS
        : Agent.Agent, IMTSGateway
    {
        IPlatform platform;

        public MTS(IPlatform platform)
        {
            this.platform = platform;
            // The platform must already expose its MTS name and description when this constructor
            // runs, since the AID is built from them here.
            aid = new AID(this.platform.mtsName, 
                          this.platform.Description.Name);

        }

        public bool Register(AID aid)
        {
            // Each agent gets its own queue in the messaging module; the module's result is
            // returned unchanged.
            return platform.Messaging.CreateAgentQueue(aid);
        }

        public bool Deregister(AID aid)
        {
            return platform.Messaging.RemoveAgentQueue(aid);
        }

        public bool HasMessages(AID aid)
        {
            bool success = false;
            lock (this)
            {
                success = platform.Messaging.HasMessages(aid);
            }
            return success;
        }

        public bool SendMessage(AgentMessage message)
        {
            bool success = false;
            // The lock makes sending a message from this gateway wait for any other locked
            // messaging call on the same instance to finish.
            lock (this)
            {
                success = platform.Messaging.SendMessage(message);
                if (!success)
                {
                    IModuleError merr = platform.Messaging.GetLastError();
                }
            }
            return success;
        }

        public AgentMessageCollection GetMessages(AID aid, MessageFilter filter, int max, bool bRemove)
        {

            // Returning from inside the lock still releases it; max and bRemove are passed to the
            // messaging module as they are.
            lock (this)
            {
                return platform.Messaging.GetMessages(aid, filter, max, bRemove);
            }
        }

        public AgentMessage GetMessage(AID aid, MessageFilter filter, bool bRemove)
        {

            lock (this)
            {
                return platform.Messaging.GetMessage(aid, filter, bRemove);
            }
        }

        public bool RemoveMessage(AID aid, AgentMessage message)
        {
            lock (this)
            {
                return platform.Messaging.RemoveMessage(aid, message);
            }
        }

        public void DispatchMessage(AgentMessage msg)
        {
        }


    }
}
