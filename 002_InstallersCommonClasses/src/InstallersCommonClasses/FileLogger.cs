/*
 * Writes log text to a timestamped file beside the application and raises an event for every
 * message. Only messages flagged as errors reach the file. The stream stays open until Dispose
 * closes it and clears the event's subscribers.
 */
using System;
using System.IO;
using System.Text;

namespace InstallersCommonClasses
{
    internal class FileLogger : IDisposable, IFileLogger
    {
        public event EventHandler<string> LogMessageEvHandler;

        private readonly FileStream LogFile;
        private bool disposed = false;

        public FileLogger(string appNameLog)
        {
            LogFile = File.Create(GetLogFullPath(appNameLog,0));
        }

        /// <summary>
        /// Path.GetDirectoryName trims the trailing separator from BaseDirectory, which leaves the
        /// base directory itself. If a file with the same second-resolution name already exists, it
        /// retries with a numeric suffix: "Setup_&lt;time&gt;.txt" becomes
        /// "Setup_1_&lt;time&gt;.txt", then "Setup_2_&lt;time&gt;.txt".
        /// </summary>
        private string GetLogFullPath(string appNameLog, int iteration = 0)
        {
            var dir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

            string appNameIteration = iteration == 0 ? appNameLog : $"{appNameLog}_{iteration}";

            var logFullPath = $"{dir}\\{appNameIteration}_{DateTime.Now.ToString("ddMMyyhhmmss")}.txt";
            if (!File.Exists(logFullPath))
            {
                return logFullPath;
            }

            iteration++;
            return GetLogFullPath(appNameLog, iteration);            
        }

        public void WriteLog(string message, bool error)
        {
            // Failures from a subscriber or from the write are swallowed, so WriteLog does not
            // throw to its caller.
            try
            {
                LogMessageEvHandler?.Invoke(this, message);

                if (!error)
                    return;

                Byte[] messageBytes = new UTF8Encoding(true).GetBytes(message);
                LogFile.Write(messageBytes, 0, messageBytes.Length);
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
            if (disposed)
                return;

            if (disposing)
            {
                LogFile.Close();
                LogMessageEvHandler = null;
            }            

            disposed = true;
        }
    }
}
