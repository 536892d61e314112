/*
 * Returns a temp folder under the machine-wide application data folder. The folder is created on
 * first use, so callers can write into it directly.
 */
using System;
using System.IO;

namespace InstallersCommonClasses
{
    internal class InstallerPaths
    {
        public static string GetInstallerTempPath()
        {
            const string GARTANEX = "GartaNexTechnologies";
            const string TEMP = "Temp";

            var tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GARTANEX, TEMP);

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }
    }
}
