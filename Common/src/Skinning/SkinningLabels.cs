/*
 * Display and behaviour settings filled from the skinning ini: names, colour, domains, URLs,
 * visibility and auth flags, rendering and copy flags, an installer name and an upload chunk size.
 * SkinningManager's file-reading path sets every property except IsDefault, which stays false
 * there and is true only on its built-in default set.
 */
namespace Common.Skinning
{
    public class SkinningLabels
    {
        public string CompanyName { get; set; }

        public string ProductName { get; set; }

        public string Color { get; set; }

        public string PrimaryDomain { get; set; }

        public string SupportUrl { get; set; }

        public bool PoweredByIsVisible { get; set; }

        public bool SupportLinkIsVisible { get; set; }

        public string OpenBrowserUrl { get; set; }

        public bool OpenBrowserIsVisible { get; set; }

        public bool OAuthIsEnabled { get; set; }

        public string OAuthTenant { get; set; }

        public string UpdateName { get; set; }

        public bool ForceGlobalAuth { get; set; }

        public string OidcAuthority { get; set; }

        public bool SoftwareRendering { get; set; }

        public bool DenyCopy { get; set; }

        public string WebInstallerName { get; set; }

        public bool IsDefault { get; set; }

        public string UmbrellaPlaceholderDomain { get; set; }

        public string UmbrellaDefaultDomain { get; set; }

        public double UploadChunkSizeMb { get; set; }

        /// <summary>
        /// True only for the exact, case-sensitive text input. Any other authority, including null,
        /// gives false.
        /// </summary>
        public bool OidcAuthorityFromInput => OidcAuthority == "input";
    }
}
