/*
 * Tests for the client-side configuration. ClientPcConfigurationManager reads and writes a JSON
 * user file under local application data, VdiHelper keeps one id across instances, and
 * ProgramConfiguration.ReadConfiguration merges a key=value file with registry values. The manager
 * and helper tests first point local application data at a folder of their own through
 * LocalAppData, and only then build the object under test. The ProgramConfiguration tests inject
 * two private fakes, one for the file system and one for the registry, so each source can be
 * turned on or off per test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Foundation.OS;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxreVex.Tests
{
    public class ClientPcConfigurationManagerTests
    {
        [Fact]
        public void LoadsTheUserFileAndSavesAChange()
        {
            // LocalAppData redirects the user-data root so the manager finds the file written
            // below. The second folder gives DataDrive a path that exists, so the manager's file
            // folders can be created inside it.
            using (var appData = new LocalAppData())
            using (var data = new TempFolder())
            {
                // The manager looks for its file in an RfUserData subfolder of local application
                // data, as the UserConfigPath assertion confirms.
                var configFolder = Path.Combine(appData.Folder.Path, "RfUserData");
                Directory.CreateDirectory(configFolder);
                var configFile = Path.Combine(configFolder, "ClientPcConfiguration.cfg");
                // Only UserId and DataDrive are set, so every other setting must come from the
                // manager's defaults.
                File.WriteAllText(configFile, new JObject { ["UserId"] = "John.Doe@Example.com", ["DataDrive"] = data.Path }.ToString());

                var manager = new ClientPcConfigurationManager(new WindowsCredentialManagerHelper());

                Assert.Equal(configFolder, manager.UserConfigPath);
                // UserId comes back lowercased. The expected NetName keeps the id's capitals but
                // drops the '.' and '@' characters.
                Assert.Equal("john.doe@example.com", manager.Configuration.UserId);
                Assert.Equal("JohnDoeExamplecom", manager.Configuration.NetName);
                // FilePath and TempFilePath are expected under DataDrive, and loading must have
                // created both folders.
                Assert.StartsWith(data.Path, manager.Configuration.FilePath);
                Assert.True(Directory.Exists(manager.Configuration.FilePath));
                Assert.True(Directory.Exists(manager.Configuration.TempFilePath));
                // The file sets no DriveLetter, so the default U: applies.
                Assert.Equal("U:", manager.Configuration.DriveLetter);

                // Only DriveLetter changes. The reread file must hold the new letter next to the
                // untouched UserId, which is saved in its lowercased form.
                manager.Configuration.DriveLetter = "X:";
                manager.SaveClientPcConfigFile();

                var saved = JObject.Parse(File.ReadAllText(configFile));
                Assert.Equal("X:", (string)saved["DriveLetter"]);
                Assert.Equal("john.doe@example.com", (string)saved["UserId"]);
            }
        }

        /// <summary>
        /// An empty file and malformed JSON must both give a configuration of defaults, not an
        /// exception.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("{ not json")]
        public void AnEmptyOrBrokenFileFallsBackToTheDefaults(string content)
        {
            // The working folder is process-wide, so it is saved here and restored in finally.
            var workingFolder = Environment.CurrentDirectory;
            using (var appData = new LocalAppData())
            {
                var configFolder = Path.Combine(appData.Folder.Path, "RfUserData");
                Directory.CreateDirectory(configFolder);
                File.WriteAllText(Path.Combine(configFolder, "ClientPcConfiguration.cfg"), content);
                // With no DataDrive the disk lookup fails here and falls back to "C:\", a relative
                // folder on this machine: keep it inside the test's folder.
                Environment.CurrentDirectory = appData.Folder.Path;
                try
                {
                    var configuration = new ClientPcConfigurationManager(new WindowsCredentialManagerHelper()).Configuration;

                    // The expected defaults are no user id, autostart on, logging level 20 and
                    // DataDrive C:\.
                    Assert.Null(configuration.UserId);
                    Assert.True(configuration.AutoStart);
                    Assert.Equal(20, configuration.LoggingLevel);
                    Assert.Equal("C:\\", configuration.DataDrive);
                }
                finally
                {
                    Environment.CurrentDirectory = workingFolder;
                }
            }
        }
    }

    public class VdiHelperTests
    {
        [Fact]
        public void TheIdMadeByOneHelperIsReadByTheNext()
        {
            // The redirected application data folder starts empty, so the first helper can't find
            // an id left by an earlier run.
            using (new LocalAppData())
            {
                // The first helper has to create the id and the second has to read the same one
                // back. Both get the same default configuration.
                var first = new VdiHelper(ProgramConfiguration.DefaultConfiguration).VdiGuid;
                var second = new VdiHelper(ProgramConfiguration.DefaultConfiguration).VdiGuid;

                Assert.StartsWith("Ixrevex-", first);
                Assert.Equal(first, second);
            }
        }
    }

    public class ProgramConfigurationTests
    {
        /// <summary>
        /// FakeFileSystem serves lines only for this exact name, so ReadConfiguration must ask for
        /// the bare file name.
        /// </summary>
        private const string ConfigFile = "ProgramPcConfiguration.cfg";

        [Fact]
        public void ReadsTheVdiSettingsFromTheConfigFile()
        {
            // The '#' line must be skipped as a comment. MetaDataLocaion=Roaming must turn on
            // RoamingMetadataLocation. UserAllowedToSetDriveLetter is absent, so it must stay
            // false.
            var files = new FakeFileSystem(
                "# VDI settings",
                "EnableVDI=true",
                "CacheDelay=30",
                "UserAllowedToSetCacheDelay=true",
                "UserConfigDrive=H:\\config",
                "MetaDataLocaion=Roaming",
                "DefaultDriveLetter=V:",
                "CacheFileLocation=D:\\cache");

            // A registry with no config key leaves the file as the only source.
            var configuration = ProgramConfiguration.ReadConfiguration(ConfigFile, new FakeRegistry(null), files);

            Assert.True(configuration.IsVdiClient);
            Assert.Equal(30, configuration.CacheDeleay);
            Assert.True(configuration.VdiConfiguration.UserAllowedToSetCacheDelay);
            Assert.False(configuration.VdiConfiguration.UserAllowedToSetDriveLetter);
            Assert.Equal("H:\\config", configuration.VdiConfiguration.UserConfigDrive);
            Assert.True(configuration.VdiConfiguration.RoamingMetadataLocation);
            Assert.Equal("V:", configuration.VdiConfiguration.DefaultDriveLetter);
            Assert.Equal("D:\\cache", configuration.VdiConfiguration.CacheFileLocation);
        }

        [Fact]
        public void ReadsTheRegistryAndExpandsAPlaceholderFromTheEnvironment()
        {
            // The variable fills the {IXREVEX_TEST_SHARE} placeholder in CacheFileLocation. It is
            // process-wide, so finally clears it.
            Environment.SetEnvironmentVariable("IXREVEX_TEST_SHARE", "/srv/share");
            try
            {
                // Registry values are typed: the integers 1 and 0 stand for true and false,
                // CacheDelay is an integer, and the paths are strings.
                var registry = new FakeRegistry(new Dictionary<string, object>
                {
                    ["EnableVDI"] = 1,
                    ["CacheDelay"] = 45,
                    ["RoamingMetadataLocation"] = 0,
                    ["DefaultDriveLetter"] = "W:",
                    ["CacheFileLocation"] = "{IXREVEX_TEST_SHARE}/cache",
                    ["UserConfigDrive"] = "calculate"
                });

                var configuration = ProgramConfiguration.ReadConfiguration(ConfigFile, registry, new FakeFileSystem());

                Assert.True(configuration.IsVdiClient);
                Assert.Equal(45, configuration.CacheDeleay);
                Assert.False(configuration.VdiConfiguration.RoamingMetadataLocation);
                Assert.Equal("W:", configuration.VdiConfiguration.DefaultDriveLetter);
                // {IXREVEX_TEST_SHARE}/cache becomes /srv/share/cache, so the braces and the name
                // are replaced by the variable's value.
                Assert.Equal("/srv/share/cache", configuration.VdiConfiguration.CacheFileLocation);
                Assert.Equal("calculate", configuration.VdiConfiguration.UserConfigDrive);
            }
            finally
            {
                Environment.SetEnvironmentVariable("IXREVEX_TEST_SHARE", null);
            }
        }

        [Fact]
        public void AMistypedOrMissingRegistryValueKeepsTheDefault()
        {
            // CacheDelay is the string "45" here, not an integer, so the reader must ignore it
            // rather than parse it.
            var registry = new FakeRegistry(new Dictionary<string, object>
            {
                ["EnableVDI"] = 1,
                ["CacheDelay"] = "45"
            });

            var configuration = ProgramConfiguration.ReadConfiguration(ConfigFile, registry, new FakeFileSystem());

            Assert.True(configuration.IsVdiClient);
            // 60 is the default delay, kept because the string value was rejected. The missing
            // CacheFileLocation stays "calculate", and with no UserConfigDrive, HasUserConfigDrive
            // is false.
            Assert.Equal(60, configuration.CacheDeleay);
            Assert.Equal("calculate", configuration.VdiConfiguration.CacheFileLocation);
            Assert.False(configuration.VdiConfiguration.HasUserConfigDrive);
        }

        [Fact]
        public void WithoutVdiTheDefaultsApply()
        {
            // With no config key in the registry, the file's CacheDelay=90 still applies even
            // though EnableVDI is absent, and the VDI settings keep their defaults.
            var configuration = ProgramConfiguration.ReadConfiguration(ConfigFile, new FakeRegistry(null), new FakeFileSystem("CacheDelay=90"));

            Assert.False(configuration.IsVdiClient);
            Assert.Equal(90, configuration.CacheDeleay);
            Assert.Equal("U:", configuration.VdiConfiguration.DefaultDriveLetter);
            Assert.Equal("calculate", configuration.VdiConfiguration.CacheFileLocation);
        }

        /// <summary>
        /// Serves ProgramPcConfiguration.cfg with the given lines, or no file when there are none.
        /// </summary>
        private class FakeFileSystem : IFileSystemHelper
        {
            /// <summary>
            /// An empty array means FileExists reports false, so the reader acts as if the file
            /// were missing.
            /// </summary>
            private readonly string[] _lines;

            public FakeFileSystem(params string[] lines)
            {
                _lines = lines;
            }

            public bool FileExists(string path) => path == ConfigFile && _lines.Length > 0;
            public IEnumerable<string> ReadLines(string filePath) => _lines;
            /// <summary>
            /// Members the reader is not expected to call throw, so any such call fails the test.
            /// </summary>
            public bool DirectoryExists(string path) => throw new NotSupportedException();
            public void DeleteFile(string path) => throw new NotSupportedException();
            public void CopyFile(string source, string destination) => throw new NotSupportedException();
            public Version GetFileVersion(string path) => throw new NotSupportedException();
        }

        /// <summary>
        /// Both hives hold the config key with the given values, or no config key when null.
        /// </summary>
        private class FakeRegistry : IRegistry, IRegistryKey
        {
            /// <summary>
            /// Null means the config key exists in neither hive.
            /// </summary>
            private readonly Dictionary<string, object> _values;

            public FakeRegistry(Dictionary<string, object> values)
            {
                _values = values;
            }

            /// <summary>
            /// Both hives return this same object, so these tests can't tell which hive the reader
            /// prefers.
            /// </summary>
            public IRegistryKey OpenMachineHive(bool writable) => this;
            public IRegistryKey OpenUserHive(bool writable) => this;
            /// <summary>
            /// Any path other than CONFIG_KEY_PATH gives null, as a missing key would.
            /// </summary>
            public IRegistryKey OpenSubKey(string path, bool writable) =>
                path == ProgramConfiguration.CONFIG_KEY_PATH && _values != null ? this : null;
            /// <summary>
            /// A missing name gives null, which is how the registry reports an absent value.
            /// </summary>
            public object GetValue(string name) => _values.TryGetValue(name, out var value) ? value : null;
            public void Dispose()
            {
            }

            public IRegistryKey OpenUserHiveNoWow(bool writable) => throw new NotSupportedException();
            public IRegistryKey OpenMachineHiveNoWow(bool writable) => throw new NotSupportedException();
            public IRegistryKey OpenClassesRootHiveNoWow(bool writable) => throw new NotSupportedException();
            public IRegistryKey OpenClassesRootHive(bool writable) => throw new NotSupportedException();
            public void DeleteSubKeyTree(string path, bool throwOnMissingKey) => throw new NotSupportedException();
            public void DeleteSubKey(string path, bool throwOnMissingKey) => throw new NotSupportedException();
            public IRegistryKey CreateSubKey(string path) => throw new NotSupportedException();
            public void SetValue(string name, string value) => throw new NotSupportedException();
        }
    }
}
