/*
 * Starts processes so that a declined elevation prompt is quietly ignored, and moves execution of
 * the running executable into the temp folder. EnsureRunningFromTemp copies the entry assembly
 * into Paths.TempPath, starts that copy with the same arguments and exits, so only the copy
 * carries on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using Common;

namespace Installer.AdminWaitManagement
{
    public class LaunchHelper
    {
        public static void CancelCheckLaunch(ProcessStartInfo startInfo)
        {
            try
            {
                Process.Start(startInfo); // Non blocking call.
            }
            catch (Win32Exception w32ex)
            {
                // 1223 is the cancelled-operation error, raised when the user declines the
                // elevation prompt; it returns without starting anything.
                if (w32ex.NativeErrorCode == 1223)
                {
                    return;
                }

                throw;
            }
        }

        public static void EnsureRunningFromTemp()
        {
            var currentExe = Assembly.GetEntryAssembly()?.Location;
            // Running from the temp folder itself, in any case, counts as already running from temp.
            if (currentExe != null && string.Equals(Path.GetDirectoryName(currentExe), Paths.TempPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var filename = Path.GetFileName(currentExe);
            var newFilePath = Path.Combine(Paths.TempPath, filename);
            if (File.Exists(newFilePath))
            {
                File.Delete(newFilePath);
            }

            File.Copy(currentExe, newFilePath, true);

            
            ProcessStartInfo startInfo = new ProcessStartInfo(newFilePath)
            {
                // An argument with a space is quoted, so the copy gets it whole.
                Arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => a.Contains(" ") ? $"\"{a}\"" : a))
            };

            CancelCheckLaunch(startInfo);
            // Exits even when the launch was cancelled, so the original process never continues.
            Environment.Exit(0);
        }
    }
}
