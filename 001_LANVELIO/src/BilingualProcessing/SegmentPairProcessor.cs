/*
 * Collects the segment pairs of a bilingual document into a list the caller supplies, by acting as
 * a processor attached to a file converter while it parses.
 */
using System;
using System.Collections.Generic;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using LANVELIO.AI.PrimeTranslate.Integration;

namespace BilingualProcessing
{
    internal class SegmentPairProcessor : AbstractBilingualContentProcessor
    {
        private readonly IList<ISegmentPair> _segmentPairs;

        public SegmentPairProcessor(IList<ISegmentPair> segmentPairs)
        {
            // The list belongs to the caller and is only appended to, so pairs from earlier parses
            // stay in it.
            _segmentPairs = segmentPairs ?? throw new ArgumentNullException("segmentPairs");
        }

        public override void ProcessParagraphUnit(IParagraphUnit paragraphUnit)
        {
            foreach (ISegmentPair pair in paragraphUnit.SegmentPairs)
            {
                _segmentPairs.Add(pair);
            }
            base.ProcessParagraphUnit(paragraphUnit);
        }

        public override void SetFileProperties(IFileProperties fileInfo)
        {
            base.SetFileProperties(fileInfo);
        }
    }
}
