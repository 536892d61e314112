/*
 * Extracts resources embedded in the running assembly to disk and deletes the extracted copies. A
 * resource is found by joining the namespace prefix given at construction to the file name with a
 * dot. When no target directory is given, the file goes to the shared installer temp folder from
 * InstallerPaths, which is also the only place RemoveEmbeddedFile looks. Delete failures are
 * logged through the supplied Logs and are not thrown.
 */
using System;
using System.IO;
using System.Reflection;

namespace InstallersCommonClasses
{
    internal class EmbeddedFiles
    {
        private string _resourcesNamespace;

        /// <summary>
        /// Reading throws when the stored prefix is null or empty. The constructor only stores the
        /// value, so a bad prefix surfaces on the first copy, not at construction.
        /// </summary>
        private string ResourcesNamespace
        {
            get
            {
                if (string.IsNullOrEmpty(_resourcesNamespace))
                {
                    throw new Exception("ResourcesNamespace must have a valid string");
                }
                return _resourcesNamespace;
            }
            set
            {
                _resourcesNamespace = value;
            }
        }

        private readonly Logs _log;

        public EmbeddedFiles(string resourcesNamespace, Logs log)
        {
            ResourcesNamespace = resourcesNamespace;
            this._log = log;
        }

        public void CopyEmbeddedFile(string fileName)
        {
            CopyEmbeddedFile(fileName, "");
        }
        public void CopyEmbeddedFile(string fileName, string path)
        {
            // For example, prefix "Res" and file name "setup.exe" look up the resource
            // "Res.setup.exe" and write a file named "setup.exe".
            CopyEmbeddedResource($"{ResourcesNamespace}.{fileName}", fileName, path);
        }

        public void CopyEmbeddedResource(string resourceName, string fileName, string path = "")
        {
            using (Stream resource = System.Reflection.
                Assembly.GetExecutingAssembly().
                GetManifestResourceStream(resourceName))
            {
                // A missing or zero-length resource is skipped silently: no file is created and
                // nothing is logged.
                if (resource == null || resource.Length <= 0)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // File.Create overwrites any existing file of the same name in the target folder.
                using (var file = File.Create(string.IsNullOrEmpty(path) ?
                    Path.Combine(InstallerPaths.GetInstallerTempPath(), fileName) :
                    Path.Combine(path, fileName)))
                {
                    resource.CopyTo(file);
                }
            }
        }

        public void RemoveEmbeddedFile(string fileName)
        {
            try
            {
                var fileToDelete = Path.Combine(InstallerPaths.GetInstallerTempPath(), fileName);
                if (File.Exists(fileToDelete))
                {
                    File.Delete(fileToDelete);
                }
            }
            catch (Exception ex)
            {
                _log.WriteLog("RemoveEmbeddedFile " + fileName + " failed, error message: " + ex.Message, true);
                _log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
            }
        }
    }
}
