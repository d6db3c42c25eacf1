using System;
using System.IO;
using Xunit;

// The tests share the environment, the registry and static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxreVex.Tests
{
    /// <summary>
    /// A folder of the test's own, deleted with everything in it on dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "IxreVexTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            try
            {
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Points LocalApplicationData ($XDG_DATA_HOME under Mono) at a folder of the test's own.
    /// </summary>
    public sealed class LocalAppData : IDisposable
    {
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public LocalAppData()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder.Path);
        }

        public TempFolder Folder { get; } = new TempFolder();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
            Folder.Dispose();
        }
    }
}
