using System;
using InstallersCommonClasses;
using Microsoft.Win32;

namespace ServiceInstaller.Helpers
{
    /// <summary>
    /// Sideload mode is AllowAllTrustedApps under AppModelUnlock. The value it had before the
    /// install is kept in a subkey of the installer's key until it is restored.
    /// </summary>
    internal static class SideloadMode
    {
        private static readonly string SOFTWARE_KEY_PATH = "SOFTWARE";
        private static readonly string APP_MODEL_UNLOCK_KEY_PATH = @"Microsoft\Windows\CurrentVersion\AppModelUnlock";
        private static readonly string LAUNCHER_KEY_PATH = @"GartaNexTechnologies\Launcher";
        private static readonly string KEPT_SIDELOAD_MODE_KEY_NAME = "SideloadMode";
        private static readonly string ALLOW_ALL_TRUSTED_APPS = "AllowAllTrustedApps";

        /// <summary>
        /// A value kept by an earlier install that was not restored stays, so the machine's own
        /// value is never lost.
        /// </summary>
        public static void SetSideloadMode()
        {
            try
            {
                var softwareKey = new SystemRegistry().OpenSubKey(SOFTWARE_KEY_PATH, true);
                var appModelUnlockKey = softwareKey.CreateSubkey(APP_MODEL_UNLOCK_KEY_PATH);
                var keptSideloadModeKey = softwareKey.CreateSubkey($@"{LAUNCHER_KEY_PATH}\{KEPT_SIDELOAD_MODE_KEY_NAME}");

                if (keptSideloadModeKey.GetValue(ALLOW_ALL_TRUSTED_APPS) == null)
                    keptSideloadModeKey.SetValue(ALLOW_ALL_TRUSTED_APPS, appModelUnlockKey.GetValue(ALLOW_ALL_TRUSTED_APPS) ?? 0, RegistryValueKind.DWord);

                appModelUnlockKey.SetValue(ALLOW_ALL_TRUSTED_APPS, 1, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("SetSideloadMode failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw;
            }
        }

        /// <summary>
        /// Returns false on failure. With nothing kept, AllowAllTrustedApps is left as it is.
        /// </summary>
        public static bool RestoreSideloadMode()
        {
            try
            {
                var softwareKey = new SystemRegistry().OpenSubKey(SOFTWARE_KEY_PATH, true);
                var launcherKey = softwareKey.CreateSubkey(LAUNCHER_KEY_PATH);

                var keptValue = launcherKey.CreateSubkey(KEPT_SIDELOAD_MODE_KEY_NAME).GetValue(ALLOW_ALL_TRUSTED_APPS);
                if (keptValue != null)
                    softwareKey.CreateSubkey(APP_MODEL_UNLOCK_KEY_PATH).SetValue(ALLOW_ALL_TRUSTED_APPS, keptValue, RegistryValueKind.DWord);

                launcherKey.DeleteSubKeyTree(KEPT_SIDELOAD_MODE_KEY_NAME);
                return true;
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("RestoreSideloadMode failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                return false;
            }
        }
    }
}
