/*
 * Drives the install, update and uninstall of a Windows client application from a WPF installer.
 * It kills running client processes and compares version.info in the install folder with the
 * version file on the update server. When they differ, it downloads the prerequisites, the client
 * zip and the entry executables, then registers uninstall info, shortcuts and explorer extensions.
 * Progress and views reach the window only through the static Action properties, which must be
 * assigned before Install or Uninstall runs. Both flows run on long-running tasks and write to one
 * Logger whose file is chosen in the constructor, and download or extraction failures roll back
 * through Uninstall(true).
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Common;
using Common.Skinning;
using Installer.AdminWaitManagement;
using Installer.InstallerClasses;
using Ionic.Zip;

namespace Installer
{
    /// <summary>
    /// Paths and flags are fixed at construction; only IsQuiet and the public state flags can
    /// change afterwards.
    /// </summary>
    public class InitializeInstall
    {
        /// <summary>
        /// Downloaded into the application base directory, not the FirstTime folder, and started
        /// from there by InstallDotNet.
        /// </summary>
        private const string DotNetExecutable = "DotNet472.exe";
        /// <summary>
        /// Value name under which SetAutoStart registers this installer's own path through the
        /// helper's one-time method; RemoveAutoStart clears it at the start of the next install.
        /// </summary>
        private const string InstallerStartupKey = "DorraLia";
        /// <summary>
        /// Only removed here, by RemoveAutoStart; no method in this class adds it.
        /// </summary>
        private const string UninstallerStartupKey = "IxrevexUninstall";
        /// <summary>
        /// Process and executable names, without .exe, of the two client entry points. Both are
        /// killed at startup and on uninstall, and DownloadEntryPoints fetches both, but shortcuts
        /// and launches use only NewExecutableName.
        /// </summary>
        private const string OldExecutableName = "RfClientPCV2";
        private const string NewExecutableName = "CM.ClientPC";
        /// <summary>
        /// One name is shared by the create, run and delete schtasks calls, and the /F flag on
        /// create replaces a leftover task of the same name.
        /// </summary>
        private const string LaunchTaskName = "LaunchPcClient";

        /// <summary>
        /// Folder looked up under every profile's AppData\Local during uninstall.
        /// </summary>
        private const string RfUserDataFolderName = "RfUserData";

        private readonly ClientPcConfigurationManager _configManager;
        /// <summary>
        /// Path in ProgramData where CopySelfToProgramData places this executable; the registered
        /// uninstall strings point here.
        /// </summary>
        private readonly string _destinationPathForSelf;

        /// <summary>
        /// Location of the running installer assembly and the source for CopySelfToProgramData.
        /// </summary>
        private readonly string _exePath;
        /// <summary>
        /// Holds the VC++ redistributable while it installs; SetupInstallLocation creates it
        /// together with its parent.
        /// </summary>
        private readonly string _firstTimeFolder;
        /// <summary>
        /// Read from the embedded JSON resource; supplies the product name, colour, company, about
        /// URL and update name.
        /// </summary>
        private readonly InstallerInfo _installerInfo;
        private readonly bool _isReinstall;
        private readonly bool _isSilent;
        private readonly bool _isUninstall;

        private readonly Logger _log = new Logger();
        /// <summary>
        /// Install folder under Program Files. It holds version.info, the downloaded Update.zip and
        /// the extracted client, and it is the folder whose entries CheckIfNewInstalled counts.
        /// </summary>
        private readonly string _pcExtractingDir;
        private readonly RegistryHelper _regHelper;
        /// <summary>
        /// Receives the OEM images and program-name.ini.
        /// </summary>
        private readonly string _skinningFolder;

        /// <summary>
        /// All setup runs in one try block, so if any step throws, every readonly field not yet
        /// assigned stays null and the error only appears in a message box.
        /// </summary>
        public InitializeInstall(bool isUninstall, bool isReinstall, bool isSilent, bool isQuiet,
            ClientPcConfigurationManager configManager)
        {
            _isUninstall = isUninstall;
            _isReinstall = isReinstall;
            _isSilent = isSilent;
            IsQuiet = isQuiet;
            _configManager = configManager;

            try
            {
                // Adds TLS 1.1 and 1.2 to the protocols already enabled, before any web request
                // this class makes.
                System.Net.ServicePointManager.SecurityProtocol |=
                    System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                _installerInfo = LoadInfoFile();

                // Both constructor arguments are null here.
                _regHelper = new RegistryHelper(null, null);

                var programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                _pcExtractingDir = Path.Combine(programFilesFolder, "IxreVexV2");
                _firstTimeFolder = Path.Combine(_pcExtractingDir, "FirstTime");
                _skinningFolder = Paths.SkinningPath;
                _exePath = Assembly.GetExecutingAssembly().Location;
                var exeName = Path.GetFileName(_exePath);
                // Example: a running Setup.exe gives ProgramDataPath\Setup.exe as the copy
                // destination.
                _destinationPathForSelf = Path.Combine(Paths.ProgramDataPath, exeName);

                // Both clients are killed before anything under the install folder is touched, so
                // their files are not in use.
                EndPcClient(OldExecutableName);
                EndPcClient(NewExecutableName);

                // Creating FirstTime also creates the install folder above it; the logger has no
                // path until this call assigns one.
                SetupInstallLocation();
                _log.WriteToFileThreadSafe($"Done initializing. IsUninstall:{_isUninstall}; IsReinstall:{_isReinstall}; IsSilent:{_isSilent}; IsQuiet:{IsQuiet}");
            }
            catch (Exception exception)
            {
                // The exception is not rethrown, so construction completes.
                MessageBox.Show($"Failed to BuildInstaller: Error Message: {exception.GetBaseException()}");
            }
        }

        /// <summary>
        /// LoadInfoFile replaces an empty colour with a fixed default, so this is never empty once
        /// loading has succeeded.
        /// </summary>
        public string BrandColor => _installerInfo.Color;

        /// <summary>
        /// These static callbacks are shared by all instances and invoked without null checks, so
        /// the window code must assign them before StartInstallation or StartUninstallation.
        /// </summary>
        public static Action<int> UpdateProgressAction { get; set; }

        public static Action<int> SendClose { get; set; }

        public static Action<string> UpdateOutPut { get; set; }

        public static Action<InstallationView> ShowMainWindow { get; set; }

        public static Action<InstallationView> DisplayView { get; set; }

        public static Action<InstallResult> SignalInstallResult { get; set; }

        public bool Canceled { get; set; }
        public bool UninstallerIsRunning { get; set; }
        public string ApplicationName => _installerInfo.ProductName;
        public bool IsQuiet { get; set; }

        /// <summary>
        /// Set at the very end of Uninstall, after the final view has been shown.
        /// </summary>
        public bool UninstallationDone { get; set; }

        /// <summary>
        /// Install calls this again after it clears an existing installation, so a second task then
        /// runs the whole flow from the top.
        /// </summary>
        public void StartInstallation()
        {
            new Task(Install, TaskCreationOptions.LongRunning).Start();
        }

        /// <summary>
        /// Chooses between relaunching for a reinstall, reporting that the client is up to date,
        /// clearing an existing install and starting over, or performing a fresh install.
        /// Exceptions from any of these steps end in the catch below and show the Failed view.
        /// </summary>
        public void Install()
        {
            try
            {
                // A per-user install with more than 40 entries, found while this process was not
                // started as a reinstall, sends control to a relaunch. Example: with IsQuiet and
                // silent both set, the arguments are "/R /Q /S".
                if (CheckIfOldInstalled() && !_isReinstall)
                {
                    _log.WriteToFileThreadSafe("Old installation found. Reinstalling");

                    var args = "/R";
                    if (IsQuiet)
                        args += " /Q";
                    if (_isSilent)
                        args += " /S";

                    Restart(args);
                    return;
                }

                _log.WriteToFileThreadSafe("Old installation missing. Continuing");

                // GetPcVersion is called outside any try here, so a failed version fetch lands in
                // this method's catch.
                if (CheckIfUpToDate())
                {
                    _log.WriteToFileThreadSafe("Up to date. Telling the user");
                    ShowMainWindow(InstallationView.InstallationDone);
                    UpdateOutPut(Localization.Cultures.Resources.UpToDate);
                }
                else
                {
                    _log.WriteToFileThreadSafe("Not up to date. Installing");

                    // An existing install is stripped of its explorer extensions and files, and
                    // the flow restarts on a new task. That pass finds the install folder
                    // recreated empty, so CheckIfNewInstalled fails its entry count, and unless
                    // the per-user folder still qualifies, the pass goes on to
                    // PerformInstallation.
                    if (CheckIfInstalled())
                    {
                        _log.WriteToFileThreadSafe(
                            "Installation found. Removing explorer extensions and application files");
                        //Remove shell extensions
                        UninstallExplorerExtensions();

                        //Remove files
                        DeleteApplicationFiles(false);

                        _log.WriteToFileThreadSafe("Installation found. Removed stuff. Recalling StartInstallation()");
                        StartInstallation();

                        return;
                    }

                    var result = PerformInstallation();

                    _log.WriteToFileThreadSafe("Finished installing and all other steps");

                    //if the user installed through msi, we have to start pc client and close the app explicitly
                    if (IsQuiet && CheckIfInstalled())
                    {
                        // After SendClose(1) the method still updates progress and the view below.
                        _log.WriteToFileThreadSafe("Installation was quiet. Starting pc client and closing");
                        StartPcClient();
                        SendClose(1);
                    }


                    UpdateProgressAction(100);

                    // Only Failed shows the failure view; every other result is displayed as done
                    // and also passed to SignalInstallResult.
                    if (result == InstallResult.Failed)
                        DisplayView(InstallationView.Failed);
                    else
                    {
                        DisplayView(InstallationView.InstallationDone);
                        SignalInstallResult(result);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.WriteToFileThreadSafe("Failed to start installation: " + ex.Message);
                DisplayView(InstallationView.Failed);
            }
        }

        /// <summary>
        /// With removeFolder true the install folder is left deleted. With false it is recreated
        /// empty, so later downloads into it, such as Update.zip, have a target. Errors are logged
        /// and not rethrown.
        /// </summary>
        private void DeleteApplicationFiles(bool removeFolder)
        {
            try
            {
                RetryHelper.Execute(() =>
                {
                    Directory.Delete(_pcExtractingDir, true);
                    if (removeFolder)
                        return;
                    Directory.CreateDirectory(_pcExtractingDir);
                });
            }
            catch (Exception exception)
            {
                WriteTolog("Could not delete application files");
                WriteTolog(exception.Message);
            }
        }

        /// <summary>
        /// Example: the server reports 2.3.1 and version.info holds 2.3.1, so this returns true. A
        /// missing version.info gives an empty current version and false, whatever the server
        /// reports.
        /// </summary>
        private bool CheckIfUpToDate()
        {
            var latestVersion = GetPcVersion();
            _log.WriteToFileThreadSafe($"Latest version: {latestVersion}");
            string currentVersion;
            try
            {
                currentVersion = RetryHelper.Execute(ReadCurrentAppVersion);
            }
            catch (Exception ex)
            {
                // An unreadable version.info counts as no version, so the client is installed again.
                _log.WriteToFileThreadSafe("Could not read the current version: " + ex.Message);
                currentVersion = string.Empty;
            }
            _log.WriteToFileThreadSafe($"Current version: {currentVersion}");
            var upToDate = !string.IsNullOrEmpty(currentVersion) && currentVersion == latestVersion;
            return upToDate;
        }

        /// <summary>
        /// Returns empty when version.info is absent; a present but malformed file makes
        /// ExtractVersionNumber throw, and CheckIfUpToDate turns that into an empty version.
        /// </summary>
        private string ReadCurrentAppVersion()
        {
            var versionInfoPath = Path.Combine(_pcExtractingDir, "version.info");

            if (!File.Exists(versionInfoPath))
                return string.Empty;

            var versionString = File.ReadAllText(versionInfoPath);
            return ExtractVersionNumber(versionString);
        }


        /// <summary>
        /// The order matters: prerequisites come first, then the client files, then shortcuts whose
        /// icon and target come from those files, then the self-copy that the uninstall strings
        /// point at. Progress moves through 10, 20, 35, 65, 85 and 95, and the prerequisite steps
        /// and InstallPcClient reset it to 0 along the way.
        /// </summary>
        private InstallResult PerformInstallation()
        {
            // Clears the one-time autostart left by a restart prompt in an earlier run, plus two
            // regular autostart entries.
            RemoveAutoStart();

            DisplayView(InstallationView.Installation);
            _log.WriteToFileThreadSafe("001: StartInstalltion: start");

            UpdateProgressAction(10);
            UpdateOutPut(Localization.Cultures.Resources.l_CheckingDotNetVersion);

            // The .NET download and installation run only when the registry helper reports the
            // framework as missing.
            var dotNetInstalled = _regHelper.DotNetIsInstalled();

            UpdateProgressAction(20);

            if (!dotNetInstalled)
            {
                _log.WriteToFileThreadSafe("002: downLoadDotNet: start");
                RetryHelper.Execute(DownLoadDotNet);
                _log.WriteToFileThreadSafe("005: downLoadDotNet: End");

                UpdateOutPut(Localization.Cultures.Resources.l_InstallingDotNetFramework);
                RetryHelper.Execute(InstallDotNet);
            }

            UpdateOutPut(Localization.Cultures.Resources.l_InstallingVSC__);
            // InstallVCPlusPlus returns at once when the runtime DLLs are already present.
            RetryHelper.Execute(InstallVCPlusPlus);

            _log.WriteToFileThreadSafe("006: GetPcVersion: start");
            // The version is read again rather than reused from CheckIfUpToDate; InstallPcClient
            // names the zip on the server after this string.
            var version = GetPcVersion();

            UpdateProgressAction(35);

            var result = InstallPcClient(version);

            if (result == InstallResult.Failed)
            {
                _log.WriteToFileThreadSafe("Installation failed");
                return result;
            }

            UpdateProgressAction(65);

            // InstallPcClient returns only RestartRequired or Failed, so once the Failed return
            // above is passed, this block always runs.
            if (result == InstallResult.Successful || result == InstallResult.RestartRequired)
            {
                CreateShortcuts();
                UpdateProgressAction(85);
                CopySelfToProgramData();
                UpdateProgressAction(95);
                SetLanguage();
            }

            _log.WriteToFileThreadSafe("Finished installing");

            //if the user installed through msi, we have to start pc client and close the app explicitly
            if (_isSilent)
            {
                // Silent runs start the client and call SendClose(1) before the result goes back
                // to Install, which does the same again when IsQuiet is also set and the install
                // is detected.
                _log.WriteToFileThreadSafe("Installation was silent. Starting pc client and closing");
                StartPcClient();
                SendClose(1);
            }

            return result;
        }


        /// <summary>
        /// Writes four embedded images into the skinning folder; the programIcon.ico written here
        /// is the icon used by the uninstall entry and by the shortcuts.
        /// </summary>
        private void ExtractOemImages()
        {
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.about page.bmp", "about page.bmp");
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.programIcon.ico", "programIcon.ico");
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.root.png", "root.png");
            ExtractEmbeddedResource(_skinningFolder, "Installer.ClientGraphic.Logo.png", "Logo.png");
        }

        /// <summary>
        /// Stores the culture name from EmbeddedLocalizationHandler in the client configuration's
        /// OverwriteLanguage and writes the config file.
        /// </summary>
        private void SetLanguage()
        {
            _configManager.Configuration.OverwriteLanguage = EmbeddedLocalizationHandler.GetCultureName();
            _configManager.SaveClientPcConfigFile();
        }

        /// <summary>
        /// Counts as installed only when the folder exists and holds more than 40 entries. Example:
        /// a folder with exactly 40 entries returns false.
        /// </summary>
        private bool CheckIfOldInstalled()
        {
            var localAppdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var oldInstallPath = Path.Combine(localAppdataFolder, "IxreVexV2");

            var installedInUserFolder =
                Directory.Exists(oldInstallPath) && Directory.GetFileSystemEntries(oldInstallPath).Length > 40;
            return installedInUserFolder;
        }

        #region Uninstall

        /// <summary>
        /// fromAbort true skips the Uninstallation view at the start and ends on the Failed view
        /// instead of UninstallationDone.
        /// </summary>
        public void StartUninstallation(bool fromAbort)
        {
            new Task(() => { Uninstall(fromAbort); }, TaskCreationOptions.LongRunning).Start();
        }

        /// <summary>
        /// Runs synchronously. AbortInstallation calls it directly on the install task, so the
        /// rollback finishes before that task continues.
        /// </summary>
        public void Uninstall(bool fromAbort)
        {
            _log.WriteToFileThreadSafe("StartUninstallation");

            if (!fromAbort)
            {
                DisplayView(InstallationView.Uninstallation);
            }


            // Clients are killed first so their files are not in use when the install folder is
            // deleted.
            EndPcClient(OldExecutableName);
            EndPcClient(NewExecutableName);
            _regHelper.RemoveAutomaticallyStart(null);
            RemoveShortcuts();

            UnregisterUninstall();

            DeleteGeneratedFiles();

            // Must run before DeleteApplicationFiles, because it launches Installer.exe from the
            // folder that the next step deletes.
            if (CheckIfInstalled())
                UninstallExplorerExtensions();

            WriteTolog("Deleting application files");
            // With true, the install folder, including FirstTime and version.info, is removed and
            // not recreated.
            DeleteApplicationFiles(true);
            WriteTolog("Deleting credentials");
            DeleteCredentials();

            WriteTolog("Displaying the finish view");
            if (!fromAbort)
                DisplayView(InstallationView.UninstallationDone);
            else
                DisplayView(InstallationView.Failed);

            UninstallationDone = true;
            WriteTolog("Done uninstalling");
        }

        /// <summary>
        /// Removes the credentials stored under the target name passed below; failures are logged
        /// and the uninstall goes on.
        /// </summary>
        private void DeleteCredentials()
        {
            try
            {
                RetryHelper.Execute(() =>
                {
                    var manager = new WindowsCredentialManagerHelper();
                    manager.DeleteCredentials("IxreVex");
                });
            }
            catch (Exception exception)
            {
                WriteTolog("Could not delete credentials from Windows Credential Manager");
                WriteTolog(exception.Message);
            }
        }

        /// <summary>
        /// Removes the IxreVex folder under the configured data drive, then every profile's
        /// RfUserData folder. A failure in either step is logged without stopping the uninstall.
        /// </summary>
        private void DeleteGeneratedFiles()
        {
            var datadrivePath = _configManager.Configuration.DataDrive;

            var ixreVexFolder = Path.Combine(datadrivePath, "IxreVex");
            try
            {
                if (Directory.Exists(ixreVexFolder))
                    Directory.Delete(ixreVexFolder, true);
            }
            catch (Exception exception)
            {
                _log.WriteToFileThreadSafe($"Could not delete cache at {ixreVexFolder}");
                _log.WriteToFileThreadSafe(exception.Message);
            }

            DeleteAllRfUserDatas();
        }

        /// <summary>
        /// Visits every folder directly under C:\Users and deletes AppData\Local\RfUserData where
        /// it exists. An error on one folder is logged and the loop moves on; an error listing
        /// C:\Users itself is not caught here.
        /// </summary>
        private void DeleteAllRfUserDatas()
        {
            var usersFolder = @"C:\Users";

            foreach (var subFolder in Directory.GetDirectories(usersFolder))
            {
                var rfDatapath = Path.Combine(subFolder, "AppData", "Local", RfUserDataFolderName);
                _log.WriteToFileThreadSafe($"Deleting rf user data at {rfDatapath}");
                try
                {
                    if (Directory.Exists(rfDatapath))
                        Directory.Delete(rfDatapath, true);
                }
                catch (Exception exception)
                {
                    _log.WriteToFileThreadSafe($"Could not delete rf user data at {rfDatapath}");
                    _log.WriteToFileThreadSafe(exception.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Removes a per-user install under LocalAppData: it runs that install's own Installer.exe
        /// with /U, restarts explorer, clears autostart, shortcuts and uninstall registry entries,
        /// then deletes the folder. Whether or not the folder existed, the process then relaunches
        /// itself with /Q; once the folder is gone, the relaunched run's CheckIfOldInstalled
        /// returns false.
        /// </summary>
        public void StartReinstall()
        {
            var localAppdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var oldInstallPath = Path.Combine(localAppdataFolder, "IxreVexV2");

            if (Directory.Exists(oldInstallPath))
            {
                _log.WriteToFileThreadSafe("StartReinstall: Found old installation");
                try
                {
                    LaunchExtensionInstaller(Path.Combine(oldInstallPath, "Installer.exe"), "/U");
                    _log.WriteToFileThreadSafe("StartReinstall: installer.exe /U done");
                }
                catch (Exception exception)
                {
                    _log.WriteToFileThreadSafe($"StartReinstall: Error launching installer.exe /U: {exception.Message}");
                }

                // Explorer is restarted after the old extensions are unregistered and before the
                // folder is deleted.
                RetryHelper.Execute(RestartExplorer);

                _log.WriteToFileThreadSafe("StartReinstall: Restarted explorer");

                RemoveAutoStart();

                _log.WriteToFileThreadSafe("StartReinstall: Removed autostart");

                RemoveShortcuts();

                _log.WriteToFileThreadSafe("StartReinstall: Removed shortcuts");

                UnregisterUninstall();

                _log.WriteToFileThreadSafe("StartReinstall: Removed uninstall info from registry");

                _log.WriteToFileThreadSafe($"Deleting {oldInstallPath}");

                try
                {
                    Directory.Delete(oldInstallPath, true);

                    _log.WriteToFileThreadSafe($"Deleted {oldInstallPath}");
                }
                catch (Exception exception)
                {
                    _log.WriteToFileThreadSafe($"Could not delete old installation because {exception.Message}");
                    _log.WriteToFileThreadSafe(exception.StackTrace);
                }
            }

            _log.WriteToFileThreadSafe("StartReinstall: Restarting with /Q");
            Restart("/Q");
        }

        /// <summary>
        /// Starts a new instance of this executable with arg through LaunchHelper, then calls
        /// SendClose(1). A failure is logged and the current process keeps running.
        /// </summary>
        private void Restart(string arg)
        {
            try
            {
                RetryHelper.Execute(() =>
                {
                    LaunchHelper.CancelCheckLaunch(new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, arg));
                    SendClose(1);
                });
            }
            catch (Exception ex)
            {
                _log.WriteToFileThreadSafe($"Could not restart with {arg}");
                _log.WriteToFileThreadSafe(ex.Message);
            }
        }

        private void RestartExplorer()
        {
            var explorerHelper = new ExplorerHelper();
            explorerHelper.RestartExplorer();
        }

        /// <summary>
        /// Overwrites any earlier copy; UninstallString and QuietUninstallString from
        /// RegisterUninstall point at this destination.
        /// </summary>
        private void CopySelfToProgramData()
        {
            File.Copy(_exePath, _destinationPathForSelf, true);
        }

        /// <summary>
        /// Example: server version 2.3.1 is written as DisplayVersion "2.3.1", VersionMajor 2,
        /// VersionMinor 3, VersionBuild 1 and VersionRevision -1, since System.Version reports -1
        /// for a missing component. A string that Version cannot parse is logged and no version
        /// values are written.
        /// </summary>
        private void AddVersionToUninstall()
        {
            UpdateOutPut(Localization.Cultures.Resources.l_AddingUninstallerRegKeys);

            try
            {
                var version = new Version(GetPcVersion());

                RegisterUninstallInfo("DisplayVersion", version.ToString());

                RegisterUninstallInfo("VersionMajor", version.Major);

                RegisterUninstallInfo("VersionMinor", version.Minor);

                RegisterUninstallInfo("VersionBuild", version.Build);

                RegisterUninstallInfo("VersionRevision", version.Revision);
            }
            catch (Exception ex)
            {
                _log.WriteToFileThreadSafe("Exception when setting version in uninstall info");
                _log.WriteToFileThreadSafe(ex.Message);
            }
        }

        /// <summary>
        /// Clears the uninstall info for both values of the helper's flag, whereas
        /// RegisterUninstallInfo always writes with true.
        /// </summary>
        private void UnregisterUninstall()
        {
            _log.WriteToFileThreadSafe("Unregistering uninstall info");
            _regHelper.UnregisterUninstallInfo(true);

            _regHelper.UnregisterUninstallInfo(false);
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void RegisterUninstall()
        {
            _log.WriteToFileThreadSafe("008: RegisterUninstall: start");

            AddVersionToUninstall();

            RegisterUninstallInfo("DisplayName", ApplicationName);

            RegisterUninstallInfo("UninstallString", _destinationPathForSelf + " /U");

            RegisterUninstallInfo("QuietUninstallString", _destinationPathForSelf + " /U /S");
            RegisterUninstallInfo("InstallLocation", _pcExtractingDir);
            var iconpath = Path.Combine(_skinningFolder, "programIcon.ico");

            RegisterUninstallInfo("DisplayIcon", iconpath);

            RegisterUninstallInfo("Publisher", _installerInfo.CompanyName);
            RegisterUninstallInfo("HelpLink", _installerInfo.AboutUrl);
            RegisterUninstallInfo("URLUpdateInfo", _installerInfo.AboutUrl);
            //All help link to about url


            RegisterUninstallInfo("URLInfoAbout", _installerInfo.AboutUrl);
            // NoModify and NoRepair set to 1 hide the Modify and Repair options for this entry in
            // the Windows uninstall list.
            RegisterUninstallInfo("NoModify", 1);
            RegisterUninstallInfo("NoRepair", 1);

            _log.WriteToFileThreadSafe("011: RegisterUninstall: end");
        }

        /// <summary>
        /// Every value goes through the helper with the flag true, the same flag
        /// CheckIfNewInstalled queries.
        /// </summary>
        private void RegisterUninstallInfo(string name, object value)
        {
            _regHelper.RegisterUninstallInfo(name, value, true);
        }

        /// <summary>
        /// A WebException is logged, SendClose(1) is called and the exception is rethrown to the
        /// RetryHelper.Execute call in PerformInstallation. By then DownloadFile has already run
        /// AbortInstallation.
        /// </summary>
        private void DownLoadDotNet()
        {
            System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;

            UpdateOutPut(Localization.Cultures.Resources.l_DownloadingDotNetFramework);

            _log.WriteToFileThreadSafe("003: Starting DownLoadDotNet  DotNet472.exe");
            try
            {
                DownloadFile("https://go.microsoft.com/fwlink/?LinkId=863265",
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DotNetExecutable));
                _log.WriteToFileThreadSafe("004: Finished downloading dot net  DotNet472.exe");
            }
            catch (System.Net.WebException e)
            {
                _log.WriteToFileThreadSafe("005: DownLoadDotNet:  threw WebException: " + e);
                SendClose(1);
                throw;
            }
        }

        /// <summary>
        /// Checks for the runtime DLLs, then downloads and installs only the x64 redistributable.
        /// </summary>
        private void InstallVCPlusPlus()
        {
            if (VCPlusPlusInstalled()) return;


            UpdateProgressAction(0);
            WriteTolog("Downloading VC++ x64");
            DownloadVCPPVersion("x64");
            WriteTolog("Installing VC++ x64");
            InstallVCPPVersion("x64");
            WriteTolog("Installed VC++ x64");
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void DownloadVCPPVersion(string architecture)
        {
            //https://docs.microsoft.com/en-us/cpp/windows/redistributing-visual-cpp-files?view=vs-2019

            var fileName = $"vc_redist.{architecture}.exe";

            // Example: x64 gives vc_redist.x64.exe, saved in the FirstTime folder and fetched from
            // the VCRedistributable folder on the update server.
            var localFileName = Path.Combine(_firstTimeFolder, fileName);

            WriteTolog("Starting Download VC++  " + localFileName);

            var downloadLink = "https://update.example/PcClient/VCRedistributable/" + fileName;

            DownloadFile(downloadLink, localFileName);
        }


        /// <summary>
        /// True when both DLLs exist in the System folder, or both exist in SysWOW64; one DLL in
        /// each location returns false.
        /// </summary>
        private bool VCPlusPlusInstalled()
        {
            var dllNames = new[]
            {
                "msvcp140.dll",
                "vcruntime140.dll"
            };

            var systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            var installedInSystemDir =
                dllNames.All(fileName => File.Exists(Path.Combine(systemDir, fileName)));

            var x64SysWow = @"C:\Windows\SysWOW64";
            var installedInSystemDirSysWow =
                dllNames.All(fileName => File.Exists(Path.Combine(x64SysWow, fileName)));

            return installedInSystemDir || installedInSystemDirSysWow;
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void InstallVCPPVersion(string architecture)
        {
            // Runs the redistributable with /install /passive /norestart and waits; a null from
            // Process.Start skips the wait. The exit code is not read, and the downloaded file is
            // deleted afterwards.
            var filePath = Path.Combine(_firstTimeFolder, $"vc_redist.{architecture}.exe");
            var arguments = "/install /passive /norestart";
            var startInfo = new ProcessStartInfo(filePath);
            startInfo.Arguments = arguments;
            Process.Start(startInfo)?.WaitForExit();

            WriteTolog($"Installed VC++ {architecture}");

            if (File.Exists(filePath))
                File.Delete(filePath);

            WriteTolog($"Deleted VC++ {architecture} installer");
        }

        /// <summary>
        /// Starts the downloaded .NET installer hidden with /passive /norestart, waits, then checks
        /// the registry again; if the framework is still not reported, the user is asked to
        /// restart. A failure to start calls SendClose(1) and then rolls back through
        /// AbortInstallation.
        /// </summary>
        private void InstallDotNet()
        {
            UpdateProgressAction(0);

            var info = new ProcessStartInfo();
            info.CreateNoWindow = true;
            info.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DotNetExecutable);
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.Arguments = "/passive /norestart";

            try
            {
                using (var netInstallationProcess = Process.Start(info))
                {
                    _log.WriteToFileThreadSafe("Starting Installation of .net 4.7.2");

                    netInstallationProcess?.WaitForExit();

                    if (_regHelper.DotNetIsInstalled())
                    {
                        // The installation in progress goes on from here.
                        _log.WriteToFileThreadSafe(".net 4.7.2 installation done, no restart needed");
                    }
                    else
                    {
                        _log.WriteToFileThreadSafe("DotNetInstallationRequired after installed. Prompting for restart");

                        PromptRestart();
                    }
                }
            }
            catch (Exception exception)
            {
                _log.WriteToFileThreadSafe("Installing .net 4.7.2 failed" + exception.GetBaseException());
                SendClose(1);
                AbortInstallation();
            }
        }

        /// <summary>
        /// Yes registers the one-time autostart and reboots. No, Cancel and None go to
        /// CancelInstallation, which comes back here when the user declines to cancel, so the two
        /// dialogs alternate until one choice ends them.
        /// </summary>
        private void PromptRestart()
        {
            switch (MessageBox.Show("Windows must restart before installation can continue. " +
                                    "Would you like to restart now?",
                "Installer", MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.None:
                    CancelInstallation();
                    break;

                case MessageBoxResult.OK:
                    break;

                case MessageBoxResult.Yes:
                    SetAutoStart();

                    RetryHelper.Execute(RestartPc);
                    break;
                case MessageBoxResult.No:
                    CancelInstallation();
                    break;
                case MessageBoxResult.Cancel:
                    CancelInstallation();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// shutdown -r -t 0 restarts at once; SendClose(1) is called without waiting for the
        /// shutdown process.
        /// </summary>
        private void RestartPc()
        {
            Process.Start(new ProcessStartInfo("shutdown.exe", "-r -t 0")
                {CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden});
            SendClose(1);
        }

        private void SetAutoStart()
        {
            _regHelper.AddOrUpdateAutomaticallyStartOneTime(Assembly.GetExecutingAssembly().Location,
                InstallerStartupKey);
        }

        /// <summary>
        /// Removes the one-time entry from SetAutoStart and two regular autostart entries.
        /// </summary>
        private void RemoveAutoStart()
        {
            _regHelper.RemoveAutomaticallyStartOneTime(InstallerStartupKey);
            _regHelper.RemoveAutomaticallyStart(UninstallerStartupKey);
            _regHelper.RemoveAutomaticallyStart(@"IxrevexV2");
        }

        /// <summary>
        /// Yes calls SendClose(1); No reopens the restart prompt.
        /// </summary>
        private void CancelInstallation()
        {
            if (MessageBox.Show("Are you sure you want to cancel installation?", "Installer",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SendClose(1);

                return;
            }

            PromptRestart();
        }

        public void WriteTolog(string message)
        {
            _log.WriteToFileThreadSafe(message);
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private string GetPcVersion()
        {
            try
            {
                System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            }
            catch (Exception exception)
            {
                _log.WriteToFileThreadSafe("006.5: Error getting defaultWebProxy.Credentials " + exception);
                // A proxy error is shown to the user and then passed over; the version download
                // below still runs.
                MessageBox.Show(exception.ToString());
            }

            var skinManager = new SkinningManager(null);
            var skinningLabels = skinManager.LoadSkinningLabels();
            var isDefault = skinningLabels.IsDefault;

            var updateName = isDefault ? _installerInfo.UpdateName : skinningLabels.UpdateName;

            var webClient = new System.Net.WebClient();

            var downloadserver = string.IsNullOrEmpty(updateName)
                ? "https://update.example/PcClient/Version.info"
                : $"https://update.example/PcClient/install/{updateName}/Version.info";

            var versionString = string.Empty;

            _log.WriteToFileThreadSafe("007: GetPcVersion: " + downloadserver);

            try
            {
                using (var reader = new StreamReader(webClient.OpenRead(downloadserver)))
                    versionString = reader.ReadToEnd();
            }
            catch (System.Net.WebException ex)
            {
                _log.WriteToFileThreadSafe("008: GetPcVersion: " + downloadserver + " threw an WebException" + ex);
                SendClose(1);
            }
            catch (Exception exception)
            {
                _log.WriteToFileThreadSafe("009: GetPcVersion: " + downloadserver + " threw an exception" + exception);
                SendClose(1);
            }

            _log.WriteToFileThreadSafe("010: GetPcVersion: Deserialize: " + versionString);

            return ExtractVersionNumber(versionString);
        }

        /// <summary>
        /// Parses the string as JSON into VersionInfo using the bytes of Encoding.Default and
        /// returns its VersionNumber.
        /// </summary>
        private static string ExtractVersionNumber(string versionString)
        {
            using (var memStream = new MemoryStream(Encoding.Default.GetBytes(versionString)))
            {
                var jsonSerializer = new DataContractJsonSerializer(typeof(VersionInfo));
                return ((VersionInfo) jsonSerializer.ReadObject(memStream)).VersionNumber;
            }
        }

        /// <summary>
        /// Downloads the zip named after the version into the install folder as Update.zip and
        /// extracts it, then writes the OEM images, the ini file, the uninstall registry entries
        /// and the explorer extensions. Example: version 2.3.1 downloads 2.3.1.zip. Any exception
        /// is logged and returns Failed; a DownloadFile failure has already rolled back through
        /// AbortInstallation before reaching this catch.
        /// </summary>
        private InstallResult InstallPcClient(string version)
        {
            UpdateProgressAction(0);
            UpdateOutPut(Localization.Cultures.Resources.l_GettingPcClient);

            var path = "https://update.example/PcClient/" + version + ".zip";
            var localfile = Path.Combine(_pcExtractingDir, "Update.zip");
            WriteTolog($"--- Downloading from {path}");
            try
            {
                DownloadFile(path, localfile);
                WriteTolog("Zip downloaded");

                if (ExtractFiles(localfile))
                {
                    ExtractOemImages();

                    CreateInitialOemIni();

                    RegisterUninstall();

                    // The result of InstallExplorerExtensions does not change what is returned.
                    InstallExplorerExtensions();

                    return InstallResult.RestartRequired;
                }

                // Reached when ExtractFiles returned false: quiet runs call SendClose(1), and
                // Failed is returned below.
                if (IsQuiet)
                    SendClose(1);
            }
            catch (Exception ex)
            {
                _log.WriteToFileThreadSafe("Exception" + ex);
            }

            return InstallResult.Failed;
        }


        private void CreateInitialOemIni()
        {
            //Creates an initial ini file for the client to read. If that file is missing and the client is launched,
            //it instead reads from the dll-file that is embedded in the client

            RetryHelper.Execute(() =>
            {
                var filepath = Path.Combine(_skinningFolder, "program-name.ini");
                SkinningGenerator.GenerateOemIni(_installerInfo, filepath, false);
            });
        }

        /// <summary>
        /// Downloads both entry executables from the update name's EntryPoints folder into the
        /// install folder, replacing any same-named files that came from the zip. It always uses
        /// the installer info's update name, not the skinning label name that GetPcVersion may
        /// choose.
        /// </summary>
        private void DownloadEntryPoints()
        {
            var downloadserver =
                $"https://update.example/PcClient/install/{_installerInfo.UpdateName}/EntryPoints/";

            WriteTolog($"Downloading entry points from {downloadserver}");

            DownloadFile(downloadserver + $@"{NewExecutableName}.exe",
                Path.Combine(_pcExtractingDir, $@"{NewExecutableName}.exe"));
            DownloadFile(downloadserver + $@"{OldExecutableName}.exe",
                Path.Combine(_pcExtractingDir, $@"{OldExecutableName}.exe"));
        }


        /// <summary>
        /// Returns true only when Update.zip exists, every entry extracts and both entry
        /// executables download. Any failure is logged, rolls back with AbortInstallation, shows a
        /// message box for quiet runs, and falls through to return false.
        /// </summary>
        private bool ExtractFiles(string localfile)
        {
            if (File.Exists(localfile))
            {
                _log.WriteToFileThreadSafe("Starting extracting files to " + _pcExtractingDir);
                UpdateOutPut(Localization.Cultures.Resources.l_StartingExtractingFiles);

                try
                {
                    RetryHelper.Execute(() =>
                    {
                        using (var zip = ZipFile.Read(localfile))
                        {
                            foreach (var file in zip)
                            {
                                try
                                {
                                    // Each entry is extracted under its own RetryHelper call; an
                                    // entry that still fails is logged and rethrown to the outer
                                    // RetryHelper call wrapping the whole archive.
                                    RetryHelper.Execute(() =>
                                    {
                                        file.Extract(_pcExtractingDir, ExtractExistingFileAction.OverwriteSilently);
                                    });
                                }
                                catch (Exception exception)
                                {
                                    _log.WriteToFileThreadSafe(
                                        $"Could not extract {file.FileName} because: {exception.Message}");
                                    throw;
                                }
                            }
                        }
                    });

                    DownloadEntryPoints();

                    return true;
                }
                catch (Exception exception)
                {
                    _log.WriteToFileThreadSafe("Extracting files failed" + exception);
                    AbortInstallation();
                    if (IsQuiet)
                        MessageBox.Show("Extracting files failed " + Environment.NewLine + exception.Message);
                }
            }


            _log.WriteToFileThreadSafe("Local Zip not found");
            return false;
        }

        /// <summary>
        /// Runs Installer.exe from the freshly extracted folder with no arguments; returns true
        /// only for exit code 123.
        /// </summary>
        private bool InstallExplorerExtensions()
        {
            UpdateOutPut(Localization.Cultures.Resources.l_InstallingComponents);

            _log.WriteToFileThreadSafe("Installing components");
            var installerPath = Path.Combine(_pcExtractingDir, "Installer.exe");

            var result = LaunchExtensionInstaller(installerPath);

            _log.WriteToFileThreadSafe($"Result code from extension installer: {result}");

            return result == 123;
        }

        /// <summary>
        /// Starts the program through the shell, hidden, with args when given, and waits up to
        /// 60000 ms. Returns its exit code, or -1 when it is still running after the wait.
        /// </summary>
        private int LaunchExtensionInstaller(string installerPath, string args = null)
        {
            return RetryHelper.Execute(() =>
            {
                var psi = new ProcessStartInfo();
                psi.FileName = installerPath;

                if (!string.IsNullOrEmpty(args))
                    psi.Arguments = args;

                psi.UseShellExecute = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                using (var process = new Process {StartInfo = psi})
                {
                    process.Start();

                    // One still running after a minute is not started again; -1 reports it.
                    return process.WaitForExit(60000) ? process.ExitCode : -1;
                }
            });
        }

        /// <summary>
        /// Runs Installer.exe from the install folder with /u and a log path in the same directory
        /// CreateLogFile uses; errors are logged and not rethrown.
        /// </summary>
        private void UninstallExplorerExtensions()
        {
            UpdateOutPut(Localization.Cultures.Resources.l_Uninstall);

            _log.WriteToFileThreadSafe("Uninstalling components");
            var installerPath = Path.Combine(_pcExtractingDir, "Installer.exe");
            try
            {
                LaunchExtensionInstaller(installerPath, "/u /LOG C:\\WebInstallerLogs\\ComponentsInstallerLog.txt");
            }
            catch (Exception exception)
            {
                _log.WriteToFileThreadSafe($"Error launching installer.exe /u: {exception.Message}");
            }
        }


        /// <summary>
        /// Downloads through the default proxy with the current user's credentials. On failure it
        /// logs, rolls back the whole install with AbortInstallation, shows a message and calls
        /// SendClose(1) on quiet runs, then rethrows.
        /// </summary>
        private void DownloadFile(string url, string localfile)
        {
            WriteTolog("Starting download to " + localfile);
            try
            {
                var proxy = System.Net.WebRequest.DefaultWebProxy;
                proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                var wc = new System.Net.WebClient();
                wc.Proxy = proxy;
                // The flag is cleared before the call and set back to true only in the catch, so
                // after a successful download it stays false for later RetryHelper calls.
                RetryHelper.SkipWebExceptions = false;
                RetryHelper.Execute(() => { wc.DownloadFile(new Uri(url), localfile); });
            }
            catch (Exception exception)
            {
                RetryHelper.SkipWebExceptions = true;
                WriteTolog("Downloading failed " + exception);
                AbortInstallation();
                if (IsQuiet)
                {
                    MessageBox.Show("Downloading failed " + Environment.NewLine + exception.Message);
                    SendClose(1);
                }

                throw;
            }
        }

        /// <summary>
        /// Installed means either the Program Files install with its uninstall entry and more than
        /// 40 entries, or a per-user install that passes CheckIfOldInstalled.
        /// </summary>
        public bool CheckIfInstalled()
        {
            var newInstalled = RetryHelper.Execute(CheckIfNewInstalled);

            var installedInUserFolder = RetryHelper.Execute(CheckIfOldInstalled);

            var result = newInstalled || installedInUserFolder;
            return result;
        }

        /// <summary>
        /// Needs both the uninstall registry entry and more than 40 entries in the install folder.
        /// An exception is logged, SendClose(1) is called and false is returned.
        /// </summary>
        private bool CheckIfNewInstalled()
        {
            try
            {
                var uninstallInfoExists = _regHelper.UninstallInfoExists(true);
                _log.WriteToFileThreadSafe($"CheckIfNewInstalled: uninstall info exists: {uninstallInfoExists}");
                var filesExist = Directory.Exists(_pcExtractingDir) &&
                                 Directory.GetFileSystemEntries(_pcExtractingDir).Length > 40;
                _log.WriteToFileThreadSafe($"CheckIfNewInstalled: files exist: {filesExist}");

                var fullyInstalled = uninstallInfoExists && filesExist;
                return fullyInstalled;
            }
            catch (Exception ex)
            {
                _log.WriteToFileThreadSafe($"CheckIfInstalled: Error: {ex.GetType()}");
                SendClose(1);
                return false;
            }
        }

        /// <summary>
        /// Reads the JSON resource embedded in this assembly; an empty Color is replaced by a fixed
        /// default.
        /// </summary>
        private InstallerInfo LoadInfoFile()
        {
            return RetryHelper.Execute(() =>
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "Installer.Information.InstallationInfo.json";
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    var ser = new DataContractJsonSerializer(typeof(InstallerInfo));
                    var installInfo = (InstallerInfo) ser.ReadObject(stream);
                    if (string.IsNullOrEmpty(installInfo.Color))
                        installInfo.Color = "#FA6F14";
                    return installInfo;
                }
            });
        }

        private void SetupInstallLocation()
        {
            Directory.CreateDirectory(_firstTimeFolder);
            _log.Path = CreateLogFile();
        }

        /// <summary>
        /// Creates the log directory as hidden on first use, then a file named from the current
        /// time to the second, so two runs in the same second append to one file. On failure it
        /// shows the exception, calls SendClose(1) and returns an empty path.
        /// </summary>
        private string CreateLogFile()
        {
            var logPath = "";
            try
            {
                var directory = @"C:\WebInstallerLogs";
                if (!Directory.Exists(directory))
                {
                    var dirInfo = Directory.CreateDirectory(directory);
                    dirInfo.Attributes |= FileAttributes.Hidden;
                }

                var filename = $"Installer{DateTime.Now:yyyy-MM-dd_HH_mm_ss}.txt";

                logPath = Path.Combine(directory, filename);
                File.AppendAllText(logPath, "Logfile created");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.GetBaseException().ToString());
                SendClose(1);
            }

            return logPath;
        }

        /// <summary>
        /// Copies one embedded resource to outputDir one byte at a time, Length bytes in all; a
        /// missing resource still leaves an empty file behind. Errors show a message box and call
        /// SendClose(1).
        /// </summary>
        private void ExtractEmbeddedResource(string outputDir, string resourceLocation, string fileName)
        {
            try
            {
                RetryHelper.Execute(() =>
                {
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceLocation))
                    {
                        using (var fileStream = new FileStream(Path.Combine(outputDir, fileName), FileMode.Create))
                        {
                            if (stream != null)
                                for (var i = 0; i < stream.Length; i++)
#pragma warning disable CA1416 // Validate platform compatibility
                                    fileStream.WriteByte((byte) stream.ReadByte());
#pragma warning restore CA1416 // Validate platform compatibility

                            fileStream.Close();
                        }
                    }
                });
            }
            catch (Exception exception)
            {
                MessageBox.Show("ExtractEmbeddedResource failed " + Environment.NewLine + "fileName: " + fileName +
                                Environment.NewLine + exception.Message);
                SendClose(1);
            }
        }

        /// <summary>
        /// For each folder under C:\Users, removes the link from that Desktop and from the per-user
        /// Start Menu Programs subfolder named after the product, then removes the one in the
        /// common Start Menu. Example: product name P removes Desktop\P.lnk and Programs\P\P.lnk.
        /// </summary>
        private void RemoveShortcuts()
        {
            RetryHelper.Execute(() =>
            {
                var usersFolder = @"C:\Users";

                foreach (var subFolder in Directory.GetDirectories(usersFolder))
                {
                    var desktopPath = Path.Combine(subFolder,
                        "Desktop");
                    RemoveShortcut(desktopPath);

                    var oldStartMenuPath = Path.Combine(subFolder, "AppData", "Roaming",
                        "Microsoft", "Windows", "Start Menu", "Programs", ApplicationName);
                    RemoveShortcut(oldStartMenuPath);
                }

                var programDataRemoveShortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", ApplicationName);
                RemoveShortcut(programDataRemoveShortcutPath);
            });
        }

        /// <summary>
        /// Places P.lnk on the common desktop and in a Programs\P folder of the common Start Menu,
        /// where P is the product name; the per-user Desktop and Start Menu folders that
        /// RemoveShortcuts also clears are not written here.
        /// </summary>
        private void CreateShortcuts()
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            CreateShortcut(folderPath);

            var startMenuTarget = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
                "Programs", ApplicationName);
            CreateShortcut(startMenuTarget);
        }


        /// <summary>
        /// Deletes the product-named .lnk in folderPath when it exists; an error is logged and not
        /// rethrown.
        /// </summary>
        private void RemoveShortcut(string folderPath)
        {
            _log.WriteToFileThreadSafe("Removing Shortcut");
            var shortcutPath = Path.Combine(folderPath,
                ApplicationName + ".lnk");

            _log.WriteToFileThreadSafe("ShortCutLocation " + shortcutPath);

            try
            {
                RetryHelper.Execute(() =>
                {
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                });
            }
            catch (Exception exception)
            {
                _log.WriteToFileThreadSafe("Deleting shortcut " + exception.GetBaseException());
            }
        }

        /// <summary>
        /// Builds the link through the Windows Script Host COM object, pointing at the new client
        /// executable, with the icon from the skinning folder. The directory creation sits outside
        /// the try, so an error there reaches the caller, while errors inside are only logged.
        /// </summary>
        private void CreateShortcut(string folderPath)
        {
            _log.WriteToFileThreadSafe("Creating Shortcut");

            var shortcutPath = Path.Combine(folderPath, ApplicationName + ".lnk");
            if (!Directory.Exists(Path.GetDirectoryName(shortcutPath)))
                Directory.CreateDirectory(Path.GetDirectoryName(shortcutPath));

            _log.WriteToFileThreadSafe("ShortCutLocation " + shortcutPath);

            try
            {
                var wshShell = new IWshRuntimeLibrary.WshShellClass();
                var shortcut = (IWshRuntimeLibrary.IWshShortcut) wshShell.CreateShortcut(shortcutPath);

                shortcut.Description = ApplicationName;
                shortcut.IconLocation = Path.Combine(_skinningFolder, "programIcon.ico");

                var toLaunch = GetTheExecutableToLaunch();
                shortcut.TargetPath = Path.Combine(_pcExtractingDir, toLaunch + ".exe");
                RetryHelper.Execute(() => { shortcut.Save(); });
            }
            catch (Exception exception)
            {
                _log.WriteToFileThreadSafe("Creating shortcut " + exception.GetBaseException());
            }
        }

        private static string GetTheExecutableToLaunch()
        {
            return NewExecutableName;
        }

        /// <summary>
        /// Kills every process with this name, given without .exe, and waits for each to exit; an
        /// exception from Kill or WaitForExit reaches the caller.
        /// </summary>
        public void EndPcClient(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Launches the client by passing its full path to explorer.exe, inside
        /// RetryHelper.Execute.
        /// </summary>
        public void StartPcClient()
        {
            RetryHelper.Execute(() =>
            {
                var toLaunch = GetTheExecutableToLaunch();
                var clientPath = Path.Combine(_pcExtractingDir, toLaunch + ".exe");
                Process.Start("explorer.exe", clientPath);
            });
        }

        /// <summary>
        /// Creates a one-time scheduled task for the client, runs it at once, then deletes it. The
        /// /st time is one hour ahead. Example: at 14:30 it is 15:30; at 23:30 the TimeSpan is
        /// 1.00:30, and the hh\:mm format gives 00:30.
        /// </summary>
        private void LaunchWithTaskScheduler()
        {
            var toLaunch = GetTheExecutableToLaunch();
            var clientPath = Path.Combine(_pcExtractingDir, toLaunch + ".exe");
            var timeToLaunch = DateTime.Now.TimeOfDay + new TimeSpan(1, 0, 0);

            var startInfo = new ProcessStartInfo("schtasks")
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = $"/create /sc ONCE /tn {LaunchTaskName} /tr \"{clientPath}\" /st {timeToLaunch.ToString("hh\\:mm")} /F"
            };

            Process.Start(startInfo)?.WaitForExit();
            _log.WriteToFileThreadSafe("Created launch task");

            startInfo.Arguments = $"/run /tn {LaunchTaskName}";
            Process.Start(startInfo)?.WaitForExit();
            _log.WriteToFileThreadSafe("Ran launch task");

            startInfo.Arguments = $"/delete /tn {LaunchTaskName} /f";
            Process.Start(startInfo)?.WaitForExit();
            _log.WriteToFileThreadSafe("Deleted launch task");
        }

        /// <summary>
        /// Rolls back with Uninstall(true) on the calling thread: it kills the clients, removes
        /// shortcuts, registry entries and files, and shows the Failed view.
        /// </summary>
        private void AbortInstallation()
        {
            Uninstall(true);
        }
    }
}
