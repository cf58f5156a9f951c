using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxlaRen.Core_Structures;

namespace IxlaRen
{
    /// <summary>
    /// Mutable list of characters, each with format flags, an optional inline tag and optional
    /// change-track info, turned into a Segment by ToSegment. Inline and structural tags take one
    /// element each and carry FMT_BIT_MARKER; plain text never does.
    /// </summary>
    public class SegmentBuilder
    {
        /// <summary>
        /// DecoratedChar is a struct, so changing an element means reading it, modifying the copy
        /// and writing it back to the list.
        /// </summary>
        private List<DecoratedChar> elements;
        public int Length => elements.Count;

        /// <summary>
        /// Represents additional info required for a change-tracked segment.
        /// </summary>
        public class ChangeTrackInfo
        {
            public readonly bool IsDeletion;

            /// <summary>
            /// Embedded change track info only used for deletions.
            /// </summary>
            public readonly ChangeTrackInfo EmbeddedDeletion;

            public readonly string Author;

            public readonly TimeStamp TimeStamp;

            /// <summary>
            /// Only one level of nesting exists. An insertion may carry an embedded deletion,
            /// meaning the inserted text is also marked deleted. The embedded item must be a
            /// deletion, and a deletion never embeds anything.
            /// </summary>
            public ChangeTrackInfo(string author, TimeStamp timeStamp, bool isDeletion, ChangeTrackInfo embeddedDeletion = null)
            {
                if (embeddedDeletion != null)
                {
                    if (!embeddedDeletion.IsDeletion)
                        throw new ApplicationException("Embedded insertions are not supported.");

                    if (isDeletion)
                        throw new ApplicationException("Embedded deletions in deletions are not supported.");
                }

                this.IsDeletion = isDeletion;
                this.Author = author;
                this.TimeStamp = timeStamp;
                this.EmbeddedDeletion = embeddedDeletion;
            }

            public ChangeTrackInfo(ChangeTrackInfo cti, ChangeTrackInfo embeddedDeletion)
                : this(cti.Author, cti.TimeStamp, cti.IsDeletion, embeddedDeletion)
            {
            }
        }

        /// <summary>
        /// Inserts a formatted string into the given segment at the given position.
        /// </summary>
        public static Segment InsertString(Segment seg, string stringToBeInserted,
            int position,
            bool bold, bool italic, bool underline, bool superscript, bool subscript, ChangeTrackInfo ctInfo = null)
        {
            // position counts in the final text. Both halves are copied from the final view
            // without tracking, so only ctInfo on the inserted characters is tracked.
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendSubsegment(seg, 0, position);
            for (int i = 0; i < stringToBeInserted.Length; i++)
                sb.AppendChar(stringToBeInserted[i], bold, italic, underline, superscript, subscript, ctInfo);
            sb.AppendSubsegment(seg, position, seg.FinalText.Length - position);
            return sb.ToSegment();
        }

        /// <summary>
        /// Works on the final view, so the result carries no change tracking.
        /// </summary>
        public static Segment Subsegment(Segment segment, int start, int length)
        {
            return Subsegment(segment.FinalView, start, length);
        }

        public static Segment Subsegment(SegmentFinalView segment, int start, int length)
        {
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendSubsegment(segment, start, length);
            return sb.ToSegment();
        }

        /// <summary>
        /// Keeps chtSeg's change tracking; start and length are change-tracked positions.
        /// </summary>
        public static Segment Subsegment(Segment chtSeg, CharIndex start, int length)
        {
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendSubsegment(chtSeg, start, length);
            return sb.ToSegment();
        }

        /// Adds the given segment to the end of the builder. The beginning of
        /// the dest segment is specified by the start index.
        public void AppendSubsegment(Segment seg, int start)
        {
            AppendSubsegment(seg, start, seg.FinalView.Length - start);
        }

        /// Adds the given segment to the end of the builder. Subsegment segment
        /// is from start to (start+length)
        public void AppendSubsegment(Segment segment, int start, int length)
        {
            AppendSubsegment(segment.FinalView, start, length);
        }

        /// Adds the given segment to the end of the builder. Subsegment segment
        /// is from start to (start+length)
        public void AppendSubsegment(SegmentFinalView segment, int start, int length)
        {
            // Copies from the final view; the tracking info is always null.
            for (int i = start; i < start + length; i++)
            {
                FormattedChar fch = segment[i];
                if (fch.IsStructuralTag)
                    this.AppendStructuralTag(fch.Flags, null);
                else if (fch.IsInlineTag)
                    this.AppendInlineTag(segment.GetInlineTagAtPos(i), fch.Flags, null);
                else
                    this.AppendFormattedChar(fch, null);
            }
        }

        /// <summary>
        /// Appends the segment including the structural tags but without inline tag formatting.
        /// </summary>
        public void AppendSegmentWithoutInlineTagFormatting(SegmentFinalView segment)
        {
            // Inline tags are added with flags 0, leaving only the marker bit. Structural tags
            // keep their flags.
            for (int i = 0; i < segment.Length; i++)
            {
                FormattedChar fch = segment[i];
                if (fch.IsStructuralTag)
                    this.AppendStructuralTag(fch.Flags, null);
                else if (fch.IsInlineTag)
                    this.AppendInlineTag(segment.GetInlineTagAtPos(i), 0, null);
                else
                    this.AppendFormattedChar(fch, null);
            }
        }


        /// Adds the given segment to the end of the builder. The beginning of
        /// the dest segment is specified by the start index.
        public void AppendSubsegment(Segment segment, CharIndex start)
        {
            AppendSubsegment(segment, start, segment.Length - start.Value);
        }


        /// Adds the given change-tracked segment to the end of the builder. Subsegment segment
        /// is from start to (start+length)
        public void AppendSubsegment(Segment chtSeg, CharIndex start, int length)
        {
            // Build an array that contains information about active change tracking for every character.
            ChangeTrackInfo[] ctinfos = CreateTrackInfoArrayForSegment(chtSeg, start, length);
            // ctinfos is window-relative, so it is indexed by i, not idx.
            for (int i = 0; i < length; i++)
            {
                var idx = start + i;
                
                var fch = chtSeg[idx];

                var info = ctinfos[i];

                if (fch.IsStructuralTag)
                    this.AppendStructuralTag(fch.Flags, info);
                else if (fch.IsInlineTag)
                    this.AppendInlineTag(chtSeg.GetInlineTagAtPos(idx), fch.Flags, info);
                else
                    this.AppendFormattedChar(fch, info);
            }
        }

        /// <summary>
        /// Creates an array which contains ChangeTrackInfo for each character based on the change track ranges associated with a segment.
        /// </summary>
        public static ChangeTrackInfo[] CreateTrackInfoArrayForSegment(Segment chtSeg, CharIndex start, int length)
        {
            // Prepopulate each character with a deletion info. Use the flat deletion data which does not contain data about nested insertions (yet).
            ChangeTrackInfo[] ctinfos = new ChangeTrackInfo[length];
            // Deletions must be applied first, so that the insertion pass wraps any deletion under
            // it as an embedded deletion. In the other order a deletion would try to embed an
            // insertion, which the constructor refuses.
            buildChangeTrackInfoArray(start, length, chtSeg.Deletions, true, ref ctinfos);
            buildChangeTrackInfoArray(start, length, chtSeg.Insertions, false, ref ctinfos);
            return ctinfos;
        }
        /// <summary>
        /// Builds an array which contains ChangeTrackInfo instances for every character in a sequential text buffer.
        /// </summary>
        ///
        /// <remarks>
        /// The method goes over the list of given change track ranges and applies the contained change track info to the arrays that represent the characters (and applies or overwrites the ctinfos instance with it).
        /// </remarks>
        private static ChangeTrackInfo[] buildChangeTrackInfoArray(CharIndex start, int length, ChangeTrackRange[] ranges, bool isDeletionArray, ref ChangeTrackInfo[] ctinfos)
        {
            // Overlapping ranges of the same kind are rejected. In the deletion pass a second
            // deletion would wrap the first, and in the insertion pass a second insertion would be
            // embedded in the first. The ChangeTrackInfo constructor throws in both cases.
            foreach (var range in ranges)
            {
                // Begin of the deletion range.
                ChangeTrackInfo ctinfoOuter = new ChangeTrackInfo(range.Author, range.TimeStamp, isDeletionArray);
                // Only ranges that intersect the window [start, start+length) are applied, and
                // begin and end are clipped to window-relative indices. Example: start 5, length
                // 10 and a range at 3 with length 5 give begin 0 and end 3.
                if (range.Start + range.Length > start && range.Start < start + length)
                {
                    int begin = (range.Start - start).Value;
                    if (begin < 0)
                        begin = 0;
                    int end = (range.Start + range.Length - start).Value;
                    if (end > length)
                        end = length;

                    ChangeTrackInfo rangeInside = null;
                    // rangeInside starts as null, so characters with no earlier info get
                    // ctinfoOuter itself and no wrapping object is built for them.
                    ChangeTrackInfo combinedRangeInsideOuter = ctinfoOuter;

                    // A new combined instance is created only when the inner info changes, so a
                    // run of characters with the same inner info shares one outer instance.
                    // Sections are later split by reference, so this sharing keeps the run as one
                    // range.
                    for (int i = begin; i < end; i++)
                    {
                        if (rangeInside != ctinfos[i])
                        {
                            rangeInside = ctinfos[i];
                            combinedRangeInsideOuter = new ChangeTrackInfo(ctinfoOuter, rangeInside);
                        }

                        ctinfos[i] = combinedRangeInsideOuter;
                    }
                }
            }
            return ctinfos;
        }


        /// <summary>
        /// Splits [start, start+len) into runs whose ChangeTrackInfo is the same instance, compared
        /// by reference and not by value. StartPos holds the builder index here; ToSegment later
        /// reuses the field for the output position.
        /// </summary>
        private List<SegmentBuilderSection> getTrackChangeSections(int start, int len, bool[] charInRtlRange)
        {
            List<SegmentBuilderSection> ret = new List<SegmentBuilderSection>();
            SegmentBuilderSection sec = null;
            for (int i = 0; i < len; i++)
            {
                int index = i + start;
                if (index >= elements.Count) // Protect against malformed ranges.
                    throw new ArgumentException("Invalid range.");
                DecoratedChar ch = elements[index];
                if (sec != null && sec.TrackInfo != ch.ChangeTrackInfo)
                {
                    ret.Add(sec);
                    sec = null;
                }
                if (sec == null)
                {
                    sec = new SegmentBuilderSection();
                    sec.TrackInfo = ch.ChangeTrackInfo;
                    sec.StartPos.Value = index;
                }
                sec.TextBuilder.Append(ch.CharValue);
                if (ch.ITag != null)
                    sec.ITags.Add(ch.ITag);
            }
            // With len 0 this adds null. ToSegment returns early for that case, so this must not
            // be reached with 0.
            ret.Add(sec);

            // Calculate and append flags array
            foreach (var s in ret)
            {
                int l = s.TextBuilder.Length;
                s.Flags = new byte[l];
                for (int i = 0; i < l; i++)
                    s.Flags[i] = elements[s.StartPos.Value + i].Flags;

                if (charInRtlRange != null)
                {
                    s.CharInRtlRange = new bool[l];
                    for (int i = 0; i < l; i++)
                        s.CharInRtlRange[i] = charInRtlRange[s.StartPos.Value - start + i];
                }
            }
            return ret;
        }


        /// <summary>
        /// Replace inline Tags with new tags; both the positions in newTags and iTagPositions must be in the same order.
        /// </summary>
        public static Segment ReplaceInlineTags(Segment seg, List<CharIndex> iTagPositions, List<InlineTag> newTags)
        {
            // newTags is consumed, so on success the caller's list is empty afterwards. Positions
            // refer to the change-tracked text. A position without an inline tag is ignored, which
            // leaves a tag unplaced and throws below.
            if (iTagPositions.Count != newTags.Count)
                throw new ArgumentException("iTagPositions and newTags must contain same number of elements");
            if (iTagPositions.Count == 0)
                throw new ArgumentException("Empty collections are not allowed", "iTagPositions");
            List<InlineTag> tags = new List<InlineTag>();
            for (CharIndex i = CharIndex.Zero; i.Value < seg.Text.Length; i++)
            {
                if (seg.Text[i].IsInlineTag)
                {
                    if (iTagPositions.Contains(i))
                    {
                        tags.Add(newTags[0]);
                        newTags.RemoveAt(0);
                    }
                    else
                        tags.Add(seg.GetInlineTagAtPos(i));
                }
            }

            // Reached when a position held no inline tag or was listed twice.
            if (newTags.Count != 0)
                throw new Exception("Not enough new tags could be placed in segment; tag positions are wrong.");

            // Text and tracking are kept; only the tag array changes.
            return new Segment(seg.Text, tags.ToArray(), new ChangeTrackData(seg.Insertions,seg.Deletions));

        }

        /// <summary>
        /// Replace inline Tags with new tags; both the positions in newTags and iTagPositions must be in the same order.
        /// The sgement SHULD NOT have any deletions/insertions.
        /// </summary>
        public static Segment ReplaceInlineTags(Segment seg, List<int> iTagPositions, List<InlineTag> newTags)
        {
            // Same contract as the CharIndex overload, newTags also being consumed. Positions
            // refer to the final text, and the result is built from it with no change tracking.
            if (iTagPositions.Count != newTags.Count)
                throw new ArgumentException("iTagPositions and newTags must contain same number of elements");
            if (iTagPositions.Count == 0)
                throw new ArgumentException("Empty collections are not allowed", "iTagPositions");
            List<InlineTag> tags = new List<InlineTag>();
            for (int i = 0; i < seg.FinalText.Length; i++)
            {
                if (seg.FinalText[i].IsInlineTag)
                {
                    if (iTagPositions.Contains(i))
                    {
                        tags.Add(newTags[0]);
                        newTags.RemoveAt(0);
                    }
                    else
                        tags.Add(seg.FinalView.GetInlineTagAtPos(i));
                }
            }

            if (newTags.Count != 0)
                throw new Exception("Not enough new tags could be placed in segment; tag positions are wrong.");

            return new Segment(seg.FinalText, tags.ToArray(), null);
        }

        /// <summary>
        /// Returns a copy of segment where all inline tags with the given final indices are replaced by new ones.
        /// </summary>
        public static Segment ReplaceInlineTagByITagPos(Segment seg, List<int> tagIndexes, List<InlineTag> newTags)
        {
            // tagIndexes are ordinal positions in FinalITags, not character positions. newTags is
            // emptied as it is consumed, and the result has no change tracking.
            if (tagIndexes.Count != newTags.Count)
                throw new ArgumentException("tagIndexes and newTags must contain same number of elements");
            if (tagIndexes.Count == 0)
                throw new ArgumentException("Empty collections are not allowed", "tagIndexes");
            List<InlineTag> tagBuilder = new List<InlineTag>();
            for (int i = 0; i < seg.FinalITags.Length; i++)
            {
                if (tagIndexes.Contains(i))
                {
                    tagBuilder.Add(newTags[0]);
                    newTags.RemoveAt(0);
                }
                else
                    tagBuilder.Add(seg.FinalITags[i]);
            }

            // Reached when an index lies outside FinalITags or is listed twice.
            if (newTags.Count != 0)
                throw new Exception("Not enough replacement tags.");

            return new Segment(seg.FinalText, tagBuilder.ToArray(), null);
        }


        /// <summary>
        /// Attempts to replace the given segment with the given string between the start and end indices. The replacement string
        /// is automatically wrapped with the same formatting as the text it is replacing.
        /// </summary>
        /// <param name="matchCase">If false, the case of the replacement string is taken from the text that is being replaced. If true, the replacement text is used as-is; this is appropriate for preserving case when doing translations into languages where case is paramount.</param>
        public static bool TryReplaceSubstring(Segment seg, string replacement, int replaceFrom, int replaceLength, bool matchCase, bool dontSpoilFormatting, out bool formattingSpoiled, out Segment newseg)
        {
            // The caller's range is in final-text coordinates and is mapped to change-tracked
            // coordinates here. The replacement is not change-tracked, since isTrackingChanges
            // keeps its default.
            CharRange range = seg.FinalRange2ChangeTrackedRange(IntRange.CreateFromStartLength(replaceFrom, replaceLength));

            newseg = ReplaceSubstring(seg, replacement, range, matchCase, dontSpoilFormatting, out formattingSpoiled);

            // False only when the formatting check refused the replacement.
            return newseg != null;
        }

        /// <summary>
        /// Replaces a given range within a segment with a given string.        
        /// </summary>
        /// <param name="replacement">The plain text that replaces the given range.</param>
        /// <param name="isTrackingChanges">TRUE if changes shall be tracked, FALSE otherwise.</param>
        public static Segment ReplaceSubstring(Segment segment, string replacement, CharRange replaceRange, bool matchCase, bool dontSpoilFormatting, out bool formattingSpoiled, bool isTrackingChanges = false, string author = null)
        {
            SegmentFormattingHelper.FormattingData fdata = new SegmentFormattingHelper.FormattingData();

            // The formatting check and the casing work in final-text coordinates. The replacement
            // itself is applied in change-tracked coordinates.
            IntRange r = segment.ChangeTrackedRange2FinalRange(replaceRange);

            // Find the formatting that should be applied based on the formatting in the range to be deleted.
            formattingSpoiled = SegmentFormattingHelper.CheckFormattingSpoiled(segment, r, dontSpoilFormatting, false, out fdata);
            // A refused replacement returns null with formattingSpoiled true.
            if (formattingSpoiled)
                return null;


            if (!matchCase)
                replacement = SegmentFormattingHelper.FindProperCasing(segment, replacement, r);

            SegmentBuilder segBuilder = new SegmentBuilder();

            for (int i = 0; i < replacement.Length; i++)
            {
                char c = replacement[i];
                // A format flag is applied to the whole replacement if fdata reports it for the
                // whole range or for its first word.
                segBuilder.AppendChar(c, fdata.isAllBold || fdata.isFirstWordAllBold,
                                         fdata.isAllItalic || fdata.isFirstWordAllItalic,
                                         fdata.isAllUnderline || fdata.isFirstWordAllUnderline,
                                         fdata.isAllSuperScript || fdata.isFirstWordAllSuperScript,
                                         fdata.isAllSubScript || fdata.isFirstWordAllSubScript);
            }

            var newseg = ReplaceSubsegment(segment, segBuilder.ToSegment(), replaceRange, isTrackingChanges, author);

            // formattingSpoiled is recomputed here. It can be true even though a segment is
            // returned, when the range held an inline tag or mixed formatting.
            formattingSpoiled = fdata.inlineTagInRange || fdata.inconsistentFormattingInRange;
            return newseg;
        }

        /// <summary>
        /// Replaces a given character range within a segment with a given content.
        /// </summary>
        public static Segment ReplaceSubsegment(Segment segment, Segment replacement, CharRange range, bool isTrackingChanges = false, string author = null)
        {
            // range is in change-tracked coordinates. Text before and after it keeps its existing
            // tracking.
            SegmentBuilder sb = new SegmentBuilder();

            sb.AppendSubsegment(segment, CharIndex.Zero, range.Start.Value);

            // One timestamp is shared by the deletion and the insertion, so both record the same
            // edit time.
            var timestamp = new TimeStamp(DateTime.UtcNow);

            // Without tracking, the old content in range is simply left out.
            if (isTrackingChanges)
            {
                Segment deletionSeg = segment.ChangeTrackedSubsegment(range.Start, range.Length);

                insertSegmentAsDeletion(sb, deletionSeg, author, timestamp);
            }

            // With tracking, every element of the replacement is marked as an insertion by author,
            // replacing any tracking it carried.
            ChangeTrackInfo insertion = isTrackingChanges ? new ChangeTrackInfo(author, timestamp, false) : null;

            foreach (var fch in replacement.GetEnumerator())
            {
                if (fch.Value.IsInlineTag)
                    sb.AppendInlineTag(replacement.GetInlineTagAtPos(fch.Index), fch.Value.Flags, insertion);
                else if (fch.Value.IsStructuralTag)
                    sb.AppendStructuralTag(fch.Value.Flags, insertion);
                else
                    sb.AppendFormattedChar(fch.Value, insertion);
            }

            sb.AppendSubsegment(segment, range.End);

            return sb.ToSegment();
        }

        /// <summary>
        /// Marks each element of segment as deleted by author, keeping or merging any tracking it
        /// already has.
        /// </summary>
        private static void insertSegmentAsDeletion(SegmentBuilder sb, Segment segment, string author, TimeStamp timestamp)
        {
            foreach (var fch in segment.GetEnumerator())
            {
                ChangeTrackInfo prev = segment.GetChangeTrackInfoForCharAtIndex(fch.Index);
                ChangeTrackInfo insideOutside = null;

                ChangeTrackInfo deletion = new ChangeTrackInfo(author, timestamp, true);

                // Elements failing this test are insertions by the same author. They are left out
                // of the result instead of being marked deleted.
                if (prev == null || prev.IsDeletion || !prev.Author.Equals(author))
                {
                    // A deletion by author, or an insertion whose embedded deletion is by author,
                    // keeps its info. Another author's insertion gets the new deletion embedded.
                    // Untracked text and another author's deletion become the new deletion.
                    insideOutside = (prev != null)
                                       && ((prev.IsDeletion && prev.Author.Equals(author))
                                          || (prev.EmbeddedDeletion != null && prev.EmbeddedDeletion.Author.Equals(author)))
                                       ? prev : prev != null && !prev.IsDeletion ? new ChangeTrackInfo(prev, deletion) : deletion;

                    // Add as deletion
                    if (fch.Value.IsInlineTag)
                        sb.AppendInlineTag(segment.GetInlineTagAtPos(fch.Index), fch.Value.Flags, insideOutside);
                    else if (fch.Value.IsStructuralTag)
                        sb.AppendStructuralTag(fch.Value.Flags, insideOutside);
                    else
                        sb.AppendFormattedChar(fch.Value, insideOutside);
                }
                // else: is already deletion and thus discarded.
            }
        }


        /// <summary>
        /// The string is trimmed before it is added; the result is unformatted.
        /// </summary>
        public static Segment CreateFromTrimmedString(string text)
        {
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendString(text.Trim());
            return sb.ToSegment();
        }

        /// <summary>
        /// The tags are placed after all of the text, in the order given.
        /// </summary>
        public static Segment CreateFromTrimmedStringAndITags(string text, IEnumerable<InlineTag> itags)
        {
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendString(text.Trim());

            foreach (var t in itags)
                sb.AppendInlineTag(t);

            return sb.ToSegment();
        }


        public SegmentBuilder()
        {
            elements = new List<DecoratedChar>();
        }

        public Segment ToSegment()
        {
            return ToSegment(0, elements.Count);
        }

        public Segment ToSegment(int start, int len)
        {
            return ToSegment(start, len, false, null);
        }

        /// <summary>
        /// charInRtlRange, when given, needs one entry for each element in [start, start+len).
        /// </summary>
        public Segment ToSegment(int start, int len, bool globalRtl, bool[] charInRtlRange)
        {
            // Handle Empty case up-front, to enable assumptions later.
            if (len == 0)
                return Segment.Empty;

            List<SegmentBuilderSection> trackSections = getTrackChangeSections(start, len, charInRtlRange);

            StringBuilder sb = new StringBuilder();

            List<SegmentBuilderSection> actualSections = new List<SegmentBuilderSection>();
            List<ChangeTrackRange> insertions = new List<ChangeTrackRange>();
            List<ChangeTrackRange> deletions = new List<ChangeTrackRange>();

            foreach (var sec in trackSections)
            {
                // Normalization can add or merge characters, so the section's output position and
                // length are read only after it has run.
                sec.NormalizeRTLAndUnicode(globalRtl);

                // From here on StartPos is the position in the output string, which the
                // change-track ranges built below rely on.
                sec.StartPos.Value = sb.Length;
                sb.Append(sec.TextBuilder);
                actualSections.Add(sec);
                // Must follow the StartPos update, since the ranges are built from it.
                addToChangeTrackLists(insertions, deletions, sec);
            }

            // Build final strings
            InlineTag[] tags = null;
            FormattedString fstring = null;
            // A single section's flag array already covers the whole string and is used as is.
            if (actualSections.Count == 1)
            {
                fstring = new FormattedString(sb.ToString(), actualSections[0].Flags);
                tags = actualSections[0].ITags.ToArray();
            }
            else
            {
                List<InlineTag> tagBuffer = new List<InlineTag>();
                // Flags are reassembled by output position because normalization may have changed
                // each section's length.
                byte[] flgs = new byte[sb.Length];
                foreach (var sec in actualSections)
                {
                    int l = sec.TextBuilder.Length;
                    for (int i = 0; i < l; i++)
                        flgs[sec.StartPos.Value + i] = sec.Flags[i];
                    tagBuffer.AddRange(sec.ITags);
                }
                fstring = new FormattedString(sb.ToString(), flgs);
                tags = tagBuffer.ToArray();
            }
            // Done.

            if (insertions.Count == 0 && deletions.Count == 0)
                return new Segment(fstring, tags, null);
            else
                return new Segment(fstring, tags, new ChangeTrackData(insertions.ToArray(), deletions.ToArray()));
        }

        private static void addToChangeTrackLists(List<ChangeTrackRange> insertions, List<ChangeTrackRange> deletions, SegmentBuilderSection sec)
        {
            // Untracked sections add nothing. An insertion with an embedded deletion yields both
            // an insertion range and a deletion range over the same span.
            if (sec.TrackInfo != null)
            {
                if (sec.TrackInfo.IsDeletion)
                    deletions.Add(sec.CreateChangeTrackedRange());
                else
                    insertions.Add(sec.CreateChangeTrackedRange());

                if (sec.TrackInfo.EmbeddedDeletion != null)
                    deletions.Add(sec.CreateEmbeddedChangeTrackedRange());
            }
        }


        /// <summary>
        /// A run of elements sharing one ChangeTrackInfo instance. Flags and CharInRtlRange hold
        /// one entry per character of TextBuilder.
        /// </summary>
        private class SegmentBuilderSection
        {
            public ChangeTrackInfo TrackInfo;
            public CharIndex StartPos;
            public byte[] Flags;

            public StringBuilder TextBuilder = new StringBuilder();
            public List<InlineTag> ITags = new List<InlineTag>();

            public bool[] CharInRtlRange;

            /// <summary>
            /// The bidi step runs first because CharInRtlRange has one entry per original
            /// character, and jamo composition can change the length of the text.
            /// </summary>
            public void NormalizeRTLAndUnicode(bool globalRtl)
            {
                if (CharInRtlRange != null)
                    adjustBidiMarkers(globalRtl);
                doHangulJamoNormalization(ref TextBuilder, ref Flags);
            }

            private void adjustBidiMarkers(bool globalRtl)
            {
                string initialText = TextBuilder.ToString();
                var adjustedText = BiDi.AdjustRTL(initialText, globalRtl, CharInRtlRange);

                TextBuilder = new StringBuilder();
                List<byte> f = new List<byte>();

                // Characters of the adjusted text are matched in order against the original. A
                // match takes the original flags. Any other character counts as added and takes
                // the previous output flags, or those of the first original character, without the
                // marker bit.
                int initialPos = 0;
                while (adjustedText.Length > 0)
                {
                    // Check if char at pos is the same; if it is, append flags, otherwise, this is a char that has been added by processing leave the flags blank.
                    if (initialPos < initialText.Length && adjustedText[0] == initialText[initialPos])
                    {
                        TextBuilder.Append(adjustedText[0]);
                        adjustedText = adjustedText.Remove(0, 1);
                        f.Add(Flags[initialPos]);
                        initialPos++;
                    }
                    else
                    {
                        TextBuilder.Append(adjustedText[0]);
                        adjustedText = adjustedText.Remove(0, 1);
                        if (f.Count > 0)
                            f.Add(SegmentBuilder.clearMarkerFlag(f[f.Count - 1]));
                        else
                            f.Add(SegmentBuilder.clearMarkerFlag(Flags[0]));
                    }
                }

                this.Flags = f.ToArray();
            }

            private static void doHangulJamoNormalization(ref StringBuilder sb, ref byte[] flags)
            {
                string s = sb.ToString();
                // Text without jamo is left untouched, flags included.
                if (!Hangul.HasJamo(s))
                    return;

                List<int> indexMap = new List<int>();
                // indexMap receives, for each original character, the index of the composed
                // character it ended up in.
                string composed = Hangul.Compose(s, indexMap);

                Dictionary<int, int> flagMap = new Dictionary<int, int>(); // Key: New char index. Value: Initial char index.
                // A composed character takes the flags of the first original character mapped to
                // it. Example: three jamo at 0–2 composing into one syllable give indexMap [0, 0,
                // 0] and flagMap {0: 0}.
                for (int i = 0; i < indexMap.Count; i++)
                    if (!flagMap.ContainsKey(indexMap[i]))
                        flagMap.Add(indexMap[i], i); // ONLY the FIRST instance

                byte[] newFlags = new byte[composed.Length];
                for (int i = 0; i < composed.Length; i++)
                    newFlags[i] = flags[flagMap[i]];

                flags = newFlags;
                sb = new StringBuilder(composed);
            }


            public ChangeTrackRange CreateChangeTrackedRange()
            {
                return createChangeTrackedRange(TrackInfo);
            }

            public ChangeTrackRange CreateEmbeddedChangeTrackedRange()
            {
                return createChangeTrackedRange(TrackInfo.EmbeddedDeletion);
            }

            private ChangeTrackRange createChangeTrackedRange(ChangeTrackInfo trackInfo)
            {
                // The length comes from the section's text after normalization.
                FormattedString fstring = new FormattedString(TextBuilder.ToString(), Flags);

                return new ChangeTrackRange(StartPos, fstring.Length, trackInfo.Author, trackInfo.TimeStamp);
            }
        }


        /// <summary>
        /// ITag is set only for inline-tag elements; a null ChangeTrackInfo means untracked.
        /// </summary>
        private struct DecoratedChar
        {
            public char CharValue;
            public byte Flags;
            public InlineTag ITag;
            public ChangeTrackInfo ChangeTrackInfo;
        }

        private string ddt
        {
            get
            {
                string text = "";
                foreach (var pair in elements)
                    text += pair.CharValue;
                return text;
            }
        }


        /// Computes the length of text, discounting inline tags and structural tags
        public int PlainTextLength
        {
            get
            {
                int len = 0;

                foreach (var e in elements)
                {
                    // Markers and deleted characters are not counted. An insertion with an
                    // embedded deletion is still counted because its own IsDeletion is false.
                    if ((e.Flags & FormattedChar.FMT_BIT_MARKER) == 0)
                    {
                        if (e.ChangeTrackInfo == null || e.ChangeTrackInfo.IsDeletion == false)
                            len++;
                    }
                }

                return len;
            }
        }

        /// Count of the number of structural tags.
        public int StructuralTagCount
        {
            get
            {
                int cnt = 0;
                for (int i = 0; i < elements.Count; i++)
                    if (GetElementAt(i).IsStructuralTag)
                        cnt++;
                return cnt;
            }
        }


        /// Sets the builder's capacity
        public int Capacity
        {
            get { return elements.Capacity; }
            set { elements.Capacity = value; }
        }


        /// Add structural tag with the given formatting. This method uses the
        /// previous character's formatting.
        public void AppendStructuralTag(ChangeTrackInfo trackInfo = null)
        {
            // The copied flags may include the last element's marker bit, which is harmless
            // because the marker is set anyway.
            if (elements.Count > 0)
                AppendStructuralTag(elements[elements.Count - 1].Flags, trackInfo);
            else
                AppendStructuralTag(0, trackInfo);
        }

        /// Add structural tag with the given formatting
        public void AppendStructuralTag(bool bold, bool italic, bool underline, bool superscript, bool subscript, ChangeTrackInfo trackInfo = null)
        {
            AppendStructuralTag(getFlagByte(bold, italic, underline, superscript, subscript), trackInfo);
        }

        /// Add structural tag with the given formatting
        public void AppendStructuralTag(byte flags, ChangeTrackInfo trackInfo = null)
        {
            DecoratedChar c = new DecoratedChar();
            c.CharValue = FormattedChar.CHR_StructTag;
            c.ITag = null;

            flags |= FormattedChar.FMT_BIT_MARKER;
            c.Flags = flags;
            c.ChangeTrackInfo = trackInfo;

            elements.Add(c);
        }

        /// Add a string using for the formatting of the last element. Will add
        /// an unformatted string to an empty builder.
        public void AppendString(string str, ChangeTrackInfo trackInfo = null)
        {
            // The last element may be a tag, so its marker bit is cleared; text carrying that bit
            // would throw.
            if (elements.Count > 0)
                AppendString(str, clearMarkerFlag(elements[elements.Count - 1].Flags), trackInfo);
            else
                AppendString(str, 0, trackInfo);
        }

        /// Add a character using for the formatting of the last element. Will
        /// add an unformatted string to an empty builder.
        public void AppendChar(char c)
        {
            AppendChar(c, null);
        }

        /// Add a character using for the formatting of the last element. Will
        /// add an unformatted string to an empty builder.
        public void AppendChar(char c, ChangeTrackInfo trackInfo)
        {
            if (elements.Count > 0)
                AppendChar(c, clearMarkerFlag(elements[elements.Count - 1].Flags), trackInfo);
            else
                AppendChar(c, 0, trackInfo);
        }

        /// Append a FormattedString
        public void Append(FormattedString fString)
        {
            // Only the character values are used. fString's own flags are dropped and each
            // character takes the previous element's formatting.
            for (int i = 0; i < fString.Length;
                 i++)
                AppendChar(fString[i].CharValue);
        }

        /// <summary>
        /// Appends to this SegmentBuilder this formatted string, the provided segment plus an optional ending structural tag.
        /// </summary>
        public void Append(FormattedString startingWhitespaces, Segment seg,
                           FormattedString endingWhitespaces, bool appendOneEndingStructTag)
        {
            // The closing structural tag copies the formatting of the last appended element.
            AppendFormattedString(startingWhitespaces);
            AppendSegment(seg);
            AppendFormattedString(endingWhitespaces);
            if (appendOneEndingStructTag)
                AppendStructuralTag();
        }

        /// Append a Segment
        public void AppendSegment(Segment seg)
        {
            // Keeps seg's change tracking.
            AppendSubsegment(seg, CharIndex.Zero, seg.Text.Length);
        }

        /// Add a formatted string using custom formatting (char formatting flags,
        /// not marker bits).
        public void AppendString(string str, byte flags, ChangeTrackInfo trackInfo = null)
        {
            // The marker bit identifies tags, so text may not carry it.
            if ((flags & FormattedChar.FMT_BIT_MARKER) != 0)
                throw new ArgumentException("FMT_BIT_MARKER is not permitted on text");

            foreach (char c in str)
                AppendChar(c, flags, trackInfo);
        }

        public void AppendInlineTag(InlineTag it)
        {
            AppendInlineTag(it, null);
        }

        /// Add an inline tag using the formatting of the last element. Will
        /// end up unformatted if the builder is empty. 
        public void AppendInlineTag(InlineTag it, ChangeTrackInfo trackInfo)
        {
            if (elements.Count > 0)
                AppendInlineTag(it, clearMarkerFlag(elements[elements.Count - 1].Flags), trackInfo);
            else
                AppendInlineTag(it, 0, trackInfo);
        }

        /// Add an inline tag using custom formatting
        public void AppendInlineTag(InlineTag it,
                                                bool bold, bool italic, bool underline,
                                                bool superscript, bool subscript, ChangeTrackInfo trackInfo = null)
        {
            AppendInlineTag(it, getFlagByte(bold, italic, underline, superscript, subscript), trackInfo);
        }

        /// Add an formatted character
        public void AppendChar(char c, bool bold, bool italic, bool underline,
                               bool superscript, bool subscript, ChangeTrackInfo trackInfo = null)
        {
            AppendChar(c, getFlagByte(bold, italic, underline, superscript, subscript), trackInfo);
        }

        /// Add a formatted string
        public void AppendString(string str, bool bold, bool italic, bool underline,
                                 bool superscript, bool subscript, ChangeTrackInfo trackInfo = null)
        {
            AppendString(str, getFlagByte(bold, italic, underline, superscript, subscript), trackInfo);
        }

        private static byte clearMarkerFlag(byte flag)
        {
            // unchecked is needed because ~ on a byte yields a negative int.
            byte mask = unchecked((byte)~FormattedChar.FMT_BIT_MARKER);
            return (byte)(flag & mask);
        }

        private static byte getFlagByte(bool bold, bool italic, bool underline,bool superscript, bool subscript)
        {
            byte flags = 0;

            if (bold)      flags |= FormattedChar.FMT_BIT_BOLD;
            if (italic)    flags |= FormattedChar.FMT_BIT_ITALIC;
            if (underline) flags |= FormattedChar.FMT_BIT_UNDERLINE;
            if (superscript) flags |= FormattedChar.FMT_BIT_SUPER;
            if (subscript) flags |= FormattedChar.FMT_BIT_SUB;

            return flags;
        }

        /// <summary>
        /// Rebuilt from the format properties, so the marker bit is never copied; callers add it
        /// back for tags.
        /// </summary>
        private static byte getFlagByte(FormattedChar ch)
        {
            byte flags = 0;

            if (ch.IsFmtBold) flags |= FormattedChar.FMT_BIT_BOLD;
            if (ch.IsFmtItalic) flags |= FormattedChar.FMT_BIT_ITALIC;
            if (ch.IsFmtUnderline) flags |= FormattedChar.FMT_BIT_UNDERLINE;
            if (ch.IsFmtSuper) flags |= FormattedChar.FMT_BIT_SUPER;
            if (ch.IsFmtSub) flags |= FormattedChar.FMT_BIT_SUB;

            return flags;
        }

        /// Add a character with custom formatting
        public void AppendChar(char c, byte flags, ChangeTrackInfo trackInfo = null)
        {
            if ((flags & FormattedChar.FMT_BIT_MARKER) != 0)
                throw new ArgumentException("FMT_BIT_MARKER is not permitted on text");

            DecoratedChar dc = new DecoratedChar();
            dc.CharValue = c;
            dc.ITag = null;
            dc.Flags = flags;
            dc.ChangeTrackInfo = trackInfo;

            elements.Add(dc);
        }

        /// Add an inline tag with custom formatting
        public void AppendInlineTag(InlineTag it, byte flags, ChangeTrackInfo trackInfo = null)
        {
            if (it == null)
                throw new ArgumentNullException("it");

            DecoratedChar dc = new DecoratedChar();
            dc.CharValue = FormattedChar.CHR_InlineTag;
            dc.ITag = it;

            flags |= FormattedChar.FMT_BIT_MARKER;
            dc.Flags = flags;
            dc.ChangeTrackInfo = trackInfo;

            elements.Add(dc);
        }

        public void AppendFormattedChar(FormattedChar c, ChangeTrackInfo trackInfo = null)
        {
            if (c.IsInlineTag)
                throw new ArgumentException(
                    "Inline tags cannot be added as formatted characters; use proper Append function.");
            // Structural tags go through AppendStructuralTag so the marker bit is set again.
            if (c.IsStructuralTag)
                AppendStructuralTag(getFlagByte(c), trackInfo);
            else
                AppendChar(c.CharValue, getFlagByte(c), trackInfo);
        }

        /// <summary>
        /// Adds the given formatted string to the builder.
        /// </summary>
        public void AppendFormattedString(FormattedString fs)
        {
            foreach (FormattedChar fch in fs)
                AppendFormattedChar(fch);
        }

        /// <summary>
        /// pos may equal Length, which appends.
        /// </summary>
        public void InsertFormattedChar(int pos, FormattedChar c, ChangeTrackInfo trackInfo = null)
        {
            if (pos < 0 || pos > elements.Count)
                throw new ArgumentOutOfRangeException("pos");

            if (c.IsInlineTag)
                throw new ArgumentException("Inline tags cannot be inserted as formatted characters; use proper Insert function.");
            if (c.IsStructuralTag)
            {
                DecoratedChar dc = new DecoratedChar();
                dc.CharValue = FormattedChar.CHR_StructTag;
                dc.ITag = null;
                dc.Flags = getFlagByte(c);
                dc.Flags |= FormattedChar.FMT_BIT_MARKER;
                dc.ChangeTrackInfo = trackInfo;
                elements.Insert(pos, dc);
            }
            else
            {
                DecoratedChar dc = new DecoratedChar();
                dc.CharValue = c.CharValue;
                dc.ITag = null;
                dc.Flags = getFlagByte(c);
                dc.ChangeTrackInfo = trackInfo;
                elements.Insert(pos, dc);
            }
        }

        /// <summary>
        /// The element's flags and tracking are kept; only the character changes.
        /// </summary>
        public void ReplaceCharacterAt(int pos, char c)
        {
            if (pos < 0 || pos >= elements.Count)
                throw new ArgumentOutOfRangeException("pos");

            if ((elements[pos].Flags & FormattedChar.FMT_BIT_MARKER) != 0)
                throw new ArgumentException("Cannot replace a marker with a character.");
            if (elements[pos].ITag != null)
                throw new ArgumentException("Cannot replace a marker with a character.");

            DecoratedChar dc = elements[pos];
            dc.CharValue = c;
            elements[pos] = dc;
        }

        public void InsertInlineTag(int pos, InlineTag it, FormattedChar c, ChangeTrackInfo trackInfo = null)
        {
            if (pos < 0 || pos > elements.Count)
                throw new ArgumentOutOfRangeException("pos");

            DecoratedChar dc = new DecoratedChar();
            dc.CharValue = FormattedChar.CHR_InlineTag;
            dc.ITag = it;

            // Format bits come from c, and the marker bit is added on top.
            dc.Flags = getFlagByte(c);
            dc.Flags |= FormattedChar.FMT_BIT_MARKER;
            dc.ChangeTrackInfo = trackInfo;

            elements.Insert(pos, dc);
        }

        /// Set the formatting of a chunk of text
        public void SetFormatting(int start, int length, byte flags, bool value)
        {
            if ((flags & FormattedChar.FMT_BIT_MARKER) != 0)
                throw new ArgumentException(
                    "Function cannot be used to change marker flag.");

            // Example: flags BOLD gives a mask that clears only the bold bit, and the second pass
            // sets it again if value is true. Other bits, the marker included, are untouched.
            byte mask = (byte)(0xFF ^ flags);

            // The loop compares with !=, so length must not be negative and start + length must
            // lie within the builder.
            for (int i = start; i != start + length; i++)
            {
                DecoratedChar dc = elements[i];

                dc.Flags &= mask;
                elements[i] = dc;
            }

            if (value)
            {
                for (int i = start; i != start + length; i++)
                {
                    DecoratedChar dc = elements[i];
                    dc.Flags |= flags;
                    elements[i] = dc;
                }
            }
        }

        /// Remove a character at the given position
        public FormattedChar RemoveAt(int pos)
        {
            // Inline tags cannot be removed here, but structural tags can. The returned char keeps
            // its flags, marker included; the tracking info is lost.
            if (pos < 0 || pos >= elements.Count)
                throw new ArgumentOutOfRangeException("pos");

            DecoratedChar c = elements[pos];

            if (c.ITag != null)
                throw new InvalidOperationException(
                    "Function cannot be used to remove an inline tag.");

            elements.RemoveAt(pos);
            return new FormattedChar(c.CharValue, c.Flags);
        }

        /// Get a non-inline element at the given position
        public FormattedChar GetElementAt(int pos)
        {
            // For an inline tag this returns only its placeholder char and flags; GetInlineTagAt
            // returns the tag itself.
            if (pos < 0 || pos >= elements.Count)
                throw new ArgumentOutOfRangeException("pos");

            DecoratedChar c = elements[pos];
            return new FormattedChar(c.CharValue, c.Flags);
        }

        // Retrieve an InlineTag from the Segment at a given position.
        public InlineTag GetInlineTagAt(int pos)
        {
            if (pos < 0 || pos >= elements.Count)
                throw new ArgumentOutOfRangeException("pos");
            DecoratedChar c = elements[pos];
            if (c.CharValue != FormattedChar.CHR_InlineTag)
                throw new ArgumentException("not an Inline Tag");

            return c.ITag;
        }


        /// <summary>
        /// Determines whether the specified position is white space.        
        /// </summary>
        public bool IsWhiteSpace(int pos)
        {
            if (pos < 0 || pos >= elements.Count)
                throw new ArgumentOutOfRangeException("pos");

            FormattedChar c = GetElementAt(pos);
            // Markers never count as whitespace.
            return ((!c.IsMarker) && CharType.IsWhiteSpace(c.CharValue));
        }

        /// <summary>
        /// Removes all formatting from characters in the segment
        /// </summary>
        public void RemoveAllCharFormats()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                DecoratedChar c = elements[i];

                byte flags = 0;
                // preserve markers
                if ((c.Flags & FormattedChar.FMT_BIT_MARKER) != 0)
                    flags |= FormattedChar.FMT_BIT_MARKER;

                elements[i] = new DecoratedChar() { CharValue = c.CharValue, ITag = c.ITag, Flags = flags, ChangeTrackInfo = c.ChangeTrackInfo };
            }
        }

        /// <summary>
        /// Removes all formatting from characters in the segment except for the given formatting(s)
        /// </summary>
        /// <param name="flags">A set of formatting flags (FormattedString.FMT_BIT_*)
        /// indicating which formatting to keep</param>
        public void KeepOnlyCharFormatsOfType(byte flags)
        {
            // Keeping the marker bit in the mask stops tags from turning into plain text.
            flags |= FormattedChar.FMT_BIT_MARKER; // preserve markers

            for (int i = 0; i < elements.Count; i++)
            {
                DecoratedChar c = elements[i];

                elements[i] = new DecoratedChar() { CharValue = c.CharValue, ITag = c.ITag, Flags = (byte)(c.Flags & flags), ChangeTrackInfo = c.ChangeTrackInfo };
            }
        }

        /// <summary>
        /// Changes all character formatting to the specified format.
        /// Does not affect markers.
        /// </summary>
        public void SetFormatingOfAllChars(byte flags)
        {
            flags &= unchecked((byte)~FormattedChar.FMT_BIT_MARKER); // don't set markers

            for (int i = 0; i < elements.Count; i++)
            {
                DecoratedChar c = elements[i];

                byte fl = (byte)(flags | (c.Flags & FormattedChar.FMT_BIT_MARKER)); // preserve  markers

                elements[i] = new DecoratedChar() { CharValue = c.CharValue, ITag = c.ITag, Flags = fl, ChangeTrackInfo = c.ChangeTrackInfo };
            }
        }


        /// <summary>
        /// Removes all formatting from structural/inline tags in the segment
        /// </summary>
        public void RemoveAllCharFormatsFromMarkers()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                DecoratedChar c = elements[i];
                if ((c.Flags & FormattedChar.FMT_BIT_MARKER) != 0)
                {
                    // Only elements with both the marker bit and a tag placeholder char are reset
                    // to the bare marker.
                    if (c.CharValue == FormattedChar.CHR_InlineTag || c.CharValue == FormattedChar.CHR_StructTag)
                    {
                        byte flags = FormattedChar.FMT_BIT_MARKER;

                        elements[i] = new DecoratedChar() { CharValue = c.CharValue, ITag = c.ITag, Flags = flags, ChangeTrackInfo = c.ChangeTrackInfo };
                    }
                }
            }
        }

        /// <summary>
        /// Back-propogates character formatting flags to preceding inline/structural tags.
        /// This means that in a fully formatted segment, everytime a formatting is enabled (or disabled)
        /// it will be indicated in tags (even if the tags are empty).
        /// </summary>
        public void BackPropFormatsToTags()
        {
            // Each run of consecutive tags takes the formatting of the text character right after
            // it. Example: [tag, tag, bold 'a'] makes both tags bold and clears their other format
            // bits. Tags with no text after them keep their formatting.
            int startTag = -1; // first of a sequence of consecutive tags
            int endTag = -1; // last of a sequence of consecutive tags

            for (int i = 0; i != elements.Count; i++)
            {
                DecoratedChar c = elements[i];
                if ((c.Flags & FormattedChar.FMT_BIT_MARKER) != 0)
                {
                    if (startTag == -1)
                        startTag = i;
                    endTag = i;
                }
                else if ((i - 1 == endTag) && (i != 0))
                {
                    // Reached only for the first text char after a tag run. The i != 0 test keeps
                    // element 0 from matching the initial endTag of -1.
                    bool bold = (c.Flags & FormattedChar.FMT_BIT_BOLD) != 0;
                    bool italic = (c.Flags & FormattedChar.FMT_BIT_ITALIC) != 0;
                    bool underline = (c.Flags & FormattedChar.FMT_BIT_UNDERLINE) != 0;
                    bool super = (c.Flags & FormattedChar.FMT_BIT_SUPER) != 0;
                    bool sub = (c.Flags & FormattedChar.FMT_BIT_SUB) != 0;

                    // set formatting of previous tags
                    SetFormatting(startTag, endTag - startTag + 1, FormattedChar.FMT_BIT_BOLD, bold);
                    SetFormatting(startTag, endTag - startTag + 1, FormattedChar.FMT_BIT_ITALIC, italic);
                    SetFormatting(startTag, endTag - startTag + 1, FormattedChar.FMT_BIT_UNDERLINE, underline);
                    SetFormatting(startTag, endTag - startTag + 1, FormattedChar.FMT_BIT_SUPER, super);
                    SetFormatting(startTag, endTag - startTag + 1, FormattedChar.FMT_BIT_SUB, sub);
                    startTag = endTag = -1;
                }
            }
        }

        /// Produces a new builder by copying a subsequence of the builder.
        public SegmentBuilder Subsegment(int start, int length)
        {
            // length must be positive and the range inside the builder, so a zero length throws.
            // Track info instances are shared by reference with the copy, which keeps their
            // grouping into sections.
            if (start < 0 || start >= Length)
                throw new ArgumentException("Start position outside text.");
            if (start + length > Length)
                throw new ArgumentException("End of requested range beyond end of text.");
            if (length <= 0)
                throw new ArgumentException("Length must be greater than zero.");

            SegmentBuilder seg = new SegmentBuilder();
            seg.elements.Capacity = length;

            for (int i = start; i != start + length; i++)
            {
                DecoratedChar ch = elements[i];
                DecoratedChar newChar = new DecoratedChar() { CharValue = ch.CharValue, Flags = ch.Flags, ITag = ch.ITag, ChangeTrackInfo = ch.ChangeTrackInfo };
                seg.elements.Add(newChar);
            }

            return seg;
        }

        /// <summary>
        /// Trims leading and trailing whitespace from the builder.
        /// </summary>
        public void TrimWhitespace()
        {
            FormattedString head, tail;
            TrimWhitespace(out head, out tail);
        }

        /// <summary>
        /// Trims leading and trailing whitespace from the builder.
        /// Stores the removed strings to startingWS and endingWS
        /// </summary>
        public void TrimWhitespace(out FormattedString startingWS, out FormattedString endingWS)
        {
            // Each end stops at the first tag or non-whitespace char. Example: "  ab " removes 2
            // from the front and 1 from the back.
            int pos = 0;
            while (pos != elements.Count)
            {
                DecoratedChar c = elements[pos];
                if (((c.Flags & FormattedChar.FMT_BIT_MARKER) != 0) || !char.IsWhiteSpace(c.CharValue))
                    break;
                pos++;
            }
            int startLength = pos;

            int endPos = elements.Count;
            // When the front scan consumed everything, the back scan is skipped: all whitespace
            // goes to startingWS and endingWS is empty.
            if (startLength != elements.Count)
            {
                endPos = elements.Count - 1;
                while (endPos >= 0)
                {
                    DecoratedChar c = elements[endPos];
                    if (((c.Flags & FormattedChar.FMT_BIT_MARKER) != 0) ||
                        !char.IsWhiteSpace(c.CharValue))
                        break;
                    endPos--;
                }
                endPos++;
            }
            int endLength = elements.Count - endPos;



            StringBuilder startBuilder = new StringBuilder(startLength);
            byte[] startFlags = new byte[startLength];
            for (int i = 0; i != startLength; i++)
            {
                startBuilder.Append(elements[i].CharValue);
                // The removed whitespace keeps its flags but loses change tracking.
                startFlags[i] = elements[i].Flags;
            }

            StringBuilder endBuilder = new StringBuilder(endLength);
            byte[] endFlags = new byte[endLength];
            for (int i = endPos; i != elements.Count; i++)
            {
                endBuilder.Append(elements[i].CharValue);
                endFlags[i - endPos] = elements[i].Flags;
            }

            startingWS = new FormattedString(startBuilder.ToString(), startFlags);
            endingWS = new FormattedString(endBuilder.ToString(), endFlags);


            if (endLength > 0) elements.RemoveRange(elements.Count - endLength, endLength);
            if (startLength > 0) elements.RemoveRange(0, startLength);
        }

        /// <summary>
        /// Trims whitespace from the beginning and end of this builder and of the target builder, as far as both
        /// have whitespace (and no tags) at the same positions counted from the start and from the end.
        /// The whitespace removed from this builder is stored to startingWS and endingWS.
        /// </summary>
        public void TrimCommonWhitespace(ref SegmentBuilder targetSegment, 
                                         out FormattedString startingWS, 
                                         out FormattedString endingWS)
        {
            // The k-th char from the start, or from the end, is removed only if it is untagged
            // whitespace in both builders, so each builder loses the same count. Only this
            // builder's removed text is returned.
            int pos = 0;
            int max = Math.Min(elements.Count, targetSegment.elements.Count);
            while (pos < max)
            {
                DecoratedChar c = elements[pos];
                DecoratedChar t = targetSegment.elements[pos];
                if (((c.Flags & FormattedChar.FMT_BIT_MARKER) != 0) 
                    || ((t.Flags & FormattedChar.FMT_BIT_MARKER) != 0)
                    || !char.IsWhiteSpace(c.CharValue)
                    || !char.IsWhiteSpace(t.CharValue))
                    break;
                pos++;
            }
            int startLength = pos;

            int endPos = 0;
            // The end scan is skipped when the front scan reached the shorter builder's length,
            // and never reaches into the part the front scan took.
            if (startLength != max)
            {
                endPos = 0;
                while (endPos < max - startLength)
                {
                    DecoratedChar c = elements[elements.Count - 1 - endPos];
                    DecoratedChar t = targetSegment.elements[targetSegment.elements.Count - 1 - endPos];
                    if (((c.Flags & FormattedChar.FMT_BIT_MARKER) != 0)
                        || (t.Flags & FormattedChar.FMT_BIT_MARKER) != 0
                        || !char.IsWhiteSpace(c.CharValue)
                        || !char.IsWhiteSpace(t.CharValue))
                        break;
                    endPos++;
                }
            }
            int endLength = endPos;



            StringBuilder startBuilder = new StringBuilder(startLength);
            byte[] startFlags = new byte[startLength];
            for (int i = 0; i != startLength; i++)
            {
                startBuilder.Append(elements[i].CharValue);
                startFlags[i] = elements[i].Flags;
            }

            StringBuilder endBuilder = new StringBuilder(endLength);
            byte[] endFlags = new byte[endLength];
            for (int i = 0; i < endPos; i++)
            {
                endBuilder.Append(elements[elements.Count - endLength + i].CharValue);
                endFlags[i] = elements[elements.Count - endLength + i].Flags;
            }

            startingWS = new FormattedString(startBuilder.ToString(), startFlags);
            endingWS = new FormattedString(endBuilder.ToString(), endFlags);


            if (endLength > 0)
            {
                elements.RemoveRange(elements.Count - endLength, endLength);
                targetSegment.elements.RemoveRange(targetSegment.elements.Count - endLength, endLength);
            }
            if (startLength > 0)
            {
                elements.RemoveRange(0, startLength);
                targetSegment.elements.RemoveRange(0, startLength);
            }

        }

        /// <summary>
        /// Adding string into segment
        /// </summary>
        public static Segment CreateFromString(string text)
        {
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendString(text);
            return sb.ToSegment();
        }

        /// <summary>
        /// Creates a change tracked segment in which the given segment will exist as an insertion.
        /// </summary>
        public static Segment CreateFullInsertionOfSegment(Segment seg, string auhtor)
        {
            // Any tracking seg had is replaced by one range over its whole length, stamped with
            // the current UTC time.
            var ctd = new ChangeTrackData(new ChangeTrackRange[] { new ChangeTrackRange(CharIndex.Zero, seg.Length, auhtor, TimeStamp.UtcNow) }, null);
            return new Segment(seg.Text, seg.ITags, ctd);
        }


        /// <summary>
        /// Creates a change tracked segment in which the given segment will exist as a deletion.
        /// </summary>
        public static Segment CreateFullDeletionOfSegment(Segment seg, string auhtor)
        {
            var ctd = new ChangeTrackData(null, new ChangeTrackRange[] { new ChangeTrackRange(CharIndex.Zero, seg.Length, auhtor, TimeStamp.UtcNow) });
            return new Segment(seg.Text, seg.ITags, ctd);
        }


        /// <summary>
        /// Determines whether the entire segment is covered by insertions.
        /// </summary>
        public static bool IsFullInsertion(Segment s)
        {
            // An empty list gives false. Otherwise every position must be covered by some range.
            if (s.Insertions.Length == 0)
                return false;

            return isSegmentFullyCoveredByRanges(s.Length, s.Insertions);
        }

        /// <summary>
        /// Determines whether the entire segment is covered by deletions.
        /// </summary>
        public static bool IsFullDeletion(Segment s)
        {
            if (s.Deletions.Length == 0)
                return false;

            return isSegmentFullyCoveredByRanges(s.Length, s.Deletions);
        }


        /// <summary>
        /// Determines whether a segment of the given length is fully covered by the given ranges.
        /// </summary>
        private static bool isSegmentFullyCoveredByRanges(int length, ChangeTrackRange[] ranges)
        {
            bool[] covered = ChangeTrackData.BuildBoolArrayFromRanges(length, ranges);

            foreach (bool b in covered)
                if (!b)
                    return false;

            return true;
        }
    }
}
