/*
 * Share space usage: disk, history and deleted amounts as longs.
 */
namespace Common.ShareDtos
{
    public class SpaceUsageDto
    {
        public long DiskUsage { get; set; }

        public long HistoryUsage { get; set; }

        public long DeletedUsage { get; set; }
    }
}
