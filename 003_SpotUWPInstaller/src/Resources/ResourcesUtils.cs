using System.Resources;

namespace SpotUWPInstaller.Resources
{
    public static class ResourcesUtils
    {
        private static readonly ResourceManager Strings = new ResourceManager("SpotUWPInstaller.Resources.Strings", typeof(ResourcesUtils).Assembly);

        /// <summary>
        /// Null for a key that Strings.resx does not hold.
        /// </summary>
        public static string GetStringResource(string key)
        {
            return Strings.GetString(key);
        }
    }
}
