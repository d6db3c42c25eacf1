/*
 * Access point for the shared file-system helper and new registry wrappers.
 */
namespace Foundation.OS
{
    public interface IOsHelpersFactory
    {
        IFileSystemHelper FileSystemHelper { get; }

        IRegistry GetRegistry();
    }
}
