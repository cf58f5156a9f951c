using Sdl.LanguagePlatform.Core;

namespace TagFormatting
{
    /// <summary>
    /// A tag of a segment as it stands in the segment's markup text: a tag pair's start and end
    /// share the key (TagID-Anchor), so one item holds both.
    /// </summary>
    internal class TagMarkupItem
    {
        public TagMarkupItem(Tag tag)
        {
            this.Tag = tag;
        }

        public Tag Tag { get; }

        /// <summary>
        /// The end tag of a tag pair, once the segment has shown it.
        /// </summary>
        public Tag EndTag { get; set; }

        public string Key => this.Tag.TagID + "-" + this.Tag.Anchor;
    }
}
