using System;
using System.Threading.Tasks;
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
                await UninstallPackage();

                OnProgressChanged(50);
                await UninstallService();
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

        private async Task UninstallPackage()
        {
            WriteLog(ResourcesUtils.GetStringResource("UninstallationProgress_UninstallingPackage"), false);
            int exitCode = await Task.Run<int>(() =>
            {
                return LaunchSubprocess(PACKAGE_INSTALLER_FILE_NAME, "uninstall", true);
            });
            if (exitCode != 0)
            {
                WriteLog($@"Error uninstalling package", true);
                throw new Exception();
            }
        }

        private async Task UninstallService()
        {
            WriteLog(ResourcesUtils.GetStringResource("UninstallationProgress_UninstallingService"), false);
            int exitCode = await Task.Run<int>(() =>
            {
                return LaunchSubprocess(SERVICE_INSTALLER_FILE_NAME, "uninstall", false);
            });
            if (exitCode != 0)
            {
                WriteLog($@"Error uninstalling service", true);
                throw new Exception();
            }
        }
    }
}
