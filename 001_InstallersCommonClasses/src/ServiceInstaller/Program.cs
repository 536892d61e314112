using ServiceInstaller.Functions;
using InstallersCommonClasses;
using System;

namespace ServiceInstaller
{
    class Program
    {
        public static Logs Log { get; } = new Logs("service");

        /// <summary>
        /// The version given to install, shown by the uninstall entry.
        /// </summary>
        public static string PackageVersion { get; private set; }

        /// <summary>
        /// Expects the command in args[0]. Missing arguments throw before any logging, and an
        /// unknown command returns 1.
        /// </summary>
        private static int Main(string[] args)
        {
            string command = args[0];

            switch (command)
            {
                case Commands.Install:
                    // install <version> <installer path> <decoupled>, the last as True or False.
                    PackageVersion = args[1];
                    return new Install().InstallService(args[2], Convert.ToBoolean(args[3])).GetAwaiter().GetResult();
                case Commands.Uninstall:
                    return new Uninstall().UninstallService();
                case Commands.RestoredSideloadMode:
                    return Helpers.SideloadMode.RestoreSideloadMode() ? 0 : 1;
                default:
                    break;
            }

            return 1;
        }
    }
}
