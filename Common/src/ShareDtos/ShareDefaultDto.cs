/*
 * Share defaults data: an owner string and a category as a plain int.
 */
namespace Common.ShareDtos
{
    public class ShareDefaultDto
    {
        public string Owner { get; set; }

        public int ShareCategory { get; set; }
    }
}
