// Stand-in for Windows.ApplicationModel of the Windows Runtime, which only Windows has: a package
// as the deployment stand-in in Windows.Management.Deployment records it, named from the Identity
// of its manifest.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Windows.ApplicationModel
{
    public class Package
    {
        public PackageId Id { get; }

        internal Package(XElement identity)
        {
            Id = new PackageId(identity);
        }
    }

    public class PackageId
    {
        public string Name { get; }
        public string FamilyName { get; }
        public string FullName { get; }
        public PackageVersion Version { get; }

        /// <summary>
        /// The family name joins the name to a hash of the publisher; the full name adds the
        /// version, as a bundle's does, with no architecture.
        /// </summary>
        internal PackageId(XElement identity)
        {
            Name = (string)identity.Attribute("Name") ?? throw new Exception("Identity has no Name");
            string publisher = (string)identity.Attribute("Publisher") ?? throw new Exception("Identity has no Publisher");
            var version = new Version((string)identity.Attribute("Version") ?? throw new Exception("Identity has no Version"));
            Version = new PackageVersion
            {
                Major = (ushort)version.Major,
                Minor = (ushort)version.Minor,
                Build = (ushort)version.Build,
                Revision = (ushort)version.Revision
            };

            using var sha256 = SHA256.Create();
            byte[] publisherHash = sha256.ComputeHash(Encoding.Unicode.GetBytes(publisher));
            string publisherId = BitConverter.ToString(publisherHash, 0, 6).Replace("-", "").ToLowerInvariant();
            FamilyName = $"{Name}_{publisherId}";
            FullName = $"{Name}_{version}_neutral_~_{publisherId}";
        }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
