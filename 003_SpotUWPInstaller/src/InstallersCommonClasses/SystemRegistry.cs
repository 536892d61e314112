/*
 * Opens a key under HKEY_LOCAL_MACHINE and wraps it in the ISystemRegistryKey abstraction.
 */
using Microsoft.Win32;

namespace InstallersCommonClasses
{
    public class SystemRegistry
    {
        public ISystemRegistryKey OpenSubKey(string name, bool writable)
        {
            return new SystemRegistryKey(Registry.LocalMachine.OpenSubKey(name, writable));
        }
    }
}
