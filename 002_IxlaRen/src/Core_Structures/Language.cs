using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using IxlaRen.Properties;

namespace IxlaRen.Core_Structures
{
	/// <summary>
	/// Represents a language name/code.
	/// </summary>
	public class Language : IEquatable<Language>, IXmlSerializable
	{
		/// <summary>
		/// A language code representing the neutral culture. Same as passing null.
		/// </summary>
		public static readonly string NeutralLanguageCode = "Neutral";
		/// <summary>
		/// Guards cachedLangs, which is shared across threads.
		/// </summary>
		private static object syncObject = new object();
		/// <summary>
		/// Keyed by the three-letter ISO name of the thread's current culture, because display
		/// names and sort order depend on that culture.
		/// </summary>
		private static SortedList<string, CachedLangs> cachedLangs = new SortedList<string, CachedLangs>();

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}
		
		void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
		{
			throw new NotSupportedException();
		}

		void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Never null: both constructors turn null into "".
		/// </summary>
		readonly string langCode;
		string displayName;

		/// <summary>
		/// The full locale language code that was used to create this language instance.
		/// </summary>
		public string FileString { get { return langCode; } }

		/// <summary>
		/// Returns the display name.
		/// </summary>
		[XmlIgnore]
		public string DisplayName
		{
			get
			{
				// Only a name found by the constructor is cached. Names found by the fallbacks
				// below are looked up again on every call.
				if (displayName != null)
					return displayName;

				// Try full lang code first.
				String displayNameFromResources = null;
				try
				{
					// Lookup errors are swallowed so the next fallback is tried.
					displayNameFromResources = Resources.ResourceManager.GetString(langCode);
				}
				catch { }

				// Try with hyphens instead of underscores.
				if (displayNameFromResources == null)
				{
					// Example: "pt_BR" is retried as "pt-BR".
					string tmpLangCode = langCode.Replace("_", "-");

					try
					{
						displayNameFromResources = Resources.ResourceManager.GetString(tmpLangCode);
					}
					catch { }
				}

				// Use lang codes as a last resort.
				if (displayNameFromResources == null)
					displayNameFromResources = langCode;

				return displayNameFromResources;
			}
		}

		/// <summary>
		/// The code of the language. Empty string if the instance has not been set up.
		/// </summary>
		public string LangCode { get { return langCode; } }

		/// <summary>
		/// Returns only the big lang code part without the country info such as en-us.
		/// </summary>
		public string MajorLang { get { return GetMajorLang(langCode); } }

		/// <summary>
		/// True if this instance has been set up.
		/// </summary>
		public bool IsSet { get { return langCode != ""; } }

		/// <summary>
		/// Returns a list of all langauges that can be translated from or two.
		/// </summary>
		public static Language[] Languages
		{
			get
			{
				return getCachedLangsForCurrentCulture().Languages;
			}
		}

		/// <summary>
		/// Get the languages that can only be used as target.
		/// </summary>
		public static Language[] OnlyTargetLanguages
		{
			get
			{
				return getCachedLangsForCurrentCulture().OnlyTargetLanguages;
			}
		}

		/// <summary>
		/// Returns a list of all target languages.
		/// </summary>
		public static Language[] TargetLanguages
		{
			get
			{
				return getCachedLangsForCurrentCulture().TargetLanguages;
			}
		}

		/// <summary>
		/// Languages that can be used as source language.
		/// </summary>
		public static Language[] SourceLanguages
		{
			get
			{
				return getCachedLangsForCurrentCulture().SourceLanguages;
			}
		}

		/// <summary>
		/// Returns a list of all RTL (right to left) text languages.
		/// These languages needs RTL text alignment.
		/// </summary>
		public static Language[] RTLLanguages
		{
			get
			{
				return getCachedLangsForCurrentCulture().RTLLanguages;
			}
		}

		/// <summary>
		/// Returns a list of all language codes that uses
		/// the Chinese/Japanese/Korean (abrv. CJK) characters in their main writing system.
		/// </summary>
		public static Language[] CCJKLanguages
		{
			get
			{
				return getCachedLangsForCurrentCulture().CCJKLanguages;
			}
		}

		/// <summary>
		/// Returns a list of all languages that only include main languages and no regional versions.
		/// </summary>
		public static Language[] LanguagesOnlyMajor
		{
			get
			{
				return getCachedLangsForCurrentCulture().LanguagesOnlyMajor;
			}
		}

		/// <summary>
		/// Creates an empty instance.
		/// </summary>
		public Language()
		{
			// Keeps langCode non-null for Validate, Equals and GetHashCode.
			langCode = ""; // This is important for validation check to not fail with null.
		}

		/// <summary>
		/// Creates a new instance with the specified language code.
		/// </summary>
		/// <param name="langCode">The language code to use.</param>
		public Language(String langCode)
		{
			if (langCode == null)
			{
				langCode = "";
			}

			this.langCode = langCode;
			// The display name is retrieved from the resources because sorting depends on it.
			this.displayName = Resources.ResourceManager.GetString(langCode);
		}

		/// <summary>
		/// Returns the display name.
		/// </summary>
		public override String ToString()
		{
			return DisplayName ?? "";
		}

		/// <summary>
		/// Converts a list of Language into a list of langauge code (short).
		/// </summary>
		public static List<String> GetShortNames(IEnumerable<Language> langs)
		{
			List<String> codes = new List<String>();
			foreach (Language lang in langs)
				codes.Add(lang.LangCode);
			return codes;
		}

		/// <summary>
		/// Converts a collection of strings into a list of languages.
		/// </summary>
		public static List<Language> GetLanguages(IEnumerable<String> langCodes)
		{
			List<Language> languages = new List<Language>();
			foreach (String langCode in langCodes)
				languages.Add(new Language(langCode));
			return languages;
		}

		/// <summary>
		/// Split the string into lang codes. Ignores empty entries.
		/// </summary>
		/// <param name="strLangs"></param>
		/// <returns></returns>
		public static IEnumerable<string> GetLangCodesFromCommaSeparatedString(string strLangs)
		{
			var separators = new[] { ",", };
			// Empty entries are skipped before trimming. Example: "en, de,,fr" yields "en", "de",
			// "fr".
			var split = strLangs.Split(separators, StringSplitOptions.None);
			foreach (var l in split)
				if (string.IsNullOrEmpty(l) == false)
					yield return l.Trim();
		}

		/// <summary>
		/// Gets the comma separeted list of lang codes.
		/// </summary>
		public static string GetCommaSeparatedStringFromLangCodes(string[] strLangs)
		{
			return string.Join(",", strLangs);
		}

		/// <summary>
		/// Returns the major language. (or small, i.e.: en, pt, de)
		/// </summary>
		/// <param name="l"></param>
		/// <returns></returns>
		public static string GetMajorLang(string l)
		{
			// Examples: "en-us" gives "en" and "en" stays "en". Anything else, such as "deu-CH",
			// goes to LangCodeHelper. Throws on null.
			var i = l.IndexOf('-');

			if (i != -1)
			{
				if (i == 2)
					return l.Substring(0, i);
			}
			else if (l.Length == 2)
				return l;

			return LangCodeHelper.GetMainLangCodeOrFullCodeForChinese(l);
		}

		/// <summary>
		/// Gets the long name (display) name for the specified shortName in the specified cultureinfo.
		/// </summary>
		public static string GetLongName(string shortName, System.Globalization.CultureInfo ci)
		{
			return Resources.ResourceManager.GetString(shortName, ci);
		}

		/// <summary>
		/// Returns true if the two lang codes equate to the same language.
		/// Ex: pt-br is sub-lang of pt, therefor equal.
		/// </summary>
		public static bool EqualOrSubLangOfTheOther(string langCode1, string langCode2)
		{
			if (langCode1 == langCode2)
				return true;

			if (langCode1 == null || langCode2 == null)
				return false;

			var majorLang1 = GetMajorLang(langCode1);
			var majorLang2 = GetMajorLang(langCode2);

			// True when a code had a regional part that GetMajorLang stripped.
			var l1SubLangOfL2 = (majorLang1 != langCode1);
			var l2SubLangOfL1 = (majorLang2 != langCode2);

			// Two cases (xor accounts for the middle cases, aka sub-languages.):
			// zh-cn, zh-tw => should return false
			// zh-tw, zh => should return true
			return ((l1SubLangOfL2 ^ l2SubLangOfL1) && (majorLang1 == majorLang2));
		}

		/// <summary>
		/// Returns true if the two language are similar. Such us zh-cn and zh-tw, pt and pt-br.
		/// </summary>
		public static bool Similar(string l1, string l2)
		{
			var main1 = GetMajorLang(l1);
			var main2 = GetMajorLang(l2);

			return main1 == main2;
		}

		/// <summary>
		/// The enumerable should contain the majorlangs only.
		/// </summary>
		public static bool ContainsSimilar(IEnumerable<string> langs, string searchedLang, bool exactMatchIfSearchedLangIsSpecific)
		{
			// Only an exact match counts if the searched language is specific.
			// For example German-Switzerland is matched with
			// German-Switzerland only instead of German.
			if (exactMatchIfSearchedLangIsSpecific && searchedLang.Length > 3)
			{
				// Codes longer than 3 characters, e.g. "de-CH", are treated as specific and need
				// an exact match.
				return langs.Contains(searchedLang);
			}

			return langs.Any(l => Similar(l, searchedLang));
		}

		/// <summary>
		/// Gets the long name (display) name for the specified shortName in the current thread culture.
		/// </summary>
		public static string GetLongName(string shortName)
		{
			return Resources.ResourceManager.GetString(shortName);
		}

		/// <summary>
		/// Gets the long name (display) name for the specified shortName in the current thread culture.
		/// </summary>
		public static string GetLongName(string shortName, string localeCode)
		{
			return Resources.ResourceManager.GetString(shortName);
		}

		/// <summary>
		/// True if both are Equal.
		/// </summary>
		public static bool Equals(Language o1, Language o2)
		{
			if (ReferenceEquals(o1, o2) == true)
				return true;
			if (o1 == null
				|| o2 == null
			)
				return false;
			return o1.Equals(o2);
		}

		/// <summary>
		/// Compares this instance with another Language instance.
		/// </summary>
		public override bool Equals(object other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other) == true)
				return true;
			// A non-Language argument becomes null here, which the typed overload rejects.
			return Equals(other as Language); // Actually checks type equality.
		}

		/// <summary>
		/// Compares two instances.
		/// </summary>
		public bool Equals(Language other)
		{
			if (other == null)
				return false;
			else
				return langCode == other.LangCode;
		}

		/// <summary>
		/// Compares two instances.
		/// </summary>
		public bool Equals(string langCode)
		{
			// An empty code never matches, not even on an unset instance.
			if (string.IsNullOrEmpty(langCode))
				return false;
			else
				return this.langCode == langCode;
		}
		
		/// <summary>
		/// Returns an integer which contains the hashcode of the language code of this instance.
		/// </summary>
		public override int GetHashCode()
		{
			// Hash uses only the code, in line with Equals.
			return langCode.GetHashCode();
		}
		
		/// <summary>
		/// validates if a given language code a valid language.
		/// </summary>
		public static void Validate(string langCode)
		{
			if (langCode == null)
				throw new ArgumentException("The language code is null.");

			// Case-sensitive comparison: "EN-US" does not match "en-us".
			foreach (var c in LanguageData.Languages)
				if (string.Equals(langCode, c, StringComparison.InvariantCulture))
					return;

			throw new ArgumentException("Language '" + langCode + "' is not a valid language code.");
		}

		private static CachedLangs getCachedLangsForCurrentCulture()
		{
			string currentThreadLanguageCode = System.Threading.Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName;

			lock (syncObject)
			{
				CachedLangs cl;
				if (cachedLangs.TryGetValue(currentThreadLanguageCode, out cl))
					return cl;

				// Built under the lock so each culture's lists are created once, even when threads
				// race.
				cl = new CachedLangs();
				cachedLangs.Add(currentThreadLanguageCode, cl);
				return cl;
			}
		}

		class CachedLangs
		{
			public readonly Language[] Languages;
			public readonly Language[] OnlyTargetLanguages;
			public readonly Language[] TargetLanguages;
			public readonly Language[] SourceLanguages;
			public readonly Language[] RTLLanguages;
			public readonly Language[] CCJKLanguages;
			public readonly Language[] LanguagesOnlyMajor;

			/// <summary>
			/// Each group comes from LanguageData and is sorted by display name in the current
			/// culture. One list is reused and cleared between groups.
			/// </summary>
			internal CachedLangs()
			{
				var l = new List<Language>();

				// Languages
				foreach (var lang in LanguageData.Languages)
					l.Add(new Language(lang));
				// DisplayName is never null here, so CompareTo cannot fail. The comparison follows
				// the current culture.
				l.Sort((l1, l2) => l1.DisplayName.CompareTo(l2.DisplayName));
				Languages = l.ToArray();
				l.Clear();

				// OnlyTargetLanguages
				foreach (var lang in LanguageData.OnlyTargetLanguages)
					l.Add(new Language(lang));
				l.Sort((l1, l2) => l1.DisplayName.CompareTo(l2.DisplayName));
				OnlyTargetLanguages = l.ToArray();
				l.Clear();

				// TargetLanguages
				foreach (var lang in LanguageData.TargetLanguages)
					l.Add(new Language(lang));
				l.Sort((l1, l2) => l1.DisplayName.CompareTo(l2.DisplayName));
				TargetLanguages = l.ToArray();
				l.Clear();

				// SourceLanguages
				foreach (var lang in LanguageData.SourceLanguages)
					l.Add(new Language(lang));
				l.Sort((l1, l2) => l1.DisplayName.CompareTo(l2.DisplayName));
				SourceLanguages = l.ToArray();
				l.Clear();

				// RTLLanguages
				foreach (var lang in LanguageData.RTLLanguages)
					l.Add(new Language(lang));
				l.Sort((l1, l2) => l1.DisplayName.CompareTo(l2.DisplayName));
				RTLLanguages = l.ToArray();
				l.Clear();

				// CCJKLanguages
				foreach (var lang in LanguageData.CCJKLanguages)
					l.Add(new Language(lang));
				l.Sort((l1, l2) => l1.DisplayName.CompareTo(l2.DisplayName));
				CCJKLanguages = l.ToArray();
				l.Clear();

				// LanguagesOnlyMajor
				foreach (var lang in LanguageData.LanguagesOnlyMajor)
					l.Add(new Language(lang));
				l.Sort((l1, l2) => l1.DisplayName.CompareTo(l2.DisplayName));
				LanguagesOnlyMajor = l.ToArray();
			}
		}
	}
}
