using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Windows;

namespace Installer.AdminWaitManagement
{
    public class AdminRunner
    {
        private bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Launches an elevated copy and kills the current process. It only returns, with false,
        /// after error 1223 (cancelled); any other Win32 error is rethrown.
        /// </summary>
        private bool RestartAsAdmin(string argumentString)
        {
            bool isCancelled = false;

            ProcessStartInfo elevatedProcessInfo = GetOwnProcessStartInfo(argumentString);
            try
            {
                Process.Start(elevatedProcessInfo);
                Process.GetCurrentProcess().Kill();
            }
            catch (System.ComponentModel.Win32Exception w32ex)
            {
                if (w32ex.NativeErrorCode == 1223)
                {
                    isCancelled = true;
                }
                else
                {
                    throw;
                }
            }

            return !isCancelled;
        }

        private static ProcessStartInfo GetOwnProcessStartInfo(string argumentString = "")
        {
            // Uses the CodeBase URI so the file path is taken from its LocalPath.
            Uri uriCodeBase = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
            return new ProcessStartInfo()
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = uriCodeBase.LocalPath,
                Arguments = argumentString,
                Verb = "runas"
            };
        }

        public void LaunchAdminInstance()
        {
            // No arguments are passed on, so the elevated instance does not get the original
            // command line. A cancelled elevation prompt is ignored.
            LaunchHelper.CancelCheckLaunch(GetOwnProcessStartInfo(""));
        }

        public void RunActionAsAdmin(string argumentString, Action action, string caption, string restartMessage)
        {
            if (EnsureRunningAsAdmin(argumentString, caption, restartMessage))
            {
                action();
            }
        }

        /// <summary>
        /// Returns true at once when already admin. With no restartMessage it restarts straight
        /// away; otherwise the user may cancel from a message box.
        /// </summary>
        public bool EnsureRunningAsAdmin(string argumentString, string caption = "", string restartMessage = "")
        {
            if (IsAdministrator())
            {
                return true;
            }

            if (String.IsNullOrEmpty(restartMessage))
            {
                return RestartAsAdmin(argumentString);
            }
            
            // Show a message box, giving them option to hit Cancel and prevent Admin request.
            if (MessageBox.Show(restartMessage, caption, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
            {
                return false;
            }

            return RestartAsAdmin(argumentString);
        }

        public bool AlreadyRunningAsAdmin()
        {
            return IsAdministrator();
        }
    }
}
