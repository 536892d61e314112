/*
 * Finds the app package installed for the current user and derives its per-user LocalState folder
 * from the package family name. Lookup failures are logged and then rethrown, and a missing
 * package also raises an exception. Callers must therefore catch to treat absence as a normal
 * case.
 */
using System;
using System.IO;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace InstallersCommonClasses
{
    internal class PackageUtils
    {
        public static readonly string APP_NAME = "LaunchControl";
        public static readonly string LAUNCH_PROTOCOL = "gartanexlaunchcontrol:";

        public static string GetLocalStatePath(Logs log)
        {
            var appPackage = GetAppPackage(log);

            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The path is only built, not checked; it has the form
            // <profile>\AppData\Local\Packages\<family name>\LocalState.
            return Path.Combine(
                userProfile,
                "AppData",
                "Local",
                "Packages",
                appPackage.Id.FamilyName,
                "LocalState");
        }

        public static Windows.ApplicationModel.Package GetAppPackage(Logs log)
        {
            try
            {
                var pm = new PackageManager();
                // An empty user security identifier asks for the packages of the current user.
                var currentUserPackages = pm.FindPackagesForUser(string.Empty);
                foreach (var package in currentUserPackages)
                {
                    if (package.Id.Name == $"GartaNex.{APP_NAME}")
                        return package;
                }
            }
            catch (Exception ex)
            {
                log.WriteLog($"GetAppPackage failed, error message: {ex.Message}", true);
                log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
                throw ex;
            }

            throw new Exception("App package not found");
        }
    }
}
