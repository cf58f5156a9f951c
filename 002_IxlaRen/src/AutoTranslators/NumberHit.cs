/*
 * Records one number match between a source sub-segment and its target counterpart. The
 * constructor copies each side's final markup and final text, along with the hit's position,
 * length and number structure. After construction, only two members change the hit. SetTargetText
 * rewrites the target side, and the explicit IPositionTransformableHit.CorrectPositionRelatedData
 * rewrites the source position and markup.
 */
namespace IxlaRen.AutoTranslators
{
    public class NumberHit : IHighlightSource, ITextPairProvider, IPositionTransformableHit
    {
        private FormattedString sourceText;
        private FormattedString targetText;
        private CharIndex startPosInSegment;
        private int lengthInSegment;
        /// <summary>
        /// getText1 and getText2 hold the source and target as markup segments. Description and
        /// GetTooltip read their FinalView plain text without a null check.
        /// </summary>
        private Segment getText1;
        private Segment getText2;
        private NumberStructure numberStructure;
        private string sourceNumberPart;
        private string targetNumberPart;

        public FormattedString SourceText
        {
            get
            {
                return sourceText;
            }
        }

        public FormattedString TargetText
        {
            get
            {
                // Unlike SourceText, a null target text is returned as FormattedString.Empty
                // rather than null.
                return targetText ?? FormattedString.Empty;
            }
        }

        public CharIndex StartPosInSegment
        {
            get
            {
                return startPosInSegment;
            }
        }

        public int LengthInSegment
        {
            get
            {
                return lengthInSegment;
            }
        }

        public Segment GetText1
        {
            get
            {
                return getText1;
            }
        }

        public Segment GetText2
        {
            get
            {
                return getText2;
            }
        }

        public string Description
        {
            get
            {
                return getText1.FinalView.PlainText;
            }
        }

        public NumberStructure NumberStructure
        {
            get
            {
                return numberStructure;
            }
        }

        public string SourceNumberPart
        {
            get
            {
                return sourceNumberPart;
            }
        }

        public string TargetNumberPart
        {
            get
            {
                return targetNumberPart;
            }
        }

        bool IPositionTransformableHit.CreatedInPlainTextPosition
        {
            get
            {
                // Returns false for every instance, so interface callers treat the stored start
                // and length as not created in plain-text coordinates.
                return false;
            }
        }

        public NumberHit(Segment sourceSubSegment, Segment targetSubSegment, string srcNumberPart, string trgNumberPart, CharIndex startPosInSegment, int lengthInSegment, NumberStructure structure)
        {
            // Only the final markup segments and FinalText values are stored; the passed
            // sub-segments themselves are not kept.
            this.getText1 = sourceSubSegment.GetFinalSegmentMarkup();
            this.getText2 = targetSubSegment.GetFinalSegmentMarkup();
            this.sourceText = sourceSubSegment.FinalText;
            this.targetText = targetSubSegment.FinalText;
            this.startPosInSegment = startPosInSegment;
            this.lengthInSegment = lengthInSegment;
            this.numberStructure = structure;
            this.sourceNumberPart = srcNumberPart;
            this.targetNumberPart = trgNumberPart;
        }

        public bool IsReallyNumber()
        {
            // Only Grouped and UnGrouped count as real numbers; a structure whose
            // OriginalGroupType is JustDigits or Symbols, for example, returns false.
            return this.numberStructure.OriginalGroupType == NumberHit.NumberType.Grouped || this.numberStructure.OriginalGroupType == NumberHit.NumberType.UnGrouped;
        }

        public void SetTargetText(string targetText, string trgNumberPart)
        {
            // The target markup segment and the target text are both rebuilt from the one string,
            // so they stay consistent with each other. The source side, position and length are
            // left unchanged.
            Segment segment = SegmentBuilder.CreateFromString(targetText);
            this.getText2 = segment;
            this.targetText = segment.FinalText;
            this.targetNumberPart = trgNumberPart;
        }

        public string GetTooltip()
        {
            return this.getText2.FinalView.PlainText;
        }

        public ITextPairProvider GetCreatorObject()
        {
            return this;
        }

        void IPositionTransformableHit.CorrectPositionRelatedData(CharRange range, Segment text1)
        {
            // Overwrites position, length and source markup together, but leaves sourceText and
            // the whole target side as they were.
            this.startPosInSegment = range.Start;
            this.lengthInSegment = range.Length;
            this.getText1 = text1;
        }

        /// <summary>
        /// Members carry explicit values spaced 50 or 100 apart; IsReallyNumber tests only two of
        /// them.
        /// </summary>
        public enum NumberType
        {
            Symbols = 50,
            UnGrouped = 100,
            Grouped = 200,
            Other = 300,
            XNumber = 400,
            MixedAnything = 500,
            VeryLowPriorityMixed = 600,
            JustDigits = 700,
        }
    }
}
