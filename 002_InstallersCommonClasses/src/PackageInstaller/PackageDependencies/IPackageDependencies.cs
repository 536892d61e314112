/*
 * Supplies the dependency packages to extract and install together with the main bundle.
 */
using System.Collections.Generic;

namespace PackageInstaller.PackageDependencies
{
    public interface IPackageDependencies
    {
        List<PackageDependency> GetPackageDependencies();
    }
}
