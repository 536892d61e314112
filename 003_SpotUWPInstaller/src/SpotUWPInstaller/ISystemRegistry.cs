/*
 * Declares the same registry contracts as InstallersCommonClasses, under this namespace. The two
 * sets are separate types and cannot be used in place of each other.
 */
using Microsoft.Win32;

namespace SpotUWPInstaller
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
