/*
 * UninstallService removes the service: it unpacks InstallUtil, has the SpotService helper
 * uninstall the service, deletes the install folder and then removes the uninstall registry entry.
 * Any exception is logged and turns the result into 1, except registry-removal errors, which are
 * only logged.
 */
using System;
using System.IO;
using InstallersCommonClasses;

namespace ServiceInstaller.Functions
{
    internal class Uninstall
    {
        private readonly EmbeddedFiles _embeddedFiles = new EmbeddedFiles("ServiceInstaller.Files", Program.Log);

        public int UninstallService()
        {
            try
            {
                // Only the InstallUtil executable is unpacked here, not the library or certificate
                // that Install unpacks.
                _embeddedFiles.CopyEmbeddedFile(Install.INSTALLUTIL_FILE_NAME);

                var spotService = new Helpers.SpotService();
                spotService.UninstallService();

                // Runs before registry removal; if deleting throws, the registry entry is left in
                // place and 1 is returned.
                RemoveServiceFolderAndChilds();

                RemoveUninstallerRegistry();
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("UninstallService failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                return 1;
            }
            finally
            {
                // Runs on both success and failure so the unpacked tool never stays in the temp
                // folder.
                _embeddedFiles.RemoveEmbeddedFile(Install.INSTALLUTIL_FILE_NAME);
            }

            return  0;
        }

        private void RemoveServiceFolderAndChilds()
        {
            if (Directory.Exists(Install.SERVICE_INSTALL_PATH))
            {
                DirectoryInfo directory = new DirectoryInfo(Install.SERVICE_INSTALL_PATH);

                // Files and subfolders are emptied first because DirectoryInfo.Delete() without
                // the recursive flag throws on a non-empty folder.
                foreach (FileInfo file in directory.GetFiles())
                {
                    file.Delete();
                }

                foreach (DirectoryInfo subdirectory in directory.GetDirectories())
                {
                    subdirectory.Delete(true);
                }
                // When the folder does not exist the method does nothing, so repeated uninstalls
                // do not fail here.
                directory.Delete();
            }
        }

        private void RemoveUninstallerRegistry()
        {
            try
            {
                var uninstallRegistryUtils = new Helpers.UninstallRegistryUtils();
                uninstallRegistryUtils.RemoveUninstallerRegistry();
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("Error removing uninstaller from registry... " + ex.Message, true);
            }
        }
    }
}
