/*
 * Loads the language table once, in LanguageData's static constructor, from an embedded XML
 * resource and answers most later questions from it: code lists, flags such as right-to-left or
 * CJK, conversions between three-letter, two-letter, locale, Hunspell and Windows spell-checker
 * codes, and per-language number and punctuation settings. The XML is read into the mutable Inner*
 * classes and then copied into a case-insensitive dictionary of LanguageAllDataItem keyed by
 * three-letter code. Lookups by three-letter code go through that dictionary, while reverse
 * lookups scan the raw array in resource order. Derived code lists are built on first read and
 * cached in static fields. LanguageDataItem, PunctuationMark and NumberSettings hand callers
 * readonly forms of the data.
 */
namespace IxlaRen.Core_Structures {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// All members are static. Any exception from the static constructor surfaces as a
    /// TypeInitializationException on first use, and after that the class stays unusable for the
    /// rest of the process.
    /// </summary>
    public class LanguageData {
        /// <summary>
        /// Shape of one entry in the XML resource, filled by XmlSerializer through its public
        /// fields. Fields missing from the XML keep their initial values, so Script and Font fall
        /// back to DefaultName. The debugger shows the item through the ddt text.
        /// </summary>
        [DebuggerDisplay("{ddt,nq}")]
        public class InnerLanguageDataItem {
            /// <summary>
            /// Primary key of the table: the static constructor keys the dictionary by it. Codes
            /// carrying a region have a dash at index 3, as in "zho-CN".
            /// </summary>
            public string IsoCode3Letter;
            public string IsoCode2Letter;
            public string LocaleCode;
            public string HunspellCode;
            public bool RTL;
            public bool CCJK; // Chinese, Japanese, Korean
            /// <summary>
            /// Removes the language from SourceLanguages and adds it to OnlyTargetLanguages. It
            /// still appears in TargetLanguages, which lists every entry.
            /// </summary>
            public bool OnlyTarget;
            public LanguageData.InnerNumberSettings NumberSettings;
            public List<LanguageData.InnerPunctuationMark> PunctuationMarks;
            public string Script = LanguageData.DefaultName;
            public string Font = LanguageData.DefaultName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string ddt => "IsoCode3Letter: " + this.IsoCode3Letter + ", IsoCode2Letter: " + this.IsoCode2Letter + ", LocaleCode: " + this.LocaleCode;
        }

        /// <summary>
        /// Mutable XML form of one punctuation mark. PunctuationMark copies its four fields into
        /// readonly ones.
        /// </summary>
        public class InnerPunctuationMark {
            public char Mark;
            public PunctuationMarkTypes MarkType;
            public SpaceUsage SpaceBefore;
            public SpaceUsage SpaceAfter;
        }

        /// <summary>
        /// Initial values apply to any element the XML leaves out. For example, an entry that gives
        /// only NumberGroupingChar ' ' still gets '.' as DecimalSeparator, '-' as NegativeSign and
        /// FormatNumbers true.
        /// </summary>
        public class InnerNumberSettings {
            public char DecimalSeparator = '.';
            public char NegativeSign = '-';
            public char NumberGroupingChar = ',';
            public char ZeroCharacter = '0';
            public bool SpaceMeasurement = true;
            public bool ForceGrouping;
            public bool NoGrouping;
            public bool FormatNumbers = true;
        }

        /// <summary>
        /// Raw deserialized entries in resource order. Reverse lookups scan this array, so when
        /// several entries match, their order in the XML decides which one is returned.
        /// </summary>
        private static LanguageData.InnerLanguageDataItem[] langCodeItems;
        /// <summary>
        /// Uses InvariantCultureIgnoreCase, so "ENG" and "eng" find the same entry.
        /// </summary>
        private static Dictionary<string, LanguageAllDataItem> langCodeItemsDict;
        /// <summary>
        /// Fixed lists set in the static constructor, independent of the XML. Every source code
        /// also appears among the targets.
        /// </summary>
        private static string[] nonSpacingSources;
        private static string[] nonSpacingTargets;
        public static readonly string DefaultName = "Default";
        /// <summary>
        /// Single cache shared by both Languages and TargetLanguages.
        /// </summary>
        private static string[] langs;
        private static string[] onlyTargetLangs;

        /// <summary>
        /// Returns every entry's code, sorted by sortLanguages on first read. Callers get the
        /// cached array itself, so writing into it changes what later callers see.
        /// </summary>
        public static string[] Languages {
            get {
                if (LanguageData.langs == null) {
                    LanguageData.langs = LanguageData.langCodeItems.Select((LanguageData.InnerLanguageDataItem item) => {
                        return item.IsoCode3Letter;
                    }).ToArray<string>();

                    // Sorts in place, so the cache keeps the sorted order.
                    sortLanguages(langs);
                }
                return LanguageData.langs;
            }
        }
        internal static string[] OnlyTargetLanguages {
            get {
                if (onlyTargetLangs == null) {
                    onlyTargetLangs = LanguageData.langCodeItems.Where((InnerLanguageDataItem item) => {
                        return item.OnlyTarget;
                    }).Select((LanguageData.InnerLanguageDataItem item) => {
                        return item.IsoCode3Letter;
                    }).ToArray<string>();

                    sortLanguages(onlyTargetLangs);
                }
                return LanguageData.onlyTargetLangs;
            }
        }
        /// <summary>
        /// Fills and returns the same langs array as Languages. OnlyTarget entries are therefore
        /// included, and both properties return one instance.
        /// </summary>
        public static string[] TargetLanguages {
            get {
                if (LanguageData.langs == null) {
                    LanguageData.langs = LanguageData.langCodeItems.Select((LanguageData.InnerLanguageDataItem item) => {
                        return item.IsoCode3Letter;
                    }).ToArray<string>();
                    
                    sortLanguages(langs);
                }
                return LanguageData.langs;
            }
        }
        private static string[] sourceLangs;
        /// <summary>
        /// Unlike the other lists, this one is not passed through sortLanguages, so its codes stay
        /// in resource order.
        /// </summary>
        public static string[] SourceLanguages {
            get {
                if (sourceLangs == null) {
                    sourceLangs = LanguageData.langCodeItems.Where((InnerLanguageDataItem item) => {
                        return !item.OnlyTarget;
                    }).Select((LanguageData.InnerLanguageDataItem item) => {
                        return item.IsoCode3Letter;
                    }).ToArray<string>();
                }
                return sourceLangs;                
            }
        }
        private static string[] rtlLangs;
        internal static string[] RTLLanguages {
            get {
                if (rtlLangs == null) {
                    rtlLangs = LanguageData.langCodeItems.Where((InnerLanguageDataItem item) => {
                        return item.RTL;
                    }).Select((LanguageData.InnerLanguageDataItem item) => {
                        return item.IsoCode3Letter;
                    }).ToArray<string>();

                    sortLanguages(rtlLangs);
                }
                return rtlLangs;
            }
        }
        private static string[] ccjkLangs;
        internal static string[] CCJKLanguages {
            get {
                if (ccjkLangs == null) {
                    ccjkLangs = LanguageData.langCodeItems.Where((InnerLanguageDataItem item) => {
                        return item.CCJK;
                    }).Select((LanguageData.InnerLanguageDataItem item) => {
                        return item.IsoCode3Letter;
                    }).ToArray<string>();

                    sortLanguages(ccjkLangs);
                }
                return LanguageData.ccjkLangs;
            }
        }
        private static string[] languagesOnlyMajor;
        /// <summary>
        /// Keeps codes with no dash at index 3: "eng" and "zho" pass, while "eng-GB" and "zho-CN"
        /// are dropped. Because it is built from Languages, it keeps that sorted order, and reading
        /// it builds Languages first.
        /// </summary>
        internal static string[] LanguagesOnlyMajor {
            get {
                if (languagesOnlyMajor == null) {
                    languagesOnlyMajor = Languages.Where((lang) => {
                        return lang.Length < 4 || lang[3] != '-';
                    }).ToArray<string>();
                }
                return LanguageData.languagesOnlyMajor;
            }
        }

        /// <summary>
        /// Each read builds a new list over the dictionary values. The items in that list are the
        /// shared instances.
        /// </summary>
        public static IEnumerable<LanguageAllDataItem> LanguageDataItems {
            get {
                return langCodeItemsDict.Values.ToList<LanguageAllDataItem>();
            }
        }

        static LanguageData() {
            try {
                LanguageData.langCodeItems =
                    (InnerLanguageDataItem[])new XmlSerializer(typeof(InnerLanguageDataItem[])).Deserialize(
                        new StringReader(Properties.Resources.GALDENIA_LanguageAllData));
                // The ApplicationException raised here is not an ArgumentException, so the general
                // catch below wraps it again.
                if (langCodeItems == null)
                    throw new ApplicationException("Language data file not found.");

                langCodeItemsDict = new Dictionary<string, LanguageAllDataItem>(StringComparer.InvariantCultureIgnoreCase);
                foreach (var d in langCodeItems) {
                    // Dictionary.Add throws ArgumentException on a duplicate code (compared
                    // ignoring case). It throws ArgumentNullException on an entry without
                    // IsoCode3Letter, and that type derives from ArgumentException. Both therefore
                    // end in the duplicate-key message.
                    langCodeItemsDict.Add(d.IsoCode3Letter, new LanguageAllDataItem(d));
                }

                // The target list holds every source code plus tha, amh, mya, khm and lao.
                nonSpacingSources = new string[] { "jpn", "kor", "zho",
                    "zho-HK", "zho-MO", "zho-CN", "zho-SG", "zho-TW"};
                nonSpacingTargets = new string[] { "jpn", "kor", "zho",
                    "zho-HK", "zho-MO", "zho-CN", "zho-SG", "zho-TW",
                    "tha", "amh", "mya", "khm", "lao" };
            }
            catch (ArgumentException ex) {
                throw new Exception("The key is already in the dictionary. Remove duplicate languages from LanguageData. " + ex.Message);
            }
            catch (Exception ex) {
                throw new Exception("Error in processing the language data file (LanguageData)." + ex.Message);
            }
        }

        /// <summary>
        /// Matches ignoring case through the dictionary comparer. Returns the shared item, or null
        /// for an unknown code. A null langCode throws from ContainsKey.
        /// </summary>
        public static LanguageAllDataItem GetCompleteLanguageData(string langCode) {
            if (langCodeItemsDict.ContainsKey(langCode)) {
                return langCodeItemsDict[langCode];
            }
            return null;
        }
        /// <summary>
        /// Builds a fresh LanguageDataItem on each call with its own copy of the punctuation list,
        /// so the read-only view it hands out does not wrap the stored list. The NumberSettings
        /// instance is shared, and its fields are readonly.
        /// </summary>
        public static LanguageDataItem GetLanguageSpecificData(string langCode) {
            if (langCodeItemsDict.ContainsKey(langCode)) {
                LanguageAllDataItem item = langCodeItemsDict[langCode];
                return new LanguageDataItem(item.IsoCode3Letter, item.NumberSettings, new List<PunctuationMark>(item.PunctuationMarks),
                    item.Script, item.Font);
            }
            return null;
        }

        public static bool IsRTL(Language l) {
            return LanguageData.IsRTL(l.LangCode);
        }
        /// <summary>
        /// Enumerable.Contains compares strings ordinally and case-sensitively here, unlike the
        /// dictionary lookups, so a code in other casing is not found. The first call builds and
        /// sorts RTLLanguages.
        /// </summary>
        public static bool IsRTL(string langcode) {
            return LanguageData.RTLLanguages.Contains<string>(langcode);
        }
        public static bool IsCCJK(Language l) {
            return LanguageData.IsCCJK(l.LangCode);
        }
        public static bool IsCCJK(string langcode) {
            return LanguageData.CCJKLanguages.Contains<string>(langcode);
        }
        public static bool IsOnlyTarget(Language l) {
            return LanguageData.IsOnlyTarget(l.LangCode);
        }
        public static bool IsOnlyTarget(string langcode) {
            return LanguageData.OnlyTargetLanguages.Contains<string>(langcode);
        }
        /// <summary>
        /// Linear scan with an invariant, case-insensitive comparison. It agrees with the
        /// dictionary on case, which IsRTL, IsCCJK and IsOnlyTarget do not.
        /// </summary>
        public static bool IsValidTargetLang(string langCode) {
            foreach (string targetLang in LanguageData.TargetLanguages) {
                if (String.Equals(langCode, targetLang, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Uses an ordinal comparison with DefaultName, so only entries whose Script is absent or
        /// exactly "Default" are skipped. Each call builds new LanguageAllDataItem objects rather
        /// than returning the dictionary's instances.
        /// </summary>
        public static List<LanguageAllDataItem> GetSpecialScriptLanguages() {
            List<LanguageAllDataItem> list = new List<LanguageAllDataItem>();
            foreach (LanguageData.InnerLanguageDataItem d in langCodeItems) {
                if (d.Script != LanguageData.DefaultName) {
                    LanguageAllDataItem item = new LanguageAllDataItem(d);
                    list.Add(item);
                }
            }
            return list;
        }
        /// <summary>
        /// OnlyTarget entries are not in SourceLanguages, so they fail here even though
        /// IsValidTargetLang accepts them.
        /// </summary>
        public static bool IsValidSourceLang(string langCode) {
            foreach (string sourceLang in LanguageData.SourceLanguages) {
                if (String.Equals(langCode, sourceLang, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Orders codes by the resource string stored under each code, then writes them back over
        /// the same array. SortedList rejects null and duplicate keys, so every code needs a
        /// resource string and no two codes may share one, or Add throws. A null array is left
        /// untouched.
        /// </summary>
        private static void sortLanguages(string[] languages) {
            if (languages != null) {
                SortedList sortedList = new SortedList();
                foreach (string lang in languages) {
                    sortedList.Add(Properties.Resources.ResourceManager.GetString(lang), lang);
                }
                for (int i = 0; i < sortedList.Count; i++) {
                    languages[i] = (string)sortedList.GetByIndex(i);
                }
            }
        }
        /// <summary>
        /// Dictionary lookup that ignores case. Returns null for an unknown code.
        /// </summary>
        public static string GetHunspellFromIsoCode3Letter(string isoCode3Letter) {
            if (langCodeItemsDict == null) {
                return null;
            }
            LanguageAllDataItem item;
            if (langCodeItemsDict.TryGetValue(isoCode3Letter, out item)) {
                return item.HunspellCode;
            }
            return null;
        }
        /// <summary>
        /// An exact match wins, and the first such entry in resource order is returned. Every
        /// comparison here is ordinal and ignores case.
        /// </summary>
        public static string GetIsoCode3LetterFromHunspell(string hsName) {
            if (langCodeItems == null) {
                return null;
            }
            foreach (InnerLanguageDataItem data in langCodeItems) {
                if (String.Compare(data.HunspellCode, hsName, StringComparison.OrdinalIgnoreCase) == 0) {
                    return data.IsoCode3Letter;
                }
            }
            //if none of the languages match exactly the hunspell code,
            //it looks for languages with the same first two letters of the hunspell code
            //then chooses the language with the shortest name
            string minLangName = "";
            foreach (InnerLanguageDataItem data in langCodeItems) {
                // When no exact match exists, hsName must have at least two characters, or
                // Substring(0, 2) throws. Example: if "ger-AT" and then "ger" both share hsName's
                // first two letters, "ger" wins as the shorter code. With equal lengths the first
                // one seen stays, because the test is strict.
                if (data.HunspellCode != null && data.HunspellCode.Length >= 2 &&
                    String.Compare(data.HunspellCode.Substring(0,2),hsName.Substring(0,2), StringComparison.OrdinalIgnoreCase) == 0) {
                    if (data.IsoCode3Letter.Length < minLangName.Length || minLangName.Length == 0) {
                        minLangName = data.IsoCode3Letter;
                    }
                }
            }
            // An empty minLangName means no prefix match was found, so null is returned.
            if (minLangName != "") {
                return minLangName;
            }
            return null;
        }
        /// <summary>
        /// Collects every exact match. Only when there are none does it fall back to all entries
        /// that share the first two letters, without choosing the shortest. Returns an empty list,
        /// not null, when nothing matches.
        /// </summary>
        public static List<string> GetIsoCodes3LetterFromHunspell(string hsName) {
            if (langCodeItems == null) {
                return null;
            }
            List<string> lst = new List<string>();
            foreach (InnerLanguageDataItem data in langCodeItems) {
                if (String.Compare(data.HunspellCode, hsName, StringComparison.OrdinalIgnoreCase) == 0) {
                    lst.Add(data.IsoCode3Letter);
                }
            }
            if (lst.Count > 0) {
                return lst;
            }
            //if none of the languages match exactly the hunspell code,
            //it looks for languages with the same first two letters of the hunspell code
            foreach (InnerLanguageDataItem data in langCodeItems) {
                if (data.HunspellCode != null && data.HunspellCode.Length >= 2 &&
                    String.Compare(data.HunspellCode.Substring(0, 2), hsName.Substring(0, 2), StringComparison.OrdinalIgnoreCase) == 0) {
                    lst.Add(data.IsoCode3Letter);
                }
            }
            return lst;
        }


        /// <summary>
        /// Dictionary lookup that ignores case. Returns null for an unknown code.
        /// </summary>
        public static string GetIsoCode2LetterFromIsoCode3Letter(string isoCode3Letter) {
            if (langCodeItemsDict == null) {
                return null;
            }
            LanguageAllDataItem item;
            if (langCodeItemsDict.TryGetValue(isoCode3Letter, out item)) {
                return item.IsoCode2Letter;
            }
            return null;
        }
        //this doesn't work for languages with a local. 
        //For example the language zho-CN has the ISO 2 letter language code of zh
        //so this function will exclude local codes
        public static string GetIsoCode3LetterFromIsoCode2Letter(string isoCode2Letter) {
            // Returns the first entry in resource order whose IsoCode2Letter matches ignoring
            // case. When several entries share a two-letter code, the XML order decides which one
            // comes back.
            if (langCodeItems == null) {
                return null;
            }
            foreach (InnerLanguageDataItem data in langCodeItems) {
                if (String.Compare(data.IsoCode2Letter, isoCode2Letter, StringComparison.OrdinalIgnoreCase) == 0) {
                    return data.IsoCode3Letter;
                }
            }
            return null;
        }
        //This version also checks to see if the 2 letter language code looks like a 5 letter iso code (2 letter language code + locale code)
        //It then compares the two letter language code and returns the language if it matches
        public static string GetIsoCode3LetterFromIsoCode2LetterEvenIfLocalNotFound(string isoCode2Letter) {
            if (langCodeItems == null) {
                return null;
            }
            string partialIsoCode = isoCode2Letter;
            string toReturn = null;
            // An input longer than three characters with a dash at index 2, such as "pt-BR", is
            // cut to "pt". Any other input is compared unchanged. A null input throws on Length.
            if (isoCode2Letter.Length > 3 && isoCode2Letter[2] == '-') {
                partialIsoCode = isoCode2Letter.Substring(0,2);
            }
            // An exact match returns at once. Otherwise each partial match overwrites toReturn, so
            // the last partial match in resource order is returned, or null if there is none.
            foreach (InnerLanguageDataItem data in langCodeItems) {
                if (String.Compare(data.IsoCode2Letter, isoCode2Letter, StringComparison.OrdinalIgnoreCase) == 0) {
                    return data.IsoCode3Letter;
                } else if (String.Compare(data.IsoCode2Letter, partialIsoCode, StringComparison.OrdinalIgnoreCase) == 0) {
                    toReturn = data.IsoCode3Letter;
                }
            }
            return toReturn;
        }

        public static string GetLocaleCodeFromIsoCode3Letter(string isoCode3Letter) {
            if (langCodeItemsDict == null) {
                return null;
            }
            LanguageAllDataItem item;
            if (langCodeItemsDict.TryGetValue(isoCode3Letter, out item)) {
                return item.LocaleCode;
            }
            return null;
        }
        /// <summary>
        /// Returns the first entry whose locale matches ignoring case. Several entries can share a
        /// locale; GetAllIsoCode3LetterFromLocale returns all of them.
        /// </summary>
        public static string GetIsoCode3LetterFromLocale_DoNotUseAmbiguous(string localeCode) {
            if (langCodeItems == null) {
                return null;
            }
			return langCodeItems.FirstOrDefault(item => String.Compare(item.LocaleCode, localeCode, StringComparison.OrdinalIgnoreCase) == 0)?.IsoCode3Letter;
        }
        /// <summary>
        /// Returns an empty array, not null, when no entry matches.
        /// </summary>
        public static string[] GetAllIsoCode3LetterFromLocale(string localeCode) {
            if (langCodeItems == null) {
                return null;
            }
            return langCodeItems.Where((item) => 
                String.Compare(item.LocaleCode, localeCode, StringComparison.OrdinalIgnoreCase) == 0
            ).Select((item) => item.IsoCode3Letter).ToArray();
        }

        /// <summary>
        /// The fixed exceptions are checked before the generic two-letter code. For example,
        /// "zho-CN" gives "zh-Hans", while a code without an exception gives its IsoCode2Letter, or
        /// null if the code is unknown.
        /// </summary>
        public static string GetWindowsLocaleNameFromIsoCode3Letter(string isoCode3Letter) {
            if (isoCode3Letter == null) {
                return null;
            }
            string longCode = getWindowsLocaleExceptions(isoCode3Letter);
            if (longCode != null) {
                return longCode;
            }
            return GetIsoCode2LetterFromIsoCode3Letter(isoCode3Letter);
        }

        /// <summary>
        /// Chain: locale to the first matching three-letter code, then the exceptions, then that
        /// code's two-letter form. Returns null if no entry has the locale.
        /// </summary>
        public static string GetWindowsLocaleNameFromLocale(string localeCode) {
            //the dictionaries use lowercase locale names while 
            //the Windows spell-checker prefers only the first two letters to be lowercase
            //so we need the language to find the locale.
            string lang = GetIsoCode3LetterFromLocale_DoNotUseAmbiguous(localeCode);
            if (lang == null) {
                return null;
            }
            string longCode = getWindowsLocaleExceptions(lang);
            if (longCode != null) {
                return longCode;
            }
            return GetIsoCode2LetterFromIsoCode3Letter(lang);
        }

        /// <summary>
        /// Chain: two-letter code to the first matching entry, then the exceptions, then back to
        /// that entry's two-letter code.
        /// </summary>
        public static string GetWindowsLocaleNameFromIsoCode2Letter(string isoCode2Letter) {
            string lang = GetIsoCode3LetterFromIsoCode2Letter(isoCode2Letter);
            if (lang == null) {
                return null;
            }
            string longCode = getWindowsLocaleExceptions(lang);
            if (longCode != null) {
                return longCode;
            }
            return GetIsoCode2LetterFromIsoCode3Letter(lang);
        }
        /// <summary>
        /// Uses the Hunspell lookup with its two-letter fallback, so a near match can still produce
        /// a locale name.
        /// </summary>
        public static string GetWindowsLocaleNameFromHunspell(string hsName) {
            string lang = GetIsoCode3LetterFromHunspell(hsName);
            if (lang == null) {
                return null;
            }
            string longCode = getWindowsLocaleExceptions(lang);
            if (longCode != null) {
                return longCode;
            }
            return GetIsoCode2LetterFromIsoCode3Letter(lang);
        }

        /// <summary>
        /// Uses exact, case-sensitive comparisons, so "zho-cn" misses the "zho-CN" rule even though
        /// the dictionary lookups would accept it.
        /// </summary>
        private static string getWindowsLocaleExceptions(string isoCode3Letter) {
            if (isoCode3Letter == "dut-BE") {
                return "nl";
            }
            if (isoCode3Letter == "por-PT") {
                return "pt";
            }
            if (isoCode3Letter == "mac") {
                return "mk-MK";
            }
            if (isoCode3Letter == "scr") {
                return "sr-Latn";
            }
            if (isoCode3Letter == "zho-CN") {
                return "zh-Hans";
            }
            return null;
        }

        /// <summary>
        /// Tries the data table first through the two-letter lookup, which also matches a full
        /// culture name if some entry's IsoCode2Letter holds it. The switch runs only when that
        /// lookup returns null.
        /// </summary>
        public static string GetThreeLetterIsoLangCodeFromCultureName(string cultureName) {
            string isoCode = GetIsoCode3LetterFromIsoCode2Letter(cultureName);
            if (isoCode != null) {
                return isoCode;
            }
            switch (cultureName) {
                case "en":
                    return "eng";
                case "en-AU":
                    return "eng-AU";
                case "en-CA":
                    return "eng-CA";
                case "en-GB":
                    return "eng-GB";
                case "en-IE":
                    return "eng-IE";
                case "en-NZ":
                    return "eng-NZ";
                case "en-US":
                    return "eng-US";
                case "de":
                    return "ger";
                case "de-AT":
                    return "ger-AT";
                case "de-CH":
                    return "ger-CH";
                case "de-DE":
                    return "ger-DE";
                case "de-LI":
                    return "ger-LI";
                case "de-LU":
                    return "ger-LU";
                case "hu":
                    return "hun";
                case "hu-HU":
                    return "hun";
                case "ja":
                    return "jpn";
                case "ja-JP":
                    return "jpn";
                case "fr":
                    return "fre";
                case "fr-FR":
                    return "fre";
                case "es-ES":
                    return "spa";
                case "es":
                    return "spa";
                case "pt-PT":
                    return "por";
                case "pt":
                    return "por";
                case "dut-NL":
                    return "dut";
                case "dut":
                    return "dut";
                case "ru":
                    return "rus";
                case "ru-RU":
                    return "rus";
                case "sq":
                    return "sqi";
                case "sq-AL":
                    return "sqi";
                case "pl":
                    return "pol";
                case "pl-PL":
                    return "pol";
                case "zh-CHS":
                    return "zho-CN";
                case "zh-Hant":
                case "zh-CHT":
                    return "zho-TW";
                default:
                    // CultureInfo.GetCultureInfo throws CultureNotFoundException for a name it
                    // does not know. Otherwise this returns the ISO 639-2 code, so "it" gives
                    // "ita".
                    return CultureInfo.GetCultureInfo(cultureName).ThreeLetterISOLanguageName;
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive membership test in the fixed list.
        /// </summary>
        public static bool IsNonspacingSource(string threeLetterCode) {
            if (nonSpacingSources.Contains(threeLetterCode)) {
                return true;
            }
            return false;
        }

        public static bool IsNonspacingTarget(string threeLetterCode) {
            if (nonSpacingTargets.Contains(threeLetterCode)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every source code is also a target code, so this gives the same answer as
        /// IsNonspacingTarget.
        /// </summary>
        public static bool IsNonspacingLanguage(string threeLetterCode) {
            if (nonSpacingSources.Contains(threeLetterCode) || nonSpacingTargets.Contains(threeLetterCode)) {
                return true;
            }
            return false;
        }

        private static LanguageAllDataItem defaultLanguage;

        /// <summary>
        /// Loaded from a separate XML resource on first call and then cached. If deserialization
        /// yields null, a built-in item is returned but not cached, so the next call reads the
        /// resource again. That item's number settings set NoGrouping true and FormatNumbers false.
        /// </summary>
        private static LanguageAllDataItem getDefaultLanguage() {
            if (defaultLanguage != null) {
                return defaultLanguage;
            }

            InnerLanguageDataItem item =
                (InnerLanguageDataItem)new XmlSerializer(typeof(InnerLanguageDataItem)).Deserialize(
                        new StringReader(Properties.Resources.GALDENIA_DefaultLanguage));
            if(item == null) {
                return new LanguageAllDataItem("ddd", "dd",
                    "dd", "dd", false, false, false,
                    new NumberSettings("ddd", '.', '-', ',', '0', false, false, true, false), new List<PunctuationMark>(),
                    "", "");
            }
            defaultLanguage = new LanguageAllDataItem(item);
            return defaultLanguage;
        }

        private static LanguageAllDataItem defaultZhoLanguage;

        /// <summary>
        /// Same caching and fallback as getDefaultLanguage, but read from a different resource.
        /// </summary>
        private static LanguageAllDataItem getDefaultZhoLanguage() {
            if (defaultZhoLanguage != null) {
                return defaultZhoLanguage;
            }
            
            InnerLanguageDataItem item =
                (InnerLanguageDataItem)new XmlSerializer(typeof(InnerLanguageDataItem)).Deserialize(
                        new StringReader(Properties.Resources.GALDENIA_DefaultZhsLanguage));
            if (item == null) {
                return new LanguageAllDataItem("ddd", "dd",
                    "dd", "dd", false, false, false,
                    new NumberSettings("ddd", '.', '-', ',', '0', false, false, true, false), new List<PunctuationMark>(),
                    "", "");
            }
            defaultZhoLanguage = new LanguageAllDataItem(item);
            return defaultZhoLanguage;
        }

        /// <summary>
        /// Copies the default language's number settings under the caller's code. For "eng", the
        /// result has LanguageCode "eng" but the default separators; that code's own data entry is
        /// never consulted.
        /// </summary>
        public static NumberSettings GetDefaultNumberSettings(string langCode) {
            LanguageAllDataItem item = getDefaultLanguage();

            return new NumberSettings(langCode, item.NumberSettings.DecimalSeparator, item.NumberSettings.NegativeSign,
                item.NumberSettings.NumberGroupingChar, item.NumberSettings.ZeroCharacter,
                item.NumberSettings.SpaceMeasurement, item.NumberSettings.ForceGrouping,
                item.NumberSettings.NoGrouping, item.NumberSettings.FormatNumbers);
        }
        
        /// <summary>
        /// Returns the cached default item's list itself, not a copy.
        /// </summary>
        public static IList<PunctuationMark> GetDefaultPunctuationMarks() {
            LanguageAllDataItem item = getDefaultLanguage();

            return item.PunctuationMarks;
        }

        public static IList<PunctuationMark> GetDefaultZhoPunctuationMarks() {
            LanguageAllDataItem item = getDefaultZhoLanguage();

            return item.PunctuationMarks;
        }
    }

    /// <summary>
    /// Readonly per-language view. The punctuation list can only be read, through the wrapper that
    /// PunctuationMarks returns.
    /// </summary>
    public class LanguageDataItem {
        public readonly string LanguageCode;
        public readonly NumberSettings NumberSettings;
        private List<PunctuationMark> punctuationMarks;
        public readonly string Script;
        public readonly string Font;

        public IList<PunctuationMark> PunctuationMarks {
            // AsReadOnly wraps the stored list without copying it, so changes made to that list
            // through another reference still show through.
            get { return punctuationMarks.AsReadOnly(); }
        }

        public LanguageDataItem(string langCode, NumberSettings numberSettings,
                List<PunctuationMark> punctuationMarks, string script, string font) {
            this.LanguageCode = langCode;
            this.NumberSettings = numberSettings;
            // Stores the caller's list as it is. GetLanguageSpecificData passes a newly built
            // list.
            this.punctuationMarks = punctuationMarks;
            this.Script = script;
            this.Font = font;
        }

        public LanguageDataItem(LanguageData.InnerLanguageDataItem d) { 
            this.LanguageCode = d.IsoCode3Letter;
            // A missing NumberSettings element stays null rather than getting defaults. Missing or
            // empty punctuation gives an empty list.
            this.NumberSettings = d.NumberSettings == null ? null : new NumberSettings(d.IsoCode3Letter, d.NumberSettings);
            this.punctuationMarks = (d.PunctuationMarks != null && d.PunctuationMarks.Count > 0) ?
                            d.PunctuationMarks.Select((LanguageData.InnerPunctuationMark item) => {
                                return new PunctuationMark(item);
                            }).ToList() :
                            new List<PunctuationMark>();
            this.Script = d.Script;
            this.Font = d.Font;
        }
    }

    /// <summary>
    /// Identity is the character alone: Equals and CompareTo ignore MarkType and the spacing rules.
    /// Two marks for ',' with different spacing therefore compare equal and sort together. Both
    /// dereference other, so a null argument throws.
    /// </summary>
    public class PunctuationMark : ICloneable, IEquatable<PunctuationMark>, IComparable<PunctuationMark> {
        public readonly char Mark;
        public readonly PunctuationMarkTypes MarkType;
        public readonly SpaceUsage SpaceBefore;
        public readonly SpaceUsage SpaceAfter;

        public PunctuationMark(char mark, PunctuationMarkTypes markType, SpaceUsage spaceBefore, SpaceUsage spaceAfter) {
            this.Mark = mark;
            this.MarkType = markType;
            this.SpaceBefore = spaceBefore;
            this.SpaceAfter = spaceAfter;
        }

        public PunctuationMark(LanguageData.InnerPunctuationMark mark) {
            this.Mark = mark.Mark;
            this.MarkType = mark.MarkType;
            this.SpaceAfter = mark.SpaceAfter;
            this.SpaceBefore = mark.SpaceBefore;
        }

        /// <summary>
        /// All fields are readonly, so the clone differs from the original only in reference
        /// identity.
        /// </summary>
        public object Clone() {
            return new PunctuationMark(this.Mark, this.MarkType, this.SpaceBefore, this.SpaceAfter);
        }

        public int CompareTo(PunctuationMark other) {
            return this.Mark.CompareTo(other.Mark);
        }

        public bool Equals(PunctuationMark other) {
            return this.Mark == other.Mark;
        }
    }

    /// <summary>
    /// Immutable number format for one language code. The static tables list every character
    /// accepted as a decimal separator, group separator or negative sign, whatever the language.
    /// </summary>
    public class NumberSettings {
        public readonly string LanguageCode;
        public readonly char DecimalSeparator;
        public readonly char NegativeSign;
        public readonly char NumberGroupingChar;
        public readonly char ZeroCharacter;
        public readonly bool SpaceMeasurement;
        public readonly bool ForceGrouping;
        public readonly bool NoGrouping;
        public readonly bool FormatNumbers;

        private static char[] decimalSeparators = new char[]
        {
            '.',
            ',',
            '．',
            '，'
        };

        /// <summary>
        /// Shares '.' and ',' and their fullwidth forms with decimalSeparators, so a separator
        /// character alone does not tell a decimal point from grouping. It also accepts space,
        /// no-break space and apostrophe-like marks.
        /// </summary>
        private static char[] groupSeparators = new char[]
        {
            '.',
            ',',
            '．',
            '，',
            ' ',
            '\u00A0',
            '\'',
            'ʻ',
            'ʼ',
            '‘',
            '’'
        };

        private static char[] negativeSigns = new char[]
        {
            '-',
            '–',
            '−',
            '‐',
            '－'
        };

        /// <summary>
        /// Each of these properties returns the static array itself, so writing into it changes it
        /// for every caller.
        /// </summary>
        public static char[] DecimalSeparators {
            get { return NumberSettings.decimalSeparators; }
        }

        public static char[] GroupSeparators {
            get { return NumberSettings.groupSeparators; }
        }

        public static char[] NegativeSigns {
            get { return NumberSettings.negativeSigns; }
        }

        public NumberSettings(string langCode, char decSep, char negativeSign, char groupChar, char zeroChar, bool spaceMeasurement, bool forceGrouping, bool noGrouping, bool formatNumbers) {
            this.LanguageCode = langCode;
            this.DecimalSeparator = decSep;
            this.NegativeSign = negativeSign;
            this.NumberGroupingChar = groupChar;
            this.ZeroCharacter = zeroChar;
            this.SpaceMeasurement = spaceMeasurement;
            this.ForceGrouping = forceGrouping;
            this.NoGrouping = noGrouping;
            this.FormatNumbers = formatNumbers;
        }

        /// <summary>
        /// Copies field by field from the XML form and tags the result with langCode.
        /// </summary>
        public NumberSettings(string langCode, LanguageData.InnerNumberSettings n) {
            this.LanguageCode = langCode;
            this.DecimalSeparator = n.DecimalSeparator;
            this.NegativeSign = n.NegativeSign;
            this.NumberGroupingChar = n.NumberGroupingChar;
            this.ZeroCharacter = n.ZeroCharacter;
            this.SpaceMeasurement = n.SpaceMeasurement;
            this.ForceGrouping = n.ForceGrouping;
            this.NoGrouping = n.NoGrouping;
            this.FormatNumbers = n.FormatNumbers;
        }
    }
    
}
