/*
 * Copies the embedded SpotService.exe into the service install folder and registers it, or only
 * unregisters it, by running InstallUtil.exe from the installer temp folder on that path. Install
 * and uninstall share one runner and differ only in the option string placed before the quoted
 * path. Each public method logs any failure with its stack trace and rethrows it, so the caller
 * sees the failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using InstallersCommonClasses;
using ServiceInstaller.Functions;

namespace ServiceInstaller.Helpers
{
    /// <summary>
    /// Registers and unregisters the service with the InstallUtil.exe that is unpacked into the
    /// installer temp folder.
    /// </summary>
    internal class SpotService
    {
        private static readonly string SPOTSERVICE_FILE_NAME = "SpotService.exe";

        private readonly EmbeddedFiles _embeddedFiles = new EmbeddedFiles("ServiceInstaller.Files", Program.Log);

        public void InstallService()
        {
            try
            {
                _embeddedFiles.CopyEmbeddedFile(SPOTSERVICE_FILE_NAME, Install.SERVICE_INSTALL_PATH);

                // An empty option gives InstallUtil just the quoted service path, which is its
                // install form.
                RunInstallUtil(string.Empty);
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("InstallService failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw;
            }
        }

        public void UninstallService()
        {
            try
            {
                // The trailing space in "/u " separates the option from the quoted path, and from
                // "failed" in the error message built below.
                RunInstallUtil("/u ");
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("UninstallService failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw;
            }
        }

        /// <summary>
        /// Throws when the service file is missing or the tool ends with a non-zero exit code.
        /// </summary>
        private void RunInstallUtil(string options)
        {
            string serviceFullPath = $@"{Install.SERVICE_INSTALL_PATH}\{SPOTSERVICE_FILE_NAME}";
            // A missing file fails here, before InstallUtil is started.
            if (!File.Exists(serviceFullPath))
                throw new FileNotFoundException("Service file not found", serviceFullPath);

            // Quoting the path keeps one that holds spaces as a single argument; with "/u " the
            // arguments read /u "<install path>\SpotService.exe".
            using (Process installUtil = Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(InstallerPaths.GetInstallerTempPath(), Install.INSTALLUTIL_FILE_NAME),
                Arguments = $@"{options}""{serviceFullPath}""",
                UseShellExecute = false,
                CreateNoWindow = true
            }))
            {
                // Waiting is needed before ExitCode can be read; any non-zero code, such as 1,
                // becomes an exception naming the option.
                installUtil.WaitForExit();
                if (installUtil.ExitCode != 0)
                    throw new Exception($"{Install.INSTALLUTIL_FILE_NAME} {options}failed with exit code {installUtil.ExitCode}");
            }
        }
    }
}
