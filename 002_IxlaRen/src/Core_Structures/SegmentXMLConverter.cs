/*
 * Converts a Segment to an XML-like string and back. ConvertSegment2Xml writes b, i, u, sup and
 * sub elements, kept well nested through a stack. It writes inline tags as inline_tag elements
 * whose form follows each tag's type, structural tags as a self-closing structural_tag element,
 * and the chars '<' and '>' as spec_char elements. With includeTags false it writes plain text
 * with a space for each tag. ConvertXML2Segment parses this back: opening inline tags carry an id
 * into the given list but closing ones do not, so open tags are kept on the static tagStack and
 * getClosingTag picks the matching Close tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace IxlaRen.Core_Structures
{
    public static class SegmentXMLConverter
    {
        /// <summary>
        /// Only these two chars get a spec_char element; each maps to a distinct entity string, so
        /// SingleOrDefault finds at most one entry in either direction.
        /// </summary>
        private static readonly List<System.Tuple<char, string>> SpecCharMapping = new List<System.Tuple<char, string>>
        {
            new System.Tuple<char, string>('<', "&lt;"),
            new System.Tuple<char, string>('>', "&gt;")
        };

        /// <summary>
        /// StructuralTagName keeps its trailing '/' because the parser compares the whole first
        /// token, so only the exact &lt;structural_tag/&gt; form matches it.
        /// </summary>
        private const string
            BoldTagName = "b",
            ItalicTagName = "i",
            UnderlineTagName = "u",
            SupTagName = "sup",
            SubTagName = "sub",
            InlineTagName = "inline_tag",
            StructuralTagName = "structural_tag/",
            SpecCharTagName = "spec_char";



        /// <summary>
        /// Unlike the HTML converter, the formatting calls here pass false for an inline tag char.
        /// Any open formatting is therefore closed before the tag and reopened by the next char
        /// that has it. Example: bold a, an inline tag, then bold b gives
        /// &lt;b&gt;a&lt;/b&gt;&lt;inline_tag id="0"/&gt;&lt;b&gt;b&lt;/b&gt;.
        /// </summary>
        public static string ConvertSegment2Xml(Segment segment, bool includeTags)
        {
            var sb = new StringBuilder();
            int inlineTagIndex = 0;
            var activeFormattings = new Stack<string>(5); // Max number of formattings = 5

            var formattingsToBeRestored = new List<string>(4); // Max number of nested formattings = 4
            for (int i = 0; i < segment.Length; i++)
            {
                FormattedChar ch = segment[new CharIndex(i)];
                formattingsToBeRestored.Clear();


                // All closings run before the reopenings and openings; with includeTags false
                // these helpers write nothing.
                handleFormattingClosing(includeTags, sb, BoldTagName, !ch.IsInlineTag && ch.IsFmtBold, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(includeTags, sb, ItalicTagName, !ch.IsInlineTag && ch.IsFmtItalic, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(includeTags, sb, UnderlineTagName, !ch.IsInlineTag && ch.IsFmtUnderline, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(includeTags, sb, SupTagName, !ch.IsInlineTag && ch.IsFmtSuper, activeFormattings, formattingsToBeRestored);
                handleFormattingClosing(includeTags, sb, SubTagName, !ch.IsInlineTag && ch.IsFmtSub, activeFormattings, formattingsToBeRestored);

                // Popped tags were recorded top first, so the reversed list reopens them in their
                // old nesting order.
                foreach (var formattingToBeRestored in Enumerable.Reverse(formattingsToBeRestored))
                {
                    activeFormattings.Push(formattingToBeRestored);
                    sb.Append("<" + formattingToBeRestored + ">");
                }

                handleFormattingOpening(includeTags, sb, BoldTagName, !ch.IsInlineTag && ch.IsFmtBold, activeFormattings);
                handleFormattingOpening(includeTags, sb, ItalicTagName, !ch.IsInlineTag && ch.IsFmtItalic, activeFormattings);
                handleFormattingOpening(includeTags, sb, UnderlineTagName, !ch.IsInlineTag && ch.IsFmtUnderline, activeFormattings);
                handleFormattingOpening(includeTags, sb, SupTagName, !ch.IsInlineTag && ch.IsFmtSuper, activeFormattings);
                handleFormattingOpening(includeTags, sb, SubTagName, !ch.IsInlineTag && ch.IsFmtSub, activeFormattings);

                // inlineTagIndex counts inline tag chars in order and indexes segment.ITags, so
                // the nth inline tag char is paired with ITags[n]; the count advances even when
                // includeTags is false.
                if (ch.IsInlineTag)
                {
                    // Open tags get an id, while a Close tag is written with no id, which is why
                    // ConvertXML2Segment must find it again by name; any other type becomes a
                    // self-closing element with an id.
                    if (segment.ITags[inlineTagIndex].TagType == InlineTagTypes.Open)
                    {
                        sb.Append(includeTags
                            ? string.Format("<{0} id=\"{1}\">", InlineTagName, inlineTagIndex)
                            : " ");
                    }
                    else if (segment.ITags[inlineTagIndex].TagType == InlineTagTypes.Close)
                    {
                        sb.Append(includeTags ? "</" + InlineTagName + ">" : " ");
                    }
                    else
                    {
                        sb.Append(includeTags
                            ? string.Format("<{0} id=\"{1}\"/>", InlineTagName, inlineTagIndex)
                            : " ");
                    }

                    inlineTagIndex++;
                    continue;
                }

                if (ch.IsStructuralTag)
                {
                    // Structural tags carry no id; the constant already holds the slash, making
                    // the element self-closing.
                    sb.Append(includeTags
                        ? "<" + StructuralTagName + ">"
                        : " ");
                    continue;
                }

                // Matching chars become a spec_char element only with includeTags; otherwise they,
                // like every other char, are written unchanged.
                var specCharTag = SpecCharMapping.SingleOrDefault(m => m.Item1 == ch.CharValue);
                if (specCharTag != null && includeTags)
                {
                    sb.Append("<" + SpecCharTagName + " val=\"" + specCharTag.Item2 + "\"/>");
                }
                else
                {
                    sb.Append(ch.CharValue.ToString());
                }
            }

            // Closes the formatting still open after the last char.
            handleFormattingClosing(includeTags, sb, BoldTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(includeTags, sb, ItalicTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(includeTags, sb, UnderlineTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(includeTags, sb, SupTagName, false, activeFormattings, formattingsToBeRestored);
            handleFormattingClosing(includeTags, sb, SubTagName, false, activeFormattings, formattingsToBeRestored);

            return sb.ToString();
        }

        //We find the next inline tag that closes the one in the tagStack
        private static InlineTag getClosingTag(int lastPos, IList<InlineTag> iTags)
        {
            // If no open tag is pending, this takes the next Close tag at or after lastPos.
            // Otherwise it pops the latest open tag and takes the next Close tag with the same Name
            // at or after lastPos. Either way lastTagPosition moves past the tag taken, so no Close
            // tag is used twice. Null means the caller adds nothing.
            if (tagStack.Count == 0)
            {
                for (int i = lastPos; i < iTags.Count; i++)
                {
                    if (iTags[i].TagType == InlineTagTypes.Close)
                    {
                        lastTagPosition = i + 1;
                        return iTags[i];
                    }
                }

                return null;
            }

            // Example: with tags [0: Open named x, 1: Close named x] and input <inline_tag
            // id="0">a</inline_tag>, the open tag is pushed with lastTagPosition 0. Here it is
            // popped, the scan skips index 0 because it is Open, returns tags[1], and
            // lastTagPosition becomes 2.
            var openTag = tagStack.Pop();

            for (int i = lastPos; i < iTags.Count; i++)
            {
                if (iTags[i].Name == openTag.Name && iTags[i].TagType == InlineTagTypes.Close)
                {
                    lastTagPosition = i + 1;
                    return iTags[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns at once when tags are off or the char still has the format. Otherwise it closes
        /// tags down to formatTag and records the others popped, so the caller can reopen them.
        /// </summary>
        private static void handleFormattingClosing(bool includeTags, StringBuilder sb, string formatTag, bool currentlyFormatted, Stack<string> activeFormattings, List<string> formattingsToBeRestored)
        {
            if (!includeTags || currentlyFormatted)
            {
                return;
            }

            // A format that is itself off must not be reopened, even if an earlier call in this
            // pass closed and recorded it.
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
        /// Pushes and writes an opening tag only when tags are on, the char has the format and that
        /// format is not open yet.
        /// </summary>
        private static void handleFormattingOpening(bool includeTags, StringBuilder sb, string formatTag, bool currentlyFormatted, Stack<string> activeFormattings)
        {
            if (includeTags && currentlyFormatted && !activeFormattings.Contains(formatTag))
            {
                activeFormattings.Push(formatTag);
                sb.Append("<" + formatTag + ">");
            }
        }

        /// <summary>
        /// Shared by every call of ConvertXML2Segment and by getClosingTag; holds the opened inline
        /// tags that still await their closing element.
        /// </summary>
        static Stack<InlineTag> tagStack = new Stack<InlineTag>();
        /// <summary>
        /// Index in the tags list where getClosingTag starts its search.
        /// </summary>
        static int lastTagPosition = 0;
        public static Segment ConvertXML2Segment(string xml, IList<InlineTag> tags)
        {
            // Both are reset so that state left by an earlier parse does not steer this one.
            lastTagPosition = 0;
            tagStack.Clear();

            var sb = new SegmentBuilder();
            var buffer = new StringBuilder();

            bool isFormattedBold = false,
                isFormattedItalic = false,
                isFormattedUnderline = false,
                isFormattedSuper = false,
                isFormattedSub = false;

            for (int i = 0; i < xml.Length; i++)
            {
                char ch = xml[i];

                // Text is flushed before each tag so it gets the formatting in force before the
                // tag changes it.
                if (ch == '<')
                {
                    sb.AppendString(  //Appends the characters up this point
                        WebUtility.HtmlDecode(buffer.ToString()),
                        isFormattedBold,
                        isFormattedItalic,
                        isFormattedUnderline,
                        isFormattedSuper,
                        isFormattedSub);

                    buffer.Clear();

                    // Tag open
                    int nameStart = i + 1;
                    int nameEnd = xml.IndexOf('>', nameStart);
                    if (nameEnd == -1)
                    {
                        //means the translator has used a "<" symbol that should not be in the translation
                        //we re-add the "<" into the buffer to be added on the next iteration
                        buffer.Append(ch);
                        continue;
                    }

                    var tagContents = xml.Substring(i + 1, nameEnd - nameStart);
                    // A leading '/' marks a closing element and is stripped, so both forms share
                    // one switch case.
                    bool tagOpen = tagContents[0] != '/';
                    if (!tagOpen)
                    {
                        tagContents = tagContents.Substring(1);
                    }

                    // Token 0 is the element name and token 1 the single attribute, for example
                    // id="3".
                    var tagContentTokens = tagContents.Split(' ');
                    var tagName = tagContentTokens[0];
                    // This is 2 when the tag contents end in '/', meaning a self-closing element,
                    // so attribute parsing drops both the closing quote and the slash; otherwise 1
                    // drops just the quote.
                    int trailingCharCount = tagContents[tagContents.Length - 1] != '/' ? 1 : 2;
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

                        case InlineTagName:
                            const string idAttributeName = "id",
                                tagIdAttributeStart = idAttributeName + "=\"";

                            if (tagOpen) //opening inline tags
                            {
                                var tagAttributes = tagContentTokens[1];
                                // Example: id="3" has 6 chars, so the value starts at 4 with
                                // length 6 - 5 = 1. id="3"/ has 7 chars and trailing count 2, so
                                // it gives 3 as well.
                                if (tagAttributes.StartsWith(tagIdAttributeStart))
                                {
                                    // Is inline tag
                                    var tagIndex = int.Parse(tagAttributes.Substring(tagIdAttributeStart.Length, tagContentTokens[1].Length - (tagIdAttributeStart.Length + trailingCharCount)));

                                    sb.AppendInlineTag(tags[tagIndex]);

                                    // The search for this tag's closing element starts at the open
                                    // tag's own index.
                                    lastTagPosition = tagIndex;

                                    // Only an element that is not self-closing awaits a closing
                                    // element, so only such an element is pushed.
                                    if (trailingCharCount == 1)
                                    {
                                        tagStack.Push(tags[tagIndex]);
                                    }
                                }
                            }
                            else                //closing inline tags
                            {
                                // Closing elements carry no id, so the Close tag is chosen from
                                // the list; if none is found, nothing is appended.
                                var tag = getClosingTag(lastTagPosition, tags);
                                if (tag != null)
                                    sb.AppendInlineTag(tag);
                            }

                            break;

                        // Matches only the exact token structural_tag/ with no space before the
                        // slash.
                        case StructuralTagName:
                            sb.AppendStructuralTag();
                            break;

                        case SpecCharTagName:
                            const string specCharTagAttributeName = "val",
                                specCharTagAttributeValueStart = specCharTagAttributeName + "=\"";
                            var specCharTagAttribute = tagContentTokens[1];

                            if (specCharTagAttribute.StartsWith(specCharTagAttributeValueStart))
                            {
                                // Example: val="&lt;"/ has 11 chars and trailing count 2, so the
                                // value starts at 5 with length 11 - 7 = 4, giving &lt;, which
                                // maps back to '<'.
                                var specCharTagAttributeValue = specCharTagAttribute.Substring(
                                    specCharTagAttributeValueStart.Length,
                                    tagContentTokens[1].Length - (specCharTagAttributeValueStart.Length + trailingCharCount));
                                var specChar = SpecCharMapping.SingleOrDefault(m => m.Item2 == specCharTagAttributeValue);
                                if (specChar == null)
                                {
                                    // A value outside the mapping stops the conversion.
                                    throw new System.Exception("Unexpected special character.");
                                }

                                sb.AppendChar(specChar.Item1);
                            }
                            break;

                        default:
                            // Any element name other than the ones above stops the conversion.
                            throw new System.Exception("Invalid xml tag found.");
                    }
                    // Jumps to the '>', and the loop's increment then moves past it.
                    i = nameEnd;
                    continue;
                }

                buffer.Append(ch);
            }
            // Flushes the text after the last tag, decoded and with the final flags.
            sb.AppendString(
                WebUtility.HtmlDecode(buffer.ToString()),
                isFormattedBold,
                isFormattedItalic,
                isFormattedUnderline,
                isFormattedSuper,
                isFormattedSub);

            return sb.ToSegment();
        }
    }
}
