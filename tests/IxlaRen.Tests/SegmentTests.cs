/*
 * Exercises Segment and its helpers: building a tagged, change-tracked segment through
 * SegmentBuilder, editing, searching and trimming it, saving it through ByteBuffer,
 * ByteBufferWithStream and BinaryFormatter, turning enum flags into text and back, converting to
 * XML and HTML, and splitting it into words. BuildTaggedSegment is the shared fixture, and the
 * round-trip checks compare the rebuilt segment with the original through Segment equality.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using IxlaRen.Core_Structures;
using Xunit;

namespace IxlaRen.Tests
{
    public class SegmentTests
    {
        /// <summary>
        /// Shared span tags: the open tag carries a class attribute and the close tag has none; the
        /// fixture and the orphan-close test both reuse them.
        /// </summary>
        private static readonly InlineTag OpenTag = new InlineTag(InlineTagTypes.Open, "span", new[] { new AttrValPair("class", "note") });
        private static readonly InlineTag CloseTag = new InlineTag(InlineTagTypes.Close, "span", new AttrValPair[0]);

        /// <summary>"Press " + bold "Save" + tagged " now" + structural tag + "." with "Save" inserted by a reviewer.</summary>
        private static Segment BuildTaggedSegment(bool withInsertion)
        {
            SegmentBuilder builder = new SegmentBuilder();
            builder.AppendString("Press ");
            // Null means the text is untracked; with the insertion info, "Save" is tracked as
            // inserted, which is why OriginalText later leaves it out.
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
        public void BuildEditAndReadTexts()
        {
            Segment segment = BuildTaggedSegment(true);

            // The final text includes the inserted "Save" and shows no tag characters in its plain
            // form.
            Assert.Equal("Press Save now.", segment.FinalPlainText);
            // The original text drops the inserted word, leaving the two spaces that surrounded
            // it: "Press " plus " now".
            Assert.Equal("Press  now.", segment.OriginalText.BuildPlainText());
            Assert.Equal(2, segment.NumberOfInlineTags);
            Assert.Equal(1, segment.NumberOfStructuralTags);
            // Index 6 is the "S" of "Save", right after the six characters of "Press ".
            Assert.True(segment.FinalText[6].IsFmtBold);
            // The lowercase query finds "Save" at 6, so with these two flags the search ignores
            // case.
            Assert.Equal(new[] { 6 }, segment.Find("save", false, true));

            // Start 6 and length 4 cover exactly "Save"; the spoiled output is not checked here.
            Segment replaced = SegmentBuilder.ReplaceSubstring(segment, "Open", CharRange.CreateFromStartLength(6, 4), true, false, out bool spoiled);
            Assert.Equal("Press Open now.", replaced.FinalPlainText);
            // The first ten characters of the replaced text are "Press Open".
            Assert.Equal("Press Open", replaced.Subsegment(0, 10).FinalPlainText);
            // The text at 6..9 is "Save", capitalised at its first letter, so the lowercase "open"
            // is given the same casing.
            Assert.Equal("Open", SegmentFormattingHelper.FindProperCasing(segment, "open", IntRange.CreateFromStartLength(6, 4)));
            Assert.Equal(CapitalizationHelper.Capitalization.ALLCAPS, CapitalizationHelper.GetCapitalization("SAVE"));

            // Two leading spaces and one trailing space are split off into their own strings,
            // leaving "padded" as the content.
            SegmentBuilder.CreateFromString("  padded ").TrimSegment(out FormattedString leading, out Segment content, out FormattedString trailing);
            Assert.Equal("padded", content.FinalPlainText);
            Assert.Equal(2, leading.Length);
            Assert.Equal(1, trailing.Length);
        }

        [Fact]
        public async System.Threading.Tasks.Task TagsCountsFindTrimAndEquality()
        {
            SegmentBuilder builder = new SegmentBuilder();
            builder.AppendString("Save", FormattedChar.FMT_BIT_BOLD);
            // The change-track flag is true here, unlike the insertion in BuildTaggedSegment.
            builder.AppendStructuralTag(new SegmentBuilder.ChangeTrackInfo("reviewer", TimeStamp.UtcNow, true));
            // A raw structural-tag character with the marker bit is inserted before "Save".
            builder.InsertFormattedChar(0, new FormattedChar(FormattedChar.CHR_StructTag, FormattedChar.FMT_BIT_MARKER));
            Segment segment = builder.ToSegment();
            // Only one of the two structural tags added above is counted in the final view, and it
            // is also the only tag counted there.
            Assert.Equal(1, segment.FinalView.NumberOfStructuralTags);
            Assert.Equal(1, segment.FinalView.NumberOfTags);
            // Every text character left is bold, so the formatting counts as uniform and not
            // default.
            Assert.True(FormattedString.HasUniformNonDefaultFormatting(segment.FinalText));
            Assert.False(new FormattedChar('a', 0).Equals((object)"a"));

            // The empty search runs on a worker so that, if it never returns, the test fails after
            // five seconds instead of stalling the run.
            var find = System.Threading.Tasks.Task.Run(() => segment.Find("", true, false));
            Assert.Same(find, await System.Threading.Tasks.Task.WhenAny(find, System.Threading.Tasks.Task.Delay(5000)));
            Assert.Empty(await find);

            SegmentBuilder target = new SegmentBuilder();
            target.AppendString(" x   ");
            SegmentBuilder spaces = new SegmentBuilder();
            spaces.AppendString("   ");
            // The three spaces of the other builder limit the trim: " x   " loses one leading and
            // two trailing spaces, so one trailing space remains.
            spaces.TrimCommonWhitespace(ref target, out FormattedString leading, out FormattedString trailing);
            Assert.Equal(3, leading.Length + trailing.Length);
            Assert.Equal("x ", target.ToSegment().FinalPlainText);

            // The attribute value is a Guid object, not a string.
            InlineTag link = new InlineTag(InlineTagTypes.Empty, "a", new[] { new AttrValPair("title", System.Guid.NewGuid()) });
            SegmentBuilder linked = new SegmentBuilder();
            linked.AppendInlineTag(link);
            // The returned segment carries the link tag, even though the segment passed in has no
            // tags.
            Segment copied = linked.ToSegment().CopyTranslatableAttributeLocations(SegmentBuilder.CreateFromString("no tags"));
            Assert.Equal(link.Attributes, copied.ITags[0].Attributes);

            // The quotes keep the comma inside the value, so "a,b" is one value that matches the
            // class attribute as a whole.
            InlineTagAttrItem rule = InlineTagAttrMatcher.CreateInlineTagAttrItemList("span>class>\"a,b\"")[0];
            Assert.True(rule.MatchesInlineTag(new InlineTag(InlineTagTypes.Open, "span", new[] { new AttrValPair("class", "a,b") })));
        }

        [Fact]
        public void CompactBytesAndBinaryFormatterRoundTrip()
        {
            Segment segment = BuildTaggedSegment(true);

            // Compact bytes read back through a ByteBuffer must rebuild a segment equal to the one
            // saved.
            Segment fromBytes = new Segment(new ByteBuffer(ByteBuffer.CompactSaveAndGetBytes(segment)));
            Assert.Equal(segment, fromBytes);

            using (MemoryStream stream = new MemoryStream())
            {
                ByteBufferWithStream streamBuffer = new ByteBufferWithStream(stream, ByteBufferWithStream.Mode.ReadWrite);
                // The segment is written into the memory stream and then read back through the
                // same ReadWrite buffer.
                ByteBufferWithStream.CompactSave(streamBuffer, segment, true);
                Assert.Equal(segment, new Segment(streamBuffer));
            }

            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, segment);
                // Serialize leaves the stream at its end, so it is rewound before Deserialize.
                stream.Position = 0;
                Assert.Equal(segment, (Segment)formatter.Deserialize(stream));
            }

            ByteBuffer binary = new ByteBuffer(new byte[0]);
            // Starting from a zero-length array, the buffer has to grow; the five-second Wait
            // turns a growth step that never ends into a failure.
            Assert.True(System.Threading.Tasks.Task.Run(() => binary.ReserveSpace(4)).Wait(5000));
            binary.WriteBinary(segment);
            // A second record, an ArrayList, follows the segment so the read after it can be
            // checked for refusal.
            binary.WriteBinary(new System.Collections.ArrayList { "not asked for" });
            binary.Position = 0;
            Assert.Equal(segment, binary.ReadBinary<Segment>());
            // Read as object, the ArrayList record is refused with a SerializationException.
            Assert.Throws<SerializationException>(() => binary.ReadBinary<object>());
        }

        /// <summary>A pipe-like stream: it cannot seek or tell its length and gives at most 3 bytes a read.</summary>
        private class TrickleStream : MemoryStream
        {
            /// <summary>
            /// Length throws, so a reader cannot learn the data size in advance.
            /// </summary>
            public TrickleStream(byte[] data) : base(data) { }
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
            /// <summary>
            /// Reads are capped at three bytes, so the buffer must keep reading until it has all
            /// the bytes it asked for.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3));
        }

        [Fact]
        public void StreamBufferReadsPipeLikeAndEndedStreams()
        {
            Segment segment = BuildTaggedSegment(true);
            byte[] bytes = ByteBuffer.CompactSaveAndGetBytes(segment);

            ByteBufferWithStream pipe = new ByteBufferWithStream(new TrickleStream(bytes), ByteBufferWithStream.Mode.Read);
            Assert.Equal(segment, new Segment(pipe));
            Assert.True(pipe.EndReached);
            // In xUnit, Assert.Throws<Exception> passes only for exactly System.Exception, not for
            // a subclass.
            Assert.Throws<Exception>(() => pipe.ReadByte());

            pipe = new ByteBufferWithStream(new TrickleStream(bytes), ByteBufferWithStream.Mode.Read);
            // The stream cannot seek, so moving to 4 has to be done by reading past bytes;
            // ReadBytes(6) then returns bytes 4 to 9.
            pipe.Position = 4;
            Assert.Equal(bytes.Skip(4).Take(6), pipe.ReadBytes(6));
            // From position 10, a peek at offset bytes.Length lies past the end of the data.
            Assert.Throws<Exception>(() => pipe.PeekByte(bytes.Length));
            pipe.Position = bytes.Length;
            Assert.True(pipe.EndReached);

            // A seekable MemoryStream is checked the same way, to compare with the pipe-like case.
            ByteBufferWithStream file = new ByteBufferWithStream(new MemoryStream(bytes), ByteBufferWithStream.Mode.Read);
            Assert.Equal(segment, new Segment(file));
            Assert.Throws<Exception>(() => file.PeekByte());
            Assert.True(file.EndReached);
        }

        [Fact]
        public void FlagsFromAnotherVersionKeepOnlyKnownNames()
        {
            string saved = EnumFutureCompatibleSerialization.SerializeFlags(RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Removing "None;" keeps the check valid whether or not the zero-valued None name is
            // written out.
            Assert.Equal("IgnoreCase;Multiline", saved.Replace("None;", ""));
            // The unknown name appended to the saved text is ignored, and the known flags still
            // come back.
            Assert.Equal(RegexOptions.IgnoreCase | RegexOptions.Multiline, EnumFutureCompatibleSerialization.DeserializeFlags<RegexOptions>(saved + ";RemovedOption"));
            // An unknown name gives the fallback value instead of failing.
            Assert.Equal(RegexOptions.Compiled, EnumFutureCompatibleSerialization.TryDeseralizeWithFallback("RemovedOption", RegexOptions.Compiled));
            // A value of InlineTagTypes is refused with an ArgumentException.
            Assert.Throws<System.ArgumentException>(() => EnumFutureCompatibleSerialization.SerializeFlags(InlineTagTypes.Open));
            Assert.Equal(SignedFlags.Low | SignedFlags.Top, EnumFutureCompatibleSerialization.DeserializeFlags<SignedFlags>("Low;Top"));
        }

        /// <summary>
        /// Top uses the sign bit, so the flag with the highest bit must also survive parsing.
        /// </summary>
        [Flags]
        private enum SignedFlags { None = 0, Low = 1, Top = int.MinValue }

        [Fact]
        public void XmlAndHtmlRoundTrip()
        {
            Segment segment = BuildTaggedSegment(false);

            string xml = SegmentXMLConverter.ConvertSegment2Xml(segment, true);
            // Bold formatting is written as a b element around the word.
            Assert.Contains("<b>Save</b>", xml);
            Assert.Equal(segment, SegmentXMLConverter.ConvertXML2Segment(xml, segment.ITags));

            string html = SegmentHtmlConverter.ConvertSegment2Html(segment, true);
            Assert.Equal(segment, SegmentHtmlConverter.ConvertHtml2Segment(html, segment.ITags));

            // U+1F600 lies outside the Basic Multilingual Plane and is stored as a surrogate pair
            // of two chars; the HTML round trip must keep the pair intact.
            Segment astral = SegmentBuilder.CreateFromString("Smile \U0001F600");
            Assert.Equal(astral, SegmentHtmlConverter.ConvertHtml2Segment(SegmentHtmlConverter.ConvertSegment2Html(astral, true), astral.ITags));

            SegmentBuilder builder = new SegmentBuilder();
            builder.AppendInlineTag(OpenTag);
            builder.AppendString("a");
            builder.AppendInlineTag(CloseTag);
            builder.AppendString("b");
            // This closing b tag has no opening partner, and the XML round trip must still give
            // back an equal segment.
            builder.AppendInlineTag(new InlineTag(InlineTagTypes.Close, "b", new AttrValPair[0]));
            Segment orphanClose = builder.ToSegment();
            Assert.Equal(orphanClose, SegmentXMLConverter.ConvertXML2Segment(SegmentXMLConverter.ConvertSegment2Xml(orphanClose, true), orphanClose.ITags));
        }

        [Fact]
        public void WordsTagsCharTypesAndHashes()
        {
            AnalyzedSegment analyzed = AnalyzedSegment.BuildWords(BuildTaggedSegment(false));

            // The final period counts as a word of its own, and the spaces are not words.
            Assert.Equal(new[] { "Press", "Save", "now", "." }, analyzed.GetWordsAsStrings());
            // Three tags: the two inline span tags and the structural tag.
            Assert.Equal(3, analyzed.Tags.Count);
            Assert.True(CharType.IsWhiteSpace('\u00A0'));
            Assert.True(CharType.IsIdeograph('字'));
            Assert.False(CharType.IsIdeograph('a'));
            Assert.Equal(BuildTaggedSegment(false).GetHashCode(), BuildTaggedSegment(false).GetHashCode());
            // A plain segment with the same text but no bold and no tags must hash differently.
            Assert.NotEqual(BuildTaggedSegment(false).GetHashCode(), SegmentBuilder.CreateFromString("Press Save now.").GetHashCode());
        }

        [Fact]
        public void OneDigitDayDatesAndFullWidthParentheses()
        {
            AnalyzedSegment analyzed = AnalyzedSegment.BuildWordsForTM(SegmentBuilder.CreateFromString("5/12/2025 5-12-2025 5.12.2025"));

            // Each date with a one-digit day stays one word, whether it uses slashes, dashes or
            // periods.
            Assert.Equal(new[] { "5/12/2025", "5-12-2025", "5.12.2025" }, analyzed.GetWordsAsStrings());
            // EntityWordInfos holds one value per word, and the three separators give three
            // different values.
            Assert.Equal(new uint[] { 777, 775, 779 }, analyzed.EntityWordInfos);
            // Full-width parentheses are split off as words of their own around "abc".
            Assert.Equal(new[] { "（", "abc", "）" }, AnalyzedSegment.BuildWords(SegmentBuilder.CreateFromString("（abc）")).GetWordsAsStrings());
        }
    }
}
