// Stand-in for the Trados Studio SDK assembly Sdl.FileTypeSupport.Framework.Core.Utilities: reading and
// writing the bilingual .sdlxliff files. The stand-in's .sdlxliff is a plain XLIFF 1.2-like form:
//   <xliff version="1.2"><file original="a.txt" source-language="en-US" target-language="de-DE"><body>
//     <trans-unit id="1" [translate="no"]>
//       <source><seg id="1">Click <g id="1" open="&lt;b&gt;" close="&lt;/b&gt;">Save</g>.</seg> <seg id="2">..</seg></source>
//       <target><seg id="1" conf="Translated" [locked="true"] [origin="tm" percent="100"]>..</seg> ..</target>
//     </trans-unit></body></file></xliff>
// Inline markup: <g> tag pair, <x id content/> placeholder, <mrk mtype="protected"> locked content,
// <mrk mtype="x-comment" comment author>, <mrk mtype="x-insert|x-delete" author date> revisions,
// <loc id/> location marker, any other <mrk mtype> an other-marker.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Sdl.Core.Globalization;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core;
using Sdl.FileTypeSupport.Framework.NativeApi;

namespace Sdl.FileTypeSupport.Framework.Core.Utilities
{
    /// <summary>One &lt;file&gt; of a bilingual document: its properties and paragraph units.</summary>
    public class BilingualFileSection
    {
        public BilingualFileSection(FileProperties properties)
        {
            Properties = properties;
        }

        public FileProperties Properties { get; }
        public List<ParagraphUnit> ParagraphUnits { get; } = new List<ParagraphUnit>();

        public IEnumerable<ISegmentPair> SegmentPairs => ParagraphUnits.SelectMany(unit => unit.SegmentPairs);
    }

    /// <summary>A bilingual .sdlxliff file read into paragraph units and segment pairs.</summary>
    public class BilingualDocument
    {
        public List<BilingualFileSection> Files { get; } = new List<BilingualFileSection>();

        public IEnumerable<ISegmentPair> SegmentPairs => Files.SelectMany(file => file.SegmentPairs);

        /// <summary>Elements the reader did not know; their content is kept as other-markers.</summary>
        public List<string> Messages { get; } = new List<string>();

        public static BilingualDocument Load(string path)
        {
            var document = new BilingualDocument();
            var root = XDocument.Load(path, LoadOptions.PreserveWhitespace).Root;
            foreach (var fileElement in root.Elements("file"))
            {
                var section = new BilingualFileSection(new FileProperties(new PersistentFileConversionProperties
                {
                    SourceLanguage = ReadLanguage(fileElement, "source-language"),
                    TargetLanguage = ReadLanguage(fileElement, "target-language"),
                    OriginalFilePath = (string)fileElement.Attribute("original")
                }));
                foreach (var unitElement in fileElement.Descendants("trans-unit"))
                    section.ParagraphUnits.Add(document.ReadUnit(unitElement));
                document.Files.Add(section);
            }
            return document;
        }

        private static Language ReadLanguage(XElement element, string name)
        {
            string code = (string)element.Attribute(name);
            return string.IsNullOrEmpty(code) ? null : new Language(code);
        }

        private ParagraphUnit ReadUnit(XElement unitElement)
        {
            var unit = new ParagraphUnit((string)unitElement.Attribute("id"), (string)unitElement.Attribute("translate") == "no");
            var properties = new Dictionary<string, SegmentPairProperties>();
            ReadParagraph(unitElement.Element("source"), unit.Source, properties, isTarget: false);
            ReadParagraph(unitElement.Element("target"), unit.Target, properties, isTarget: true);
            // A source segment without a target gets an empty one, so that every segment can be translated.
            foreach (var source in unit.Source.OfType<MarkupSegment>())
            {
                var pairProperties = (SegmentPairProperties)source.Properties;
                if (pairProperties.TextSegment == null)
                {
                    pairProperties.TextSegment = new MarkupSegment(pairProperties);
                    unit.Target.Add(pairProperties.TextSegment);
                }
            }
            return unit;
        }

        private void ReadParagraph(XElement element, IAbstractMarkupDataContainer paragraph, Dictionary<string, SegmentPairProperties> properties, bool isTarget)
        {
            if (element == null)
                return;
            foreach (var node in element.Nodes())
            {
                // Only a <seg> element starts a segment here. Studio's .sdlxliff marks segments as
                // <mrk mtype="seg" mid="..."> inside <seg-source> and <target>. In this stub, such
                // a <mrk> falls through to the default case and becomes an other-marker, so the
                // unit ends up with no segment pairs.
                if (node is XElement segmentElement && segmentElement.Name == "seg")
                {
                    string id = (string)segmentElement.Attribute("id");
                    if (!properties.TryGetValue(id, out SegmentPairProperties pairProperties))
                        properties[id] = pairProperties = new SegmentPairProperties(id);
                    var segment = new MarkupSegment(pairProperties);
                    if (isTarget)
                    {
                        pairProperties.TextSegment = segment;
                        pairProperties.ConfirmationLevel = Enum.TryParse((string)segmentElement.Attribute("conf"), out ConfirmationLevel level) ? level : ConfirmationLevel.Unspecified;
                        // The locked flag, confirmation level and origin come from attributes on
                        // the target <seg>. A Studio .sdlxliff keeps them in its sdl:seg-defs,
                        // which this stub never reads, so there every pair stays Unspecified and
                        // unlocked and has no origin.
                        pairProperties.IsLocked = (bool?)segmentElement.Attribute("locked") ?? false;
                        if (segmentElement.Attribute("origin") != null)
                            pairProperties.TranslationOrigin = new TranslationOrigin { OriginType = (string)segmentElement.Attribute("origin"), MatchPercent = (byte?)(int?)segmentElement.Attribute("percent") ?? 0 };
                    }
                    ReadInline(segmentElement, segment);
                    paragraph.Add(segment);
                }
                else
                {
                    ReadNode(node, paragraph);
                }
            }
        }

        private void ReadInline(XElement element, IAbstractMarkupDataContainer container)
        {
            foreach (var node in element.Nodes())
                ReadNode(node, container);
        }

        private void ReadNode(XNode node, IAbstractMarkupDataContainer container)
        {
            if (node is XText text)
            {
                container.Add(new MarkupText(new TextProperties { Text = text.Value }));
                return;
            }
            if (!(node is XElement element))
                return;
            string id = (string)element.Attribute("id");
            string markerType = (string)element.Attribute("mtype");
            switch (element.Name.LocalName)
            {
                case "x":
                    container.Add(new MarkupPlaceholderTag(new TagProperties(id, (string)element.Attribute("content"))));
                    return;
                case "loc":
                    container.Add(new MarkupLocationMarker(id));
                    return;
                case "g":
                    var tagPair = new MarkupTagPair(new TagProperties(id, (string)element.Attribute("open")), new TagProperties(id, (string)element.Attribute("close")));
                    ReadInline(element, tagPair);
                    container.Add(tagPair);
                    return;
                case "mrk" when markerType == "protected":
                    var locked = new MarkupLockedContent();
                    ReadInline(element, locked.Content);
                    container.Add(locked);
                    return;
                case "mrk" when markerType == "x-comment":
                    var comment = new MarkupCommentMarker { Comment = (string)element.Attribute("comment"), Author = (string)element.Attribute("author") };
                    ReadInline(element, comment);
                    container.Add(comment);
                    return;
                case "mrk" when markerType == "x-insert" || markerType == "x-delete":
                    var revision = new MarkupRevisionMarker
                    {
                        RevisionType = markerType == "x-insert" ? RevisionType.Insert : RevisionType.Delete,
                        Author = (string)element.Attribute("author"),
                        Date = DateTime.TryParse((string)element.Attribute("date"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime date) ? date : default(DateTime)
                    };
                    ReadInline(element, revision);
                    container.Add(revision);
                    return;
                default:
                    if (element.Name != "mrk")
                        Messages.Add("Unknown element <" + element.Name + "> kept as a marker.");
                    var marker = new MarkupOtherMarker { MarkerType = markerType ?? element.Name.LocalName };
                    ReadInline(element, marker);
                    container.Add(marker);
                    return;
            }
        }

        /// <summary>The document in the stand-in's .sdlxliff form; structure is indented, segment content kept as it is.</summary>
        public XDocument ToXml()
        {
            var root = new XElement("xliff", new XAttribute("version", "1.2"));
            foreach (var section in Files)
            {
                var conversion = section.Properties.FileConversionProperties;
                var body = new XElement("body");
                foreach (var unit in section.ParagraphUnits)
                {
                    var unitElement = new XElement("trans-unit", new XAttribute("id", unit.Id));
                    if (unit.IsStructure)
                        unitElement.Add(new XAttribute("translate", "no"));
                    Indent(unitElement, 4, new XElement("source", WriteItems(unit.Source, false)));
                    if (!unit.IsStructure)
                        Indent(unitElement, 4, new XElement("target", WriteItems(unit.Target, true)));
                    unitElement.Add(new XText("\n   "));
                    Indent(body, 3, unitElement);
                }
                body.Add(new XText("\n  "));
                var fileElement = new XElement("file",
                    new XAttribute("original", conversion.OriginalFilePath ?? string.Empty),
                    new XAttribute("source-language", conversion.SourceLanguage?.IsoAbbreviation ?? string.Empty),
                    new XAttribute("target-language", conversion.TargetLanguage?.IsoAbbreviation ?? string.Empty));
                Indent(fileElement, 2, body);
                fileElement.Add(new XText("\n "));
                Indent(root, 1, fileElement);
            }
            root.Add(new XText("\n"));
            return new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        }

        private static void Indent(XElement parent, int depth, XElement child)
        {
            parent.Add(new XText("\n" + new string(' ', depth)), child);
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // The file has only the stub's own elements, with no namespace and no sdl:seg-defs.
            // Its root element is therefore not in the XLIFF 1.2 namespace that Studio's .sdlxliff
            // files use.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + ToXml().Root.ToString(SaveOptions.DisableFormatting), new UTF8Encoding(false));
        }

        private static IEnumerable<XNode> WriteItems(IEnumerable<IAbstractMarkupData> items, bool isTarget)
        {
            return items.Select(item => WriteItem(item, isTarget));
        }

        private static XNode WriteItem(IAbstractMarkupData item, bool isTarget)
        {
            switch (item)
            {
                case IText text:
                    return new XText(text.Properties.Text ?? string.Empty);
                case ISegment segment:
                    var segmentElement = new XElement("seg", new XAttribute("id", segment.Properties.Id.Id));
                    if (isTarget)
                    {
                        var properties = segment.Properties;
                        if (properties.ConfirmationLevel != ConfirmationLevel.Unspecified)
                            segmentElement.Add(new XAttribute("conf", properties.ConfirmationLevel));
                        if (properties.IsLocked)
                            segmentElement.Add(new XAttribute("locked", "true"));
                        if (properties.TranslationOrigin != null)
                            segmentElement.Add(new XAttribute("origin", properties.TranslationOrigin.OriginType ?? string.Empty), new XAttribute("percent", properties.TranslationOrigin.MatchPercent));
                    }
                    segmentElement.Add(WriteItems(segment, isTarget));
                    return segmentElement;
                case ITagPair tagPair:
                    return new XElement("g", new XAttribute("id", tagPair.StartTagProperties.TagId ?? string.Empty),
                        OptionalAttribute("open", tagPair.StartTagProperties.TagContent), OptionalAttribute("close", tagPair.EndTagProperties.TagContent),
                        WriteItems(tagPair, isTarget));
                case IPlaceholderTag placeholder:
                    return new XElement("x", new XAttribute("id", placeholder.Properties.TagId ?? string.Empty), OptionalAttribute("content", placeholder.Properties.TagContent));
                case ILocationMarker location:
                    return new XElement("loc", new XAttribute("id", location.MarkerId ?? string.Empty));
                case ILockedContent locked:
                    return new XElement("mrk", new XAttribute("mtype", "protected"), WriteItems(locked.Content, isTarget));
                case ICommentMarker comment:
                    return new XElement("mrk", new XAttribute("mtype", "x-comment"), OptionalAttribute("comment", comment.Comment), OptionalAttribute("author", comment.Author), WriteItems(comment, isTarget));
                case IRevisionMarker revision:
                    return new XElement("mrk", new XAttribute("mtype", revision.RevisionType == RevisionType.Insert ? "x-insert" : "x-delete"),
                        OptionalAttribute("author", revision.Author), new XAttribute("date", revision.Date.ToString("o", CultureInfo.InvariantCulture)), WriteItems(revision, isTarget));
                case IOtherMarker marker:
                    return new XElement("mrk", new XAttribute("mtype", marker.MarkerType ?? string.Empty), WriteItems(marker, isTarget));
                default:
                    throw new NotSupportedException("Markup of type " + item.GetType().Name + " cannot be written.");
            }
        }

        private static XAttribute OptionalAttribute(string name, string value) => string.IsNullOrEmpty(value) ? null : new XAttribute(name, value);
    }
}
