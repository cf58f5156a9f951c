using System.Security.Cryptography;

namespace IxlaRen
{
    /// <summary>
    /// Encapsulates data needed for computing the hash code of a segment's contents.
    /// </summary>
    internal class SegmentHashRequest
    {
        public string Text { get; set; }
        public InlineTag[] ITags { get; set; }
        public ChangeTrackRange[] Insertions { get; set; }
        public ChangeTrackRange[] Deletions { get; set; }
        public ChangeTrackRangeComparer.EqualityMode ChangeTrackRangeEqualityMode { get; set; }
        /// <summary>
        /// ChangeTrackRangeEqualityMode has no initializer, so it defaults to FullContent, the
        /// first enum member. Attribute comparison defaults to including the location.
        /// </summary>
        public InlineTag.AttributeComparisonLevel AttrComparisonLevel { get; set; } = InlineTag.AttributeComparisonLevel.NameValueLocationComparison;
    }

    /// <summary>
    /// Calculates the hash code for a segment's contents.
    /// </summary>
    internal static class SegmentHashCalculator
    {
        /// <summary>
        /// Calculates the hash of a segment.
        /// </summary>
        /// <param name="options">Specifies what contents need to be hashed.</param>
        /// <returns>the hash</returns>
        internal static int GetHashCode(SegmentHashRequest options)
        {
            // The change-track part is computed first so that it can be folded in after the text
            // and the tags.
            int changeTrackDataHash = GetChangeTrackDataHashCode(options.Insertions, options.Deletions, options.ChangeTrackRangeEqualityMode);
            return getHashCode(options, changeTrackDataHash);
        }

        private static int getHashCode(SegmentHashRequest options, int changeTrackDataHash)
        {
            unchecked // if overflow occurs, we'll just continue with new hash.
            {
                int hash = StringHasher.GetHash(options.Text);

                // Tags are folded in array order, so the same tags in a different order give a
                // different hash.
                if (options.ITags != null)
                {
                    foreach (InlineTag tag in options.ITags)
                    {
                        hash = (hash * 31) + tag.GetHashCodeWithOptions(options.AttrComparisonLevel);
                    }
                }

                // A change-track hash of 0 is not folded in, so null and empty change arrays hash
                // alike.
                if (changeTrackDataHash != 0) { hash = (hash * 31) + changeTrackDataHash; }

                return hash;
            }
        }

        /// <summary>
        /// Gets a hash code oft he change track range.
        /// </summary>
        /// <param name="mode">Flags indicating equality mode.</param>
        /// <returns>A hash code value of this object.</returns>
        internal static int GetChangeTrackRangeHashCode(ChangeTrackRange ctRange, ChangeTrackRangeComparer.EqualityMode mode)
        {
            unchecked
            {
                // Start 4 with length 2 gives 4 * 31 + 2 = 126.
                int hash = ctRange.Start.Value * 31 + ctRange.Length;
                if (mode == ChangeTrackRangeComparer.EqualityMode.FullContent)
                {
                    // An int times a uint is computed as a long. The cast keeps the low 32 bits,
                    // which matches unchecked int arithmetic.
                    hash = (int)((hash * 31u) + StringHasher.GetHash(ctRange.Author));
                    hash = (int)((hash * 31u) + ctRange.TimeStamp.GetHashCode());
                }

                return hash;
            }
        }

        /// <summary>
        /// Gets the partial hash code including only the imporant info from the change track ranges.
        /// </summary>
        /// <param name="ctRangeEqualityMode">Controls which information from the change track containers is used when computing the hash code.</param>
        internal static int GetChangeTrackDataHashCode(ChangeTrackRange[] insertions, ChangeTrackRange[] deletions, ChangeTrackRangeComparer.EqualityMode ctRangeEqualityMode)
        {
            // An undefined mode throws ArgumentOutOfRangeException, even when both arrays are
            // null.
            ChangeTrackRangeComparer comparer = ChangeTrackRangeComparer.GetForEqualityMode(ctRangeEqualityMode);
            // Insertions and deletions feed one chain, so a range hashes the same whether it is in
            // the insertion list or the deletion list.
            int hash = 0;
            if (insertions != null)
            {
                foreach (ChangeTrackRange rng in insertions)
                {
                    // This code is outside an unchecked block, so overflow follows the project's
                    // checked setting.
                    hash = (hash * 31) + comparer.GetHashCode(rng);
                }
            }

            if (deletions != null)
            {
                foreach (ChangeTrackRange rng in deletions)
                {
                    hash = (hash * 31) + comparer.GetHashCode(rng);
                }
            }

            return hash;
        }
    }
}
