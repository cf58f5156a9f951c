using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Sdl.LanguagePlatform.Core;

namespace SegmentTagging2
{
    /// <summary>
    /// A segment's markup text: its text with each tag as &lt;tgKEY&gt;, &lt;/tgKEY&gt; or &lt;tgKEY/&gt;
    /// (KEY = TagID-Anchor), and such a text parsed back into a segment with the same tags.
    /// </summary>
    internal class SegmentTagger
    {
        public const string MarkupTagName = "tg";

        // A tag of the markup text as the service may give it back: spaces and letter case vary.
        private static readonly Regex LooseTagPattern = new Regex("<\\s*(/?)\\s*" + MarkupTagName + "\\s*([^<>/\\s]+)\\s*(/?)\\s*>", RegexOptions.IgnoreCase);

        private static readonly Regex TagElementPattern = new Regex("^<(/?)" + MarkupTagName + "([^<>/]+)(/?)>$");

        public SegmentTagger(Segment segment, bool keepTags = true)
        {
            this.keepTags = keepTags;
            this.tagItems = new Dictionary<string, TagFormatting.TagMarkupItem>();
            // With a null segment, sourceSegment stays null, but keepTags is still recorded.
            if (segment == null)
            {
                return;
            }
            this.sourceSegment = segment;
        }

        /// <summary>
        /// The segment's text; with keepTags its tags are in it as markup (and registered, so that
        /// ParseSegment knows them), otherwise only text placeholders give their text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPlainText()
        {
            this.tagItems.Clear();
            var text = new StringBuilder();
            for (int index = 0; this.sourceSegment != null && index < this.sourceSegment.Elements.Count; index++)
            {
                if (this.sourceSegment.Elements[index] is Text run)
                {
                    text.Append(run.Value);
                }
                else if (this.sourceSegment.Elements[index] is Tag tag && !this.keepTags)
                {
                    text.Append(tag.Type == TagType.TextPlaceholder ? tag.TextEquivalent : string.Empty);
                }
                else if (this.sourceSegment.Elements[index] is Tag markupTag)
                {
                    TagFormatting.TagMarkupItem item = this.GetOrAddTagItem(this.tagItems, markupTag);
                    this.RegisterTagItem(index, item);
                    text.Append(markupTag.Type == TagType.End ? "</" : "<").Append(MarkupTagName).Append(item.Key).Append(markupTag.Type == TagType.Start || markupTag.Type == TagType.End ? ">" : "/>");
                }
            }
            return this.RemoveZeroWidthSpaces(text.ToString());
        }

        public Segment ParseSegment(string text, CultureInfo culture)
        {
            // Null or empty text yields an empty Segment rather than null, without the culture.
            if (string.IsNullOrEmpty(text))
            {
                return new Segment();
            }
            text = this.PrepareText(text);
            // SplitMarkupText takes no argument and reads this field, so it must be assigned
            // before the split.
            this.markupText = this.BuildMarkupText(text);
            string[] parts = this.SplitMarkupText();
            return this.BuildSegment(parts, culture);
        }

        private string PrepareText(string text)
        {
            return this.RemoveZeroWidthSpaces(text);
        }

        private string BuildMarkupText(string text)
        {
            return LooseTagPattern.Replace(text, m => "<" + m.Groups[1].Value + MarkupTagName + m.Groups[2].Value + m.Groups[3].Value + ">");
        }

        /// <summary>
        /// The end of a tag pair shares its start's item; the item keeps the end tag too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterTagItem(int index, TagFormatting.TagMarkupItem item)
        {
            if (this.sourceSegment.Elements[index] is Tag tag && tag.Type == TagType.End)
            {
                item.EndTag = tag;
            }
        }

        private TagFormatting.TagMarkupItem GetOrAddTagItem(Dictionary<string, TagFormatting.TagMarkupItem> items, Tag tag)
        {
            // The key joins TagID and Anchor, so tags sharing an ID but differing in anchor get
            // separate items, while a repeated tag returns the item first stored for it.
            string key = tag.TagID + "-" + tag.Anchor;
            if (!items.ContainsKey(key))
            {
                items.Add(key, new TagFormatting.TagMarkupItem(tag));
            }
            return items[key];
        }

        /// <summary>
        /// Text parts become text, tag parts the registered tags; a tag the segment does not have is left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Segment BuildSegment(string[] parts, CultureInfo culture)
        {
            var segment = new Segment(culture);
            foreach (string part in parts)
            {
                Match tag = TagElementPattern.Match(part);
                if (!tag.Success)
                {
                    segment.Add(part);
                }
                else if (this.tagItems.ContainsKey(tag.Groups[2].Value))
                {
                    if (tag.Groups[1].Value.Length > 0)
                    {
                        if (this.tagItems[tag.Groups[2].Value].EndTag != null)
                        {
                            segment.Add(this.tagItems[tag.Groups[2].Value].EndTag);
                        }
                    }
                    else
                    {
                        this.AppendTagElement(tag.Groups[2].Value, segment);
                    }
                }
            }
            return segment;
        }

        private void AppendTagElement(string key, Segment segment)
        {
            // The key must already be in tagItems, or the dictionary lookup throws.
            segment.Add(this.tagItems[key].Tag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] SplitMarkupText()
        {
            return Regex.Split(this.markupText, "(</?" + MarkupTagName + "[^<>/]+/?>)").Where(part => part.Length > 0).ToArray();
        }

        private string RemoveZeroWidthSpaces(string text)
        {
            // Only U+200B is stripped; other invisible characters are kept.
            return new string(text.ToCharArray().Where((char val) => val != '\u200B').ToArray<char>());
        }

        private string markupText;

        private bool keepTags;

        private readonly Segment sourceSegment;

        private Dictionary<string, TagFormatting.TagMarkupItem> tagItems;
    }
}
