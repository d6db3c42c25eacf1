// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which can't be referenced
// here. CreateShortcut hands out a shortcut whose Save writes its values to the shortcut's path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public IWshShortcut CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string _pathLink;

            public WshShortcut(string pathLink)
            {
                _pathLink = pathLink;
            }

            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }

            public void Save()
            {
                File.WriteAllLines(_pathLink, new[]
                {
                    "TargetPath=" + TargetPath,
                    "IconLocation=" + IconLocation,
                    "Description=" + Description
                });
            }
        }
    }
}
