using System.Threading.Tasks;
namespace Torritix.SupportAssist.Client.Agent.HardwareDiags
{
    /// <summary>
    /// Interface for Hardware Diagnostics Sub Agent
    /// </summary>
    public interface IHardwareDiagnosticsSubAgent
    {
        /// <summary>
        /// Indicate the agent has staretd or not
        /// </summary>
        bool IsAgentStarted { get; set; }

        /// <summary>
        /// Start the agent
        /// </summary>
        void StartAgent();

        /// <summary>
        /// Exit hardware diagnostics sub agent service 
        /// </summary>
        Task SignalAgentToCloseAsync();

        /// <summary>
        /// Dispose hardware diagnostics agent
        /// </summary>
        void DisposeAgent();
    }
}
