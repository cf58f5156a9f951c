/*
 * Describes a hit placed in a segment by start and length, whose position data can be corrected
 * against a range.
 */
using Microsoft.Win32;	
using System.Windows.Forms;


namespace IxlaRen.AutoTranslators
{
	public interface IPositionTransformableHit
	{
		CharIndex StartPosInSegment{ get; }
		int LengthInSegment{ get; }
		FormattedString SourceText{ get; }
		bool CreatedInPlainTextPosition { get;}
		void CorrectPositionRelatedData(CharRange range, IxlaRen.Segment sourceText);
	}
}
