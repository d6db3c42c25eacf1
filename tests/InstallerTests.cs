/*
 * Tests for the installer assembly. The first test checks that its embedded resources hold the
 * dependency assemblies, the satellite cultures, the product info and the graphics it loads. The
 * others check that StartEndLog parses its lines and that Logger appends timestamped lines.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using Common.Skinning;
using Installer;
using Installer.AdminWaitManagement;
using Installer.InstallerClasses;
using Xunit;

namespace IxreVex.Tests
{
    public class InstallerTests
    {
        private static readonly Assembly Installer = typeof(Program).Assembly;

        /// <summary>
        /// Program.CurrentDomainOnAssemblyResolve (WPF-bound, so not run here) loads these by name
        /// from the exe, which runs alone from the temp folder.
        /// </summary>
        [Fact]
        public void TheExeHoldsEverythingItLoadsFromItsResources()
        {
            // Resource names are matched exactly, so each dependency must be embedded as Name.dll
            // with no namespace prefix.
            var names = Installer.GetManifestResourceNames();

            foreach (var dependency in new[] { "Common", "Foundation", "Localization", "Newtonsoft.Json", "Polly", "Serilog", "Serilog.Sinks.File", "DotNetZip", "CommandLine" })
            {
                Assert.Contains(dependency + ".dll", names);
            }
            foreach (var culture in new[] { "en-US", "da-DK" })
            {
                // Each satellite is stored under culture\Localization.resources.dll, loaded from
                // its bytes, and must carry its own culture name.
                using (var stream = Installer.GetManifestResourceStream(culture + @"\Localization.resources.dll"))
                using (var bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    Assert.Equal(culture, Assembly.Load(bytes.ToArray()).GetName().CultureName);
                }
            }
            // The product info is embedded JSON with a namespace-style resource name.
            using (var stream = Installer.GetManifestResourceStream("Installer.Information.InstallationInfo.json"))
            {
                // As InitializeInstall.LoadInfoFile reads it.
                var info = (InstallerInfo)new DataContractJsonSerializer(typeof(InstallerInfo)).ReadObject(stream);
                Assert.Equal("IxreVex", info.ProductName);
                Assert.Equal("IxreVex A/S", info.CompanyName);
                Assert.Equal("#FA6F14", info.Color);
            }
            // The graphics keep the Installer.ClientGraphic prefix, and one name contains a space.
            Assert.Contains("Installer.ClientGraphic.about page.bmp", names);
            Assert.Contains("Installer.ClientGraphic.programIcon.ico", names);
            Assert.Contains("Installer.ClientGraphic.root.png", names);
            Assert.Contains("Installer.ClientGraphic.Logo.png", names);
        }

        [Fact]
        public void StartEndLogReadsStartAndEndLines()
        {
            // A line is an integer id, a dash, then START or END, so "4242-START" gives id 4242
            // and status Start.
            var start = new StartEndLog("4242-START");
            var end = new StartEndLog("17-END");

            Assert.Equal(4242, start.Id);
            Assert.Equal(StartEndStatus.Start, start.StartEndStatus);
            Assert.Equal(17, end.Id);
            Assert.Equal(StartEndStatus.End, end.StartEndStatus);
            // A line without the suffix must throw.
            Assert.ThrowsAny<Exception>(() => new StartEndLog("4242"));
        }

        [Fact]
        public void LoggerAppendsTimestampedLines()
        {
            using (var folder = new TempFolder())
            {
                // Path is set through an initializer, and each write appends one line.
                var log = new Logger { Path = folder.File("Installer.txt") };

                log.WriteToFileThreadSafe("first");
                log.WriteToFileThreadSafe("second");
                // A logger without a Path must write nothing and not throw. The count of two lines
                // below shows that nothing reached this file.
                new Logger().WriteToFileThreadSafe("no path is ignored");

                var lines = File.ReadAllLines(log.Path);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(" first", lines[0]);
                Assert.EndsWith(" second", lines[1]);
                // Each line is a timestamp that parses, a space, then the message, so cutting off
                // " first" leaves just the timestamp.
                Assert.True(DateTime.TryParse(lines[0].Substring(0, lines[0].Length - " first".Length), out _));
            }
        }
    }
}
