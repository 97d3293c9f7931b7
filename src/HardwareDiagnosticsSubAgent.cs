/*
 * Hosts a framework agent built from a fixed configuration and blocks the starting thread until a
 * shutdown signal arrives. The constructor builds the config and agent, and registers a handler
 * for the "DisposeHardwareAgent" event. StartAgent starts the agent, spins until the wrapper
 * reports it started, then waits on an auto-reset event. SignalAgentToCloseAsync and the event
 * handler set that event from a pool thread, which releases the waiting thread to stop and dispose
 * the agent. One lock orders the event's disposal against those Set calls and against
 * DisposeAgent, and null checks under it make late signals do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.TechHub.Sdk.ClientCoreExtensions;
using Torritix.UnifiedAgent.Common;

namespace Torritix.SupportAssist.Client.Agent.HardwareDiags
{
    /// <summary>
    /// Class for Hardware Diagnostics Sub Agent
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HardwareDiagnosticsSubAgent : IHardwareDiagnosticsSubAgent
    {
        private static readonly Guid UniqueAgentGuid =
           new Guid("{58821586-DA81-4804-8E72-F31E88AC311E}");
        private static readonly Guid UserProcessMutexGuid = new Guid("{a79debe1-fafc-41b6-a162-afd763538c0e}");
        private Torritix.Client.Framework.Agent.Agent _agent { get; set; }
        private IAgentWrapper _agentWrapper { get; set; }
        /// <summary>
        /// Created unsignalled so WaitForSignal blocks until the first Set; it is set to null once
        /// disposed, and every Set caller checks for that null under the lock.
        /// </summary>
        private AutoResetEvent _hwDiagsAgentAutoResetEvent = new AutoResetEvent(false);
        private readonly object _shutdownLock = new object();
        private static ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagnosticsSubAgent));
        private const string ProductName = "SupportAssistHardwareDiagnosticsSubAgent";
        private const string ServiceName = "SupportAssistHardwareDiagnosticsSubAgent";

        /// <summary>
        /// HardwareDiagnosticsSubAgent constructor
        /// </summary>
        public HardwareDiagnosticsSubAgent()
        {
            UnifiedAgentConfig agentConfig = GetHardwareDiagsSubAgentConfig();
            _agent = new Torritix.Client.Framework.Agent.Agent(agentConfig);

            // In a freshly constructed instance this field is always null, so a new wrapper is
            // always created here.
            if (_agentWrapper == null)
            {
                _agentWrapper = new AgentWrapper();
            }
            // The handler only signals the waiting thread; stopping and disposing happen in
            // WaitForSignal.
            _agent.RegisterForEvent("DisposeHardwareAgent", DisposeHardwareDiagsAgent);
        }

        /// <summary>
        /// Creates hardware diagnostics sub agent using AgentConfig
        /// </summary>
        /// <returns>Agent config</returns>
        private static UnifiedAgentConfig GetHardwareDiagsSubAgentConfig()
        {
            Assembly subAgentExecutable = Assembly.GetExecutingAssembly();
            // Only entries 0 and 1 are read below, so this array must hold at least two entries or
            // indexing throws.
            byte[][] existingAllowedHashes = PluginsInformation.CertificateHash;
            byte[] thumbPrintToValidate0 = new byte[]
            {
                137, 176, 237, 13, 83, 28, 197, 175, 16, 79, 169, 173, 221, 142, 190, 145, 187, 30, 119, 184
            };
            byte[] thumbPrintToValidate1 = new byte[]
            {
                237, 35, 234, 30, 43, 29, 113, 226, 30, 146, 29, 151, 222, 142, 165, 203, 86, 78, 14, 192
            };
            // The first two existing hashes plus the two local thumbprints make up the accepted
            // set passed as ValidCertificateHashes.
            var allHashes = new[]
            {
                existingAllowedHashes[0],
                existingAllowedHashes[1],
                thumbPrintToValidate0,
                thumbPrintToValidate1
            };

            return new UnifiedAgentConfig(UniqueAgentGuid, UserProcessMutexGuid)
            {
                ProductName = ProductName,
                ProductVersion = FileVersionInfo.GetVersionInfo(subAgentExecutable.Location).FileVersion,
                ServiceName = ServiceName,
                PluginWildcards = new string[]{
                    "Torritix.Client.Framework.Plugin.*dll",
                    "Torritix.UnifiedAgent.*.dll",
                    "Torritix.TechHub.Instrumentation.Sdk.dll",
                    "Torritix.TechHub.Diagnostics.Sdk.dll",
                    "Torritix.SupportAssist.Client.Plugin.HardwareDiags.dll" },
                AllowUnelevatedExecution = true,
                PluginsToPublish = new List<Guid> { new Guid("{6AA494DC-D9D7-431C-9C1B-E762738B50B1}") },
                LogPrefixName = "HardwareDiagnostics",
                ValidCertificateHashes = allHashes

            };
        }

        /// <summary>
        /// Starts hardware  diagnostics sub agent service
        /// </summary>
        public void StartAgent()
        {
            // Start may return before the agent reports started, so the loop yields repeatedly
            // until IsStarted is true, with no timeout.
            _agent.Start();

            while (!_agentWrapper.IsStarted(_agent))
            {
                Thread.Yield();
            }
            IsAgentStarted = true;

            // Returns without waiting if DisposeAgent has cleared the agent in the meantime.
            if (_agent == null)
                return;

            WaitForSignal();
        }

        /// <summary>
        /// Wait for signal event to stop agent
        /// </summary>
        private void WaitForSignal()
        {
            Logger.Info("SupportAssist hardware diagnostics sub agent started, waiting for signal to exit");
            // WaitOne has no timeout, so the thread that called StartAgent stays here until one of
            // the Set calls arrives.
            bool signalStatus = _hwDiagsAgentAutoResetEvent.WaitOne();

            Logger.Info($"Exiting hardware diagnostics sub agent. signal status:{signalStatus}");

            // Disposing and nulling under the lock means a concurrent Set sees either the live
            // event or null, never a disposed handle.
            lock (_shutdownLock)
            {
                _hwDiagsAgentAutoResetEvent.Dispose();
                _hwDiagsAgentAutoResetEvent = null;

                if (_agent != null)
                {
                    _agent.Stop();
                    _agent.Dispose();
                }
                // Cleared together with _agent so the started flag and the agent reference change
                // as one step under the lock.
                IsAgentStarted = false;
                _agent = null;
            }
        }

        /// <summary>
        /// Exit hardware diagnostics sub agent service 
        /// </summary>
        public Task SignalAgentToCloseAsync()
        {
            // The Set runs on a pool thread; the returned task completes once the Set is done, or
            // at once if the event is already gone.
            return Task.Run(() =>
              {
                  lock (_shutdownLock)
                  {
                      if (_hwDiagsAgentAutoResetEvent != null)
                      {
                          _hwDiagsAgentAutoResetEvent.Set();

                      }
                  }
              });
        }
        /// <summary>
        /// Dispose agent
        /// </summary>
        public void DisposeAgent()
        {
            // The returned task is not awaited, so the signal may land before or after the stop
            // below; WaitForSignal's null check on _agent allows either order.
            SignalAgentToCloseAsync();
            lock (_shutdownLock)
            {
                _agent?.StopThread();
                _agent?.Dispose();
                _agent = null;
            }
        }
        /// <summary>
        /// Get value to indiacte is the agent started or not 
        /// </summary>
        public bool IsAgentStarted { get; set; }

        /// <summary>
        /// Dispose hardware diagnostics agent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisposeHardwareDiagsAgent(object sender, EventManagerArgs e)
        {
            Logger.Info("Hardware diagnostics agent disposed");
            // Signals the same way as SignalAgentToCloseAsync, and this task is not awaited
            // either.
            Task.Run(() =>
              {
                  lock (_shutdownLock)
                  {
                      if (_hwDiagsAgentAutoResetEvent != null)
                      {
                          _hwDiagsAgentAutoResetEvent.Set();

                      }
                  }
              });

        }
    }

}
