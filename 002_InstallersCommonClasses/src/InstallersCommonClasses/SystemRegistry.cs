/*
 * Wraps keys under HKEY_LOCAL_MACHINE in SystemRegistryKey objects, which pass each call straight
 * to the underlying RegistryKey.
 */
using Microsoft.Win32;

namespace InstallersCommonClasses
{
    public class SystemRegistry
    {
        public ISystemRegistryKey OpenSubKey(string name, bool writable)
        {
            // RegistryKey.OpenSubKey returns null for a missing key, and the wrapper stores that
            // value as it is, so the key must exist before its members are used.
            return new SystemRegistryKey(Registry.LocalMachine.OpenSubKey(name, writable));
        }
    }

    public class SystemRegistryKey : ISystemRegistryKey
    {
        private RegistryKey _registryKey;

        public SystemRegistryKey(RegistryKey registryKey)
        {
            _registryKey = registryKey;
        }

        public object GetValue(string name)
        {
            return _registryKey.GetValue(name);
        }

        public ISystemRegistryKey CreateSubkey(string name)
        {
            // The same rule applies to CreateSubKey: the wrapper keeps whatever key it returns.
            return new SystemRegistryKey(_registryKey.CreateSubKey(name));
        }

        public void DeleteSubKeyTree(string name)
        {
            _registryKey.DeleteSubKeyTree(name);
        }

        public void SetValue(string name, object value, RegistryValueKind type)
        {
            _registryKey.SetValue(name, value, type);
        }
    }
}
