using Diagnostics;
using Newtonsoft.Json.Linq;
using LANVELIO.AI.PrimeTranslate.Services.Terms;
using Sdl.Core.Globalization;
using Sdl.ProjectAutomation.Core;
using Sdl.Terminology.TerminologyProvider.Core;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TermbaseLookup;

/// <summary>
/// Looks up a segment's text in the project's termbases; the word splitting separates ideographs
/// from other text.
/// </summary>
internal class TermbaseLookup2
{
    private readonly ILogger logger;

    private IProject project;

    public Uri[] termbaseUris;

    public List<string> termNames;

    private int currentIndex;

    private int totalCount;

    /// <summary>
    /// Set only from inside this class; callers can read the flag but cannot reset it.
    /// </summary>
    private bool isCancelled;

    private static readonly Regex cjkRegex;

    private readonly HashSet<string> seenTerms;

    public bool IsCancelled
    {
        get
        {
            return isCancelled;
        }
        private set
        {
            isCancelled = value;
        }
    }

    public TermbaseLookup2(IProject project)
    {
    }

    public List<TermEntry> GetTermEntries(CultureCode sourceLanguage, CultureCode targetLanguage, string segmentText, List<TermEntry> list, string xliffpath)
    {
        return null;
    }

    private List<TermEntry> GetTermEntries(Uri termbaseUri, CultureCode sourceLanguage, CultureCode targetLanguage, string segmentText, List<TermEntry> list)
    {
        return null;
    }

    /// <summary>
    /// Slices the original text from the start of the first span to the end of the last one, so any
    /// separators between tokens are kept. Spans at (0,3) and (4,5) with startIndex 0 and count 2
    /// give Substring(0, 9); count must be at least 1 and startIndex + count must not exceed
    /// spans.Count.
    /// </summary>
    private string GetSpanText(string text, List<TokenSpan> spans, int startIndex, int count)
    {
        TokenSpan tokenSpan = spans[startIndex];
        TokenSpan tokenSpan2 = spans[startIndex + count - 1];
        int start = tokenSpan.StartIndex;
        int num = tokenSpan2.StartIndex + tokenSpan2.Length - start;
        return text.Substring(start, num);
    }

    public void LoadTermEntries(ITerminologyProvider provider, string text, CultureCode sourceLanguage, CultureCode targetLanguage, List<TermEntry> list)
    {
    }

    /// <summary>
    /// Each whitespace character becomes one space, so runs are not collapsed: "a\t\tb" becomes "a
    /// b". Lowercasing uses the current culture.
    /// </summary>
    private static string NormalizeWhitespace(string text)
    {
        Regex regex = new Regex("\\s");
        return regex.Replace(text, " ").ToLower();
    }

    private TermEntry CreateTermEntry(IList<EntryLanguage> languages, CultureCode sourceLanguage, string termbaseName, CultureCode targetLanguage)
    {
        return null;
    }

    private Uri[] GetTermbaseUris()
    {
        return null;
    }

    private CultureCode FindTermbaseLanguage(List<TermbaseLanguageIndex> indexes, CultureCode language, out string indexName)
    {
        indexName = null;
        return null;
    }

    private CultureCode FindProviderLanguage(ITerminologyProvider provider, CultureCode language, out ILanguage providerLanguage)
    {
        providerLanguage = null;
        return null;
    }

    private List<TermEntry> GetTermsForLanguage(IList<EntryLanguage> languages, CultureCode language)
    {
        return null;
    }

    private List<TokenSpan> Tokenize(string text)
    {
        return null;
    }

    /// <summary>
    /// Tests a single UTF-16 char, so ideographs stored as surrogate pairs never match. Kana and
    /// Hangul lie outside both blocks and are not treated as CJK here.
    /// </summary>
    private bool IsCjkChar(char c)
    {
        return cjkRegex.IsMatch(c.ToString());
    }

    static TermbaseLookup2()
    {
        // Built once and shared by all instances because it runs once per character.
        cjkRegex = new Regex("[\\p{IsCJKUnifiedIdeographs}\\p{IsCJKCompatibilityIdeographs}]", RegexOptions.Compiled);
    }

    /// <summary>
    /// StartIndex and Length refer to positions in the original text, which is what GetSpanText
    /// slices.
    /// </summary>
    private struct TokenSpan
    {
        public int StartIndex;

        public int Length;

        public bool IsCjk;
    }

    private sealed class SearchResultFilter
    {
        public SearchResult target;

        /// <summary>
        /// String == is ordinal and case-sensitive, so "Term" and "term" do not match.
        /// </summary>
        internal bool MatchesTarget(TermEntry entry)
        {
            return entry.Text == target.Text;
        }
    }

    private sealed class TextFilter
    {
        public string text;

        internal bool MatchesText(TermEntry entry)
        {
            return entry.Text == text;
        }
    }

    [Serializable]
    private sealed class Predicates
    {
        public static readonly Predicates Instance;

        public static Predicate<Termbase> IsEnabledTermbase;

        public static Func<EntryField, bool> IsStatusField;

        static Predicates()
        {
            Instance = new Predicates();
        }

        internal bool IsEnabled(Termbase termbase)
        {
            return termbase.Enabled;
        }

        internal bool IsStatus(EntryField field)
        {
            // Field name matched case-insensitively, so "STATUS" and "status" both count.
            return string.Compare(field.Name, "Status", StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }

    private sealed class LanguageFilter
    {
        public CultureCode language;

        internal bool Accepts(EntryLanguage entryLanguage)
        {
            return true;
        }
    }
}
