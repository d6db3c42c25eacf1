/*
 * Data for one party related to a share: id, name, picture, initials, and association and access
 * origin as ints.
 */
namespace Common.ShareDtos
{
    public class ShareRelationDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ProfilePicture { get; set; }

        public string Initials { get; set; }

        public int ShareAssociationType { get; set; }

        public int AccessOrigin { get; set; }
    }
}
