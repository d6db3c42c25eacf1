/*
 * Reads and writes Windows registry entries: per-user Run and RunOnce startup values, an
 * uninstall-info subkey under the Uninstall key (plus its WOW6432Node copy on 64-bit Windows), and
 * the .NET Framework 4 Release number. Each method opens its key in a using block so the handle is
 * disposed after the call. Most methods catch every exception and log it through the optional ILog
 * instead of throwing, but RemoveAutomaticallyStartOneTime and ValueExistsInRunOnce let registry
 * errors reach the caller. When no startup value name is passed, the ProductName of the optional
 * SkinningLabels is used as the value name.
 */
using System;
using System.Linq;
using System.Reflection;
using Common.Skinning;
using Foundation.Logging;
using Microsoft.Win32;

namespace Common
{
    public class RegistryHelper
    {
        /// <summary>
        /// Windows launches the values under Run at every logon of the current user. It launches
        /// the values under RunOnce at the next logon and then deletes them.
        /// </summary>
        private const string WindowsStartupRunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string WindowsStartupRunOnceKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";

        /// <summary>
        /// This key is opened as the parent of UninstallSubkey when deleting, since
        /// DeleteSubKeyTree takes a child name. UninstallKey and WOW6432UninstallKey below are the
        /// full paths of that same child, used for creating and probing.
        /// </summary>
        private const string WindowsUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string WOW6432WindowsUninstallKey = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string UninstallSubkey = @"IxrevexV2";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\IxrevexV2";
        private const string WOW6432UninstallKey = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\IxrevexV2";

        /// <summary>
        /// DotNetIsInstalled compares the Release DWORD stored under this key.
        /// </summary>
        private const string DotNetInstallationKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        private readonly ILog _log;
        private readonly SkinningLabels _skinningLabels;

        /// <summary>
        /// Both arguments are optional. Without a log, every failure below is silent, and without
        /// labels, a call with no startup key passes a null value name to SetValue.
        /// </summary>
        public RegistryHelper(SkinningLabels skinningLabels = null, ILog log = null)
        {
            _skinningLabels = skinningLabels;
            _log = log;
        }

        /// <summary>
        /// SetValue replaces an existing value of the same name, so a second call with a new path
        /// updates the entry instead of adding another.
        /// </summary>
        public void AddOrUpdateAutomaticallyStart(string startupExePath, string startupKey = null)
        {
            try
            {
                using (var rk = Registry.CurrentUser.OpenSubKey(WindowsStartupRunKey, true))
                {
                    // OpenSubKey returns null for a missing key rather than creating it, so
                    // nothing is written in that case.
                    if (rk == null)
                    {
                        _log?.LogError(Assembly.GetExecutingAssembly().GetName().Version.ToString(), "AddAutomaticallyStart: Auto start Key, could not be collected");
                        return;
                    }

                    // A null or empty startupKey falls back to the product name from the labels.
                    if (string.IsNullOrEmpty(startupKey))
                        rk.SetValue(_skinningLabels?.ProductName, startupExePath);
                    else
                        rk.SetValue(startupKey, startupExePath);

                    _log?.LogInfo("Automatically start added.");
                }

            }
            catch (Exception e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "Auto start registration failed.");
            }

        }


        /// <summary>
        /// This follows the same steps as AddOrUpdateAutomaticallyStart but on RunOnce, so the
        /// command runs at the next logon only and must be written again to run again.
        /// </summary>
        public void AddOrUpdateAutomaticallyStartOneTime(string startupExePath, string startupKey = null)
        {
            try
            {
                using (var rk = Registry.CurrentUser.OpenSubKey(WindowsStartupRunOnceKey, true))
                {
                    if (rk == null)
                    {
                        _log?.LogError(Assembly.GetExecutingAssembly().GetName().Version.ToString(), "AddAutomaticallyStart: Auto start Key, could not be collected");
                        return;
                    }

                    if (string.IsNullOrEmpty(startupKey))
                        rk.SetValue(_skinningLabels?.ProductName, startupExePath);
                    else
                        rk.SetValue(startupKey, startupExePath);

                    _log?.LogInfo("Automatically start added.");
                }

            }
            catch (Exception e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "Auto start registration failed.");
            }

        }

        /// <summary>
        /// Only the Run key is touched here; RunOnce values are removed by
        /// RemoveAutomaticallyStartOneTime. A whitespace-only startupKey falls back to the product
        /// name here, while the add methods fall back only on null or empty.
        /// </summary>
        public void RemoveAutomaticallyStart(string startupKey = null)
        {
            try
            {
                using (var rk = Registry.CurrentUser.OpenSubKey(WindowsStartupRunKey, true))
                {
                    if (rk == null)
                    {
                        _log?.LogError(Assembly.GetExecutingAssembly().GetName().Version.ToString(), "RemoveAutomaticallyStart: Auto start key, could not be collected");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(startupKey))
                    {
                        // DeleteValue throws when the value is absent, so existence is checked
                        // first. An absent value returns quietly, without the success log.
                        if (rk.GetValue(_skinningLabels?.ProductName) == null)
                            return;

                        rk.DeleteValue(_skinningLabels?.ProductName);
                    }
                    else
                    {
                        if (rk.GetValue(startupKey) == null)
                            return;
                        rk.DeleteValue(startupKey);
                    }


                    _log?.LogInfo("Automatically start removed");
                }
            }
            catch (Exception e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "Auto start removal failed.");
            }
        }

        /// <summary>
        /// When allUsers is true the method uses HKEY_LOCAL_MACHINE, otherwise HKEY_CURRENT_USER. A
        /// missing parent key makes rk null, and that deletion is skipped. DeleteSubKeyTree throws
        /// when the subkey itself is missing; the catch below logs it, and the method ends before
        /// the WOW6432Node pass.
        /// </summary>
        public void UnregisterUninstallInfo(bool allUsers)
        {
            try
            {
                using (var rk = allUsers ? Registry.LocalMachine.OpenSubKey(WindowsUninstallKey, true) : Registry.CurrentUser.OpenSubKey(WindowsUninstallKey, true))
                {
                    rk?.DeleteSubKeyTree(UninstallSubkey);
                }

                // The WOW6432Node view exists only on 64-bit Windows, where it holds the 32-bit
                // uninstall entries.
                if (Environment.Is64BitOperatingSystem)
                {
                    using (var rk = allUsers ? Registry.LocalMachine.OpenSubKey(WOW6432WindowsUninstallKey, true) : Registry.CurrentUser.OpenSubKey(WOW6432WindowsUninstallKey, true))
                    {
                        rk?.DeleteSubKeyTree(UninstallSubkey);
                    }
                }
            }
            catch (Exception e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "Uninstall info registration failed.");
            }
        }

        /// <summary>
        /// This writes one named value into the uninstall subkey, creating the subkey if needed. It
        /// writes only the native Uninstall path, never the WOW6432Node one. A null value returns
        /// early, but only after CreateSubKey, so the subkey is still created.
        /// </summary>
        public void RegisterUninstallInfo(string name, object value, bool allUsers)
        {
            try
            {
                using (var rk = allUsers ? Registry.LocalMachine.CreateSubKey(UninstallKey) : Registry.CurrentUser.CreateSubKey(UninstallKey))
                {
                    if (value == null)
                        return;
                    rk?.SetValue(name, value);
                }
            }
            catch (Exception e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "Uninstall info registration failed.");
            }
        }

        /// <summary>
        /// Both keys are opened read-only. The native path is checked first, and the WOW6432Node
        /// path is tried only when the native one is missing and Windows is 64-bit. True means
        /// either copy exists, and any exception yields false.
        /// </summary>
        public bool UninstallInfoExists(bool allUsers)
        {
            try
            {
                using (var rk = allUsers ? Registry.LocalMachine.OpenSubKey(UninstallKey) : Registry.CurrentUser.OpenSubKey(UninstallKey))
                {
                    if (rk == null)
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            using (var rkx = allUsers ? Registry.LocalMachine.OpenSubKey(WOW6432UninstallKey) : Registry.CurrentUser.OpenSubKey(WOW6432UninstallKey))
                            {
                                return rkx != null;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "Could not retrieve uninstall info key.");
                return false;
            }
        }

        /// <summary>
        /// There is no catch here, so registry errors reach the caller.
        /// </summary>
        public void RemoveAutomaticallyStartOneTime(string valueName)
        {
            using (var rk = Registry.CurrentUser.OpenSubKey(WindowsStartupRunOnceKey, true))
            {
                if (KeyContainsValue(rk, valueName))
                    rk?.DeleteValue(valueName);
            }
        }

        /// <summary>
        /// A null key counts as not containing the value. LINQ Contains over GetValueNames is an
        /// ordinal, case-sensitive match, so a name that differs only in case reads as absent.
        /// </summary>
        private bool KeyContainsValue(RegistryKey key, string valueName)
        {
            return key != null && key.GetValueNames().Contains(valueName);
        }

        public bool ValueExistsInRunOnce(string valueName)
        {
            using (var rk = Registry.CurrentUser.OpenSubKey(WindowsStartupRunOnceKey))
            {
                return KeyContainsValue(rk, valueName);
            }
        }


        /// <summary>
        /// Checks if .NET version 4.7.2 or later is installed.
        /// </summary>
        /// <returns>True if installed, false if not.</returns>
        public bool DotNetIsInstalled()
        {
            try
            {
                // This is a read-only open of HKEY_LOCAL_MACHINE, and a missing key or Release
                // value falls through to false. The int cast throws if Release is not a DWORD; the
                // catch logs that and returns false.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(DotNetInstallationKey))
                {
                    var releaseKey = registryKey?.GetValue("Release");
                    if (releaseKey != null) return (int) releaseKey >= 461808;
                }
                return false;
            }
            catch (Exception e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "Could not determine if .net is installed");
                return false;
            }
        }
    }

}
