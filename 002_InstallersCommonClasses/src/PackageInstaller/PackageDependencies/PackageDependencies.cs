/*
 * Builds the dependency list from manifest resources of the running assembly whose names start
 * with a fixed prefix, pairing each one with its file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PackageInstaller.PackageDependencies
{
    public class PackageDependencies : IPackageDependencies
    {
        private static readonly string DependencyPrefix = "PackageInstaller.Files.Dependencies.";
        public List<PackageDependency> GetPackageDependencies()
        {
            List<PackageDependency> packageDependencies = new List<PackageDependency>();

            // Each call scans the resources again and builds a new list.
            Assembly.GetExecutingAssembly().GetManifestResourceNames().ToList().ForEach(resource =>
            {
                if (resource.StartsWith(DependencyPrefix))
                    packageDependencies.Add(CreatePackageDependency(resource));

            });

            return packageDependencies;
        }

        private PackageDependency CreatePackageDependency(string resourceName)
        {
            return new PackageDependency
            {
                ResourceName = resourceName,
                FileName = FileNameFromResourceName(resourceName)
            };
        }

        private string FileNameFromResourceName(string resourceName)
        {
            // Replace removes every occurrence of the prefix, not only a leading one;
            // "PackageInstaller.Files.Dependencies.Lib.appx" becomes "Lib.appx".
            return resourceName.Replace(DependencyPrefix, String.Empty); 
        }
    }
}
