/*
 * Interfaces over registry access, so code can open, create, read, write and delete keys without
 * holding a RegistryKey; SystemRegistryKey implements the key interface.
 */
using Microsoft.Win32;

namespace InstallersCommonClasses
{
    public interface ISystemRegistry
    {
        ISystemRegistryKey OpenSubKey(string name, bool writable);
        object GetValue(string name);
    }

    public interface ISystemRegistryKey
    {
        ISystemRegistryKey CreateSubkey(string name);
        void DeleteSubKeyTree(string name);
        object GetValue(string name);
        void SetValue(string name, object value, RegistryValueKind type);
    }
}
