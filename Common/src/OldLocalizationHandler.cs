/*
 * Looks up UI text in an XML document where each entry element has a Label child naming the key,
 * plus one child per language code holding the text. The constructor parses the XML and then loads
 * three things: the language list, the English labels as a fallback, and the labels of the chosen
 * language. Setting Language reloads only the chosen language's labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Common
{
	public class OldLocalizationHandler
	{
		private Dictionary<string, string> _languageLabels;
		private Dictionary<string, string> _defaultLanguageLabels;
		private List<LanguageId> _languagesList;
		private string _language;

		private XElement _localizationData;

		public List<LanguageId> LanguageList
		{
			get => _languagesList;
		}

		public string Language
		{
			get => _language;
			set{
				_language = value;
				_languageLabels = LoadLabels(_language);
			}
		}

		
		public OldLocalizationHandler(string language, string localizationData)
		{
			_language = language;
			_localizationData = ParseLocalizationXml(localizationData);
			LoadLanguagesAndLabels();
		}

		public string GetText(string label, string[] variables)
		{
			if (_defaultLanguageLabels == null)
			{
				return label;
			}
			try
			{
				string temp = "";
				// Falls back from the chosen language (non-empty text only) to English, and then
				// to a marker text naming the missing label.
				if (_languageLabels.ContainsKey(label) && !string.IsNullOrEmpty(_languageLabels[label]))
				{
					temp = _languageLabels[label];
				}
				else
				{
					if (_defaultLanguageLabels.ContainsKey(label))
					{
						temp = _defaultLanguageLabels[label];
					}
					else
					{
						temp = "No language label: " + label;
					}
				}
				if (variables != null)
				{
					// Placeholders are %0, %1 and so on: "Copied %0 of %1" with ["3", "5"] gives
					// "Copied 3 of 5".
					for (int i = 0; i < variables.Count(); i++)
					{
						temp = temp.Replace("%" + i, variables[i]);
					}
				}

				return temp.Trim();
			}
			catch (Exception)
			{
				return "....";
			}
		}

		public void LoadLanguagesAndLabels()
		{
			_languagesList = LoadLanguages();
			_defaultLanguageLabels = LoadLabels("en");
			_languageLabels = LoadLabels(_language);
		}

		private Dictionary<string, string> LoadLabels(string language)
		{
			Dictionary<string, string> labels = new Dictionary<string, string>();
			// Every element named like the language must have a parent with a Label child;
			// otherwise the key is null and ContainsKey throws. When keys repeat, the first text
			// wins.
			var descendants =_localizationData.Descendants(language);
			foreach (XElement element in descendants)
			{
				var key = element.Parent.Elements("Label").FirstOrDefault()?.Value;
				if (!labels.ContainsKey(key))
					labels.Add(key, element.Value);
			}
			return labels;
		}
		private XElement ParseLocalizationXml(string localizationData)
		{
			return XElement.Parse(localizationData);			
		}

		private List<LanguageId> LoadLanguages()
		{
			List<LanguageId> languages = new List<LanguageId>();
			// An entry labelled "languages" must exist, or Parent is read on null; each other
			// descendant, such as <de>Deutsch</de>, becomes Id "de" with Name "Deutsch".
			var parent = _localizationData.Descendants("Label").FirstOrDefault(x => x.Value == "languages").Parent;

			var requiredLabels = parent.Descendants();
			foreach (var element in requiredLabels)
			{
				var key = element.Name.ToString();
				var value = element.Value;
				if (value != "languages")
					languages.Add(new LanguageId()
					{
						Id = key,
						Name = value
					});
			}
			return languages;
		}
	}
}
