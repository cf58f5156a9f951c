/*
 * Finds the non-translatable words in a segment's plain text and reports each one as a hit at its
 * position in the segment. Matching ignores case. A match must start at a word boundary and must
 * not be followed by a long run of letters or digits, but both checks are skipped for non-spacing
 * source languages. Overlapping hits are reduced to the longest ones.
 */
using IxlaRen.Core_Structures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaRen.AutoTranslators
{
    public class NonTranslationHandler_Impl
    {
        private NonTranslatableData nonTranslationData;
        /// <summary>
        /// When true, every match counts as starting at a boundary and isSuffixOverLimit never
        /// rejects one.
        /// </summary>
        private bool isNonSpacingLanguage;

        /// <summary>
        /// This constructor leaves the word list empty, so lookups find nothing.
        /// </summary>
        public NonTranslationHandler_Impl()
        {
            nonTranslationData = new NonTranslatableData();
            isNonSpacingLanguage = false;
        }

        public NonTranslationHandler_Impl(object[] paras)
        {
            NonTranslatableData nonTranslationData = (paras[0] as NonTranslatableData);
            string srcMajorLangCode = (string)paras[1];
            this.nonTranslationData = nonTranslationData;
            this.isNonSpacingLanguage = LanguageData.IsNonspacingSource(srcMajorLangCode);
        }

        public List<NonTranslatableHit> Lookup(Segment input, ref List<Highlight> highLights, bool performOnOriginalView = false)
        {
            // The private lookup method is handed to ChangeTrackedLookupExecuter, which also
            // receives the highlight list by reference.
            return ChangeTrackedLookupExecuter.Instance.LookupAndCreateHighlights<NonTranslatableHit>(input, lookup, performOnOriginalView, ref highLights).ToList();
        }

        private List<NonTranslatableHit> lookup(Segment lookupSegment)
        {
            List<NonTranslatableHit> resultArray = new List<NonTranslatableHit>();
            string text = lookupSegment.FinalPlainText;
            foreach (NonTranslatableDataItem item in nonTranslationData)
            {
                if (item.Deleted)
                {
                    continue;
                }
                // Both sides are upper-cased so that case is ignored, while hitText is cut from
                // the original text and keeps the segment's own casing.
                foreach (IntRange matchRange in findMatchRanges(text.ToUpper(), item.Data.ToUpper()))
                {
                    // Match positions refer to the plain text and are mapped to segment positions
                    // before the hit is built.
                    IntRange rangeToBeSearched = SegmentExtensions.FinalPlainTextRange2FinalRange(lookupSegment, IntRange.CreateFromStartLength(matchRange.Start, matchRange.Length));
                    string hitText = text.Substring(matchRange.Start, matchRange.Length);
                    resultArray.Add(new NonTranslatableHit(hitText, item.Data, (CharIndex)rangeToBeSearched.Start));
                }
            }
            return RemoveIntersectingEntries(resultArray);
        }

        /// <summary>
        /// Keeps the longest hits. Hits are sorted by ascending length and walked from the end, and
        /// a hit is dropped when its range overlaps a hit already kept. Example: "New York
        /// City" at 0 (length 13) is kept and "York" at 4 is dropped.
        /// </summary>
        private List<NonTranslatableHit> RemoveIntersectingEntries(List<NonTranslatableHit> array)
        {
            List<NonTranslatableHit> list = new List<NonTranslatableHit>();
            // List.Sort is not stable, so which of two equally long overlapping hits survives is
            // not fixed.
            array.Sort((NonTranslatableHit x, NonTranslatableHit y) => x.LengthInSegment.CompareTo(y.LengthInSegment));
            NonTranslatableHit nonTranslatableHit = null;
            for (int i = array.Count - 1; i >= 0; i--)
            {
                nonTranslatableHit = array[i];
                bool overlapsNone = true;
                for (int j = 0; j < list.Count; j++)
                {
                    // Ranges are half-open, so hits that only touch, such as start 0 length 5 and
                    // start 5 length 3, are both kept.
                    if (nonTranslatableHit.StartPosInSegment + nonTranslatableHit.LengthInSegment > list[j].StartPosInSegment && nonTranslatableHit.StartPosInSegment < list[j].StartPosInSegment + list[j].LengthInSegment)
                    {
                        overlapsNone = false;
                        break;
                    }
                }
                if (overlapsNone)
                {
                    list.Add(nonTranslatableHit);
                }
            }
            return list;
        }


        private List<IntRange> findMatchRanges(string text, string pattern)
        {
            List<IntRange> list = new List<IntRange>();
            // The search resumes after the end of each match, so occurrences never overlap: "AA"
            // in "AAA" is found at 0 only.
            for (int pos = text.IndexOf(pattern); pos != -1; pos = text.IndexOf(pattern, pos + pattern.Length))
            {
                // The preceding character defaults to a space, so a match at position 0 passes the
                // boundary test.
                char c = ' ';
                if (pos > 0 && !isNonSpacingLanguage)
                {
                    c = text[pos - 1];
                }
                if (!char.IsLetterOrDigit(c) && !isSuffixOverLimit(text, pattern.Length, pos))
                {
                    list.Add(IntRange.CreateFromStartLength(pos, pattern.Length));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true only when more than limit letters or digits follow the match, where limit
        /// is 5, or half the pattern length for longer patterns. For example, "CAT" in "CATEGORIES"
        /// is followed by six letters and is rejected, while in "CATS" it is kept.
        /// </summary>
        private bool isSuffixOverLimit(string text, int patternLength, int pos)
        {
            if (pos + patternLength >= text.Length || isNonSpacingLanguage)
            {
                return false;
            }
            int limit = 5;
            if (patternLength > 5)
            {
                limit = patternLength / 2;
            }
            for (int i = 0; i <= limit; i++)
            {
                if (pos + patternLength + i >= text.Length || !char.IsLetterOrDigit(text[pos + patternLength + i]))
                {
                    return false;
                }
            }
            return true;
        }

    }
}
