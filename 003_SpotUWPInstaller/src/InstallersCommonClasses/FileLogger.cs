/*
 * Writes error messages to a new log file beside the running executable and raises an event for
 * every message, error or not. The file is created once in the constructor and stays open until
 * Dispose. Dispose closes it and drops all event subscribers. GetLogFullPath picks a name that
 * does not exist yet by adding an increasing counter.
 */
using System;
using System.IO;
using System.Text;

namespace InstallersCommonClasses
{
    /// <summary>
    /// InstallerLog custom class to log exceptions
    /// </summary>
    internal class FileLogger : IDisposable, IFileLogger
    {
        private readonly FileStream LogFile;
        private bool disposed;

        public event EventHandler<string> LogMessageEvHandler;

        public FileLogger(string appNameLog)
        {
            LogFile = File.Create(GetLogFullPath(appNameLog));
        }

        private string GetLogFullPath(string appNameLog, int iteration = 0)
        {
            string installerDirectory = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            // The name is the base name, an optional _n counter, then the current day, month,
            // year, hour, minute and second.
            var logNameSuffix = iteration == 0 ? appNameLog : $"{appNameLog}_{iteration}";
            string path = installerDirectory + "\\" + logNameSuffix + "_" + DateTime.Now.ToString("ddMMyyhhmmss") + ".txt";
            // If a file with this name already exists, the method recurses with the next counter
            // until a free name is found.
            if (!File.Exists(path)) return path;

            iteration++;
            return GetLogFullPath(appNameLog, iteration);
        }

        /// <summary>
        /// WriteLog
        /// </summary>
        public void WriteLog(string message, bool error)
        {
            try
            {
                LogMessageEvHandler?.Invoke(this, message);
                // Non-error messages reach only the event subscribers and are never written to the
                // file.
                if (!error) { return; }
                // Any exception from a handler or from the write is swallowed, so logging does not
                // throw to the caller.
                byte[] info = new UTF8Encoding(true).GetBytes(message);
                LogFile.Write(info, 0, info.Length);
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // After the first call, further Dispose calls do nothing.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                LogFile.Close();
                LogMessageEvHandler = null;
            }

            disposed = true;
        }
    }
}
