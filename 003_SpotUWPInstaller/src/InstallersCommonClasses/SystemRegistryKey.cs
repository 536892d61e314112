/*
 * Thin wrapper that forwards each call to the RegistryKey it holds, so registry access can be
 * swapped out through ISystemRegistryKey.
 */
using Microsoft.Win32;

namespace InstallersCommonClasses
{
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
            // CreateSubKey opens the subkey if it already exists and creates it otherwise; the
            // result is wrapped again.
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
