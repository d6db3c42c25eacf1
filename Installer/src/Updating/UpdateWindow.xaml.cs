/*
 * Progress window for an update. It shows the application name, renders percentage progress on a
 * bar, a text label and the taskbar, and can bring itself to the front. It also hands install
 * results to DependencyInstallResultManager on the UI thread, and that class may ask about and
 * start a restart.
 */
using System.Windows;
using Installer.InstallerClasses;

namespace Installer.Updating
{
    public partial class UpdateWindow
    {
        readonly string _appName;
        readonly string _color;// not used 

        public UpdateWindow(string appName, string color)
        {
            _appName = appName;
            _color = color;
            InitializeComponent();
        }

        /// <summary>
        /// Callable from any thread: the update runs through the dispatcher, and any exception it
        /// throws is ignored.
        /// </summary>
        public void ProgressUpdate(int percentage)
        {
            try
            {
                Dispatcher?.Invoke(() =>
                {
                    // 0 switches the bar to indeterminate and leaves the text and taskbar
                    // unchanged. For example, 45 sets Value to 45, the text to "45%", and the
                    // taskbar to 0.45.
                    if (percentage == 0)
                    {
                        updateProgress.IsIndeterminate = true;
                    }
                    else
                    {
                        updateProgress.IsIndeterminate = false;
                        updateProgress.Value = percentage;
                        progressText.Text = $"{percentage}%";
                        taskProgress.ProgressValue = percentage / 100d;
                    }
                });
            }
            catch
            {
            }
        }

        public void SetInFront()
        {
            if (!IsVisible)
            {
                Show();
            }

            // Check if window is minimized
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            // Set focus
            Activate();
            // Toggling Topmost raises the window above others without leaving it pinned on top.
            Topmost = true; // important
            Topmost = false; // important
            Focus(); // important  
        }

        void UpdateWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The title is also the caption of the restart question in ProcessInstallResult.
            Title = _appName;
            ApplicationTitle.Text = _appName;
        }

        void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        public void ProcessInstallResult(InstallResult installResult)
        {
            // The message box and Title must be used on the UI thread, so the work is marshalled
            // there.
            Dispatcher.Invoke(() =>
            {
                var installResultManager = new DependencyInstallResultManager();
                installResultManager.ProcessInstallResult(installResult, Title);
            });
        }
    }
}
