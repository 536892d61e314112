/*
 * Installs and removes the app package with the Windows PackageManager and reads its installed
 * version. Install and uninstall both kill any running launcher process and start the deployment.
 * Each then blocks the thread on a ManualResetEvent until the operation's Completed handler fires,
 * and maps the final status to a log entry or an exception. Install deploys the bundle and
 * dependency files that Install extracted to the installer temp folder. After a deployment that
 * doesn't fail, it removes a stale defaults file and, unless a settings database exists, the
 * cached shortcut logos in LocalState.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Management.Deployment;
using PackageInstaller.PackageDependencies;
using InstallersCommonClasses;

namespace PackageInstaller.Helpers
{
    internal class Package
    {
        private static readonly string PACKAGE_FILE_NAME = "SpotReceiver_package_x64.msixbundle";
        /// <summary>
        /// A process name without extension, as Process.GetProcessesByName expects.
        /// </summary>
        private static readonly string LAUNCHER_PROCESS_NAME = "SpotXamarin.UWP";
        private readonly IPackageDependencies _packageDependencies = new PackageDependencies.PackageDependencies();

        public async Task InstallPackage()
        {
            try
            {
                await ForceToKillCurrentLauncher();

                Uri packageUri = GetTempFileUri(PACKAGE_FILE_NAME);
                PackageManager packageManager = new PackageManager();

                var dependenciesUris = new System.Collections.Generic.List<Uri>();
                _packageDependencies.GetPackageDependencies().ForEach(dependency =>
                {
                    dependenciesUris.Add(GetTempFileUri(dependency.FileName));
                     
                });
                
                // Dependencies go with the bundle in one call, and ForceApplicationShutdown lets
                // the deployment close running instances of the package.
                var deploymentOperation = packageManager.AddPackageAsync(packageUri, dependenciesUris, DeploymentOptions.ForceApplicationShutdown);

                ManualResetEvent opCompletedEvent = new ManualResetEvent(false);

                deploymentOperation.Completed = (depProgress, status) => { opCompletedEvent.Set(); };

                // Blocks the current thread until the handler sets the event, so the status read
                // below is final.
                opCompletedEvent.WaitOne();

                if (deploymentOperation.Status == Windows.Foundation.AsyncStatus.Error)
                {
                    DeploymentResult deploymentResult = deploymentOperation.GetResults();
                    Program.Log.WriteLog($"Installation Error: {deploymentOperation.ErrorCode}", true);
                    Program.Log.WriteLog($"Detailed Error Text: {deploymentResult.ErrorText}", true);
                    Program.Log.WriteLog($"Extended Error Code: {deploymentResult.ExtendedErrorCode?.Message}", true);
                    // The message joins ErrorText and the extended error's message on two lines;
                    // Install turns this exception into exit code 1.
                    throw new Exception(deploymentResult.ErrorText + Environment.NewLine + deploymentResult.ExtendedErrorCode?.Message);
                }
                else if (deploymentOperation.Status == Windows.Foundation.AsyncStatus.Canceled)
                    Program.Log.WriteLog($"InstallationProgress canceled", false);
                else if (deploymentOperation.Status == Windows.Foundation.AsyncStatus.Completed)
                    Program.Log.WriteLog($"InstallationProgress succesful", false);
                else
                {
                    Program.Log.WriteLog($"Installation status unknown", true);
                    throw new Exception("Installation status unknown");
                }
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"InstallPackage failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                throw ex;
            }

            // These calls sit outside the try, so the catch above doesn't log their failures
            // again; if the first one throws, the icon cleanup is skipped.
            DeleteOldFileDefaultAppsPaths();
            ClearOldAppsIcons();
        }
        protected async Task ForceToKillCurrentLauncher()
        {
            bool tryToKillLauncher;

            // Kills every process with the launcher name, waits one second and checks again,
            // repeating until none remain. Kill failures, such as a process that has already
            // exited, are ignored.
            do
            {
                Process[] processes = Process.GetProcessesByName(LAUNCHER_PROCESS_NAME);
                foreach (Process process in processes)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception) { }
                }

                await Task.Delay(1000);

                tryToKillLauncher = Process.GetProcessesByName(LAUNCHER_PROCESS_NAME)?.Length > 0;
            } while (tryToKillLauncher);
        }

        protected Uri GetTempFileUri(string fileName)
        {
            // The name must match the file that Install extracted into the same temp folder.
            return new Uri("file://" + Path.Combine(InstallerPaths.GetInstallerTempPath(), fileName));
        }

        private void ClearOldAppsIcons()
        {
            try
            {
                var localStatePath = PackageUtils.GetLocalStatePath(Program.Log);

                // When LauncherSettings.db3 exists, the logos folder is kept; otherwise it is
                // deleted with all its contents. Any error here is ignored.
                if (File.Exists(Path.Combine(localStatePath, "LauncherSettings.db3")))
                    return;

                var shortcutsLogsDir = Path.Combine(localStatePath, "ShorcutsLogos");
                if (Directory.Exists(shortcutsLogsDir))
                    Directory.Delete(shortcutsLogsDir, true);
            }
            catch { }
        }

        private void DeleteOldFileDefaultAppsPaths()
        {
            try
            {
                var localStatePath = PackageUtils.GetLocalStatePath(Program.Log);

                string defaultAppsPathsFile = Path.Combine(localStatePath, "defaultPaths");
                if (File.Exists(defaultAppsPathsFile))
                    File.Delete(defaultAppsPathsFile);
            }
            catch (Exception ex)
            {
                // Errors are logged under the InstallPackage label and rethrown to
                // InstallPackage's caller.
                Program.Log.WriteLog($"InstallPackage failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                throw ex;
            }
        }
        public async Task UninstallPackage()
        {
            try
            {
                await ForceToKillCurrentLauncher();

                PackageManager packageManager = new PackageManager();

                Windows.ApplicationModel.Package appPackage = null;
                // A missing package is not an error here: the lookup exception is swallowed,
                // nothing is removed and the uninstall returns normally.
                try
                {
                    appPackage = PackageUtils.GetAppPackage(Program.Log);
                }
                catch(Exception) { }

                if(appPackage != null)
                {
                    // Removal takes the package full name, which includes version and
                    // architecture, not just the family name.
                    var deploymentOperation = packageManager.RemovePackageAsync(appPackage.Id.FullName);

                    ManualResetEvent opCompletedEvent = new ManualResetEvent(false);

                    deploymentOperation.Completed = (depProgress, status) => { opCompletedEvent.Set(); };

                    opCompletedEvent.WaitOne();

                    if (deploymentOperation.Status == Windows.Foundation.AsyncStatus.Error)
                    {
                        DeploymentResult deploymentResult = deploymentOperation.GetResults();
                        Program.Log.WriteLog($"Uninstall Error: {deploymentOperation.ErrorCode}", true);
                        Program.Log.WriteLog($"Detailed Error Text: {deploymentResult.ErrorText}", true);
                        Program.Log.WriteLog($"Extended Error Code: {deploymentResult.ExtendedErrorCode?.Message}", true);
                        throw new Exception(deploymentResult.ErrorText + Environment.NewLine + deploymentResult.ExtendedErrorCode?.Message);
                    }
                    else if (deploymentOperation.Status == Windows.Foundation.AsyncStatus.Canceled)
                        Program.Log.WriteLog($"UninstallProgress canceled", false);
                    else if (deploymentOperation.Status == Windows.Foundation.AsyncStatus.Completed)
                        Program.Log.WriteLog($"UninstallProgress succesful", false);
                    else
                    {
                        Program.Log.WriteLog($"UninstallProgress unknown", true);
                        throw new Exception("Uninstall status unknown");
                    }
                }
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"UninstallPackage failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the sign of the given version compared with the installed one: negative when
        /// older, zero when equal and positive when newer. For example, "1.2.3" has no revision,
        /// which Version treats as -1, so it compares lower than an installed 1.2.3.0. Parse
        /// failures and a missing package also return -1, the same value as an older version.
        /// </summary>
        public static int ComparePackageVersionInstalled(string packageVersionStr)
        {
            try
            {
                Version packageVersion = new Version(packageVersionStr);
                return packageVersion.CompareTo(GetPackageSystemVersion());
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"ComparePackageVersionInstalled failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                return -1;
            }
        }

        private static Version GetPackageSystemVersion()
        {
            var packageVersion = GetPackageVersion();
            // The four parts of PackageVersion are copied into a System.Version so that
            // Version.CompareTo can be used.
            return new Version(packageVersion.Major, packageVersion.Minor, packageVersion.Build, packageVersion.Revision);
        }

        private static Windows.ApplicationModel.PackageVersion GetPackageVersion()
        {
            return PackageUtils.GetAppPackage(Program.Log).Id.Version;
        }
    }
}
