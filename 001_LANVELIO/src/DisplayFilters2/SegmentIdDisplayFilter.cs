using System;
using System.Collections.Generic;
using Sdl.TranslationStudioAutomation.IntegrationApi;
using Sdl.TranslationStudioAutomation.IntegrationApi.DisplayFilters;


namespace DisplayFilters2
{
    class SegmentIdDisplayFilter : IDisplayFilter
    {
        private readonly HashSet<string> _specifiedIds;

        /// <summary>
        /// Copies the IDs, so later edits to the list have no effect. Duplicates collapse, and
        /// matching is exact and case-sensitive.
        /// </summary>
        public SegmentIdDisplayFilter(IList<string> specifiedIds)
        {
            _specifiedIds = new HashSet<string>(specifiedIds);
        }

        public bool EvaluateRow(IDisplayFilterRowInfo rowInfo)
        {
            // Rows that are not segments are always hidden.
            if (!rowInfo.IsSegment)
                return false;

            var id = rowInfo.SegmentPair.Properties.Id.Id;
            return _specifiedIds.Contains(id);
        }
    }
}
