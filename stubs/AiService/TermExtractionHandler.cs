// Stand-in for the LANVELIO AI web service: the term extraction that QaTermExtractor asks for through
// ExtractTermsWithAIAsync(sourceText, domains, bilingual). The model is not rebuilt: the terms are
// found in the text sent.
//
// POST {service url}extractterms    header X-Api-Key: <API key>   (missing or empty: 401, plain text)
// body: {"SourceText": "...", "Domains": "...", "Bilingual": false}
//   SourceText as QaTermExtractor builds it: the target texts joined by "\n---\n", or, when Bilingual,
//   "[i] Source: ...\n    Target: ...\n\n" blocks, of which only the Target lines are read
//   (QaTermExtractor wants the target terminology). Domains is not read.
// answer 200: {"ExtractedTermList": [{"Term": t, "ExtractedText": t, "Translation": null, "Origin": 2}, ...]}
//   (ExtractedTerm; Origin 2 = TermOrigin.AIExtractor; the request carries no translations).
// The terms, once each (letter case ignored) in the order first met: runs of two or more capitalized
// words ("Trados Studio"; a run of three or more at the start of a sentence loses its first word, so
// "Open Trados Studio" gives "Trados Studio"), capital-letter abbreviations ("API"), and phrases of
// up to 40 characters in quotation or title marks (“...”, „...“, 「...」, 《...》, «...»).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AiService
{
    internal static class TermExtractionHandler
    {
        private static readonly Regex TargetLine = new Regex(@"^\s*Target:[ \t]?(.*)$", RegexOptions.Multiline | RegexOptions.Compiled);

        private static readonly Regex TermPattern = new Regex(
            @"(?<![\p{L}\p{N}])\p{Lu}[\p{L}\p{N}]*(?:[ -]\p{Lu}[\p{L}\p{N}]*)+|(?<![\p{L}\p{N}])\p{Lu}{2,}[\p{Lu}\p{N}]*(?![\p{L}\p{N}])|[“„「《«](?<quoted>[^”“」》»\r\n]{1,40})[”“」》»]",
            RegexOptions.Compiled);

        public static ExtractTermsResult Process(ExtractTermsRequest request)
        {
            IEnumerable<string> texts = request.Bilingual
                ? TargetLine.Matches(request.SourceText ?? string.Empty).Cast<Match>().Select(line => line.Groups[1].Value)
                : new[] { request.SourceText ?? string.Empty };
            var result = new ExtractTermsResult();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string text in texts)
            {
                foreach (Match match in TermPattern.Matches(text))
                {
                    string term = (match.Groups["quoted"].Success ? match.Groups["quoted"].Value : match.Value).Trim();
                    string[] words = term.Split(' ');
                    if (!match.Groups["quoted"].Success && words.Length > 2 && StartsSentence(text, match.Index))
                        term = string.Join(" ", words.Skip(1));
                    if (term.Length > 0 && seen.Add(term))
                        result.ExtractedTermList.Add(new ExtractedTermItem { Term = term, ExtractedText = term });
                }
            }
            return result;
        }

        private static bool StartsSentence(string text, int index)
        {
            int before = index - 1;
            while (before >= 0 && text[before] != '\n' && char.IsWhiteSpace(text[before]))
                before--;
            return before < 0 || ".!?:。！？\n".IndexOf(text[before]) >= 0;
        }
    }
}
