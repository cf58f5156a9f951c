using System.Diagnostics;

namespace IxlaRen
{
    /// <summary>
    /// Represents a range of characters in a character stream.
    /// </summary>
    [DebuggerDisplay("{ddt,nq}")]
    public struct CharRange
    {
        /// <summary>
        /// Gets the index of the first character of this range.
        /// </summary>
        public readonly CharIndex Start;

        /// <summary>
        /// Gets the end of this range - the first char NOT in the range.
        /// </summary>
        public CharIndex End { get { return this.Start + this.Length; } }

        /// <summary>
        /// Gets the length of this range - how many characters are contained in it.
        /// </summary>
        public readonly int Length;

        /// <summary>
        /// Equality covers both Start and Length, so only start -1 with length 0 is invalid. Start
        /// -1 with length 1 is not.
        /// </summary>
        public bool IsInvalid { get { return this == Invalid; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ddt => $"[{Start}-{End}), length: {Length}";

        private CharRange(CharIndex start, int length)
        {
            // Rejecting negative lengths keeps End >= Start for every range built through the
            // factories.
            if (length < 0) { throw new System.ArgumentException("CharRange cannot have negative length."); }

            this.Start = start;
            this.Length = length;
        }

#pragma warning disable 1591
        public static IxlaRen.CharRange CreateFromStartEnd(CharIndex start, CharIndex end)
        {
            // An end before the start throws through the constructor, and an end equal to the
            // start gives an empty range. Start 3 with end 7 gives length 4, covering indices 3 to
            // 6.
            return new CharRange(start, (end - start).Value);
        }

        public static CharRange CreateFromStartLength(CharIndex start, int length) => new CharRange(start, length);
        public static IxlaRen.CharRange CreateFromStartWithOneLength(CharIndex start) => new CharRange(start, 1);
#pragma warning restore 1591

        public bool Intersect(CharRange obj)
        {
            // The test is half-open: [0-3) and [3-5) only touch and do not intersect.
            return (this.Start < obj.End) && (this.End > obj.Start);
        }

        public bool Contains(CharIndex val)
        {
            // End is excluded, so an empty range contains no index.
            return (val >= this.Start) && (val < this.End);
        }

        public bool Equals(CharRange obj)
        {
            if (!this.Start.Equals(obj.Start)) { return false; }

            return this.Length.Equals(obj.Length);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CharRange)) { return false; }

            return this.Equals((CharRange)obj);
        }

        public override int GetHashCode()
        {
            unchecked // see http://www.ddj.com/dept/architect/184406428
            {
                // Start 2 with length 3 gives (589 + 2) * 31 + 3 = 18324.
                int hash = 589;
                hash = (hash + this.Start.GetHashCode()) * 31;
                hash = (hash + this.Length.GetHashCode());

                return hash;
            }
        }

        /// <summary>
        /// Represents an invalid range of characters. This is used instead of null.
        /// </summary>
        public static readonly CharRange Invalid = IxlaRen.CharRange.CreateFromStartLength(CharIndex.Invalid, 0);

        /// <summary>
        /// Compares two instances of this type (, using the equality logic of this type).
        /// </summary>
        /// <param name="p">The first to compare.</param>
        /// <param name="q">The second to compare.</param>
        /// <returns>True, if the two instances are equal, false otherwise.</returns>
        public static bool operator !=(CharRange p, CharRange q)
        {
            return !p.Equals(q);
        }

        /// <summary>
        /// Compares two instances of this type (, using the equality logic of this type).
        /// </summary>
        /// <param name="p">The first to compare.</param>
        /// <param name="q">The second to compare.</param>
        /// <returns>True, if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CharRange p, CharRange q)
        {
            return p.Equals(q);
        }
    }
}
