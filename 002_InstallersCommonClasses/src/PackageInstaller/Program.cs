/*
 * Entry point that runs the command named by the first argument and returns its result as the
 * process exit code.
 */
using PackageInstaller.Functions;
using InstallersCommonClasses;
using System;

namespace PackageInstaller
{
    class Program
    {
        /// <summary>
        /// Created with the suffix app, and because Logs keeps one static logger, later Logs
        /// instances write to this same file.
        /// </summary>
        public static Logs Log { get; } = new Logs("app");

        private static int Main(string[] args)
        {
            // At least one argument is required. comparePacakageInstalled needs args[1], and
            // launchApp needs args[1], parsed by Convert.ToBoolean as true or false, plus args[2].
            string command = args[0];

            switch (command)
            {
                case Commands.Install:
                    string settingsFilePath = args.Length > 1 ? args[1] : string.Empty;

                    // Main is synchronous, so it blocks on each async command until its task
                    // completes.
                    return new Install().InstallPackage(settingsFilePath).GetAwaiter().GetResult();
                case Commands.Uninstall:
                    return new Uninstall().UninstallPackage().GetAwaiter().GetResult();
                case Commands.ComparePacakageInstalled:
                    return Helpers.Package.ComparePackageVersionInstalled(args[1]);
                case Commands.LaunchApp:
                    var kioskMode = Convert.ToBoolean(args[1]);
                    return new Install().LaunchApp(kioskMode , args[2]);
                // An unrecognized command falls through to exit code 1.
                default:
                    break;
            }

            return 1;
        }
    }
}
