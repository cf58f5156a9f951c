// Stand-in for the Trados Studio SDK assembly Sdl.FileTypeSupport.Framework.Core: the document items
// (text, tags, markers, segments, paragraph units) behind the BilingualApi interfaces, and their factory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.NativeApi;

namespace Sdl.FileTypeSupport.Framework.Core
{
    public class TextProperties : ITextProperties
    {
        public string Text { get; set; }
    }

    public class TagProperties : ITagProperties
    {
        public TagProperties(string tagId, string tagContent)
        {
            TagId = tagId;
            TagContent = tagContent;
        }

        public string TagId { get; }
        public string TagContent { get; set; }
    }

    /// <summary>A list of markup items that keeps each item's Parent pointing at it.</summary>
    public abstract class MarkupContainer : Collection<IAbstractMarkupData>, IAbstractMarkupDataContainer
    {
        public IEnumerable<IAbstractMarkupData> AllSubItems
        {
            get
            {
                foreach (var item in this)
                {
                    yield return item;
                    var children = item is ILockedContent locked ? locked.Content : item as IAbstractMarkupDataContainer;
                    if (children != null)
                        foreach (var child in children.AllSubItems)
                            yield return child;
                }
            }
        }

        protected override void InsertItem(int index, IAbstractMarkupData item)
        {
            base.InsertItem(index, item);
            item.Parent = this;
        }

        protected override void SetItem(int index, IAbstractMarkupData item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = this;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                item.Parent = null;
            base.ClearItems();
        }

        protected T CopyItemsTo<T>(T copy) where T : MarkupContainer
        {
            foreach (var item in this)
                copy.Add((IAbstractMarkupData)item.Clone());
            return copy;
        }
    }

    /// <summary>A container that is itself a markup item (tag pair, marker, segment).</summary>
    public abstract class MarkupItemContainer : MarkupContainer, IAbstractMarkupData
    {
        public IAbstractMarkupDataContainer Parent { get; set; }
        public abstract void AcceptVisitor(IMarkupDataVisitor visitor);
        public abstract object Clone();
    }

    /// <summary>Plain content list, as held by locked content.</summary>
    public class MarkupList : MarkupContainer
    {
        public MarkupList Copy() => CopyItemsTo(new MarkupList());
    }

    public class MarkupText : IText
    {
        public MarkupText(ITextProperties properties)
        {
            Properties = properties;
        }

        public ITextProperties Properties { get; set; }
        public IAbstractMarkupDataContainer Parent { get; set; }
        public void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitText(this);
        public object Clone() => new MarkupText(new TextProperties { Text = Properties.Text });
    }

    public class MarkupTagPair : MarkupItemContainer, ITagPair
    {
        public MarkupTagPair(ITagProperties startTagProperties, ITagProperties endTagProperties)
        {
            StartTagProperties = startTagProperties;
            EndTagProperties = endTagProperties;
        }

        public ITagProperties StartTagProperties { get; }
        public ITagProperties EndTagProperties { get; }
        public override void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitTagPair(this);

        public override object Clone() => CopyItemsTo(new MarkupTagPair(
            new TagProperties(StartTagProperties.TagId, StartTagProperties.TagContent),
            new TagProperties(EndTagProperties.TagId, EndTagProperties.TagContent)));
    }

    public class MarkupPlaceholderTag : IPlaceholderTag
    {
        public MarkupPlaceholderTag(ITagProperties properties)
        {
            Properties = properties;
        }

        public ITagProperties Properties { get; }
        public IAbstractMarkupDataContainer Parent { get; set; }
        public void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitPlaceholderTag(this);
        public object Clone() => new MarkupPlaceholderTag(new TagProperties(Properties.TagId, Properties.TagContent));
    }

    public class MarkupLockedContent : ILockedContent
    {
        private readonly MarkupList content;

        public MarkupLockedContent(MarkupList content = null)
        {
            this.content = content ?? new MarkupList();
        }

        public IAbstractMarkupDataContainer Content => content;
        public IAbstractMarkupDataContainer Parent { get; set; }
        public void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitLockedContent(this);
        public object Clone() => new MarkupLockedContent(content.Copy());
    }

    public class MarkupOtherMarker : MarkupItemContainer, IOtherMarker
    {
        public string MarkerType { get; set; }
        public override void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitOtherMarker(this);
        public override object Clone() => CopyItemsTo(new MarkupOtherMarker { MarkerType = MarkerType });
    }

    public class MarkupCommentMarker : MarkupItemContainer, ICommentMarker
    {
        public string Comment { get; set; }
        public string Author { get; set; }
        public override void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitCommentMarker(this);
        public override object Clone() => CopyItemsTo(new MarkupCommentMarker { Comment = Comment, Author = Author });
    }

    public class MarkupRevisionMarker : MarkupItemContainer, IRevisionMarker
    {
        public RevisionType RevisionType { get; set; }
        public string Author { get; set; }
        public DateTime Date { get; set; }
        public override void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitRevisionMarker(this);
        public override object Clone() => CopyItemsTo(new MarkupRevisionMarker { RevisionType = RevisionType, Author = Author, Date = Date });
    }

    public class MarkupLocationMarker : ILocationMarker
    {
        public MarkupLocationMarker(string markerId)
        {
            MarkerId = markerId;
        }

        public string MarkerId { get; }
        public IAbstractMarkupDataContainer Parent { get; set; }
        public void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitLocationMarker(this);
        public object Clone() => new MarkupLocationMarker(MarkerId);
    }

    /// <summary>Text of markup with tags left out; deleted revisions are left out too.</summary>
    internal class PlainTextBuilder : IMarkupDataVisitor
    {
        private readonly StringBuilder builder = new StringBuilder();

        public static string GetText(IEnumerable<IAbstractMarkupData> items)
        {
            var visitor = new PlainTextBuilder();
            visitor.VisitAll(items);
            return visitor.builder.ToString();
        }

        private void VisitAll(IEnumerable<IAbstractMarkupData> items)
        {
            foreach (var item in items)
                item.AcceptVisitor(this);
        }

        public void VisitText(IText text) => builder.Append(text.Properties.Text);
        public void VisitTagPair(ITagPair tagPair) => VisitAll(tagPair);
        public void VisitPlaceholderTag(IPlaceholderTag tag) { }
        public void VisitSegment(ISegment segment) => VisitAll(segment);
        public void VisitOtherMarker(IOtherMarker marker) => VisitAll(marker);
        public void VisitLockedContent(ILockedContent lockedContent) => VisitAll(lockedContent.Content);
        public void VisitLocationMarker(ILocationMarker location) { }
        public void VisitCommentMarker(ICommentMarker commentMarker) => VisitAll(commentMarker);

        public void VisitRevisionMarker(IRevisionMarker revisionMarker)
        {
            if (revisionMarker.RevisionType != RevisionType.Delete)
                VisitAll(revisionMarker);
        }
    }

    /// <summary>The properties of a segment pair, shared by its source and target segments.</summary>
    public class SegmentPairProperties : ISegmentPairProperties
    {
        public SegmentPairProperties(string id)
        {
            Id = new SegmentId(id);
        }

        public SegmentId Id { get; }
        public ConfirmationLevel ConfirmationLevel { get; set; }
        public bool IsLocked { get; set; }
        public TranslationOrigin TranslationOrigin { get; set; }

        /// <summary>The segment whose text GetNormalizedText and ConcurrencyToken describe: the pair's target.</summary>
        internal ISegment TextSegment { get; set; }

        public string ConcurrencyToken => SegmentText.Token(TextSegment);
        public string GetNormalizedText() => SegmentText.Normalize(TextSegment);
    }

    internal static class SegmentText
    {
        public static string Normalize(ISegment segment) =>
            segment == null ? string.Empty : Regex.Replace(PlainTextBuilder.GetText(segment), @"\s+", " ").Trim();

        public static string Token(ISegment segment)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Normalize(segment))).Select(b => b.ToString("x2")));
        }
    }

    public class MarkupSegment : MarkupItemContainer, ISegment
    {
        public MarkupSegment(ISegmentPairProperties properties)
        {
            Properties = properties;
        }

        public ISegmentPairProperties Properties { get; }
        public override void AcceptVisitor(IMarkupDataVisitor visitor) => visitor.VisitSegment(this);
        public override object Clone() => CopyItemsTo(new MarkupSegment(Properties));
        public override string ToString() => PlainTextBuilder.GetText(this);
    }

    public class MarkupParagraph : MarkupContainer, IParagraph
    {
    }

    public class SegmentPair : ISegmentPair
    {
        public SegmentPair(ISegment source, ISegment target)
        {
            Source = source;
            Target = target;
        }

        public ISegment Source { get; }
        public ISegment Target { get; }
        public ISegmentPairProperties Properties => Target.Properties;
    }

    public class ParagraphUnit : IParagraphUnit
    {
        public ParagraphUnit(string id, bool isStructure)
        {
            Id = id;
            IsStructure = isStructure;
            Source = new MarkupParagraph();
            Target = new MarkupParagraph();
        }

        public string Id { get; }
        public bool IsStructure { get; }
        public IParagraph Source { get; }
        public IParagraph Target { get; }

        /// <summary>Pairs each source segment with the target segment of the same id.</summary>
        public IEnumerable<ISegmentPair> SegmentPairs
        {
            get
            {
                var targets = Target.OfType<ISegment>().ToDictionary(s => s.Properties.Id.Id);
                foreach (var source in Source.OfType<ISegment>())
                    if (targets.TryGetValue(source.Properties.Id.Id, out ISegment target))
                        yield return new SegmentPair(source, target);
            }
        }
    }

    public class PersistentFileConversionProperties : IPersistentFileConversionProperties
    {
        public Language SourceLanguage { get; set; }
        public Language TargetLanguage { get; set; }
        public string OriginalFilePath { get; set; }
    }

    public class FileProperties : IFileProperties
    {
        public FileProperties(PersistentFileConversionProperties fileConversionProperties)
        {
            FileConversionProperties = fileConversionProperties;
        }

        public IPersistentFileConversionProperties FileConversionProperties { get; }
    }

    public class PropertiesFactory : IPropertiesFactory
    {
        public ITextProperties CreateTextProperties(string text) => new TextProperties { Text = text };
    }

    public class DocumentItemFactory : IDocumentItemFactory
    {
        public IPropertiesFactory PropertiesFactory { get; } = new PropertiesFactory();
        public IText CreateText(ITextProperties textProperties) => new MarkupText(textProperties);
        public ICommentMarker CreateCommentMarker(string comment, string author) => new MarkupCommentMarker { Comment = comment, Author = author };
    }
}
