/*
 * Returns the shared installer temp folder, made of two fixed subfolders under the machine-wide
 * application data folder. Each call creates the folder if it is missing, so callers can write
 * into it straight away.
 */
using System;
using System.IO;

namespace InstallersCommonClasses
{
    internal class InstallerPaths
    {
        private const string GartaNex = "GartaNexTechnologies";
        private const string Temp = "Temp";
        
        public static string GetInstallerTempPath()
        {
            var installerTempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GartaNex, Temp);
            if (!Directory.Exists(installerTempPath))
                Directory.CreateDirectory(installerTempPath);

            return installerTempPath;
        }
    }
}
