using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using IxlaRen.Core_Structures;

namespace IxlaRen
{
    /// <summary>
    /// Static class containing extension methods for Segment class.
    /// Useful for applying functionality only relevant to the Segment class.
    /// </summary>
    public static class SegmentExtensions
    {
		/// <summary>
		/// Gets the index of a supplied inline tag in a segment.
        /// Returns -1 if the tag is not part of the segment.
		/// </summary>
		public static CharIndex GetInlineTagPosition(this Segment segment, InlineTag tag)
		{
			// Walks the change-tracked text, so the returned index also counts deleted characters
			// and markers.
			for (CharIndex i = 0; i < segment.Text.Length; ++i)
			{
				// The cast to object forces a reference comparison, so only this exact tag
				// instance is found, never an equal copy.
				if (segment.Text[i].IsInlineTag && segment.GetInlineTagAtPos(i) == (object)tag)
                    return i;
			}

			// A tag that is not found is reported as CharIndex.Invalid.
			return CharIndex.Invalid;
		}

        /// <summary>
		/// Gets the index of a supplied inline tag in a segment.
        /// Returns -1 of the tag is not part of the segment.
		/// </summary>
		public static int GetInlineTagPosition(this SegmentFinalView segment, InlineTag tag)
        {
            // Indexes the final view, so the result is a final position and deleted characters are
            // not counted.
            for (int i = 0; i < segment.Text.Length; ++i)
            {
                if (segment.Text[i].IsInlineTag && segment.GetInlineTagAtPos(i) == (object)tag)
                    return i;
            }

            return -1;
        }

		/// <summary>
		/// Returns null if this segment is null
		/// </summary>
		/// <param name="seg"></param>
		/// <returns></returns>
		public static Segment GetFinalSegmentMarkupOrNull(this Segment seg)
		{
            // A null segment yields null instead of throwing.
            return seg is null ? null : seg.GetFinalSegmentMarkup();
		}

		/// <summary>
		/// Removes formatting that is unsupported by a file type from a segment
		/// </summary>
		/// <param name="s">The original segment</param>
		/// <param name="supportsBUI">True if the file type supports bold, underline and italic</param>
		/// <param name="supportsSuperSub">True if the file type supports super and subscript</param>
		/// <returns>The changed segment</returns>
		public static Segment StripUnsupportedFormatting(this Segment s, bool supportsBUI, bool supportsSuperSub)
		{
			// The marker bit is always kept, so tags and other markers survive whatever the file
			// type supports.
			byte status = FormattedChar.FMT_BIT_MARKER;
			if (supportsBUI)
				status |= (FormattedChar.FMT_BIT_BOLD | FormattedChar.FMT_BIT_ITALIC | FormattedChar.FMT_BIT_UNDERLINE);
			if (supportsSuperSub)
				status |= (FormattedChar.FMT_BIT_SUPER | FormattedChar.FMT_BIT_SUB);

            // Every bit not kept gets stripped. With only bold, italic and underline supported,
            // status is 32+1+2+4 = 39 and the mask is 255-39 = 216, which selects super, sub and
            // the two high bits.
            byte mask = (byte)(0xFF - status); //the mask is the reverse of status

            // Checked on the change-tracked text, so formatting on deleted characters is stripped
            // as well. When nothing matches, no builder is used and the same instance is returned.
            if (FormattedString.HasAnyCharFormatsOfType(s.ChangeTrackedText, mask))
			{
				SegmentBuilder sb = new SegmentBuilder();
				sb.AppendSegment(s);
				sb.KeepOnlyCharFormatsOfType(status); //get rid of the formattings that we don't support
                return sb.ToSegment();
			}

		    // No unsupported formatting in the string, OK to return unchanged
		    return s;
		}

        /// <summary>
        /// Returns a segment containing a subsegment (substring) of this segment, starting at index start and ending at the end of the segment.
        /// </summary>
        public static Segment Subsegment(this Segment segment, int start, int length = -1)
        {
            // Positions here are final-view positions. The CharIndex overloads take change-tracked
            // positions instead.
            return Subsegment(segment.FinalView, start, length);
        }

        /// <summary>
        /// Returns a segment containing a subsegment (substring) of this segment,
        /// starting at index start and with maximum length. If length is not explicitly specified,
        /// the subsegment will span until the end of the segment.
        /// </summary>
        public static Segment Subsegment(this SegmentFinalView segment, int start, int length = -1)
        {
            // A length of -1 means up to the end. For a final length of 10 and a start of 3,
            // length becomes 7.
            if (length == -1)
                length = segment.Length - start;
            
            return SegmentBuilder.Subsegment(segment, start, length);
		}

		/// <summary>
		/// Returns a segment containing a subsegment (substring) of this segment, starting at index start and ending at the end of the segment.
		/// </summary>
		public static Segment ChangeTrackedSubsegment(this Segment segment, CharIndex start, int length = -1)
		{
			// Here -1 is resolved against the change-tracked length, which includes deleted
			// characters.
			if (length == -1)
				length = segment.Text.Length - start.Value;

			return SegmentBuilder.Subsegment(segment, start, length);
		}

        /// <summary>
		/// Returns a new segment containing a substring of the current segment specified by a range of positions in the original, "change-tracked" segment.
		/// </summary>
		public static Segment ChangeTrackedSubsegment(this Segment segment, CharRange range)
		{
			return ChangeTrackedSubsegment(segment, range.Start, range.Length);
		}

		/// <summary>
		/// Returns a segment containing a subsegment (substring) of this segment, starting at a given "change-tracked" position and with maximum length.
		/// </summary>
		public static Segment Subsegment(this Segment chtSeg, CharIndex start, int length)
		{
			return SegmentBuilder.Subsegment(chtSeg, start, length);
		}

		/// <summary>
		/// Returns a segment containing a subsegment (substring) of this segment, starting at a given "change-tracked" position and with maximum length.
		/// </summary>
		public static Segment Subsegment(this Segment chtSeg, CharRange range)
		{
			return SegmentBuilder.Subsegment(chtSeg, range.Start, range.Length);
		}

		/// <summary>
		/// Converts a range specified on the final segment's plain text to a range indexing its final segment.
		/// </summary>
        public static IntRange FinalPlainTextRange2FinalRange(this Segment seg, int start, int length)
		{
			// Goes through the validating helper, so an empty final plain text or a zero length
			// throws.
			return FinalPlainTextRange2FinalRange(seg, IntRange.CreateFromStartLength(start, length));
		}

		/// <summary>
		/// Converts a range specified on the final segment's plain text to a range indexing its final segment.
		/// </summary>
        public static IntRange FinalPlainTextRange2FinalRange(this Segment seg, IntRange range)
		{
			return getFormattedRangeFromPlain(seg, range);
		}

		/// <summary>
		/// Converts range in plain text to a change-tracked range of the same text (as in, original text + change tracks).
		/// </summary>
        public static CharRange FinalPlainTextRange2ChangeTrackedRange(this Segment seg, IntRange range)
		{
			// This takes two steps. Plain text to final positions adds the markers, then final to
			// change-tracked adds the deleted characters.
			IntRange finalRange = seg.FinalPlainTextRange2FinalRange(range);
			return seg.FinalRange2ChangeTrackedRange(finalRange);
		}

        /// <summary>
		/// Converts range in plain text to a change-tracked range of the same text (as in, original text + change tracks).
		/// </summary>
        public static CharRange OriginalPlainTextRange2ChangeTrackedRange(this Segment seg, IntRange range)
        {
            // The final view of the original markup is the original text, so the final-view
            // conversion serves for original plain positions.
            return seg.GetOriginalSegmentMarkup().FinalPlainTextRange2ChangeTrackedRange(range);
        }

		/// <summary>
		/// Converts a range in plain text to another range (in formatted text).
		/// Because of formatting, markers and notags, the plain text and formatted indecies into a segment are not trivially related.
		/// </summary>
		/// <param name="start">Plain text start index</param>
		/// <param name="length">Plain text length</param>
		/// <returns>The corresponding range in segment's formatted text.</returns>
        public static IntRange FinalPlainTextRange2FormattedRange(this SegmentFinalView seg, int start, int length)
		{
			int plainCharPos = 0, formattedStartPos = 0;
			IntRange targetPlainTextRange = IntRange.CreateFromStartLength(start, length);
			int formattedEndPos;
			// Only non-marker characters advance the plain count. The start is reassigned while
			// the count still equals start, so it lands on the start character itself and leaves
			// out the markers just before it. The loop stops right after the last plain character,
			// so the markers just after it are left out too. For "a", a marker, "c" and the plain
			// range [1,2), the result is [2,3).
			for (formattedEndPos = 0; formattedEndPos < seg.Text.Length; ++formattedEndPos)
			{
				if (plainCharPos == targetPlainTextRange.Start)
					formattedStartPos = formattedEndPos;
				if (plainCharPos == targetPlainTextRange.End)
					break;

				if (!seg.Text[formattedEndPos].IsMarker)
					++plainCharPos;
			}
			
			// When the range reaches the end of the plain text, the loop runs to the end and the
			// trailing markers are included.
			return IntRange.CreateFromStartEnd(formattedStartPos, formattedEndPos);
		}

        /// <summary>
		/// Converts a range in plain text to another range (in formatted text).
		/// Because of formatting, markers and notags, the plain text and formatted indecies into a segment are not trivially related.
		/// </summary>
		/// <param name="start">Plain text start index</param>
		/// <param name="length">Plain text length</param>
		/// <returns>The corresponding range in segment's formatted text.</returns>
		private static IntRange getFormattedRangeFromPlain(Segment ctSeg, IntRange range)
		{
			string plainText = ctSeg.FinalPlainText;

			// Together these checks mean a segment with an empty final plain text always throws
			// here.
			if (range.Start < 0 || range.Start >= plainText.Length)
				throw new ArgumentException("Value must be non-negative and < the length of the segment's plain text", "range");
			if (range.End > plainText.Length)
				throw new ArgumentException("Range's end must not be beyond plain text's end", "range");
			if (range.Length == 0)
				throw new ArgumentException("Range's length cannot be 0", "range");

            // This is the same walk as FinalPlainTextRange2FormattedRange, done on the segment's
            // final text.
            int plainCharPos = 0, formattedStartPos = 0;
            int formattedEndPos;
            for (formattedEndPos = 0; formattedEndPos < ctSeg.FinalText.Length; ++formattedEndPos)
            {
                if (plainCharPos == range.Start)
                    formattedStartPos = formattedEndPos;
                if (plainCharPos == range.End)
                    break;

                if (!ctSeg.FinalText[formattedEndPos].IsMarker)
                    ++plainCharPos;
            }

			return IntRange.CreateFromStartEnd(formattedStartPos, formattedEndPos);
		}

		/// <summary>
		/// Converts a plain text range from a changed-track segment to a final plain text range.
		/// Because of change tracks, the plain text index includes deleted characters.
		/// </summary>
		public static IntRange ChangeTrackedRange2FinalPlainTextRange(this Segment segment, CharRange range)
		{
			int start = segment.ChangeTrackedPos2FinalPlainTextPos(range.Start);
			int end = segment.ChangeTrackedPos2FinalPlainTextPos(range.End);
			return IntRange.CreateFromStartEnd(start, end);
		}

		/// <summary>
		/// Converts a range on a segment to a range on its final plain text.
		/// </summary>
		public static IntRange FinalRange2FinalPlainTextRange(this Segment segment, IntRange finalRange)
		{
			int start = segment.FinalPos2FinalPlainTextPos(finalRange.Start);
			int end = segment.FinalPos2FinalPlainTextPos(finalRange.End);
			return IntRange.CreateFromStartEnd(start, end);
		}

		/// <summary>
		/// Converts a range on a formatted (original) segment to a range on its final plain text
		/// </summary>
		public static IntRange FormattedRange2FinalPlainTextRange(this Segment segment, IntRange range)
		{
			return FinalRange2FinalPlainTextRange(segment, range);
		}

		/// <summary>
		/// Converts this segment to a string of text with inline tags shown as graphics. Includes formatted, empty and unformatted characters.
		/// If you want a pure string of formatted text, convert the string explicitly to a plain string or use the .PlainText member.
		/// </summary>
		public static string TextWithTags(this SegmentFinalView seg)
		{
			StringBuilder ret = new StringBuilder();
			for (int i = 0; i < seg.Text.Length; ++i)
			{
				// Each position produces exactly one output character, so indexes into the result
				// equal indexes into the formatted text.
				char repl = (!seg[i].IsInlineTag) ? getNonInlineTagReplacementChar(seg[i]) : getInlineTagReplacementChar(seg.GetInlineTagAtPos(i).TagType);
				ret.Append(repl);
			}
			return ret.ToString();
		}

        /// <summary>
		/// Same as TextWithTags, used to display a final segment; i.e. it shows tags AND delete operators that were not yet accepted.
		/// </summary>
		public static string FinalTextWithTags(this Segment ctSeg)
		{
			StringBuilder ret = new StringBuilder();
			// Characters covered by any deletion range are skipped.
			bool[] delete = ChangeTrackData.BuildBoolArrayFromRanges(ctSeg.Text.Length, ctSeg.Deletions);

			for (int i = 0; i < ctSeg.Text.Length; ++i)
			{
				if (!delete[i])
				{
					// The Segment indexer takes change-tracked positions, hence the CharIndex.
					CharIndex ci = i;
					char repl = (!ctSeg[ci].IsInlineTag) ? getNonInlineTagReplacementChar(ctSeg[ci]) : getInlineTagReplacementChar(ctSeg.GetInlineTagAtPos(ci).TagType);
					ret.Append(repl);
				}
			}

			return ret.ToString();
		}

		private static char getInlineTagReplacementChar(InlineTagTypes it)
		{
			switch (it)
			{
				case InlineTagTypes.Open: return '\u25B8'; //opening inline tag
				case InlineTagTypes.Close: return '\u25C2'; //closing inline tag
				case InlineTagTypes.Empty: return '\u25C6'; //empty inline tag
				// Any tag type other than open, close and empty throws.
				default: throw new ApplicationException("Invalid ITag type.");
			}
		}

		private static char getNonInlineTagReplacementChar(FormattedChar ch)
		{
			// Markers that are neither inline nor structural tags keep their own character value.
			return ch.IsStructuralTag ? '\u25c9' : ch.CharValue; // structural tag or a plain character
		}

        /// <summary>
		/// Removes whitespace and bidirectional directional control characters from the beginning and end of the given segment.
		/// Those removed characters are discarded, except for the whitespaces at the beginning and end, which are returned
        /// in separate FormattedStrings.
		/// Bidirectional string characters are KEPT at the end. In case of an empty segment, the entire string is discarded.
		/// </summary>
		public static void TrimSegment(this Segment segmentToTrim, out FormattedString startingWs, out Segment trimmedContent,
            out FormattedString endingWs)
		{
			int indexOfFirstNonWhiteChar = 0;
			// Only non-marker whitespace and bidirectional control characters are trimmed. The
			// first marker stops the scan, so whitespace after a leading tag stays in the content.
			while (segmentToTrim.FinalText.Length > indexOfFirstNonWhiteChar
				&& !segmentToTrim.FinalView[indexOfFirstNonWhiteChar].IsMarker &&
                (CharType.IsBidirectionalDirectiveChar(segmentToTrim.FinalView[indexOfFirstNonWhiteChar].CharValue) ||
				CharType.IsWhiteSpace(segmentToTrim.FinalView[indexOfFirstNonWhiteChar].CharValue))) //if the character is a bidirectional directive char or a whitespace
				++indexOfFirstNonWhiteChar;

			int rTrimCount = 0;
			// Right trimming stops before the left-trimmed part, so the two never overlap. An
			// all-whitespace segment ends up wholly in startingWs, with empty content and an empty
			// endingWs. For "  ab " the counts are 2 and 1 and the content is "ab".
			while (segmentToTrim.FinalText.Length - 1 - rTrimCount > indexOfFirstNonWhiteChar
				&& !segmentToTrim.FinalView[segmentToTrim.FinalText.Length - 1 - rTrimCount].IsMarker &&
				(CharType.IsBidirectionalDirectiveChar(segmentToTrim.FinalView[segmentToTrim.FinalText.Length - 1 - rTrimCount].CharValue) ||
				CharType.IsWhiteSpace(segmentToTrim.FinalView[segmentToTrim.FinalText.Length - 1 - rTrimCount].CharValue))) //if the character is a bidirectional directive char or a whitespace
				++rTrimCount;

                SegmentBuilder sb = new SegmentBuilder();
                sb.AppendSegment(segmentToTrim);

                // The out strings hold every trimmed character, bidirectional controls included,
                // with positions counted on the final view.
                startingWs = sb.ToSegment(0, indexOfFirstNonWhiteChar).FinalText;
                endingWs = sb.ToSegment(sb.Length - rTrimCount, rTrimCount).FinalText;

                trimmedContent = sb.ToSegment(indexOfFirstNonWhiteChar, sb.Length - indexOfFirstNonWhiteChar - rTrimCount);
		}

        /// <summary>
        /// Clones this segment, replacing all translatable attribute value row references using a mapping provided.
        /// </summary>
        public static Segment CloneReplaceTranslatableAttributeRowIds(this Segment s, Dictionary<Guid, Guid> rowIdMapping)
        {
            // With no final inline tags there is nothing to remap, so the same instance is
            // returned.
            if (s.FinalITags.Length == 0)
                return s;

            //Find all itags with translatable attributes
            List<int> itagIndexes = new List<int>();
            List<InlineTag> finalItagReplacements = new List<InlineTag>();
            // The positions collected here are final-view indexes.
            for (int i = 0; i < s.FinalText.Length; ++i)
            {
                if (s.FinalView[i].IsInlineTag)
                {
                    if (s.FinalView.GetInlineTagAtPos(i).Attributes.Any(a => a.IsSeparateRowTranslatable))
                    {
                        itagIndexes.Add(i);
                        InlineTag itag = s.FinalView.GetInlineTagAtPos(i);
                        // Non-translatable attributes are kept as they are and in their order. The
                        // dictionary indexer throws KeyNotFoundException when a row id is missing
                        // from the mapping.
                        finalItagReplacements.Add(new InlineTag(itag.TagType, itag.Name,
                            itag.Attributes.Select(a => !a.IsSeparateRowTranslatable ?
                                                            a :
                                                            new AttrValPair(a.Name, rowIdMapping[a.ValueRowGuid])).ToArray()));
                    }
                }
            }
            
            // Returns the same instance when no tag had a translatable attribute.
            return itagIndexes.Count == 0 ? s : SegmentBuilder.ReplaceInlineTags(s, itagIndexes, finalItagReplacements);
        }

        /// <summary>
		/// Returns a (possibly empty) array of all non-overlapping string occurences in a segment.
		/// If ign-case is true, the practicular case is irrelevant. An index marks the beginning
        /// of the occurrence.
		/// </summary>
		public static int[] Find(this Segment s, string text, bool matchCase, bool onlyWholeWords, bool inPlainText = true)
		{
			string searchText = text;
			string sFrom;
			// The returned indexes refer to whichever string is chosen here.
			if (inPlainText)
				sFrom = s.FinalView.PlainText;
			else
				sFrom = s.Text.ToString();

			if (!matchCase)
			{
				// Both sides are lowered with the current culture and then compared ordinally.
				searchText = searchText.ToLower();
				sFrom = sFrom.ToLower();
			}

			List<int> instances = new List<int>();
			// An empty search text has no occurrences.
			if (searchText.Length == 0)
				return instances.ToArray();

			if (!onlyWholeWords)
			{
				// Each match restarts the search just past itself, so hits never overlap.
				// Searching "aa" in "aaaa" gives 0 and 2.
				for (int startfrom = 0; startfrom <= sFrom.Length - searchText.Length; ++startfrom)
				{
					int loc = sFrom.IndexOf(searchText, startfrom, StringComparison.Ordinal);
					if (loc == -1) break;
					instances.Add(loc);
					startfrom = loc + searchText.Length - 1;
				}

				return instances.ToArray();
			}
			else
			{
				AnalyzedSegment analyzedSegment = AnalyzedSegment.BuildWords(s);
				
				List<AnalyzedSegment.Word> words = new List<AnalyzedSegment.Word>(analyzedSegment.Words);
				// Each tag at or before a word's start moves that word's start one position to the
				// right, so word starts also count tag positions.
				foreach (var t in analyzedSegment.Tags)
				{
					for (var i = 0; i < words.Count; ++i)
					{
						if (words[i].Start >= t.Pos)
						{
							var w = words[i];
							w.Start = w.Start + 1;
							words[i] = w;
						}
					}
				}

				string wsTrimmedStart = searchText.TrimStart();
				// This is the number of leading whitespace characters in the search text.
				int startBeginOffset = searchText.Length - wsTrimmedStart.Length;
				if (startBeginOffset == searchText.Length) // if the string's only whitespace
				{
					// A whitespace-only search has no word edges to check, so it falls back to the
					// non-overlapping search.
					for (int startfrom = 0; startfrom <= sFrom.Length - searchText.Length; ++startfrom)
					{
						int loc = sFrom.IndexOf(searchText, startfrom, StringComparison.Ordinal);
						if (loc == -1) break;
						instances.Add(loc);
						startfrom = loc + searchText.Length - 1;
					}
					return instances.ToArray();
				}

				string wsTrimmedEnd = searchText.TrimEnd();
				int endBeginOffset = searchText.Length - wsTrimmedEnd.Length;

				for (int startfrom = 0; startfrom <= sFrom.Length - searchText.Length;)
				{
					int loc = sFrom.IndexOf(searchText, startfrom, StringComparison.Ordinal);
					if (loc == -1) break;

					bool matchesOnStart = false;
					bool matchesOnEnd = false;

					foreach (var word in words)
					{
						// The non-whitespace part of a match must start exactly at a word start.
						// It must also end where one of the words starting at or before it ends.
						// Searching " cat " in "a cat sat" finds loc 1; a word starts at 2 and
						// ends at 5 = 1+5-1, so it matches.
						if (word.Start <= loc + startBeginOffset)
						{
							if (word.Start == loc + startBeginOffset)
								matchesOnStart = true;
							
							if (word.Start + word.Length == loc + searchText.Length - endBeginOffset)
								matchesOnEnd = true;
						}
					}
					
					if (matchesOnStart & matchesOnEnd)
						instances.Add(loc);

					// Unlike the other branches, the search resumes one past the match position,
					// so hits may overlap.
					startfrom = loc + 1;
				}
				
				return instances.ToArray();
			}
		}

        /// <summary>
        /// Changes this segment so that any marker characters in it have no character formatting (but retains original markers)
        /// </summary>
        public static Segment CloneAndRemoveAllCharFormatsFromMarkers(this Segment seg)
        {
            // Works on a copy and leaves the input segment unchanged.
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendSegment(seg);
            sb.RemoveAllCharFormatsFromMarkers();
            return sb.ToSegment();
        }

        /// <summary>
        /// Returns a ChangeTrackInfo for a specified character in a segment.
        /// As no one can insert AND delete a character at the same time, if the
        /// character is in both the add and remove ranges the deletion portion of the change track info
        /// will be returned.
        /// </summary>
        public static SegmentBuilder.ChangeTrackInfo GetChangeTrackInfoForCharAtIndex(this Segment segment, CharIndex index)
        {
            // SingleOrDefault throws if more than one insertion range, or more than one deletion
            // range, covers the index. Ranges of the same kind must therefore not overlap.
            ChangeTrackRange addRange = segment.Insertions.SingleOrDefault(x =>
        x.Range.Intersect(CharRange.CreateFromStartWithOneLength(index)));
            ChangeTrackRange removeRange = segment.Deletions.SingleOrDefault(x =>
        x.Range.Intersect(CharRange.CreateFromStartWithOneLength(index)));
            
            if (addRange == null && removeRange == null)
                return null;

            SegmentBuilder.ChangeTrackInfo addInfo = null;
            SegmentBuilder.ChangeTrackInfo removeInfo = null;
            if (addRange != null)
                addInfo = new SegmentBuilder.ChangeTrackInfo(addRange.Author, addRange.TimeStamp, false, null);
            if (removeRange != null)
                removeInfo = new SegmentBuilder.ChangeTrackInfo(removeRange.Author, removeRange.TimeStamp, true, null);

            // A deletion alone returns the deletion info. Otherwise a combined info is built, with
            // a null deletion part when there is none.
            return addInfo == null ? removeInfo : new SegmentBuilder.ChangeTrackInfo(addInfo, removeInfo);
        }

        /// <summary>
        /// Returns the authors who inserted text into this segment.
        /// </summary>
        public static List<string> GetInsertionAuthors(this Segment segment)
        {
            return getAuthorsForChangeTrackRange(segment.Insertions);
        }

        /// <summary>
        /// Returns the authors who deleted text in this segment.
        /// </summary>
        public static List<string> GetDeletionAuthors(this Segment segment)
        {
            return getAuthorsForChangeTrackRange(segment.Deletions);
        }

        private static List<string> getAuthorsForChangeTrackRange(ChangeTrackRange[] changes)
        {
            // The set drops duplicate authors, and the order of the returned list is not defined.
            // A null array gives an empty list.
            HashSet<string> authors = new HashSet<string>();

            if (changes != null)
                foreach (var insertionRange in changes)
                {
                    authors.Add(insertionRange.Author);
                }

            return authors.ToList();
        }
        
        /// <summary>
        /// Some file formats (e.g. android) use attribute types in the resource file (e.g. translatable='false')
        /// to determine whether the value should be translated. They include this information in the segment, so
        /// we must trust whatever the value is instead of cascading
        /// By cascading, we mean setting the value in the segment to change every time we translate the label the 
        /// attribute matches - i.e.un-translatable labels must stay untranslatable even after the first translation.
        /// </summary>
        public static Segment CopyTranslatableAttributeLocations(this Segment segmentToAdjust, Segment segmentToCopyReferencesFrom)
        {
            // There is nothing to copy when the target has no tag with a translatable attribute.
            if (segmentToAdjust.ITags == null ||
                !segmentToAdjust.ITags.Any(itag => itag.Attributes.Any(att => att.IsSeparateRowTranslatable)))
            {
                return segmentToAdjust;
            }

            //hash tags from the segment we want, and see if they exist in the segment we are adjusting.

            //build a cache of itags in the reference segment which have translatable attributes
            Dictionary<string, List<AttrValPair>> attributeCache = new Dictionary<string, List<AttrValPair>>();
            // Values are queued under a "tag name:attribute name" key in the order they appear in
            // the reference segment, deleted text included.
            for (CharIndex i = 0; i < segmentToCopyReferencesFrom.Text.Length; ++i)
            {
                if (segmentToCopyReferencesFrom[i].IsInlineTag)
                {
                    InlineTag itag = segmentToCopyReferencesFrom.GetInlineTagAtPos(i);
                    foreach (AttrValPair attribute in itag.Attributes)
                    {
                        if (attribute.IsSeparateRowTranslatable)
                        {
                            string itagAndAttributeKey = itag.Name + ":" + attribute.Name;
                            if (!attributeCache.ContainsKey(itagAndAttributeKey))
                                attributeCache.Add(itagAndAttributeKey, new List<AttrValPair>());
                            attributeCache[itagAndAttributeKey].Add(attribute);
                        }
                    }
                }
            }

            //iterate itags in the segment whose attribute values we want to set
            //if the itag is in the hash, set the value. 
            List<InlineTag> replacementTags = new List<InlineTag>();
            List<CharIndex> tagsToReplaceLocations = new List<CharIndex>();
            for (CharIndex i = 0; i < segmentToAdjust.Text.Length; ++i)
            {
                if (segmentToAdjust[i].IsInlineTag)
                {
                    InlineTag itag = segmentToAdjust.GetInlineTagAtPos(i);
                    if (itag.Attributes.Any(a => a.IsSeparateRowTranslatable))
                    {
                        var attributes = new List<AttrValPair>();
                        foreach (var attribute in itag.Attributes)
                        {
                            if (!attribute.IsSeparateRowTranslatable)
                            {
                                attributes.Add(attribute);
                                continue;
                            }

                            string itagAndAttributeNameKey = itag.Name + ":" + attribute.Name;
                            
                            //if itag exists in hash, modify our new itag
                            if (attributeCache.ContainsKey(itagAndAttributeNameKey))
                            {
                                // Queued values are taken first in, first out, so the nth matching
                                // attribute in the target receives the nth value from the
                                // reference. A key is removed once its queue is empty.
                                attributes.Add(attributeCache[itagAndAttributeNameKey][0]);
                                attributeCache[itagAndAttributeNameKey].RemoveAt(0);
                                if (attributeCache[itagAndAttributeNameKey].Count == 0)
                                    attributeCache.Remove(itagAndAttributeNameKey);
                            }
                            else
                                attributes.Add(attribute); // no reference value left: keep its own
                        }
                        
                        replacementTags.Add(new InlineTag(itag.TagType, itag.Name, attributes.ToArray()));
                        // The positions collected here are change-tracked indexes.
                        tagsToReplaceLocations.Add(i);
                    }
                }
            }

            //replace all tags we found that need processing
            return SegmentBuilder.ReplaceInlineTags(segmentToAdjust, tagsToReplaceLocations, replacementTags);
        }


        /// <summary>
        /// Modifies a segment so that it contains the specified number of structural tags. If it requires more, they
        /// will be added at the end (since they are not displayed in segmentparts). If it requires less, the last ones
        /// will be chopped off.
        /// </summary>
        public static Segment AdjustNumberOfFinalStructuralTags(this Segment s, int requiredNumOfFinalStructuralTags)
        {
            SegmentBuilder sb = new SegmentBuilder();
            sb.AppendSegment(s);
            // s is never modified, so the bound stays fixed. With 3 final structural tags and 5
            // required, two are appended.
            for (int i = 0; i < requiredNumOfFinalStructuralTags - s.FinalView.NumberOfStructuralTags; ++i)
            {
                sb.AppendStructuralTag(null);
            }

            // This is zero whenever tags were appended, so adding and removing never happen in the
            // same call.
            int removeThisMany = Math.Max(s.FinalView.NumberOfStructuralTags - requiredNumOfFinalStructuralTags, 0);

            //chop off the required number from the end
            bool[] deleted = ChangeTrackData.BuildBoolArrayFromRanges(s.Text.Length, s.Deletions);
            // Scans from the end and skips deleted tags, because they do not count in the final
            // view.
            for (int i = sb.Length - 1; i >= 0 && removeThisMany > 0; --i)
            {
                if (sb.GetElementAt(i).IsStructuralTag && !deleted[i])
                {
                    sb.RemoveAt(i);
                    --removeThisMany;
                }   
            }

            // Throws when too few undeleted structural tags could be removed.
            if (removeThisMany != 0)
                throw new Exception("Setting the correct number of segmentparts failed.");

            return sb.ToSegment();
        }
    }
}
