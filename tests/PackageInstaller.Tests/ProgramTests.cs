/*
 * Calls PackageInstaller's private Main through reflection with the install, uninstall,
 * comparePacakageInstalled and launchApp commands, and checks the exit codes and what ends up on
 * disk. Packages are looked up through PackageManager, which lists the folders under the user's
 * AppData\Local\Packages. Each test gets its own scratch folder, and Dispose uninstalls after
 * every test, so the next test starts with no package. Parallel runs are turned off for the
 * assembly because every test uses the same package folder and temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Windows.Management.Deployment;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PackageInstaller.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The tests check that the downloaded bundle no longer remains in this folder once an
        /// install has ended.
        /// </summary>
        private static readonly string TempFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GartaNexTechnologies", "Temp");
        /// <summary>
        /// A new GUID per test instance keeps one test's settings files and scripts away from
        /// another's.
        /// </summary>
        private readonly string _workFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ProgramTests()
        {
            Directory.CreateDirectory(_workFolder);
        }

        public void Dispose()
        {
            // This runs even after a test that installed nothing; the uninstall test shows that
            // uninstall returns 0 then.
            Run("uninstall");
            Directory.Delete(_workFolder, true);
        }

        private static int Run(params string[] args)
        {
            // Main is private and static, hence the binding flags. Invoke wraps anything Main
            // throws in a TargetInvocationException.
            var main = Type.GetType("PackageInstaller.Program, PackageInstaller")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { args });
        }

        private static Windows.ApplicationModel.Package FindPackage()
        {
            // Gives null when no package has this name, and throws if two do.
            return new PackageManager().FindPackagesForUser(string.Empty).SingleOrDefault(p => p.Id.Name == "GartaNex.LaunchControl");
        }

        private static string LocalState(Windows.ApplicationModel.Package package)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "AppData", "Local", "Packages", package.Id.FamilyName, "LocalState");
        }

        private string CreateSettingsFile()
        {
            string settingsFile = Path.Combine(_workFolder, "settings.lsf");
            File.WriteAllText(settingsFile, "settings");
            return settingsFile;
        }

        [Fact]
        public void Install_DeploysBundleWithSettings_AndMarksOnlyTheFreshInstall()
        {
            string settingsFile = CreateSettingsFile();

            Assert.Equal(0, Run("install", settingsFile));

            var package = FindPackage();
            Assert.Equal("1.0.0.0", $"{package.Id.Version.Major}.{package.Id.Version.Minor}.{package.Id.Version.Build}.{package.Id.Version.Revision}");
            Assert.Equal("settings", File.ReadAllText(Path.Combine(LocalState(package), "settings.lsf")));
            // The FreshInstall marker is checked after the first install and again after the
            // second install over the same package, where it must be gone.
            Assert.True(File.Exists(Path.Combine(LocalState(package), "FreshInstall")));
            Assert.False(File.Exists(Path.Combine(TempFolder, "SpotReceiver_package_x64.msixbundle")));

            Assert.Equal(0, Run("install", settingsFile));
            Assert.False(File.Exists(Path.Combine(LocalState(package), "FreshInstall")));
        }

        [Fact]
        public void Install_WithoutSettingsFile_CopiesNothing()
        {
            Assert.Equal(0, Run("install"));

            // Without a settings file, LocalState holds exactly one file, the marker.
            Assert.Equal(new[] { "FreshInstall" }, Directory.GetFiles(LocalState(FindPackage())).Select(Path.GetFileName));
        }

        [Fact]
        public void Install_WithMissingSettingsFile_FailsAndRemovesTempFiles()
        {
            Assert.Equal(1, Run("install", Path.Combine(_workFolder, "missing.lsf")));

            Assert.False(File.Exists(Path.Combine(TempFolder, "SpotReceiver_package_x64.msixbundle")));
        }

        [Fact]
        public void ComparePacakageInstalled_ComparesWithInstalledVersion()
        {
            Assert.Equal(0, Run("install"));

            Assert.Equal(1, Run("comparePacakageInstalled", "2.0.0.0"));
            Assert.Equal(0, Run("comparePacakageInstalled", "1.0.0.0"));
            Assert.Equal(-1, Run("comparePacakageInstalled", "one"));
        }

        [Fact]
        public void ComparePacakageInstalled_WithNothingInstalled_ReturnsMinusOne()
        {
            Assert.Equal(-1, Run("comparePacakageInstalled", "1.0.0.0"));
        }

        [Fact]
        public void Uninstall_RemovesPackage_AndSucceedsWhenNothingIsInstalled()
        {
            Assert.Equal(0, Run("install"));
            string packageFolder = Path.GetDirectoryName(LocalState(FindPackage()));

            Assert.Equal(0, Run("uninstall"));
            Assert.False(Directory.Exists(packageFolder));
            Assert.Equal(0, Run("uninstall"));
        }

        [Fact]
        public void LaunchApp_InKioskMode_StartsKioskStarterWithRunLauncher()
        {
            string starter = Path.Combine(_workFolder, "starter.sh");
            string startedWith = Path.Combine(_workFolder, "started");
            // The script writes the arguments it got to a file. It needs a Unix shell and chmod.
            File.WriteAllText(starter, $"#!/bin/sh\necho \"$@\" > {startedWith}\n");
            Process.Start("chmod", $"+x {starter}").WaitForExit();

            Assert.Equal(0, Run("launchApp", "True", starter));
            // launchApp returns without waiting for the starter, so this polls for at most 50 ×
            // 100 ms, that is 5 seconds.
            for (int i = 0; i < 50 && !File.Exists(startedWith); i++)
                Thread.Sleep(100);
            Assert.Equal("run_launcher", File.ReadAllText(startedWith).Trim());

            // A starter path that does not exist makes launchApp return 1.
            Assert.Equal(1, Run("launchApp", "True", Path.Combine(_workFolder, "missing")));
        }
    }
}
