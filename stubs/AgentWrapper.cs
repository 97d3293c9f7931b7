// Stand-in for the maker's agent wrapper: it asks the framework stand-in whether it started.
using Torritix.Client.Framework.Agent;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Wrapper around the agent framework
    /// </summary>
    public interface IAgentWrapper
    {
        bool IsStarted(Agent agent);
    }
}

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    /// <summary>
    /// Agent wrapper that asks the agent
    /// </summary>
    public class AgentWrapper : AgentContracts.IAgentWrapper
    {
        public bool IsStarted(Agent agent)
        {
            return agent.IsStarted;
        }
    }
}
