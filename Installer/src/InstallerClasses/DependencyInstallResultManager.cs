/*
 * Asks the user whether to restart, but only when the install result is RestartRequired. On Yes it
 * starts an immediate hidden system reboot and then shuts down the running WPF application.
 */
using System.Diagnostics;
using System.Windows;
using Localization.Cultures;

namespace Installer.InstallerClasses
{
    public class DependencyInstallResultManager
    {
        public void ProcessInstallResult(InstallResult installResult, string messageBoxTitle)
        {
            // The && short-circuits, so no dialog appears for other results. The default button is
            // No, so pressing Enter declines the restart.
            if (installResult == InstallResult.RestartRequired &&
                MessageBox.Show(Resources.l_Restart_required, messageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                RestartTheComputer();
            }
        }

        void RestartTheComputer()
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = "shutdown.exe",
                    Arguments = "/r /t 0",
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
            process.Start();
            // Shutdown runs right after Start without waiting, so the installer exits while the
            // reboot is pending.
            Application.Current.Shutdown();
        }
    }
}
