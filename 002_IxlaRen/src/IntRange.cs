using System.Diagnostics;

namespace IxlaRen
{
    /// <summary>
    /// Represents a range of integers.
    /// </summary>
    [DebuggerDisplay("{ddt,nq}")]
    public struct IntRange
    {
        /// <summary>
        /// Gets the index of the first item of this range.
        /// </summary>
        public readonly int Start;

        /// <summary>
        /// Gets the end of this range - the first item NOT in the range.
        /// </summary>
        public int End { get { return this.Start + this.Length; } }

        /// <summary>
        /// Gets the length of this range - how many items are contained in it.
        /// </summary>
        public readonly int Length;

        /// <summary>
        /// Only start -1 with length 0 equals Invalid. Any other range starting at -1 is not
        /// invalid.
        /// </summary>
        public bool IsInvalid { get { return this == Invalid; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ddt => $"[{Start}-{End}), length: {Length}";

        private IntRange(int start, int length)
        {
            // Rejecting negative lengths keeps End >= Start.
            if (length < 0) { throw new System.ArgumentException("IntRange cannot have negative length."); }

            this.Start = start;
            this.Length = length;
        }

#pragma warning disable 1591
        public static IntRange CreateFromStartEnd(int start, int end)
        {
            // Start 2 with end 5 gives length 3, covering 2, 3 and 4. An end before the start
            // throws.
            return new IntRange(start, end - start);
        }

        public static IntRange CreateFromStartLength(int start, int length) => new IntRange(start, length);
        public static IntRange CreateFromStartWithOneLength(int start) => new IntRange(start, 1);
#pragma warning restore 1591

        public bool Intersect(IntRange obj)
        {
            // The test is half-open: [0-3) and [3-5) do not intersect.
            return (this.Start < obj.End) && (this.End > obj.Start);
        }

        public bool Contains(int val)
        {
            // End is excluded, so an empty range contains nothing.
            return (val >= this.Start) && (val < this.End);
        }

        public bool Equals(IntRange obj)
        {
            if (!this.Start.Equals(obj.Start)) { return false; }

            return this.Length.Equals(obj.Length);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IntRange)) { return false; }

            return this.Equals((IntRange)obj);
        }

        public override int GetHashCode()
        {
            unchecked // see http://www.ddj.com/dept/architect/184406428
            {
                // Start 1 with length 0 gives (589 + 1) * 31 + 0 = 18290.
                int hash = 589;
                hash = (hash + this.Start.GetHashCode()) * 31;
                hash = (hash + this.Length.GetHashCode());

                return hash;
            }
        }

        /// <summary>
        /// Represents an invalid range of ints. This is used instead of null.
        /// </summary>
        public static readonly IntRange Invalid = IntRange.CreateFromStartLength(-1, 0);

        /// <summary>
        /// Compares two instances of this type (, using the equality logic of this type).
        /// </summary>
        /// <param name="p">The first to compare.</param>
        /// <param name="q">The second to compare.</param>
        /// <returns>True, if the two instances are equal, false otherwise.</returns>
        public static bool operator !=(IntRange p, IntRange q)
        {
            return !p.Equals(q);
        }

        /// <summary>
        /// Compares two instances of this type (, using the equality logic of this type).
        /// </summary>
        /// <param name="p">The first to compare.</param>
        /// <param name="q">The second to compare.</param>
        /// <returns>True, if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(IntRange p, IntRange q)
        {
            return p.Equals(q);
        }
    }
}
