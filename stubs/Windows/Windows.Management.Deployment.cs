// Stand-in for Windows.Management.Deployment of the Windows Runtime: the host's deployment service
// can't be had off Windows. It deploys on files instead: a package is recorded for the user as its
// folder under %UserProfile%\AppData\Local\Packages, holding the bundle's manifest and LocalState.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.Management.Deployment
{
    /// <summary>
    /// Only ForceApplicationShutdown is defined, with the value 1 it has in Windows, which also
    /// defines None as 0; AddPackageAsync here ignores the options it is given.
    /// </summary>
    public enum DeploymentOptions
    {
        ForceApplicationShutdown = 1
    }

    public class DeploymentResult
    {
        public string ErrorText { get; internal set; } = string.Empty;
        public Exception ExtendedErrorCode { get; internal set; }
    }

    /// <summary>
    /// Runs its work on a pool thread. A Completed handler set after the work has ended is called
    /// at once.
    /// </summary>
    public class DeploymentOperation
    {
        private readonly object _lock = new object();
        private readonly DeploymentResult _result = new DeploymentResult();
        private Action<DeploymentOperation, AsyncStatus> _completed;

        public AsyncStatus Status { get; private set; } = AsyncStatus.Started;
        public Exception ErrorCode { get; private set; }

        /// <summary>
        /// Setting the handler a second time just replaces it here, where a Windows Runtime
        /// operation allows the Completed handler to be set only once.
        /// </summary>
        public Action<DeploymentOperation, AsyncStatus> Completed
        {
            get => _completed;
            set
            {
                lock (_lock)
                {
                    _completed = value;
                    if (Status == AsyncStatus.Started)
                        return;
                }
                value?.Invoke(this, Status);
            }
        }

        internal DeploymentOperation(Action work)
        {
            Task.Run(() => Run(work));
        }

        public DeploymentResult GetResults()
        {
            return _result;
        }

        private void Run(Action work)
        {
            AsyncStatus status = AsyncStatus.Completed;
            try
            {
                work();
            }
            catch (Exception ex)
            {
                status = AsyncStatus.Error;
                ErrorCode = ex;
                _result.ErrorText = ex.Message;
                _result.ExtendedErrorCode = ex.InnerException ?? ex;
            }

            Action<DeploymentOperation, AsyncStatus> completed;
            lock (_lock)
            {
                Status = status;
                completed = _completed;
            }
            completed?.Invoke(this, status);
        }
    }

    public class PackageManager
    {
        private const string BundleManifestEntry = "AppxMetadata/AppxBundleManifest.xml";
        private const string ManifestFileName = "AppxBundleManifest.xml";

        private static string PackagesPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Local", "Packages");

        /// <summary>
        /// Every dependency must be a readable file; the bundle must be a zip holding a manifest
        /// with an Identity.
        /// </summary>
        public DeploymentOperation AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            // Instead of registering the package as Windows does, this checks that each dependency
            // opens, reads the bundle manifest, and records it under the family name with an empty
            // LocalState folder.
            return new DeploymentOperation(() =>
            {
                foreach (Uri dependencyUri in dependencyPackageUris)
                    ReadFile(dependencyUri, path => { File.OpenRead(path).Dispose(); return path; });

                var (manifest, package) = ReadFile(packageUri, path =>
                {
                    using ZipArchive bundle = ZipFile.OpenRead(path);
                    ZipArchiveEntry entry = bundle.GetEntry(BundleManifestEntry) ?? throw new Exception($"{BundleManifestEntry} not found");
                    using Stream stream = entry.Open();
                    XDocument bundleManifest = XDocument.Load(stream);
                    return (bundleManifest, new Package(GetIdentity(bundleManifest)));
                });

                string packageFolder = Path.Combine(PackagesPath, package.Id.FamilyName);
                Directory.CreateDirectory(Path.Combine(packageFolder, "LocalState"));
                manifest.Save(Path.Combine(packageFolder, ManifestFileName));
            });
        }

        public DeploymentOperation RemovePackageAsync(string packageFullName)
        {
            return new DeploymentOperation(() =>
            {
                var package = FindPackagesForUser(string.Empty).FirstOrDefault(p => p.Id.FullName == packageFullName)
                    ?? throw new Exception($"Package {packageFullName} is not installed");
                Directory.Delete(Path.Combine(PackagesPath, package.Id.FamilyName), true);
            });
        }

        /// <summary>
        /// Only the current user's packages are recorded, whatever the user security identifier.
        /// </summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            if (!Directory.Exists(PackagesPath))
                return Enumerable.Empty<Package>();

            return Directory.GetDirectories(PackagesPath)
                .Select(folder => Path.Combine(folder, ManifestFileName))
                .Where(File.Exists)
                .Select(manifestPath => new Package(GetIdentity(XDocument.Load(manifestPath))))
                .ToList();
        }

        private static XElement GetIdentity(XDocument manifest)
        {
            return manifest.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Identity")
                ?? throw new Exception("The manifest has no Identity");
        }

        private static T ReadFile<T>(Uri fileUri, Func<string, T> read)
        {
            try
            {
                return read(fileUri.LocalPath);
            }
            catch (Exception ex)
            {
                throw new Exception($"Deployment failed reading {fileUri.LocalPath}: {ex.Message}", ex);
            }
        }
    }
}
