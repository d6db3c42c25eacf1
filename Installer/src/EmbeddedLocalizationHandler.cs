using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using Localization.Cultures;

namespace Installer
{
    /// <summary>
    /// Supported cultures are discovered once per process in the static constructor and shared by
    /// all instances.
    /// </summary>
    public class EmbeddedLocalizationHandler
    {
        // Neutral culture to fall back on if the user's culture (and its siblings) doesn't have the key we're trying to lookup.
        public const string DefaultCultureCode = "en-US";
        protected static bool bFoundInstalledCultures = false;
        protected static ObjectDataProvider m_provider;
        protected Resources resources;

        public static List<CultureInfo>  SupportedCultures { get; } = new List<CultureInfo>();

        public static CultureInfo DefaultCulture { get; set; }

        /// <summary>
        /// Each call creates a new wrapper and replaces the stored instance, so earlier callers
        /// keep their own instance.
        /// </summary>
        public Resources GetResourceInstance()
        {
            resources = new Localization.ResourcesWrapper();
            return resources;
        }

        public static ObjectDataProvider ResourceProvider
        {
            // The lookup is cached after the first call; it needs a running Application with a
            // "Resources" entry, otherwise FindResource throws.
            get
            {
                // Grab the ObjectDataProvider that hold our resource instance declared in app.xaml so we can "refresh" it
                // when the culture/user chooses a new language
                return m_provider ?? (m_provider =
                    (ObjectDataProvider)System.Windows.Application.Current.FindResource("Resources"));
            }
        }

       

        static EmbeddedLocalizationHandler()
        {
            if (bFoundInstalledCultures == false)
            {
                // We're assuming tha WPF creates a [lang].resources.dll's in a [lang] folder to the executable (that we have embedded in binary resources)
                CultureInfo culture = new CultureInfo("");
                foreach (string resourceName in System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceNames().Where(s => s.EndsWith(".resources.dll")))
                {
                    try
                    {
                        // The culture name is the text before the first backslash in the resource
                        // name; names that are not valid cultures throw and are skipped.
                        culture = CultureInfo.GetCultureInfo(resourceName.Split('\\')[0]);
                        SupportedCultures.Add(culture);
                    }
                    catch
                    {
                    }
                }
                bFoundInstalledCultures = true;

                // Try and get the neutral language, if we don't find it, we'll just grab whatever the first one is.
                DefaultCulture = SupportedCultures.FirstOrDefault(c => c.Name == DefaultCultureCode);
            }

        }

        public static string GetCultureName()
        {
            // When no culture has been set, the default code is reported instead.
            return Resources.Culture?.Name ?? DefaultCultureCode;
        }

        public static void ChangeCulture(CultureInfo culture)
        {
            // Null and unsupported cultures are ignored silently, leaving the current culture and
            // bindings unchanged.
            if (culture == null)
            {
                return;
            }
            if (SupportedCultures.Contains(culture))
            {
                // Fine, update the resource provider (which reloads the binding)
                Resources.Culture = culture;
                EmbeddedLocalizationHandler.ResourceProvider.Refresh();
            }
        }

        public static string TranslateHardKey(string key, params string[] arguments)
        {
            var properties = typeof(Resources).GetProperties(BindingFlags.Static | BindingFlags.Public);
            // Only public static string properties match, so an unknown key yields null rather
            // than an exception.
            var property = properties.Where(p => p.PropertyType == typeof(string)).FirstOrDefault(p => p.Name == key);
            return FormatTranslation(property?.GetValue(null) as string, arguments);
        }

        public static string FormatTranslation(string translation, params string[] arguments)
        {
            string result = translation;
            if (translation != null)
            {
                if (arguments != null)
                {
                    // Placeholders are replaced in index order, e.g. "Step %0 of %1" with ("2",
                    // "5") gives "Step 2 of 5". A null translation stays null.
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        result = result.Replace($"%{i}", arguments[i]);
                    }
                }
            }
            return result;
        }
    }
}
