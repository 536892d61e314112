/*
 * Pairs an embedded resource name with the file name it is written under.
 */
namespace PackageInstaller.PackageDependencies
{
    public class PackageDependency
    {
        public string ResourceName { get; set; }
        public string FileName { get; set; }
    }
}
