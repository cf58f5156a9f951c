// Stand-in for the LANVELIO AI web service: its handling of the pairs the plug-in sends (user terms,
// glossary files, few-shot and modification examples). Each pair is one line "left => right" (or
// "left<TAB>right", or "left,right" in a .csv file); applying them puts each left side's right side
// in its place, longest left side first, ignoring letter case, whole words only for word-separated
// scripts, and never inside tags (<...>) or placeholders ({n}), which are kept as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AiService
{
    internal sealed class TermPairs
    {
        private const string CjkRange = "\u3040-\u30FF\u3400-\u9FFF\uAC00-\uD7AF\uF900-\uFAFF";

        private static readonly Regex MarkupPattern = new Regex(@"<[^<>]*>|\{\d+\}", RegexOptions.Compiled);

        private static readonly Regex CjkCharacter = new Regex("[" + CjkRange + "]", RegexOptions.Compiled);

        /// <summary>
        /// A word: one CJK character, or a run of other letters and digits.
        /// </summary>
        private static readonly Regex WordPattern = new Regex("[" + CjkRange + @"]|[\p{L}\p{N}-[" + CjkRange + "]]+", RegexOptions.Compiled);

        private readonly List<TermPair> pairs = new List<TermPair>();

        private readonly Dictionary<string, TermPair> pairByLeft = new Dictionary<string, TermPair>(StringComparer.OrdinalIgnoreCase);

        private Regex pattern;

        private sealed class TermPair
        {
            public string Left;
            public string Right;
            public bool IsGlossary;
            public bool Used;
        }

        /// <summary>
        /// Adds the pairs of one text; a line without a separator, or with an empty side, is no pair.
        /// The first pair of a left side wins. Glossary pairs are the ones GlossaryUsed reports.
        /// </summary>
        public void Add(string text, bool isGlossary, bool commaSeparated = false)
        {
            foreach (string line in (text ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string separator = line.Contains("=>") ? "=>" : line.Contains("\t") ? "\t" : commaSeparated && line.Contains(",") ? "," : null;
                if (separator == null)
                    continue;
                int at = line.IndexOf(separator, StringComparison.Ordinal);
                var pair = new TermPair { Left = line.Substring(0, at).Trim(), Right = line.Substring(at + separator.Length).Trim(), IsGlossary = isGlossary };
                if (pair.Left.Length == 0 || pair.Right.Length == 0 || pairByLeft.ContainsKey(pair.Left))
                    continue;
                pairs.Add(pair);
                pairByLeft.Add(pair.Left, pair);
                pattern = null;
            }
        }

        public string Apply(string text)
        {
            if (pairs.Count == 0 || string.IsNullOrEmpty(text))
                return text;
            pattern = pattern ?? BuildPattern();
            var result = new StringBuilder();
            int position = 0;
            foreach (Match markup in MarkupPattern.Matches(text))
            {
                result.Append(ReplaceTerms(text.Substring(position, markup.Index - position))).Append(markup.Value);
                position = markup.Index + markup.Length;
            }
            return result.Append(ReplaceTerms(text.Substring(position))).ToString();
        }

        /// <summary>
        /// The glossary pairs that Apply has used, as "left => right", in the order they were given.
        /// </summary>
        public List<string> GlossaryUsed()
        {
            return pairs.Where(pair => pair.IsGlossary && pair.Used).Select(pair => pair.Left + " => " + pair.Right).ToList();
        }

        public static int CountWords(string text)
        {
            return WordPattern.Matches(MarkupPattern.Replace(text ?? string.Empty, " ")).Count;
        }

        private string ReplaceTerms(string plainText)
        {
            return pattern.Replace(plainText, match =>
            {
                if (!pairByLeft.TryGetValue(match.Value, out TermPair pair))
                    return match.Value;
                pair.Used = true;
                return pair.Right;
            });
        }

        private Regex BuildPattern()
        {
            IEnumerable<string> alternatives = pairs.OrderByDescending(pair => pair.Left.Length)
                .Select(pair => WordBoundary(pair.Left[0], @"(?<![\p{L}\p{N}])") + Regex.Escape(pair.Left) + WordBoundary(pair.Left[pair.Left.Length - 1], @"(?![\p{L}\p{N}])"));
            return new Regex(string.Join("|", alternatives), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private static string WordBoundary(char edge, string assertion)
        {
            return char.IsLetterOrDigit(edge) && !CjkCharacter.IsMatch(edge.ToString()) ? assertion : string.Empty;
        }
    }
}
