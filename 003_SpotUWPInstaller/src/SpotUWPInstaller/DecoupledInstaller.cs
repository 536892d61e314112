/*
 * Exposes two mode flags, service and app, both fixed at false, and a combined flag that is true
 * when either is; the install steps branch on these.
 */
namespace SpotUWPInstaller
{
    static class DecoupledInstaller
    {
        public static bool IsDecoupledInstallerService
        {
            get
            {
                return false;
            }
        }

        public static bool IsDecoupledInstallerApp
        {
            get
            {
                return false;
            }
        }

        public static bool IsDecoupledInstaller
        {
            get
            {
                return IsDecoupledInstallerService || IsDecoupledInstallerApp;
            }
        }
    }
}
