/*
 * Plain data object for a share: ids for the share, its company and virtual file, a name,
 * relations, defaults, space usage, timestamps, a list of share ids and a parent share id. Every
 * member is a public settable property with no checks.
 */
using System.Collections.Generic;

namespace Common.ShareDtos
{
    public class ShareDto
    {
        /// <summary>
        /// The association and share type are raw ints, and nothing here maps them to enums.
        /// </summary>
        public int ShareAssociationType { get; set; }

        public List<ShareRelationDto> ShareRelations { get; set; }

        public string Id { get; set; }

        public string CompanyId { get; set; }

        public string VirtualFileId { get; set; }

        public string Name { get; set; }

        public ShareDefaultDto ShareDefault { get; set; }

        public int ShareTick { get; set; }

        public SpaceUsageDto SpaceUsage { get; set; }

        public int ShareType { get; set; }

        public List<string> ShareIds { get; set; }

        public string ParentShareId { get; set; }

        public TimeStampsDto TimeStamps { get; set; }
    }
}
