/*
 * Finds an installed app package for the current user by its identity name and builds the path of
 * that package's LocalState folder under the user profile. GetLocalStatePath depends on
 * GetAppPackage, which throws when no package matches. Callers therefore get an exception instead
 * of a null path.
 */
using System;
using System.Diagnostics;
using System.IO;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace InstallersCommonClasses
{
    class PackageUtils
    {
        public static readonly string APP_NAME = "LaunchControl";
        public static readonly string LAUNCH_PROTOCOL = "gartanexlaunchcontrol:";

        public static string GetLocalStatePath(Logs log)
        {

            var package = GetAppPackage(log);
            string userFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(userFolder, "AppData", "Local", "Packages", package.Id.FamilyName, "LocalState");
        }

        public static Package GetAppPackage(Logs log)
        {
            try
            {
                var manager = new PackageManager();
                // An empty user security identifier makes FindPackagesForUser search the current
                // user's packages.
                var packages = manager.FindPackagesForUser(string.Empty);
                foreach (var package in packages)
                {
                    if (package.Id.Name == "GartaNex." + APP_NAME)
                    {
                        return package;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure of the package query is logged as an error and then rethrown.
                log.WriteLog("GetAppPackage failed, error message: " + ex.Message, true);
                log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw ex;
            }
            throw new Exception("App package not found");

        }
    }
}
