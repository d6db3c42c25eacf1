/*
 * Runs the installer's main WPF window: the constructor checks that the update server can be
 * reached, reads the command-line switches, creates InitializeInstall and points its static
 * callbacks at this window or at the small update window. Worker code then reports progress, text,
 * views, results and close requests through those callbacks, and each one is marshalled onto the
 * UI thread with Dispatcher.Invoke. SetView records the latest view so that a language change can
 * replay it through SetCurrentView. The operation starts in one of three ways: synchronously in
 * the constructor for silent runs, from Loaded for the quiet UI, or from the install button.
 * Closing after a finished uninstall schedules removal of the program data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Common;
using Foundation.Logging;
using Installer.InstallerClasses;
using Installer.Updating;
using Localization.Cultures;

namespace Installer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Set once from CheckIfInstalled; with _isQuiet and _isUninstall it drives
        /// ShouldShowQuietUI, so the constructor and MainWindow_OnLoaded make the same choice.
        /// </summary>
        private readonly bool _alreadyInstalled;
        private readonly string _appName;
        private readonly ClientPcConfigurationManager _clientPcConfigurationManager;
        private readonly InitializeInstall _installer;
        private readonly bool _isQuiet;
        private readonly bool _isReinstall;
        private readonly bool _isSilent;
        private readonly bool _isUninstall;
        /// <summary>
        /// Created only when ShouldShowQuietUI is true and null otherwise, which is why ShowMain
        /// and CheckClose guard it before closing it.
        /// </summary>
        private readonly UpdateWindow _updateWindow;
        /// <summary>
        /// Holds the view last passed to SetView; it starts as Welcome, or Uninstall when /u is
        /// given.
        /// </summary>
        private InstallationView _installationView = InstallationView.Welcome;

        public MainWindow()
        {
            // The update server is checked before the window is built; if it cannot be reached the
            // window closes without showing anything.
            if (CheckConnectionToUpdateSite() == false)
            {
                // The localized text is read first; if reading it throws, the English literal
                // below is shown instead.
                try
                {
                    MessageBox.Show(Localization.Cultures.Resources.l_User_offline, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch
                {
                    MessageBox.Show("No internet connection available. Installation cannot continue.", string.Empty, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                // Close runs before InitializeComponent, and the return leaves every readonly
                // field at its default.
                Close();
                return;
            }

            try
            {
                // A load failure is reported in a message box, but construction carries on.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load" + ex.GetBaseException());
            }

            // These static hooks let the installer drive this window from worker threads; the
            // quiet branch below redirects progress and result to the update window.
            InitializeInstall.UpdateProgressAction = UpdateProgress;
            InitializeInstall.SendClose = SendClose;
            InitializeInstall.UpdateOutPut = SetDisplay;
            InitializeInstall.DisplayView = SetView;
            InitializeInstall.ShowMainWindow = ShowMain;
            InitializeInstall.SignalInstallResult = ProcessInstallResult;
            // The first element is the executable path; each switch must equal a whole argument,
            // so "/u" matches but "/uninstall" does not.
            var args = Environment.GetCommandLineArgs();
            // Switches are matched exactly, in either case, anywhere in the argument list; "/u"
            // takes precedence over the other modes in AutoStartOperation.
            _isUninstall = args.Any(a => a == "/u" || a == "/U");
            _isReinstall = args.Any(a => a == "/r" || a == "/R");
            _isSilent = args.Any(a => a == "/s" || a == "/S");
            _isQuiet = args.Any(a => a == "/q" || a == "/Q");
            if (_isUninstall)
            {
                _installationView = InstallationView.Uninstall;
            }

            // Subscribed before any operation starts, so every language pick redraws the stored
            // view.
            LanguageControl.LanguageChanged += LanguageControl_LanguageChanged;

            _clientPcConfigurationManager = new ClientPcConfigurationManager(new WindowsCredentialManagerHelper(), null);
            _installer = new InitializeInstall(_isUninstall, _isReinstall, _isSilent, _isQuiet, _clientPcConfigurationManager);
            _appName = _installer.ApplicationName;
            // Its result decides, through ShouldShowQuietUI, whether the quiet update window
            // replaces this one.
            _alreadyInstalled = _installer.CheckIfInstalled();
            _installer.WriteTolog($"Already installed: {_alreadyInstalled}");

            // Quiet UI is used for an existing install or /q, but never for uninstall.
            if (ShouldShowQuietUI())
            {
                // Only progress and result are redirected; SendClose, UpdateOutPut, DisplayView
                // and ShowMainWindow still point here, so ShowMain can later bring this window
                // back.
                _updateWindow = new UpdateWindow(_appName, _installer.BrandColor);
                InitializeInstall.UpdateProgressAction = _updateWindow.ProgressUpdate;
                InitializeInstall.SignalInstallResult = _updateWindow.ProcessInstallResult;
            }
            else
            {
                // A silent reinstall starts in AutoStartOperation below, so it runs only once.
                if (_isReinstall && !_isSilent)
                {
                    _installer.StartReinstall();
                }

                if (_isSilent)
                {
                    // Silent mode runs the operation synchronously and closes without ever showing
                    // the window.
                    AutoStartOperation(true);
                    Close();
                    return;
                }

                // Construction also ends when, by this point, the installer reports a running
                // uninstaller or a cancel.
                if (_installer.UninstallerIsRunning || _installer.Canceled)
                {
                    Close();
                    return;
                }

                // Sidebar and icon are loaded only on the interactive path, because the silent and
                // quiet paths never show this window's content at start.
                InitializeGraphic();
            }
        }

        void ProcessInstallResult(InstallResult installResult)
        {
            // Invoke blocks the calling worker until the result has been handled on the UI thread;
            // the window title is passed as the caption.
            Dispatcher.Invoke(() =>
            {
                var installResultManager = new DependencyInstallResultManager();
                installResultManager.ProcessInstallResult(installResult, Title);
            });
        }

        /// <summary>
        /// Switches from the quiet update window back to the full window: the update window, if
        /// any, is closed, then this window is shown with the given view.
        /// </summary>
        void ShowMain(InstallationView view)
        {
            Dispatcher.Invoke(() =>
            {
                _updateWindow?.Close();

                Show();
                SetView(view);
            });
        }

        /// <summary>
        /// Precedence is uninstall, then reinstall, then install; silent uses the direct Uninstall
        /// and Install calls, otherwise the staged StartUninstallation and StartInstallation.
        /// </summary>
        void AutoStartOperation(bool silent)
        {
            // Example: "/u /s" calls Uninstall(false) directly, while "/r /s" still calls
            // StartReinstall, because reinstall has no separate silent branch.
            if (_isUninstall && silent)
            {
                _installer.Uninstall(false);
            }
            else if (_isUninstall)
            {
                _installer.StartUninstallation(false);
            }
            else if (_isReinstall)
            {
                _installer.StartReinstall();
            }
            else if (silent)
            {
                _installer.Install();
            }
            else
            {
                _installer.StartInstallation();
            }
        }

        bool CheckConnectionToUpdateSite()
        {
            try
            {
                // The system proxy with the current user's credentials is used, so a proxy that
                // asks for Windows authentication can still pass the request.
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                proxy.Credentials = CredentialCache.DefaultCredentials;

                var client = new WebClient { Proxy = proxy };
                // The returned content is ignored; any completed download counts as online.
                client.DownloadString(@"https://Update.IxreVex.example/PcClient/");
                return true;
            }
            catch (WebException we)
            {
                // Only connect and DNS failures count as offline; any other web error, such as an
                // HTTP error status, means the server answered.
                if (we.Status == WebExceptionStatus.ConnectFailure || we.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    return false;
                }

                return true;
            }
        }

        void LanguageControl_LanguageChanged(System.Globalization.CultureInfo selectedLanguage)
        {
            // Reapplies the current view so every localized text is rebuilt in the newly selected
            // language.
            SetView(_installationView);
        }

        void InitializeGraphic()
        {
            // Manifest resource names are the default namespace plus folder and file name joined
            // by dots; a missing resource gives null and leaves the sidebar unchanged.
            Stream sidebarImageStream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Installer.ClientGraphic.about page.bmp");
            if (sidebarImageStream != null)
            {
                var image = new BitmapImage();
                image.BeginInit();
                // Decoded while loading, so the stream can be closed below.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = sidebarImageStream;
                image.EndInit();

                ImageSideBar.Source = image;

                sidebarImageStream.Close();
            }

            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Installer.ClientGraphic.programIcon.ico");
            if (iconStream != null)
            {
                // With OnLoad the frame is decoded at once, so the icon stream can be closed right
                // after.
                Icon = BitmapFrame.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                iconStream.Close();
            }
        }

        void UpdateProgress(int progress)
        {
            // Silent runs never show this window, so progress updates are dropped.
            if (_isSilent)
            {
                return;
            }

            try
            {
                Dispatcher.Invoke(() =>
                {
                    // Zero is taken as "unknown progress" and shows an indeterminate bar instead
                    // of an empty one.
                    if (progress == 0)
                    {
                        InstallerProgress.IsIndeterminate = true;
                    }
                    else
                    {
                        InstallerProgress.IsIndeterminate = false;
                        InstallerProgress.Value = progress;
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception from dispatching is logged rather than rethrown, so the worker
                // that reported progress keeps running.
                _installer.WriteTolog("failed001: " + ex.Message);
            }
        }

        /// <summary>
        /// Worker-side entry point for closing; the value is checked on the UI thread by
        /// CheckClose.
        /// </summary>
        public void SendClose(int close)
        {
            try
            {
                Dispatcher.Invoke(() => { CheckClose(close); });
            }
            catch (Exception ex)
            {
                _installer.WriteTolog("failed002: " + ex.Message);
            }
        }

        public void SetView(InstallationView view)
        {
            if (_isSilent)
            {
                return;
            }

            try
            {
                // The view is stored before dispatching so a language change can redraw the latest
                // view.
                _installationView = view;

                Dispatcher.Invoke(() => { SetCurrentView(view); });
            }
            catch (Exception ex)
            {
                _installer.WriteTolog("failed003: " + ex.Message);
            }
        }

        /// <summary>
        /// Must run on the UI thread, since it sets controls directly. Each case changes only the
        /// controls it names, and every other control keeps what earlier views set. For example,
        /// the Content set by Uninstall stays on ButtonInstall in later views, and Installation
        /// leaves ButtonInstall's enabled state as the click handler left it.
        /// </summary>
        public void SetCurrentView(InstallationView view)
        {
            switch (view)
            {
                case InstallationView.AlreadyInstalled:
                    MessageText.Text = Localization.Cultures.Resources.l_ApplicationIsInstalled;
                    ButtonInstall.IsEnabled = false;
                    break;

                case InstallationView.Welcome:
                    // TranslateHardKey gets the resource key together with the application name,
                    // so the heading and first message are built for this application.
                    HeadingText.Text = EmbeddedLocalizationHandler.TranslateHardKey("l_FirstMessageThree", _appName);
                    MessageText.Text = EmbeddedLocalizationHandler.TranslateHardKey("l_FirstMessageOne", _appName) + Environment.NewLine +
                                        Localization.Cultures.Resources.l_FirstMessageTwo + Environment.NewLine + Localization.Cultures.Resources.ForAllUsers;
                    break;

                case InstallationView.Uninstall:
                    HeadingText.Text = Localization.Cultures.Resources.l_UninstallMessage;
                    MessageText.Text = Localization.Cultures.Resources.ForAllUsers;
                    ButtonInstall.Content = Localization.Cultures.Resources.l_Uninstall;
                    break;

                // From this view on the language picker is hidden, so no further language changes
                // can trigger a redraw during or after the operation.
                case InstallationView.Uninstallation:
                    LanguageControl.Visibility = Visibility.Collapsed;
                    HeadingText.Text = _appName;
                    MessageText.Text = string.Format("{0}. {1}...", Localization.Cultures.Resources.please_wait, Localization.Cultures.Resources.Uninstalling);
                    InfoLabel.Text = string.Empty;
                    ButtonInstall.IsEnabled = false;
                    ButtonCancel.IsEnabled = false;
                    break;

                case InstallationView.UninstallationDone:
                    LanguageControl.Visibility = Visibility.Collapsed;
                    HeadingText.Text = _appName;
                    MessageText.Text = Localization.Cultures.Resources.l_UninstalledSuccess;
                    ButtonCancel.Visibility = Visibility.Hidden;
                    ButtonInstall.Visibility = Visibility.Hidden;
                    FinishButton.Visibility = Visibility.Visible;
                    break;

                case InstallationView.Installation:
                    LanguageControl.Visibility = Visibility.Collapsed;
                    HeadingText.Text = _appName;
                    MessageText.Text = Localization.Cultures.Resources.l_Installing;
                    ButtonCancel.IsEnabled = false;
                    break;

                case InstallationView.InstallationDone:
                    LanguageControl.Visibility = Visibility.Collapsed;
                    HeadingText.Text = _appName;
                    MessageText.Text = EmbeddedLocalizationHandler.TranslateHardKey("l_ProgramInstalled", _appName);
                    InfoLabel.Text = "";
                    ButtonCancel.Visibility = Visibility.Hidden;
                    ButtonInstall.Visibility = Visibility.Hidden;
                    FinishButton.Visibility = Visibility.Visible;
                    AppWarningText.Text = string.Empty;
                    break;

                // Unlike the done views, Failed does not touch the language picker's visibility.
                case InstallationView.Failed:
                    HeadingText.Text = _appName;
                    MessageText.Text = Localization.Cultures.Resources.l_install + " " + Localization.Cultures.Resources.l_Failed;
                    InfoLabel.Text = string.Empty;
                    ButtonCancel.Visibility = Visibility.Hidden;
                    ButtonInstall.Visibility = Visibility.Hidden;
                    FinishButton.Visibility = Visibility.Visible;
                    break;
            }

            // Quiet runs hide every button whatever view was set, so the user cannot start or
            // finish anything.
            if (_isQuiet)
            {
                ButtonCancel.Visibility = Visibility.Hidden;
                ButtonInstall.Visibility = Visibility.Hidden;
                FinishButton.Visibility = Visibility.Hidden;
            }
        }

        public void SetDisplay(string message)
        {
            if (_isSilent)
            {
                return;
            }

            // The message is written to the info label on the UI thread; silent runs skip it like
            // the other callbacks.
            Dispatcher.Invoke(() => { InfoLabel.Text = message; });
        }

        /// <summary>
        /// Runs on the UI thread; the update window is closed before this one so that it does not
        /// stay behind.
        /// </summary>
        void CheckClose(int close)
        {
            // Only the value 1 closes; any other value is ignored.
            if (close.Equals(1))
            {
                if (_updateWindow != null)
                {
                    _updateWindow.Close();
                }

                Close();
            }
        }

        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Uses the same precedence as the non-silent branch of AutoStartOperation: uninstall, then
        /// reinstall, then install.
        /// </summary>
        void ButtonInstall_Click(object sender, RoutedEventArgs e)
        {
            AppWarningText.Text = string.Empty;

            if (_isUninstall)
            {
                _installer.StartUninstallation(false);
            }
            else if (_isReinstall)
            {
                _installer.StartReinstall();
            }
            else
            {
                // The install path redraws Welcome and shows the progress bar and info label,
                // which the progress and output callbacks then update.
                SetView(InstallationView.Welcome);
                InstallerProgress.Visibility = Visibility.Visible;
                InfoLabel.Visibility = Visibility.Visible;
                _installer.StartInstallation();
            }

            // Disabled after every branch so that a second click cannot start the operation twice.
            ButtonInstall.IsEnabled = false;
        }

        void FinishButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_isUninstall)
            {
                Close();
            }
            else
            {
                // After an install, Finish launches the client, then CheckClose(1) closes this
                // window and any update window.
                _installer.StartPcClient();
                CheckClose(1);
            }
        }

        bool ShouldShowQuietUI()
        {
            // Example: an existing install without switches gives true; with /u it gives false
            // even with /q.
            return !_isUninstall && (_alreadyInstalled || _isQuiet);
        }

        /// <summary>
        /// Runs after the constructor has completed, so _updateWindow already exists whenever
        /// ShouldShowQuietUI is true here.
        /// </summary>
        void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Title = _appName;

            // The main window is hidden and the small update window takes over; the operation then
            // starts without a button click.
            if (ShouldShowQuietUI())
            {
                _installer.WriteTolog("Showing quiet UI.");
                // The installer is told it runs quietly here as well, because an existing install
                // without /q also takes this path.
                _installer.IsQuiet = true;
                Hide();
                _updateWindow.Show();
                _updateWindow.SetInFront();
                // Passing false selects the staged Start methods, which report back through the
                // callbacks wired in the constructor.
                AutoStartOperation(false);
            }
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Logged before the check so the log shows whether the uninstall had finished when the
            // window closed.
            _installer.WriteTolog($"Window closing (Uninstall done: {_installer.UninstallationDone})");

            // Program data is removed only after a finished uninstall started with /u.
            if (_installer.UninstallationDone)
            {
                DeleteProgramDataFolder();
            }
        }

        /// <summary>
        /// Checks for /u again on its own, and swallows any exception so that deleting the data
        /// folder never interrupts closing.
        /// </summary>
        void DeleteProgramDataFolder()
        {
            try
            {
                var args = Environment.GetCommandLineArgs();
                // Contains matches whole arguments only, so the same two exact spellings as in the
                // constructor apply.
                if (args.Contains("/u") == false && args.Contains("/U") == false) return;

                if (Directory.Exists(Paths.ProgramDataPath))
                {
                    // cmd waits about 3 seconds via choice before rmdir, so this process can exit
                    // and release files in the folder first.
                    Process.Start(new ProcessStartInfo
                    {
                        Arguments = $"/C choice /C Y /N /D Y /T 3 & rmdir /s /q \"{Paths.ProgramDataPath}\"",
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        FileName = "cmd.exe"
                    });
                }
            }
            catch
            {
            }
        }
    }
}
