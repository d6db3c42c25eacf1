/*
 * Coordinates a non-elevated installer process with elevated copies of itself through a shared
 * text file of "pid-START" and "pid-END" lines. In a non-admin process, Start clears the file,
 * adds its own START line and launches an elevated instance. It then polls every 3 seconds until
 * the other processes' START and END lines balance, deletes the file and runs the non-admin work.
 * In an admin process, Start adds START, runs the admin work, adds END and exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common;

namespace Installer.AdminWaitManagement
{
    public class AdminWorkWaiter
    {
        private readonly AdminRunner _adminRunner;

        public AdminWorkWaiter(AdminRunner adminRunner)
        {
            _adminRunner = adminRunner;
        }

        /// <summary>
        /// Every cooperating process must resolve the same Paths.TempPath, or they will not see
        /// each other's lines.
        /// </summary>
        private static string TempFileName => Path.Combine(Paths.TempPath, "IxreVexIPCTemp.txt");

        private void WaitForAdminWork()
        {
            var allAdminsAreDone = AllAdminsAreDone();

            // 50 minutes
            for (var i = 20 * 50; !allAdminsAreDone && i > 0; allAdminsAreDone = AllAdminsAreDone(), i--)
            {
                Thread.Sleep(3000);
            }

            // The file is deleted whether the counts balanced or the wait timed out.
            DeleteTempFile();
        }

        private bool AllAdminsAreDone()
        {
            List<StartEndLog> allStartEnd;
            try
            {
                // A missing file raises FileNotFoundException, which is an IOException, so the
                // poll also counts as not done before the first elevated instance writes.
                allStartEnd = ParseFile();
            }
            catch (IOException)
            {
                // An elevated instance is writing its line; the next poll reads the file again.
                return false;
            }

            // An empty list means no elevated instance has started yet; without this check, zero
            // starts against zero ends would count as done.
            if (allStartEnd.Count == 0) return false;

            var starts = allStartEnd.Where(l => l.StartEndStatus == StartEndStatus.Start).ToList();
            var ends = allStartEnd.Where(l => l.StartEndStatus == StartEndStatus.End).ToList();

            // Only counts are compared, not which process wrote which line. For example, two START
            // lines and one END line give false.
            return starts.Count == ends.Count;
        }

        private List<StartEndLog> ParseFile()
        {
            var parsed = new List<StartEndLog>();
            var lines = File.ReadAllLines(TempFileName);
            var ownProcessId = Process.GetCurrentProcess().Id;
            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line)) continue;
                // The waiting process skips its own START line. The trailing "-" keeps pid 12 from
                // matching a line from pid 123.
                if (line.StartsWith(ownProcessId + "-")) continue;

                parsed.Add(new StartEndLog(line));
            }

            return parsed.OrderBy(l => l.Id).ToList();
        }

        private void WriteEndToFile()
        {
            // The leading newline starts a fresh line even if the file does not end in one; the
            // resulting blank lines are skipped when parsing.
            File.AppendAllText(TempFileName, Environment.NewLine + Process.GetCurrentProcess().Id + "-END");
        }

        private void DeleteTempFile()
        {
            if (File.Exists(TempFileName))
            {
                File.Delete(TempFileName);
            }
        }

        private void WriteStartToFile()
        {
            var dir = Path.GetDirectoryName(TempFileName);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            
            File.AppendAllText(TempFileName, Environment.NewLine + Process.GetCurrentProcess().Id + "-START");
        }

        public void Start(Action adminWork, Action nonAdminWork)
        {
            bool alreadyRunningAsAdmin = _adminRunner.AlreadyRunningAsAdmin();
            if (!alreadyRunningAsAdmin)
            {
                // Only the non-admin process clears the file, so an elevated instance adds to the
                // existing lines instead of wiping them.
                DeleteTempFile();
            }

            WriteStartToFile();

            if (alreadyRunningAsAdmin)
            {
                adminWork();
                Thread.Sleep(500);
                WriteEndToFile();

                // The admin process never returns to its caller, and nonAdminWork is not run
                // there.
                Environment.Exit(0);
                return;
            }

            _adminRunner.LaunchAdminInstance(); // might well be running multiple admins
            WaitForAdminWork();

            nonAdminWork();
        }
    }
}
