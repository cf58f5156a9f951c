/*
 * Shows only the editor rows that are segments whose ID appears in a given set of segment IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sdl.TranslationStudioAutomation.IntegrationApi.DisplayFilters;

namespace DisplayFiltering
{
    internal class SegmentIdDisplayFilter : IDisplayFilter
    {
        private readonly HashSet<string> _segmentIds;

        public SegmentIdDisplayFilter(IList<string> segmentIds)
        {
            // The IDs are copied into a set so each row lookup is constant time, and duplicate IDs
            // collapse into one.
            _segmentIds = new HashSet<string>(segmentIds);
        }

        public bool EvaluateRow(IDisplayFilterRowInfo rowInfo)
        {
            // Rows that are not segments are always hidden.
            if (!rowInfo.IsSegment)
            {
                return false;
            }

            string segmentId = rowInfo.SegmentPair.Properties.Id.Id;
            return _segmentIds.Contains(segmentId);
        }
    }
}
