/*
 * Holds a segment's formatted text, its inline tags and optional change-tracking data, and exposes
 * three views of that text. The stored text is change-tracked: it contains both inserted and
 * deleted content. The final view drops deletions and the original view drops insertions.
 * ChangeTrackData builds the final and original markup on first request and keeps it, while the
 * segment caches its own plain text and hash. Position and range conversions map between the
 * stored text, the final or original formatted text and the final plain text by counting
 * characters that are not deleted or not markers. Compact serialization writes the final text and
 * tags, followed by the change-tracking data in a skippable region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxlaRen.Core_Structures;
using System.Runtime.Serialization;

namespace IxlaRen
{
	[Serializable()]
	public class Segment : ICompactSerializable, ISerializable, SegmentFinalView
	{
		/// <summary>
		/// Shared zero-length arrays returned whenever a segment has no tags or no change-tracking
		/// data, so callers get an empty array rather than null.
		/// </summary>
		internal static readonly InlineTag[] EmptyITagArray = new InlineTag[0];
		internal static readonly ChangeTrackRange[] EmptyTrackChangeRangeArray = new ChangeTrackRange[0];
		/// <summary>
		/// Singleton built with null tags, so it holds EmptyITagArray and has no change-tracking
		/// data.
		/// </summary>
		private static readonly Segment empty = new Segment(FormattedString.Empty, null, null);

		/// <summary>
		/// Set on the first GetHashCode call and reused afterwards; hashCalculated tells a computed
		/// value of zero apart from one not yet computed.
		/// </summary>
		private int hash;
		private bool hashCalculated;

		/// <summary>
		/// Stored change-tracked text; the insertion and deletion ranges index into it, as
		/// BuildBoolArrayFromRanges is sized with text.Length.
		/// </summary>
		private readonly FormattedString text;
        private readonly InlineTag[] iTags;
		/// <summary>
		/// Null means no change tracking, in which case the final and original views return text
		/// and iTags directly.
		/// </summary>
		private readonly ChangeTrackData changeTrackData;

		/// <summary>
		/// Filled on first read of FinalPlainText and reused afterwards.
		/// </summary>
		private string finalPlainText;

		#region Properties
		/// <summary>
		/// Gets the char at position pos, without change track information
		/// </summary>
		public FormattedChar this[CharIndex pos]
		{
			get
			{
				return text[pos];
			}
		}

		/// <summary>
		/// Gets the length of the segment, not including tags
		/// </summary>
		public int Length
		{
			get
			{
				return text.Length;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return text.Length == 0;
			}
		}

		public int NumberOfStructuralTags
		{
			get
			{
				int sum = 0;
				// Counts over the stored text, so structural tags inside deleted ranges are
				// included; the SegmentFinalView version counts FinalText instead.
				foreach (FormattedChar c in this.text)
				{
					if (c.IsStructuralTag)
						sum++;
				}
				return sum;
			}
		}

		public int NumberOfInlineTags
		{
			get
			{
				return iTags.Length;
			}
		}

		public int NumberOfTags
		{
			get
			{
				return this.NumberOfInlineTags + this.NumberOfStructuralTags;
			}
		}

		public ChangeTrackRange[] Insertions
		{
			get
			{
				// Without change-tracking data, the shared empty array is returned instead of
				// null.
				return changeTrackData == null ? EmptyTrackChangeRangeArray : changeTrackData.Insertions;
			}
		}

		public ChangeTrackRange[] Deletions
		{
			get
			{
				return changeTrackData == null ? EmptyTrackChangeRangeArray : changeTrackData.Deletions;
			}
		}

		/// <summary>
		/// Gets the FormattedString object for the segment's target text with all materialized changes and without all deleted changes.
		/// </summary>
		public FormattedString FinalText
		{
			get
			{
				// Without change tracking the final text is the stored text; otherwise the markup
				// is built once and kept in changeTrackData for later calls.
				if (changeTrackData == null)
					return text;

				if (changeTrackData.FinalText == null)
					changeTrackData.BuildFinalMarkup(text, iTags);

				return changeTrackData.FinalText;
			}
		}

		/// <summary>
		/// Gets the plain text corresponding to FinalText.
		/// </summary>
		public string FinalPlainText
		{
			get
			{
				// Derived from FinalText, so the first read may also trigger building the final
				// markup.
				if(finalPlainText == null)
					finalPlainText = FinalText.BuildPlainText();

				return finalPlainText;
			}
		}

		/// <summary>
		/// Gets the ITag objects corresponding to FinalText.
		/// </summary>
		public InlineTag[] FinalITags
		{
			get
			{
				if (changeTrackData == null)
					return iTags;

				if (changeTrackData.FinalITags == null)
					changeTrackData.BuildFinalMarkup(text, iTags);

				return changeTrackData.FinalITags;
			}
		}

		/// <summary>
		/// Gets the FormattedString object for the segment's target text with all deletions and without all insertions
		/// </summary>
		public FormattedString OriginalText
		{
			get
			{
				if (changeTrackData == null)
					return text;

				if (changeTrackData.OriginalText == null)
					changeTrackData.BuildOriginalMarkup(text, iTags);

				return changeTrackData.OriginalText;
			}
		}

		/// <summary>
		/// Gets the ITag objects corresponding to OriginalText.
		/// </summary>
		public InlineTag[] OriginalITags
		{
			get
			{
				if (changeTrackData == null)
					return iTags;

				if (changeTrackData.OriginalITags == null)
					changeTrackData.BuildOriginalMarkup(text, iTags);

				return changeTrackData.OriginalITags;
			}
		}
		#endregion

		#region SegmentTextInfo Implementation
		public string ShortTextForLog
		{
			get
			{
				string text = FinalView.PlainText;
				// Texts of up to 28 characters are returned unchanged; a 30-character text becomes
				// its first 25 characters plus "...", which is 28 characters.
				if (text.Length > 28)
					text = text.Substring(0, 25) + "...";

				return text;
			}
		}

		/// <summary>
		/// Returns this instance typed as the interface, so the explicit SegmentFinalView members
		/// below, which read FinalText and FinalITags, are reached through it.
		/// </summary>
		public SegmentFinalView FinalView
		{
			get { return this; }
		}

		FormattedString SegmentFinalView.Text
		{
			get { return this.FinalText; }
		}

		InlineTag[] SegmentFinalView.ITags
		{
			get { return this.FinalITags; }
		}

		string SegmentFinalView.PlainText
		{
			get { return this.FinalPlainText; }
		}

		bool SegmentFinalView.IsEmptyText
		{
			// Looks at plain text, while IsEmpty below looks at the formatted length, which also
			// counts marker characters.
			get { return this.FinalPlainText.Length == 0; }
		}

		bool SegmentFinalView.IsEmpty
		{
			get{ return this.FinalText.Length == 0; }
		}

		int SegmentFinalView.Length
		{
			get
			{
				return FinalText.Length;
			}
		}

		int SegmentFinalView.NumberOfStructuralTags
		{
			get
			{
				return FinalText.Count(c => c.IsStructuralTag);
			}
		}

		int SegmentFinalView.NumberOfInlineTags
		{
			get
			{
				return FinalITags.Length;
			}
		}

		int SegmentFinalView.NumberOfTags
		{
			get
			{
				return FinalView.NumberOfInlineTags + FinalView.NumberOfStructuralTags;
			}
		}

		// with TC of all deleted text removed
		FormattedChar SegmentFinalView.this[int pos]
		{
			get
			{
				return FinalText[pos];
			}
		}

		public static Segment Empty
		{
			get
			{
				return Segment.empty;
			}
		}

		/// <summary>
		/// Returns the stored text, including both inserted and deleted content.
		/// </summary>
		public SegmentText Text
		{
			get
			{
				return text;
			}
		}

		/// <summary>
		/// Gets the text of the segment. When the segment data is BuildSegmentData is parameterized to track changes,
		///  this may be the change tracked data. It is the same as the Text property.
		/// </summary>
		public SegmentText ChangeTrackedText
		{
			get
			{
				return this.Text;
			}
		}

		/// <summary>
		/// Gets the inline <see cref="InlineTag"/> objects representing any formatting information the text contains.
		/// </summary>
		public InlineTag[] ITags
		{
			get
			{
				return iTags;
			}
		}


		public bool HasInsertionsOrDeletions
		{
			get
			{
				// Requires at least one non-empty range; change-tracking data with two empty
				// arrays counts as having no changes.
				return changeTrackData == null ? false
						: changeTrackData.Insertions.Length != 0 || changeTrackData.Deletions.Length != 0;
			}
		}
		#endregion

		#region Comparable
		/// <summary>
		/// Two null arrays are equal, and exactly one null array is unequal; otherwise the lengths
		/// must match and each pair of elements is compared in order using Equals.
		/// </summary>
		public static bool ObjectArrayEquals(object[] a1, object[] a2)
		{
			if ((a1 == null && a2 != null) || (a1 != null && a2 == null))
				return false;

			if (a1 != null)
			{
				if (a1.Length != a2.Length)
					return false;

				for (int i = 0; i != (a1.Length); ++i)
				{
					if (!a1[i].Equals(a2[i]))
						return false;
				}
			}

			return true;
		}

		public static bool Equals(Segment s1, Segment s2)
		{
			if (object.ReferenceEquals(s1, s2))
				return true;

			if (s1 is null || s2 is null)
				return false;

			// Both hashes are computed and cached here, so an unequal hash rejects the pair before
			// the field-by-field comparisons.
			if (s1.GetHashCode() != s2.GetHashCode())
				return false;

			if (!ChangeTrackData.Equals(s1.changeTrackData, s2.changeTrackData))
				return false;

			if (!FormattedString.Equals(s1.text, s2.text))
				return false;

			// compare itags
			if (!ObjectArrayEquals(s1.iTags, s2.iTags))
				return false;

			return true;
		}

		public override bool Equals(object obj)
		{
			return obj != null && obj is Segment && Segment.Equals(this, obj as Segment);
		}

		public override int GetHashCode()
		{
			if (hashCalculated)
				return hash;

			// The hash covers the stored text, the tags, and the insertion and deletion ranges,
			// with ranges compared by their full content.
			SegmentHashRequest request = new SegmentHashRequest();

			request.Text = text.StoredText;
			
			// itags
			request.ITags = iTags;

			// track changes
			request.Insertions = (changeTrackData == null) ? null : changeTrackData.Insertions;
			request.Deletions = (changeTrackData == null) ? null : changeTrackData.Deletions;
			request.ChangeTrackRangeEqualityMode = ChangeTrackRangeComparer.EqualityMode.FullContent;

			this.hash = SegmentHashCalculator.GetHashCode(request);

			hashCalculated = true;

			return this.hash;
		}
		#endregion

		#region Formatting character enumeration
		// return all format and content chars with change track information
		public IEnumerable<FormattedCharWithIndex<CharIndex>> GetEnumerator()
		{
			// Indices are positions in the stored change-tracked text, and the length is re-read
			// on each iteration.
			for (CharIndex pos = CharIndex.Zero; pos.Value < ChangeTrackedText.Length; ++pos)
			{
				yield return new FormattedCharWithIndex<CharIndex>(ChangeTrackedText[pos], pos);
			}
		}
		#endregion

		#region Counting encapsulation

		public InlineTag GetInlineTagAtPos(CharIndex pos)
		{
			// The marker's position is mapped to an index into iTags; the position must come from
			// the stored text, because the SegmentFinalView version below uses FinalText and
			// FinalITags instead.
			int tagIndex = text.GetInlineTagIndex(pos);
			return iTags[tagIndex];
		}

		#endregion
		
		public Segment GetFinalSegmentMarkup()
		{
			// Returns the same instance when there is nothing to resolve; otherwise returns a new
			// segment with the final markup and no change-tracking data.
			if (changeTrackData == null)
				return this;
			
			return new Segment(FinalText, FinalITags);
		}
		
		public Segment GetOriginalSegmentMarkup()
		{
			if (changeTrackData == null)
				return this;
			
			return new Segment(OriginalText, OriginalITags);
		}
		
		#region SegmentTextInfo interface implementation

		int SegmentFinalView.PlainTextPosFromFormatted(int formattedTextPos)
		{
			return FinalPos2FinalPlainTextPos(formattedTextPos);
		}

		int SegmentFinalView.FormattedTextPosFromPlain(int plainTextPos,
			bool addTagsAtTheEnd)
		{
			// addTagsAtTheEnd selects Largest, which moves the position past any markers that
			// follow the plain character.
			return FinalPlainTextPos2FinalPos(plainTextPos,
				(addTagsAtTheEnd ? PositionSelectionPolicy.Largest : PositionSelectionPolicy.Smallest));
		}

		InlineTag SegmentFinalView.GetInlineTagAtPos(int pos)
		{
			int tagIndex = FinalText.GetInlineTagIndex(pos);
			return FinalITags[tagIndex];
		}

		IEnumerable<FormattedCharWithIndex<int>> SegmentFinalView.GetEnumerator()
		{
			for (int i = 0; i < FinalText.Length; ++i)
			{
				yield return new FormattedCharWithIndex<int>(FinalText[i], i);
			}
		}

		#endregion
		
		#region CompactSerialize

		public void CompactSave(ByteBuffer buf)
		{
			CompactSerializationHelper csh = new CompactSerializationHelper(buf, true);

			// Flag 1 records that tags follow the text; flag 2 records that there is at least one
			// insertion or deletion.
			if (FinalITags != null && FinalITags.Length > 0)
				csh.SetFlag(1);

			if (changeTrackData != null
				&& (changeTrackData.Deletions.Length > 0 || changeTrackData.Insertions.Length > 0))
			{
				// if no deletions, no need to build final info
				csh.SetFlag(2);
			}

			// write the flags
			csh.SaveFlags();

			// The final text is written rather than the stored text, followed by the final tags
			// when flag 1 is set.
			FinalText.CompactSave(buf);

			if (csh.IsFlagSet(1))
				buf.CompactSaveArray(FinalITags, false);

			// The change-tracking data is placed in a skip region; the loader calls
			// SkipToEndOfSkipRegion after reading, so it ends past the region in either case.
			csh.StartSkipBytesRegion();
			if (csh.IsFlagSet(2))
			{
				// Builds the final markup before ChangeTrackData.CompactSave is called, when it
				// has not been built yet.
				if (changeTrackData.FinalText == null)
					changeTrackData.BuildFinalMarkup(text, iTags);

				changeTrackData.CompactSave(buf, text, iTags);
			}
			csh.EndSkipBytesRegion();
		}

		public Segment(ByteBuffer buf)
		{
			// Reads in the order CompactSave writes: the flags, then the text, then the tags if
			// flag 1 is set, then the skip region.
			CompactSerializationHelper csh = new CompactSerializationHelper(buf);

			text = new FormattedString(buf);

            if (csh.IsFlagSet(1))
                iTags = buf.CreateAndCompactLoadArray<InlineTag>(false, delegate (ByteBuffer b) { return new InlineTag(b);   });
			else
				iTags = EmptyITagArray;

			if (csh.GetSkipBytes())
			{
				if (csh.IsFlagSet(2))
					changeTrackData = new ChangeTrackData(buf, ref text, ref this.iTags);

				csh.SkipToEndOfSkipRegion();
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Standard ISerializable support that wraps the compact bytes under one key, which the
			// constructor below reads back.
			info.AddValue("compactbytes", ByteBuffer.CompactSaveAndGetBytes(this));
		}
		public Segment(SerializationInfo info, StreamingContext context)
			: this(new ByteBuffer((byte[])info.GetValue("compactbytes", typeof(byte[]))))
		{
		}

		#endregion

		internal Segment(SegmentText text, InlineTag[] itags, ChangeTrackData tci = null) : this((FormattedString)text, itags, tci) { }

		/// <summary>
		/// A null tag entry throws ArgumentException, and null or empty tags are replaced by the
		/// shared empty array; otherwise the array reference is stored as given.
		/// </summary>
		internal Segment(FormattedString text, InlineTag[] itags, ChangeTrackData tci = null)
		{
			this.text = text;

			// itags
			if (itags == null || itags.Length == 0)
				iTags = EmptyITagArray;

			else
			{
				// validity check
				for (int i = 0; i < itags.Length; ++i)
				{
					if (itags[i] == null)
						throw new ArgumentException("InlineTag cannot be null.");
				}

				this.iTags = itags;
			}

			// track changes
			this.changeTrackData = tci;
		}

		#region ToString
		public override string ToString()
		{
			return text.StoredText;
		}
		#endregion

		#region GetChangeTrackInfoAtPosition
		public SegmentBuilder.ChangeTrackInfo GetChangeTrackInfoAtPosition(CharIndex index)
		{
			// When an insertion and a deletion both cover the index, the insertion's author and
			// time are reported; the flag is true only for a position that is deleted and not
			// inserted.
			ChangeTrackRange deletion = GetDeletionAtPosition(index);
			ChangeTrackRange insertion = GetInsertionAtPosition(index);

			if (deletion is null)
				return insertion is null
					? null
					: new SegmentBuilder.ChangeTrackInfo(insertion.Author, insertion.TimeStamp, false);

			return insertion is null
				? new SegmentBuilder.ChangeTrackInfo(deletion.Author, deletion.TimeStamp, true)
				: new SegmentBuilder.ChangeTrackInfo(insertion.Author, insertion.TimeStamp, false);
		}

		public ChangeTrackRange GetInsertionAtPosition(CharIndex index)
		{
			if (changeTrackData is null)
				return null;
			
			// Linear scan that returns the first range in array order that contains the index.
			foreach (ChangeTrackRange insertion in changeTrackData.Insertions)
			{
				if (insertion.Range.Contains(index))
					return insertion;
			}
			
			return null;
		}

		public ChangeTrackRange GetDeletionAtPosition(CharIndex index)
		{
			if (changeTrackData is null)
				return null;

			foreach (ChangeTrackRange deletion in changeTrackData.Deletions)
			{
				if (deletion.Range.Contains(index))
					return deletion;
			}
			
			return null;
		}
		#endregion

		#region Character Position and Index Handling

		public int FinalPos2FinalPlainTextPos(int pos)
		{
			return getPlainPosFromFormatted(pos);
		}

		public int ChangeTrackedPos2FinalPlainTextPos(CharIndex ctPos)
		{
			int markupPos = this.ChangeTrackedPos2FinalPos(ctPos);
			return this.getPlainPosFromFormatted(markupPos);
		}

		int getPlainPosFromFormatted(int pos)
		{
			// pos may equal the final length, meaning the end of the text.
			FormattedString finalText = this.FinalText;

			// might happen for zero-length segment
			if (pos < 0 || pos > finalText.Length)
				throw new ArgumentException("Value must be non-negative and <= the length of the segment's final formatted text", "pos");

			int plainTextPos = 0;
			// Counts non-marker characters before pos; for a final text of a, marker, b with pos
			// 3, the result is 2.
			for (int i = 0; i != pos; ++i)
			{
				if (i >= finalText.Length || !finalText[i].IsMarker)
					++plainTextPos;
			}

			return plainTextPos;
		}

		public CharIndex FinalPlainTextPos2ChangeTrackedPos(int pos, PositionSelectionPolicy positionSelectionPolicy = PositionSelectionPolicy.Largest)
		{
			int formattedTextPos = this.getFormattedTextPosFromPlain(pos, positionSelectionPolicy);
			return this.FinalPos2ChangeTrackedPos(formattedTextPos, positionSelectionPolicy);
		}

		public int FinalPlainTextPos2FinalPos(int pos, PositionSelectionPolicy positionSelectionPolicy = PositionSelectionPolicy.Largest)
		{
			return this.getFormattedTextPosFromPlain(pos, positionSelectionPolicy);
		}

		int getFormattedTextPosFromPlain(int plainTextPos, PositionSelectionPolicy positionSelectionPolicy)
		{
			if (plainTextPos < 0 || plainTextPos > this.FinalView.PlainText.Length)
				throw new ArgumentException("Value must be non-negative and <= the length of the segment's plain text", "plainTextPos");

			int formattedTextPos = 0;
			int numPlainPositionsPassed = 0;

			// Each pass skips any markers and then one plain character. For a final text of
			// marker, a, marker, b with plain position 1, the walk ends at 2; Smallest returns 2,
			// while Largest also skips the next marker and returns 3.
			while (numPlainPositionsPassed != plainTextPos)
			{
				while (formattedTextPos < this.FinalText.Length && this.FinalText[formattedTextPos].IsMarker)
					++formattedTextPos;

				++formattedTextPos;
				++numPlainPositionsPassed;
			}

			if (positionSelectionPolicy == PositionSelectionPolicy.Largest)
			{
				// this ensures that we also get all the trailing format chars
				while (formattedTextPos < this.FinalText.Length && this.FinalText[formattedTextPos].IsMarker)
					formattedTextPos++;
			}

			return formattedTextPos;
		}

		public CharIndex FinalPos2ChangeTrackedPos(int pos, PositionSelectionPolicy positionSelectionPolicy = PositionSelectionPolicy.Smallest)
		{
			return convertToChangeTrackedPos(pos, false, positionSelectionPolicy);
		}

		public CharIndex OriginalPos2ChangeTrackedPos(int pos, PositionSelectionPolicy positionSelectionPolicy = PositionSelectionPolicy.Smallest)
		{
			return convertToChangeTrackedPos(pos, true, positionSelectionPolicy);
		}

		public int ChangeTrackedPos2OriginalPos(CharIndex ctPos)
		{
			return convertFromChangeTrackedPos(ctPos, true);
		}

		public int ChangeTrackedPos2FinalPos(CharIndex ctPos)
		{
			return convertFromChangeTrackedPos(ctPos, false);
		}

		CharIndex convertToChangeTrackedPos(int pos, bool fromOriginal, PositionSelectionPolicy positionSelectionPolicy = PositionSelectionPolicy.Smallest)
		{
			// pos is validated against the length of the view it comes from, and may equal that
			// length.
			if(!isPositionValid(pos, fromOriginal ? OriginalText.Length : FinalText.Length))
				throw new ArgumentOutOfRangeException("pos");

			if (changeTrackData == null)
			{
				// no changetrack information
				return (CharIndex)pos;
			}

			// there are changes					
			bool[] deleted = ChangeTrackData.BuildBoolArrayFromRanges(text.Length, fromOriginal ? changeTrackData.Insertions : changeTrackData.Deletions);
			int ctpos = 0;

			// Consumes pos + 1 visible characters, so ctpos ends one past the visible character at
			// pos. For a stored text abXc with X deleted and final pos 2, ctpos reaches 4. When
			// pos equals the view length, the run past the end adds one more step, and after the
			// decrement the result is text.Length.
			while (pos >= 0)
			{
				if (ctpos > (text.Length - 1))
				{
					// maximum 1 position past the end
					ctpos++;
					break;
				}

				if (!deleted[ctpos++])
					pos--;
			}

			// because we just incremented it after the last addition to pos
			ctpos--;

			// For the abXc example, ctpos is now 3. Largest returns it as is, and Smallest steps
			// back over the deleted X to return 2.
			if (positionSelectionPolicy == PositionSelectionPolicy.Largest)
			{
				return (CharIndex)ctpos;

			}
			else if (positionSelectionPolicy == PositionSelectionPolicy.Smallest)
			{
				// Walks back over the deleted characters directly before ctpos, so the position
				// lands before that run.
				do { ctpos--; } while (ctpos != -1 && deleted[ctpos]);
				return (CharIndex)(ctpos + 1);
			}
			else
				throw new Exception("Invalid position selection policy.");
		}

		int convertFromChangeTrackedPos(CharIndex ctPos, bool toOriginal)
		{
			if (!isPositionValid(ctPos.Value, this.ChangeTrackedText.Length))
				throw new ArgumentOutOfRangeException("pos");

			if (changeTrackData == null)
				return ctPos.Value;

			bool[] deleted = ChangeTrackData.BuildBoolArrayFromRanges(text.Length, toOriginal ? changeTrackData.Insertions : changeTrackData.Deletions);

			int finalPos = 0;
			// Counts the visible characters before ctPos; with abXc and X deleted, both ctPos 2
			// and ctPos 3 give 2.
			for (int i = 0; i < ctPos.Value; i++)
			{
				if (!deleted[i])
					finalPos++;
			}

			return finalPos;
		}

		bool isPositionValid(int pos, int length)
		{
			if (pos < 0 || pos > length)
				return false;

			return true;
		}
		#endregion

		#region Range conversions
		public CharRange FinalRange2ChangeTrackedRange(IntRange finalRange)
		{
			return toChangeTrackedRangeConverter(
				(x, y) => this.FinalPos2ChangeTrackedPos(x, y), finalRange);
		}

		public CharRange OriginalRange2ChangeTrackedRange(IntRange originalRange)
		{
			return toChangeTrackedRangeConverter(
				(x, y) => this.OriginalPos2ChangeTrackedPos(x, y), originalRange);
		}

		public IntRange ChangeTrackedRange2FinalRange(CharRange ctRange)
		{
			// The input range is rebuilt from its start and length before both ends are converted.
			return fromChangeTrackedRangeConverter(x => ChangeTrackedPos2FinalPos(x), CharRange.CreateFromStartLength(ctRange.Start, ctRange.Length));
		}

		public IntRange ChangeTrackedRange2OriginalRange(CharRange ctRange)
		{
			return fromChangeTrackedRangeConverter(x => ChangeTrackedPos2OriginalPos(x), CharRange.CreateFromStartLength(ctRange.Start, ctRange.Length));
		}

		CharRange toChangeTrackedRangeConverter(Func<int, PositionSelectionPolicy, CharIndex> converter, IntRange fromRange)
		{
			// The start uses Largest and the end uses Smallest, so hidden characters at either
			// boundary fall outside the resulting range. When the end lands before the start, the
			// end is clamped to the start, giving an empty range.
			CharIndex ctPosLargest = converter(fromRange.Start, PositionSelectionPolicy.Largest);
			// I have to set any endpoint <= start pos to start pos for CharRange to be happy
			CharIndex ctPosSmallest = converter(fromRange.End, PositionSelectionPolicy.Smallest);

			return CharRange.CreateFromStartEnd(ctPosLargest, ctPosSmallest < ctPosLargest ? ctPosLargest : ctPosSmallest);
		}

		IntRange fromChangeTrackedRangeConverter(Func<CharIndex, int> converter, CharRange fromRange)
		{
			int startPos = converter(fromRange.Start);
			int endPos = converter(fromRange.End);
			return IntRange.CreateFromStartEnd(startPos, endPos);
		}
		#endregion
	}
}
