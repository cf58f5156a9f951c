using static RevisionTracking.RevisionTrackingService;
using System.Collections.Generic;

namespace RevisionIndexing
{
    internal sealed class RevisionIndex
    {
        private bool _normalizeKeys;
        private readonly Dictionary<string, RevisionTrackingInfo> _revisionsByKey;
        public List<RevisionTrackingInfo> Revisions;

        /// <summary>
        /// Indexes the revisions by segment and source text (GetKey); a later revision of the same
        /// key replaces an earlier one. With normalizeKeys, keys compare trimmed and in any letter case.
        /// </summary>
        public RevisionIndex(List<RevisionTrackingInfo> revisions, bool normalizeKeys)
        {
            _normalizeKeys = normalizeKeys;
            Revisions = revisions ?? new List<RevisionTrackingInfo>();
            _revisionsByKey = new Dictionary<string, RevisionTrackingInfo>();
            foreach (RevisionTrackingInfo revision in Revisions)
            {
                _revisionsByKey[Normalize(GetKey(revision.SegmentID, revision.SourceSegment))] = revision;
            }
        }

        public static string GetKey(string segmentId, string sourceText)
        {
            return segmentId + "\u0001" + sourceText;
        }

        /// <summary>
        /// Returns null both for a null key and for a key with no record; the null check avoids the
        /// exception TryGetValue throws on null.
        /// </summary>
        public RevisionTrackingInfo FindRevision(string key)
        {
            if (key == null)
                return null;
            RevisionTrackingInfo trackingInfo;
            return _revisionsByKey.TryGetValue(Normalize(key), out trackingInfo) ? trackingInfo : null;
        }

        private string Normalize(string key)
        {
            return _normalizeKeys ? key.Trim().ToLowerInvariant() : key;
        }
    }
}
