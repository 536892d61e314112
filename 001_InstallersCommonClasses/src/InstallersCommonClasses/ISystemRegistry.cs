/*
 * Interfaces that wrap registry access, letting callers open, create, read, write and delete keys
 * without Microsoft.Win32 key types; only RegistryValueKind remains for typed writes.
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
