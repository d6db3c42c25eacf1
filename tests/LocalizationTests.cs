/*
 * Tests for three ways of getting translated text: OldLocalizationHandler reading labels from an
 * XML string, LanguageCodeMapper converting short codes to culture names and back, and the
 * generated Resources class switched between English and Danish through its static Culture
 * property.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using Common;
using Localization.Cultures;
using Xunit;

namespace IxreVex.Tests
{
    public class OldLocalizationHandlerTests
    {
        /// <summary>
        /// Each Item holds a Label and one element per language code. The languages item supplies
        /// the language names, and %0 and %1 mark where the arguments go. The Danish "bye" text is
        /// empty, to force the fallback.
        /// </summary>
        private const string Labels =
            "<Labels>" +
            "<Item><Label>languages</Label><en>English</en><da>Dansk</da></Item>" +
            "<Item><Label>greeting</Label><en>Hello %0 and %1</en><da>Hej %0 og %1</da></Item>" +
            "<Item><Label>bye</Label><en>Bye</en><da></da></Item>" +
            "</Labels>";

        [Fact]
        public void ListsTheLanguagesAndTranslatesInTheChosenOne()
        {
            // The handler starts in Danish, and the language list follows the element order of the
            // languages item.
            var handler = new OldLocalizationHandler("da", Labels);

            Assert.Equal(new[] { "en:English", "da:Dansk" }, handler.LanguageList.Select(l => l.Id + ":" + l.Name));
            Assert.Equal("Hej Ann og Bo", handler.GetText("greeting", new[] { "Ann", "Bo" }));

            // Setting Language changes later lookups without building a new handler.
            handler.Language = "en";
            Assert.Equal("Hello Ann and Bo", handler.GetText("greeting", new[] { "Ann", "Bo" }));
        }

        [Fact]
        public void FallsBackToEnglishThenToAMissingLabelText()
        {
            var handler = new OldLocalizationHandler("da", Labels);

            // The Danish "bye" text is empty, so the English one is returned. An unknown label
            // returns a message that names it.
            Assert.Equal("Bye", handler.GetText("bye", null));
            Assert.Equal("No language label: unknown", handler.GetText("unknown", null));
        }
    }

    public class LanguageCodeMapperTests
    {
        [Fact]
        public void MapsBothWaysAndPassesAnUnknownCodeThrough()
        {
            var mapper = new LanguageCodeMapper();

            // The short codes differ from ISO ones: "se" maps to sv-SE through
            // UndeterminedToISOCultureCode, and cs-CZ maps back to "cz". An unknown code comes
            // back unchanged in both directions.
            Assert.Equal("da-DK", mapper.GetISOCultureCode("da"));
            Assert.Equal("sv-SE", mapper.UndeterminedToISOCultureCode("se"));
            Assert.Equal("cz", mapper.GetProprietaryLanguageCode("cs-CZ"));
            Assert.Equal("xx", mapper.GetISOCultureCode("xx"));
            Assert.Equal("xx-YY", mapper.GetProprietaryLanguageCode("xx-YY"));
        }
    }

    /// <summary>
    /// The installer's texts, read as the installer reads them after a language is picked.
    /// </summary>
    public class InstallerTextTests
    {
        [Fact]
        public void EveryTextComesInEnglishAndDanish()
        {
            // Every public static string property counts as a text, so new texts are checked
            // without changing this test.
            var texts = typeof(Resources).GetProperties(BindingFlags.Static | BindingFlags.Public)
                .Where(p => p.PropertyType == typeof(string)).ToList();
            // Resources.Culture is static, so finally restores the previous value.
            var previous = Resources.Culture;
            try
            {
                Resources.Culture = new CultureInfo("en-US");
                var english = texts.ToDictionary(p => p.Name, p => (string)p.GetValue(null));
                Resources.Culture = new CultureInfo("da-DK");
                var danish = texts.ToDictionary(p => p.Name, p => (string)p.GetValue(null));

                Assert.Equal("Install", english["l_install"]);
                Assert.Equal("Installer", danish["l_install"]);
                // Every English text must be non-empty, and every Danish text must differ from its
                // English one, which catches a text left untranslated.
                Assert.All(texts, p => Assert.False(string.IsNullOrEmpty(english[p.Name]), p.Name));
                Assert.All(texts, p => Assert.NotEqual(english[p.Name], danish[p.Name]));
            }
            finally
            {
                Resources.Culture = previous;
            }
        }
    }
}
