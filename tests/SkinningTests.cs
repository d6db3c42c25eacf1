/*
 * Tests for SkinningGenerator.GenerateOemIni, which writes the values set on an InstallerInfo as
 * key=value lines to an ini file.
 */
using System.IO;
using Common.Skinning;
using Xunit;

namespace IxreVex.Tests
{
    public class SkinningGeneratorTests
    {
        [Fact]
        public void WritesOnlyTheKeysThatAreSet()
        {
            using (var folder = new TempFolder())
            {
                // Only four values are set. The boolean false is written as False, and OutFile is
                // written under the key WebInstallerName.
                File.WriteAllText(folder.File("info.json"),
                    "{ \"CompanyName\": \"Acme\", \"ProductName\": \"Box\", \"OAuthIsEnabled\": false, \"OutFile\": \"BoxSetup.exe\" }");
                var ini = folder.File("program-name.ini");

                SkinningGenerator.GenerateOemIni(new InstallerInfo(folder.File("info.json")), ini);

                // The lines are expected in exactly this order, with nothing for the values left
                // unset.
                Assert.Equal(new[] { "CompanyName=Acme", "ProductName=Box", "OAuthIsEnabled=False", "WebInstallerName=BoxSetup.exe" },
                    File.ReadAllLines(ini));
            }
        }

        [Fact]
        public void KeepsAnExistingIniUnlessToldToOverwrite()
        {
            using (var folder = new TempFolder())
            {
                var ini = folder.File("program-name.ini");
                File.WriteAllText(ini, "ProductName=Old");
                // The info is built in code with only ProductName set.
                var info = new InstallerInfo { ProductName = "New" };

                // Without the third argument an existing file is left as it is; passing true
                // replaces it.
                SkinningGenerator.GenerateOemIni(info, ini);
                Assert.Equal("ProductName=Old", File.ReadAllText(ini));

                SkinningGenerator.GenerateOemIni(info, ini, true);
                Assert.Equal(new[] { "ProductName=New" }, File.ReadAllLines(ini));
            }
        }
    }
}
