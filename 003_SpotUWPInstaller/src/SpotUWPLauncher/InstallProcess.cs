/*
 * Runs the kiosk installation as a chain of steps: an OS version check, unpacking embedded files,
 * a service-installer subprocess, then a package-installer subprocess wrapped in setting and
 * restoring sideload mode. Each step reports failure by logging and throwing, which Install turns
 * into a return code of 1, while progress is reported at fixed points from 0 to 100. The decoupled
 * flags decide which steps run and whether sideload mode is switched through a service connection
 * instead of the service installer. After success, interactive runs walk the user through two
 * Windows settings pages before the optional launch.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using InstallersCommonClasses;
using SpotUWPInstaller;
using WPFCustomMessageBox;
using System.Windows;
using SpotUWPInstaller.ServiceCommunication;
using System.Linq;
using System.ServiceProcess;
using SpotUWPInstaller.Resources;

namespace SpotUWPLauncher
{
    public class InstallProcess : BaseProcess
    {
        private static readonly int MinimumOSMajorVersion = 10;
        private static readonly int MinimumOSBuildVersion = 17763;

        private static readonly string KIOSKSTARTER_FILE_NAME = "KioskStarter.exe";
        /// <summary>
        /// Built from the inherited service install folder and passed to the package installer as
        /// the target when launching the app.
        /// </summary>
        public static readonly string KIOSKSTARTER_FULL_PATH = $@"{SERVICE_INSTALL_PATH}\{KIOSKSTARTER_FILE_NAME}";

        /// <summary>
        /// Created by SetSideloadMode and stopped by RestoreSideloadMode, so the two must run as a
        /// pair; it stays null outside decoupled mode.
        /// </summary>
        private ServiceMessages _serviceMessages;

        public InstallProcess()
        {
        }

        /// <summary>
        /// Returns 0 on success and 1 if any step threw or sideload mode could not be restored. The
        /// finally block restores sideload mode even after a failed step, and embedded files are
        /// removed afterwards in both cases. The settings prompts and the launch run only when the
        /// result is still 0, and a failed launch does not change it.
        /// </summary>
        public async Task<int> Install(bool launchOnSuccess, string settingsFilePath, bool silent)
        {
            int returnValue = 0;
            try
            {
                CheckWindowsVersion();

                OnProgressChanged(0);
                CopyEmbeddedFiles();

                OnProgressChanged(10);
                await InstallService();

                OnProgressChanged(40);
                await InstallPackage(settingsFilePath, silent);

                OnProgressChanged(90);
                WriteLog(ResourcesUtils.GetStringResource("InstallationProgress_WaitingToComplete"), false);
            }
            catch (Exception)
            {
                returnValue = 1;
            }
            finally
            {
                if (!await RestoreSideloadModeFromServiceInstaller())
                {
                    returnValue = 1;
                }
            }
            

            OnProgressChanged(100);

            // if there were no errors
            if (returnValue == 0)
            {
                WriteLog(ResourcesUtils.GetStringResource("InstallationProgress_Succesful"), false);

                // The settings prompts block on dialogs, so silent runs skip them.
                if (!silent)
                {
                    // Show required settings windows
                    await ShowFileSystemSettings();
                    await ShowTabletModeSettings();
                }

                // Launch kiosk
                if (launchOnSuccess)
                {
                    await LaunchApp();
                }
            }

            RemoveEmbeddedFiles();

            return returnValue;

        }

        /// <summary>
        /// Major and build are tested separately: 10.0.17134 fails because build 17134 is below
        /// 17763, while 10.0.19041 passes. A failure is logged and raised as an exception for
        /// Install to catch.
        /// </summary>
        private void CheckWindowsVersion()
        {
            // check minimum Windows OS version
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major < MinimumOSMajorVersion ||
                os.Version.Build < MinimumOSBuildVersion)
            {
                WriteLog(string.Format("Minimum Windows version supported is {0}.0.{1}.0, current version is {2}",
                    MinimumOSMajorVersion, MinimumOSBuildVersion, os.Version), true);
                throw new Exception();
            }
        }

        /// <summary>
        /// Not run in decoupled app mode. Restores sideload mode first, then runs the service
        /// installer with the install command, the package version, the quoted path of this
        /// assembly and the combined decoupled flag, formatted as True or False; a non-zero exit
        /// code aborts the install.
        /// </summary>
        private async Task InstallService()
        {
            if (DecoupledInstaller.IsDecoupledInstallerApp)
            {
                return;
            }

            if (!await RestoreSideloadModeFromServiceInstaller())
            {
                WriteLog($@"Error installing service", true);
                throw new Exception();
            }

            WriteLog(ResourcesUtils.GetStringResource("InstallationProgress_StopService"), false);
            int exitCode = await Task.Run<int>(() =>
            {
                string args = $@"{Commands.Install} {App.PackageVersion} ""{Assembly.GetExecutingAssembly().Location}"" {DecoupledInstaller.IsDecoupledInstaller}";

                return LaunchSubprocess(SERVICE_INSTALLER_FILE_NAME, args, false);
            });
            if (exitCode != 0)
            {
                WriteLog($@"Error installing service", true);
                throw new Exception();
            }
        }

        /// <summary>
        /// Returns true at once in any decoupled mode, otherwise runs the service installer's
        /// restore command. A non-zero exit code or any exception becomes false after logging, so
        /// Install can call it from its finally block.
        /// </summary>
        private async Task<bool> RestoreSideloadModeFromServiceInstaller()
        {
            try
            {
                if (DecoupledInstaller.IsDecoupledInstaller)
                {
                    return true;
                }

                int exitCode = await Task.Run<int>(() =>
                {
                    return LaunchSubprocess(SERVICE_INSTALLER_FILE_NAME, Commands.RestoredSideloadMode, false);
                });

                if (exitCode != 0)
                {
                    WriteLog($@"Error restoring sideload mode", true);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                WriteLog(AppNameLog + " RestoreSideloadModeFromServiceInstaller failed, error message: " + ex.Message, true);
                WriteLog($@"Full Stacktrace: {ex}", true);

                return false;
            }
        }

        /// <summary>
        /// Skipped in decoupled service mode. In decoupled app mode the SpotService service must
        /// already be running, because sideload mode is then switched through a connection to it.
        /// </summary>
        private async Task InstallPackage(string settingsFilePath, bool silent)
        {
            if (DecoupledInstaller.IsDecoupledInstallerService)
            {
                return;
            }

            WriteLog(ResourcesUtils.GetStringResource("InstallationProgress_InstallingPackage"), false);

            if (DecoupledInstaller.IsDecoupledInstaller)
            {
                // pre check new comm with service
                if (!CheckServiceInstalled(silent))
                {
                    WriteLog($@"Error installing package. Service is not installed/running", true);
                    throw new Exception();
                }
            }

            await InstallPackage(settingsFilePath);
        }

        /// <summary>
        /// Wraps the package-installer subprocess between SetSideloadMode and RestoreSideloadMode.
        /// The finally block restores the mode and closes the service connection even when the
        /// subprocess fails, and the exception is rethrown after logging so Install sees the
        /// failure.
        /// </summary>
        private async Task InstallPackage(string settingsFilePath)
        {
            try
            {
                await SetSideloadMode();

                int exitCode = await Task.Run<int>(() =>
                {
                    // The settings path is quoted so a path with spaces stays one argument; an
                    // empty path becomes an empty quoted argument.
                    string args = $@"{Commands.Install} ""{settingsFilePath}""";

                    return LaunchSubprocess(PACKAGE_INSTALLER_FILE_NAME, args, true);
                });
                if (exitCode != 0)
                {
                    WriteLog($@"Error installing package", true);
                    throw new Exception();
                }
            } catch (Exception e)
            {
                WriteLog($@"Error installing package: " + e.Message, true);
                throw e;
            }
            finally
            {
                await RestoreSideloadMode();
            }
        }

        /// <summary>
        /// Only in decoupled mode: opens a new service connection, stores it for
        /// RestoreSideloadMode and sends the set request; otherwise returns true without doing
        /// anything.
        /// </summary>
        private async Task<bool> SetSideloadMode()
        {
            if (!DecoupledInstaller.IsDecoupledInstaller)
            {
                return true;
            }

            _serviceMessages = new ServiceMessages();
            _serviceMessages.InitServiceConnection();

            return await _serviceMessages.SendSetSideloadMode();
        }

        /// <summary>
        /// Outside decoupled mode returns true without touching the connection; in decoupled mode
        /// sends the restore request over the connection opened by SetSideloadMode. Stop runs in
        /// finally, and the null-conditional call covers the case where no connection was created.
        /// </summary>
        private async Task<bool> RestoreSideloadMode()
        {
            try
            {
                if (!DecoupledInstaller.IsDecoupledInstaller)
                {
                    return true;
                }

                return await _serviceMessages.SendRestoreSideloadMode();
            }
            finally
            {
                _serviceMessages?.Stop();
            }
        }

        /// <summary>
        /// Returns false when the service is not running, and in interactive runs first shows an
        /// error dialog. Dispatcher.Invoke runs the dialog on the application's UI thread and waits
        /// for it to close, so this method can be called from a worker thread.
        /// </summary>
        private bool CheckServiceInstalled(bool silent)
        {
            if (!IsSpotServiceInstalledAndRunning())
            {
                if (!silent)
                {
                    string msj = string.Format(ResourcesUtils.GetStringResource("InstallationProgress_CheckingServiceInstalled_Message"), APP_NAME);
                    string caption = string.Format(ResourcesUtils.GetStringResource("InstallationProgress_CheckingServiceInstalled_Caption"), APP_NAME);
                    string okButton = ResourcesUtils.GetStringResource("OkButton");

                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => {
                            CustomMessageBox.ShowOK(msj, caption, okButton, MessageBoxImage.Hand);
                        })
                    );
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when a service named exactly SpotService (ordinal, case-sensitive comparison)
        /// is in the Running state; a stopped or start-pending service counts as not running.
        /// </summary>
        protected bool IsSpotServiceInstalledAndRunning()
        {
            ServiceController[] services = ServiceController.GetServices();

            if (services != null)
            {
                return services.Any(s => s.ServiceName == "SpotService" && s.Status == ServiceControllerStatus.Running);
            }

            return false;
        }

        /// <summary>
        /// Constructing a Uri rejects a malformed string before anything starts. UseShellExecute
        /// hands the ms-settings URI to the shell, which opens the matching Settings page.
        /// Disposing the Process object does not close that page.
        /// </summary>
        private void LaunchWindowsSettingsPage(string settingsPageUri)
        {
            Uri uri = new Uri(settingsPageUri);

            using Process process = new Process();
            process.StartInfo = new ProcessStartInfo(uri.ToString())
            {
                UseShellExecute = true
            };
            process.Start();
        }

        /// <summary>
        /// Loops until the user answers Yes: each pass shows an OK dialog, opens the broad
        /// file-system access page, waits one second, then asks a Yes/No question, and No repeats
        /// the cycle. Errors are logged and swallowed, so the install result stays successful.
        /// Skipped in decoupled service mode.
        /// </summary>
        private async Task ShowFileSystemSettings()
        {
            try
            {
                if (DecoupledInstaller.IsDecoupledInstallerService)
                {
                    return;
                }

                WriteLog(ResourcesUtils.GetStringResource("InstallationProgress_CheckingFileSystem"), false);
                bool confirmed = false;
                while (!confirmed)
                {
                    // Ask to enable fileSystem access
                    string msj = ResourcesUtils.GetStringResource("InstallationProgress_CheckingFileSystem_Message");
                    string caption = ResourcesUtils.GetStringResource("InstallationProgress_CheckingFileSystem_Caption");

                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { CustomMessageBox.ShowOK(msj, caption, ResourcesUtils.GetStringResource("InstallationProgress_CheckingFileSystem_ShowSettings")); })
                    );

                    // Launch settings
                    LaunchWindowsSettingsPage("ms-settings:privacy-broadfilesystemaccess");

                    // wait a second before showing the message window again to let everythig initialize
                    await Task.Delay(1000);

                    // ask if everything ok and loop again if not
                    msj = ResourcesUtils.GetStringResource("InstallationProgress_CheckingFileSystem_ConfirmMessage");
                    caption = ResourcesUtils.GetStringResource("InstallationProgress_CheckingFileSystem_Confirm");

                    // Invoke is synchronous, so confirmed is already set when the loop condition
                    // reads it.
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { confirmed = MessageBox.Show(msj, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes; })
                    );
                }
            }
            catch (Exception e)
            {
                WriteLog(AppNameLog + " ShowFileSystemSettings failed, error message: " + e.Message, true);
                WriteLog("Full Stacktrace: " + e.ToString(), true);
            }
        }

        /// <summary>
        /// Unlike the file-system prompt, this loop ends on the registry value rather than on the
        /// user's answer. The tablet-mode value is read before the loop and again after each OK
        /// dialog, so the user is prompted until it reads as off.
        /// </summary>
        private async Task ShowTabletModeSettings()
        {
            try
            {
                if (DecoupledInstaller.IsDecoupledInstallerService)
                {
                    return;
                }

                WriteLog("Checking tablet mode is disabled...", false);

                // ask to disable ablet mode
                bool checkedTabletMode = GetTabletMode();
                while (checkedTabletMode)
                {
                    string msj = ResourcesUtils.GetStringResource("InstallationProgress_CheckingTabletMode_Message");
                    string caption = ResourcesUtils.GetStringResource("InstallationProgress_CheckingTabletMode_Caption");

                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { CustomMessageBox.ShowOK(msj, caption, ResourcesUtils.GetStringResource("InstallationProgress_CheckingTabletMode_ShowSettings")); })
                    );

                    // Launch Tabled mode setnigs
                    LaunchWindowsSettingsPage("ms-settings:tabletmode");

                    // wait a second before showing the message window again to let everythig initialize
                    await Task.Delay(1000);

                    // ask if everything ok and loop again if not
                    msj = ResourcesUtils.GetStringResource("InstallationProgress_CheckingTabletMode_ConfirmMessage");

                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() => { MessageBox.Show(msj, caption, MessageBoxButton.OK); })
                    );

                    checkedTabletMode = GetTabletMode();
                }
            }
            catch (Exception ex)
            {
                WriteLog(AppNameLog + " ShowTabletModeSettings failed, error message: " + ex.Message, true);
                WriteLog("Full Stacktrace: " + ex.ToString(), true);
            }
        }

        private bool GetTabletMode()
        {
            // Registry.GetValue returns the supplied 0 when the value is missing and null when the
            // key is missing; Convert.ToBoolean maps both to false and any non-zero DWORD to true.
            return Convert.ToBoolean(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0));
        }

        /// <summary>
        /// Runs the package installer's launch command with the kiosk mode and the quoted
        /// KioskStarter path. A non-zero exit code is only logged, because Install has already
        /// fixed its return value.
        /// </summary>
        private async Task LaunchApp()
        {
            if (DecoupledInstaller.IsDecoupledInstallerService)
            {
                return;
            }

            int exitCode = await Task.Run<int>(() =>
            {
                string args = $@"{Commands.LaunchApp} {App.KioskMode} ""{KIOSKSTARTER_FULL_PATH}""";

                return LaunchSubprocess(PACKAGE_INSTALLER_FILE_NAME, args, true);
            });
            if (exitCode != 0)
            {
                WriteLog($@"Error launching app", true);
            }
        }

        /// <summary>
        /// Runs PackageInstaller.exe with argument "comparePacakageInstalled targetVersion" to get custom exit code depending on the comparison:
        /// < 0 -> if installed version lower
        /// = 0 -> if installed version equal
        /// > 0 -> if installed vesion grater
        /// </summary>
        /// <returns> Exit code </returns>
        public async Task<int> ComparePackageVersion()
        {
            // In decoupled service mode this reports 0, the same as an equal installed version.
            if (DecoupledInstaller.IsDecoupledInstallerService)
            {
                return 0;
            }

            // Embedded files are copied before the subprocess runs, in the same order Install
            // uses.
            CopyEmbeddedFiles();

            return await Task.Run<int>(() =>
            {
                string args = $@"{Commands.ComparePacakageInstalled} {App.PackageVersion}";

                return LaunchSubprocess(PACKAGE_INSTALLER_FILE_NAME, args, true);
            });
        }
    }
}
