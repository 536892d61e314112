/*
 * String constants that name the commands, kept in one place so every use compares against the
 * same spelling.
 */
namespace InstallersCommonClasses
{
    static class Commands
    {
        public const string Install = "install";
        public const string Uninstall = "uninstall";
        public const string ComparePacakageInstalled = "comparePacakageInstalled";
        public const string LaunchApp = "launchApp";
        public const string RestoredSideloadMode = "restoredSideloadMode";
    }
}
