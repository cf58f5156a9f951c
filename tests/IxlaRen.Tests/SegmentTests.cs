using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using IxlaRen.Core_Structures;
using Xunit;

namespace IxlaRen.Tests
{
    public class SegmentTests
    {
        private static readonly InlineTag OpenTag = new InlineTag(InlineTagTypes.Open, "span", new[] { new AttrValPair("class", "note") });
        private static readonly InlineTag CloseTag = new InlineTag(InlineTagTypes.Close, "span", new AttrValPair[0]);

        /// <summary>"Press " + bold "Save" + tagged " now" + structural tag + "." with "Save" inserted by a reviewer.</summary>
        private static Segment BuildTaggedSegment(bool withInsertion)
        {
            SegmentBuilder builder = new SegmentBuilder();
            builder.AppendString("Press ");
            SegmentBuilder.ChangeTrackInfo insertion = withInsertion ? new SegmentBuilder.ChangeTrackInfo("reviewer", TimeStamp.UtcNow, false) : null;
            builder.AppendString("Save", FormattedChar.FMT_BIT_BOLD, insertion);
            builder.AppendInlineTag(OpenTag);
            builder.AppendString(" now");
            builder.AppendInlineTag(CloseTag);
            builder.AppendStructuralTag();
            builder.AppendChar('.');
            return builder.ToSegment();
        }

        [Fact]
        public void I1_BuildEditAndReadTexts()
        {
            Segment segment = BuildTaggedSegment(true);

            Assert.Equal("Press Save now.", segment.FinalPlainText);
            Assert.Equal("Press  now.", segment.OriginalText.BuildPlainText());
            Assert.Equal(2, segment.NumberOfInlineTags);
            Assert.Equal(1, segment.NumberOfStructuralTags);
            Assert.True(segment.FinalText[6].IsFmtBold);
            Assert.Equal(new[] { 6 }, segment.Find("save", false, true));

            Segment replaced = SegmentBuilder.ReplaceSubstring(segment, "Open", CharRange.CreateFromStartLength(6, 4), true, false, out bool spoiled);
            Assert.Equal("Press Open now.", replaced.FinalPlainText);
            Assert.Equal("Press Open", replaced.Subsegment(0, 10).FinalPlainText);
            Assert.Equal("Open", SegmentFormattingHelper.FindProperCasing(segment, "open", IntRange.CreateFromStartLength(6, 4)));
            Assert.Equal(CapitalizationHelper.Capitalization.ALLCAPS, CapitalizationHelper.GetCapitalization("SAVE"));

            SegmentBuilder.CreateFromString("  padded ").TrimSegment(out FormattedString leading, out Segment content, out FormattedString trailing);
            Assert.Equal("padded", content.FinalPlainText);
            Assert.Equal(2, leading.Length);
            Assert.Equal(1, trailing.Length);
        }

        [Fact]
        public async System.Threading.Tasks.Task I1_TagsCountsFindTrimAndEquality()
        {
            SegmentBuilder builder = new SegmentBuilder();
            builder.AppendString("Save", FormattedChar.FMT_BIT_BOLD);
            builder.AppendStructuralTag(new SegmentBuilder.ChangeTrackInfo("reviewer", TimeStamp.UtcNow, true));
            builder.InsertFormattedChar(0, new FormattedChar(FormattedChar.CHR_StructTag, FormattedChar.FMT_BIT_MARKER));
            Segment segment = builder.ToSegment();
            Assert.Equal(1, segment.FinalView.NumberOfStructuralTags);
            Assert.Equal(1, segment.FinalView.NumberOfTags);
            Assert.True(FormattedString.HasUniformNonDefaultFormatting(segment.FinalText));
            Assert.False(new FormattedChar('a', 0).Equals((object)"a"));

            var find = System.Threading.Tasks.Task.Run(() => segment.Find("", true, false));
            Assert.Same(find, await System.Threading.Tasks.Task.WhenAny(find, System.Threading.Tasks.Task.Delay(5000)));
            Assert.Empty(await find);

            SegmentBuilder target = new SegmentBuilder();
            target.AppendString(" x   ");
            SegmentBuilder spaces = new SegmentBuilder();
            spaces.AppendString("   ");
            spaces.TrimCommonWhitespace(ref target, out FormattedString leading, out FormattedString trailing);
            Assert.Equal(3, leading.Length + trailing.Length);
            Assert.Equal("x ", target.ToSegment().FinalPlainText);

            InlineTag link = new InlineTag(InlineTagTypes.Empty, "a", new[] { new AttrValPair("title", System.Guid.NewGuid()) });
            SegmentBuilder linked = new SegmentBuilder();
            linked.AppendInlineTag(link);
            Segment copied = linked.ToSegment().CopyTranslatableAttributeLocations(SegmentBuilder.CreateFromString("no tags"));
            Assert.Equal(link.Attributes, copied.ITags[0].Attributes);

            InlineTagAttrItem rule = InlineTagAttrMatcher.CreateInlineTagAttrItemList("span>class>\"a,b\"")[0];
            Assert.True(rule.MatchesInlineTag(new InlineTag(InlineTagTypes.Open, "span", new[] { new AttrValPair("class", "a,b") })));
        }

        [Fact]
        public void I2_CompactBytesAndBinaryFormatterRoundTrip()
        {
            Segment segment = BuildTaggedSegment(true);

            Segment fromBytes = new Segment(new ByteBuffer(ByteBuffer.CompactSaveAndGetBytes(segment)));
            Assert.Equal(segment, fromBytes);

            using (MemoryStream stream = new MemoryStream())
            {
                ByteBufferWithStream streamBuffer = new ByteBufferWithStream(stream, ByteBufferWithStream.Mode.ReadWrite);
                ByteBufferWithStream.CompactSave(streamBuffer, segment, true);
                Assert.Equal(segment, new Segment(streamBuffer));
            }

            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, segment);
                stream.Position = 0;
                Assert.Equal(segment, (Segment)formatter.Deserialize(stream));
            }
        }

        [Fact]
        public void FlagsFromAnotherVersionKeepOnlyKnownNames()
        {
            string saved = EnumFutureCompatibleSerialization.SerializeFlags(RegexOptions.IgnoreCase | RegexOptions.Multiline);

            Assert.Equal("IgnoreCase;Multiline", saved.Replace("None;", ""));
            Assert.Equal(RegexOptions.IgnoreCase | RegexOptions.Multiline, EnumFutureCompatibleSerialization.DeserializeFlags<RegexOptions>(saved + ";RemovedOption"));
            Assert.Equal(RegexOptions.Compiled, EnumFutureCompatibleSerialization.TryDeseralizeWithFallback("RemovedOption", RegexOptions.Compiled));
            Assert.Throws<System.ArgumentException>(() => EnumFutureCompatibleSerialization.SerializeFlags(InlineTagTypes.Open));
        }

        [Fact]
        public void I3_XmlAndHtmlRoundTrip()
        {
            Segment segment = BuildTaggedSegment(false);

            string xml = SegmentXMLConverter.ConvertSegment2Xml(segment, true);
            Assert.Contains("<b>Save</b>", xml);
            Assert.Equal(segment, SegmentXMLConverter.ConvertXML2Segment(xml, segment.ITags));

            string html = SegmentHtmlConverter.ConvertSegment2Html(segment, true);
            Assert.Equal(segment, SegmentHtmlConverter.ConvertHtml2Segment(html, segment.ITags));
        }

        [Fact]
        public void I4_WordsTagsCharTypesAndHashes()
        {
            AnalyzedSegment analyzed = AnalyzedSegment.BuildWords(BuildTaggedSegment(false));

            Assert.Equal(new[] { "Press", "Save", "now", "." }, analyzed.GetWordsAsStrings());
            Assert.Equal(3, analyzed.Tags.Count);
            Assert.True(CharType.IsWhiteSpace('\u00A0'));
            Assert.True(CharType.IsIdeograph('字'));
            Assert.False(CharType.IsIdeograph('a'));
            Assert.Equal(BuildTaggedSegment(false).GetHashCode(), BuildTaggedSegment(false).GetHashCode());
            Assert.NotEqual(BuildTaggedSegment(false).GetHashCode(), SegmentBuilder.CreateFromString("Press Save now.").GetHashCode());
        }

        [Fact]
        public void I4_OneDigitDayDatesAndFullWidthParentheses()
        {
            AnalyzedSegment analyzed = AnalyzedSegment.BuildWordsForTM(SegmentBuilder.CreateFromString("5/12/2025 5-12-2025 5.12.2025"));

            Assert.Equal(new[] { "5/12/2025", "5-12-2025", "5.12.2025" }, analyzed.GetWordsAsStrings());
            Assert.Equal(new uint[] { 777, 775, 779 }, analyzed.EntityWordInfos);
            Assert.Equal(new[] { "（", "abc", "）" }, AnalyzedSegment.BuildWords(SegmentBuilder.CreateFromString("（abc）")).GetWordsAsStrings());
        }
    }
}
