// Stand-in for the maker's unified agent configuration: only the properties that the sub agent sets.
using System;
using System.Collections.Generic;

namespace Torritix.UnifiedAgent.Common
{
    /// <summary>
    /// Configuration handed to the agent framework
    /// </summary>
    public class UnifiedAgentConfig
    {
        public UnifiedAgentConfig(Guid uniqueAgentGuid, Guid userProcessMutexGuid)
        {
        }

        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string ServiceName { get; set; }
        public string[] PluginWildcards { get; set; }
        public bool AllowUnelevatedExecution { get; set; }
        public List<Guid> PluginsToPublish { get; set; }
        public string LogPrefixName { get; set; }
        public byte[][] ValidCertificateHashes { get; set; }
    }
}
