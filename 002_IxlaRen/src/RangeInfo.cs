using IxlaRen.Core_Structures;
namespace IxlaRen
{
    /// <summary>
    /// Encapsulates the info of structtag position and length.
    /// </summary>
    public class RangeInfo : ICompactSerializable
    {
        /// <summary>
        /// These are public mutable fields. Clone copies them, so edits to a copy do not reach the
        /// original.
        /// </summary>
        public int Start;
        public int Length;

        /// <summary>
        /// ctor initializes the range info.
        /// </summary>
        public RangeInfo(int start, int length)
        {
            this.Start = start;
            this.Length = length;
        }

        /// <summary>
        /// Creates a deep copy.
        /// </summary>
        public RangeInfo Clone() => new RangeInfo(this.Start, this.Length);

        /// <summary>
        /// Creates a deep copy of a list.
        /// </summary>
        public static System.Collections.Generic.List<RangeInfo> CreateCopyList(System.Collections.Generic.IList<RangeInfo> ranges)
        {
            System.Collections.Generic.List<RangeInfo> newRanges = new System.Collections.Generic.List<RangeInfo>();
            // A null list throws NullReferenceException, and an empty list gives an empty copy.
            foreach (RangeInfo rng in ranges)
            {
                newRanges.Add(rng.Clone());
            }

            return newRanges;
        }

        /// <summary>
        /// Compact serialization save
        /// </summary>
        public void CompactSave(ByteBuffer buf)
        {
            // No flags are set, but they are still written so that the loader's helper reads them
            // first.
            CompactSerializationHelper helper = new CompactSerializationHelper(buf, false, false);
            helper.SaveFlags();
            // The write order must match the read order in the loading constructor.
            buf.WriteCompactNumber(this.Start);
            buf.WriteCompactNumber(this.Length);
        }

        /// <summary>
        /// Compact serialization load
        /// </summary>
        public RangeInfo(ByteBuffer buf)
        {
            CompactSerializationHelper helper = new CompactSerializationHelper(buf);
            this.Start = buf.ReadCompactNumber();
            this.Length = buf.ReadCompactNumber();
            // If the helper reports a skip region, move to its end so the next read starts after
            // this record.
            if (helper.GetSkipBytes())
            {
                helper.SkipToEndOfSkipRegion();
            }
        }
    }//class
}
