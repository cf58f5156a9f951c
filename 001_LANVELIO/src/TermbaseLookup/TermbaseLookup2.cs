/*
 * Finds the terms of a segment in every enabled termbase of a project. For each termbase it maps
 * the project languages to the termbase's language codes and opens a file terminology provider. It
 * then splits the text into words, with each CJK character a word of its own, and searches phrases
 * of up to five words, longest first. Each hit becomes a source TermEntry with its target terms.
 * The new entries are tagged with the file path, appended to the caller's list and merged by text.
 * seenTerms and the termbase arrays are reset at the start of each public call.
 */
using Diagnostics;
using Newtonsoft.Json.Linq;
using LANVELIO.AI.PrimeTranslate.Services.Terms;
using Sdl.Core.Globalization;
using Sdl.ProjectAutomation.Core;
using Sdl.Terminology.TerminologyProvider.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using TermEntryHelpers;
using System.Text.RegularExpressions;

namespace TermbaseLookup;

internal class TermbaseLookup2
{
    private readonly ILogger logger;

    private IProject project;

    /// <summary>
    /// Rebuilt on each public GetTermEntries call, in the same order as termNames, so an index into
    /// one matches the other.
    /// </summary>
    public Uri[] termbaseUris;

    public List<string> termNames;

    /// <summary>
    /// The loop counter lives in a field. While the loop runs it holds the index of the termbase
    /// being searched, and afterwards the count.
    /// </summary>
    private int currentIndex;

    private int totalCount;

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

    /// <summary>
    /// The longest phrase looked up, in words (or CJK characters).
    /// </summary>
    private const int MaxPhraseTokens = 5;

    public TermbaseLookup2(IProject project)
    {
        this.project = project;
        logger = Composition.AppState.Logger();
        seenTerms = new HashSet<string>();
        termNames = new List<string>();
    }

    /// <summary>
    /// Adds the entries of every enabled termbase of the project found in the segment's text to
    /// the list, each marked with the file, and gives the list back with duplicates merged.
    /// </summary>
    public List<TermEntry> GetTermEntries(CultureCode sourceLanguage, CultureCode targetLanguage, string segmentText, List<TermEntry> list, string xliffpath)
    {
        // Collected apart from the caller's list so that only this call's entries get the file
        // path; entries already in the list keep theirs.
        List<TermEntry> found = new List<TermEntry>();
        seenTerms.Clear();
        termbaseUris = GetTermbaseUris();
        totalCount = termbaseUris.Length;
        // Checks IsCancelled before each termbase. A termbase that throws is logged and skipped,
        // so one failure does not stop the rest.
        for (currentIndex = 0; currentIndex < totalCount && !IsCancelled; currentIndex++)
        {
            try
            {
                GetTermEntries(termbaseUris[currentIndex], sourceLanguage, targetLanguage, segmentText, found);
            }
            catch (Exception ex)
            {
                logger?.Error("Termbase lookup in " + termbaseUris[currentIndex] + " failed.", ex);
            }
        }
        found.ForEach(entry => entry.SDLXliffFilePath = xliffpath);
        // The caller's list is changed in place, while the merged result is a new list that also
        // covers entries the caller already had.
        list.AddRange(found);
        return TermEntryUtilities.RemoveDuplicateTerms(list);
    }

    private List<TermEntry> GetTermEntries(Uri termbaseUri, CultureCode sourceLanguage, CultureCode targetLanguage, string segmentText, List<TermEntry> list)
    {
        List<TermbaseLanguageIndex> indexes = project.GetTermbaseConfiguration().LanguageIndexes;
        // Falls back to the project's own code when no language index maps the language.
        CultureCode termbaseSource = FindTermbaseLanguage(indexes, sourceLanguage, out _) ?? sourceLanguage;
        CultureCode termbaseTarget = FindTermbaseLanguage(indexes, targetLanguage, out _) ?? targetLanguage;
        LoadTermEntries(new FileTerminologyProvider(termbaseUri), segmentText, termbaseSource, termbaseTarget, list);
        return list;
    }

    /// <summary>
    /// Returns the text from the first span's start to the last span's end, with the separators in
    /// between. Example: "red  apple", spans (0,3) and (5,5): length 5+5-0 = 10, giving "red
    /// apple".
    /// </summary>
    private string GetSpanText(string text, List<TokenSpan> spans, int startIndex, int count)
    {
        TokenSpan firstSpan = spans[startIndex];
        TokenSpan lastSpan = spans[startIndex + count - 1];
        int start = firstSpan.StartIndex;
        int length = lastSpan.StartIndex + lastSpan.Length - start;
        return text.Substring(start, length);
    }

    /// <summary>
    /// Looks up the text's phrases, longest first; the words of a phrase that was found are not
    /// looked up again in shorter phrases. CJK characters count as words of their own.
    /// </summary>
    public void LoadTermEntries(ITerminologyProvider provider, string text, CultureCode sourceLanguage, CultureCode targetLanguage, List<TermEntry> list)
    {
        // Both languages must exist in the termbase, or the list is left unchanged. When the
        // search goes on, the whole condition was evaluated, so both source and target are set.
        if (FindProviderLanguage(provider, sourceLanguage, out ILanguage source) == null || FindProviderLanguage(provider, targetLanguage, out ILanguage target) == null)
        {
            logger?.LogInfo(provider.Name + " has no " + sourceLanguage + " or " + targetLanguage + " terms.");
            return;
        }
        // Null text is treated as empty, which gives no spans, so no search runs.
        List<TokenSpan> spans = Tokenize(text ?? string.Empty);
        // One flag per word, set when a found phrase uses that word.
        bool[] covered = new bool[spans.Count];
        // With seven words the phrase lengths are 5, 4, 3, 2, 1; with three words they are 3, 2,
        // 1.
        for (int count = Math.Min(MaxPhraseTokens, spans.Count); count > 0; count--)
        {
            for (int start = 0; start + count <= spans.Count; start++)
            {
                // Skips a phrase if any of its words are covered. Example: after "new york" is
                // found in "new york city", "york city" is skipped, but "city" alone is still
                // searched.
                if (Enumerable.Range(start, count).Any(i => covered[i]))
                {
                    continue;
                }
                string phrase = NormalizeWhitespace(GetSpanText(text, spans, start, count));
                string key = provider.Name + "\u0001" + phrase;
                // Asks for at most ten results; a key already in seenTerms gives an empty list
                // with no search.
                IList<SearchResult> results = seenTerms.Contains(key) ? new List<SearchResult>() : provider.Search(phrase, source, target, 10, SearchMode.Normal, true);
                if (results.Count == 0)
                {
                    // Phrases without a hit are not looked up again.
                    seenTerms.Add(key);
                }
                foreach (SearchResult result in results)
                {
                    // Each hit's full entry is fetched, and entries lacking either language are
                    // dropped without covering words.
                    TermEntry entry = CreateTermEntry(provider.GetEntry(result.Id).Languages, sourceLanguage, provider.Name, targetLanguage);
                    if (entry == null)
                    {
                        continue;
                    }
                    entry.Score = result.Score;
                    // Marks the phrase's words as covered, so shorter phrases inside them are not
                    // searched again.
                    for (int i = start; i < start + count; i++)
                    {
                        covered[i] = true;
                    }
                    // An entry met again, or another entry with the same text, is merged by
                    // RemoveDuplicateTerms.
                    list.Add(entry);
                }
            }
        }
    }

    private static string NormalizeWhitespace(string text)
    {
        // Each whitespace character becomes one space, not collapsed, and the result is
        // lower-cased, so the search gets a one-line phrase.
        Regex regex = new Regex("\\s");
        return regex.Replace(text, " ").ToLower();
    }

    /// <summary>
    /// The entry's first source term with the entry's target terms; null when the entry has no
    /// term in either language.
    /// </summary>
    private TermEntry CreateTermEntry(IList<EntryLanguage> languages, CultureCode sourceLanguage, string termbaseName, CultureCode targetLanguage)
    {
        // Only the first source-language term is kept as the entry; every target-language term
        // becomes one of its Terms.
        TermEntry source = GetTermsForLanguage(languages, sourceLanguage).FirstOrDefault();
        List<TermEntry> targets = GetTermsForLanguage(languages, targetLanguage);
        if (source == null || targets.Count == 0)
        {
            return null;
        }
        source.TermbaseName = termbaseName;
        targets.ForEach(target => target.TermbaseName = termbaseName);
        source.Terms = targets;
        return source;
    }

    private Uri[] GetTermbaseUris()
    {
        // Keeps enabled termbases in configuration order. The predicate delegate is created once
        // and cached in a static field.
        List<Termbase> termbases = project.GetTermbaseConfiguration().Termbases.FindAll(Predicates.IsEnabledTermbase ?? (Predicates.IsEnabledTermbase = Predicates.Instance.IsEnabled));
        termNames = termbases.Select(termbase => termbase.Name).ToList();
        return termbases.Select(termbase => new TermbaseSettings { Path = termbase.FilePath, Local = true }.GetProviderUri()).ToArray();
    }

    /// <summary>
    /// The termbase's code for a project language, from the project's language indexes.
    /// </summary>
    private CultureCode FindTermbaseLanguage(List<TermbaseLanguageIndex> indexes, CultureCode language, out string indexName)
    {
        // Takes the first index whose project language equals the language and whose termbase
        // language is not empty.
        TermbaseLanguageIndex index = indexes.FirstOrDefault(i => i.ProjectLanguage != null && new CultureCode(i.ProjectLanguage).Equals(language) && !string.IsNullOrEmpty(i.TermbaseLanguage));
        indexName = index?.TermbaseLanguage;
        return indexName == null ? null : new CultureCode(indexName);
    }

    private CultureCode FindProviderLanguage(ITerminologyProvider provider, CultureCode language, out ILanguage providerLanguage)
    {
        // Matches the provider's language names to the culture name, ignoring case.
        providerLanguage = provider.GetLanguages().FirstOrDefault(l => string.Equals(l.Name, language.Name, StringComparison.OrdinalIgnoreCase));
        return providerLanguage == null ? null : new CultureCode(providerLanguage.Name);
    }

    /// <summary>
    /// The terms of one language, with the Status field's forbidden and preferred marks.
    /// </summary>
    private List<TermEntry> GetTermsForLanguage(IList<EntryLanguage> languages, CultureCode language)
    {
        Func<EntryField, bool> isStatus = Predicates.IsStatusField ?? (Predicates.IsStatusField = Predicates.Instance.IsStatus);
        return languages.Where(new LanguageFilter { language = language }.Accepts)
            .SelectMany(entryLanguage => entryLanguage.Terms)
            .Select(term =>
            {
                // The first field named Status gives the value; with none, Status is null and both
                // flags are false.
                string status = term.Fields.FirstOrDefault(isStatus)?.Value;
                return new TermEntry
                {
                    Text = term.Value,
                    Language = language,
                    Status = status,
                    IsForbidden = string.Equals(status, "Forbidden", StringComparison.OrdinalIgnoreCase),
                    IsPreferred = string.Equals(status, "Preferred", StringComparison.OrdinalIgnoreCase)
                };
            }).ToList();
    }

    /// <summary>
    /// Runs of letters and digits are words; each CJK character is a word of its own; everything
    /// else separates words.
    /// </summary>
    private List<TokenSpan> Tokenize(string text)
    {
        // Example: "ab東京 x" gives "ab" (0,2), "東" (2,1), "京" (3,1) and "x" (5,1); the space only
        // separates.
        List<TokenSpan> spans = new List<TokenSpan>();
        int i = 0;
        while (i < text.Length)
        {
            if (IsCjkChar(text[i]))
            {
                spans.Add(new TokenSpan { StartIndex = i, Length = 1, IsCjk = true });
                i++;
            }
            else if (char.IsLetterOrDigit(text[i]))
            {
                int start = i;
                // CJK characters also pass IsLetterOrDigit, so the run stops at one to keep it a
                // word of its own.
                while (i < text.Length && char.IsLetterOrDigit(text[i]) && !IsCjkChar(text[i]))
                {
                    i++;
                }
                spans.Add(new TokenSpan { StartIndex = start, Length = i - start });
            }
            else
            {
                i++;
            }
        }
        return spans;
    }

    private bool IsCjkChar(char c)
    {
        // Tests one UTF-16 char at a time, so only characters inside the two regex blocks count.
        return cjkRegex.IsMatch(c.ToString());
    }

    static TermbaseLookup2()
    {
        // Built once and compiled, since it runs for every character of every segment.
        cjkRegex = new Regex("[\\p{IsCJKUnifiedIdeographs}\\p{IsCJKCompatibilityIdeographs}]", RegexOptions.Compiled);
    }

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
        /// Ordinal equality of the entry's text with the search result's text.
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

    /// <summary>
    /// Instance is the one object whose methods back the lazily cached delegates IsEnabledTermbase
    /// and IsStatusField.
    /// </summary>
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
            // Field names are compared with "Status" ignoring case, using invariant culture rules.
            return string.Compare(field.Name, "Status", StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }

    private sealed class LanguageFilter
    {
        public CultureCode language;

        /// <summary>
        /// Matches the entry language's name to the culture name, ignoring case.
        /// </summary>
        internal bool Accepts(EntryLanguage entryLanguage)
        {
            return string.Equals(entryLanguage.Name, language.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
