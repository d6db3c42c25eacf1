/*
 * Appends timestamped lines to the file named by Path. Each call opens its own writer, and calls
 * are serialized by a lock.
 */
using System;
using System.IO;

namespace Installer.InstallerClasses
{
    public class Logger
    {
        /// <summary>
        /// Static, so every Logger instance shares one lock, and writes from different instances to
        /// the same file cannot interleave.
        /// </summary>
        static readonly object _readWriteLock = new object();
        public string Path { get; set; }

        public void WriteToFileThreadSafe(string text)
        {
            lock (_readWriteLock)
            {
                try
                {
                    // AppendText creates the file when it does not yet exist.
                    using (StreamWriter writer = File.AppendText(Path))
                    {
                        writer.WriteLine(DateTime.Now + " " + text);
                        writer.Close();
                    }
                }
                catch (Exception)
                {
                    // Any failure, such as a null Path or a locked file, drops the line silently.
                    return;
                }
            }
        }
    }
}
