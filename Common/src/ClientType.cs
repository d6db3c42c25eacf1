/*
 * Client kinds: seventeen members valued 0 to 16, with Unknown last at 16.
 */
namespace Common
{
    public enum ClientType
    {
        ClientGateway, Xchange, PcClient, Vshare, Filecache, ArchiveIndex,
        FileServer, ArchiveServer, DomainMaster, Browser, EmailServer,
        ResellerConfigurator, CompanyConfigurator, CompanyApi, ResellerApi, Overview, Unknown
    }
}
