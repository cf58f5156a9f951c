using System;
using System.IO;

namespace IxlaRen.Core_Structures
{
    /// <summary>
    /// Read-only wrapper. When buffered, every byte pulled from the wrapped stream is also recorded
    /// in memory, so Seek and Position can revisit data a non-seekable stream cannot.
    /// </summary>
    internal class BufferedStream : Stream
    {
        private MemoryStream buffer;
        private Stream       stream;
        /// <summary>
        /// Counts bytes pulled from the wrapped stream, which is also where recorded data ends.
        /// </summary>
        private long         streamPosition;

        public bool IsBuffered { get { return buffer != null; } }

        public override bool CanRead { get { return stream.CanRead; } }

        public override bool CanSeek { get { return true; } }

        public override bool CanWrite { get { return false; } }

        public override long Length
        {
            get
            {
                if (buffer != null && !stream.CanSeek)
                {
                    // A stream that cannot seek does not know its length: the rest of it is recorded
                    // in memory, and the length is all that it delivered.
                    long position = buffer.Position;
                    buffer.Position = streamPosition;
                    stream.CopyTo(buffer);
                    streamPosition = buffer.Position;
                    buffer.Position = position;
                    return buffer.Length;
                }
                if (buffer != null)
                    return Math.Max(stream.Length, buffer.Length);
                return stream.Length;
            }
        }

        public override long Position
        {
            get
            {
                if (buffer != null) return buffer.Position;
                return stream.Position;
            }
            // When buffered, this moves only within the memory copy, and the wrapped stream is not
            // touched.
            set
            {
                if (buffer != null)
                    buffer.Position = value;
                else stream.Position = value;
            }
        }

        public BufferedStream(Stream stream, bool forceBuffer = false)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            this.stream = stream;

            if (stream.CanSeek == false || forceBuffer == true)
                buffer = new MemoryStream();
        }

        public override void Flush()
        {
            stream.Flush();
            if (buffer != null) buffer.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.buffer == null) return stream.Read(buffer, offset, count);
            int read = 0;

            // see how much remains to read from the memory stream
            int remaining = (int) (streamPosition - this.buffer.Position);
            if (remaining >= 0)
            {
                // 1. the remaining is in memory
                read = this.buffer.Read(buffer, offset, Math.Min(remaining, count));

                // 2. if we need more, read and record it in both streams
                if (remaining < count)
                {
                    int request = count - remaining;
                    int loaded  = stream.Read(buffer, offset + remaining, request);
                    this.buffer.Write(buffer, offset + remaining, loaded);
                    streamPosition += loaded;
                    read           += loaded;
                }
            }
            else
            {
                // 1. go to the right position
                // 2. read enough to be able to copy it in the memory stream
                // 3. save memory stream to activate behind
                // 4. return the part we need
                int loaded    = count + Math.Abs(remaining);
                var temp      = new byte[loaded];
                // A stream may give fewer bytes than asked before its end, so reading goes on until
                // all are in or the stream ends.
                int isloaded = 0, got;
                while (isloaded < loaded && (got = stream.Read(temp, isloaded, loaded - isloaded)) > 0)
                    isloaded += got;
                // Rewinding to streamPosition makes the gap bytes land at their true offsets.
                this.buffer.Position = streamPosition;
                this.buffer.Write(temp, 0, isloaded);
                copyRange(temp, buffer, Math.Abs(remaining), offset, count);
                streamPosition += isloaded;
                // The skipped gap is not part of what the caller gets.
                read           += Math.Max(0, isloaded - Math.Abs(remaining));
            }
            return read;
        }

        public override int ReadByte()
        {
            byte[] b = new byte[1];
            return Read(b, 0, 1) == 0 ? -1 : b[0];
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // When buffered, seeking stays within memory. A forward seek past the recorded data is
            // filled in by the next Read.
            if (buffer == null) return stream.Seek(offset, origin);
            return buffer.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            stream.SetLength(value);
            if (buffer != null) buffer.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null) stream.Write(buffer, offset, count);
            throw new NotImplementedException("Buffered streams cannot be written.");
        }

        public override void WriteByte(byte value)
        {
            if (buffer == null) stream.WriteByte(value);
            throw new NotImplementedException("Buffered streams cannot be written.");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Only the memory copy is disposed here. The wrapped stream is left as it is.
            if (buffer != null) buffer.Dispose();
        }

        /// <summary>
        /// Copies count bytes of from, starting at offset, into to starting at toOffset.
        /// </summary>
        private void copyRange(byte[] from, byte[] to, int offset, int toOffset, int count)
        {
            if (from == null) throw new ArgumentNullException("from");
            if (to == null) throw new ArgumentNullException("to");
            if (offset + count > from.Length)
                throw new ArgumentOutOfRangeException(
                                                      "from.Length is smaller than the size of the data to copy.");
            for (int i = offset; i < offset + count; i++) to[toOffset + i - offset] = from[i];
        }
    }
}
