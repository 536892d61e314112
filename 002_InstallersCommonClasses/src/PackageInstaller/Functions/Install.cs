/*
 * Drives installation and app launch. InstallPackage extracts the main bundle and every embedded
 * dependency into the installer temp folder, records whether LocalState existed beforehand and
 * installs through Package. It then copies an optional settings file into LocalState and writes or
 * deletes a fresh-install marker there. Each step logs and rethrows its failures, and any
 * exception becomes exit code 1. The extracted files are deleted whether or not the install
 * succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using InstallersCommonClasses;
using PackageInstaller.Helpers;
using PackageInstaller.PackageDependencies;

namespace PackageInstaller.Functions
{
    internal class Install
    {
        /// <summary>
        /// Must match the file name that Package reads from the temp folder and the embedded
        /// resource under PackageInstaller.Files.
        /// </summary>
        protected const string PackageFileName = "SpotReceiver_package_x64.msixbundle";
        protected const string FreshInstallFileName = "FreshInstall";
        private readonly EmbeddedFiles _embeddedFiles = new EmbeddedFiles("PackageInstaller.Files", Program.Log);
        private readonly IPackageDependencies _packageDependencies = new PackageDependencies.PackageDependencies();


        public async Task<int> InstallPackage(string settingsFilePath)
        {
            var returnValue = 0;
            try
            {
                var user = Environment.UserName;
                Program.Log.WriteLog($"Installing package for user {user}", false);


                CopyEmbeddedFiles();
                // Checked before the install, so the result reflects whether LocalState existed
                // before this run.
                bool isFreshInstall = IsFreshInstall();
                await new Package().InstallPackage();
                CopySettingsFile(settingsFilePath);
                CreateOrDeleteFreshInstallFile(isFreshInstall);

            }
            catch (Exception) { returnValue = 1; }

            // Runs after success and failure alike; removal errors are only logged.
            RemoveEmbeddedFiles();
            return returnValue;
        }

        private void CopyEmbeddedFiles()
        {
            try
            {
                // Removing first means a missing or empty resource leaves no file behind, rather
                // than a stale copy from an earlier run.
                RemoveEmbeddedFiles();

                _embeddedFiles.CopyEmbeddedFile(PackageFileName);
                _packageDependencies.GetPackageDependencies().ForEach(dependency =>
                {
                    // Each dependency is read by its full resource name and written under its
                    // short file name into the temp folder, since the path is empty.
                    _embeddedFiles.CopyEmbeddedResource(dependency.ResourceName, dependency.FileName, "");
                });
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"CopyEmbeddedFiles failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                throw ex;
            }
        }

        private void RemoveEmbeddedFiles()
        {
            _embeddedFiles.RemoveEmbeddedFile(PackageFileName);

            _packageDependencies.GetPackageDependencies().ForEach(dependency =>
            {
                _embeddedFiles.RemoveEmbeddedFile(dependency.FileName);
            });
        }

        private bool IsFreshInstall()
        {
            try
            {
                // Both a missing LocalState folder and a package that can't be found count as a
                // fresh install.
                return !Directory.Exists(PackageUtils.GetLocalStatePath(Program.Log));
            }
            catch
            {
                return true;
            }
        }

        private void CreateOrDeleteFreshInstallFile(bool isFreshInstall)
        {
            try
            {
                Program.Log.WriteLog("Detecting fresh install...", false);

                // If LocalState doesn't exist, creating the marker fails, and the install returns
                // 1.
                var freshInstallPath = Path.Combine(PackageUtils.GetLocalStatePath(Program.Log), FreshInstallFileName);
                if (isFreshInstall)
                {
                    // The using block closes the new empty marker at once, so no handle stays
                    // open.
                    using (File.Create(freshInstallPath)) { }
                }
                else
                {
                    if(File.Exists(freshInstallPath))
                        File.Delete(freshInstallPath);
                }
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"CreateOrDeleteFreshInstallFile failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                throw ex;
            }
        }

        private void CopySettingsFile(string settingsFilePath)
        {
            try
            {
                // A null, empty or whitespace-only path means there is no settings file, so
                // nothing is copied.
                if (string.IsNullOrEmpty(settingsFilePath?.Trim()))
                    return;

                Program.Log.WriteLog($"Copying settings file {settingsFilePath}...", false);

                var fileName = Path.GetFileName(settingsFilePath);
                var destinationFile = Path.Combine(PackageUtils.GetLocalStatePath(Program.Log), fileName);
                // An existing file with the same name is deleted first, because File.Copy without
                // overwrite would throw.
                if (File.Exists(destinationFile))
                    File.Delete(destinationFile);
                File.Copy(settingsFilePath, destinationFile);
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"CopySettingsFile failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                throw ex;
            }
        }

        /// <summary>
        /// Returns 0 when the start call succeeds and 1 after logging any exception.
        /// </summary>
        public int LaunchApp(bool kioskMode, string kioskStarterPath)
        {
            try
            {
                if (kioskMode)
                    LaunchAppByKioskStarter(kioskStarterPath);
                else
                    LaunchAppByProtocol();

                return 0;
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"LaunchApp failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                return 1;
            }
        }

        private void LaunchAppByProtocol()
        {
            Uri launcherProtocol = new Uri(PackageUtils.LAUNCH_PROTOCOL);
            // UseShellExecute lets the shell resolve the custom protocol to the registered app;
            // the Uri only checks that the string parses.
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = launcherProtocol.ToString() });
        }

        private void LaunchAppByKioskStarter(string kioskStarterPath)
        {
            // Starts the given executable with the fixed argument run_launcher.
            Process.Start(kioskStarterPath, "run_launcher");
        }
    }
}
