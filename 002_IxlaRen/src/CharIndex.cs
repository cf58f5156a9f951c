using System.Diagnostics.CodeAnalysis;

namespace IxlaRen
{
    /// <summary>
    /// Represents an index of a character in a character stream, starting from zero.
    /// </summary>
    [System.Serializable]
    public struct CharIndex : System.IComparable<CharIndex>
    {
        /// <summary>
        /// The zero-based index value.
        /// </summary>
        public int Value;

        /// <summary>
        /// No range check is made, so negative values are accepted, including the -1 used by
        /// Invalid.
        /// </summary>
        public CharIndex(int i)
        {
            Value = i;
        }

        #region Operators

        /// <summary>
        /// Postfix increment the point value.
        /// </summary>
        /// <param name="p">The character point value.</param>
        /// <param name="i">The value to be added to the given point value.</param>
        /// <returns>The addition result.</returns>
        public static CharIndex operator +(CharIndex p, int i)
        {
            // There is no bounds check, so adding -1 to Zero gives a value equal to Invalid.
            return new CharIndex(p.Value + i);
        }

        /// <summary>
        /// Adds two points together.
        /// </summary>
        /// <param name="p">A character point value.</param>
        /// <param name="q">A character point value.</param>
        /// <returns>The sum of the two point values.</returns>
        public static CharIndex operator +(CharIndex p, CharIndex q)
        {
            // Adds the raw values, so index 3 plus index 4 gives index 7.
            return new CharIndex(p.Value + q.Value);
        }

        /// <summary>
        /// Postfix decrement the point value.
        /// </summary>
        /// <param name="p">A character point value.</param>
        /// <param name="i">The value to be subtracted from the given point value.</param>
        /// <returns>The subtraction result.</returns>
        public static CharIndex operator -(CharIndex p, int i)
        {
            return new CharIndex(p.Value - i);
        }

        public static CharIndex operator -(CharIndex p, CharIndex q)
        {
            // The difference is returned as a CharIndex. Take .Value to use it as a length, as
            // CharRange.CreateFromStartEnd does.
            return new CharIndex(p.Value - q.Value);
        }

        /// <summary>
        /// Decrements the point value.
        /// </summary>
        /// <param name="p">A character point value.</param>
        /// <returns>The character point with a decremented value in comparison with the provided character point.</returns>
        public static CharIndex operator --(CharIndex p)
        {
            // p is a copy, so the caller's variable changes only through the assignment C#
            // generates for --. Decrementing Zero gives Invalid.
            p.Value--;
            return p;
        }

        /// <summary>
        /// Postfix increment the point value.
        /// </summary>
        /// <param name="p">A character point value.</param>
        /// <returns>The character point with an incremented value in comparison with the provided character point.</returns>
        public static CharIndex operator ++(CharIndex p)
        {
            // This works on a copy in the same way as the decrement operator. Applying ++ to
            // Invalid gives Zero.
            p.Value++;
            return p;
        }

        /// <summary>
        /// Integer division truncates toward zero, so 7 / 2 gives 3. A zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static CharIndex operator /(CharIndex p, CharIndex q) => new CharIndex(p.Value / q.Value);
        public static CharIndex operator /(CharIndex p, int q) => new CharIndex(p.Value / q);
        public static bool operator !=(CharIndex p, CharIndex q) => !(p.Value == q.Value);
        public static bool operator ==(CharIndex p, CharIndex q) => p.Value == q.Value;
        /// <summary>
        /// The int overloads compare the raw value, so Invalid == -1 is true. They take the
        /// CharIndex on the left only, and &lt;= and &gt;= have no int overload.
        /// </summary>
        public static bool operator ==(CharIndex p, int i) => p.Value == i;
        public static bool operator !=(CharIndex p, int i) => !(p.Value == i);
        public static bool operator >=(CharIndex p, CharIndex q) => p.Value >= q.Value;
        public static bool operator <=(CharIndex p, CharIndex q) => p.Value <= q.Value;

        /// <summary>
        /// Returns 0 if the two values are equal; a negative number if the point is smaller than the second value;
        /// and a positive number otherwise.
        /// </summary>
        /// <param name="q">The other value to compare with.</param>
        public int CompareTo(CharIndex q) => Value.CompareTo(q.Value);

        public override bool Equals(object q)
        {
            // Only a boxed CharIndex can be equal here. A boxed int with the same value returns
            // false, even though == with an int returns true.
            return q == null ? false : !(q is CharIndex) ? false : this.Value == ((CharIndex)q).Value;
        }

        /// <summary>
        /// The hash is the value itself, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode() => Value;

        public static bool operator <(CharIndex p, CharIndex q) => p.Value < q.Value;

        public static bool operator <(CharIndex p, int q) => p.Value < q;

        public static bool operator >(CharIndex p, CharIndex q) => p.Value > q.Value;

        public static bool operator >(CharIndex p, int q) => p.Value > q;

        /// <summary>
        /// The conversion from int is implicit, so plain ints can stand for positions.
        /// </summary>
        public static implicit operator CharIndex(int i) => new CharIndex(i);

        #endregion Operators

        public override string ToString() => Value.ToString();

        /// <summary>
        /// Gets a point with value 0.
        /// </summary>
        public static readonly IxlaRen.CharIndex Zero = (CharIndex)0;

        /// <summary>
        /// Represents an invalid point, e.g. a point when projected from other character stream
        /// and there is no mapping between the streams.
        /// </summary>
        public static readonly IxlaRen.CharIndex Invalid = (CharIndex)(-1);
    }
}
