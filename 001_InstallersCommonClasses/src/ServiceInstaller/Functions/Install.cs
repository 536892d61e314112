/*
 * InstallService installs the launcher service in a fixed order. It unpacks embedded resources,
 * sets sideload mode unless the installer is decoupled, and adds the certificate to the machine's
 * TrustedPeople store. It then installs the kiosk starter and the service through helpers, copies
 * the running installer as the uninstaller, and writes the uninstall registry entry. Any exception
 * from these steps makes it return 1 instead of 0, and the unpacked files are removed either way.
 * Uninstall reuses this class's path and file-name constants.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using InstallersCommonClasses;

namespace ServiceInstaller.Functions
{
    internal class Install
    {        
        /// <summary>
        /// Target folder under Program Files (x86); the uninstaller copy is placed here, and
        /// Uninstall deletes the whole folder.
        /// </summary>
        public static readonly string SERVICE_INSTALL_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\DisplayNoteTechnologies\Launcher";
        public static readonly string UNINSTALLER_FILE_NAME = "Uninstaller.exe";
        private static readonly string CERTIFICATE_FILE_NAME = "SpotReceiver_package_x64.pfx";
        public static readonly string INSTALLUTIL_FILE_NAME = "InstallUtil.exe";
        public static readonly string INSTALLUTIL_LIB_FILE_NAME = "InstallUtilLib.dll";

        /// <summary>
        /// Reads resources under the "ServiceInstaller.Files" prefix and reports problems through
        /// Program.Log.
        /// </summary>
        private readonly EmbeddedFiles _embeddedFiles = new EmbeddedFiles("ServiceInstaller.Files", Program.Log);

        public async Task<int> InstallService(string installerFullPath, bool decoupledInstaller)
        {
            int returnValue = 0;
            try
            {
                CopyEmbeddedFiles();

                // Decoupled installers skip the sideload-mode change; every later step still runs.
                if (!decoupledInstaller)
                {
                    Helpers.SideloadMode.SetSideloadMode();
                }

                InstallCertificate();

                var kioskStarter = new Helpers.KioskStarter();
                await kioskStarter.InstallKioskStarter();

                var spotService = new Helpers.SpotService();
                spotService.InstallService();

                // A failed copy is only logged, so the install can still return 0 without an
                // uninstaller file.
                CreateUninstallerFile(installerFullPath);

                var uninstallRegistryUtils = new Helpers.UninstallRegistryUtils();
                uninstallRegistryUtils.CreateUninstallerRegistry();           
            }
            catch (Exception)
            {
                // This catch only maps a failure to exit code 1; CopyEmbeddedFiles and
                // InstallCertificate log their own errors before rethrowing.
                returnValue = 1;
            }

            // Runs after success and failure alike, because the catch above does not rethrow.
            RemoveEmbeddedFiles();

            return returnValue;
        }

        private void CopyEmbeddedFiles()
        {
            try
            {
                // Clears copies left by an earlier run before unpacking fresh ones.
                RemoveEmbeddedFiles();

                _embeddedFiles.CopyEmbeddedFile(CERTIFICATE_FILE_NAME);
                _embeddedFiles.CopyEmbeddedFile(INSTALLUTIL_FILE_NAME);
                _embeddedFiles.CopyEmbeddedFile(INSTALLUTIL_LIB_FILE_NAME);
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("CopyEmbeddedFiles failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw ex;
            }
        }

        private void RemoveEmbeddedFiles()
        {
            _embeddedFiles.RemoveEmbeddedFile(CERTIFICATE_FILE_NAME);
            _embeddedFiles.RemoveEmbeddedFile(INSTALLUTIL_FILE_NAME);
            _embeddedFiles.RemoveEmbeddedFile(INSTALLUTIL_LIB_FILE_NAME);
        }

        private void InstallCertificate()
        {
            try
            {
                // The certificate is expected in the installer temp folder, where
                // CopyEmbeddedFiles has just unpacked it.
                string certificatePath = Path.Combine(InstallerPaths.GetInstallerTempPath(), CERTIFICATE_FILE_NAME);
                // If the certificate file is absent, this step is skipped silently and
                // installation continues.
                if (File.Exists(certificatePath))
                {
                    // MachineKeySet keeps the private key in the machine key store instead of the
                    // user's, and PersistKeySet keeps it after this object is released.
                    X509Certificate2 certificate = new X509Certificate2(certificatePath, "PFX_PASSWORD_PLACEHOLDER", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

                    // Writing to the LocalMachine store usually needs administrator rights; an
                    // access failure is logged and rethrown, which fails the whole install.
                    using (X509Store trustedPeopleStore = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine))
                    {
                        trustedPeopleStore.Open(OpenFlags.ReadWrite);
                        trustedPeopleStore.Add(certificate);
                        trustedPeopleStore.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("InstallCertificate failed, error message: " + ex.Message, true);
                Program.Log.WriteLog("Full Stacktrace: " + ex.StackTrace, true);
                throw ex;
            }
        }

        private void CreateUninstallerFile(string installerFullPath)
        {
            try
            {
                string uninstallerFullName = Path.Combine(SERVICE_INSTALL_PATH, UNINSTALLER_FILE_NAME);
                // Overwrite is true, so a reinstall replaces any existing uninstaller file.
                File.Copy(installerFullPath, uninstallerFullName, true);
            }
            catch (Exception ex)
            {
                Program.Log.WriteLog("Create uninstaller failed: "  + ex.Message, true);
            }
        }
    }
}
