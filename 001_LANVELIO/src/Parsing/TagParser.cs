/*
 * Checks a source and target text pair and returns either an empty string or one fixed message
 * string. RestoreTags splits the source into TextSegment items through ParseSegments. It leaves
 * early for text that TextValidator accepts or for a single short text segment. Otherwise it
 * appends the target's segments with a marker inserted and inspects the combined content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LANVELIO.AI.PrimeTranslate.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Validation;

namespace Parsing
{
    internal class TagParser
    {
        private static readonly Regex TagPattern;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RestoreTags(string sourceText, string context, string targetText)
        {
            string message = String.Empty;
            bool checkEdges = true;

            List<TextSegment> source = TagParser.ParseSegments(sourceText);
            // The joined segment contents, not the raw source, are tested, so source that
            // TextValidator accepts gets an empty result.
            if (TextValidator.IsValid(String.Concat(source.Select(s => s.Content).ToList<string>())))
            {
                return message;
            }
            // A single plain-text segment under 10 characters, such as "Save", also gets an empty
            // result.
            if (source.Select(s => s.Content).ToList<string>().Count <= 1
                && source.FirstOrDefault<TextSegment>().Content.Length < 10
                && source.FirstOrDefault<TextSegment>().Type == TagType.Text)
            {
                return message;
            }
            string text = source.Select(s => s.Content).ToList<string>()[0];
            if (text.Length > 7)
            {
                // text2 is the first five characters plus " AB": for a first segment "Hello
                // world", every "Hello" in the target becomes "Hello AB" before its segments join
                // the source list.
                string text2 = "AB0123456789AB AB".Replace("AB0123456789AB", text.Substring(0, 5));
                source.AddRange(from s in TagParser.ParseSegments(targetText)
                                select new TextSegment(s.Type, s.Content.Replace(text.Substring(0, 5), text2)));
                List<string> list = source.Select((TextSegment s) => s.Content).ToList<string>();
                string text3 = String.Concat(list);
                // Case-sensitive test for "AB" anywhere in the combined content; the checks below
                // run on the raw sourceText, and the first one that matches picks the message.
                if (text3.Contains("AB"))
                {
                    if (TextValidator.IsLongUppercase(sourceText))
                    {
                        message = "P8EH3JHRfvTA0Rzg5MV";
                        return message;
                    }
                    if (TextValidator.IsEmailIpOrUrl(sourceText))
                    {
                        message = "JP9R245ct1FJukATP72";
                        return message;
                    }
                    if (TextValidator.IsCodeLike(sourceText))
                    {
                        message = "WE1uZMosnQPqVcH5tq4";
                        return message;
                    }
                    message = "AI服务未能成功识别和解析软件交付物文本中包含的消息体代码/标记，请尝试在SDL界面或在Trados中重新编辑源和目标文本格式。";
                    return message;
                }
                if (list.Count<string>() != source.Count)
                {
                    message = "IAvRvWVsg00RKGu9hMC";
                    return message;
                }
                // When both edge segments are non-text and longer than two characters, no message
                // is returned.
                if (source.First<TextSegment>().Type != TagType.Text && source.Last<TextSegment>().Type != TagType.Text && checkEdges && (source.First<TextSegment>().Content.Length > 2 && source.Last<TextSegment>().Content.Length > 2))
                {
                    return message;
                }
            }
            // Reached when the first segment is 7 characters or shorter, or when no earlier check
            // returned.
            message = "0pobgRWaliF+nQmLGqw";
            return message;
        }
        private static List<TextSegment> ParseSegments(string text)
        {
            string replacement = "${1}";
            text = TagParser.TagPattern.Replace(text, replacement);
            // Only bold pairs with i="1" are rewritten to <Bold> and </Bold>; other i values stay
            // as they are.
            string boldStart = "<bpt i=\"1\" type=\"bold\">";
            string boldEnd = "<ept i=\"1\">";
            if (text.Contains(boldStart))
            {
                text = text.Replace(boldStart, "<Bold>");
            }
            if (text.Contains(boldEnd))
            {
                text = text.Replace(boldEnd, "</Bold>");
            }
            // Wraps the text in a root element before ParseText and drops segments whose Content
            // is empty.
            return new StringBuilder().Append("<root>").Append(text).Append("</root>").ToString().ParseText().Where((TextSegment m) => m.Content.Length > 0).ToList<TextSegment>();
        }
        static TagParser()
        {
            // Matches opening, closing or self-closing tg tags with two dash-separated numbers in
            // any case, such as <tg3-12/> or </TG1-1>.
            TagParser.TagPattern = new Regex("(</?tg\\d+-\\d+/?>)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }
    }
}
