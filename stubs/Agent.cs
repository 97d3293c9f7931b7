// Stand-in for the maker's agent framework, a host program that can't be had. It loads no
// plugins and checks no certificates: it reports the config it was given, counts as started and
// raises the events whose names arrive on standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// Agent framework stand-in
    /// </summary>
    public class Agent
    {
        private readonly UnifiedAgentConfig _config;
        private readonly ConcurrentDictionary<string, EventHandler<EventManagerArgs>> _handlers = new();
        private volatile bool _threadRunning;

        public Agent(UnifiedAgentConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// True from the framework thread's start until Stop
        /// </summary>
        public bool IsStarted { get; private set; }

        public void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            _handlers.AddOrUpdate(eventName, handler, (_, existing) => existing + handler);
        }

        /// <summary>
        /// Returns at once; the framework thread does the start
        /// </summary>
        public void Start()
        {
            _threadRunning = true;
            new Thread(RunFramework) { IsBackground = true }.Start();
        }

        private void RunFramework()
        {
            Console.WriteLine($"Framework started: {_config.ProductName} {_config.ProductVersion} ({_config.ServiceName}), " +
                $"{_config.PluginWildcards.Length} plugin wildcards, {_config.ValidCertificateHashes.Length} certificate hashes");
            IsStarted = true;

            string eventName;
            while (_threadRunning && (eventName = Console.ReadLine()) != null)
            {
                if (_handlers.TryGetValue(eventName, out var handler))
                {
                    handler(this, new EventManagerArgs());
                }
            }
        }

        public void Stop()
        {
            IsStarted = false;
        }

        public void StopThread()
        {
            _threadRunning = false;
        }

        public void Dispose()
        {
            _handlers.Clear();
        }
    }
}
