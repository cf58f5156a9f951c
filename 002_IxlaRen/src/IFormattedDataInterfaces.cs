using System.Text;	// required for StringBuilder
using System.Collections;
using System.Collections.Generic;	// required for List


namespace IxlaRen
{
	/// <summary>
	/// Enumaration of different visualization of inline Tags
	/// </summary>
	public enum InlineTagShowState
	{
		Short,	// the tag will be only represented by a black marker
		Medium, // the tag will be represented by a black marker, its id and its type
		Filtered,// the tag will be represented by the corresponding filter marker
		Long	// the tag will be represented in full
	}
		
	public enum InlineTagTypes
	{
		Open,
		Close,
		Empty
	}
	
	public enum PositionSelectionPolicy
	{
		Smallest,
		Largest
	}
	
	public enum EntityAnalysisVersions
	{
		legacy,
		v78
	}

	public interface SegmentFinalView
	{
		FormattedString Text { get; }
		InlineTag[] ITags { get; }
		string PlainText { get; }
		bool IsEmptyText { get; }
		bool IsEmpty { get; }
		int Length { get; }
		int NumberOfStructuralTags { get; }
		int NumberOfInlineTags { get; }
		int NumberOfTags { get; }
		/// <summary>
		/// Indexed by int, whereas SegmentText is indexed by CharIndex.
		/// </summary>
		FormattedChar this[int pos] { get; }
		int PlainTextPosFromFormatted(int formattedTextPos);
		int FormattedTextPosFromPlain(int plainTextPos, bool addTagsAtTheEnd = true);
		InlineTag GetInlineTagAtPos(int pos);
		/// <summary>
		/// This is a method returning IEnumerable; the view itself does not implement it, so
		/// foreach needs this call.
		/// </summary>
		IEnumerable<FormattedCharWithIndex<int>> GetEnumerator();
	}

	/// <summary>
	/// Inherits IEnumerable, so foreach works on it directly.
	/// </summary>
	public interface SegmentText: IEnumerable<FormattedChar>
	{
		int Length { get; }
		string StoredText { get; }
		FormattedChar this[CharIndex pos] { get; }
		int GetInlineTagIndex(CharIndex pos);
		string BuildPlainText();
		SegmentText Substring(CharIndex startIndex, int length = -1);
		/// <summary>
		/// Formatting is ignored by default.
		/// </summary>
		CharIndex IndexOf(SegmentText segmentText, CharIndex startfrom, bool disregardFormatting = true);
	}
}
