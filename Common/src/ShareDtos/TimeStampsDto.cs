/*
 * Create, update and delete records, each a long time value paired with a string for who acted.
 */
namespace Common.ShareDtos
{
    public class TimeStampsDto
    {
        public long CreateTime { get; set; }

        public string CreatedBy { get; set; }

        public long UpdateTime { get; set; }

        public string UpdatedBy { get; set; }

        public long DeleteTime { get; set; }

        public string DeletedBy { get; set; }
    }
}
