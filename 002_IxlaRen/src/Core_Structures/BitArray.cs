/*
 * Stores flags packed eight per byte, with flag num in bit num&7 of byte num>>3. Save and the
 * buffer constructor exchange exactly those bytes, so the reader must pass the same Length.
 */
namespace IxlaRen.Core_Structures
{
    public class BitArray
    {
        private byte[] myBits;
        public readonly int       Length;

        public void SetFlag(int num) { myBits[num >> 3] |= (byte) (1 << (num & 7)); }

        public bool IsFlagSet(int num) { return (myBits[num >> 3] & (1 << (num & 7))) != 0; }

        public BitArray(int i)
        {
            Length = i;
            // Rounds up: 10 flags take (10+7)>>3 = 2 bytes.
            myBits = new byte[(i + 7) >> 3];
        }

        public BitArray(ByteBuffer buf, int i)
        {
            Length = i;
            myBits = buf.ReadBytes((i + 7) >> 3);
        }

        public void Save(ByteBuffer buf) { buf.Write(myBits); }
    }
}
