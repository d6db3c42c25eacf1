namespace Common
{
    /// <summary>
    /// Created is 0, so it is the default value.
    /// </summary>
    public enum PublicLinkCreationStatus
    {
        Created, NotAllowed, Failed
    }
}
