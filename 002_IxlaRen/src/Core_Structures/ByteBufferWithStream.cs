using System;
using System.IO;

namespace IxlaRen.Core_Structures
{
	/// <summary>
	/// Byte buffer that supports read and write to a stream.
	/// </summary>
	public class ByteBufferWithStream : ByteBuffer
	{
		/// <summary>
		/// The mode of operations of the byte buffer with stream. Specifics if it is read, write or read/write. 
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Read
			/// </summary>
			Read,
			/// <summary>
			/// Write
			/// </summary>
			Write,
			/// <summary>
			/// Read and write
			/// </summary>
			ReadWrite
		}

		/// <summary>
		/// In Write and ReadWrite mode this stream can always seek, because skip regions go back to
		/// patch a size and peeks step back.
		/// </summary>
		Stream stream;
		private Mode mode;

		/// <summary>
		/// Gets a boolean value indicating whether the end of the buffer has been reached. This is true
		/// where there are no more bytes to be read.
		/// </summary>
		public override bool EndReached { get { return stream.Position == stream.Length; } }

		/// <summary>
		/// Returns true if there is no data in the buffer.
		/// </summary>
		public override bool IsNullBuffer { get { return stream.Length == 0; } }

		/// <summary>
		/// The current position of the buffer.
		/// </summary>
		public override int Position
		{
			get
			{
				// Positions are exposed as int, so only offsets up to int.MaxValue can be read or
				// set through this property.
				return (int)stream.Position;
			}
			set
			{
				// Seeks are absolute from the start of the stream, not from where the stream was
				// when it was handed in.
				stream.Seek(value, SeekOrigin.Begin);
			}
		}
		
		/// <summary>
		/// Create a new ByteBufferWithStream with read/write support.
		/// </summary>
		/// <param name="stream">The stream to use.</param>
		public ByteBufferWithStream(Stream stream)
			: base()
		{
			SetStream(stream, Mode.ReadWrite);
		}

		/// <summary>
		/// Create a new ByteBufferWithStream with the specified mode.
		/// </summary>
		/// <param name="stream">The stream to use.</param>
		/// <param name="operatingMode">The current mode in which the buffer is operating.</param>
		public ByteBufferWithStream(Stream stream, Mode operatingMode)
			: base()
		{
			SetStream(stream, operatingMode);
		}

		/// <summary>
		/// Changes the current stream to a new stream.
		/// </summary>
		/// <param name="stream">The stream to use.</param>
		/// <param name="operatingMode">The current mode in which the buffer is operating.</param>
		public void SetStream(Stream stream, Mode operatingMode)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			// Read and ReadWrite need a readable stream. Write and ReadWrite also need seeking,
			// because EndSkipBytesRegion goes back to overwrite the size placeholder.
			if (operatingMode == Mode.Read || operatingMode == Mode.ReadWrite)
				if (!stream.CanRead)
					throw new ArgumentException("The stream must support read.");
			if (operatingMode == Mode.Write || operatingMode == Mode.ReadWrite)
				if (!stream.CanWrite || !stream.CanSeek)
					throw new ArgumentException("The stream must support write and seek.");
			this.stream = stream;
			this.mode = operatingMode;
			// Only a Read-mode stream can reach this branch, since both write modes have already
			// required CanSeek.
			if (!stream.CanSeek)
				this.stream = new BufferedStream(stream);
		}

		/// <summary>
		/// Reads one byte from the buffer.
		/// </summary>
		/// <returns></returns>
		protected override byte read()
		{
			// ReadByte signals the end with -1 rather than throwing. It becomes an exception here
			// so a caller never receives 255 as data.
			int b = stream.ReadByte();
			if (b == -1)
				throw new Exception("Attempting to read beyond end of stream");

			return (byte) b;
		}

		/// <summary>
		/// Read a number of bytes from the stream.
		/// </summary>
		/// <param name="length">The number of bytes to read</param>
		protected override byte[] read(int length)
		{
			byte[] result = new byte[length];
			// A stream may give fewer bytes than asked before its end, so reading goes on until
			// length bytes are in; only a stream that ends first is read past its end.
			int total = 0, got;
			while (total < length && (got = stream.Read(result, total, length - total)) > 0)
				total += got;
			if (total != length)
				throw new Exception("Attempting to read beyond end of stream");
				
			return result;
		}

		/// <summary>
		/// Writes raw bytes to the buffer.
		/// </summary>
		/// <param name="bytes">The bytes to write.</param>
		protected override void write(params byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Returns the next byte that would be read but does not advance the position in the buffer.
		/// </summary>
		/// <returns>The byte in the buffer.</returns>
		public override byte PeekByte()
		{
			int b = stream.ReadByte();
			// At the end nothing was read, so there is nothing to step back over and no byte to give.
			if (b == -1)
				throw new Exception("Attempting to peek beyond end of stream");
			// Steps back over the byte just read, so the position is unchanged afterwards.
			stream.Seek(-1, SeekOrigin.Current);
			return (byte)b;
		}

		/// <summary>
		/// Returns the next byte at a specified offset but does not adavnce the buffer's position.
		/// </summary>
		/// <param name="offset">The offset at which to read the byte.</param>
		/// <returns>The byte at the specified position.</returns>
		public override byte PeekByte(int offset)
		{
			// Offset is relative to the current position. The absolute position is saved so it can
			// be restored after the read.
			long position = stream.Position;
			stream.Seek(offset, SeekOrigin.Current);
			int b = stream.ReadByte();
			stream.Seek(position, SeekOrigin.Begin);
			if (b == -1)
				throw new Exception("Attempting to peek beyond end of stream");
			return (byte)b;
		}

		/// <summary>
		/// Writes data to the internal buffer.
		/// </summary>
		/// <param name="data">The stream to write to the buffer.</param>
		public override void Write(byte[] data)
		{
			write(data);
		}

		/// <summary>
		/// Writes data to the internal buffer at a specified offset.
		/// </summary>
		/// <param name="bytes">The array of bytes to write</param>
		/// <param name="offset">The offset at which to start writing</param>
		/// <param name="count">The number of bytes to write.</param>
		public override void Write(byte[] bytes, int offset, int count)
		{
			stream.Write(bytes, offset, count);
		}

		/// <summary>
		/// Flushes the stream, making sure no bytes are outstanding.
		/// </summary>
		public void FlushStream()
		{
			stream.Flush();
		}

		/// <summary>
		/// Starts writing a skip bytes region.
		/// </summary>
		/// <returns>The position where the region starts, to be used when closing the region.</returns>
		public override int StartSkipBytesRegion()
		{
			int skipBytesPoz = (int)stream.Position;
			// The 4 reserved bytes are overwritten by EndSkipBytesRegion, which relies on exactly
			// 4 when it computes the size.
			WriteNByteUint(4, 0); // Placeholder, we reserve 4 bytes for the skip size.
			return skipBytesPoz;
		}

		/// <summary>
		/// Update the size of the skip region. Must be called after writing the
		/// content of the skip bytes region.
		/// </summary>
		/// <param name="skipBytesPoz">Must be the value returned by StartSkipBytesRegion.</param>
		public override void EndSkipBytesRegion(int skipBytesPoz)
		{
			// Size counts only the content after the 4-byte placeholder. Example: region started
			// at 10 and writing ended at 30, so the size is 30 - 10 - 4 = 16.
			int totalSkipSize = (int)(stream.Position - skipBytesPoz - 4);
			long tempFullPos = stream.Position;
			stream.Seek(skipBytesPoz, SeekOrigin.Begin);
			// The size goes over the placeholder, so what is written here must fit in the 4
			// reserved bytes or it would overwrite the region's content.
			WriteFake4bCompactNumber(totalSkipSize);
			// Returns to the end so later writes append after the region instead of overwriting
			// it.
			stream.Seek(tempFullPos, SeekOrigin.Begin);
		}

		/// <summary>
		/// Reads the skip region size at the current position, and advances the
		/// position to after the region.
		/// </summary>
		/// <returns>The position (absolute) of the end of the skip region.</returns>
		public override int GetSkipRegionEndPosition()
		{
			// The position must be on the size number. Example: the size reads 16 and leaves the
			// position at 14, so the end is 14 + 16 = 30.
			int totalSkipBytesSize = ReadCompactNumber();
			return (int)(stream.Position + totalSkipBytesSize);
		}

		/// <summary>
		/// Skip to the indicated position.
		/// </summary>
		/// <param name="skipRegionEndPosition"></param>
		public override void SkipToEndOfSkipRegion(int skipRegionEndPosition)
		{
			// Only a target beyond the stream length is rejected; any position inside the stream
			// is sought to.
			if (skipRegionEndPosition > stream.Length)
				throw new IndexOutOfRangeException("CompactLoad error: trying to skip to a previous position.");

			stream.Seek(skipRegionEndPosition, SeekOrigin.Begin);
		}

		/// <summary>
		/// Throws an exception if the buffer pos is set to a value which is
		/// not at the end of buffer.
		/// 
		/// Append the exception with the passed string.
		/// </summary>
		public override void AssertIfNotEndOfBuff(string errorMessage)
		{
			if (stream.Position != stream.Length)
				throw new Exception(errorMessage);
		}

		/// <summary>
		/// Raw access to buffer is not supported.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="InvalidProgramException"></exception>
		public override byte[] GetRawBuffer()
		{
			// The data lives in the stream and no byte array backs this buffer, so every
			// array-based operation below throws.
			throw new InvalidProgramException();
		}

		/// <summary>
		/// Raw access to buffer is not supported.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="InvalidProgramException"></exception>
		public override byte[] GetRawBufferCopy()
		{
			throw new InvalidProgramException();
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <exception cref="InvalidProgramException"></exception>
		public override void Reset()
		{
			throw new InvalidProgramException();
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <exception cref="InvalidProgramException"></exception>
		public override void SetBuffer(byte[] externalBuffer)
		{
			throw new InvalidProgramException();
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <exception cref="InvalidProgramException"></exception>
		public override void ReserveSpace(int bufSize)
		{
			throw new InvalidProgramException();
		}

		/// <summary>
		/// Compact saves and object to an outgoing ByteBuffer.
		/// Optionally seeks that stream to the beginning when
		/// the save is completed.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="buff">The outgoing buffer.</param>
		/// <param name="seekToStreamStart">True to seek to the beginning of the save when finished, false to leave the buffer at the end for additional data.</param>
		public static void CompactSave<ItemType>(ByteBufferWithStream buff, ItemType item, bool seekToStreamStart) where ItemType : ICompactSerializable
		{
			// A null item is stored as an empty stream. This truncates everything the stream held,
			// including bytes before the current position.
			if (item != null)
				item.CompactSave(buff);
			else
				buff.stream.SetLength(0);	// Serizalize null by clearing buffer.

			// Flushed before the optional rewind, so everything the save wrote reaches the stream
			// before it is read back from the start.
			buff.FlushStream();

			// Seek back to beginning of stream.
			if (seekToStreamStart)
				buff.stream.Seek(0, SeekOrigin.Begin);
		}
	}
}
