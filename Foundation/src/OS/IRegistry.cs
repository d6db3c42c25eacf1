/*
 * Registry access through interfaces: IRegistry opens a hive root, either in the default view or,
 * for the NoWow methods, in the view that matches the operating system's bitness.
 */
namespace Foundation.OS
{
    using System;
    using Microsoft.Win32;

    public interface IRegistry
    {
        IRegistryKey OpenUserHive(bool writable);
        IRegistryKey OpenUserHiveNoWow(bool writable);
        IRegistryKey OpenMachineHive(bool writable);
        IRegistryKey OpenMachineHiveNoWow(bool writable);
        IRegistryKey OpenClassesRootHiveNoWow(bool writable);
        IRegistryKey OpenClassesRootHive(bool writable);
    }

    /// <summary>
    /// Keys are disposable, so callers dispose each key they open or create, and they check for
    /// null where a missing subkey yields one.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        IRegistryKey OpenSubKey(string path, bool writable);
        void DeleteSubKeyTree(string path, bool throwOnMissingKey);
        void DeleteSubKey(string path, bool throwOnMissingKey);
        IRegistryKey CreateSubKey(string path);
        void SetValue(string name, string value);
        object GetValue(string name);
    }
}
