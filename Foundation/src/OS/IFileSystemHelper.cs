/*
 * File-system operations reached through IOsHelpersFactory; the shown implementation retries
 * deletes, overwrites on copy and reads lines lazily.
 */
using System.Collections.Generic;

namespace Foundation.OS
{
    using System;

    public interface IFileSystemHelper
    {
        bool FileExists(string path);
        bool DirectoryExists(string path);
        void DeleteFile(string path);
        void CopyFile(string source, string destination);
        Version GetFileVersion(string path);
        IEnumerable<string> ReadLines(string filePath);
    }
}
