/*
 * Implements IFileSystemHelper as a singleton over System.IO; DeleteFile retries failed deletes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Foundation.OS.Implementation
{
    using System;

    internal class FileSystemHelper : IFileSystemHelper
    {
        public static IFileSystemHelper Instance { get { return instance; } }

        private FileSystemHelper()
        {
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Makes up to six attempts, sleeping 500 ms between them, for at most 2.5 s of waiting.
        /// Each UnauthorizedAccessException or IOException is retried until iterations reaches 5
        /// and is then rethrown; any other exception propagates at once.
        /// </summary>
        public void DeleteFile(string path)
        {
            int iterations = 0;

            while (true)
            {
                try
                {
                    File.Delete(path);
                    return;
                }
                catch (UnauthorizedAccessException)
                {
                    if (iterations >= 5)
                    {
                        throw;
                    }

                    Thread.Sleep(500);
                }
                catch (IOException)
                {
                    if (iterations >= 5)
                    {
                        throw;
                    }

                    Thread.Sleep(500);
                }

                // Reached only after a caught failure, since success returns from inside the try.
                iterations++;
            }
        }

        public void CopyFile(string source, string destination)
        {
            // Passing true overwrites an existing destination instead of throwing.
            File.Copy(source, destination, true);
        }

        public Version GetFileVersion(string path)
        {
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
            // Builds a four-part Version from the version resource fields; for example, parts 1,
            // 2, 3 and 4 give 1.2.3.4.
            return new Version(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
        }

        public IEnumerable<string> ReadLines(string filePath)
        {
            // File.ReadLines reads lazily, so the file stays open until enumeration ends.
            return File.ReadLines(filePath);
        }

        private static readonly FileSystemHelper instance = new FileSystemHelper();
    }
}
