/*
 * Entry point that serves missing assemblies from this executable's embedded resources. It hooks
 * AssemblyResolve, runs the temp-location launch check, and then starts the WPF App. Each
 * unresolved name maps to one manifest resource: the culture-specific localization DLL, the
 * DorraLia resources, or a plain "<name>.dll". The resource is read into memory and loaded from
 * bytes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Installer.AdminWaitManagement;
using Localization.Cultures;

namespace Installer
{
    public class Program
    {
        static readonly object _lock = new object();
        /// <summary>
        /// Set by the first Localization.resources request, so that only the first request uses the
        /// OS culture.
        /// </summary>
        static bool _loadedLocalizationDll;

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Attached first so that assemblies needed by the following calls can already be
            // resolved from resources.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
            LaunchHelper.EnsureRunningFromTemp();
            DoAdminWork();
        }

        static void DoAdminWork()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Resolve events can arrive from several threads; the lock also guards
            // _loadedLocalizationDll.
            lock (_lock)
            {
                string name = args.Name.Split(',')[0].Trim();
                var resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                string languageName = "";
                if (name.Equals("Localization.resources"))
                {
                    // The first request for localization resources uses the OS UI culture, or en-US
                    // when that culture is not embedded; later requests follow the culture picked
                    // in the language control.
                    if (_loadedLocalizationDll == false)
                    {
                        if (resourceNames.Contains($@"{CultureInfo.CurrentUICulture.Name}\Localization.resources.dll"))
                        {
                            languageName = CultureInfo.CurrentUICulture.Name;
                        }
                        else
                        {
                            languageName = EmbeddedLocalizationHandler.DefaultCultureCode;
                        }

                        _loadedLocalizationDll = true;
                    }
                    else
                    {
                        languageName = EmbeddedLocalizationHandler.GetCultureName();
                    }
                }

                Stream stream = null;

                // Matched with Contains, so any name containing this text takes this branch before
                // the localization check.
                if (name.Contains(@"DorraLia.resources"))
                {
                    stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DorraLia.g.resources");

                }
                else if (name.Contains("Localization.resources"))
                {
                    // The resource is keyed as culture folder plus file, e.g.
                    // "de-DE\Localization.resources.dll".
                    stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($@"{languageName}\Localization.resources.dll");
                }
                else // Load dependency dll
                {
                    // A request for "Foo" looks for a resource named "Foo.dll".
                    stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name + ".dll");
                }

                if (stream == null)
                {
                    // Returning null lets the runtime continue its normal load failure.
                    return null;
                }

                byte[] assemblyData = new byte[16384];
                byte[] allData;

                using (stream)
                using (var ms = new MemoryStream())
                {
                    int read;

                    // Copies in 16 KB chunks until Read returns 0, because a single Read may
                    // return fewer bytes than the resource holds.
                    while ((read = stream.Read(assemblyData, 0, assemblyData.Length)) > 0)
                    {
                        ms.Write(assemblyData, 0, read);
                    }

                    allData = ms.ToArray();
                }

                // Loading from a byte array gives the assembly no file location on disk.
                return Assembly.Load(allData);
            }
        }
    }
}
