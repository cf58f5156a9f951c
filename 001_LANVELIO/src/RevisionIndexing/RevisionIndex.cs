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
        /// Returns null both for a null key and for a key with no record; the null check avoids the
        /// exception TryGetValue throws on null.
        /// </summary>
        public RevisionTrackingInfo FindRevision(string key)
        {
            if (key == null)
                return null;
            RevisionTrackingInfo trackingInfo;
            return _revisionsByKey.TryGetValue(key, out trackingInfo) ? trackingInfo : null;
        }
    }
}
