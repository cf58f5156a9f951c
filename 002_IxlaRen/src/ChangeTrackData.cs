/*
 * Records tracked changes over a text whose characters include both the inserted and the deleted
 * runs. ChangeTrackRange is one run with its author and time stamp. ChangeTrackData holds the
 * insertion and deletion runs as positions in that combined text. Every set of runs passes through
 * NormalizedRanges, which sorts them, checks them, joins touching runs and cuts deletions at
 * insertion boundaries. BuildFinalMarkup and BuildOriginalMarkup derive the text and inline tags
 * without the deleted or without the inserted characters. Saving writes the runs plus the deleted
 * characters and tags, so loading can start from the final text and tags and rebuild the combined
 * version.
 */
namespace IxlaRen
{
    using IxlaRen.Core_Structures;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// One run of tracked characters: Length characters from Start, with the author and time of the
    /// change. The fields are readonly, so a changed run is always a new instance, as
    /// NormalizedRanges creates when it splits or joins runs.
    /// </summary>
    public class ChangeTrackRange : ICompactSerializable
    {
        public readonly CharIndex Start;
        public readonly int Length;
        public readonly string Author;
        public readonly TimeStamp TimeStamp;

        public CharIndex LastPositionInRange
        {
            // Inclusive end position: Start 5 with Length 3 gives 7.
            get { return this.Start + this.Length - 1; }
        }

        public CharRange Range
        {
            get { return CharRange.CreateFromStartLength(this.Start, this.Length); }
        }

        #region ICompactSerializable Members

        /// <summary>
        /// Writes start, length, author and time in that order, and the ByteBuffer constructor
        /// below reads them back in the same order, so the two must change together.
        /// </summary>
        public void CompactSave(ByteBuffer buf)
        {
            buf.WriteCompactNumber(this.Start.Value);
            buf.WriteCompactNumber(this.Length);
            buf.WriteString(this.Author);
            buf.WriteUint(this.TimeStamp.Time);
        }

        public ChangeTrackRange(ByteBuffer buf)
        {
            this.Start.Value = buf.ReadCompactNumber();
            this.Length = buf.ReadCompactNumber();
            this.Author = buf.ReadString();
            this.TimeStamp = new TimeStamp(buf.ReadUint());
        }

        #endregion ICompactSerializable Members

        public ChangeTrackRange(CharIndex start, int len, string author, TimeStamp changetime)
        {
            this.Start = start;
            this.Length = len;
            this.Author = author;
            this.TimeStamp = changetime;
        }

        /// <summary>
        /// Cache for GetHashCode, filled on the first call and reused afterwards; the range's own
        /// fields are readonly.
        /// </summary>
        private int hash;
        private bool hashCalculated;

        public override int GetHashCode()
        {
            if (this.hashCalculated) { return this.hash; }

            this.hash = SegmentHashCalculator.GetChangeTrackRangeHashCode(this, ChangeTrackRangeComparer.EqualityMode.FullContent);
            this.hashCalculated = true;
            return hash;
        }

        /// <summary>
        /// Null equals only null. Differing hashes reject early; otherwise start, length, author
        /// and time stamp must all match.
        /// </summary>
        public static bool Equals(ChangeTrackRange r1, ChangeTrackRange r2)
        {
            if (r1 == null) { return r2 == null; }
            if (r2 == null) { return false; }
            if (r1.GetHashCode() != r2.GetHashCode()) { return false; }
            if (r1.Start.Value != r2.Start.Value) { return false; }
            if (r1.Length != r2.Length) { return false; }
            if (r1.Author != r2.Author) { return false; }
            if (!r1.TimeStamp.Equals(r2.TimeStamp)) { return false; }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (!(obj is ChangeTrackRange)) { return false; }

            return Equals(this, obj as ChangeTrackRange);
        }
    }

    /// <summary>
    /// Insertion and deletion runs over the combined text, plus texts derived from it. The run
    /// arrays are normalized in the constructors and never replaced. FinalText and FinalITags are
    /// set by BuildFinalMarkup or the loading constructor; OriginalText and OriginalITags are set
    /// only by BuildOriginalMarkup.
    /// </summary>
    public class ChangeTrackData
    {
        /// <summary>
        /// Bit positions in the flag set written first by CompactSave; each one tells whether the
        /// matching section follows.
        /// </summary>
        private const int hasInsertionsPos = 1;
        private const int hasDeletionsPos = 2;
        private const int hasDeletedITagsPos = 3;
        private const int hasDeletedTextPos = 4;

        public readonly ChangeTrackRange[] Insertions;
        public readonly ChangeTrackRange[] Deletions;

        public FormattedString FinalText;
        public InlineTag[] FinalITags;
        public FormattedString OriginalText;
        public InlineTag[] OriginalITags;

        #region ICompactSerializable Members

        /// <summary>
        /// Takes the combined text and tags and needs FinalText and FinalITags set beforehand, for
        /// example by BuildFinalMarkup, because the counts of deleted characters and tags come from
        /// the length differences. The sections follow in flag order, which is the order the
        /// loading constructor checks them.
        /// </summary>
        public void CompactSave(ByteBuffer buf, FormattedString trackedText, InlineTag[] trackedITags)
        {
            CompactSerializationHelper serHelper = new CompactSerializationHelper(buf, false, false);
            if (this.Insertions != null && this.Insertions.Length != 0) { serHelper.SetFlag(hasInsertionsPos); }
            if (this.Deletions != null && this.Deletions.Length != 0) { serHelper.SetFlag(hasDeletionsPos); }
            // Example: 5 combined tags and 3 final tags give 2 deleted tags; 0 or fewer leaves the
            // flag clear.
            int deletedITagCount = (trackedITags.Length - this.FinalITags.Length);
            if (deletedITagCount > 0) { serHelper.SetFlag(hasDeletedITagsPos); }
            int deletedCharCnt = (trackedText.Length - this.FinalText.Length);
            if (deletedCharCnt > 0) { serHelper.SetFlag(hasDeletedTextPos); }
            serHelper.SaveFlags();

            if (serHelper.IsFlagSet(ChangeTrackData.hasInsertionsPos))
            {
                buf.CompactSaveArray<IxlaRen.ChangeTrackRange>(this.Insertions, false);
            }

            if (serHelper.IsFlagSet(ChangeTrackData.hasDeletionsPos))
            {
                buf.CompactSaveArray<IxlaRen.ChangeTrackRange>(this.Deletions, false);
            }

            if (serHelper.IsFlagSet(hasDeletedITagsPos))
            {
                buf.WriteCompactNumber(deletedITagCount);
                // FinalITags holds the same tag objects as trackedITags, in the same order, minus
                // the deleted ones. A reference match advances pos and skips the tag, and every
                // other tag is a deleted one and is written. The count is written before the tags.
                int pos = 0;
                for (int i = 0; i < trackedITags.Length; i++)
                {
                    if (pos < this.FinalITags.Length && ReferenceEquals(trackedITags[i], this.FinalITags[pos]))
                    {
                        pos++;
                        continue;
                    }

                    trackedITags[i].CompactSave(buf);
                }
            }

            if (!serHelper.IsFlagSet(hasDeletedTextPos)) { return; }

            // Only characters inside deletion runs are written, run by run in array order, as a
            // char code followed by a flags byte. The loader reads them back in that same order.
            foreach (ChangeTrackRange ctje in this.Deletions)
            {
                for (int i = 0; i < ctje.Length; i++)
                {
                    FormattedChar fc = trackedText[ctje.Start + i];
                    buf.WriteCompactNumber(fc.CharValue);
                    buf.WriteByte(fc.Flags);
                }
            }
        }

        /// <summary>
        /// On entry, trackedText and trackedITags hold the final text and tags, and these become
        /// FinalText and FinalITags. When deleted tags were saved, trackedITags is replaced by a
        /// larger array. When deleted text was saved, trackedText is replaced by the combined text,
        /// and the tag array is filled in step with it.
        /// </summary>
        public ChangeTrackData(ByteBuffer buf, ref FormattedString trackedText, ref InlineTag[] trackedITags)
        {
            FinalITags = trackedITags;
            FinalText = trackedText;

            CompactSerializationHelper serHelper = new CompactSerializationHelper(buf);
            ChangeTrackRange[] insertions = null;
            ChangeTrackRange[] deletions = null;

            if (serHelper.IsFlagSet(ChangeTrackData.hasInsertionsPos))
            {
                insertions = buf.CreateAndCompactLoadArray<IxlaRen.ChangeTrackRange>(false, b => { return new ChangeTrackRange(b); });
            }

            if (serHelper.IsFlagSet(ChangeTrackData.hasDeletionsPos))
            {
                deletions = buf.CreateAndCompactLoadArray<IxlaRen.ChangeTrackRange>(false, b => { return new ChangeTrackRange(b); });
            }

            // After normalization the deletions are sorted by start. The rebuild below depends on
            // this, because it walks the runs in ascending order and reads their characters in the
            // order CompactSave wrote them.
            NormalizedRanges nr = new NormalizedRanges(insertions, deletions);
            this.Insertions = nr.Insertions;
            this.Deletions = nr.Deletions;

            bool hasDeletedITags = serHelper.IsFlagSet(hasDeletedITagsPos);
            var deletedITags = Segment.EmptyITagArray;
            if (hasDeletedITags)
            {
                deletedITags = buf.CreateAndCompactLoadArray<InlineTag>(false, b => { return new InlineTag(b); });
                // Room for the final tags plus the deleted ones; copyChar fills it in
                // combined-text order.
                trackedITags = new InlineTag[this.FinalITags.Length + deletedITags.Length];
            }
            if (!serHelper.IsFlagSet(hasDeletedTextPos)) { return; }
            int charsToAdd = 0;
            // Example: a final text of 10 characters and deletions of lengths 2 and 3 give a
            // combined length of 15.
            foreach (ChangeTrackRange ctr in Deletions) { charsToAdd += ctr.Length; }
            int totalNewTextLength = this.FinalText.Length + charsToAdd;
            StringBuilder sb = new StringBuilder(totalNewTextLength);
            byte[] flags = new byte[totalNewTextLength];
            int outpos = 0;
            int myPos = 0;
            int tagPos = 0;
            int finalTagPos = 0;
            int deletedTagPos = 0;
            // Deletion starts are positions in the combined text. Final characters are copied
            // until the output reaches the run's start, and then the run's characters are read
            // from the buffer. Example: final text abc with one deletion at start 1 holding XY
            // copies a, reads X and Y into positions 1 and 2, and the loop after this copies b and
            // c, giving aXYbc.
            foreach (ChangeTrackRange ctje in Deletions)
            {
                while (outpos < ctje.Start.Value)
                {
                    FormattedChar fc = this.FinalText[myPos++];
                    this.copyChar(sb, flags, fc, this.FinalITags, ref trackedITags, ref outpos, ref tagPos, ref finalTagPos);
                }
                for (int i = 0; i < ctje.Length; i++)
                {
                    FormattedChar fc = new FormattedChar((char)buf.ReadCompactNumber(), buf.ReadByte());
                    this.copyChar(sb, flags, fc, deletedITags, ref trackedITags, ref outpos, ref tagPos, ref deletedTagPos);
                }
            }
            // Copies the final characters that follow the last deletion run.
            while (myPos < this.FinalText.Length)
            {
                FormattedChar fc = this.FinalText[myPos++];
                this.copyChar(sb, flags, fc, this.FinalITags, ref trackedITags, ref outpos, ref tagPos, ref finalTagPos);
            }

            trackedText = new FormattedString(sb.ToString(), flags);
        }

        /// <summary>
        /// Appends one character and writes its flags at idx. An inline-tag character also takes
        /// the next tag from myITags, at myTagPoz, and stores it at tagPoz in trackedITags.
        /// Separate indexes for the final and the deleted tags let each source advance only for its
        /// own characters.
        /// </summary>
        private void copyChar(StringBuilder sb, byte[] flags, FormattedChar currentChar, InlineTag[] myITags, ref InlineTag[] trackedITags, ref int idx, ref int tagPoz, ref int myTagPoz)
        {
            sb.Append(currentChar.CharValue);
            flags[idx++] = currentChar.Flags;
            if (currentChar.IsInlineTag) { trackedITags[tagPoz++] = myITags[myTagPoz++]; }
        }

        #endregion ICompactSerializable Members

        /// <summary>
        /// Runs given here get the same normalization as loaded ones. Null arrays become empty
        /// arrays, and null or overlapping ranges throw ArgumentException.
        /// </summary>
        public ChangeTrackData(ChangeTrackRange[] insertions, ChangeTrackRange[] deletions)
        {
            NormalizedRanges nr = new NormalizedRanges(insertions, deletions);
            this.Insertions = nr.Insertions;
            this.Deletions = nr.Deletions;
        }

        /// <summary>
        /// Normalizes the run arrays. Each list is sorted by start and checked for overlap, and
        /// touching runs with the same author and time are joined. Deletions are then split
        /// wherever an insertion begins or ends inside them, so each deletion piece lies wholly
        /// inside or wholly outside an insertion. Insertions are emitted unchanged.
        /// </summary>
        private class NormalizedRanges
        {
            public NormalizedRanges(ChangeTrackRange[] insertions, ChangeTrackRange[] deletions)
            {
                insertions = getBaseCollection(insertions);
                deletions = getBaseCollection(deletions);
                insertions = joinConsecutiveRanges(insertions);
                deletions = joinConsecutiveRanges(deletions);

                List<ChangeTrackRange> insertionsOut = new List<ChangeTrackRange>();
                List<ChangeTrackRange> deletionsOut = new List<ChangeTrackRange>();
                // Merges the two sorted lists, keeping one current range from each. Every step
                // either emits a whole range and advances, or emits a leading piece of the current
                // deletion and keeps the rest. The loop therefore ends once both enumerators are
                // exhausted.
                IEnumerator iEnum = insertions.GetEnumerator();
                ChangeTrackRange currentInsertionRange = (iEnum.MoveNext() ? iEnum.Current : null) as ChangeTrackRange;
                IEnumerator dEnum = deletions.GetEnumerator();
                ChangeTrackRange currentDeletionRange = (dEnum.MoveNext() ? dEnum.Current : null) as ChangeTrackRange;
                while (currentInsertionRange != null || currentDeletionRange != null)
                {
                    if (currentInsertionRange != null && currentDeletionRange == null)
                    {
                        // flush the rest of the insertions
                        insertionsOut.Add(currentInsertionRange);
                        currentInsertionRange = (iEnum.MoveNext() ? iEnum.Current : null) as ChangeTrackRange;
                        continue;
                    }

                    if (currentInsertionRange == null && currentDeletionRange != null)
                    {
                        // flush the rest of the deletionss
                        deletionsOut.Add(currentDeletionRange);
                        currentDeletionRange = (dEnum.MoveNext() ? dEnum.Current : null) as ChangeTrackRange;
                        continue;
                    }

                    Debug.Assert(currentInsertionRange != null && currentDeletionRange != null);
                    #region both until end
                    if (currentInsertionRange.Start <= currentDeletionRange.Start)
                    {
                        // insertion range is first
                        if (currentInsertionRange.LastPositionInRange < currentDeletionRange.Start)
                        {
                            // insertion range is entirely before the deletion range
                            handleRangeStart(ref currentInsertionRange, insertionsOut, iEnum, currentInsertionRange.Length);
                            continue;
                        }

                        if (currentDeletionRange.LastPositionInRange <= currentInsertionRange.LastPositionInRange)
                        {
                            // deletion range is entirely inside insertion range
                            // (totally undo the deletion range)
                            handleRangeStart(ref currentDeletionRange, deletionsOut, dEnum, currentDeletionRange.Length);
                            continue;
                        }

                        // deletion range overlaps the end of the insertion range
                        // (handle the overlapping portion by deleting it)
                        handleRangeStart(ref currentDeletionRange, deletionsOut, dEnum, (currentInsertionRange.LastPositionInRange - currentDeletionRange.Start).Value + 1);
                        handleRangeStart(ref currentInsertionRange, insertionsOut, iEnum, currentInsertionRange.Length);
                        continue;
                    }

                    if (currentInsertionRange.Start > currentDeletionRange.Start)
                    {
                        // deletion range is first
                        if (currentDeletionRange.LastPositionInRange < currentInsertionRange.Start)
                        {
                            // deletion range is entirely before the insertion range
                            handleRangeStart(ref currentDeletionRange, deletionsOut, dEnum, currentDeletionRange.Length);
                            continue;
                        }

                        // deletion range overlaps the beginning of the insertion range
                        handleRangeStart(ref currentDeletionRange, deletionsOut, dEnum, (currentInsertionRange.Start - currentDeletionRange.Start).Value);
                        continue;
                    }
                    #endregion both until end
                }

                // Empty results use the shared empty array.
                if (insertionsOut.Count == 0) { Insertions = Segment.EmptyTrackChangeRangeArray; }
                else { Insertions = insertionsOut.ToArray(); }
                if (deletionsOut.Count == 0) { Deletions = Segment.EmptyTrackChangeRangeArray; }
                else { Deletions = deletionsOut.ToArray(); }
            }

            private static void updateRangeAfterHandlingOverlapping(ref ChangeTrackRange current, IEnumerator Enum, int overlap)
            {
                if (current.Length == overlap) { current = (Enum.MoveNext() ? Enum.Current : null) as ChangeTrackRange; return; }
                current = new ChangeTrackRange(current.Start + overlap, current.Length - overlap, current.Author, current.TimeStamp);
            }

            /// <summary>
            /// Emits the first processedLength characters of the current range. When that covers
            /// the whole range, the range is added as it is and the enumerator moves on, giving
            /// null at the end. Otherwise the leading piece is added, and a new range for the
            /// remainder becomes current.
            /// </summary>
            private static void handleRangeStart(ref ChangeTrackRange earlyStartRange, List<ChangeTrackRange> normalizesRangeOfEarlyType, IEnumerator earyTypeEnum, int processedLength)
            {
                if (earlyStartRange.Length <= processedLength)
                {
                    normalizesRangeOfEarlyType.Add(earlyStartRange);
                    earlyStartRange = (earyTypeEnum.MoveNext() ? earyTypeEnum.Current : null) as ChangeTrackRange;
                    return;
                }

                normalizesRangeOfEarlyType.Add(
                            new ChangeTrackRange(
                                earlyStartRange.Start,
                                processedLength,
                                earlyStartRange.Author,
                                earlyStartRange.TimeStamp));
                earlyStartRange = new ChangeTrackRange(
                                            earlyStartRange.Start + processedLength,
                                            earlyStartRange.Length - processedLength,
                                            earlyStartRange.Author,
                                            earlyStartRange.TimeStamp);
            }

            /// <summary>
            /// Joins neighbours in a sorted list. The index does not advance after a join, so a
            /// chain such as 5..7, 8..9 and 10..10 folds into one range 5..10 when authors and time
            /// stamps match.
            /// </summary>
            private static ChangeTrackRange[] joinConsecutiveRanges(ChangeTrackRange[] ranges)
            {
                if (ranges.Length < 2) { return ranges; }

                List<ChangeTrackRange> li = new List<ChangeTrackRange>(ranges);
                int i = 0;
                while (i < li.Count - 1)
                {
                    ChangeTrackRange r1 = li[i];
                    ChangeTrackRange r2 = li[i + 1];
                    if (areJoinble(r1, r2))
                    {
                        li[i] = new ChangeTrackRange(r1.Start, r1.Length + r2.Length, r1.Author, r1.TimeStamp);
                        li.RemoveAt(i + 1);
                    }
                    else { i++; }
                }

                return li.ToArray();
            }

            private static bool areJoinble(ChangeTrackRange current, ChangeTrackRange next)
            {
                if (current.Author != next.Author) { return false; }
                if (current.TimeStamp != next.TimeStamp) { return false; }
                // Only touching runs qualify: the next run must begin right after the current
                // one's last position.
                return (current.Start + current.Length == next.Start);
            }

            public readonly ChangeTrackRange[] Insertions;
            public readonly ChangeTrackRange[] Deletions;

            /// <summary>
            /// Null or empty input yields the shared empty array. The passed array itself is sorted
            /// in place by start, so the caller sees the new order. A null element, or a range
            /// reaching the next range's start, throws ArgumentException.
            /// </summary>
            private static ChangeTrackRange[] getBaseCollection(ChangeTrackRange[] ranges)
            {
                if (ranges == null || ranges.Length == 0) { return Segment.EmptyTrackChangeRangeArray; }
                for (int i = 0; i < ranges.Length; i++)
                {
                    if (ranges[i] == null) { throw new ArgumentException("Range cannot be null."); }
                }

                Array.Sort(ranges, (r1, r2) => { return r1.Start.CompareTo(r2.Start); });
                for (int i = 0; i < ranges.Length - 1; i++)
                {
                    if (ranges[i].LastPositionInRange >= ranges[i + 1].Start) { throw new ArgumentException("Ranges should be nonoverlapping."); }
                }

                return ranges;
            }
        }

        /// <summary>
        /// Cache for GetHashCode; the run arrays are assigned only in the constructors.
        /// </summary>
        private int hash;
        private bool hashCalculated;

        /// <summary>
        /// Equality covers only the insertion and deletion runs, not the derived texts or tags. The
        /// cached hashes give an early reject.
        /// </summary>
        public static bool Equals(ChangeTrackData tci1, ChangeTrackData tci2)
        {
            if (ReferenceEquals(tci1, tci2)) { return true; }
            if (tci1 == null || tci2 == null) { return false; }
            if (tci1.GetHashCode() != tci2.GetHashCode()) { return false; }
            if (!Segment.ObjectArrayEquals(tci1.Insertions, tci2.Insertions)) { return false; }
            if (!Segment.ObjectArrayEquals(tci1.Deletions, tci2.Deletions)) { return false; }
            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (!(obj is ChangeTrackData)) { return false; }

            return Equals(this, obj as ChangeTrackData);
        }

        public override int GetHashCode()
        {
            if (this.hashCalculated) { return this.hash; }

            this.hash = SegmentHashCalculator.GetChangeTrackDataHashCode(this.Insertions, this.Deletions, ChangeTrackRangeComparer.EqualityMode.FullContent);
            this.hashCalculated = true;
            return this.hash;
        }

        /// <summary>
        /// Drops the deleted characters from the combined text to get the final text and tags.
        /// Without deletions, FinalText and FinalITags are the very objects passed in.
        /// </summary>
        public void BuildFinalMarkup(FormattedString trackedText, InlineTag[] trackedITags)
        {
            if (this.Deletions.Length == 0)
            {
                this.FinalITags = trackedITags;
                this.FinalText = trackedText;
                return;
            }

            bool[] deletedChars = BuildBoolArrayFromRanges(trackedText.Length, Deletions);
            this.createTextAndITagsWithSkipMask(deletedChars, trackedText, trackedITags, out this.FinalText, out this.FinalITags);
        }

        /// <summary>
        /// Keeps each character whose mask entry is false. trackedITags lines up with the
        /// inline-tag characters in order, so the tag index advances on every inline-tag character,
        /// kept or skipped, and a kept character takes the tag at that index. Example: tags A and B
        /// on characters 1 and 3, with character 1 skipped, keep only B.
        /// </summary>
        private void createTextAndITagsWithSkipMask(bool[] charsToSkip, FormattedString trackedText, InlineTag[] trackedITags, out FormattedString fs, out InlineTag[] itags)
        {
            StringBuilder sb = new StringBuilder();
            List<byte> flags = new List<byte>();
            List<InlineTag> finalTags = new List<InlineTag>();
            int currentTrackebITagIdx = 0;
            for (int i = 0; i < charsToSkip.Length; i++)
            {
                FormattedChar fc = trackedText[i];
                if (!charsToSkip[i])
                {
                    sb.Append(fc.CharValue);
                    flags.Add(fc.Flags);
                    if (fc.IsInlineTag) { finalTags.Add(trackedITags[currentTrackebITagIdx]); }
                }

                if (fc.IsInlineTag) { currentTrackebITagIdx++; }
            }

            fs = new FormattedString(sb.ToString(), flags.ToArray());
            itags = finalTags.ToArray();
        }

        /// <summary>
        /// Marks every position a range covers. Positions at or past arraysize are ignored, so a
        /// range running past the text end is clipped.
        /// </summary>
        public static bool[] BuildBoolArrayFromRanges(int arraysize, ChangeTrackRange[] ranges)
        {
            bool[] retVal = new bool[arraysize];
            foreach (ChangeTrackRange ctr in ranges)
            {
                for (int i = 0; i < ctr.Length; i++)
                {
                    if (ctr.Start.Value + i < arraysize) { retVal[ctr.Start.Value + i] = true; }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Works like BuildFinalMarkup but drops the inserted characters, giving the text and tags
        /// as they were before the changes.
        /// </summary>
        public void BuildOriginalMarkup(FormattedString trackedText, InlineTag[] trackedITags)
        {
            if (this.Insertions.Length == 0)
            {
                this.OriginalITags = trackedITags;
                this.OriginalText = trackedText;
                return;
            }

            bool[] insertedChars = BuildBoolArrayFromRanges(trackedText.Length, Insertions);
            this.createTextAndITagsWithSkipMask(insertedChars, trackedText, trackedITags, out this.OriginalText, out this.OriginalITags);
        }
    }
}
