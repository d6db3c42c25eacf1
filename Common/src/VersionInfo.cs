/*
 * Plain settable data describing a version entry: a name, version numbers, beta number, batch,
 * changelog URL, and enum-typed fields for version type, client type and status, with no logic.
 */
namespace Common
{
    public class VersionInfo
    {
        public string Name { get; set; }
        public string VersionNumber { get; set; }
        public VersionType Type { get; set; }
        public string UrlChangelog { get; set; }
        public ClientType ClientType { get; set; }
        public string BetaNumber { get; set; }
        public string Batch { get; set; }
        public VersionInfoStatus Status { get; set; }
        public string PublicVersion { get; set; }
    }
}
