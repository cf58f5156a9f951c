// Stand-in for the Trados Studio SDK assembly Sdl.FileTypeSupport.Framework (BilingualApi, NativeApi,
// IntegrationApi): the bilingual document model that content processors read and change.
using System;
using System.Collections.Generic;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.NativeApi;

namespace Sdl.FileTypeSupport.Framework
{
    /// <summary>Reports progress of a conversion, in percent.</summary>
    public delegate void ProgressReporter(byte percent);
}

namespace Sdl.FileTypeSupport.Framework.NativeApi
{
    public interface IPersistentFileConversionProperties
    {
        Language SourceLanguage { get; }
        Language TargetLanguage { get; }
        string OriginalFilePath { get; }
    }

    public interface ITextProperties
    {
        string Text { get; set; }
    }

    /// <summary>A tag's id and its native content (for example "&lt;b&gt;").</summary>
    public interface ITagProperties
    {
        string TagId { get; }
        string TagContent { get; set; }
    }

    public interface IPropertiesFactory
    {
        ITextProperties CreateTextProperties(string text);
    }
}

namespace Sdl.FileTypeSupport.Framework.BilingualApi
{
    public interface IAbstractMarkupData : ICloneable
    {
        /// <summary>The container that holds this item, or null.</summary>
        IAbstractMarkupDataContainer Parent { get; set; }

        void AcceptVisitor(IMarkupDataVisitor visitor);
    }

    /// <summary>An ordered list of markup items.</summary>
    public interface IAbstractMarkupDataContainer : IList<IAbstractMarkupData>
    {
        /// <summary>Every item below this container, depth first.</summary>
        IEnumerable<IAbstractMarkupData> AllSubItems { get; }
    }

    public interface IText : IAbstractMarkupData
    {
        ITextProperties Properties { get; set; }
    }

    public interface ITagPair : IAbstractMarkupData, IAbstractMarkupDataContainer
    {
        ITagProperties StartTagProperties { get; }
        ITagProperties EndTagProperties { get; }
    }

    public interface IPlaceholderTag : IAbstractMarkupData
    {
        ITagProperties Properties { get; }
    }

    public interface ILockedContent : IAbstractMarkupData
    {
        IAbstractMarkupDataContainer Content { get; }
    }

    public interface IOtherMarker : IAbstractMarkupData, IAbstractMarkupDataContainer
    {
        string MarkerType { get; set; }
    }

    public interface ICommentMarker : IAbstractMarkupData, IAbstractMarkupDataContainer
    {
        string Comment { get; set; }
        string Author { get; set; }
    }

    public enum RevisionType
    {
        Insert,
        Delete
    }

    public interface IRevisionMarker : IAbstractMarkupData, IAbstractMarkupDataContainer
    {
        RevisionType RevisionType { get; set; }
        string Author { get; set; }
        DateTime Date { get; set; }
    }

    public interface ILocationMarker : IAbstractMarkupData
    {
        string MarkerId { get; }
    }

    public interface IMarkupDataVisitor
    {
        void VisitText(IText text);
        void VisitTagPair(ITagPair tagPair);
        void VisitPlaceholderTag(IPlaceholderTag tag);
        void VisitSegment(ISegment segment);
        void VisitOtherMarker(IOtherMarker marker);
        void VisitLockedContent(ILockedContent lockedContent);
        void VisitLocationMarker(ILocationMarker location);
        void VisitCommentMarker(ICommentMarker commentMarker);
        void VisitRevisionMarker(IRevisionMarker revisionMarker);
    }

    /// <summary>The segment's id as text, for example "3".</summary>
    public struct SegmentId
    {
        public SegmentId(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override string ToString() => Id;
    }

    /// <summary>Where a target translation came from ("tm", "mt", "interactive", ...) and its match value.</summary>
    public class TranslationOrigin
    {
        public string OriginType { get; set; }
        public byte MatchPercent { get; set; }
    }

    public interface ISegmentPairProperties
    {
        SegmentId Id { get; }
        ConfirmationLevel ConfirmationLevel { get; set; }
        bool IsLocked { get; set; }
        TranslationOrigin TranslationOrigin { get; set; }

        /// <summary>Changes whenever the text it describes changes.</summary>
        string ConcurrencyToken { get; }

        /// <summary>The text with tags left out and white space collapsed.</summary>
        string GetNormalizedText();
    }

    public interface ISegment : IAbstractMarkupData, IAbstractMarkupDataContainer
    {
        ISegmentPairProperties Properties { get; }
    }

    public interface ISegmentPair
    {
        ISegment Source { get; }
        ISegment Target { get; }
        ISegmentPairProperties Properties { get; }
    }

    /// <summary>The source or target side of a paragraph unit: its segments and the markup between them.</summary>
    public interface IParagraph : IAbstractMarkupDataContainer
    {
    }

    public interface IParagraphUnit
    {
        string Id { get; }

        /// <summary>True for a unit that is not translated (structure such as headers); it has no segments.</summary>
        bool IsStructure { get; }

        IParagraph Source { get; }
        IParagraph Target { get; }
        IEnumerable<ISegmentPair> SegmentPairs { get; }
    }

    public interface IFileProperties
    {
        IPersistentFileConversionProperties FileConversionProperties { get; }
    }

    public interface IDocumentItemFactory
    {
        IPropertiesFactory PropertiesFactory { get; }
        IText CreateText(ITextProperties textProperties);
        ICommentMarker CreateCommentMarker(string comment, string author);
    }

    /// <summary>Receives a bilingual document file by file, paragraph unit by paragraph unit.</summary>
    public interface IBilingualContentHandler
    {
        void SetFileProperties(IFileProperties fileInfo);
        void ProcessParagraphUnit(IParagraphUnit paragraphUnit);
        void FileComplete();
    }

    public interface IBilingualContentProcessor : IBilingualContentHandler
    {
        /// <summary>The next handler in the chain.</summary>
        IBilingualContentHandler Output { get; set; }

        IDocumentItemFactory ItemFactory { get; set; }
    }

    /// <summary>Base of a content processor: every call is passed on to the next handler in the chain.</summary>
    public abstract class AbstractBilingualContentProcessor : IBilingualContentProcessor
    {
        public IBilingualContentHandler Output { get; set; }

        public IDocumentItemFactory ItemFactory { get; set; }

        public virtual void SetFileProperties(IFileProperties fileInfo) => Output?.SetFileProperties(fileInfo);

        public virtual void ProcessParagraphUnit(IParagraphUnit paragraphUnit) => Output?.ProcessParagraphUnit(paragraphUnit);

        public virtual void FileComplete() => Output?.FileComplete();
    }
}

namespace Sdl.FileTypeSupport.Framework.IntegrationApi
{
    using Sdl.FileTypeSupport.Framework.BilingualApi;

    /// <summary>Reads one file into bilingual content, passes it through the added processors and writes the result.</summary>
    public interface IMultiFileConverter
    {
        void AddBilingualProcessor(IBilingualContentProcessor processor);
        void Parse();
    }

    public interface IFileTypeManager
    {
        IMultiFileConverter GetConverterToDefaultBilingual(string inputFilePath, string outputFilePath, EventHandler<MessageEventArgs> message);
    }

    /// <summary>A note the converter gives about the file it reads.</summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string filePath, string message)
        {
            FilePath = filePath;
            Message = message;
        }

        public string FilePath { get; }
        public string Message { get; }
    }
}
