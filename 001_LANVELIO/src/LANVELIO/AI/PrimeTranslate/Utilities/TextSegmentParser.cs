using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LANVELIO.AI.PrimeTranslate.Utilities
{
    /// <summary>
    /// Splits a marked-up text into its text and tag pieces, in order. The text comes wrapped in one
    /// outer element (&lt;root&gt;...&lt;/root&gt;), whose own tags are not pieces.
    /// </summary>
    internal static class TextSegmentParser
    {
        private static readonly Regex MarkupPattern = new Regex("<(/?)[^<>/\\s]+[^<>]*?(/?)>", RegexOptions.Compiled);

        public static IEnumerable<TextSegment> ParseText(this string text)
        {
            var segments = new List<TextSegment>();
            int position = 0;
            foreach (Match match in MarkupPattern.Matches(text))
            {
                segments.Add(new TextSegment(TagType.Text, text.Substring(position, match.Index - position)));
                TagType type = match.Groups[1].Length > 0 ? TagType.CloseTag : match.Groups[2].Length > 0 ? TagType.SelfClosingTag : TagType.OpenTag;
                segments.Add(new TextSegment(type, match.Value));
                position = match.Index + match.Length;
            }
            segments.Add(new TextSegment(TagType.Text, text.Substring(position)));
            // The outer element: its opening tag comes first and its closing tag last.
            if (segments.Count >= 5 && segments[1].Type == TagType.OpenTag && segments[segments.Count - 2].Type == TagType.CloseTag)
            {
                segments.RemoveAt(segments.Count - 2);
                segments.RemoveAt(1);
            }
            return segments;
        }
    }
}
