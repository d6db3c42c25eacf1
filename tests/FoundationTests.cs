/*
 * Tests for the Foundation factory's file-system and registry helpers against the real disk and
 * registry, and for CbfsLoaderHelper resolving an assembly by file name from a given folder. Each
 * test creates, and then removes, its own files or registry key.
 */
using System.IO;
using System.Reflection;
using Foundation;
using Foundation.OS;
using Microsoft.Win32;
using Xunit;

namespace IxreVex.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void FileSystemHelperChecksCopiesReadsAndDeletes()
        {
            // The helper comes from Factory.Instance and works on real files inside a temporary
            // folder.
            var files = Factory.Instance.FileSystemHelper;
            using (var folder = new TempFolder())
            {
                var source = folder.File("source.cfg");
                var copy = folder.File("copy.cfg");
                File.WriteAllLines(source, new[] { "EnableVDI=true", "CacheDelay=30" });

                // ReadLines on the copy must return the source's lines in their original order.
                files.CopyFile(source, copy);
                Assert.Equal(new[] { "EnableVDI=true", "CacheDelay=30" }, files.ReadLines(copy));
                // After the delete the copy must be gone while the source stays.
                files.DeleteFile(copy);

                Assert.True(files.FileExists(source));
                Assert.False(files.FileExists(copy));
                Assert.True(files.DirectoryExists(folder.Path));
            }
        }

        [Fact]
        public void RegistryOpensAKeyOfTheUserHive()
        {
            // The key is written with the platform registry API and read back through the
            // factory's wrapper, so the wrapper is checked against the real user hive.
            const string keyPath = @"Software\IxreVexTests";
            using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("DefaultDriveLetter", "V:");
            }
            try
            {
                using (var hive = Factory.Instance.GetRegistry().OpenUserHive(false))
                using (var key = hive.OpenSubKey(keyPath, false))
                {
                    Assert.Equal("V:", key.GetValue("DefaultDriveLetter"));
                    // A missing subkey must give null rather than throw.
                    Assert.Null(hive.OpenSubKey(keyPath + @"\Missing", false));
                }
            }
            finally
            {
                // The key is removed even when an assertion fails. Passing false means a missing
                // key raises no error.
                Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            }
        }

        [Fact]
        public void CbfsLoaderLoadsTheCallbackAssemblyFromItsFolder()
        {
            using (var folder = new TempFolder())
            {
                // Any assembly stands in for the virtual-drive library here.
                File.Copy(typeof(Factory).Assembly.Location, folder.File("callback.CBFSConnect.dll"));

                // After initialization, a load by file name must resolve to the copy in this
                // folder, which the Location assertion proves.
                CbfsLoaderHelper.Instance.InitializeCbfsLoader(folder.Path);
                var loaded = Assembly.Load("callback.CBFSConnect.dll");

                Assert.Equal(folder.File("callback.CBFSConnect.dll"), loaded.Location);
            }
        }
    }
}
