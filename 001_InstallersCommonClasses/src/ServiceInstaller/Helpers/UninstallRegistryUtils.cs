/*
 * Writes and removes the program's entry under
 * SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall, a subkey named LaunchControl opened through
 * SystemRegistry. The entry carries the display name, the version from the install command, the
 * publisher, the install folder and the command that runs the uninstaller from that folder with
 * the argument "uninstall".
 */
using System;
using InstallersCommonClasses;
using Microsoft.Win32;
using ServiceInstaller.Functions;

namespace ServiceInstaller.Helpers
{
    /// <summary>
    /// The entry under which Windows lists the installed program, and uninstalls it.
    /// </summary>
    internal class UninstallRegistryUtils
    {
        private static readonly string APP_NAME = "LaunchControl";
        private static readonly string PUBLISHER = "GartaNex Technologies";
        private static readonly string SOFTWARE_KEY_PATH = "SOFTWARE";
        private static readonly string UNINSTALL_KEY_PATH = @"Microsoft\Windows\CurrentVersion\Uninstall";

        public void CreateUninstallerRegistry()
        {
            try
            {
                var appKey = new SystemRegistry().OpenSubKey(SOFTWARE_KEY_PATH, true).CreateSubkey($@"{UNINSTALL_KEY_PATH}\{APP_NAME}");

                appKey.SetValue("DisplayName", APP_NAME, RegistryValueKind.String);
                // PackageVersion is set by Main from the install command's second argument.
                appKey.SetValue("DisplayVersion", Program.PackageVersion, RegistryValueKind.String);
                appKey.SetValue("Publisher", PUBLISHER, RegistryValueKind.String);
                appKey.SetValue("InstallLocation", Install.SERVICE_INSTALL_PATH, RegistryValueKind.String);
                // The quotes keep a folder with spaces part of one program path, e.g. "<install
                // path>\<uninstaller>" uninstall; the word after it is the command that the
                // installer's startup checks for.
                appKey.SetValue("UninstallString", $@"""{Install.SERVICE_INSTALL_PATH}\{Install.UNINSTALLER_FILE_NAME}"" uninstall", RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("CreateUninstallerRegistry failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw;
            }
        }

        public void RemoveUninstallerRegistry()
        {
            // Unlike creation, removal has no catch or logging, so any error goes straight to the
            // caller.
            new SystemRegistry().OpenSubKey($@"{SOFTWARE_KEY_PATH}\{UNINSTALL_KEY_PATH}", true).DeleteSubKeyTree(APP_NAME);
        }
    }
}
