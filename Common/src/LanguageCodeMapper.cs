/*
 * Translates between the program's own two-letter language codes and ISO culture names in both
 * directions, and passes through any code the table does not know.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common
{
	public class LanguageCodeMapper
	{
		private Dictionary<string, string> _map { get; } = new Dictionary<string, string>()
		{
			{"bp", "pt-BR" },
			{"cz", "cs-CZ" },
			{"zh", "zh-CN" },
			{"tc", "zh-HK" },
			{"en", "en-US" },
			{"da", "da-DK" },
			{"de", "de-DE" },
			{"nl", "nl-NL" },
			{"fr", "fr-FR" },
			{"es", "es-ES" },
			{"ru", "ru-RU" },
			{"pl", "pl-PL" },
			{"it", "it-IT" },
			{"pt", "pt-PT" },
			{"ja", "ja-JP" },
			{"tr", "tr-TR" },
			{"no", "nn-NO" },
			{"fi", "fi-FI" },
			{"se", "sv-SE" },
			{"he", "he-IL" },
			{"th", "th-TH" },
			{"ro", "ro-RO" },
			{"hu", "hu-HU" },
			{"el", "el-GR" }
		};

		// returns the iso culture name
		public string GetISOCultureCode(string proprietaryLanguageCode)
		{
			// Example: "bp" gives "pt-BR", while "xx" comes back as "xx"; a null code makes
			// ContainsKey throw.
			if (_map.ContainsKey(proprietaryLanguageCode))
			{
				return _map[proprietaryLanguageCode];
			}
			return proprietaryLanguageCode;
		}

		// returns the Ixrevex specific 2-letter lang code corresponding to the given iso culture
		public string GetProprietaryLanguageCode(string isoCultureCode)
		{
			// Looks up by value, so "sv-SE" gives "se"; with no match, FirstOrDefault yields a
			// pair whose Key is null, and the input comes back.
			string code = _map.FirstOrDefault(p => p.Value == isoCultureCode).Key;
			return !string.IsNullOrEmpty(code) ? code : isoCultureCode;
		}

		public string UndeterminedToISOCultureCode(string languageCode)
		{
			string culture = GetISOCultureCode(languageCode);
			if (string.IsNullOrEmpty(culture))
			{
				culture = languageCode;
			}
			return culture;
		}


	}
}
