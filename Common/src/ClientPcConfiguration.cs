/*
 * Builds the per-user client settings at startup. It reads the program-wide configuration from the
 * application base directory and picks a user config folder that depends on VDI settings. It then
 * loads the user's JSON settings or defaults, and fills in derived paths, the data drive and
 * version data. Loading and validation log their errors instead of throwing, so fields can stay
 * unset after a failure. The AD check may store a login credential when the Windows user belongs
 * to a configured group. SaveClientPcConfigFile revalidates the settings and writes them back as
 * JSON to the folder they were read from.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Foundation.Logging;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// Holds one VDI user GUID string, set through the constructor and still writable through the
    /// public setter.
    /// </summary>
    public class ClientVdiUserId
    {
        public string UserGuid { get; set; }

        public ClientVdiUserId(string newUserGuid)
        {
            UserGuid = newUserGuid;
        }
    }

    /// <summary>
    /// Per-user settings persisted as JSON in ClientPcConfiguration.cfg. Every public property is
    /// serialized, including the nested UserData, whose JsonIgnore members stay out of the file.
    /// UserConfigPath, LocalStorageConnectionString, JournalPath and LogPath are recomputed on
    /// every load, so values edited in the file do not last.
    /// </summary>
    public class ClientPcConfiguration
    {
        public string UserId { get; set; }
        public string UserValid { get; set; }
        public bool SettingsValid { get; set; }
        public string DeviceId { get; set; }
        public string UserConfigPath { get; set; }
        public string LocalStorageConnectionString { get; set; }
        public string DataDrive { get; set; }
        public string FilePath { get; set; }
        public string TempFilePath { get; set; }
        public string LogPath { get; set; }
        public string JournalPath { get; set; }
        public int LoggingLevel { get; set; }
        public string DriveLetter { get; set; }
        public string DriveName { get; set; }
        public bool DebugMode { get; set; }
        public ClientType ClientType { get; set; }
        public bool AutoStart { get; set; }
        public string OverwriteLanguage { get; set; }
        public VersionInfo VersionInfo { get; set; }
        public VersionInfo LanguageVersionInfo { get; set; }
        public int CacheDelay { get; set; }
        /// <summary>
        /// Legacy switch for both toast kinds. ValidateConfig copies it into whichever of the
        /// incoming and outgoing flags are still null, then sets it to null, so the next save drops
        /// its value.
        /// </summary>
        public bool? DisableFileToast { get; set; }
        public bool? DisableIncomingFilesToasts { get; set; }
        public bool? DisableOutgoingFilesToasts { get; set; }
        public User UserData { get; set; }
        public string PrimaryUrl { get; set; }
        /// <summary>
        /// Defaults to UserId and always has every '@' and '.' removed; a name with two dots and
        /// one @ comes out three characters shorter.
        /// </summary>
        public string NetName { get; set; }
        public bool IsBetaVersion { get; set; }
        public int UpdateCheckInterval { get; set; }
        public bool UserInMultipleCompanies { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public string UserCompanyName { get; set; }
        public string UserProfilePicture { get; set; }
        public string OAuthDeviceId { get; set; }
        public bool OAuthEnabled { get; set; }
        public string UmbrellaAuthority { get; set; }
        public string UserInputDomain { get; set; }
    }

    public class ClientPcConfigurationManager
    {
        /// <summary>
        /// Program-wide settings file, read from the application base directory rather than from
        /// the user folder.
        /// </summary>
        private const string ProgramConfigFileName = "ProgramPcConfiguration.cfg";
        /// <summary>
        /// Local database file name; it is combined with UserConfigPath to form
        /// LocalStorageConnectionString.
        /// </summary>
        private const string LocalStorageDataBaseName = "data.db";
        private readonly WindowsCredentialManagerHelper _credentialManager;
        private readonly ILog _log;
        private readonly string _programPath;
        /// <summary>
        /// VDI user GUID; used only as the last folder of the config path when a VDI user config
        /// drive is set.
        /// </summary>
        private readonly string _vdiGuid;
        private ProgramConfiguration _programConfiguration;

        /// <summary>
        /// Order matters. The program configuration must be loaded before VdiHelper and
        /// CalculateConfigPath read it. UserConfigPath must be set before BuildConfiguration,
        /// because loading and validation build their file paths from it. The log is optional: with
        /// null, LogInfo and LogException do nothing.
        /// </summary>
        public ClientPcConfigurationManager(WindowsCredentialManagerHelper credentialManager, ILog log = null)
        {
            _credentialManager = credentialManager;
            _log = log;
            _programPath = AppDomain.CurrentDomain.BaseDirectory;
            LoadProgramConfig();
            _vdiGuid = new VdiHelper(_programConfiguration, _log).VdiGuid;
            UserConfigPath = CalculateConfigPath();
            BuildConfiguration();
        }

        public ProgramConfiguration ProgramConfiguration => _programConfiguration;

        /// <summary>
        /// Shared default instance built once per process; ValidateConfig reads its LoggingLevel.
        /// FallBackToDefault calls GetDefaultConfiguration again instead, so the live Configuration
        /// is never this shared object.
        /// </summary>
        public static ClientPcConfiguration DefaultConfiguration { get; } = GetDefaultConfiguration();

        /// <summary>
        /// Set by LoadConfig, either from the user's file or from fresh defaults.
        /// </summary>
        public ClientPcConfiguration Configuration { get; private set; }

        public string UserConfigPath { get; }

        /// <summary>
        /// Win32 EFS call that decrypts a file or directory in place. The second argument is
        /// reserved and must be zero, and failure is reported through the bool result rather than
        /// an exception.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DecryptFile(string path, int reservedMustBeZero);

        /// <summary>
        /// Chooses the user settings folder. A VDI client whose user config drive is set and is not
        /// the calculate marker gets a per-user subfolder: drive "H:\" gives "H:\RfUserData\&lt;vdi
        /// guid&gt;". Other VDI clients use roaming AppData when RoamingMetadataLocation is set and
        /// local AppData when it is not. Non-VDI clients always use local AppData\RfUserData.
        /// </summary>
        private string CalculateConfigPath()
        {
            if (_programConfiguration.IsVdiClient)
            {
                if (_programConfiguration.VdiConfiguration.HasUserConfigDrive &&
                    _programConfiguration.VdiConfiguration.UserConfigDrive != VdiConfiguration.USER_DRIVE_CALCULATE_MAGIC_VALUE)
                    return Path.Combine(_programConfiguration.VdiConfiguration.UserConfigDrive, "RfUserData",
                        _vdiGuid);
                if (_programConfiguration.VdiConfiguration.RoamingMetadataLocation)
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "RfUserData");
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RfUserData");
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RfUserData");
        }

        /// <summary>
        /// Load must run before validation, which fills in what the loaded or default settings
        /// leave empty.
        /// </summary>
        private void BuildConfiguration()
        {
            LoadConfig();
            ValidateConfig();
        }

        /// <summary>
        /// Reads ProgramPcConfiguration.cfg from the base directory; any exception that reaches
        /// this method is not caught here and goes to the constructor's caller.
        /// </summary>
        private void LoadProgramConfig()
        {
            var programConfigPath = Path.Combine(_programPath, ProgramConfigFileName);
            _programConfiguration = ProgramConfiguration.ReadConfiguration(programConfigPath);
        }

        /// <summary>
        /// A missing, empty or unreadable settings file falls back to fresh defaults in the
        /// innermost catch. If a later step throws, the file is deleted so the next start reads
        /// defaults, and only the client type and SSO check are redone; NetName cleanup is then
        /// left to SetNetName during validation. Any error escaping that is logged as a permanent
        /// load failure, and the remaining steps are skipped.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                // Created first so the settings file, database, journal and logs have a folder;
                // creation errors are only logged.
                CreateHiddenDirectory(UserConfigPath);
                var pcConfigPath = Path.Combine(UserConfigPath, "ClientPcConfiguration.cfg");

                try
                {
                    try
                    {
                        if (File.Exists(pcConfigPath))
                        {
                            var jsonFileString = File.ReadAllText(pcConfigPath);
                            if (!string.IsNullOrEmpty(jsonFileString))
                                Configuration =
                                    JsonConvert.DeserializeObject<ClientPcConfiguration>(jsonFileString);
                            else
                                FallBackToDefault();
                        }
                        else
                        {
                            FallBackToDefault();
                        }
                    }
                    catch
                    {
                        FallBackToDefault();
                    }
                    // Forced after every load, so a different ClientType stored in the file never
                    // survives.
                    Configuration.ClientType = ClientType.PcClient;
                    // Runs after Configuration is assigned, because its log line reads
                    // Configuration.UserId.
                    CheckForAdSso();

                    // An empty NetName takes UserId, or an empty string when UserId is null; then
                    // every '@' and '.' is removed.
                    if (string.IsNullOrEmpty(Configuration.NetName))
                        Configuration.NetName = Configuration.UserId ?? string.Empty;
                    Configuration.NetName = Configuration.NetName.Replace("@", "");
                    Configuration.NetName = Configuration.NetName.Replace(".", "");
                }
                catch (Exception e)
                {
                    LogException(e, "LOAD Failed.");
                    try
                    {
                        File.Delete(pcConfigPath);
                    }
                    catch (Exception err)
                    {
                        LogException(err, "LOAD Failed - error deleting the config.");
                    }
                    Configuration.ClientType = ClientType.PcClient;
                    CheckForAdSso();
                }
                Configuration.UserConfigPath = UserConfigPath;
                Configuration.LocalStorageConnectionString = Path.Combine(UserConfigPath, LocalStorageDataBaseName);

                // A path starting with a backslash, such as a UNC path, gets two more leading
                // backslashes: "\\srv\x\data.db" becomes "\\\\srv\x\data.db". Drive-letter paths
                // are left as they are.
                if (Configuration.LocalStorageConnectionString.StartsWith("\\"))
                    Configuration.LocalStorageConnectionString = "\\\\" + Configuration.LocalStorageConnectionString;
            }
            catch (Exception e)
            {
                LogException(e, "LOAD Failed permanently.");
            }
        }

        /// <summary>
        /// Assigns a new default object each time, never the shared DefaultConfiguration.
        /// </summary>
        private void FallBackToDefault()
        {
            Configuration = GetDefaultConfiguration();
        }

        /// <summary>
        /// Only LoggingLevel 20 and AutoStart true differ from type defaults; the other fields stay
        /// at their defaults until ValidateConfig or other code sets them.
        /// </summary>
        private static ClientPcConfiguration GetDefaultConfiguration()
        {
            var defaultConfiguration = new ClientPcConfiguration
            {
                LoggingLevel = 20,
                AutoStart = true
            };
            return defaultConfiguration;
        }

        /// <summary>
        /// Fills missing or derived values and creates the folders they name. Everything sits in
        /// one try, so the first exception skips all later steps (for example version info and
        /// NetName) and is only logged. It runs at startup and again before each save, so repeating
        /// it must give the same result.
        /// </summary>
        private void ValidateConfig()
        {
            try
            {
                if (_programConfiguration.IsVdiClient)
                {
                    // VDI policy replaces the user's data drive unless the cache location is the
                    // marker value, and replaces the cache delay unless users may set it. The
                    // drive letter is always taken from VDI settings, and an empty one becomes
                    // "U:" below.
                    if (_programConfiguration.VdiConfiguration.CacheFileLocation != VdiConfiguration.CACHE_FILE_LOCATION_MAGIC_VALUE)
                        Configuration.DataDrive = _programConfiguration.VdiConfiguration.CacheFileLocation;
                    if (!_programConfiguration.VdiConfiguration.UserAllowedToSetCacheDelay)
                        Configuration.CacheDelay = _programConfiguration.CacheDeleay;
                    Configuration.DriveLetter = _programConfiguration.VdiConfiguration.DefaultDriveLetter;
                }
                // A data drive is picked only when none is set, so once saved, the chosen drive
                // stays across loads.
                if (string.IsNullOrEmpty(Configuration.DataDrive))
                {
                    var localFixedDisk = new LocalFixedDisk();
                    try
                    {
                        var allFixedDisks = GetAvailableDisks();

                        foreach (var disk in allFixedDisks)
                        {
                            LogInfo("Fixed Drive: {0} - Size {1} - free : {2}", disk.Name, disk.Size, disk.FreeSpace);
                            // A disk replaces the current pick only with more than 10,000,000
                            // bytes of extra free space, so near ties keep the earlier disk. For
                            // example, C: with 50,000,000,000 free and D: with 50,005,000,000
                            // keeps C:, since 5,000,000 is under the margin.
                            if (disk.FreeSpace > localFixedDisk.FreeSpace + 10000000)
                                localFixedDisk = disk;
                        }
                        // Keeps the first two characters of the WMI drive name, so "D:" becomes
                        // "D:\". If this block throws, the catch logs it and the next block falls
                        // back to "C:\".
                        Configuration.DataDrive = localFixedDisk.Name.Substring(0, 2) + "\\";
                        LogInfo("Selected Drive: {0} - Size {1} - free : {2}", localFixedDisk.Name, localFixedDisk.Size,
                            localFixedDisk.FreeSpace);
                    }
                    catch (Exception e)
                    {
                        LogException(e, "Find disk error.");
                    }
                    try
                    {
                        if (string.IsNullOrEmpty(Configuration.DataDrive))
                            Configuration.DataDrive = "C:\\";
                    }
                    catch (Exception e)
                    {
                        LogException(e, "Data drive error.");
                    }
                }

                // A null DeviceId becomes empty; an existing empty id is kept as it is.
                if (Configuration.DeviceId == null)
                    Configuration.DeviceId = "";

                CreateHiddenDirectory(Path.Combine(Configuration.DataDrive, "IxreVex"));
                // Per-user file and temp folders are set up only once UserId is known; until then
                // FilePath and TempFilePath keep their loaded values. The paths use UserId before
                // it is lowercased below, which names the same folder on the usual
                // case-insensitive Windows file systems.
                if (!string.IsNullOrEmpty(Configuration.UserId)) 
                {
                    Configuration.TempFilePath = Path.Combine(Configuration.DataDrive, "IxreVex",
                    Configuration.UserId, "Dtemp");
                    CreateHiddenDirectory(Configuration.TempFilePath);
                    Configuration.FilePath = Path.Combine(Configuration.DataDrive, "IxreVex", Configuration.UserId,
                        "Files");
                    CreateHiddenDirectory(Configuration.FilePath);
                }
                // Journal and log folders live under UserConfigPath, not on the data drive.
                Configuration.JournalPath = Path.Combine(UserConfigPath, "LocalJournal");
                CreateHiddenDirectory(Configuration.JournalPath);

                if (string.IsNullOrEmpty(Configuration.DriveLetter))
                    Configuration.DriveLetter = "U:";
                Configuration.LogPath = Path.Combine(UserConfigPath, "Logs");
                CreateHiddenDirectory(Configuration.LogPath);

                // Both 0 and -1 count as unset and become the default level 20; any other value,
                // even a different negative one, is kept.
                if (Configuration.LoggingLevel == 0)
                    Configuration.LoggingLevel = DefaultConfiguration.LoggingLevel;

                if (Configuration.LoggingLevel == -1)
                    Configuration.LoggingLevel = DefaultConfiguration.LoggingLevel;

                // Only null gets the default name; an empty string from the file is kept.
                if (Configuration.DriveName == null)
                    Configuration.DriveName = ";IxreVex; ";

                // An unset language takes the current UI culture name, such as "de-DE". Once
                // saved, later changes to the Windows UI culture no longer apply.
                if (string.IsNullOrEmpty(Configuration.OverwriteLanguage))
                {
                    var currentCulture = CultureInfo.CurrentUICulture.Name;
                    Configuration.OverwriteLanguage = currentCulture;
                }

                LoadVersionInfo();
                // Lowercased in place, so the next save writes the lowercase form.
                if (!string.IsNullOrEmpty(Configuration.UserId))
                    Configuration.UserId = Configuration.UserId.ToLower();
                // Example: DisableFileToast true with both specific flags null makes both true. A
                // specific flag that is already set keeps its value, and with everything null both
                // become false.
                if (!Configuration.DisableIncomingFilesToasts.HasValue)
                    Configuration.DisableIncomingFilesToasts = Configuration.DisableFileToast ?? false;
                if (!Configuration.DisableOutgoingFilesToasts.HasValue)
                    Configuration.DisableOutgoingFilesToasts = Configuration.DisableFileToast ?? false;
                Configuration.DisableFileToast = null;

                SetNetName();
                // VersionInfo comes from LoadVersionInfo above; if that threw, this line is
                // skipped along with the rest of the try.
                LogInfo("Version : {0}, BETA : {1}", Configuration.VersionInfo.VersionNumber,
                    Configuration.VersionInfo.BetaNumber);
            }
            catch (Exception e)
            {
                LogException(e, "Validate Config error.");
            }
        }

        /// <summary>
        /// Reads Version.info and VersionLanguage.info from the program folder and uses built-in
        /// versions when a file is missing. A file that exists but cannot be read or parsed throws
        /// to the caller: ValidateConfig logs it, while ReloadVersionInfo passes it on.
        /// </summary>
        private void LoadVersionInfo()
        {
            VersionInfo versionInfo;

            var versionPath = Path.Combine(_programPath, "Version.info");
            var versionLanguagePath = Path.Combine(_programPath, "VersionLanguage.info");
            if (File.Exists(versionPath))
                versionInfo = JsonConvert.DeserializeObject<VersionInfo>(File.ReadAllText(versionPath));
            else
                versionInfo = new VersionInfo
                {
                    Name = "start",
                    Type = VersionType.NormalUpdate,
                    VersionNumber = "V20R00M00"
                };
            // PublicVersion is the beta number for beta installs and the release number otherwise.
            // The built-in fallback sets no BetaNumber, so a beta install without Version.info
            // gets that property's default.
            versionInfo.PublicVersion = Configuration.IsBetaVersion ? versionInfo.BetaNumber : versionInfo.VersionNumber;
            var versionLanguageInfo = File.Exists(versionLanguagePath)
                ? JsonConvert.DeserializeObject<VersionInfo>(File.ReadAllText(versionLanguagePath))
                : new VersionInfo {VersionNumber = "V2R01M00", Type = VersionType.NormalUpdate};

            Configuration.VersionInfo = versionInfo;
            Configuration.LanguageVersionInfo = versionLanguageInfo;
        }

        /// <summary>
        /// Repeats the NetName cleanup from LoadConfig. Running it again changes nothing, and it
        /// covers the case where loading failed before that cleanup ran.
        /// </summary>
        private void SetNetName()
        {
            if (string.IsNullOrEmpty(Configuration.NetName))
                Configuration.NetName = Configuration.UserId ?? string.Empty;
            Configuration.NetName = Configuration.NetName.Replace("@", "");
            Configuration.NetName = Configuration.NetName.Replace(".", "");
        }


        /// <summary>
        /// Walks WMI from physical drives to partitions to logical disks, skipping drives whose
        /// interface is USB or 1394. Each level is an associators query keyed by the DeviceID from
        /// the level above, and the result has one entry per logical disk with name, model, label,
        /// free space and size. Exceptions are not caught here; the disk-selection catch in
        /// ValidateConfig handles them.
        /// </summary>
        private System.Collections.Generic.List<LocalFixedDisk> GetAvailableDisks()
        {
            var localFixedDrives = new System.Collections.Generic.List<LocalFixedDisk>();
            var physicalDisk =
                new System.Management.ManagementObjectSearcher(
                    "select DeviceID, InterfaceType, Model from Win32_DiskDrive");

            // InterfaceType is compared exactly, so only the strings "USB" and "1394" are excluded
            // and any other value passes.
            foreach (System.Management.ManagementObject drive in physicalDisk.Get())
                if (drive.GetPropertyValue("InterfaceType").ToString() != "USB" &&
                    drive.GetPropertyValue("InterfaceType").ToString() != "1394")
                {
                    var disks = new System.Management.ManagementObjectSearcher("associators of " +
                                                                         "{Win32_DiskDrive.DeviceID='" +
                                                                         drive.GetPropertyValue("DeviceID") + "'} " +
                                                                         "where AssocClass = Win32_DiskDriveToDiskPartition");

                    foreach (System.Management.ManagementObject partition in disks.Get())
                        if (partition != null)
                        {
                            var queryDisks =
                                new System.Management.ManagementObjectSearcher("associators of " +
                                                                         "{Win32_DiskPartition.DeviceID='" +
                                                                         partition.GetPropertyValue("DeviceID") + "'} " +
                                                                         "where AssocClass= Win32_LogicalDiskToPartition");

                            foreach (System.Management.ManagementObject disk in queryDisks.Get())
                                if (disk != null)
                                {
                                    var queryPartitions =
                                        new System.Management.ManagementObjectSearcher("select FreeSpace, Size, VolumeName from Win32_LogicalDisk " +
                                                                 "where Name='" +
                                                                 disk.GetPropertyValue("Name") + "'");
                                    // Win32_LogicalDisk reports FreeSpace and Size as unsigned
                                    // 64-bit values, which arrive boxed as ulong and are unboxed
                                    // directly.
                                    foreach (System.Management.ManagementObject queryDisk in queryPartitions.Get())
                                    {
                                        var localFixedDrive = new LocalFixedDisk
                                        {
                                            Name = disk["Name"].ToString(),
                                            Model = drive["Model"].ToString(),
                                            Volume = queryDisk["VolumeName"].ToString(),
                                            FreeSpace = (ulong) queryDisk["FreeSpace"],
                                            Size = (ulong) queryDisk["Size"]
                                        };

                                        localFixedDrives.Add(localFixedDrive);
                                    }
                                }
                        }
                }
            return localFixedDrives;
        }

        private void CheckForAdSso()
        {
            try
            {
                LogInfo("SSO Test");
                string adSsoValue;
                // CreateSubKey opens the key and creates it when missing; a value that is not a
                // string makes the cast throw into the catch below.
                using (var subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\IxreVexV2"))
                {
                    adSsoValue = (string)subKey?.GetValue("AD-SSO-Group");
                }

                if (adSsoValue == null)
                    return;

                LogInfo("SSO detected : {0}", adSsoValue);
                var windowsIdentity = WindowsIdentity.GetCurrent();

                // Names without a backslash skip the lookup, and nothing is saved.
                if (windowsIdentity.Name.Contains(@"\"))
                {
                    // Splits at every backslash; the first part is the domain and the second the
                    // sAMAccountName.
                    var nameSplit = windowsIdentity.Name.Split('\\');
                    var domainName = nameSplit[0];
                    var loginName = nameSplit[1];
                    var domainContext = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domainName);
                    var domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(domainContext);
                    var root = domain.GetDirectoryEntry();

                    // The login name is escaped before it goes into the LDAP filter, so characters
                    // such as * or ( match literally.
                    var search = new System.DirectoryServices.DirectorySearcher(root)
                    {
                        Filter = $"(&(objectClass=user)(SAMAccountName={EscapeLdapFilterValue(loginName)}))"
                    };
                    search.PropertiesToLoad.Add("userPrincipalName");
                    search.PropertiesToLoad.Add("memberOf");
                    search.PropertiesToLoad.Add("objectGUID");
                    search.PropertiesToLoad.Add("pwdLastSet");
                    search.PropertiesToLoad.Add("mail");
                    var result = search.FindAll();

                    // Several accounts can match; the first group hit across all of them ends the
                    // method.
                    for (var i = 0; i < result.Count; i++)
                    {
                        var searchResult = result[i];
                        var groups = searchResult.Properties["memberOf"];
                        var groupMemberShips = groups.Count;
                        for (var gIdx = 0; gIdx < groupMemberShips; gIdx++)
                        {
                            // The match needs the distinguished name to start exactly with "CN=" +
                            // group + ",". With group "Sales", "CN=Sales,OU=x" matches, but
                            // "cn=sales,OU=x" and "CN=Sales Team,OU=x" do not.
                            var groupName = (string)searchResult.Properties["memberOf"][gIdx];
                            LogInfo("Group found : {0}", groupName);
                            // memberOf holds distinguished names, so the group's own name is the
                            // first part, up to the comma.
                            if (groupName.StartsWith("CN=" + adSsoValue + ",", StringComparison.Ordinal))
                            {
                                var resultPropertyValueCollection = searchResult.Properties["objectGUID"];
                                // objectGUID comes back as a byte array; the resulting Guid is
                                // used only in the log line below.
                                byte[] objectGuidBytes = resultPropertyValueCollection[0] as byte[];
                                var objectGuid = new Guid(objectGuidBytes);

                                // pwdLastSet is a FILETIME count from 1601; the token keeps the raw
                                // value.
                                var pwdLastSetBinary = (long)searchResult.Properties["pwdLastSet"][0];
                                // The converted UTC time appears only in the log line.
                                var pwdLastSet = DateTime.FromFileTimeUtc(pwdLastSetBinary);

                                var token = new AdSsoToken { A = windowsIdentity.Name, B = pwdLastSetBinary };
                                var tokenjson = JsonConvert.SerializeObject(token);
                                // Indexing [0] throws when the account has no mail value, which
                                // ends the check in the catch before anything is saved.
                                var mail = (string)searchResult.Properties["mail"][0];
                                // Saved under the mail address with the target name "IxreVex".
                                _credentialManager.SaveCredentials(mail, tokenjson, "IxreVex");

                                LogInfo("Group found and user should use id to login: {0} - {1} Last passwordReset: {2}", 
                                    Configuration.UserId, objectGuid, pwdLastSet);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e, "AD Test Failed.");
            }
        }

        /// <summary>
        /// Escapes the LDAP filter special characters backslash, *, (, ) and NUL as backslash-hex
        /// codes. Backslash is replaced first so the backslashes added by later replacements are
        /// not escaped again: "a*(b)" becomes "a\2a\28b\29".
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29")
                .Replace("\0", "\\00");
        }

        /// <summary>
        /// Creates the folder, or opens it if it already exists, and sets its attributes to Hidden
        /// alone, replacing settable flags such as ReadOnly. If EFS still marks it encrypted, the
        /// folder is decrypted. Each failure is logged and not rethrown, so callers carry on even
        /// when the folder is missing.
        /// </summary>
        private void CreateHiddenDirectory(string directoryPath)
        {
            try
            {
                Directory.CreateDirectory(directoryPath).Attributes = FileAttributes.Hidden;
                try
                {
                    // A fresh DirectoryInfo reads the attributes as they are after the change
                    // above.
                    var directory = new DirectoryInfo(directoryPath);
                    if (directory.Attributes.HasFlag(FileAttributes.Encrypted))
                        DecryptFile(directoryPath, 0);
                }
                catch (Exception e)
                {
                    LogException(e, $"Directory Decrypt failed. {directoryPath}");
                }
            }
            catch (Exception e)
            {
                LogException(e, $"Create Directory failed, {directoryPath}");
            }
        }
        
        /// <summary>
        /// Revalidates before serializing, so derived paths, the toast migration and NetName are
        /// current in the file. The file is decrypted before the rewrite. Neither step throws to
        /// the caller; failures are only logged.
        /// </summary>
        public void SaveClientPcConfigFile()
        {
            ValidateConfig();
            var configPath = Path.Combine(UserConfigPath, "ClientPcConfiguration.cfg");
            // User's JsonIgnore members, such as Password, are left out of this JSON.
            var content = JsonConvert.SerializeObject(Configuration);
            try
            {
                DecryptFile(configPath, 0);
            }
            catch (Exception e)
            {
                LogException(e, $"SEV100 Decryptconfig failed {configPath}");
            }

            try
            {
                File.WriteAllText(configPath, content);
            }
            catch (Exception e)
            {
                LogException(e, $"SEV101 Save config failed ({configPath} : {content})");
            }
        }

        /// <summary>
        /// Does nothing when the manager was built without a log.
        /// </summary>
        private void LogInfo(string message, params object[] formatArguments)
        {
            _log?.LogInfo(message, formatArguments);
        }

        /// <summary>
        /// No caller in this class passes memberName, so every entry is tagged "unknown"; the
        /// executing assembly's version string is attached to each entry.
        /// </summary>
        private void LogException(Exception e,
            string message = "", string memberName = "unknown")
        {
            _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, message, memberName);
        }

        /// <summary>
        /// Re-reads both version files and recomputes PublicVersion from the current IsBetaVersion;
        /// unlike at startup, read and parse errors are not caught here.
        /// </summary>
        public void ReloadVersionInfo()
        {
            LoadVersionInfo();
        }
    }
}
