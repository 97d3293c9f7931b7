// Stand-in for the maker's utilities: the single-instance mutex.
using System.Threading;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// System utilities
    /// </summary>
    public static class SystemUtility
    {
        private static Mutex _instanceMutex;

        /// <summary>
        /// Takes the named system mutex; false when another process holds it
        /// </summary>
        public static bool IsFirstInstance(string name)
        {
            _instanceMutex = new Mutex(false, name);
            try
            {
                return _instanceMutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // The previous holder ended without releasing it; this process owns it now.
                return true;
            }
        }

        public static void ReleaseMutex()
        {
            _instanceMutex.ReleaseMutex();
        }
    }
}
