using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.TechHub.Sdk.ClientCoreExtensions;

namespace Torritix.SupportAssist.Client.Agent.HardwareDiags
{
    [SupportedOSPlatform("windows")]
    public static class Program
    {
        /// <summary>
        /// Torritix agent 
        /// </summary>
        private static IHardwareDiagnosticsSubAgent _hardwareDiagsAgent { get; set; }

        private static ILogger Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Entry point for Hardware Diagnostics Sub Agent
        /// </summary>
        /// <param name="args">Arguments</param>
        static void Main(string[] args)
        {
            // The mutex is named after the assembly GUID attribute, so a second copy exits without
            // starting anything. The first GUID attribute is assumed to exist.
            if (SystemUtility.IsFirstInstance(((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value))
            {
                InitializeAgent();
                StartAgentService();
                // Reached once StartAgent returns after shutdown, or after its exception was
                // logged, so the next instance can start.
                SystemUtility.ReleaseMutex();
            }
        }
        /// <summary>
        /// Initializes new instance of Hardware Diagnostics Sub Agent
        /// </summary>
        private static void InitializeAgent()
        {
            if (_hardwareDiagsAgent == null)
            {
                _hardwareDiagsAgent = new HardwareDiagnosticsSubAgent();
            }
           
        }
        /// <summary>
        /// Starts Hardware Diagnostics Sub Agent service
        /// </summary>
        private static void StartAgentService()
        {
            try
            {
                // Hooked before StartAgent so that any unhandled exception during start or wait
                // still disposes the agent.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                _hardwareDiagsAgent.StartAgent();
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace. Main then goes on to release
                // the mutex.
                Logger.Error("Error occurred while running Hardware Diagnostics Sub Agent process. " + ex.Message);
            }
        }

        /// <summary>
        /// Perform Agent disposal stuffs for unhandle exceptions.
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This handler may run after normal shutdown cleared the agent, so the null check is
            // needed.
            if (_hardwareDiagsAgent != null)
            {
                _hardwareDiagsAgent.DisposeAgent();
            }

            // Cleared so that a second unhandled exception does not dispose the same agent again.
            _hardwareDiagsAgent = null;

            Logger.Error("HardwareDiagnostics sub agent exited");
        }
    }
}
