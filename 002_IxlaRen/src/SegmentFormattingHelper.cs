namespace IxlaRen
{
    /// <summary>
    /// This class provides methods that controls the sanity of the formatting in a segment.
    /// </summary>
    public class SegmentFormattingHelper
    {
        #region Data

        /// <summary>
        /// Structure containing data about the formatting of a segment or range within a segment.
        /// </summary>
        public class FormattingData
        {
            /// <summary>
            /// The isAll flags start true and are only ever cleared, so an empty range reports
            /// every format as present.
            /// </summary>
            public bool inlineTagInRange = false;
            public bool inconsistentFormattingInRange = false;
            public bool isAllBold = true;
            public bool isAllUnderline = true;
            public bool isAllItalic = true;
            public bool isAllSuperScript = true;
            public bool isAllSubScript = true;

            public bool isFirstWordAllBold = true;
            public bool isFirstWordAllUnderline = true;
            public bool isFirstWordAllItalic = true;
            public bool isFirstWordAllSuperScript = true;
            public bool isFirstWordAllSubScript = true;
        }

        #endregion Data

        #region Methods

        /// <summary>
        /// Checks if the formatting of the segment is spoiled by inserting the new text inside the given range.
        /// </summary>
        public static bool CheckFormattingSpoiled(Segment segment, IntRange replaceRange, bool dontSpoilFormatting, bool isRegex, out SegmentFormattingHelper.FormattingData formattingData)
        {
            formattingData = new FormattingData();
            bool spoilFormatting = false;
            // Each value stays null until the first character is read. Every later character is
            // compared with the first one, not with its neighbour.
            bool? isAllBold = null, isAllItalic = null, isAllUnderline = null, isAllSuperScript = null, isAllSubScript = null;

            // Every index in the range must be valid in FinalView. Invalid has length 0, so the
            // loop does not run for it.
            for (int index = replaceRange.Start; index < replaceRange.End; index++)
            {
                if (segment.FinalView[index].IsInlineTag) { formattingData.inlineTagInRange = true; }

                if (isAllBold == null) { isAllBold = segment.FinalView[index].IsFmtBold; }
                else if (segment.FinalView[index].IsFmtBold != isAllBold) { formattingData.inconsistentFormattingInRange = true; }

                if (isAllItalic == null) { isAllItalic = segment.FinalView[index].IsFmtItalic; }
                else if (segment.FinalView[index].IsFmtItalic != isAllItalic) { formattingData.inconsistentFormattingInRange = true; }

                if (isAllUnderline == null) { isAllUnderline = segment.FinalView[index].IsFmtUnderline; }
                else if (segment.FinalView[index].IsFmtUnderline != isAllUnderline) { formattingData.inconsistentFormattingInRange = true; }

                if (isAllSuperScript == null) { isAllSuperScript = segment.FinalView[index].IsFmtSuper; }
                else if (segment.FinalView[index].IsFmtSuper != isAllSuperScript) { formattingData.inconsistentFormattingInRange = true; }

                if (isAllSubScript == null) { isAllSubScript = segment.FinalView[index].IsFmtSub; }
                else if (segment.FinalView[index].IsFmtSub != isAllSubScript) { formattingData.inconsistentFormattingInRange = true; }
            }

            // When dontSpoilFormatting is false, the result is always false, but formattingData is
            // still filled.
            if (dontSpoilFormatting)
            {
                // && binds tighter than ||. An inline tag is tolerated in a regex replacement, but
                // inconsistent formatting never is.
                if (formattingData.inlineTagInRange && !isRegex || formattingData.inconsistentFormattingInRange)
                {
                    spoilFormatting = true;
                }
            }

            // Word positions are compared as Start - 1, with an inclusive end. word.Start 5 with
            // Length 3 covers FinalView indices 4 to 6.
            AnalyzedSegment analyzedSegment = AnalyzedSegment.BuildWords(segment);

            // Find the first word in the replace range.
            int replaceStartWordStart = -1;
            int replaceStartWordEnd = -1;

            foreach (AnalyzedSegment.Word word in analyzedSegment.Words)
            {
                // Takes the first word whose span holds replaceRange.Start. A word that begins
                // later inside the range is not used.
                if ((word.Start - 1 <= replaceRange.Start) && (((word.Start - 1) + word.Length - 1) >= replaceRange.Start))
                {
                    replaceStartWordStart = word.Start - 1;
                    replaceStartWordEnd = (word.Start - 1) + (word.Length - 1);
                    break;
                }
            }

            // Loop on the Segment characters to record the Segment formatting and the first Word formatting.
            for (int index = replaceRange.Start; index < replaceRange.End; index++)
            {
                // The first pass only detected mixed formatting. This pass records which formats
                // hold across the whole range and across the first word.
                bool isBold = segment.FinalView[index].IsFmtBold;
                bool isItalic = segment.FinalView[index].IsFmtItalic;
                bool isUnderline = segment.FinalView[index].IsFmtUnderline;
                bool isSuperScript = segment.FinalView[index].IsFmtSuper;
                bool isSubScript = segment.FinalView[index].IsFmtSub;

                // Record the segment formatting.
                formattingData.isAllBold = formattingData.isAllBold && isBold;
                formattingData.isAllItalic = formattingData.isAllItalic && isItalic;
                formattingData.isAllUnderline = formattingData.isAllUnderline && isUnderline;
                formattingData.isAllSuperScript = formattingData.isAllSuperScript && isSuperScript;
                formattingData.isAllSubScript = formattingData.isAllSubScript && isSubScript;

                // Only characters inside both the range and that word count. Characters of the
                // word before the range start are not examined.
                if ((index >= replaceStartWordStart) && (index <= replaceStartWordEnd))
                {
                    // Record the first Word formatting
                    formattingData.isFirstWordAllBold = formattingData.isFirstWordAllBold && isBold;
                    formattingData.isFirstWordAllItalic = formattingData.isFirstWordAllItalic && isItalic;
                    formattingData.isFirstWordAllUnderline = formattingData.isFirstWordAllUnderline && isUnderline;
                    formattingData.isFirstWordAllSuperScript = formattingData.isFirstWordAllSuperScript && isSuperScript;
                    formattingData.isFirstWordAllSubScript = formattingData.isFirstWordAllSubScript && isSubScript;
                }
                else if ((replaceStartWordStart == -1) && (replaceStartWordEnd == -1))
                {
                    // No word contains the range start, so the first-word flags are cleared. For
                    // an empty range this line never runs, and the flags stay true.
                    formattingData.isFirstWordAllBold =
                    formattingData.isFirstWordAllItalic =
                    formattingData.isFirstWordAllUnderline =
                    formattingData.isFirstWordAllSubScript =
                    formattingData.isFirstWordAllSuperScript = false;
                }
            }

            return spoilFormatting;
        }

        /// <summary>
        /// Finds the proper casing of a the specified replacement text.
        /// </summary>
        /// <param name="seg">The original segment.</param>
        /// <param name="replacement">The new text.</param>
        /// <param name="replaceRange">The range of the original text being replaced by the replacement text.</param>
        /// <returns>the new string that has its casing adjusted to fit its surrounding context in the <paramref name="seg"/>.</returns>
        public static string FindProperCasing(Segment seg, string replacement, IntRange replaceRange)
        {
            // The original casing is taken from the replaced range of seg. Mixed casing there
            // leaves the replacement unchanged, and so does a casing that already matches.
            CapitalizationHelper.Capitalization origCaps = CapitalizationHelper.GetCapitalization(seg, replaceRange);
            CapitalizationHelper.Capitalization replCaps = CapitalizationHelper.GetCapitalization(replacement);
            if (origCaps != CapitalizationHelper.Capitalization.MiXEdCapS && replCaps != origCaps)
            {
                replacement = CapitalizationHelper.Format(replacement, origCaps);
            }

            return replacement;
        }

        #endregion Methods
    }//clss
}
