/*
 * Lookup picks the original or the final view, lets the caller's delegate search it, and when the
 * view is a separate segment rewrites each hit's range through the segment's own conversion to
 * change-tracked positions, handing the hit the matching subsegment too. LookupAndCreateHighlights
 * runs Lookup and wraps every returned hit in a Highlight over its corrected range. The class
 * keeps no state, so the shared Instance serves all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxlaRen.AutoTranslators;

namespace IxlaRen.Core_Structures
{
    /// <summary>
    /// Runs a lookup on the final (or original) view of a segment, which has no change tracking,
    /// and moves the hits back onto the change-tracked positions of the segment itself.
    /// </summary>
    public class ChangeTrackedLookupExecuter : IChangeTrackedLookupExecuter
    {
        public static readonly ChangeTrackedLookupExecuter Instance = new ChangeTrackedLookupExecuter();

        public HitType[] Lookup<HitType>(Segment lookupSegment, Func<Segment, ICollection<HitType>> lookupOnFinalView,
                                        bool performOnOriginalView)
            where HitType : IPositionTransformableHit
        {
            // The same flag picks the range conversion below; view and conversion must match.
            Segment view = performOnOriginalView ? lookupSegment.GetOriginalSegmentMarkup() : lookupSegment.GetFinalSegmentMarkup();
            ICollection<HitType> hits = lookupOnFinalView(view);
            // A null delegate result becomes an empty array, so callers never receive null.
            if (hits == null)
                return new HitType[0];

            // Without change tracking the view is the segment itself and positions already fit.
            if (!ReferenceEquals(view, lookupSegment))
            {
                foreach (HitType hit in hits)
                {
                    // StartPosInSegment.Value is read, so each hit from a separate view must carry
                    // a start position.
                    IntRange viewRange = IntRange.CreateFromStartLength(hit.StartPosInSegment.Value, hit.LengthInSegment);
                    CharRange ctRange = performOnOriginalView ? lookupSegment.OriginalRange2ChangeTrackedRange(viewRange)
                                                              : lookupSegment.FinalRange2ChangeTrackedRange(viewRange);
                    hit.CorrectPositionRelatedData(ctRange, lookupSegment.Subsegment(ctRange));
                }
            }
            return hits.ToArray();
        }

        public HitType[] LookupAndCreateHighlights<HitType>(Segment lookupSegment, Func<Segment, ICollection<HitType>> lookupOnFinalView,
                                                            bool performOnOriginalView, ref List<Highlight> highlights)
            where HitType : IPositionTransformableHit, IHighlightSource
        {
            HitType[] hits = Lookup(lookupSegment, lookupOnFinalView, performOnOriginalView);
            // A null list is created and returned through ref; an existing list is appended to,
            // not cleared.
            if (highlights == null)
                highlights = new List<Highlight>();
            foreach (HitType hit in hits)
                highlights.Add(new Highlight(CharRange.CreateFromStartLength(hit.StartPosInSegment, hit.LengthInSegment), hit));
            return hits;
        }
    }
}
