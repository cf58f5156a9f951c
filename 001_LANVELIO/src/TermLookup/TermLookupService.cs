/*
 * Holds terminology helpers for a project. Two overloads choose a pivot culture for a source
 * language: one from a termbase language index, the other from a terminology provider's language
 * list. Text helpers slice a segment by token spans, normalise whitespace and case for searching,
 * and test a character for CJK ideographs. Exceptions in the pivot lookups are logged and returned
 * as null results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sdl.Core.PluginFramework;
using Sdl.ProjectAutomation.Core;
using Sdl.Terminology.TerminologyProvider.Core;

using TranslationLogging;

using LANVELIO.AI.PrimeTranslate.Services;
using LANVELIO.AI.PrimeTranslate.Services.Terms;
using LANVELIO.AI.PrimeTranslate.Services.Translation;
using TermLookup;

using System.Text.RegularExpressions;

namespace TermLookup
{
    class TermLookupService
    {
        public bool IsInitialized { get; private set; }
        private readonly TranslationLogger _logger;
        private IProject _project;
        public Uri[]  termbaseUris;
        public List<string> TermglossaryNames;
        private int _approxMaxPromptTokens = 1800;
        private int _approxExtraHeadTokens = 30;
        /// <summary>
        /// Matches one character from the CJK Unified or CJK Compatibility Ideographs blocks;
        /// compiled once and shared by all instances.
        /// </summary>
        private static readonly Regex CjkRegex =
            new Regex(@"[\p{IsCJKUnifiedIdeographs}\p{IsCJKCompatibilityIdeographs}]", RegexOptions.Compiled);
        private readonly HashSet<string> _uniquePhrases = new HashSet<string>();

        /// <summary>
        /// Creates its own logger and keeps the project; IsInitialized is left at its default false
        /// here.
        /// </summary>
        public TermLookupService(IProject project)
        {
            _logger = new TranslationLogger();
            _project = project;
        }


        public List<LANVELIO.AI.PrimeTranslate.Services.Terms.TermEntry> GetTermEntries(
        CultureInfo sourceLanguage,
        CultureInfo targetLanguage,
        string segmentText,
        List<TermEntry> list,
        string xliffpath)
        {
            return null;
        }
        private List<TermEntry> GetTermEntries(
        Uri termbaseUri,
        CultureInfo sourceLanguage,
        CultureInfo targetLanguage,
        string segmentText,
        List<TermEntry> list)
        {
            return null;
        }
        /// <summary>
        /// Returns the text from the start of token idx to the end of token idx+count-1, separators
        /// included. For src "red apple pie" with tokens (0,3), (4,5) and (10,3), idx 0 and count 2
        /// give start 0 and length 4+5-0=9, so the result is "red apple". Count must be at least 1
        /// and the range must lie inside tokens.
        /// </summary>
        private string SubSegment(string src, List<TokenSpan> tokens, int idx, int count)
        {
            var first = tokens[idx];
            var last = tokens[idx + count - 1];
            var start = first.StartIndex;
            var len = last.StartIndex + last.Length - start;
            return src.Substring(start, len);
        }
        public void CollectTerms(ITerminologyProvider termbase, string segmentText, CultureInfo sourceLanguage,
            CultureInfo targetLanguage, List<LANVELIO.AI.PrimeTranslate.Services.Terms.TermEntry> glossaryEntries)
        { }

        /// <summary>
        /// Replaces each whitespace character with one space without merging runs, then lowercases
        /// with the current culture; "A\tB" becomes "a b".
        /// </summary>
        static string ImproveSearchString(string str) => (new Regex(@"\s")).Replace(str, " ").ToLower();

        private LANVELIO.AI.PrimeTranslate.Services.Terms.TermEntry FindEntryByText(IList<IEntryLanguage> entryLanguages, CultureInfo sourceLanguage, string sourceText,
            CultureInfo targetLanguage)
        {
            return null;
        }

        private Uri[] GetEligibleTermbaseUri()
        {
            return null;
        }

        /// <summary>
        /// Returns the culture of the first index entry whose project language equals sourceLang
        /// and outputs that entry's termbase language name. On no match, or on an exception such as
        /// an unknown culture name, it returns null with a null name.
        /// </summary>
        private CultureInfo GetPivotTargetCulture(List<TermbaseLanguageIndex> TbLangIndexx, CultureInfo sourceLang,
            out string tbUiCultureString)
        {
            try
            {
                foreach (TermbaseLanguageIndex item in TbLangIndexx)
                {
                    CultureInfo i;
                    var comlang = item.ProjectLanguage;

                    if (comlang != null && comlang.CultureInfo != null && comlang.CultureInfo.Equals(sourceLang))
                    {
                        tbUiCultureString = item.TermbaseLanguage;
                        // Checks use the lowercased abbreviation: "zh-Hans-CN" maps to zh-CN, a
                        // zh-hant prefix maps to zh-TW, a "dut" prefix maps to nl, and anything
                        // else is passed to CultureInfo as is.
                        i = comlang.IsoAbbreviation.ToLower().StartsWith("zh-hans") ? new CultureInfo("zh-CN") :
                            comlang.IsoAbbreviation.ToLower().StartsWith("zh-hant") ? new CultureInfo("zh-TW") :
                            comlang.IsoAbbreviation.ToLower().StartsWith("dut") ? new CultureInfo("nl") :
                            new CultureInfo(comlang.IsoAbbreviation);

                        return i;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogExtendedInformation(e, "GetPivotTargetCulture");
                tbUiCultureString = null;
                return null;
            }

            _logger.Log(LogLevel.Debug, $"pivotlanguage match to something");
            tbUiCultureString = null;
            return null;
        }

        /// <summary>
        /// Picks the first provider language whose locale differs from the source and builds a
        /// neutral culture from its two-letter name; a locale of fr-FR gives "fr". Null or
        /// source-only language lists are logged and yield null.
        /// </summary>
        private CultureInfo GetPivotTargetCulture(Sdl.Terminology.TerminologyProvider.Core.ITerminologyProvider tb,
            CultureInfo sourceLang,
            out Sdl.Terminology.TerminologyProvider.Core.ILanguage entryLanguageIdentifier)
        {
            try
            {
                IList<Sdl.Terminology.TerminologyProvider.Core.ILanguage> iList = tb.GetLanguages()?
                    .Where(l => l.Locale != null && !l.Locale.Equals(sourceLang)).ToList();
                if (iList == null || iList.Count == 0)
                {
                    _logger.Log(LogLevel.Debug, $"{tb.Name} has Not a pivotlanguage definition");
                    entryLanguageIdentifier = null;
                    return null;
                }

                CultureInfo culture = new CultureInfo(iList[0].Locale.TwoLetterISOLanguageName);
                entryLanguageIdentifier = iList[0];
                return culture;
            }
            catch (Exception e)
            {
                _logger.LogExtendedInformation(e, "GetPivotTargetCulture(tb)");
                entryLanguageIdentifier = null;
                return null;
            }
        }

        private List<TermEntry> SearchTermbaseLanguage(IList<Sdl.Terminology.TerminologyProvider.Core.IEntryLanguage> entryLanguages, CultureInfo culture)
        {
            return null;
        }

        private List<TokenSpan> Tokenize(string text)
        {
            return null;
        }

        /// <summary>
        /// Tests a single UTF-16 char, so only ideographs in the Basic Multilingual Plane can
        /// match.
        /// </summary>
        private bool IsCjk(char c) => CjkRegex.IsMatch(c.ToString());

        /// <summary>
        /// StartIndex and Length locate a token in the source text; SubSegment uses them to cut the
        /// spans.
        /// </summary>
        private struct TokenSpan
        {
            public int StartIndex;
            public int Length;
            public bool IsCjk;
        }
    }
}
