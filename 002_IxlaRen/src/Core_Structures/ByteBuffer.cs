/*
 * Serializes primitives, strings, GUIDs, dates, decimals, lists, dictionaries and nested objects
 * into one growable byte array and reads them back, with one cursor (current) shared by every
 * write and read. Writers append at the cursor and grow the array on demand; readers advance the
 * same cursor and stop at validDataLen, which marks how many bytes count as data. Counts, lengths,
 * characters and many decimal parts use a 7-bit continuation encoding (compact numbers), and
 * collections start with a count and optional null flags, so each Read or CreateAndCompactLoad
 * call must mirror its Write or CompactSave counterpart in the same order. Skip regions put an
 * item body's length before it so a reader can jump over a body it does not load. Writing leaves
 * the cursor at the end, so reading back what was just written needs Reset or Position first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Data.SqlClient;

namespace IxlaRen.Core_Structures
{
    /// <summary>
    /// No separate write end is kept: after writing, current marks the end of the data while
    /// validDataLen equals the array length, so GetRawBufferCopy, not GetRawBuffer, returns just
    /// the written bytes.
    /// </summary>
    public class ByteBuffer
    {
        public const int COMPACT_SERIALIZATION_BUFF_SIZE = 84987;

        /// <summary>
        /// This is 2^29 - 1: four compact bytes carry 7 + 7 + 7 + 8 = 29 bits, because the fourth
        /// byte is read whole without a continuation flag. ReadString also takes this value as a
        /// length meaning null.
        /// </summary>
        public const int MaxCompactNumber = 536870911;
        /// <summary>
        /// This is 2^57 - 1: eight compact bytes carry seven 7-bit groups plus one whole last byte,
        /// 7 * 7 + 8 = 57 bits.
        /// </summary>
        public const long MaxCompact64BitNumber = 144115188075855871;

        private byte[] buf;
        private int current;

        /// <summary>
        /// Read limit: reads and peeks fail at or past it. It stays -1 only after the protected
        /// constructor, where EndReached is true and every read throws until a buffer is set.
        /// </summary>
        int validDataLen = -1;

        /// <summary>
        /// Leaves buf null and validDataLen at -1; a derived class has to set a buffer, for example
        /// through SetBuffer, before reading or using Position.
        /// </summary>
        protected ByteBuffer()
        {
        }

        public ByteBuffer(int initialSize)
        {
            // A size of zero throws as well as negative sizes.
            if (initialSize <= 0)
                throw new ArgumentOutOfRangeException("initialSize", "Initial size must be a non-negative value");
            buf = allocateBytesRetry(initialSize, false);
            current = 0;
            // A fresh buffer counts as fully valid, so after Reset it can be read back even before
            // anything is written; its bytes are then zeros.
            validDataLen = buf.Length;
        }

        public ByteBuffer(byte[] externalBuf)
        {
            // The array is wrapped, not copied: writes through this buffer change the caller's
            // array until a write has to grow it, after which a new array is used.
            SetBuffer(externalBuf);
        }

        public ByteBuffer(byte[] externalBuf, int validDataLen)
        {
            // A null array is accepted only with a length of 0, which makes IsNullBuffer true so
            // the CreateAndCompactLoad methods return null.
            if (externalBuf == null && validDataLen != 0)
                throw new ArgumentNullException("External buffer must not be null if valid data length is non-zero");
            buf = externalBuf;
            current = 0;
            // Lets a caller expose only a prefix of a larger array for reading; reads stop at this
            // length rather than at the array's end.
            this.validDataLen = validDataLen;
        }

        public virtual void SetBuffer(byte[] externalBuffer)
        {
            // Replaces the backing array and rewinds; a null array gives validDataLen 0 and
            // IsNullBuffer true.
            buf = externalBuffer;
            current = 0;
            validDataLen = (externalBuffer == null ? 0 : externalBuffer.Length);
        }
        public ByteBuffer(DbDataReader rdr, int ordinal)
        {
            SetFromDbDataReader(rdr, ordinal);
        }

        public long SetFromDbDataReader(DbDataReader rdr, int ordinal)
        {
            // Calling GetBytes with a null buffer asks the reader for the column's total byte
            // length; the second GetBytes then fills an array of exactly that size, which becomes
            // the buffer with the cursor at 0. The length is returned.
            long lenRequired = rdr.GetBytes(ordinal, 0, null, 0, int.MaxValue);

            LogAllocation?.Invoke(@"ByteBuffer.SetFromDbDataReader: " + lenRequired + " bytes");

            byte[] lowLevelByteBuf = allocateBytesRetry(lenRequired, false);
            rdr.GetBytes(ordinal, 0, lowLevelByteBuf, 0, lowLevelByteBuf.Length);
            SetBuffer(lowLevelByteBuf);
            return lenRequired;
        }

        // Resets position to 0 but keeps the underlying buffer intact. (Does not actually change the buffer's contents at all.)
        public virtual void Reset()
        {
            current = 0;
        }

        // Returns raw buffer. Please be careful when using this, since you may be returning more bytes than actual buffer's contents by accident.
        // This function is recommended to be used in conjunction with Reset or Position resetter.
        public virtual byte[] GetRawBuffer()
        {
            return buf;
        }

        // Similar to GetRawBuffer, except this time you will be getting a copy of the current content of the buffer.
        public virtual byte[] GetRawBufferCopy()
        {
            // Copies bytes 0 up to current, so it returns what was written only while the cursor
            // sits at the end of the writes; after Reset it returns an empty array.
            byte[] returnBuffer = new byte[current];
            Array.Copy(buf, returnBuffer, current);
            return returnBuffer;
        }

        // Ensures the underlying space to be reserved by the buffer.
        // This method will only increase the buffer if the passed buffer size is larger than current allocation for the underlying buffer.
        public virtual void ReserveSpace(int bufSize)
        {
            // Example: with a 100-byte array and bufSize 300 the loop goes 100, 200, 400 and the
            // array is regrown to 400; with bufSize 80 nothing is allocated. In both cases the
            // cursor goes back to 0, so this also rewinds.
            int desiredSize = buf.Length;

            // 2x-ing till the requested size is reached; an empty buffer starts from 1
            for (; desiredSize < bufSize; desiredSize = Math.Max(desiredSize * 2, 1)) ;

            if (desiredSize > buf.Length)
                reallocBuf(desiredSize);

            validDataLen = buf.Length; // "ReserveSpace" confirms that all the bytes in its new buffer is considered valid.
            current = 0;
        }

        /// <summary>
        /// Static, so one handler receives messages from every ByteBuffer in the process; with no
        /// handler attached the messages are skipped.
        /// </summary>
        public static event Action<string> LogAllocation;

        /// <summary>
        /// Meant for use after loading to require that every valid byte was consumed. After writes
        /// validDataLen is the array length, so there it compares the cursor with capacity rather
        /// than with the written end.
        /// </summary>
        public virtual void AssertIfNotEndOfBuff(string errorMessage)
        {
            if(current != validDataLen)
                throw new Exception(errorMessage);
        }

        /// <summary>
        /// Tries once more after an OutOfMemoryException: it logs the stack, asks the next full
        /// collection to compact the large object heap, forces a blocking generation-2 collection
        /// and allocates again. A second failure propagates to the caller. isRealloc only picks the
        /// log text.
        /// </summary>
        private static byte[] allocateBytesRetry(long size, bool isRealloc)
        {

            try
            {
                if (!isRealloc && LogAllocation != null)
                    LogAllocation("ByteBuffer initial alloc: " + size + " bytes");
                else if (LogAllocation != null)
                    LogAllocation("ByteBuffer realloc: " + size + " bytes");
                return new byte[size];
            }
            catch (OutOfMemoryException)
            {
                LogAllocation?.Invoke(String.Format("OutOfMemoryException in ByteBuffer (allocating {0} bytes) at\r\n{1}", size, System.Environment.StackTrace));

                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect(2, GCCollectionMode.Forced, blocking: true);
                return new byte[size];
            }
        }

        void reallocBuf()
        {
            // Growth step used by write: a missing or tiny array (under 10 bytes) becomes 100
            // bytes, otherwise the size doubles, e.g. 100 to 200.
            reallocBuf((buf == null || buf.Length < 10) ? 100 : buf.Length * 2);
        }

        void reallocBuf(int exactSize)
        {
            // Only grows: a size not above the current length throws. Existing bytes are copied to
            // the front of the new array and the cursor is left as it was, so writing continues
            // where it stopped.
            if (buf != null && exactSize <= buf.Length)
                throw new ArgumentException("Requested exact size " + exactSize + " is less than current buffer length at " + buf.Length, "exactSize");

            byte[] newBuf = allocateBytesRetry(exactSize, true);
            if (buf != null)
                System.Array.Copy(buf, 0, newBuf, 0, buf.Length);

            buf = newBuf;

            validDataLen = buf.Length; // "ReallocBuf" confirms that all the bytes in its new buffer is considered valid.
        }

        public virtual int Position
        {
            get
            {
                return current;
            }

            set
            {
                // The upper bound is the array length, not validDataLen, so a position past the
                // valid data is accepted and the next read then throws.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("Position", "Position must be non-negative: " + value);
                if (value > buf.Length)
                    throw new ArgumentException("Position " + value + " is greater then buffer's length at " + buf.Length);
                current = value;
            }
        }

        public virtual bool EndReached
        {
            get
            {
                return current >= validDataLen;
            }
        }

        public virtual bool IsNullBuffer
        {
            get
            {
                return (buf == null);
            }
        }

        protected virtual void write(params byte[] bytes)
        {
            // Grows until the bytes fit, e.g. at current 95 in a 100-byte array, writing 8 bytes
            // doubles it once to 200. Writes never check validDataLen; each growth sets it to the
            // new length.
            while (current + bytes.Length > (buf?.Length ?? 0))
                reallocBuf();

            foreach (byte b in bytes)
                buf[current++] = b;
        }

        protected virtual byte read()
        {
            // Every typed reader goes through the two read methods, so reading past validDataLen
            // throws before any byte is returned and the cursor does not move.
            if (current >= validDataLen)
                throw new Exception("Attempting to read beyond valid data in buffer");
            return buf[current++];
        }

        protected virtual byte[] read(int length)
        {
            if (current + length > validDataLen)
                throw new Exception("Attempting to read beyond valid data in buffer");
            // Returns a new array holding the next length bytes, not a view into buf.
            byte[] readBytes = new byte[length];
            Array.Copy(buf, current, readBytes, 0, length);
            current += length;
            return readBytes;
        }

        public virtual byte PeekByte()
        {
            // Returns the byte at the cursor without moving it.
            if (current >= validDataLen)
                throw new Exception("Attempting to peek beyond valid data in buffer");
            return buf[current];
        }

        public virtual byte PeekByte(int offset)
        {
            // The offset counts from the cursor, which is not moved.
            if ((current + offset) >= validDataLen)
                throw new Exception("Attempting to peek beyond valid data in buffer");
            return buf[current + offset];
        }

        public void WriteByte(byte val)
        {
            write(val);
        }

        public byte ReadByte()
        {
            return read();
        }

        public int WriteString(string val)
        {
            int sp = current;
            if (val == null)
                throw new ArgumentNullException("val", "Null is not a valid argument for WriteString");
            // Writes the length, then each UTF-16 code unit as its own compact number, so
            // characters below 128 take one byte, up to 16383 two bytes and the rest three. The
            // return value is the byte count, e.g. "Hi" gives 1 + 1 + 1 = 3.
            WriteCompactNumber(val.Length);
            foreach (char cval in val)
                WriteCompactNumber(cval);
            return current - sp;
        }

        public void WriteString_IfNotNullOrEmpty(String value)
        {
            // Writes nothing for null or empty, so the matching reader needs its own way of
            // knowing whether a string follows.
            if (!String.IsNullOrEmpty(value))
                this.WriteString(value);
        }

        public string ReadString()
        {
            int numChars = -1;
            numChars = ReadCompactNumber();
            // A length equal to MaxCompactNumber is read as null instead of as a character count.
            if (numChars == MaxCompactNumber)
                return null;
            StringBuilder builder = new StringBuilder(numChars);
            builder.Length = 0;
            while ((numChars--) > 0)
            {
                // Each character is one compact number cast back to char, mirroring WriteString.
                int charVal = ReadCompactNumber();
                builder.Append((char) charVal);
            }
            return builder.ToString();
        }

        public int WriteCompactNumber(int val)
        {
            if (!ByteBuffer.IsCompactNumber(val))
                throw new ArgumentException(string.Format("Value must be non-negative and not greater than {0}; received {1}", ByteBuffer.MaxCompactNumber, val));
            // Returns the byte count: 1 for 0 to 127, 2 up to 16383, 3 up to 2097151 and 4 up to
            // MaxCompactNumber.
            return writeCompactNumber(val, 4);
        }

        public int WriteCompact64BitNumber(long val)
        {
            if (!ByteBuffer.IsCompact64BitNumber(val))
                throw new ArgumentException(string.Format("Value must be non-negative and not greater than {0}; received {1}", ByteBuffer.MaxCompact64BitNumber, val));
            return writeCompactNumber(val, 8);
        }

        private int writeCompactNumber(long val, int maxBytesCount)
        {
            int numWritten = 1;
            // Emits the low 7 bits with the 0x80 continue flag while more than 7 bits remain; at
            // the last allowed byte the loop stops, so that byte holds up to 8 bits without a
            // flag. Example: 300 gives 0xAC (44 plus the flag), then 0x02 (300 >> 7).
            while ((val > 0x7F) && numWritten < maxBytesCount)
            {
                write((byte)((val & 0x7F) | 0x80));
                val >>= 7;
                ++numWritten;
            }
            write((byte)val);
            return numWritten;
        }

        public static bool IsCompactNumber(int val)
        {
            // The range WriteCompactNumber accepts, so a caller can test a value before writing
            // it.
            return (val >= 0) && (val <= ByteBuffer.MaxCompactNumber);
        }

        public static bool IsCompact64BitNumber(long val)
        {
            return (val >= 0) && (val <= ByteBuffer.MaxCompact64BitNumber);
        }

        // packs number into chunks of 7 bits + continue flags as with regular CompactNumber, but max value is 534,773,760 and every number takes the same space (4 bytes)
        // can be handy to prevent byte-level differences between compilations
        public void WriteFake4bCompactNumber(int val)
        {
            // 534773760 equals 255 << 21, so after three 7-bit groups the rest fits the fourth
            // byte, which is stored without a flag.
            if (val < 0 || val > 534773760)
                throw new ArgumentException("Value must be non-negative and not greater than " + 534773760 + "; received " + val);

            // Each branch pads with flag-only 0x80 bytes and a final 0, which ReadCompactNumber
            // decodes to the same value: padding adds 0 to its 7-bit group and the whole fourth
            // byte adds 0 << 21. Example: 5 becomes 0x85 0x80 0x80 0x00.
            if(val < 128)
            {
                write( (byte)( val | 0x80 ) );    // flag + 0-6 bits
                write( 0x80 );                    // flag only
                write( 0x80 );                    // flag only
                write( 0 );                       // 0 bits
            }
            else if (val < 16384)
            {
                write((byte)((val & 0x7F) | 0x80));    // flag + 0-6 bits
                val >>= 7;
                write((byte)(val | 0x80));             // flag + 7-13 bits
                write(0x80);                           // flag only
                write(0);                              // 0 bits
            }
            else if(val < 2097152)
            {
                write((byte)((val & 0x7F) | 0x80));    // flag + 0-6 bits
                val >>= 7;
                write((byte)((val & 0x7F) | 0x80));    // flag + 7-13 bits
                val >>= 7;
                write((byte)(val | 0x80));             // flag + 14-20 bits
                write( 0 );                            // 0 bits
            }
            else
            {
                write((byte)((val & 0x7F) | 0x80));    // flag + 0-6 bits
                val >>= 7;
                write((byte)((val & 0x7F) | 0x80));    // flag + 7-13 bits
                val >>= 7;
                write((byte)((val & 0x7F) | 0x80));    // flag + 14-20 bits
                val >>= 7;
                write((byte)val); // 21-28 bits
            }
        }

        public int ReadCompactNumber()
        {
            // At most 29 bits come back from four bytes, so the cast to int keeps the value; this
            // also decodes WriteFake4bCompactNumber output.
            return (int)readCompactNumber(4);
        }

        public long ReadCompact64BitNumber()
        {
            return readCompactNumber(8);
        }

        private long readCompactNumber(int maxBytesCount)
        {
            long readVal = 0;
            int bitPos = 0;
            long curByte;
            while (true)
            {
                curByte = read();
                // Adds each flagged byte's low 7 bits at 7-bit steps until a byte without the
                // flag, or until the last allowed byte, which is added whole. Example: 0xAC 0x02
                // gives 44, then 2 << 7 = 256, total 300. Data ending mid-number makes read throw.
                if ((curByte & 0x80) == 0 || bitPos >= maxBytesCount - 1)
                    break;
                readVal += ((curByte & 0x7F) << (bitPos * 7));
                ++bitPos;
            }
            readVal += (curByte << (bitPos * 7));
            return readVal;
        }

        public void WriteInt(int val)
        {
            // Writes the four bytes low first on every platform, e.g. 0x01020304 as 04 03 02 01.
            write((byte)(val % 256), (byte)((val >> 8) % 256), (byte)((val >> 16) % 256), (byte)((val >> 24) % 256));
        }

        public int ReadInt()
        {
            int readVal = read();
            int curBits = readVal;
            readVal = read();
            curBits += readVal << 8;
            readVal = read();
            curBits += readVal << 16;
            readVal = read();
            // The fourth byte shifted by 24 lands in the sign bit, so negative values written by
            // WriteInt come back negative.
            curBits += readVal << 24;
            return curBits;
        }

        public void WriteUint(uint val)
        {
            write((byte)(val % 256), (byte)((val >> 8) % 256), (byte)((val >> 16) % 256), (byte)((val >> 24) % 256));
        }

        public uint ReadUint()
        {
            // C# evaluates operands left to right, so the first read() is the lowest byte and the
            // innermost the highest, giving b0 + b1 * 256 + b2 * 65536 + b3 * 16777216 to match
            // WriteUint.
            return (read() + ((uint)read() + ((uint)read() + (uint)read() * (uint)256) * 256) * 256);
        }

        public void WriteNByteUint(int n, uint val)
        {
            if (n < 1 || n > 4)
                throw new ArgumentException("N must be between 1 and 4; received: " + n);

            // Stores the low n bytes, low first; the value must fit in them, e.g. n = 2 holds up
            // to 65535, while 70000 leaves 1 after two shifts and throws.
            for (int i = 0; i < n; ++i)
            {
                write((byte)(val % 256));
                val >>= 8;
            }

            if (val != 0)
                throw new ArgumentException("N-byte compact serialization failed because value does not fit in " + n + " bytes: " + val);
        }

        public uint ReadNByteUint(int n)
        {
            if (n < 1 || n > 4)
                throw new ArgumentException("N must be between 1 and 4; received: " + n);

            uint val = 0;

            // Must be called with the same n the writer used, since the data does not record it.
            for (int i = 0; i < n; ++i)
                val += (uint)read() << (8 * i);

            return val;
        }

        public void Write8ByteUint(ulong val)
        {
            // Fixed 8 bytes, low first, read back by Read8ByteUint.
            write((byte)(val % 256), (byte)((val >> 8) % 256), (byte)((val >> 16) % 256), (byte)((val >> 24) % 256), (byte)((val >> 32) % 256), (byte)((val >> 40) % 256), (byte)((val >> 48) % 256), (byte)((val >> 56) % 256));
        }


        public ulong Read8ByteUint()
        {
            return read() + ((ulong)read() << 8) + ((ulong)read() << 16) + ((ulong)read() << 24) + ((ulong)read() << 32) + ((ulong)read() << 40) + ((ulong)read() << 48) + ((ulong)read() << 56);
        }

        public void WriteGUID(Guid val)
        {
            // Sixteen bytes in Guid.ToByteArray order, the layout the Guid(byte[]) constructor in
            // ReadGUID takes back.
            write(val.ToByteArray());
        }

        public Guid ReadGUID()
        {
            return new Guid(read(16));
        }

        public void WriteDateTime(DateTime val)
        {
            if (val.Kind == DateTimeKind.Local)
                throw new ArgumentException("Local time cannot be serialized", "val");
            // Ticks use at most 62 bits (DateTime.MaxValue.Ticks is below 2^62), so bit 62 is free
            // to mark Unspecified; Utc values are stored as plain ticks.
            long ticks = val.Ticks;
            if (val.Kind == DateTimeKind.Unspecified)
                ticks |= 0x4000000000000000; // This flag marks an unspecified time kind.
            write((byte)(ticks % 256), (byte)((ticks >> 8) % 256), (byte)((ticks >> 16) % 256), (byte)((ticks >> 24) % 256), (byte)((ticks >> 32) % 256), (byte)((ticks >> 40) % 256), (byte)((ticks >> 48) % 256), (byte)((ticks >> 56) % 256));
        }

        public DateTime ReadDateTime()
        {
            ulong encodedDateTime = read() + ((ulong)read() << 8) + ((ulong)read() << 16) + ((ulong)read() << 24) + ((ulong)read() << 32) + ((ulong)read() << 40) + ((ulong)read() << 48) + ((ulong)read() << 56);
            // Clearing the top two bits gives the ticks; if either was set the kind is
            // Unspecified, otherwise Utc. Local never comes back since WriteDateTime refuses it.
            ulong ticks = encodedDateTime & 0x3FFFFFFFFFFFFFFF;
            var getDateTimeKind = ((encodedDateTime & 0x3FFFFFFFFFFFFFFF) == encodedDateTime) ? DateTimeKind.Utc : DateTimeKind.Unspecified;
            return new DateTime((long)ticks, getDateTimeKind);
        }

        public void WriteFloat(float val)
        {
            // BitConverter uses the running machine's byte order, unlike the shift-based integer
            // writers, so float, double and long bytes match only between machines of the same
            // endianness.
            write(BitConverter.GetBytes(val));
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(read(4), 0);
        }

        public void WriteDouble(double val)
        {
            write(BitConverter.GetBytes(val));
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(read(8), 0);
        }

        public void WriteDecimal(decimal val)
        {
            // Decimal.GetBits gives the 96-bit mantissa as three 32-bit words (low, middle, high)
            // plus a flags word with scale and sign. Each mantissa word is written in the form
            // picked by two control bits, and the sign travels in the control byte.
            int[] allBits = Decimal.GetBits(val);
            byte scaleInfo = (byte) (allBits[3] >> 16); // allBits[3] has bits 16-23 as fraction scale
            byte signInfo = (byte) (allBits[3] >> 31); // allBits[3] has sign in last bit

            // signInfo (with negative values), and big numbers (negative or positive) are not compatible with compacted numbers.
            int precisionControlInfo = 0;

            if(signInfo > 0)
                precisionControlInfo = 1; // rightmost bit=1 determines that negative bit is on (in allBits[3]) and gets ignored for the rest of the array.

            // Control byte layout: bit 6 is the sign, word 0 uses bits 4-5, word 1 bits 2-3 and
            // word 2 bits 0-1; 0x1 means a raw 4-byte int, 0x2 a negated compact number, 0 a plain
            // compact number. Example: -1.5m has words 15, 0, 0, scale 1, so the bytes are 1,
            // 0x40, 0, 0, 15.
            for(int arrPos = 0; arrPos < 3; ++arrPos)
            {
                precisionControlInfo <<= 2;

                // The words are handled as signed ints, so an unsigned word of 0xFFFFFFFF is -1
                // here and takes the 0x2 path as compact 1; only words beyond plus or minus
                // MaxCompactNumber go raw.
                if(allBits[arrPos] > MaxCompactNumber || allBits[arrPos] < 0 - MaxCompactNumber) // will write-in the integer directly.
                    precisionControlInfo |= 0x1;
                else if(allBits[arrPos] < 0)    // will write-in the value times (-1). This will use CompactNumber for efficient storage, and at the same encounter the Negative flag.
                    precisionControlInfo |= 0x2;
            }

            WriteByte(scaleInfo);
            WriteByte((byte) precisionControlInfo);
            
            // Words go high to low while the control bits are used from the bottom, which is why
            // word 2's pair sits in the lowest bits.
            for(int arrPos = 2; arrPos >= 0; --arrPos)
            {
                if ((precisionControlInfo & 0x1) > 0)
                    WriteInt(allBits[arrPos]);
                else if ((precisionControlInfo & 0x2) > 0)
                    WriteCompactNumber(-1 * allBits[arrPos]);
                else
                    WriteCompactNumber(allBits[arrPos]);
                precisionControlInfo >>= 2;
            }
        }

        public decimal ReadDecimal()
        {
            byte scaleInfo = ReadByte();
            byte precisionControlInfo = ReadByte();

            int[] allBits = new int[4];
            // Reads the words in the same high-to-low order, shifting the control byte two bits
            // per word exactly as WriteDecimal did.
            for (int arrPos = 2; arrPos >= 0; --arrPos)  // same order as in 'WriteDecimal'
            {
                if((precisionControlInfo & 0x1) > 0)
                {
                    allBits[arrPos] = ReadInt();
                }
                else if ((precisionControlInfo & 0x2) > 0)
                {
                    allBits[arrPos] = (-1) * ReadCompactNumber();
                }
                else
                {
                    allBits[arrPos] = ReadCompactNumber();
                }
                precisionControlInfo >>= 2;
            }
            // After three 2-bit shifts only the sign bit is left, which goes back into bit 31 with
            // the scale in bits 16-23.
            allBits[3] = (scaleInfo << 16) | (( (precisionControlInfo > 0) ? 1 : 0) << 31);
            return new Decimal(allBits);
        }

        public void WriteLong(long val)
        {
            write(BitConverter.GetBytes(val));
        }

        public long ReadLong()
        {
            // Reads the 8 bytes WriteLong wrote, in BitConverter's byte order.
            return BitConverter.ToInt64(read(8), 0);
        }

        public virtual void Write(byte[] data)
        {
            // Raw bytes with no length before them; the reader must know the count to pass to
            // ReadBytes.
            Write(data, 0, data.Length);
        }

        public virtual void Write(byte[] data, int offset, int count)
        {
            if (offset < 0 || offset + count > data.Length)
                throw new ArgumentOutOfRangeException("Offset " + offset + " is negative or beyond length of data (" + data.Length + ")");
            // Grows once to the needed size plus 256 spare bytes, e.g. current 90 and count 20 in
            // a 100-byte array gives 366.
            if (current + count > (buf?.Length ?? 0))
                reallocBuf(current + count + 256);
            Array.Copy(data, offset, buf, current, count);
            current += count;
        }

        public byte[] ReadBytes(int length)
        {
            return read(length);
        }

        public virtual int StartSkipBytesRegion()
        {
            // The returned body start, two bytes after the placeholder, must be passed to
            // EndSkipBytesRegion once the body has been written.
            WriteNByteUint(2, 0); // reserve two bytes for the region length, written later
            return current;
        }

        public virtual void EndSkipBytesRegion(int skipBytesPoz)
        {
            // Writes the body length as a compact number at the placeholder and moves the body to
            // sit right after it; lengths from 128 to 16383 fill the two bytes exactly and nothing
            // moves. overHeadLen tracks where the moved body ends.
            int skipBytesLen = current - skipBytesPoz;
            int overHeadLen = current;

            // Two bytes are reserved for the length. A length below 128 needs only one byte, so the region is moved back by one byte.
            if (skipBytesLen < 128)
            {
                // Example: a 5-byte body at 10..14 with the placeholder at 8..9 moves to 9..13,
                // the length byte 5 goes to 8, and the cursor ends at 14 instead of 15.
                --overHeadLen;
                for (int c = skipBytesPoz - 1; c < skipBytesPoz + skipBytesLen - 1; ++c)
                    buf[c] = buf[c + 1];
            }

            // A length of 16384 or more needs three (or four) bytes, so the region is moved forward accordingly.
            if (skipBytesLen >= 16384)
            {
                // WriteByte extends the data, growing the array if needed, before the body is
                // shifted, so the copy never runs past the end; copying from the last byte down
                // keeps bytes from being overwritten before they move.
                WriteByte(0);
                ++overHeadLen;

                int bytesCounter = 1;
                if (skipBytesLen >= 2097152)
                {
                    WriteByte(0);
                    ++overHeadLen;
                    ++bytesCounter;
                }

                for (int c = skipBytesPoz + skipBytesLen - 1; c >= skipBytesPoz; --c)
                    buf[c + bytesCounter] = buf[c];
            }

            // Rewinds to the placeholder and writes the length in 1 to 4 bytes, which end exactly
            // where the moved body now starts, then jumps to the body's end.
            current = skipBytesPoz - 2;
            WriteCompactNumber(skipBytesLen);
            current = overHeadLen;
        }

        public virtual int GetSkipRegionEndPosition()
        {
            // Reads the length written by EndSkipBytesRegion and returns the position just past
            // the body, leaving the cursor at the body start.
            int skipBytesLen = ReadCompactNumber();
            return current + skipBytesLen;
        }

        public virtual void SkipToEndOfSkipRegion(int skipRegionEndPosition)
        {
            // Moves forward only: the target must be at or after the cursor and within
            // validDataLen.
            if (current > skipRegionEndPosition)
                throw new IndexOutOfRangeException("CompactLoad error: current position is beyond position indicated");
            if (skipRegionEndPosition > validDataLen)
                throw new IndexOutOfRangeException("CompactLoad error: current position after skip is beyond valid data length");
            if (skipRegionEndPosition < current)
                throw new IndexOutOfRangeException("CompactLoad error: skipbytes skipping backwards");
            current = skipRegionEndPosition;
        }

        public static byte[] CompactSaveAndGetBytes(ICompactSerializable item)
        {
            // A new buffer per call, so the result holds only this item's bytes.
            return ByteBuffer.CompactSaveAndGetBytes(new ByteBuffer(ByteBuffer.COMPACT_SERIALIZATION_BUFF_SIZE), item, false);
        }

        /// <summary>
        /// Writes at buf's current position but copies from byte 0, so anything already written to
        /// buf is included. A null item yields null and writes nothing; resetBuff rewinds the
        /// cursor after copying.
        /// </summary>
        public static byte[] CompactSaveAndGetBytes(ByteBuffer buf, ICompactSerializable item, bool resetBuff)
        {
            if (buf == null)
                throw new ArgumentNullException("buf");
            byte[] returnVal;
            if (item == null)
                returnVal = null;
            else
            {
                item.CompactSave(buf);
                returnVal = buf.GetRawBufferCopy();
            }
            if(resetBuff)
                buf.Reset();
            return returnVal;
        }

        /// <summary>
        /// Layout: a header compact number, the null flags if any key or value is null, then each
        /// entry as key then value with null ones left out. Header = Count * 4, plus 2 if a null
        /// key was found, plus 1 if a null value was found; e.g. 3 entries with one null value give
        /// 13.
        /// </summary>
        public void CompactSaveDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, Action<TKey, ByteBuffer> compactSerializationActionForKey, Action<TValue, ByteBuffer> compactSerializationActionForValue)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary", "Null is not a valid argument for CompactSaveDictionary");

            bool itemKeysCanBeNull;
            if (typeof(TKey).IsValueType)
                itemKeysCanBeNull = false;
            else
            {
                try
                {
                    // Dictionary<,> cannot hold a null key and its ContainsKey throws on one, so
                    // it is not asked; other IDictionary types are, and one that throws
                    // ArgumentNullException counts as having no null key.
                    itemKeysCanBeNull = !(dictionary is Dictionary<TKey, TValue>) && dictionary.ContainsKey(default(TKey));
                }
                catch (ArgumentNullException)
                {
                    itemKeysCanBeNull = false;
                }
            }
            bool itemValuesCanBeNull = !typeof(TValue).IsValueType && dictionary.Values.Contains(default(TValue));
            // checked turns an overflowing Count * 4 into OverflowException; WriteCompactNumber
            // then rejects headers above MaxCompactNumber, so at most 134217727 entries fit.
            int compactNumRepresentationCount = checked((dictionary.Count * 4) + (itemKeysCanBeNull ? 2 : 0) + (itemValuesCanBeNull ? 1 : 0));

            this.WriteCompactNumber(compactNumRepresentationCount);
            // An empty dictionary is just the header.
            if (dictionary.Count == 0)
                return;

            DictionaryNullHelper nullHelper = null;
            if (itemKeysCanBeNull || itemValuesCanBeNull)
            {
                nullHelper = new DictionaryNullHelper(itemKeysCanBeNull, itemValuesCanBeNull, dictionary.Count);
                int itemCounter = 0;
                // Entries are numbered in enumeration order, the same order the writing loop below
                // uses, so index i in the flags matches the i-th written entry.
                foreach (var kvp in dictionary)
                {
                    if (kvp.Key == null)
                    {
                        nullHelper.SetHasNullKey(itemCounter);
                        // With no null values to record, the scan can stop at the null key, as a
                        // dictionary holds at most one.
                        if (!itemValuesCanBeNull) break;
                    }
                    if (kvp.Value == null)
                    {
                        nullHelper.SetNullValueAtPosition(itemCounter);
                    }
                    ++itemCounter;
                }
                nullHelper.Save(this);
            }

            // Keys and values are interleaved; null ones write nothing, and the flags tell the
            // reader where they were.
            foreach (var kvp in dictionary)
            {
                if (kvp.Key != null)
                    compactSerializationActionForKey(kvp.Key, this);
                if (kvp.Value != null)
                    compactSerializationActionForValue(kvp.Value, this);
            }
        }

        /// <summary>
        /// Layout: item count, then null flags if itemsCanBeNull, then each non-null item's bytes
        /// back to back. The reader must pass the same itemsCanBeNull, since the data does not say
        /// whether flags follow.
        /// </summary>
        public void CompactSaveArray<ItemType>(IList<ItemType> items, bool itemsCanBeNull, Action<ItemType, ByteBuffer> compactSerializationAction, bool surviveFailedItemsWithDummy = false, Func<ItemType, ItemType> dummyProviderForFailedItems = null)
        {
            if (items == null)
                throw new ArgumentNullException("Null is not a valid argument for CompactSaveArray");
            if (surviveFailedItemsWithDummy && dummyProviderForFailedItems == null)
                throw new ArgumentException("If surviveFailedItemsWithReplacement is true, replacementProviderForFailedItems cannot be null.");
            this.WriteCompactNumber(items.Count);
            if(itemsCanBeNull)
            {
                BitArray nullChecker = new BitArray(items.Count);
                for(int i = 0; i < items.Count; ++i)
                {
                    if (items[i] == null)
                        nullChecker.SetFlag(i);
                }
                nullChecker.Save(this);
            }
            foreach (ItemType item in items)
            {
                if (item == null)
                {
                    if (!itemsCanBeNull)
                        throw new ArgumentNullException("Null items are not allowed in collection if itemsCanBeNull is false");
                }
                else
                {
                    // On failure the cursor is rewound to the item's start so the dummy's bytes
                    // overwrite any partial output; a null dummy, or a dummy that also fails, ends
                    // the save with an exception.
                    int itemBeginAt = current;
                    try
                    {
                        compactSerializationAction(item, this);
                    }
                    catch (Exception)
                    {
                        if (!surviveFailedItemsWithDummy)
                            throw;
                        current = itemBeginAt;
                        ItemType dummyItem = dummyProviderForFailedItems(item);
                        if (dummyItem == null)
                            throw new ArgumentNullException("Null items are not allowed in collection if itemsCanBeNull is false");
                        compactSerializationAction(dummyItem, this);
                    }
                }
            }
        }

        /// <summary>
        /// Bit layout: when values can be null, bit i flags a null value at entry i; when keys can
        /// be null, the last bit flags that a null key exists. Example: 3 entries with both kinds
        /// give 4 bits, values at 0-2 and the key flag at 3. The null key's entry index follows the
        /// bits as a compact number.
        /// </summary>
        private class DictionaryNullHelper
        {
            private readonly bool itemKeysCanBeNull;
            private readonly bool itemValuesCanBeNull;

            private int? keyNullFlagPosition => itemKeysCanBeNull ? (int?)(bitArray.Length - 1) : null;
            public bool HasNullKey => (itemKeysCanBeNull ? bitArray.IsFlagSet(keyNullFlagPosition.Value) : false);
            /// <summary>
            /// Stays -1 when there is no null key.
            /// </summary>
            public int NullKeyPosition { get; private set; } = -1;

            private readonly BitArray bitArray;

            public DictionaryNullHelper(bool itemKeysCanBeNull, bool itemValuesCanBeNull, int numberOfItems)
            {
                if (!itemKeysCanBeNull && !itemValuesCanBeNull)
                    throw new System.ArgumentException("At least one of itemKeysCanBeNull or itemValuesCanBeNull parameters must be true.");
                if (numberOfItems == 0)
                    new System.ArgumentOutOfRangeException("numberOfItems", "Parameter numberOfItems cannot be 0.");

                this.itemKeysCanBeNull = itemKeysCanBeNull;
                this.itemValuesCanBeNull = itemValuesCanBeNull;

                int bitArrayLen = (itemValuesCanBeNull ? numberOfItems : 0) + (itemKeysCanBeNull ? 1 : 0);
                this.bitArray = new BitArray(bitArrayLen);
            }

            /// <summary>
            /// Must get the same two flags and entry count the writer used, so it reads the same
            /// number of bits before the null key's index.
            /// </summary>
            public DictionaryNullHelper(ByteBuffer buf, bool itemKeysCanBeNull, bool itemValuesCanBeNull, int length)
            {
                if (!itemKeysCanBeNull && !itemValuesCanBeNull)
                    throw new System.ArgumentException("At least one of itemKeysCanBeNull or itemValuesCanBeNull parameters must be true.");
                if (length == 0)
                    new System.ArgumentOutOfRangeException("length", "Parameter length cannot be 0.");

                this.itemKeysCanBeNull = itemKeysCanBeNull;
                this.itemValuesCanBeNull = itemValuesCanBeNull;
                this.bitArray = new BitArray(buf, (itemValuesCanBeNull ? length : 0) + (itemKeysCanBeNull ? 1 : 0));

                if (HasNullKey)
                    this.NullKeyPosition = buf.ReadCompactNumber();
            }

            public bool HasNullValueAtPosition(int position)
            {
                return itemValuesCanBeNull ? bitArray.IsFlagSet(position) : false;
            }

            public void SetHasNullKey(int position)
            {
                if (!itemKeysCanBeNull)
                    throw new System.InvalidOperationException("Cannot have null keys.");

                // Sets the key flag and records which entry held the null key, which Save writes
                // after the bits.
                bitArray.SetFlag(keyNullFlagPosition.Value);
                NullKeyPosition = position;
            }

            public void SetNullValueAtPosition(int position)
            {
                if (!itemValuesCanBeNull)
                    throw new System.InvalidOperationException("Cannot have null values.");
                bitArray.SetFlag(position);
            }

            public void Save(ByteBuffer buf)
            {
                bitArray.Save(buf);
                if (HasNullKey)
                    buf.WriteCompactNumber(this.NullKeyPosition);
            }
        }

        /// <summary>
        /// Uses a new buffer per call, so the result holds only this list's bytes.
        /// </summary>
        public static byte[] CompactSaveArrayAndGetBytes<ItemType>(IList<ItemType> items, bool itemsCanBeNull)
            where ItemType : ICompactSerializable
        {
            return ByteBuffer.CompactSaveArrayAndGetBytes<ItemType>(new ByteBuffer(ByteBuffer.COMPACT_SERIALIZATION_BUFF_SIZE), items, itemsCanBeNull, false);
        }

        public static byte[] CompactSaveArrayAndGetBytes<ItemType>(ByteBuffer buf, IList<ItemType> items, bool itemsCanBeNull, bool resetBuff)
            where ItemType : ICompactSerializable
        {
            byte[] returnVal;
            // A null list returns null without touching buf, even if buf is null; otherwise the
            // copy starts from byte 0 as in CompactSaveAndGetBytes.
            if (items == null)
                returnVal = null;
            else
            {
                if (buf == null)
                    throw new ArgumentNullException("buf");
                buf.CompactSaveArray(items, itemsCanBeNull);
                returnVal = buf.GetRawBufferCopy();
            }
            if(resetBuff && buf != null)
                buf.Reset();
            return returnVal;
        }

        public void CompactSaveArray<ItemType>(IList<ItemType> items, bool itemsCanBeNull)
            where ItemType : ICompactSerializable
        {
            this.CompactSaveArray<ItemType>(items, itemsCanBeNull, delegate(ItemType item, ByteBuffer b)
                {
                    item.CompactSave(b);
                }
            );
        }

        public void CompactSaveArray(IList<string> items, bool itemsCanBeNull)
        {
            this.CompactSaveArray<string>(items, itemsCanBeNull, delegate(string item, ByteBuffer b)
                {
                    b.WriteString(item);
                }
            );
        }

        /// <summary>
        /// Each item's type tag is one byte from the selector, which the byte overload of
        /// CreateAndCompactLoadHeterogeneousArray reads back with ReadByte.
        /// </summary>
        public void CompactSaveHeterogeneousArray<ItemType>(IList<ItemType> items, bool itemsCanBeNull, Func<ItemType, byte> heterogeniousTypeSelector, Action<ItemType, ByteBuffer> compactSerializationAction)
        {
            this.CompactSaveHeterogeneousArray<ItemType>
                (
                    items,
                    itemsCanBeNull,
                    (ItemType item, ByteBuffer b) => { b.WriteByte(heterogeniousTypeSelector(item)); },
                    (ItemType item, ByteBuffer b) => { compactSerializationAction(item, b); }
                );
        }

        public void CompactSaveHeterogeneousArray<ItemType>(IList<ItemType> items, bool itemsCanBeNull, Action<ItemType, ByteBuffer> writeHeterogeniousTypeInfo, Action<ItemType, ByteBuffer> compactSerializationAction)
        {
            // Wrapping each body in a skip region lets CreateAndCompactLoadHeterogeneousArray jump
            // over an item whose load returns null.
            this.CompactSaveArray<ItemType>(items, itemsCanBeNull,
                (ItemType item, ByteBuffer b) =>
                {
                    writeHeterogeniousTypeInfo(item, b);
                    int skipInfoPoz = b.StartSkipBytesRegion();
                    compactSerializationAction(item, b);
                    b.EndSkipBytesRegion(skipInfoPoz);  // The type info is followed by the length of the item body, then the body itself.
                }
            );
        }

        public void WriteBinary(object objToSerialize)
        {
            if (objToSerialize == null)
                throw new ArgumentNullException("objToSerialize");
            // Requires the runtime serializable flag on the object's own type; the data then
            // stores a 4-byte length from WriteInt followed by the BinaryFormatter bytes, the
            // layout ReadBinary expects.
            if ((objToSerialize.GetType().Attributes & System.Reflection.TypeAttributes.Serializable) == 0)
                throw new ArgumentException("The object is not marked as serializable (type: " + objToSerialize.GetType().FullName + ")", "objToSerialize");

            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (System.IO.MemoryStream memStr = new System.IO.MemoryStream())
            {
                formatter.Serialize(memStr, objToSerialize);
                // After Serialize the stream position equals the number of bytes written, which
                // are then read back from the start into toWrite.
                int ln = (int)memStr.Position;
                memStr.Seek(0, System.IO.SeekOrigin.Begin);

                byte[] toWrite = new byte[ln];
                memStr.Read(toWrite, 0, ln);

                this.WriteInt(ln);
                this.Write(toWrite);
            }
        }

        public static ItemType CreateAndCompactLoad<ItemType>(byte[] data, Func<ByteBuffer, ItemType> compactLoadAction) where ItemType : class
        {
            // A null array gives a null buffer, so null is returned without calling
            // compactLoadAction.
            return new ByteBuffer(data).CreateAndCompactLoad<ItemType>(compactLoadAction);
        }

        public ItemType CreateAndCompactLoad<ItemType>(Func<ByteBuffer, ItemType> compactLoadAction) where ItemType : class
        {
            if (this.IsNullBuffer)
                return null;
            return compactLoadAction(this);
        }

        public static ItemType[] CreateAndCompactLoadArray<ItemType>(byte[] itemsBytes, bool itemsCanBeNull, Func<ByteBuffer, ItemType> compactLoadAction)
        {
            return new ByteBuffer(itemsBytes).CreateAndCompactLoadArray<ItemType>(itemsCanBeNull, compactLoadAction);
        }

        public static ItemType[] CreateAndCompactLoadArray<ItemType>(byte[] itemsBytes, int validDataLen, bool itemsCanBeNull, Func<ByteBuffer, ItemType> compactLoadAction)
        {
            // validDataLen limits the reads to a prefix of itemsBytes.
            return new ByteBuffer(itemsBytes, validDataLen).CreateAndCompactLoadArray<ItemType>(itemsCanBeNull, compactLoadAction);
        }

        public Dictionary<TKey, TValue> CreateAndCompactLoadDictionary<TKey, TValue>(Func<ByteBuffer, TKey> compactLoadActionForKeys, Func<ByteBuffer, TValue> compactLoadActionForValues)
        {
            return this.CreateAndCompactLoadDictionary<TKey, TValue, Dictionary<TKey, TValue>>(compactLoadActionForKeys, compactLoadActionForValues);
        }

        public TReturn CreateAndCompactLoadDictionary<TKey, TValue, TReturn>(Func<ByteBuffer, TKey> compactLoadActionForKeys, Func<ByteBuffer, TValue> compactLoadActionForValues) where TReturn : class, IDictionary<TKey, TValue>, new()
        {
            // Reads the header, then the null flags and null-key index if either flag is set, then
            // len entries in written order: a key unless i is the null-key index, then a value
            // unless flagged.
            if (this.IsNullBuffer)
                return null;

            int compactReadVal = this.ReadCompactNumber();
            // Example: header 13 gives len 3, no null key and null values present.
            int len = compactReadVal >> 2;
            bool itemKeysCanBeNull = (compactReadVal >> 1) % 2 == 1;
            bool itemValuesCanBeNull = (compactReadVal % 2) == 1;
            LogAllocation?.Invoke(@"ByteBuffer.CreateAndCompactLoadDictionary: len: " + len);
            TReturn returnVal = new TReturn();

            if (len == 0)
                return returnVal;

            DictionaryNullHelper nullHelper = (itemKeysCanBeNull || itemValuesCanBeNull) ? new DictionaryNullHelper(this, itemKeysCanBeNull, itemValuesCanBeNull, len) : null;
            int keyNullPosition = nullHelper?.NullKeyPosition ?? -1;
            for (int i = 0; i < len; ++i)
            {
                TKey key = (i != keyNullPosition) ? compactLoadActionForKeys(this) : default(TKey);
                if (itemValuesCanBeNull && nullHelper.HasNullValueAtPosition(i))
                    returnVal.Add(key, default(TValue));
                else
                    returnVal.Add(key, compactLoadActionForValues(this));
            }

            return returnVal;
        }

        public ItemType[] CreateAndCompactLoadArray<ItemType>(bool itemsCanBeNull, Func<ByteBuffer, ItemType> compactLoadAction)
        {
            if (this.IsNullBuffer)
                return null;
            int len = -1;
            // The array is allocated from the stored count before any item is read; null slots
            // flagged in the bit array get default(ItemType) without calling compactLoadAction.
            len = this.ReadCompactNumber();

            LogAllocation?.Invoke(@"ByteBuffer.CreateAndCompactLoadArray: len: " + len);
            ItemType[] returnVal = new ItemType[len];
            BitArray nullChecker = null;
            if (itemsCanBeNull)
                nullChecker = new BitArray(this, len);

            for (int i = 0; i < returnVal.Length; ++i)
            {
                if (itemsCanBeNull && nullChecker.IsFlagSet(i))
                    returnVal[i] = default(ItemType);
                else
                    returnVal[i] = compactLoadAction(this);
            }
            return returnVal;
        }

        public ItemType[] CreateAndCompactLoadHeterogeneousArray<ItemType>(bool itemsCanBeNull, Func<ByteBuffer, byte, ItemType> compactLoadAction)
        {
            return this.CreateAndCompactLoadHeterogeneousArray(itemsCanBeNull,
                (ByteBuffer b) => { return b.ReadByte(); },
                (ByteBuffer b, byte objType) => { return compactLoadAction(b, objType); }
            );
        }

        public ItemType[] CreateAndCompactLoadHeterogeneousArray<ItemType, ExactType>(bool itemsCanBeNull, Func<ByteBuffer, ExactType> typeReader, Func<ByteBuffer, ExactType, ItemType> compactLoadAction)
        {
            return this.CreateAndCompactLoadArray<ItemType>(itemsCanBeNull, delegate(ByteBuffer b)
                {
                    // The type is read before the body length, matching the writer's
                    // type-then-region order. A non-null item must have consumed exactly its body,
                    // since only a null result triggers the jump.
                    ExactType objType = typeReader(b);
                    int posBeforeCompactLoading = b.GetSkipRegionEndPosition();  // End position of the object's body, used to skip it if it is not loaded

                    ItemType retItem = compactLoadAction(b, objType);

                    if (retItem == null) // This is when the compactLoadAction does not load any item from byte stream. (e.g., when any of the type information lacks a match or is null)
                    {
                        b.SkipToEndOfSkipRegion(posBeforeCompactLoading);
                        retItem = default(ItemType);
                    }

                    return retItem;
                }
            );
        }

        public int[] CreateAndCompactLoadArrayInt()
        {
            // Pairs with a CompactSaveArray of ints written with WriteInt and itemsCanBeNull
            // false; the UInt, Guid and String variants below follow the same pattern.
            return this.CreateAndCompactLoadArray<int>(false, delegate(ByteBuffer b)
                {
                    return b.ReadInt();
                }
            );
        }

        public uint[] CreateAndCompactLoadArrayUInt()
        {
            return this.CreateAndCompactLoadArray<uint>(false, delegate(ByteBuffer b)
                {
                    return b.ReadUint();
                }
            );
        }

        public Guid[] CreateAndCompactLoadArrayGuid()
        {
            return this.CreateAndCompactLoadArray<Guid>(false, delegate(ByteBuffer b)
                {
                    return b.ReadGUID();
                }
            );
        }

        public string[] CreateAndCompactLoadArrayString(bool itemsCanBeNull)
        {
            return this.CreateAndCompactLoadArray<string>(itemsCanBeNull, delegate(ByteBuffer b)
                {
                    return b.ReadString();
                }
            );
        }

        public TItem ReadBinary<TItem>()
        {
            // Reads WriteBinary's 4-byte length and that many bytes, then deserializes them with
            // RequestedTypeBinder set on the formatter.
            using (System.IO.MemoryStream memStr = new System.IO.MemoryStream(this.ReadBytes(this.ReadInt())))
                return (TItem)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new RequestedTypeBinder(typeof(TItem)) }.Deserialize(memStr);
        }

        // Lets ReadBinary create only the type it is asked for, so bytes from outside cannot make it build any other object.
        private class RequestedTypeBinder : System.Runtime.Serialization.SerializationBinder
        {
            private readonly Type requestedType;

            public RequestedTypeBinder(Type requestedType)
            {
                this.requestedType = requestedType;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matches the full type name and the assembly's simple name only, so another
                // version of the same assembly is accepted; any other type named in the data
                // throws SerializationException.
                if (typeName == requestedType.FullName && new System.Reflection.AssemblyName(assemblyName).Name == requestedType.Assembly.GetName().Name)
                    return requestedType;
                throw new System.Runtime.Serialization.SerializationException("Binary data holds type " + typeName + " where " + requestedType.FullName + " was expected");
            }
        }
    }
}
