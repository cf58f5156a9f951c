using System;

namespace IxlaRen.Core_Structures
{
    /// <summary>
    /// A TimeStamp is a unique ID For each modification recorded or fetched from database.
    /// It is not an absolute time, instead it denotes a relative order of events.
    /// It is useful for resolving concurrency when multiple machines with unsynchronized clocks
    /// are modifying the same entity simultaneously, overwriting each other's modifications.
    /// The consistency is Eventually Consistent, but should generally converge very quickly.
    /// 
    /// <para>We use this instead of DateTime for space-efficiency and accurate comparison.</para>
    /// </summary> 
    [Serializable]
    public class TimeStamp : ICompactSerializable, IComparable, IEquatable<TimeStamp>
    {
        /// <summary>Number of Seconds since Jan 1 0001 at the minimum supported value.</summary>
        private const long SecondsAtMinSupportedValue = 63333491309L;

        /// <summary>Number of ticks (100 ns) in a second.</summary>
        private const long TicksInASecond = TimeSpan.TicksPerSecond;

        /// <summary>Number of seconds since MinValueAsDateTime.</summary>
        public readonly uint Time;

        public static TimeStamp MinValue { get { return new TimeStamp(0); } }
        public static DateTime MinValueAsDateTime { get { return new DateTime(633334913090000000, DateTimeKind.Utc); } }
        public static TimeStamp MaxValue { get { return new TimeStamp(UInt32.MaxValue); } }
        public static DateTime MaxValueAsDateTime { get { return new DateTime(676284586040000000, DateTimeKind.Utc); } }
        public static TimeStamp UtcNow { get { return new TimeStamp(DateTime.UtcNow); } }

        public bool IsMinTimeStamp { get { return this.Time == 0; } }

        /// <summary>Represents a TimeStamp of value 0. Hence IsMinTimeStamp returns true</summary>
        public TimeStamp() { }

        /// <summary>Constructs a TimeStamp from a raw uint value.</summary>
        /// <param name="time">number of seconds since MinValueAsDateTime</param>
        public TimeStamp(uint time) { this.Time = time; }

        /// <summary>Constructs a TimeStamp from an UTC DateTime.</summary>
        public TimeStamp(DateTime dt)
        {
            // Unspecified kind is treated as local by ToUniversalTime. Integer division drops any
            // fraction of a second, so 1.9 s past a second is stored as that second.
            long numSec = dt.ToUniversalTime().Ticks / TicksInASecond;
            // The minimum is 633334913090000000 ticks / 10^7 = 63333491309 s, the same as
            // MinValueAsDateTime. Anything earlier clamps to 0.
            if (numSec < SecondsAtMinSupportedValue)
            {
                this.Time = 0;
            }
            else if (numSec > (SecondsAtMinSupportedValue + UInt32.MaxValue))
            {
                this.Time = UInt32.MaxValue;
            }
            else
            {
                this.Time = (uint)(numSec - SecondsAtMinSupportedValue);
            }
        }

        /// <summary>
        /// Returns TimeStamp.UtcNow as long as it's time is greater than the time argument.
        /// Else returns a new runtime-unique timestamp as graterThanThis.Time + 1.
        /// This ensures that we never accidentally create a non-unique timestamp.
        /// </summary>
        public static TimeStamp UtcNowButGreaterThan(TimeStamp graterThanThis)
        {
            // The current time is counted in seconds from the same start as the DateTime
            // constructor, but it is not clamped. A result at or below the given Time is replaced
            // by that Time plus one, so the result always sorts after the argument even when the
            // local clock runs behind. MaxValue has nothing after it and is returned as it is.
            uint now = (uint)((DateTime.UtcNow.Ticks / TicksInASecond) - SecondsAtMinSupportedValue);
            if (now <= graterThanThis.Time)
            {
                return new TimeStamp(graterThanThis.Time == UInt32.MaxValue ? UInt32.MaxValue : graterThanThis.Time + 1);
            }
            else
            {
                return new TimeStamp(now);
            }
        }

        /// <summary>Returns the short date and time of AsLocalDateTime</summary>
        public override string ToString()
        {
            DateTime dt = this.AsUtcDateTime();
            return dt.ToLocalTime().ToShortDateString() + " " + dt.ToLocalTime().ToShortTimeString();
        }

        /// <summary>Returns the UTC DateTime equivalent of this TimeStamp.</summary>
        /// <returns>DateTime with Kind as "Utc"</returns>
        public DateTime AsUtcDateTime()
        {
            // 0 and UInt32.MaxValue map to DateTime.MinValue and DateTime.MaxValue, not to the
            // supported range limits. A date exactly at MinValueAsDateTime therefore converts back
            // as DateTime.MinValue.
            if (this.Time == 0)
            {
                return new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc);
            }
            else if (this.Time == UInt32.MaxValue)
            {
                return new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc);
            }
            else
            {
                // The uint is promoted to long before the multiply, so this cannot overflow. For
                // example, Time 1 gives (1 + 63333491309) * 10^7 ticks.
                return new DateTime(((this.Time + SecondsAtMinSupportedValue) * TicksInASecond), DateTimeKind.Utc);
            }
        }

        /// <summary>Returns the Local DateTime equivalent of this TimeStamp.</summary>
        public DateTime AsLocalDateTime()
        {
            if (this.Time == 0)
            {
                return new DateTime(DateTime.MinValue.Ticks, DateTimeKind.Utc).ToLocalTime();
            }
            else if (this.Time == UInt32.MaxValue)
            {
                return new DateTime(DateTime.MaxValue.Ticks, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                return new DateTime(((this.Time + SecondsAtMinSupportedValue) * TicksInASecond), DateTimeKind.Utc).ToLocalTime();
            }
        }

        public static bool operator <(TimeStamp ts1, TimeStamp ts2)
        {
            if (ReferenceEquals(ts1, null) || ReferenceEquals(ts2, null))
                return false;
            return ts1.Time < ts2.Time;
        }

        public static bool operator >(TimeStamp ts1, TimeStamp ts2)
        {
            if (ReferenceEquals(ts1, null) || ReferenceEquals(ts2, null))
                return false;
            return ts1.Time > ts2.Time;
        }

        public static bool operator ==(TimeStamp ts1, TimeStamp ts2)
        {
            // ReferenceEquals is used because == here would call this operator again.
            if (ReferenceEquals(ts1, null))
                return (ReferenceEquals(ts2, null) ? true : false);
            if (ReferenceEquals(ts2, null))
                return (ReferenceEquals(ts1, null) ? true : false);
            return ts1.Time == ts2.Time;
        }

        public static bool operator !=(TimeStamp ts1, TimeStamp ts2)
        {
            if (ReferenceEquals(ts1, null))
                return !(ReferenceEquals(ts2, null) ? true : false);
            if (ReferenceEquals(ts2, null))
                return !(ReferenceEquals(ts1, null) ? true : false);
            return !(ts1.Time == ts2.Time);
        }

        // Since a custom class object that overrides the == operator can also be null!
        public static bool operator >=(TimeStamp ts1, TimeStamp ts2)
        {
            // Without this check, !(ts1 < ts2) would be true when either side is null. Null fails
            // every ordering test, including >= and <=.
            if (ReferenceEquals(ts1, null) || ReferenceEquals(ts2, null))
                return false;
            return !(ts1 < ts2);
        }

        public static bool operator <=(TimeStamp ts1, TimeStamp ts2)
        {
            if (ReferenceEquals(ts1, null) || ReferenceEquals(ts2, null))
                return false;
            return !(ts1 > ts2);
        }

        /// <summary>
        /// Any argument that is not a TimeStamp, null included, throws InvalidOperationException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is TimeStamp)
            {
                TimeStamp other = (TimeStamp)obj;
                if (this.Time > other.Time)
                {
                    return 1;
                }
                else
                {
                    if (this.Time == other.Time)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            else
                throw new InvalidOperationException("Both objects should be TimeStamp instances.");
        }

        /// <summary>
        /// Like CompareTo, this throws for null or any other type instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TimeStamp)
            {
                return this == (TimeStamp)obj;
            }
            else
                throw new InvalidOperationException("Both objects should be TimeStamp instances.");
        }

        public override int GetHashCode()
        {
            // Times above Int32.MaxValue become negative hashes. Equal Times still give equal
            // hashes.
            return (int)this.Time;
        }

        public bool Equals(TimeStamp other)
        {
            return this == other;
        }

        /// <summary>
        /// Writes the 4-byte Time only. The ByteBuffer constructor must read the fields in the same
        /// order.
        /// </summary>
        public void CompactSave(ByteBuffer buf)
        {
            buf.WriteUint(Time);
        }

        public TimeStamp(ByteBuffer buf)
        {
            this.Time = buf.ReadUint();
        }
    }
}
