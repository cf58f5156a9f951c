using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Sdl.LanguagePlatform.Core;

namespace SegmentTagging2
{
    internal class SegmentTagger
    {
        public SegmentTagger(Segment segment, bool keepTags = true)
        {
            this.keepTags = keepTags;
            // With a null segment, sourceSegment stays null, but keepTags is still recorded.
            if (segment == null)
            {
                return;
            }
            this.sourceSegment = segment;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ExtractPlainText()
        {
            return null;
        }

        public Segment ParseSegment(string text, CultureInfo culture)
        {
            // Null or empty text yields an empty Segment rather than null, and the culture goes
            // unused.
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
            return text;
        }

        private string BuildMarkupText(string text)
        {
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterTagItem(int index, TagFormatting.TagMarkupItem item)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string BuildTagPairText(TagFormatting.TagMarkupItem openingItem, TagFormatting.TagMarkupItem closingItem)
        {
            return null;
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Segment BuildSegment(string[] parts, CultureInfo culture)
        {
            return null;
        }

        private void AppendTagElement(string key, Segment segment)
        {
            // The key must already be in tagItems, or the dictionary lookup throws.
            segment.Add(this.tagItems[key].Tag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] SplitMarkupText()
        {
            return null;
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
