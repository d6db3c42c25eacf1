/*
 * Loads installer and branding settings from a JSON file into one object whose properties are read
 * elsewhere. The path constructor reads the file, lets Json.NET build a temporary instance, and
 * copies every property from it onto the new object, since a constructor cannot replace itself
 * with the deserialized result.
 */
using System.IO;
using Newtonsoft.Json;

namespace Common.Skinning
{
    public class InstallerInfo
    {
        /// <summary>
        /// Json.NET uses this public parameterless constructor when deserializing, so building the
        /// temporary instance does not re-enter the path constructor.
        /// </summary>
        public InstallerInfo () { }

        public InstallerInfo(string installInfoPath)
        {
            // A missing or unreadable file makes ReadAllText throw, and the exception leaves the
            // constructor.
            var fileContent = File.ReadAllText(installInfoPath);
            InstallerInfo info = (InstallerInfo)JsonConvert.DeserializeObject(fileContent, typeof(InstallerInfo));
            // Empty text or a JSON null gives null here, so every property keeps its default: null
            // for the strings and nullable flags, 0 for the chunk size.
            if (info != null)
            {
                CompanyName = info.CompanyName;
                Color = info.Color;
                PrimaryDomain = info.PrimaryDomain;
                ProductName = info.ProductName;
                AboutUrl = info.AboutUrl;
                OutFile = info.OutFile;
                UpdateName = info.UpdateName;
                OAuthIsEnabled = info.OAuthIsEnabled;
                OAuthTenant = info.OAuthTenant;
                SupportUrl = info.SupportUrl;
                PoweredByIsVisible = info.PoweredByIsVisible;
                SupportLinkIsVisible = info.SupportLinkIsVisible;
                OpenBrowserIsVisible = info.OpenBrowserIsVisible;
                OpenBrowserUrl = info.OpenBrowserUrl;
                SkipLocalCache = info.SkipLocalCache;
                ForceGlobalAuth = info.ForceGlobalAuth;
                OidcAuthority = info.OidcAuthority;
                UmbrellaPlaceholderDomain = info.UmbrellaPlaceholderDomain;
                UmbrellaDefaultDomain = info.UmbrellaDefaultDomain;
                UploadChunkSizeMb = info.UploadChunkSizeMb;
            }
        }

        public string CompanyName { get; set; }
        public string Color { get; set; }
        public string PrimaryDomain { get; set; }
        public string ProductName { get; set; }
        public string AboutUrl { get; set; }
        public string OutFile { get; set; }
        public string UpdateName { get; set; }
        /// <summary>
        /// Nullable flags keep a key that is missing from the file apart from an explicit false.
        /// </summary>
        public bool? OAuthIsEnabled { get; set; }
        public string OAuthTenant { get; set; }
        public string SupportUrl { get; set; }
        public bool? PoweredByIsVisible { get; set; }
        public bool? SupportLinkIsVisible { get; set; }
        public string OpenBrowserUrl { get; set; }
        public bool? OpenBrowserIsVisible { get; set; }
        public bool? SkipLocalCache { get; set; }
        public bool? ForceGlobalAuth { get; set; }
        public string OidcAuthority { get; set; }
        public string UmbrellaPlaceholderDomain { get; set; }
        public string UmbrellaDefaultDomain { get; set; }
        /// <summary>
        /// Not nullable, so a missing key reads as 0.
        /// </summary>
        public double UploadChunkSizeMb { get; set; }
    }
}
