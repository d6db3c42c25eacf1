/*
 * Opens the hive roots for the current user, the local machine and the classes root, each in two
 * registry views, and wraps them as IRegistryKey.
 */
namespace Foundation.OS.Implementation
{
    using System;
    using Microsoft.Win32;

    internal class RegistryWrapper : IRegistry
    {
        public IRegistryKey OpenUserHive(bool writable)
        {
            // RegistryView.Default follows the process bitness, so a 32-bit process on 64-bit
            // Windows sees the redirected 32-bit view.
            return RegistryKeyWrapper.Wrap(RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default));
        }

        public IRegistryKey OpenUserHiveNoWow(bool writable)
        {
            // On a 64-bit OS this forces the 64-bit view, even from a 32-bit process; on a 32-bit
            // OS only the 32-bit view exists.
            RegistryView view = Environment.Is64BitOperatingSystem
                ? RegistryView.Registry64
                : RegistryView.Registry32;

            return RegistryKeyWrapper.Wrap(RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view));
        }

        public IRegistryKey OpenMachineHive(bool writable)
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            return RegistryKeyWrapper.Wrap(key);
        }

        public IRegistryKey OpenMachineHiveNoWow(bool writable)
        {
            // Uses the same view choice as OpenUserHiveNoWow, applied to the local-machine hive.
            RegistryView view = Environment.Is64BitOperatingSystem
                ? RegistryView.Registry64
                : RegistryView.Registry32;

            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            return RegistryKeyWrapper.Wrap(key);
        }

        public IRegistryKey OpenClassesRootHiveNoWow(bool writable)
        {
            RegistryView view = Environment.Is64BitOperatingSystem
                ? RegistryView.Registry64
                : RegistryView.Registry32;

            // Returns the classes-root hive in the operating system's native view.
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view);
            return RegistryKeyWrapper.Wrap(key);
        }

        public IRegistryKey OpenClassesRootHive(bool writable)
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);
            return RegistryKeyWrapper.Wrap(key);
        }
    }
}
