/*
 * Holds one non-translatable match: the text pair S1 and S2 together with the match position in a
 * segment, and S2 also serves as the tooltip. The members mirror AutoTranslatableHit, but S2 is
 * read-only and kept exactly as given.
 */
using System;
using System.Text;

namespace IxlaRen.AutoTranslators
{
	[Serializable]
	public class NonTranslatableHit: ITextPairProvider, IHighlightSource, IPositionTransformableHit
	{
		public string S1;              //执行翻译之前的
		public readonly string S2;     //作为特例存在的文本
		public CharIndex StartPosInSegment;
		public int LengthInSegment;


		private readonly string sourceName = "NonTranslation";

		public string SourceName
		{
			get { return sourceName; }
		}

		public Segment GetText1
		{
			get { return SegmentBuilder.CreateFromString(S1); }
		}

		public Segment GetText2
		{
			get { return SegmentBuilder.CreateFromString(S2); }
		}

		public string Description
		{
			get { return ToString(); }
		}

		FormattedString IPositionTransformableHit.SourceText
		{
			get { return GetText1.FinalText; }
		}

		CharIndex IPositionTransformableHit.StartPosInSegment
		{
			get { return StartPosInSegment; }
		}

		int IPositionTransformableHit.LengthInSegment
		{
			get { return LengthInSegment; }
		}

		bool IPositionTransformableHit.CreatedInPlainTextPosition
		{
			get { return false; }
		}

		public NonTranslatableHit(string text,string nontranslatable, CharIndex startPos)
		{
			S1 = text;
			S2 = nontranslatable;
			StartPosInSegment = startPos;
			// Length comes from text, so text must not be null. It is the whole length of S1, not
			// that of nontranslatable.
			LengthInSegment = text.Length;
		}


		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Source: ");
			sb.Append(sourceName);
			sb.Append("\r\n");
			return sb.ToString();
		}

		public string GetTooltip()
		{
			return S2;
		}

		public ITextPairProvider GetCreatorObject()
		{
			return this;
		}

		/// <summary>
		/// Replaces position and S1 only; S2 is read-only and stays as constructed.
		/// </summary>
		void IPositionTransformableHit.CorrectPositionRelatedData(CharRange range, Segment sourceText)
		{
			StartPosInSegment = range.Start;
			LengthInSegment = range.Length;
			S1 = sourceText.Text.BuildPlainText();
		}
	}
}
