/*
 * Builds a SkinningLabels from a key=value ini file and falls back to built-in defaults.
 * LoadSkinningLabels picks the file, first under the skinning path and then under
 * FirstTime\Skinning in the application base directory, and it returns the defaults when neither
 * exists. GetSkinningLabels loads the lines into a dictionary. It then copies each known key that
 * has a non-empty value and uses the default for each other key. Any exception while reading or
 * parsing makes it return a full default set instead. The logger is optional, and every log call
 * is skipped when it is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Foundation.Logging;

namespace Common.Skinning
{
    public class SkinningManager
    {
        /// <summary>
        /// Optional logger. The constructor allows null, and every use goes through the
        /// null-conditional operator.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Key names are matched against the text before the first = on each ini line. The match is
        /// exact and case-sensitive, and nothing is trimmed, so "Color =x" yields the key "Color "
        /// and does not match.
        /// </summary>
        private const string CompanyNameKey = "CompanyName";
        private const string ProductNameKey = "ProductName";
        private const string UpdateNameKey = "UpdateName";
        private const string PrimaryDomainKey = "PrimaryDomain";
        private const string ColorKey = "Color";
        private const string SupportUrlKey = "SupportUrl";
        private const string PoweredByIsVisibleKey = "PoweredByIsVisible";
        private const string SupportLinkIsVisibleKey = "SupportLinkIsVisible";
        private const string OpenBrowserUrlKey = "OpenBrowserUrl";
        private const string OpenBrowserIsVisibleKey = "OpenBrowserIsVisible";
        private const string OAuthIsEnabledKey = "OAuthIsEnabled";
        private const string OAuthTenantKey = "OAuthTenant";
        private const string ForceGlobalAuthKey = "ForceGlobalAuth";
        private const string OidcAuthorityKey = "OidcAuthority";
        private const string SoftwareRenderingKey = "SoftwareRendering";
        private const string DenyCopyKey = "DenyCopy";
        private const string WebInstallerNameKey = "WebInstallerName";
        private const string UmbrellaPlaceholderDomainKey = "UmbrellaPlaceholderDomain";
        private const string UmbrellaDefaultDomainKey = "UmbrellaDefaultDomain";
        private const string UploadChunkSizeMbKey = "UploadChunkSizeMb";

        public SkinningManager(ILog log = null)
        {
            _log = log;
        }

        /// <summary>
        /// Resolves the ini path and returns labels from it, or the built-in defaults when no file
        /// is found. For example, with no file under the skinning path but one under the base
        /// directory, the second file is read.
        /// </summary>
        public SkinningLabels LoadSkinningLabels()
        {
            _log?.LogInfo("Loading skinning labels: ");

            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // This is the preferred location, and the fallback below is tried only when this file
            // is absent.
            var skinningPath = Path.Combine(Paths.SkinningPath, "program-name.ini");

            // Fallback beside the executable: the base directory joined with FirstTime, Skinning
            // and program-name.ini.
            if (!File.Exists(skinningPath))
                skinningPath = Path.Combine(baseDirectory, "FirstTime", "Skinning", "program-name.ini");

            // This is checked again because the fallback may be missing too; when both are
            // missing, the log message below names the fallback path.
            if (File.Exists(skinningPath))
            {
                // Logs the whole file before parsing. This read is outside the try in
                // GetSkinningLabels, so an IO failure here reaches the caller.
                _log?.LogInfo(File.ReadAllText(skinningPath));

                return GetSkinningLabels(skinningPath);
            }

            _log?.LogInfo($"Could not find skinning file at {skinningPath}. Falling back to default");

            return GetDefaultSkinningLabels();
        }

        /// <summary>
        /// Each key comes from the file only when it is present with a non-empty value; otherwise
        /// it comes from the defaults, with an info log. Any exception inside, from reading,
        /// splitting, a duplicate key or a boolean parse, discards all per-key results and returns
        /// the defaults.
        /// </summary>
        private SkinningLabels GetSkinningLabels(string skinningPath)
        {
            try
            {
                _log?.LogInfo($"Loading skinning labels from {skinningPath}");

                // Maps each key to its raw value. Values are not trimmed, so "ProductName= Sample"
                // keeps the leading space.
                var contentsAsDictionary = new Dictionary<string, string>();

                // ReadLines reads lazily, and IO errors during enumeration still reach the catch
                // below because the loop runs inside the try.
                var lines = File.ReadLines(skinningPath);

                // Drops empty and whitespace-only lines so they never reach the split.
                lines = lines.Where(l => !string.IsNullOrEmpty(l) && !string.IsNullOrWhiteSpace(l));

                foreach (var line in lines)
                {
                    // Splits on the first = only, so values may contain =: "A=b=c" gives key A and
                    // value b=c. A line without = yields one element, and the next line then
                    // throws, which sends the whole load to the defaults.
                    var keyValue = line.Split(new[] { '=' }, 2);
                    // Add throws on a repeated key, so a duplicated line also makes the method
                    // return the full default set.
                    contentsAsDictionary.Add(keyValue[0], keyValue[1]);
                }

                // IsDefault is never set on this instance, so labels read from a file report false
                // even when every key fell back.
                var skinningLabels = new SkinningLabels();

                // A fresh default set supplies the per-key fallbacks below.
                var defaultSkinningLabels = GetDefaultSkinningLabels();

                // This rule holds for every key: a missing key and an empty value, such as
                // "CompanyName=", both take the default.
                if (contentsAsDictionary.ContainsKey(CompanyNameKey) && !string.IsNullOrEmpty(contentsAsDictionary[CompanyNameKey]))
                {
                    skinningLabels.CompanyName = contentsAsDictionary[CompanyNameKey];
                }
                else
                {
                    skinningLabels.CompanyName = defaultSkinningLabels.CompanyName;
                    _log?.LogInfo($"{CompanyNameKey} not found in ini. Falling back to default");
                }

                if (contentsAsDictionary.ContainsKey(ProductNameKey) && !string.IsNullOrEmpty(contentsAsDictionary[ProductNameKey]))
                {
                    skinningLabels.ProductName = contentsAsDictionary[ProductNameKey];
                }
                else
                {
                    skinningLabels.ProductName = defaultSkinningLabels.ProductName;
                    _log?.LogInfo($"{ProductNameKey} not found in ini. Falling back to default");
                }

                // A value made only of spaces counts as non-empty, so "UpdateName=  " keeps the
                // two spaces.
                if (contentsAsDictionary.ContainsKey(UpdateNameKey) && !string.IsNullOrEmpty(contentsAsDictionary[UpdateNameKey]))
                {
                    skinningLabels.UpdateName = contentsAsDictionary[UpdateNameKey];
                }
                else
                {
                    skinningLabels.UpdateName = defaultSkinningLabels.UpdateName;
                    _log?.LogInfo($"{UpdateNameKey} not found in ini. Falling back to default");
                }

                // The default here is *, and a file value replaces it verbatim.
                if (contentsAsDictionary.ContainsKey(PrimaryDomainKey) && !string.IsNullOrEmpty(contentsAsDictionary[PrimaryDomainKey]))
                {
                    skinningLabels.PrimaryDomain = contentsAsDictionary[PrimaryDomainKey];
                }
                else
                {
                    skinningLabels.PrimaryDomain = defaultSkinningLabels.PrimaryDomain;
                    _log?.LogInfo($"{PrimaryDomainKey} not found in ini. Falling back to default");
                }

                // Colour text is not validated, so any non-empty value is taken, whatever its
                // form.
                if (contentsAsDictionary.ContainsKey(ColorKey) && !string.IsNullOrEmpty(contentsAsDictionary[ColorKey]))
                {
                    skinningLabels.Color = contentsAsDictionary[ColorKey];
                }
                else
                {
                    skinningLabels.Color = defaultSkinningLabels.Color;
                    _log?.LogInfo($"{ColorKey} not found in ini. Falling back to default");
                }

                if (string.IsNullOrEmpty(skinningLabels.Color))
                {
                    skinningLabels.Color = defaultSkinningLabels.Color;
                    _log?.LogInfo($"{ColorKey} had no value in ini. Falling back to default");
                }

                // URLs are stored as plain strings with no format check.
                if (contentsAsDictionary.ContainsKey(SupportUrlKey) && !string.IsNullOrEmpty(contentsAsDictionary[SupportUrlKey]))
                {
                    skinningLabels.SupportUrl = contentsAsDictionary[SupportUrlKey];
                }
                else
                {
                    skinningLabels.SupportUrl = defaultSkinningLabels.SupportUrl;
                    _log?.LogInfo($"{SupportUrlKey} not found in ini. Falling back to default");
                }

                // bool.Parse accepts True or False in any letter case, with surrounding
                // whitespace. Text such as yes or 1 throws, and through the catch every key then
                // takes its default.
                if (contentsAsDictionary.ContainsKey(PoweredByIsVisibleKey) && !string.IsNullOrEmpty(contentsAsDictionary[PoweredByIsVisibleKey]))
                {
                    skinningLabels.PoweredByIsVisible = bool.Parse(contentsAsDictionary[PoweredByIsVisibleKey]);
                }
                else
                {
                    skinningLabels.PoweredByIsVisible = defaultSkinningLabels.PoweredByIsVisible;
                    _log?.LogInfo($"{PoweredByIsVisibleKey} not found in ini. Falling back to default");
                }

                // The same boolean rule applies here; a throw also discards the string keys
                // already read above.
                if (contentsAsDictionary.ContainsKey(SupportLinkIsVisibleKey) && !string.IsNullOrEmpty(contentsAsDictionary[SupportLinkIsVisibleKey]))
                {
                    skinningLabels.SupportLinkIsVisible = bool.Parse(contentsAsDictionary[SupportLinkIsVisibleKey]);
                }
                else
                {
                    skinningLabels.SupportLinkIsVisible = defaultSkinningLabels.SupportLinkIsVisible;
                    _log?.LogInfo($"{SupportLinkIsVisibleKey} not found in ini. Falling back to default");
                }

                if (contentsAsDictionary.ContainsKey(OpenBrowserUrlKey) && !string.IsNullOrEmpty(contentsAsDictionary[OpenBrowserUrlKey]))
                {
                    skinningLabels.OpenBrowserUrl = contentsAsDictionary[OpenBrowserUrlKey];
                }
                else
                {
                    skinningLabels.OpenBrowserUrl = defaultSkinningLabels.OpenBrowserUrl;
                    _log?.LogInfo($"{OpenBrowserUrlKey} not found in ini. Falling back to default");
                }


                if (contentsAsDictionary.ContainsKey(OpenBrowserIsVisibleKey) && !string.IsNullOrEmpty(contentsAsDictionary[OpenBrowserIsVisibleKey]))
                {
                    skinningLabels.OpenBrowserIsVisible = bool.Parse(contentsAsDictionary[OpenBrowserIsVisibleKey]);
                }
                else
                {
                    skinningLabels.OpenBrowserIsVisible = defaultSkinningLabels.OpenBrowserIsVisible;
                    _log?.LogInfo($"{OpenBrowserIsVisibleKey} not found in ini. Falling back to default");
                }

                // OAuthIsEnabled has been introduced later on. Older installer files would not have a property set, therefore we should fall back to the default settings.
                if (contentsAsDictionary.ContainsKey(OAuthIsEnabledKey) && !string.IsNullOrEmpty(contentsAsDictionary[OAuthIsEnabledKey]))
                {
                    skinningLabels.OAuthIsEnabled = bool.Parse(contentsAsDictionary[OAuthIsEnabledKey]);
                }
                else
                {
                    // A missing or empty value gives true, the default.
                    skinningLabels.OAuthIsEnabled = defaultSkinningLabels.OAuthIsEnabled;
                    _log?.LogInfo($"{OAuthIsEnabledKey} not found in ini. Falling back to default");
                }

                // OAuthTenant has been introduced later on. Older installer files would not have a property set, therefore we should fall back to the default settings.
                if (contentsAsDictionary.ContainsKey(OAuthTenantKey) && !string.IsNullOrEmpty(contentsAsDictionary[OAuthTenantKey]))
                {
                    skinningLabels.OAuthTenant = contentsAsDictionary[OAuthTenantKey];
                }
                else
                {
                    skinningLabels.OAuthTenant = defaultSkinningLabels.OAuthTenant;
                    _log?.LogInfo($"{OAuthTenantKey} not found in ini. Falling back to default");
                }

                if (contentsAsDictionary.ContainsKey(ForceGlobalAuthKey) && !string.IsNullOrEmpty(contentsAsDictionary[ForceGlobalAuthKey]))
                {
                    skinningLabels.ForceGlobalAuth = bool.Parse(contentsAsDictionary[ForceGlobalAuthKey]);
                }
                else
                {
                    skinningLabels.ForceGlobalAuth = defaultSkinningLabels.ForceGlobalAuth;
                    _log?.LogInfo($"{ForceGlobalAuthKey} not found in ini. Falling back to default");
                }

                // Stored as given. The value input makes OidcAuthorityFromInput true, and any
                // other text leaves it false.
                if (contentsAsDictionary.ContainsKey(OidcAuthorityKey) && !string.IsNullOrEmpty(contentsAsDictionary[OidcAuthorityKey]))
                {
                    skinningLabels.OidcAuthority = contentsAsDictionary[OidcAuthorityKey];
                }
                else
                {
                    skinningLabels.OidcAuthority = defaultSkinningLabels.OidcAuthority;
                    _log?.LogInfo($"{OidcAuthorityKey} not found in ini. Falling back to default");
                }

                // The default is true, so only an explicit False in the file turns this flag off.
                if (contentsAsDictionary.ContainsKey(SoftwareRenderingKey) && !string.IsNullOrEmpty(contentsAsDictionary[SoftwareRenderingKey]))
                {
                    skinningLabels.SoftwareRendering = bool.Parse(contentsAsDictionary[SoftwareRenderingKey]);
                }
                else
                {
                    skinningLabels.SoftwareRendering = defaultSkinningLabels.SoftwareRendering;
                    _log?.LogInfo($"{SoftwareRenderingKey} not found in ini. Falling back to default");
                }


                // DenyCopy has been introduced later on. Older installer files would not have a property set, therefore we should fall back to the default settings.
                if (contentsAsDictionary.ContainsKey(DenyCopyKey) && !string.IsNullOrEmpty(contentsAsDictionary[DenyCopyKey]))
                {
                    skinningLabels.DenyCopy = bool.Parse(contentsAsDictionary[DenyCopyKey]);
                }
                else
                {
                    skinningLabels.DenyCopy = defaultSkinningLabels.DenyCopy;
                    _log?.LogInfo($"{DenyCopyKey} not found in ini. Falling back to default");
                }

                // Any non-empty name is accepted, with no check on its extension or characters.
                if (contentsAsDictionary.ContainsKey(WebInstallerNameKey) && !string.IsNullOrEmpty(contentsAsDictionary[WebInstallerNameKey]))
                {
                    skinningLabels.WebInstallerName = contentsAsDictionary[WebInstallerNameKey];
                }
                else
                {
                    skinningLabels.WebInstallerName = defaultSkinningLabels.WebInstallerName;
                    _log?.LogInfo($"{WebInstallerNameKey} not found in ini. Falling back to default");
                }

                // The two Umbrella domain keys follow the string rule independently, so setting
                // one leaves the other at its default.
                if (contentsAsDictionary.ContainsKey(UmbrellaPlaceholderDomainKey) && !string.IsNullOrEmpty(contentsAsDictionary[UmbrellaPlaceholderDomainKey]))
                {
                    skinningLabels.UmbrellaPlaceholderDomain = contentsAsDictionary[UmbrellaPlaceholderDomainKey];
                }
                else
                {
                    skinningLabels.UmbrellaPlaceholderDomain = defaultSkinningLabels.UmbrellaPlaceholderDomain;
                    _log?.LogInfo($"{UmbrellaPlaceholderDomainKey} not found in ini. Falling back to default");
                }

                if (contentsAsDictionary.ContainsKey(UmbrellaDefaultDomainKey) && !string.IsNullOrEmpty(contentsAsDictionary[UmbrellaDefaultDomainKey]))
                {
                    skinningLabels.UmbrellaDefaultDomain = contentsAsDictionary[UmbrellaDefaultDomainKey];
                }
                else
                {
                    skinningLabels.UmbrellaDefaultDomain = defaultSkinningLabels.UmbrellaDefaultDomain;
                    _log?.LogInfo($"{UmbrellaDefaultDomainKey} not found in ini. Falling back to default");
                }

                if (contentsAsDictionary.ContainsKey(UploadChunkSizeMbKey) && !string.IsNullOrEmpty(contentsAsDictionary[UploadChunkSizeMbKey]))
                {
                    // The text is parsed with the invariant culture that the generator writes. Unlike
                    // the boolean keys, an unparsable value falls back for this key only. For
                    // example, "150" gives 150.
                    var result = double.TryParse(contentsAsDictionary[UploadChunkSizeMbKey], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out double val);
                    // Float allows a sign, a decimal point and an exponent but no thousands
                    // separator, so 1.5 gives 1.5, 1e2 gives 100 and -3 gives -3 with no range
                    // check.
                    if (result)
                        skinningLabels.UploadChunkSizeMb = val;
                    else
                    {
                        // Reached for text such as 1,500, because the comma is not allowed, or
                        // abc; the result is the default 150.
                        skinningLabels.UploadChunkSizeMb = defaultSkinningLabels.UploadChunkSizeMb;
                        _log?.LogInfo($"{UploadChunkSizeMbKey} wrong in ini. Falling back to default");
                    }
                }
                else
                {
                    skinningLabels.UploadChunkSizeMb = defaultSkinningLabels.UploadChunkSizeMb;
                    _log?.LogInfo($"{UploadChunkSizeMbKey} not found in ini. Falling back to default");
                }

                return skinningLabels;
            }
            catch (Exception ex)
            {
                // Logs the exception tagged with this assembly's version string, then returns a
                // fresh default set whose IsDefault is true, unlike a successful read.
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), ex,
                    "Error when reading skinning from file. Falling back to default");
                return GetDefaultSkinningLabels();
            }
        }

        /// <summary>
        /// Builds a new instance on each call, so a caller may change the returned labels without
        /// affecting later calls. It holds the fallback for every key and is the only place that
        /// sets IsDefault to true.
        /// </summary>
        private SkinningLabels GetDefaultSkinningLabels()
        {
            return new SkinningLabels
            {
                CompanyName = "IxreVex A/S",
                ProductName = "IxreVex",
                UpdateName = "IxreVex",
                Color = "#FA6F14",
                PrimaryDomain = "*",
                SupportUrl = "http://helpdesk.ixrevex.example",
                PoweredByIsVisible = true,
                SupportLinkIsVisible = true,
                OpenBrowserUrl = "http://frontend.ixrevex.example",
                OpenBrowserIsVisible = true,
                OAuthIsEnabled = true,
                OAuthTenant = string.Empty,
                ForceGlobalAuth = false,
                OidcAuthority = "https://auth.ixrevex.example",
                SoftwareRendering = true,
                DenyCopy = false,
                WebInstallerName = "RF_Installer.exe",
                UmbrellaPlaceholderDomain = "domain.partner.example",
                UmbrellaDefaultDomain = "beta.ixrevex.example",
                UploadChunkSizeMb = 150,
                IsDefault = true
            };
        }
    }
}
