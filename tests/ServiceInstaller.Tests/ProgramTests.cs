/*
 * Runs the service installer's entry point in process through reflection and checks what it leaves
 * in the registry, in the service folder, in the machine's TrustedPeople certificate store and in
 * the shared temp folder. Each test gets a fresh work folder holding a fake installer file whose
 * text is "installer", and starts with AllowAllTrustedApps set to 0. Dispose undoes everything a
 * test may leave behind: it uninstalls, deletes the kept sideload key and the certificates, and
 * restores the machine's original AllowAllTrustedApps value. Tests run one at a time because they
 * all share machine-wide state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceInstaller.Tests
{
    public class ProgramTests : IDisposable
    {
        private const string AppModelUnlockKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\AppModelUnlock";
        private const string LauncherKeyPath = @"SOFTWARE\GartaNexTechnologies\Launcher";
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\LaunchControl";
        private const string ServiceKeyPath = @"SYSTEM\CurrentControlSet\Services\SpotService";
        private const string CertificateSubject = "GartaNex Technologies";
        private static readonly string TempFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GartaNexTechnologies", "Temp");
        /// <summary>
        /// The path is read from a static field of the installer assembly, so the tests look in the
        /// same folder the installer writes to.
        /// </summary>
        private static readonly string ServiceFolder = (string)Type.GetType("ServiceInstaller.Functions.Install, ServiceInstaller")
            .GetField("SERVICE_INSTALL_PATH").GetValue(null);

        /// <summary>
        /// Field initializers run before the constructor body, so this captures the machine's own
        /// value before SetAllowAllTrustedApps(0) overwrites it, and Dispose can put it back.
        /// </summary>
        private readonly object _allowAllTrustedApps = Registry.LocalMachine.OpenSubKey(AppModelUnlockKeyPath)?.GetValue("AllowAllTrustedApps");
        private readonly string _workFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _installerFile;

        public ProgramTests()
        {
            Directory.CreateDirectory(_workFolder);
            _installerFile = Path.Combine(_workFolder, "SpotUWPInstaller.exe");
            File.WriteAllText(_installerFile, "installer");
            SetAllowAllTrustedApps(0);
        }

        public void Dispose()
        {
            // The uninstall step goes through the installer itself, so the service, its folder and
            // its uninstall entry are removed together.
            if (Directory.Exists(ServiceFolder))
                Run("uninstall");
            // The failing-install test puts a plain file at the service folder path, and it is
            // removed here.
            if (File.Exists(ServiceFolder))
                File.Delete(ServiceFolder);
            File.Delete(Path.Combine(TempFolder, "InstallUtil.exe"));
            // CreateSubKey makes sure the parent key exists, so DeleteSubKeyTree is never called
            // on null, and passing false makes a missing SideloadMode key harmless.
            Registry.LocalMachine.CreateSubKey(LauncherKeyPath).DeleteSubKeyTree("SideloadMode", false);
            // A null value means the machine had no value at all, so it is deleted rather than
            // written. The constructor always set it, so the delete finds a value to remove.
            if (_allowAllTrustedApps == null)
                Registry.LocalMachine.OpenSubKey(AppModelUnlockKeyPath, true).DeleteValue("AllowAllTrustedApps");
            else
                SetAllowAllTrustedApps(_allowAllTrustedApps);

            using (var store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectName, CertificateSubject, false));
            }
            Directory.Delete(_workFolder, true);
        }

        /// <summary>
        /// Main is private and static. The args array is wrapped in an object[] so that it binds as
        /// the single string[] parameter, and the boxed return value is the exit code.
        /// </summary>
        private static int Run(params string[] args)
        {
            var main = Type.GetType("ServiceInstaller.Program, ServiceInstaller")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { args });
        }

        private static void SetAllowAllTrustedApps(object value)
        {
            // The value is always written as a DWORD, so a restored original keeps the kind that
            // Windows expects for this setting.
            Registry.LocalMachine.CreateSubKey(AppModelUnlockKeyPath).SetValue("AllowAllTrustedApps", value, RegistryValueKind.DWord);
        }

        private static object GetAllowAllTrustedApps()
        {
            return Registry.LocalMachine.OpenSubKey(AppModelUnlockKeyPath).GetValue("AllowAllTrustedApps");
        }

        private static object GetKeptSideloadMode()
        {
            // Returns the value the installer keeps so that it can be restored later, or null when
            // the SideloadMode key is absent.
            return Registry.LocalMachine.OpenSubKey($@"{LauncherKeyPath}\SideloadMode")?.GetValue("AllowAllTrustedApps");
        }

        /// <summary>
        /// Mono keeps an open key as it was read, so a key that another process changes is read
        /// anew each time.
        /// </summary>
        private static bool KeyExists(string path)
        {
            using var key = Registry.LocalMachine.OpenSubKey(path);
            return key != null;
        }

        private static bool IsCertificateTrusted()
        {
            using var store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            return store.Certificates.Find(X509FindType.FindBySubjectName, CertificateSubject, false).Count > 0;
        }

        private static bool IsUnpackedInTempFolder()
        {
            // Either unpacked file still being present means the installer did not clean up its
            // temp folder.
            return File.Exists(Path.Combine(TempFolder, "SpotReceiver_package_x64.pfx")) || File.Exists(Path.Combine(TempFolder, "InstallUtil.exe"));
        }

        [Fact]
        public void Install_SetsSideloadModeAndInstallsEveryPart()
        {
            // The arguments are the version, the installer file and a flag. "False" makes the
            // installer enable sideloading and keep the previous value.
            Assert.Equal(0, Run("install", "1.0.0.0", _installerFile, "False"));

            // The constructor set the value to 0, so install switches it to 1 and keeps the 0
            // under SideloadMode.
            Assert.Equal(1, GetAllowAllTrustedApps());
            Assert.Equal(0, GetKeptSideloadMode());
            Assert.True(IsCertificateTrusted());
            Assert.True(File.Exists($@"{ServiceFolder}\KioskStarter.exe"));
            Assert.True(File.Exists($@"{ServiceFolder}\SpotService.exe"));
            // The uninstaller is a copy of the given installer file, which is why its text
            // matches.
            Assert.Equal("installer", File.ReadAllText($@"{ServiceFolder}\Uninstaller.exe"));
            Assert.True(KeyExists(ServiceKeyPath));
            var uninstallKey = Registry.LocalMachine.OpenSubKey(UninstallKeyPath);
            Assert.Equal("LaunchControl", uninstallKey.GetValue("DisplayName"));
            Assert.Equal("1.0.0.0", uninstallKey.GetValue("DisplayVersion"));
            Assert.Equal("GartaNex Technologies", uninstallKey.GetValue("Publisher"));
            Assert.Equal(ServiceFolder, uninstallKey.GetValue("InstallLocation"));
            // The uninstall string quotes the uninstaller's path and appends the "uninstall" verb.
            Assert.Equal($@"""{ServiceFolder}\Uninstaller.exe"" uninstall", uninstallKey.GetValue("UninstallString"));
            Assert.False(IsUnpackedInTempFolder());
        }

        [Fact]
        public void Install_Decoupled_LeavesSideloadModeAsItWas()
        {
            // "True" leaves AllowAllTrustedApps alone, so it stays 0 and no value is kept.
            Assert.Equal(0, Run("install", "1.0.0.0", _installerFile, "True"));

            Assert.Equal(0, GetAllowAllTrustedApps());
            Assert.Null(GetKeptSideloadMode());
            Assert.True(File.Exists($@"{ServiceFolder}\SpotService.exe"));
        }

        [Fact]
        public void Install_WhenAStepFails_ReturnsOneAndRemovesUnpackedFiles()
        {
            // A file placed where the service folder goes makes an install step fail. The test
            // then checks for exit code 1 and for cleanup of the temp folder.
            Directory.CreateDirectory(Path.GetDirectoryName(ServiceFolder));
            File.WriteAllText(ServiceFolder, "a file where the service folder goes");

            Assert.Equal(1, Run("install", "1.0.0.0", _installerFile, "True"));

            Assert.False(IsUnpackedInTempFolder());
        }

        [Fact]
        public void RestoredSideloadMode_WritesBackTheKeptValue()
        {
            Assert.Equal(0, Run("install", "1.0.0.0", _installerFile, "False"));

            // Writes back the kept 0 and removes the kept value.
            Assert.Equal(0, Run("restoredSideloadMode"));

            Assert.Equal(0, GetAllowAllTrustedApps());
            Assert.Null(GetKeptSideloadMode());
        }

        [Fact]
        public void RestoredSideloadMode_WithNothingKept_ChangesNothing()
        {
            // With no SideloadMode key, the current 1 must survive the call.
            SetAllowAllTrustedApps(1);

            Assert.Equal(0, Run("restoredSideloadMode"));

            Assert.Equal(1, GetAllowAllTrustedApps());
        }

        [Fact]
        public void Uninstall_RemovesServiceFolderAndEntry_AndFailsWithNoServiceInstalled()
        {
            Assert.Equal(0, Run("install", "1.0.0.0", _installerFile, "False"));

            Assert.Equal(0, Run("uninstall"));

            Assert.False(KeyExists(ServiceKeyPath));
            Assert.False(Directory.Exists(ServiceFolder));
            Assert.False(KeyExists(UninstallKeyPath));
            // A second uninstall has no service left to remove, so it returns 1.
            Assert.Equal(1, Run("uninstall"));
        }
    }
}
