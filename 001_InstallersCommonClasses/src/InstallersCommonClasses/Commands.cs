/*
 * Static, and so internal to this assembly, class of constant command-name strings that callers
 * can compare against.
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
