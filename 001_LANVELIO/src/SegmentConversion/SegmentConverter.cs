using System.Collections.Generic;
using System.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.LanguagePlatform.Core;

namespace SegmentConversion
{
    /// <summary>
    /// A bilingual segment (ISegment) as a LanguagePlatform segment: its text and its tags, a tag
    /// pair as a start and an end tag sharing an anchor. Deleted revisions are left out. The items
    /// behind the tags stay at hand (GetMarkupItem), so a changed text can be written back.
    /// </summary>
    internal class SegmentConverter
    {
        private readonly ISegment segment;
        private readonly CultureInfo culture;
        private readonly Dictionary<Tag, IAbstractMarkupData> markupItems = new Dictionary<Tag, IAbstractMarkupData>();
        private int anchor;

        public SegmentConverter(ISegment segment, CultureInfo culture)
        {
            this.segment = segment;
            this.culture = culture;
        }

        public Segment GetSegment()
        {
            markupItems.Clear();
            anchor = 0;
            var result = new Segment(culture);
            if (segment != null)
            {
                AddItems(segment, result);
            }
            return result;
        }

        /// <summary>
        /// The tag pair, placeholder or locked content a start or standalone tag of GetSegment stands for.
        /// </summary>
        public IAbstractMarkupData GetMarkupItem(Tag tag)
        {
            return markupItems.TryGetValue(tag, out IAbstractMarkupData item) ? item : null;
        }

        private void AddItems(IEnumerable<IAbstractMarkupData> container, Segment result)
        {
            foreach (IAbstractMarkupData item in container)
            {
                if (item is IText text)
                {
                    result.Add(text.Properties.Text);
                }
                else if (item is ITagPair pair)
                {
                    var start = new Tag(TagType.Start, pair.StartTagProperties.TagId, ++anchor);
                    markupItems[start] = pair;
                    result.Add(start);
                    AddItems(pair, result);
                    result.Add(new Tag(TagType.End, pair.StartTagProperties.TagId, start.Anchor));
                }
                else if (item is IPlaceholderTag placeholder)
                {
                    AddStandalone(new Tag(TagType.Standalone, placeholder.Properties.TagId, ++anchor) { TextEquivalent = placeholder.Properties.TagContent }, item, result);
                }
                else if (item is ILockedContent)
                {
                    AddStandalone(new Tag(TagType.LockedContent, "locked", ++anchor), item, result);
                }
                else if (item is IRevisionMarker revision && revision.RevisionType == RevisionType.Delete)
                {
                    continue;
                }
                else if (item is IAbstractMarkupDataContainer inner)
                {
                    AddItems(inner, result);
                }
            }
        }

        private void AddStandalone(Tag tag, IAbstractMarkupData item, Segment result)
        {
            markupItems[tag] = item;
            result.Add(tag);
        }
    }
}
