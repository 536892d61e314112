/*
 * Drives the installer's install and uninstall flows and its string resources directly, without
 * the UI. It captures log messages by attaching to the private static logger's event. Dispose
 * detaches that handler, deletes only the temp files that appeared during the test, and removes
 * the trusted certificates. The uninstall test first installs both the package and the service
 * through the flow's own subprocess launcher. The resource test scans the source files for every
 * literal key passed to GetStringResource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SpotUWPInstaller;
using SpotUWPInstaller.Resources;
using SpotUWPLauncher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpotUWPInstaller.Tests
{
    /// <summary>
    /// Runs the flows' parts that touch no WPF type, which Mono does not have.
    /// </summary>
    public class ProcessTests : IDisposable
    {
        private static readonly string TempFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GartaNexTechnologies", "Temp");
        private static readonly string PackagesFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Local", "Packages");

        /// <summary>
        /// This snapshot is taken at construction, so Dispose deletes only the files the test added
        /// and leaves files that were already there.
        /// </summary>
        private readonly string[] _tempFiles = Directory.Exists(TempFolder) ? Directory.GetFiles(TempFolder) : new string[0];
        private readonly List<string> _logMessages = new List<string>();
        /// <summary>
        /// The logger is a private static field, so it is shared across every test instance.
        /// </summary>
        private readonly object _logger = typeof(BaseProcess).GetField("Logger", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private readonly EventHandler<string> _logMessageHandler;

        public ProcessTests()
        {
            _logMessageHandler = (sender, message) => _logMessages.Add(message);
            _logger.GetType().GetEvent("LogMessageEvHandler").AddEventHandler(_logger, _logMessageHandler);
        }

        public void Dispose()
        {
            // The handler must be detached, or the shared logger would keep feeding messages into
            // the lists of disposed test instances.
            _logger.GetType().GetEvent("LogMessageEvHandler").RemoveEventHandler(_logger, _logMessageHandler);
            foreach (string file in Directory.GetFiles(TempFolder).Except(_tempFiles))
                File.Delete(file);
            using var store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectName, "GartaNex Technologies", false));
        }

        private static bool IsUnpackedInTempFolder()
        {
            return File.Exists(Path.Combine(TempFolder, BaseProcess.SERVICE_INSTALLER_FILE_NAME)) || File.Exists(Path.Combine(TempFolder, BaseProcess.PACKAGE_INSTALLER_FILE_NAME));
        }

        [Fact]
        public async Task Install_OnThisHost_IsRefusedByTheWindowsVersionCheck()
        {
            // The test expects this host to fail the minimum Windows version check. The check must
            // run before anything is unpacked, as the last assertion confirms.
            Assert.Equal(1, await new InstallProcess().Install(true, string.Empty, true));

            Assert.Contains(_logMessages, message => message.StartsWith("Minimum Windows version supported is 10.0.17763.0"));
            Assert.False(IsUnpackedInTempFolder());
        }

        [Fact]
        public async Task Uninstall_RemovesThePackageAndTheService()
        {
            // GetTempFileName creates an empty file that serves as the installer argument. The
            // service installer copies it, so it can be deleted after install.
            string installerFile = Path.GetTempFileName();
            var uninstallProcess = new UninstallProcess();
            // The embedded installers are unpacked into the temp folder first, because
            // LaunchSubprocess runs them from there.
            uninstallProcess.CopyEmbeddedFiles();
            Assert.Equal(0, uninstallProcess.LaunchSubprocess(BaseProcess.PACKAGE_INSTALLER_FILE_NAME, "install", false));
            Assert.Equal(0, uninstallProcess.LaunchSubprocess(BaseProcess.SERVICE_INSTALLER_FILE_NAME, $@"install 1.0.0.0 ""{installerFile}"" True", false));
            File.Delete(installerFile);

            Assert.Equal(0, await uninstallProcess.Uninstall());

            Assert.Empty(Directory.GetDirectories(PackagesFolder, "GartaNex.LaunchControl_*"));
            Assert.False(Directory.Exists(BaseProcess.SERVICE_INSTALL_PATH));
            Assert.False(IsUnpackedInTempFolder());
        }

        [Fact]
        public void EveryStringKeyInTheCode_ResolvesToAString()
        {
            string sourceFolder = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test's output folder until it reaches the folder that holds the
            // installer project's source.
            while (!Directory.Exists(Path.Combine(sourceFolder, "003_SpotUWPInstaller")))
                sourceFolder = Path.GetDirectoryName(sourceFolder);

            // Only literal word keys written as GetStringResource("Key") are matched, and keys
            // built at run time are not found.
            var keys = Directory.GetFiles(Path.Combine(sourceFolder, "003_SpotUWPInstaller", "src"), "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"GetStringResource\(""(\w+)""\)").Cast<Match>())
                .Select(match => match.Groups[1].Value)
                .Distinct()
                .ToList();

            // Without this check, a regex that matched nothing would let Assert.All pass on an
            // empty list.
            Assert.NotEmpty(keys);
            // The key is passed as the failure message, so a failure names the key that did not
            // resolve.
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(ResourcesUtils.GetStringResource(key)), key));
        }
    }
}
