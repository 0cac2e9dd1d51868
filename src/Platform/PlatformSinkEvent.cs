/*
 * Base for sink events, carrying one success flag that defaults to false.
 */
namespace AgentService.Platform
{
    public class PlatformSinkEvent
    {
        private bool result;

        public bool Result
        {
            get { return result; }
            set { result = value; }
        }
    }
}
