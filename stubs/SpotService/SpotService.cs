// Stand-in for the product's service program, which is not part of this repository: a service
// named SpotService that does no work, with the installer by which installutil registers it.
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;

namespace SpotService
{
    public class SpotService : ServiceBase
    {
        public SpotService()
        {
            ServiceName = "SpotService";
        }

        private static void Main()
        {
            Run(new SpotService());
        }
    }

    /// <summary>
    /// Mono's ServiceInstaller registers nothing, so the service's entry, where Windows' service
    /// control manager keeps it, is written and removed here.
    /// </summary>
    [RunInstaller(true)]
    public class SpotServiceInstaller : Installer
    {
        private const string ServiceKeyPath = @"SYSTEM\CurrentControlSet\Services\SpotService";

        public SpotServiceInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "SpotService", StartType = ServiceStartMode.Automatic });
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            using RegistryKey serviceKey = Registry.LocalMachine.CreateSubKey(ServiceKeyPath);
            serviceKey.SetValue("ImagePath", typeof(SpotService).Assembly.Location);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKeyPath, false);
        }
    }
}
