namespace Common.Events.Messages
{
    /// <summary>
    /// Status shows whether the public link was created, and if not, why.
    /// </summary>
    public class CreatePublicLinkMessage
    {
        public PublicLinkCreationStatus Status { get; set; }

        public bool ShowDialog { get; set; }
        public UserDomain UserDomain{get;set;}
        public VirtualFile VirtualFile{get;set;}

        public bool Email { get; set; }
    }
}
