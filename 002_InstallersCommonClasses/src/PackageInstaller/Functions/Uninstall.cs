/*
 * Removes the app package through Package and maps the outcome to an exit code: 0 on success or
 * when no package was found, and 1 after logging a failure.
 */
using System;
using System.Threading.Tasks;
using InstallersCommonClasses;
using PackageInstaller.Helpers;
using PackageInstaller.PackageDependencies;

namespace PackageInstaller.Functions
{
    internal class Uninstall
    {
        public async Task<int> UninstallPackage()
        {
            try
            {
                await new Package().UninstallPackage();
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog($"UninstallPackage failed, error message: {ex.Message}", true);
                Program.Log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                return 1;
            }

            return 0;
        }
    }
}
