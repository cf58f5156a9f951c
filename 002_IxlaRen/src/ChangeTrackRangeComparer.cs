using System;
using System.Collections.Generic;

namespace IxlaRen
{
    /// <summary>
    /// Performs a comparison of two ChangeTrackRange objects. Depending on the options used to initialize the comparer, the comparison may disregard
    /// some properties of the objects.
    /// </summary>
    public class ChangeTrackRangeComparer : IEqualityComparer<ChangeTrackRange>
    {
        /// <summary>
        /// FullContent is the first member, so it is the default value of this enum.
        /// </summary>
        public enum EqualityMode
        {
            FullContent,
            WithoutAuthorAndTime,
        }

        private readonly EqualityMode _mode;

        /// <summary>
        /// Gets the mode in which equality checks are performed by this instance.
        /// </summary>
        public EqualityMode Mode => this._mode;

        /// <summary>
        /// The constructor is private, so the only instances are the two shared static fields.
        /// </summary>
        private ChangeTrackRangeComparer(EqualityMode mode)
        {
            this._mode = mode;
        }

        /// <summary>
        /// Gets the shared comparer instance for the given equality mode.
        /// </summary>
        public static ChangeTrackRangeComparer GetForEqualityMode(EqualityMode mode)
        {
            switch (mode)
            {
                case EqualityMode.FullContent:
                    return FullContentComparer;
                case EqualityMode.WithoutAuthorAndTime:
                    return WithoutAuthorAndTimeStampComparer;
                default:
                    // An integer cast to an undefined mode value ends up here.
                    throw new ArgumentOutOfRangeException("mode", mode, null);
            }
        }

        /// <summary>
        /// Compares two instances of <see cref="ChangeTrackRange" /> (, using the equality logic of this type).
        /// </summary>
        /// <param name="x">The first to compare.</param>
        /// <param name="y">The second to compare.</param>
        /// <returns>True, if the two instances are equal, false otherwise.</returns>
        public bool Equals(ChangeTrackRange x, ChangeTrackRange y)
        {
            // Two nulls are equal, but a null and a non-null are not.
            if (x == null && y == null) { return true; }
            if (x == null || y == null) { return false; }

            // FullContent relies on ChangeTrackRange.Equals and ChangeTrackRange.GetHashCode, so
            // those two must stay consistent.
            if (this._mode == EqualityMode.FullContent) { return x.Equals(y); }

            // Compare only the location. Other props are not compared.
            return x.Start == y.Start && x.Length == y.Length;
        }

        /// <summary>
        /// Compares two arrays for element-wise equality, using the comparison logic of this comparer.
        /// </summary>
        public bool SequenceEqual(ChangeTrackRange[] x, ChangeTrackRange[] y)
        {
            if (x == null && y == null) { return true; }
            if (x == null || y == null) { return false; }
            // The comparison is order-sensitive and requires equal lengths. Two nulls are equal,
            // but null and an empty array are not.
            return System.Linq.Enumerable.SequenceEqual(x, y, this);
        }

        /// <summary>
        /// Unlike Equals, this does not accept null, because both branches dereference ctRange.
        /// </summary>
        public int GetHashCode(ChangeTrackRange ctRange)
        {
            if (this._mode == EqualityMode.FullContent)
            {
                return ctRange.GetHashCode();
            }
            else
            {
                // Only Start and Length go into the hash here, matching the location-only
                // comparison in Equals.
                return SegmentHashCalculator.GetChangeTrackRangeHashCode(ctRange, this._mode);
            }
        }

        public static readonly ChangeTrackRangeComparer FullContentComparer = new ChangeTrackRangeComparer(EqualityMode.FullContent);
        public static readonly ChangeTrackRangeComparer WithoutAuthorAndTimeStampComparer = new ChangeTrackRangeComparer(EqualityMode.WithoutAuthorAndTime);
    }//class
}
