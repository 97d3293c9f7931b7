// Stand-in for the maker's framework common types. The shared hash list trusts no real
// certificate: its two SHA-1-sized entries are all zeros.
using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Arguments of a framework event
    /// </summary>
    public class EventManagerArgs : EventArgs
    {
    }

    /// <summary>
    /// Framework's shared plugin information
    /// </summary>
    public static class PluginsInformation
    {
        public static byte[][] CertificateHash { get; } = { new byte[20], new byte[20] };
    }
}
