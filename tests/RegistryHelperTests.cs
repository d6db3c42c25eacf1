/*
 * Tests for RegistryHelper: autostart entries in the Run and RunOnce keys, the uninstall entry,
 * and the .NET Framework release check. Each test removes the values it adds, and the release test
 * puts back the Release value it changes.
 */
using System;
using Common;
using Microsoft.Win32;
using Xunit;

namespace IxreVex.Tests
{
    /// <summary>
    /// Runs on Mono's file-based registry, which starts without the keys that Windows always has.
    /// </summary>
    public class RegistryHelperTests
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunOnceKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
        private const string DotNetKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string Name = "IxreVexTest";

        private readonly RegistryHelper _helper = new RegistryHelper();

        [Fact]
        public void AddsAndRemovesAnAutostartEntry()
        {
            // CreateSubKey opens the key when it already exists, so this does no harm on a
            // registry that has them. The returned handle is disposed straight away.
            Registry.CurrentUser.CreateSubKey(RunKey).Dispose();
            Registry.CurrentUser.CreateSubKey(RunOnceKey).Dispose();

            // The entry name becomes the value name and the path becomes its data.
            _helper.AddOrUpdateAutomaticallyStart("/opt/client.exe", Name);
            Assert.Equal("/opt/client.exe", Registry.CurrentUser.OpenSubKey(RunKey).GetValue(Name));
            _helper.RemoveAutomaticallyStart(Name);
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue(Name));

            _helper.AddOrUpdateAutomaticallyStartOneTime("/opt/installer.exe", Name);
            Assert.True(_helper.ValueExistsInRunOnce(Name));
            _helper.RemoveAutomaticallyStartOneTime(Name);
            Assert.False(_helper.ValueExistsInRunOnce(Name));
        }

        [Fact]
        public void RegistersFindsAndUnregistersTheUninstallInfo()
        {
            // The test starts by clearing any entry left behind by an earlier run.
            _helper.UnregisterUninstallInfo(false);
            Assert.False(_helper.UninstallInfoExists(false));

            // With false, the entry goes to the current user's uninstall key read below. The
            // string and the integer both keep their types.
            _helper.RegisterUninstallInfo("DisplayName", "IxreVex", false);
            _helper.RegisterUninstallInfo("NoModify", 1, false);
            Assert.True(_helper.UninstallInfoExists(false));
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\IxrevexV2"))
            {
                Assert.Equal("IxreVex", key.GetValue("DisplayName"));
                Assert.Equal(1, key.GetValue("NoModify"));
            }

            _helper.UnregisterUninstallInfo(false);
            Assert.False(_helper.UninstallInfoExists(false));
        }

        [Fact]
        public void DotNetCountsAsInstalledFromRelease461808()
        {
            // The helper reads Release from the machine hive. The old value is saved first and
            // restored in finally.
            using (var key = Registry.LocalMachine.CreateSubKey(DotNetKey))
            {
                var previous = key.GetValue("Release");
                try
                {
                    key.DeleteValue("Release", false);
                    // A missing Release counts as not installed. 461807 is still too low, and
                    // 461808 is the first value accepted.
                    Assert.False(_helper.DotNetIsInstalled());

                    key.SetValue("Release", 461807);
                    Assert.False(_helper.DotNetIsInstalled());

                    key.SetValue("Release", 461808);
                    Assert.True(_helper.DotNetIsInstalled());
                }
                finally
                {
                    // When there was no value before the test, the one it set is removed.
                    if (previous == null)
                        key.DeleteValue("Release", false);
                    else
                        key.SetValue("Release", previous);
                }
            }
        }
    }
}
