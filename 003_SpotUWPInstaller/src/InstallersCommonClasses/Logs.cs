using System;

namespace InstallersCommonClasses
{
    /// <summary>
    /// Log class which can handle the writing of text to a log file
    /// </summary>
    internal class Logs
    {
        /// <summary>
        /// Static, so every Logs instance shares one logger.
        /// </summary>
        static IFileLogger _logger;
        private const string AppNameLog = "LaunchControlInstaller";

        /// <summary>
        /// Initialise an instance of Logs.
        /// A log file will be created with the provided name.
        /// </summary>
        /// <param name="logNameSuffix">Name to use when creating the log file</param>
        public Logs(string logNameSuffix)
        {
            // Only the first such construction creates the file; later suffixes are ignored and
            // the existing file is reused.
            if (_logger == null)
            {
                _logger = new FileLogger(AppNameLog + "_" + logNameSuffix);
            }
        }

        /// <summary>
        /// Replaces the shared logger for every Logs instance.
        /// </summary>
        public Logs(IFileLogger logger)
        {
            _logger = logger;
        }


        /// <summary>
        /// Write a message to a log file
        /// </summary>
        /// <param name="message">Message to be written to the log</param>
        /// <param name="error">True if the message is an error, otherwise false</param>
        public void WriteLog(string message, bool error)
        {
            // A newline is appended so each message ends its own line in the file.
            _logger.WriteLog(message + Environment.NewLine, error);
        }
    }
}
