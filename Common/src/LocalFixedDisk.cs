/*
 * Plain fields for one disk: name, model, volume, size and free space.
 */
namespace Common
{
    public class LocalFixedDisk
    {
        public ulong FreeSpace;
        public string Model;
        public string Name;
        public ulong Size;
        public string Volume;
    };
}
