/*
 * Converts a Segment to an HTML string and back. ConvertSegment2Html walks the segment char by
 * char and keeps a stack of the open b, i, u, sup and sub elements. When one formatting ends
 * beneath others, those above it are closed and reopened, so the markup stays well nested; inline
 * and structural tags become span elements holding a placeholder char. ConvertHtml2Segment
 * reverses this: it buffers text up to each '<', decodes it and appends it with the formatting
 * flags then in force, toggles flags on formatting tags, and turns each inline span back into the
 * InlineTag at its index in the given list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace IxlaRen.Core_Structures
{
    public static class SegmentHtmlConverter
    {
        /// <summary>
        /// Element names written by ConvertSegment2Html and matched exactly by the switch in
        /// ConvertHtml2Segment, where any other name throws.
        /// </summary>
        private const string
            BoldTagName = "b",
            ItalicTagName = "i",
            UnderlineTagName = "u",
            SupTagName = "sup",
            SubTagName = "sub",
            MQTagName = "span";

        /// <summary>
        /// Written as the body of every tag span so the element is not empty; ConvertHtml2Segment
        /// drops every occurrence of this char, including any in ordinary text.
        /// </summary>
        private const char TagPlaceholder = '◿';

        public static string ConvertSegment2Html(Segment segment, bool includeTags)
        {
            var sb = new StringBuilder();
            int inlineTagIndex = 0;
            var activeFormattings = new Stack<string>(5); // Max number of formattings = 5

            var formattingsToBeRestored = new List<string>(4); // Max number of nested formattings = 4

            for (int i = 0; i < segment.Length; i++)
            {
                FormattedChar ch = segment[new CharIndex(i)];
                // The list only carries the tags that are closed and reopened for this one char.
                formattingsToBeRestored.Clear();

                // All closings run before any opening, so a format ending here is closed, along
                // with those above it, before new ones start. Example: with b below and i on top,
                // and a char that is italic but not bold, the bold call writes </i></b> and
                // records i; the italic call does nothing.
                handleFormattingClosing(sb, BoldTagName, ch.IsFmtBold, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(sb, ItalicTagName, ch.IsFmtItalic, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(sb, UnderlineTagName, ch.IsFmtUnderline, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(sb, SupTagName, ch.IsFmtSuper, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(sb, SubTagName, ch.IsFmtSub, activeFormattings, formattingsToBeRestored);

                // Tags were recorded top first as they were popped, so reversing reopens them
                // bottom first and rebuilds their old nesting. Continuing the example, <i> is
                // written again, giving <b><i>x</i></b><i>y.
                foreach (var formattingToBeRestored in Enumerable.Reverse(formattingsToBeRestored))
                {
                    activeFormattings.Push(formattingToBeRestored);
                    sb.Append("<" + formattingToBeRestored + ">");
                }

                // A format already on the stack is not opened twice; new ones land on top in the
                // fixed order b, i, u, sup, sub.
                handleFormattingOpening(sb, BoldTagName, ch.IsFmtBold, activeFormattings);
                handleFormattingOpening(sb, ItalicTagName, ch.IsFmtItalic, activeFormattings);
                handleFormattingOpening(sb, UnderlineTagName, ch.IsFmtUnderline, activeFormattings);
                handleFormattingOpening(sb, SupTagName, ch.IsFmtSuper, activeFormattings);
                handleFormattingOpening(sb, SubTagName, ch.IsFmtSub, activeFormattings);

                // Formatting for a tag char was handled above from its own flags. Each inline tag
                // takes the next number from inlineTagIndex, starting at 0, and
                // ConvertHtml2Segment uses that number as an index into its tags list. Without
                // includeTags the tag becomes a single space.
                if (ch.IsInlineTag)
                {
                    sb.Append(includeTags
                        ? string.Format("<{0} data-{1}=\"{2}\">{3}</{0}>", MQTagName, "mqitag", inlineTagIndex++, TagPlaceholder)
                        : " ");
                    continue;
                }
                else if (ch.IsStructuralTag)
                {
                    // Structural tags carry no index and are marked only by an empty data-mqstag
                    // attribute.
                    sb.Append(includeTags
                        ? string.Format("<{0} data-{1}=\"\">{2}</{0}>", MQTagName, "mqstag", TagPlaceholder)
                        : " ");
                    continue;
                }

                // Encoding keeps a literal '<' or '&' in the text from being read as markup on the
                // way back. A half of a surrogate pair is no markup and goes as it is, since encoded
                // alone it would become the replacement char.
                sb.Append(char.IsSurrogate(ch.CharValue) ? ch.CharValue.ToString() : WebUtility.HtmlEncode(ch.CharValue.ToString()));
            }

            // Closes whatever is still open after the last char. Nothing is reopened here because
            // formattingsToBeRestored is only read inside the loop.
            handleFormattingClosing(sb, BoldTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(sb, ItalicTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(sb, UnderlineTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(sb, SupTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(sb, SubTagName, false, activeFormattings, formattingsToBeRestored);

            return sb.ToString();
        }

        /// <summary>
        /// Pushes and writes the opening tag only when the char has the format and that format is
        /// not open yet.
        /// </summary>
        private static void handleFormattingOpening(StringBuilder sb, string formatTag, bool currentlyFormatted, Stack<string> activeFormattings)
        {
            if (currentlyFormatted && !activeFormattings.Contains(formatTag))
            {
                activeFormattings.Push(formatTag);
                sb.Append("<" + formatTag + ">");
            }
        }
        /// <summary>
        /// Does nothing for a format the char still has. Otherwise it pops and closes tags down to
        /// formatTag, recording every other tag popped so the caller can reopen it.
        /// </summary>
        private static void handleFormattingClosing(StringBuilder sb, string formatTag, bool currentlyFormatted, Stack<string> activeFormattings, List<string> formattingsToBeRestored)
        {
            if (currentlyFormatted)
            {
                return;
            }

            // A format that is itself off must not be reopened, even if an earlier call in this
            // pass closed it as a side effect and recorded it.
            formattingsToBeRestored.Remove(formatTag);

            if (!activeFormattings.Contains(formatTag))
            {
                return; // This formatting is not currently present, so there's nothing to close here.
            }

            // Close all active formattings until at least this one (which should be on top) is closed.
            while (true)
            {
                var closedFormatting = activeFormattings.Pop();
                sb.Append("</" + closedFormatting + ">");

                if (closedFormatting != formatTag)
                {
                    formattingsToBeRestored.Add(closedFormatting);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Expects HTML shaped as ConvertSegment2Html writes it: tags whose second space-separated
        /// token is a data-mqitag or data-mqstag attribute, and mqitag indexes that are valid in
        /// tags.
        /// </summary>
        public static Segment ConvertHtml2Segment(string html, IList<InlineTag> tags)
        {
            var sb = new SegmentBuilder();
            var buffer = new StringBuilder();

            bool isFormattedBold = false,
                isFormattedItalic = false,
                isFormattedUnderline = false,
                isFormattedSuper = false,
                isFormattedSub = false;

            for (int i = 0; i < html.Length; i++)
            {
                char ch = html[i];

                if (ch == TagPlaceholder)
                {
                    continue;
                }
                else if (ch == '<')
                {
                    // Text is flushed before each tag so it gets the formatting in force before
                    // the tag changes it; HtmlDecode reverses the encoding applied when the text
                    // was written.
                    sb.AppendString(WebUtility.HtmlDecode(buffer.ToString()), isFormattedBold, isFormattedItalic, isFormattedUnderline, isFormattedSuper, isFormattedSub);
                    buffer.Clear();

                    // Tag open
                    int nameStart = i + 1;
                    int nameEnd = html.IndexOf('>', nameStart);

                    var tagContents = html.Substring(i + 1, nameEnd - nameStart);
                    // A leading '/' marks a closing tag and is stripped, so opening and closing
                    // forms share one switch case.
                    bool tagOpen = tagContents[0] != '/';
                    if (!tagOpen)
                    {
                        tagContents = tagContents.Substring(1);
                    }

                    // Splits on spaces: token 0 is the element name and token 1 the attribute, for
                    // example span and data-mqitag="3".
                    var tagContentTokens = tagContents.Split(' ');
                    var tagName = tagContentTokens[0];

                    // Formatting tags set their flag to open or closed without counting, so nested
                    // repeats of one format all end at the first closing tag.
                    switch (tagName)
                    {
                        case BoldTagName:
                            isFormattedBold = tagOpen;
                            break;
                        case ItalicTagName:
                            isFormattedItalic = tagOpen;
                            break;
                        case UnderlineTagName:
                            isFormattedUnderline = tagOpen;
                            break;
                        case SupTagName:
                            isFormattedSuper = tagOpen;
                            break;
                        case SubTagName:
                            isFormattedSub = tagOpen;
                            break;
                        case MQTagName: // assume inline or structural tag
                            // A closing span changes nothing, because the tag was already appended
                            // at its opening.
                            if (!tagOpen)
                            {
                                // These tags don't really need to have closing tags
                                break;
                            }

                            var tagAttributes = tagContentTokens[1];
                            const string mqInlineAttributeName = "mqitag", mqStructAttributeName = "mqstag";
                            string inlineTagStart = string.Format("data-{0}=\"", mqInlineAttributeName),
                                structTagStart = string.Format("data-{0}", mqStructAttributeName);

                            // Takes the text between the opening and the closing quote. Example:
                            // data-mqitag="12" has 16 chars and the prefix has 13, so the
                            // substring starts at 13 with length 16 - 14 = 2, giving 12.
                            if (tagAttributes.StartsWith(inlineTagStart))
                            {
                                // Is inline tag
                                var tagIndex = int.Parse(tagAttributes.Substring(inlineTagStart.Length, tagContentTokens[1].Length - (inlineTagStart.Length + 1)));
                                sb.AppendInlineTag(tags[tagIndex]);
                            }
                            else if (tagAttributes.StartsWith(structTagStart))
                            {
                                // Is structural tag
                                sb.AppendStructuralTag();
                            }

                            break;

                        default:
                            // Any other element name, such as p or br, stops the conversion.
                            throw new System.Exception("Invalid html tag found.");
                    }
                    // Jumps to the '>', and the loop's increment then moves past it.
                    i = nameEnd;
                    continue;
                }

                buffer.Append(ch);
            }
            // Flushes the text after the last tag, using the final flags.
            sb.AppendString(WebUtility.HtmlDecode(buffer.ToString()), isFormattedBold, isFormattedItalic, isFormattedUnderline, isFormattedSuper, isFormattedSub);

            return sb.ToSegment();
        }
    }
}
