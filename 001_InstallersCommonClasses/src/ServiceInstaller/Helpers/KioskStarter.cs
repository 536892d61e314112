/*
 * Puts the embedded KioskStarter.exe into the service install folder, but only after every running
 * KioskStarter process has been ended and a fresh listing finds none, so the copy does not meet a
 * file in use. A failure in either step is logged with its stack trace and rethrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using InstallersCommonClasses;
using ServiceInstaller.Functions;

namespace ServiceInstaller.Helpers
{
    internal class KioskStarter
    {
        private static readonly string KIOSKSTARTER_FILE_NAME = "KioskStarter.exe";
        /// <summary>
        /// GetProcessesByName matches a process name without its .exe extension, so this differs
        /// from the file name above.
        /// </summary>
        private static readonly string KIOSKSTARTER_PROCESS_NAME = "KioskStarter";

        private readonly EmbeddedFiles _embeddedFiles = new EmbeddedFiles("ServiceInstaller.Files", Program.Log);

        /// <summary>
        /// A running kiosk starter is stopped first so that its file can be replaced.
        /// </summary>
        public async Task InstallKioskStarter()
        {
            try
            {
                await ForceToKillKioskStarter();

                _embeddedFiles.CopyEmbeddedFile(KIOSKSTARTER_FILE_NAME, Install.SERVICE_INSTALL_PATH);
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("InstallKioskStarter failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw;
            }
        }

        /// <summary>
        /// Retries every second until no kiosk starter process remains.
        /// </summary>
        private async Task ForceToKillKioskStarter()
        {
            bool tryToKillKioskStarter;

            do
            {
                foreach (Process process in Process.GetProcessesByName(KIOSKSTARTER_PROCESS_NAME))
                {
                    // Kill can throw when the process has already exited or cannot be ended; the
                    // error is ignored, and the fresh listing below decides whether another round
                    // is needed.
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception) { }
                }

                // The loop has no limit on rounds: it ends only when a listing taken after the
                // kills is empty.
                tryToKillKioskStarter = Process.GetProcessesByName(KIOSKSTARTER_PROCESS_NAME).Length > 0;
                if (tryToKillKioskStarter)
                    await Task.Delay(1000);
            } while (tryToKillKioskStarter);
        }
    }
}
