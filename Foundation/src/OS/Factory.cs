/*
 * Singleton entry point to the OS helpers: all callers share one file-system helper, while
 * GetRegistry builds a new registry wrapper on each call.
 */
using Foundation.OS.Implementation;

namespace Foundation.OS
{
    public class Factory : IOsHelpersFactory
    {
        private Factory()
        {
        }

        public static IOsHelpersFactory Instance { get { return _instance; } }
        public IFileSystemHelper FileSystemHelper { get; } = OS.Implementation.FileSystemHelper.Instance;

        public IRegistry GetRegistry()
        {
            return new RegistryWrapper();
        }

        private static readonly Factory _instance = new Factory();
    }
}
