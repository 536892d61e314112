/*
 * Handles the installer's startup: it picks uninstall when the arguments hold "uninstall" and
 * install otherwise, runs the chosen flow, and shuts the application down with the flow's exit
 * code. Install reads /silent, /nolaunch and /kiosk; silent mode takes the settings file from the
 * current folder instead of a file picker and shows no window. An uninstaller started from the
 * service folder copies itself to the installer temp folder, starts that copy and ends with 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using InstallersCommonClasses;
using SpotUWPLauncher;

namespace SpotUWPInstaller
{
    /// <summary>
    /// Installs by default; with "uninstall", as the uninstall entry starts it, uninstalls. The
    /// flow's result is the exit code.
    /// </summary>
    public partial class App : Application
    {
        private const string SilentArgument = "/silent";
        private const string KioskArgument = "/kiosk";
        private const string NoLaunchArgument = "/nolaunch";

        public static string PackageVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static bool KioskMode { get; private set; }

        /// <summary>
        /// Shutdown runs only after the awaited flow ends; an exception from the flow is not caught
        /// here.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // Uninstall wins when both kinds of argument are given.
            int exitCode = e.Args.Contains(Commands.Uninstall) ? await Uninstall() : await Install(e.Args);

            Shutdown(exitCode);
        }

        private Task<int> Install(string[] args)
        {
            bool silent = args.Contains(SilentArgument);
            bool launchOnSuccess = !args.Contains(NoLaunchArgument);
            KioskMode = args.Contains(KioskArgument);

            var importSettings = new ImportSettings();
            string settingsFilePath = silent ? importSettings.GetSettingsFileInCurrentFolder() : importSettings.SelectFromFilePicker();

            InstallProcess installProcess = FileUtils.InstallProcess;
            return Run(installProcess, silent, () => installProcess.Install(launchOnSuccess, settingsFilePath, silent));
        }

        /// <summary>
        /// The service installer deletes the service folder, so an uninstaller started from there
        /// hands over to a copy of itself in the installer temp folder.
        /// </summary>
        private Task<int> Uninstall()
        {
            string installerPath = Assembly.GetExecutingAssembly().Location;
            if (string.Equals(Path.GetDirectoryName(installerPath), BaseProcess.SERVICE_INSTALL_PATH, StringComparison.OrdinalIgnoreCase))
            {
                string installerCopyPath = Path.Combine(InstallerPaths.GetInstallerTempPath(), Path.GetFileName(installerPath));
                FileUtils.CopyInstaller(installerCopyPath);
                // The copy sits outside the service folder, so it takes the branch below instead
                // of handing over again.
                Process.Start(installerCopyPath, Commands.Uninstall);
                // The copy's result is not awaited; this instance reports 0 as soon as the copy is
                // started.
                return Task.FromResult(0);
            }

            var uninstallProcess = new UninstallProcess();
            // Uninstall always passes silent as false, so its window is always shown.
            return Run(uninstallProcess, false, uninstallProcess.Uninstall);
        }

        private async Task<int> Run(BaseProcess process, bool silent, Func<Task<int>> flow)
        {
            MainWindow mainWindow = null;
            if (!silent)
            {
                mainWindow = new MainWindow(process);
                mainWindow.Show();
            }

            int exitCode = await flow();

            // In silent mode no window exists, hence the null check.
            mainWindow?.Close();
            return exitCode;
        }
    }
}
