/*
 * Extracts resources embedded in the running assembly to disk and deletes the extracted copies. A
 * namespace prefix given at construction is joined with a file name to form the resource name.
 * Files are written to the shared installer temp folder unless a directory is given. Removal
 * always looks in that temp folder, and it logs failures instead of throwing them.
 */
using System;
using System.IO;
using System.Reflection;

namespace InstallersCommonClasses
{
    internal class EmbeddedFiles
    {
        private string _resourcesNamespace;
        private readonly Logs _log;

        /// <summary>
        /// The setter accepts any value, so a null or empty namespace is rejected only here, when a
        /// copy first reads it.
        /// </summary>
        private string ResourcesNamespace
        {
            get
            {
                if (string.IsNullOrEmpty(_resourcesNamespace))
                    throw new Exception("ResourcesNamespace must have a valid string");

                return _resourcesNamespace;
            }

            set => _resourcesNamespace = value;
        }

        public EmbeddedFiles(string resourcesNamespace, Logs log)
        {
            ResourcesNamespace = resourcesNamespace;
            _log = log;
        }

        public void CopyEmbeddedFile(string fileName)
        {
            CopyEmbeddedFile(fileName,"");
        }

        public void CopyEmbeddedFile(string fileName, string path)
        {
            // For example, prefix "PackageInstaller.Files" and file "a.msix" read the resource
            // "PackageInstaller.Files.a.msix".
            CopyEmbeddedResource($"{ResourcesNamespace}.{fileName}", fileName, path);
        }

        public void CopyEmbeddedResource(string resourceName, string fileName, string path = "")
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            // A missing or zero-length resource returns without creating a file or directory.
            if (stream == null || stream.Length == 0)
                return;

            // An empty path sends the file to the installer temp folder; a non-empty path is
            // created if it doesn't exist, and File.Create overwrites any existing file there.
            if(!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);

            using Stream fileToCopy = File.Create(string.IsNullOrEmpty(path) ? Path.Combine(InstallerPaths.GetInstallerTempPath(), fileName): Path.Combine(path, fileName));
            stream.CopyTo(fileToCopy);
        }

        public void RemoveEmbeddedFile(string fileName)
        {
            try
            {
                string embeddedFile = Path.Combine(InstallerPaths.GetInstallerTempPath(), fileName);
                if (File.Exists(embeddedFile))
                    File.Delete(embeddedFile);
            }
            catch (Exception ex)
            {
                _log.WriteLog($"RemoveEmbeddedFile {fileName} failed, error message: {ex.Message}", true);
                _log.WriteLog($"Full Stacktrace: {ex.StackTrace}", true);
            }
        }
        
    }
}
