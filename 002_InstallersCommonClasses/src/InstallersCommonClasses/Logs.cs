/*
 * Adds a newline to each message and forwards it to a static logger shared by all instances.
 */
using System;

namespace InstallersCommonClasses
{
    internal class Logs
    {
        private const string AppNameLog = "LaunchControlInstaller";
        private static IFileLogger _logger;

        public Logs(string logNameSuffix)
        {
            // Only the first instance creates a log file and later ones reuse it, while the
            // IFileLogger constructor replaces the shared logger for every instance.
            if (_logger == null)
            {
                _logger = new FileLogger($"{AppNameLog}_{logNameSuffix}");
            }
        }

        public Logs(IFileLogger logger)
        {
            _logger = logger;
        }

        public void WriteLog(string message, bool error)
        {
            _logger.WriteLog($"{message}{Environment.NewLine}", error);
        }
    }
}
