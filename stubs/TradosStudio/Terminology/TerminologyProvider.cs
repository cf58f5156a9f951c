// Stand-in for the Trados Studio SDK assembly Sdl.Terminology.TerminologyProvider.Core: a terminology provider
// that searches a termbase file of the project. The stand-in's termbase file is plain XML of its own:
//   <Termbase name="Sample terms">
//     <Entry id="1">
//       <Term language="en-US">Save</Term>
//       <Term language="de-DE" status="Preferred">Speichern</Term> <Term language="de-DE" status="Forbidden">Sichern</Term>
//     </Entry>
//   </Termbase>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Sdl.Terminology.TerminologyProvider.Core
{
    public interface ILanguage
    {
        /// <summary>The language's code in the termbase, for example "de-DE".</summary>
        string Name { get; }
        CultureInfo Locale { get; }
    }

    public class TerminologyLanguage : ILanguage
    {
        public TerminologyLanguage(string name)
        {
            Name = name;
            Locale = CultureInfo.GetCultureInfo(name);
        }

        public string Name { get; }
        public CultureInfo Locale { get; }
    }

    public class EntryField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class EntryTerm
    {
        public string Value { get; set; }
        public IList<EntryField> Fields { get; } = new List<EntryField>();
    }

    public interface IEntryLanguage
    {
        string Name { get; }
        CultureInfo Locale { get; }
        IList<EntryTerm> Terms { get; }
    }

    /// <summary>The terms of an entry in one language.</summary>
    public class EntryLanguage : IEntryLanguage
    {
        public string Name { get; set; }
        public CultureInfo Locale { get; set; }
        public IList<EntryTerm> Terms { get; } = new List<EntryTerm>();
    }

    public class Entry
    {
        public int Id { get; set; }
        public IList<EntryLanguage> Languages { get; } = new List<EntryLanguage>();
    }

    public enum SearchMode
    {
        /// <summary>Terms equal to the text (ignoring case and spacing).</summary>
        Normal
    }

    public class SearchResult
    {
        /// <summary>The id of the entry the term belongs to.</summary>
        public int Id { get; set; }
        public string Text { get; set; }
        public int Score { get; set; }
        public ILanguage Language { get; set; }
    }

    public interface ITerminologyProvider
    {
        string Name { get; }
        Uri Uri { get; }
        IList<ILanguage> GetLanguages();

        /// <summary>Looks the text up in the source language's terms; targetRequired keeps only entries with a term in the destination language.</summary>
        IList<SearchResult> Search(string text, ILanguage source, ILanguage destination, int maxResultsCount, SearchMode mode, bool targetRequired);

        Entry GetEntry(int id);
    }

    public class FileTerminologyProvider : ITerminologyProvider
    {
        private readonly List<Entry> entries = new List<Entry>();
        private readonly List<ILanguage> languages = new List<ILanguage>();

        /// <summary>Opens a termbase file given by path, file URI, or a termbase URI "sdltb.file:///...".</summary>
        public FileTerminologyProvider(Uri uri) : this(ToPath(uri))
        {
        }

        public FileTerminologyProvider(string filePath)
        {
            FilePath = Path.GetFullPath(filePath);
            var root = XDocument.Load(FilePath).Root;
            Name = (string)root.Attribute("name") ?? Path.GetFileNameWithoutExtension(FilePath);
            foreach (var entryElement in root.Elements("Entry"))
            {
                var entry = new Entry { Id = (int?)entryElement.Attribute("id") ?? entries.Count + 1 };
                foreach (var termElement in entryElement.Elements("Term"))
                {
                    string code = (string)termElement.Attribute("language");
                    var language = entry.Languages.FirstOrDefault(l => l.Name == code);
                    if (language == null)
                        entry.Languages.Add(language = new EntryLanguage { Name = code, Locale = CultureInfo.GetCultureInfo(code) });
                    if (!languages.Any(l => l.Name == code))
                        languages.Add(new TerminologyLanguage(code));
                    var term = new EntryTerm { Value = termElement.Value.Trim() };
                    if (termElement.Attribute("status") != null)
                        term.Fields.Add(new EntryField { Name = "Status", Value = (string)termElement.Attribute("status") });
                    language.Terms.Add(term);
                }
                entries.Add(entry);
            }
        }

        private static string ToPath(Uri uri)
        {
            string text = uri.OriginalString;
            if (text.StartsWith("sdltb.", StringComparison.OrdinalIgnoreCase))
                text = text.Substring("sdltb.".Length);
            return Uri.TryCreate(text, UriKind.Absolute, out Uri fileUri) && fileUri.IsFile ? fileUri.LocalPath : text;
        }

        public string FilePath { get; }
        public string Name { get; }
        public Uri Uri => new Uri("sdltb." + new Uri(FilePath).AbsoluteUri);

        public IList<ILanguage> GetLanguages() => languages.ToList();

        public Entry GetEntry(int id) => entries.FirstOrDefault(entry => entry.Id == id);

        /// <summary>
        /// The mode is never read. This stub's SearchMode has only Normal, while the SDK's also has
        /// Fuzzy. A term is returned only when it equals the whole text after lowercasing and
        /// collapsing spaces, and then it scores 100.
        /// </summary>
        public IList<SearchResult> Search(string text, ILanguage source, ILanguage destination, int maxResultsCount, SearchMode mode, bool targetRequired)
        {
            string query = Normalize(text);
            var results = new List<SearchResult>();
            foreach (var entry in entries)
            {
                if (targetRequired && !entry.Languages.Any(l => SameLanguage(l.Name, destination) && l.Terms.Count > 0))
                    continue;
                var best = entry.Languages.Where(l => SameLanguage(l.Name, source))
                    .SelectMany(l => l.Terms)
                    .Select(term => new SearchResult { Id = entry.Id, Text = term.Value, Score = Score(query, Normalize(term.Value)), Language = source })
                    .Where(result => result.Score > 0)
                    .OrderByDescending(result => result.Score).ThenByDescending(result => result.Text.Length)
                    .FirstOrDefault();
                if (best != null)
                    results.Add(best);
            }
            return results.OrderByDescending(r => r.Score).ThenByDescending(r => r.Text.Length).Take(maxResultsCount).ToList();
        }

        private static bool SameLanguage(string code, ILanguage language) =>
            language != null && (string.Equals(code, language.Name, StringComparison.OrdinalIgnoreCase) || (language.Locale != null && string.Equals(code, language.Locale.Name, StringComparison.OrdinalIgnoreCase)));

        private static string Normalize(string text) => Regex.Replace(text ?? string.Empty, @"\s+", " ").Trim().ToLowerInvariant();

        private static int Score(string query, string term) => term.Length > 0 && query == term ? 100 : 0;
    }
}
