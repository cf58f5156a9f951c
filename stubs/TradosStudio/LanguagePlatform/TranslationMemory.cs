// Stand-in for the Trados Studio SDK assemblies Sdl.LanguagePlatform.TranslationMemory and
// Sdl.LanguagePlatform.TranslationMemoryApi: a file-based translation memory kept in a file of its own plain
// XML form, searched with a word-based fuzzy match rate:
//   <TranslationMemory description=".." source="en-US" target="de-DE" fuzzyIndexes=".." recognizers="..">
//     <tu id="1"><source>Click <tag type="Start" id="1" anchor="1"/>Save<tag type="End" id="1" anchor="1"/></source><target>..</target></tu>
//   </TranslationMemory>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Sdl.LanguagePlatform.Core;
using Sdl.LanguagePlatform.Core.Tokenization;
using Sdl.LanguagePlatform.TranslationMemory;

namespace Sdl.LanguagePlatform.TranslationMemory
{
    [Flags]
    public enum FuzzyIndexes
    {
        SourceWordBased = 1,
        TargetWordBased = 4
    }

    public class TranslationUnit
    {
        public TranslationUnit()
        {
        }

        public TranslationUnit(Segment sourceSegment, Segment targetSegment)
        {
            SourceSegment = sourceSegment;
            TargetSegment = targetSegment;
        }

        /// <summary>Given by the translation memory when the unit is added; 0 before.</summary>
        public int Id { get; set; }
        public Segment SourceSegment { get; set; } = new Segment();
        public Segment TargetSegment { get; set; } = new Segment();
        public DateTime ChangeDate { get; set; }
    }

    public class SearchSettings
    {
        /// <summary>Matches below this rate (percent) are not returned.</summary>
        public int MinScore { get; set; } = 70;
        public int MaxResults { get; set; } = 5;
    }

    public class SearchResult
    {
        public SearchResult(TranslationUnit translationUnit, int matchPercent)
        {
            TranslationUnit = translationUnit;
            MatchPercent = matchPercent;
        }

        public TranslationUnit TranslationUnit { get; }

        /// <summary>100 for the same text and tags, 99 when only tags, case or spacing differ, less for fuzzy matches.</summary>
        public int MatchPercent { get; }
    }

    /// <summary>Search results, best match first.</summary>
    public class SearchResults : List<SearchResult>
    {
        public SearchResult BestMatch => Count > 0 ? this[0] : null;
    }

    /// <summary>Match rate of two texts from the edit distance of their words.</summary>
    internal static class FuzzyMatcher
    {
        private static readonly Regex WordPattern = new Regex(@"[\p{IsCJKUnifiedIdeographs}\p{IsCJKCompatibilityIdeographs}\p{IsHiragana}\p{IsKatakana}]|[\w]+|[^\s\w]", RegexOptions.Compiled);

        public static string[] Tokenize(string text) => WordPattern.Matches(text).Cast<Match>().Select(m => m.Value).ToArray();

        public static int Score(string query, string candidate)
        {
            var a = Tokenize(query);
            var b = Tokenize(candidate);
            if (a.Length == 0 || b.Length == 0)
                return a.Length == b.Length ? 100 : 0;
            if (a.Length == b.Length && a.Zip(b, (x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase)).All(same => same))
                return query == candidate ? 100 : 99;
            var distance = new double[a.Length + 1, b.Length + 1];
            for (int i = 0; i <= a.Length; i++) distance[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) distance[0, j] = j;
            for (int i = 1; i <= a.Length; i++)
                for (int j = 1; j <= b.Length; j++)
                {
                    double substitution = string.Equals(a[i - 1], b[j - 1], StringComparison.OrdinalIgnoreCase) ? 0 : 1;
                    distance[i, j] = Math.Min(Math.Min(distance[i - 1, j] + 1, distance[i, j - 1] + 1), distance[i - 1, j - 1] + substitution);
                }
            double d = distance[a.Length, b.Length];
            return Math.Min(98, (int)Math.Round(100 * (1 - d / Math.Max(a.Length, b.Length))));
        }
    }
}

namespace Sdl.LanguagePlatform.TranslationMemoryApi
{
    public interface ITranslationProvider
    {
        string Name { get; }
        Uri Uri { get; }
    }

    /// <summary>A translation provider for one language pair, which can be searched.</summary>
    public interface ITranslationProviderLanguageDirection
    {
        ITranslationProvider TranslationProvider { get; }
        CultureInfo SourceLanguage { get; }
        CultureInfo TargetLanguage { get; }
        SearchResults SearchSegment(SearchSettings settings, Segment segment);
        SearchResults SearchText(SearchSettings settings, string text);
    }

    /// <summary>A translation memory's language pair: searchable, and its units can be added and updated (written at once).</summary>
    public interface ITranslationMemoryLanguageDirection : ITranslationProviderLanguageDirection
    {
        /// <summary>Adds the unit and returns its id; a unit with the same source and target is not added twice.</summary>
        int AddTranslationUnit(TranslationUnit translationUnit);

        /// <summary>Replaces the stored unit with the unit's Id; false when there is none.</summary>
        bool UpdateTranslationUnit(TranslationUnit translationUnit);

        TranslationUnit[] GetTranslationUnits();
    }

    public class FileBasedTranslationMemory : ITranslationProvider, ITranslationMemoryLanguageDirection
    {
        private readonly List<TranslationUnit> units = new List<TranslationUnit>();

        /// <summary>Creates a new, empty translation memory at the path; Save writes it.</summary>
        public FileBasedTranslationMemory(string tmPath, string description, CultureInfo sourceLanguage, CultureInfo targetLanguage, FuzzyIndexes indexes, BuiltinRecognizers recognizers)
        {
            FilePath = Path.GetFullPath(tmPath);
            Description = description;
            SourceLanguage = sourceLanguage;
            TargetLanguage = targetLanguage;
            FuzzyIndexes = indexes;
            Recognizers = recognizers;
        }

        /// <summary>Opens the translation memory kept in the file.</summary>
        public FileBasedTranslationMemory(string tmPath)
        {
            FilePath = Path.GetFullPath(tmPath);
            // Reads only this stub's own XML form, unlike Trados Studio, whose .sdltm file is an
            // SQLite database; a real .sdltm given here makes XDocument.Load throw an XmlException
            // rather than open the memory.
            var root = XDocument.Load(FilePath, LoadOptions.PreserveWhitespace).Root;
            Description = (string)root.Attribute("description");
            SourceLanguage = CultureInfo.GetCultureInfo((string)root.Attribute("source"));
            TargetLanguage = CultureInfo.GetCultureInfo((string)root.Attribute("target"));
            FuzzyIndexes = (FuzzyIndexes)Enum.Parse(typeof(FuzzyIndexes), (string)root.Attribute("fuzzyIndexes"));
            Recognizers = (BuiltinRecognizers)Enum.Parse(typeof(BuiltinRecognizers), (string)root.Attribute("recognizers"));
            foreach (var element in root.Elements("tu"))
                units.Add(new TranslationUnit(ReadSegment(element.Element("source"), SourceLanguage), ReadSegment(element.Element("target"), TargetLanguage))
                {
                    Id = (int)element.Attribute("id"),
                    ChangeDate = (DateTime?)element.Attribute("changed") ?? default(DateTime)
                });
        }

        public string FilePath { get; }
        public string Name => Path.GetFileNameWithoutExtension(FilePath);
        public Uri Uri => new Uri(FilePath);
        public string Description { get; set; }
        public CultureInfo SourceLanguage { get; }
        public CultureInfo TargetLanguage { get; }
        public FuzzyIndexes FuzzyIndexes { get; }
        public BuiltinRecognizers Recognizers { get; }

        /// <summary>The memory's one language direction (the memory itself).</summary>
        public ITranslationMemoryLanguageDirection LanguageDirection => this;

        public ITranslationProvider TranslationProvider => this;

        public void Save()
        {
            var root = new XElement("TranslationMemory",
                new XAttribute("description", Description ?? string.Empty),
                new XAttribute("source", SourceLanguage.Name),
                new XAttribute("target", TargetLanguage.Name),
                new XAttribute("fuzzyIndexes", FuzzyIndexes),
                new XAttribute("recognizers", Recognizers),
                units.Select(unit => new XElement("tu", new XAttribute("id", unit.Id), new XAttribute("changed", unit.ChangeDate),
                    WriteSegment("source", unit.SourceSegment), WriteSegment("target", unit.TargetSegment))));
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Rewrites the whole file in the stub's XML form on every call, so a memory saved here
            // cannot be opened by Trados Studio, which expects an SQLite database in an .sdltm
            // file.
            new XDocument(root).Save(FilePath, SaveOptions.DisableFormatting);
        }

        public int AddTranslationUnit(TranslationUnit translationUnit)
        {
            var same = units.FirstOrDefault(unit => unit.SourceSegment.ToString() == translationUnit.SourceSegment.ToString() && unit.TargetSegment.ToString() == translationUnit.TargetSegment.ToString());
            if (same != null)
                return translationUnit.Id = same.Id;
            translationUnit.Id = units.Count == 0 ? 1 : units.Max(unit => unit.Id) + 1;
            translationUnit.ChangeDate = DateTime.UtcNow;
            units.Add(Copy(translationUnit));
            Save();
            return translationUnit.Id;
        }

        public bool UpdateTranslationUnit(TranslationUnit translationUnit)
        {
            int index = units.FindIndex(unit => unit.Id == translationUnit.Id);
            if (index < 0)
                return false;
            translationUnit.ChangeDate = DateTime.UtcNow;
            units[index] = Copy(translationUnit);
            Save();
            return true;
        }

        /// <summary>Copies of the stored units; a change reaches the memory through UpdateTranslationUnit.</summary>
        public TranslationUnit[] GetTranslationUnits() => units.Select(Copy).ToArray();

        private static TranslationUnit Copy(TranslationUnit unit) =>
            new TranslationUnit(unit.SourceSegment.Duplicate(), unit.TargetSegment.Duplicate()) { Id = unit.Id, ChangeDate = unit.ChangeDate };

        public SearchResults SearchText(SearchSettings settings, string text) => SearchSegment(settings, new Segment(SourceLanguage) { Elements = { new Text(text) } });

        /// <summary>Units whose source matches the segment at MinScore or more, best first (newer first among equals).</summary>
        public SearchResults SearchSegment(SearchSettings settings, Segment segment)
        {
            string query = segment.ToString();
            var results = new SearchResults();
            results.AddRange(units
                .Select(unit => new SearchResult(unit, Score(segment, query, unit.SourceSegment)))
                .Where(result => result.MatchPercent >= settings.MinScore)
                .OrderByDescending(result => result.MatchPercent).ThenByDescending(result => result.TranslationUnit.ChangeDate)
                .Take(settings.MaxResults)
                .Select(result => new SearchResult(Copy(result.TranslationUnit), result.MatchPercent)));
            return results;
        }

        private static int Score(Segment segment, string query, Segment candidate)
        {
            int score = FuzzyMatcher.Score(segment.ToPlain(), candidate.ToPlain());
            return score == 100 && query != candidate.ToString() ? 99 : score;
        }

        private static XElement WriteSegment(string name, Segment segment) =>
            new XElement(name, segment.Elements.Select(element => element is Tag tag
                ? (XNode)new XElement("tag", new XAttribute("type", tag.Type), new XAttribute("id", tag.TagID ?? string.Empty), new XAttribute("anchor", tag.Anchor),
                    tag.TextEquivalent == null ? null : new XAttribute("text", tag.TextEquivalent))
                : new XText(((Text)element).Value)));

        private static Segment ReadSegment(XElement element, CultureInfo culture)
        {
            var segment = new Segment(culture);
            foreach (var node in element?.Nodes() ?? Enumerable.Empty<XNode>())
            {
                if (node is XText text)
                    segment.Add(text.Value);
                else if (node is XElement tag)
                    segment.Add(new Tag((TagType)Enum.Parse(typeof(TagType), (string)tag.Attribute("type")), (string)tag.Attribute("id"), (int)tag.Attribute("anchor")) { TextEquivalent = (string)tag.Attribute("text") });
            }
            return segment;
        }
    }
}
