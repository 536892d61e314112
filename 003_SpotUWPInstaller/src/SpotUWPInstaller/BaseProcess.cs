using System;
using System.Diagnostics;
using System.IO;
using InstallersCommonClasses;

namespace SpotUWPInstaller
{
    /// <summary>
    /// What the install and uninstall flows share: the two embedded sub-installers, which run from
    /// the installer temp folder, the log and the progress they report.
    /// </summary>
    public class BaseProcess
    {
        public static readonly string SERVICE_INSTALL_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\DisplayNoteTechnologies\Launcher";
        public static readonly string SERVICE_INSTALLER_FILE_NAME = "ServiceInstaller.exe";
        public static readonly string PACKAGE_INSTALLER_FILE_NAME = "PackageInstaller.exe";
        public static readonly string APP_NAME = PackageUtils.APP_NAME;
        public static readonly string AppNameLog = "LaunchControlInstaller";

        /// <summary>
        /// Writes no line breaks of its own.
        /// </summary>
        internal static readonly FileLogger Logger = new FileLogger(AppNameLog);

        public event EventHandler<int> ProgressChanged;

        private readonly IProcessExFactory _processExFactory = new ProcessExFactory();
        private readonly EmbeddedFiles _embeddedFiles = new EmbeddedFiles("SpotUWPInstaller.Files", new Logs(Logger));

        public void WriteLog(string message, bool error)
        {
            Logger.WriteLog(message + Environment.NewLine, error);
        }

        protected void OnProgressChanged(int percentage)
        {
            ProgressChanged?.Invoke(this, percentage);
        }

        public void CopyEmbeddedFiles()
        {
            _embeddedFiles.CopyEmbeddedFile(SERVICE_INSTALLER_FILE_NAME);
            _embeddedFiles.CopyEmbeddedFile(PACKAGE_INSTALLER_FILE_NAME);
        }

        public void RemoveEmbeddedFiles()
        {
            _embeddedFiles.RemoveEmbeddedFile(SERVICE_INSTALLER_FILE_NAME);
            _embeddedFiles.RemoveEmbeddedFile(PACKAGE_INSTALLER_FILE_NAME);
        }

        /// <summary>
        /// Runs a sub-installer from the installer temp folder with no window and waits for it.
        /// With readOutput, what it prints goes into the log.
        /// </summary>
        public int LaunchSubprocess(string fileName, string arguments, bool readOutput)
        {
            IProcessEx process = _processExFactory.Create();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(InstallerPaths.GetInstallerTempPath(), fileName),
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = readOutput
            };
            process.Start();

            if (readOutput)
            {
                string output = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrEmpty(output))
                    WriteLog(output, true);
            }

            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
