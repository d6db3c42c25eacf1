namespace Installer
{
    /// <summary>
    /// Description: Holds the types of installers that is avalie in the suite
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// One entry for each installer type in the suite.
        /// </summary>
        ClientGateway,
        Xchange,
        PcClient,
        Vshare,
        Filecache,
        ArchiveIndex,
        FileServer,
        ArchiveServer,
        DomainMaster,
        Browser,
        EmailServer,
        ResellerConfigurator,
        CompanyConfigurator,
        CompanyApi,
        ResellerApi,
        Overview,
	    /// <summary>
	    /// Unknown comes last, so adding a new type before it moves its numeric value.
	    /// </summary>
	    Unknown
    }
}
