// Stand-in for the maker's logger: one line a call to standard output with time, level, type
// name and message.
using System;
using Torritix.TechHub.Sdk.ClientCoreExtensions;

namespace Torritix.TechHub.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Logger
    /// </summary>
    public interface ILogger
    {
        void Info(string message);
        void Error(string message);
    }
}

namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Hands out loggers named after a type
    /// </summary>
    public class LogManager : ILogger
    {
        private readonly string _typeName;

        private LogManager(Type type)
        {
            _typeName = type.Name;
        }

        public static ILogger GetLogger(Type type)
        {
            return new LogManager(type);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_typeName}: {message}");
        }
    }
}
