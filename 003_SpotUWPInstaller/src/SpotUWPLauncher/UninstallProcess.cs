using System;
using System.Threading.Tasks;
using InstallersCommonClasses;
using SpotUWPInstaller;
using SpotUWPInstaller.Resources;

namespace SpotUWPLauncher
{
    /// <summary>
    /// Removes the package, then the service, and maps any failure to exit code 1.
    /// </summary>
    public class UninstallProcess : BaseProcess
    {
        /// <summary>
        /// Returns 0 only when both sub-installers return 0; the service is left installed when
        /// the package could not be removed.
        /// </summary>
        public async Task<int> Uninstall()
        {
            int returnValue = 0;
            try
            {
                OnProgressChanged(0);
                CopyEmbeddedFiles();

                OnProgressChanged(10);
                await RunUninstall(PACKAGE_INSTALLER_FILE_NAME, true, ResourcesUtils.GetStringResource("UninstallationProgress_UninstallingPackage"));

                OnProgressChanged(50);
                await RunUninstall(SERVICE_INSTALLER_FILE_NAME, false, ResourcesUtils.GetStringResource("UninstallationProgress_UninstallingService"));
            }
            catch (Exception)
            {
                returnValue = 1;
            }

            OnProgressChanged(100);

            if (returnValue == 0)
            {
                WriteLog(ResourcesUtils.GetStringResource("UninstallationProgress_Succesful"), false);
            }

            RemoveEmbeddedFiles();

            return returnValue;
        }

        /// <summary>
        /// Runs the sub-installer's uninstall command and throws when it does not return 0.
        /// </summary>
        private async Task RunUninstall(string fileName, bool readOutput, string progressMessage)
        {
            WriteLog(progressMessage, false);
            int exitCode = await Task.Run<int>(() =>
            {
                return LaunchSubprocess(fileName, Commands.Uninstall, readOutput);
            });
            if (exitCode != 0)
            {
                WriteLog($@"Error uninstalling with {fileName}", true);
                throw new Exception();
            }
        }
    }
}
