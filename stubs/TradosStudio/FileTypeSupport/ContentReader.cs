// Stand-in for the content-reader API of Trados Studio (namespace Sdl.FileTypeSupport.Framework.Core.Utilities
// .BackgroundTaskManager) through which a project's file is read paragraph unit by paragraph unit: each unit's
// content lists its segments (ITranslatableSegment) and the tags between them (LanguagePlatform Tag), and the
// handler gives the source and target side of a segment as segment-pair properties.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core;
using Sdl.LanguagePlatform.Core;

namespace Sdl.FileTypeSupport.Framework.Core.Utilities.BackgroundTaskManager
{
    public class CalculationOptions
    {
        public static CalculationOptions DefaultCalculationOptions => new CalculationOptions();
    }

    public interface ITranslatableSegment
    {
        ISegmentPairProperties Properties { get; }
    }

    /// <summary>Gives the native handler behind a segment reference.</summary>
    public interface INativeBilingualContentHandlerAccessor
    {
        object NativeBilingualContentHandler { get; }
    }

    public class ContentProperties
    {
        /// <summary>The id of the paragraph unit the content belongs to.</summary>
        public string PropertyId { get; set; }
    }

    /// <summary>The content of one paragraph unit: ITranslatableSegment items and Tag items, in document order (none for a structure unit).</summary>
    public class ParagraphContent : IEnumerable<object>
    {
        private readonly List<object> items = new List<object>();

        public ParagraphContent(ParagraphUnit unit)
        {
            ContentProperties = new ContentProperties { PropertyId = unit.Id };
            if (unit.IsStructure)
                return;
            int anchor = 0;
            foreach (var item in unit.Source)
            {
                if (item is ISegment segment)
                    items.Add(new TranslatableSegment(segment.Properties));
                else if (item is ITagPair tagPair)
                {
                    anchor++;
                    items.Add(new Tag(TagType.Start, tagPair.StartTagProperties.TagId, anchor));
                    items.Add(new Tag(TagType.End, tagPair.EndTagProperties.TagId, anchor));
                }
                else if (item is IPlaceholderTag placeholder)
                    items.Add(new Tag(TagType.Standalone, placeholder.Properties.TagId, ++anchor));
            }
        }

        public ContentProperties ContentProperties { get; }

        public IEnumerator<object> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class TranslatableSegment : ITranslatableSegment
    {
        public TranslatableSegment(ISegmentPairProperties properties)
        {
            Properties = properties;
        }

        public ISegmentPairProperties Properties { get; }
    }

    /// <summary>One side (source or target) of a segment pair, seen as the pair's properties with that side's text.</summary>
    internal class SegmentReference : ISegmentPairProperties
    {
        private readonly ISegmentPairProperties pairProperties;
        private readonly ISegment segment;

        public SegmentReference(ISegmentPairProperties pairProperties, ISegment segment)
        {
            this.pairProperties = pairProperties;
            this.segment = segment;
        }

        public SegmentId Id => pairProperties.Id;
        public global::Sdl.Core.Globalization.ConfirmationLevel ConfirmationLevel { get => pairProperties.ConfirmationLevel; set => pairProperties.ConfirmationLevel = value; }
        public bool IsLocked { get => pairProperties.IsLocked; set => pairProperties.IsLocked = value; }
        public TranslationOrigin TranslationOrigin { get => pairProperties.TranslationOrigin; set => pairProperties.TranslationOrigin = value; }
        public string ConcurrencyToken => SegmentText.Token(segment);
        public string GetNormalizedText() => SegmentText.Normalize(segment);
    }

    internal class NativeSegmentAccessor : INativeBilingualContentHandlerAccessor
    {
        public NativeSegmentAccessor(object handler)
        {
            NativeBilingualContentHandler = handler;
        }

        public object NativeBilingualContentHandler { get; }
    }

    /// <summary>Reads a file's paragraph units once; HasMoreContent turns false when its reader has read them all.</summary>
    public class BilingualContentHandler
    {
        private readonly List<ParagraphUnit> units;
        private int position;

        public BilingualContentHandler(BilingualDocument document)
        {
            units = document.Files.SelectMany(file => file.ParagraphUnits).ToList();
        }

        public bool HasMoreContent => position < units.Count;

        public ContentReader GetContentReader() => new ContentReader(this);

        internal ParagraphUnit ReadNext() => units[position++];

        /// <summary>An accessor whose native handler is the segment's source side as ISegmentPairProperties; null if not found.</summary>
        public object GetSourceSegmentReference(ITranslatableSegment segment, string propertyId)
        {
            var pair = FindPair(segment, propertyId);
            return pair == null ? null : new NativeSegmentAccessor(new SegmentReference(pair.Properties, pair.Source));
        }

        /// <summary>The segment's target side as ISegmentPairProperties; null if not found.</summary>
        public object GetTargetSegmentReference(ITranslatableSegment segment, string propertyId)
        {
            var pair = FindPair(segment, propertyId);
            return pair == null ? null : new SegmentReference(pair.Properties, pair.Target);
        }

        private ISegmentPair FindPair(ITranslatableSegment segment, string propertyId)
        {
            return units.Where(unit => unit.Id == propertyId)
                .SelectMany(unit => unit.SegmentPairs)
                .FirstOrDefault(pair => pair.Properties.Id.Id == segment.Properties.Id.Id);
        }
    }

    public class ContentReader
    {
        private readonly BilingualContentHandler handler;

        internal ContentReader(BilingualContentHandler handler)
        {
            this.handler = handler;
        }

        public bool HasMoreContent => handler.HasMoreContent;

        public ParagraphContent GetContent(CalculationOptions options) => new ParagraphContent(handler.ReadNext());
    }
}
