/*
 * Turns an InstallerInfo into an ini file of Key=value lines and writes it to the given path in
 * one call. Keys come out in the fixed order of the checks below, whatever the input. String
 * settings are written when non-empty, nullable flags when they have a value, and the chunk size
 * when it is non-zero, so a chunk size of 0 means unset and is never written. File.WriteAllText
 * replaces any earlier content of the file rather than merging with it.
 */
using System;
using System.IO;

namespace Common.Skinning
{
    /// <summary>
    /// The class keeps no state, so each call depends only on its arguments and on the file already
    /// on disk.
    /// </summary>
    public static class SkinningGenerator
    {
        /// <summary>
        /// By default an existing ini is kept as it is, and only overWrite=true replaces it. Only
        /// keys with a value are written, one "Key=value" line each. Values are written unescaped,
        /// so a value containing a newline would break into extra lines.
        /// </summary>
        public static void GenerateOemIni(InstallerInfo installInfo, string iniPath, bool overWrite = false)
        {
            // This check runs before installInfo is touched, so a null installInfo returns quietly
            // when the file exists and overWrite is false, but otherwise throws
            // NullReferenceException at the first property read.
            if (!overWrite && File.Exists(iniPath)) return;

            // The whole text is built in memory and written only at the end, so nothing reaches
            // the disk until every key has been read.
            string fileContent = string.Empty;
            // IsNullOrEmpty drops both null and an empty string, so an empty name never appears as
            // a bare "CompanyName=" line.
            if (!string.IsNullOrEmpty(installInfo.CompanyName))
                fileContent += string.Format("CompanyName={0}{1}", installInfo.CompanyName, Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.ProductName))
                fileContent += string.Format("ProductName={0}{1}", installInfo.ProductName, Environment.NewLine);
            // Every line, the last one included, ends with Environment.NewLine, which is a
            // carriage return and line feed on Windows.
            if (!string.IsNullOrEmpty(installInfo.PrimaryDomain))
                fileContent += string.Format("PrimaryDomain={0}{1}", installInfo.PrimaryDomain, Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.UpdateName))
                fileContent += string.Format("UpdateName={0}{1}", installInfo.UpdateName, Environment.NewLine);
            // Nullable bool ToString gives "True" or "False", capitalized, for example
            // "OAuthIsEnabled=True".
            if (installInfo.OAuthIsEnabled.HasValue)
                fileContent += string.Format("OAuthIsEnabled={0}{1}", installInfo.OAuthIsEnabled.ToString(), Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.OAuthTenant))
                fileContent += string.Format("OAuthTenant={0}{1}", installInfo.OAuthTenant, Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.AboutUrl))
                fileContent += string.Format("AboutUrl={0}{1}", installInfo.AboutUrl, Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.SupportUrl))
                fileContent += string.Format("SupportUrl={0}{1}", installInfo.SupportUrl, Environment.NewLine);
            // For nullable flags only null is skipped, and false is still written, for example
            // "PoweredByIsVisible=False". String keys are different: an empty value is left out.
            if (installInfo.PoweredByIsVisible.HasValue)
                fileContent += string.Format("PoweredByIsVisible={0}{1}", installInfo.PoweredByIsVisible.ToString(), Environment.NewLine);
            if (installInfo.SupportLinkIsVisible.HasValue)
                fileContent += string.Format("SupportLinkIsVisible={0}{1}", installInfo.SupportLinkIsVisible.ToString(), Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.OpenBrowserUrl))
                fileContent += string.Format("OpenBrowserUrl={0}{1}", installInfo.OpenBrowserUrl, Environment.NewLine);
            if (installInfo.OpenBrowserIsVisible.HasValue)
                fileContent += string.Format("OpenBrowserIsVisible={0}{1}", installInfo.OpenBrowserIsVisible.ToString(), Environment.NewLine);
            if (installInfo.SkipLocalCache.HasValue)
                fileContent += string.Format("SkipLocalCache={0}{1}", installInfo.SkipLocalCache.ToString(), Environment.NewLine);
            if (installInfo.ForceGlobalAuth.HasValue)
                fileContent += string.Format("ForceGlobalAuth={0}{1}", installInfo.ForceGlobalAuth.ToString(), Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.OidcAuthority))
                fileContent += string.Format("OidcAuthority={0}{1}", installInfo.OidcAuthority, Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.Color))
                fileContent += string.Format("Color={0}{1}", installInfo.Color, Environment.NewLine);
            // OutFile is written under the key WebInstallerName, not OutFile.
            if (!string.IsNullOrEmpty(installInfo.OutFile))
                fileContent += string.Format("WebInstallerName={0}{1}", installInfo.OutFile, Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.UmbrellaPlaceholderDomain))
                fileContent += string.Format("UmbrellaPlaceholderDomain={0}{1}", installInfo.UmbrellaPlaceholderDomain, Environment.NewLine);
            if (!string.IsNullOrEmpty(installInfo.UmbrellaDefaultDomain))
                fileContent += string.Format("UmbrellaDefaultDomain={0}{1}", installInfo.UmbrellaDefaultDomain, Environment.NewLine);
            // The double is formatted with the invariant culture, so 2.5 is "2.5" on every machine.
            if (installInfo.UploadChunkSizeMb != 0)
                fileContent += string.Format(System.Globalization.CultureInfo.InvariantCulture, "UploadChunkSizeMb={0}{1}", installInfo.UploadChunkSizeMb, Environment.NewLine);

            // An empty InstallerInfo still creates the file, as an empty ini.
            File.WriteAllText(iniPath, fileContent);
        }
    }
}
