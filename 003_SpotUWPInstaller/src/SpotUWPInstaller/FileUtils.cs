/*
 * Holds one shared InstallProcess instance and copies the assembly file of the running code to a
 * given path, replacing any file already there; copy errors reach the caller.
 */
using System.IO;
using System.Reflection;

using SpotUWPLauncher;

namespace SpotUWPInstaller
{
    public static class FileUtils
    {
        public static readonly InstallProcess InstallProcess = new InstallProcess();

        // PUBLIC
        public static void CopyInstaller(string destinationPath)
        {
            try
            {
                File.Copy(Assembly.GetExecutingAssembly().Location, destinationPath, true);
            }
            catch
            {
                throw;
            }
        }
    }
}
