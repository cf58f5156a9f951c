using System;

namespace IxlaRen.Core_Structures
{
	/// <summary>
	/// Helps with compact serialization with flags and skip bytes.
	/// 
	/// Notes:
	/// Flag #0 is reserved for HasSkipBytes. This flag is an optimization to know
	/// if the reader code can skip all the remaining bytes when
	/// it's done reading what it wants. This would be similar to
	/// using a ByteBufferWithStream and setting buf.Position = skipPoz.
	/// 
	/// Max flag num when extended flags are not assumed to exist is 27.
	/// Max flag num when extended flag are used is 84.
	/// 
	/// Flags should be deserialized in the same order as used on the saving side.
	/// </summary>
	public struct CompactSerializationHelper
	{
		/// <summary>
		/// Reserved for extended flag info.
		/// </summary>
		const int hasFlagExtensionFlag = 28;

		/// <summary>
		/// Bit n holds flag n. Bit 0 marks a skip-bytes region and bit 28 marks an extended flag
		/// block. Because this is a struct, flags set on a copy are not seen by the original.
		/// </summary>
		int flags;
		/// <summary>
		/// Null means no extended block was requested (saving) or none has been read yet (loading).
		/// </summary>
		long? extendedFlags;

		readonly ByteBuffer myBuf;
		int skipPoz;

		/// <summary>
		/// Constructs an empty CompactSerializationHelper ready to be used to serialize an object into a buffer.
		/// </summary>
		/// <param name="buf">The buffer in which to save the serialized object.</param>
		/// <param name="hasSkipBytes">True to reserve flag #0 and make room for the skip bytes data, that can be used to optimize deserialization performance.</param>
		public CompactSerializationHelper(ByteBuffer buf, bool hasSkipBytes, bool hasFlagExtension = false)
		{
			// Bit 0 is the HasSkipBytes flag. It can only be set here, because SetFlag rejects 0.
			if (hasSkipBytes)
				flags = 1;
			else
				flags = 0;

			if (hasFlagExtension)
			{
				// 1 << 28 = 268435456 is written as part of the flags value, telling the reader an
				// extended block follows.
				flags |= (1 << hasFlagExtensionFlag);
				extendedFlags = 0; // Set extendedFlags to a non-null value to indicate it's set.
			}
			else
				extendedFlags = null;

			myBuf = buf;
			skipPoz = 0;
		}

		/// <summary>
		/// Set the specified flag. Only flag numbers between 1 and 27 are usable.
		/// </summary>
		public void SetFlag(int num)
		{
			// On the saving side only 1 to 27 are accepted: 0 is set by the constructor and 28 is
			// reserved.
			if (num <= 0
				|| num >= hasFlagExtensionFlag
			)
				throw new ArgumentException("Value must be a non-zero positive integer smaller than 29.");

			flags |= 1 << num;
		}

		/// <summary>
		/// Test if a flag is set or not. Only flag numbers between 0 and 27 are usable.
		/// </summary>
		public bool IsFlagSet(int num)
		{
			// Reading allows 0 so callers can test HasSkipBytes. 28 stays reserved.
			if (num < 0
				|| num >= hasFlagExtensionFlag // Flag 28 is reserved for extended flags.
			)
				throw new ArgumentException("Value must be a positive integer smaller than 28.");

			return (flags & (1 << num)) != 0;
		}

		/// <summary>
		/// Set the specified extended flag. Only flag numbers between 28 and 84 are usable.
		/// </summary>
		public void SetExtendedFlag(int num)
		{
			validateExtendedFlagNum(num);

			// Extended flag n is stored at bit n - 28: flag 28 goes to bit 0 and flag 84 to bit
			// 56. Without hasFlagExtension, extendedFlags is null and .Value throws
			// InvalidOperationException.
			extendedFlags = extendedFlags.Value | ((long)1 << (num - hasFlagExtensionFlag));
		}

		/// <summary>
		/// Test if an extended flag is set or not. Only flag numbers between 28 and 84 are usable.
		/// </summary>
		public bool IsExtendedFlagSet(int num)
		{
			validateExtendedFlagNum(num);

			if (extendedFlags == null)
				throw new InvalidOperationException("The extended flags have not been read yet.");

			return (extendedFlags.Value & ((long)1 << (num - hasFlagExtensionFlag))) != 0;
		}

		/// <summary>
		/// Validates if the given extended flag number is within the accepted flag range.
		/// </summary>
		private void validateExtendedFlagNum(int num)
		{
			// 28 to 84 gives 57 usable bits of the 64-bit value.
			if (num < hasFlagExtensionFlag
				|| num >= 85 // = HasFlagExtensionFlag + 57
			)
				throw new ArgumentException("Value must be a positive integer smaller than 85, and not smaller than 28.");
		}

		/// <summary>
		/// True if the serializing format has more than 27 flags and needs
		/// to save an extended flag block with additional flags.
		/// </summary>
		public bool HasExtendedFlags()
		{
			return (flags & (1 << hasFlagExtensionFlag)) != 0;
		}

		/// <summary>
		/// Starts skip bytes.
		/// </summary>
		public void StartSkipBytesRegion()
		{
			skipPoz = myBuf.StartSkipBytesRegion();
		}

		/// <summary>
		/// Ends skip bytes.
		/// </summary>
		public void EndSkipBytesRegion()
		{
			myBuf.EndSkipBytesRegion(skipPoz);
		}

		/// <summary>
		/// Gets the skip bytes if available.
		/// </summary>
		public bool GetSkipBytes()
		{
			// Must be called while the buffer sits on the skip size, right after the flags.
			// skipPoz then holds the absolute end of the region.
			if (IsFlagSet(0))
			{
				skipPoz = myBuf.GetSkipRegionEndPosition();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true if there are more bytes before the end of the skip bytes region.
		/// </summary>
		public bool HasMoreBeforeEndOfSkipBytes()
		{
			// Meaningful only after GetSkipBytes; before that skipPoz is 0 and this is false.
			return myBuf.Position < skipPoz;
		}

		/// <summary>
		/// Skips to the end of the skip bytes region.
		/// </summary>
		public void SkipToEndOfSkipRegion()
		{
			myBuf.SkipToEndOfSkipRegion(skipPoz);
		}

		/// <summary>
		/// Saves the flags to the buffer.
		/// </summary>
		public void SaveFlags()
		{
			// The reading constructor reads this number first, so it must be the first thing
			// written for the object.
			myBuf.WriteCompactNumber(flags);
		}

		/// <summary>
		/// Saves the extended flags to the buffer.
		/// </summary>
		public void SaveExtendedFlags()
		{
			// Only valid when hasFlagExtension was passed; otherwise extendedFlags is null and
			// .Value throws.
			myBuf.WriteCompact64BitNumber(extendedFlags.Value);
		}

		/// <summary>
		/// Constructs an empty CompactSerializationHelper that can be used to deserialize some or all the flags
		/// serialized in the buffer.
		/// </summary>
		/// <param name="buf">The buffer from which to deserialize.</param>
		public CompactSerializationHelper(ByteBuffer buf)
		{
			// Consumes the flags number at once, so the buffer must be positioned at the start of
			// this object's data.
			flags = buf.ReadCompactNumber();
			myBuf = buf;
			skipPoz = 0; // Not relevant -- GetSkipBytes has to be called before this is used.
			extendedFlags = null;
		}

		/// <summary>
		/// Read the extended flags and set the extendedFlags to non-null value to indicate it's been called and set.
		/// </summary>
		public void ReadExtendedFlags()
		{
			// Must run before IsExtendedFlagSet, which throws while extendedFlags is still null.
			extendedFlags = myBuf.ReadCompact64BitNumber();
		}

		/// <summary>
		/// If skip bytes were serialized in, this will skip to the end of the skip bytes.
		/// </summary>
		public void GetSkipBytes_SkipToEndOfSkipRegion()
		{
			if (GetSkipBytes())
				SkipToEndOfSkipRegion();
		}

		/// <summary>
		/// Overload with a bool
		/// </summary>
		public void SetFlag_Bool(bool value, int flagindex)
		{
			// Index 0 is rejected because it is reserved for HasSkipBytes.
			if (flagindex <= 0)
				throw new ArgumentException("Flagindex must be a positive integer.");

			if (value == true)
				SetFlag(flagindex);
		}

		/// <summary>
		/// Sets the flag if the object is not null.
		/// </summary>
		public void SetFlag_ObjectIsNotNull(object value, int flagindex)
		{
			if (flagindex <= 0)
				throw new ArgumentException("Flagindex must be a positive integer.");

			if (value != null)
				SetFlag(flagindex);
		}

		/// <summary>
		/// Sets the flag if the string is not null or empty.
		/// </summary>
		public void SetFlag_StringIsNotNullOrEmpty(string value, int flagindex)
		{
			if (flagindex <= 0)
				throw new ArgumentException("Flagindex must be a positive integer.");

			if (string.IsNullOrEmpty(value) == false)
				SetFlag(flagindex);
		}

		/// <summary>
		/// Reads value if flag is set, otherwise returns empty string.
		/// </summary>
		public string ReadStringOrEmpty_IfFlagSet(int flagindex)
		{
			// An absent flag yields an empty string, so a saved null and a saved empty string both
			// load as empty.
			if (IsFlagSet(flagindex) == false)
				return string.Empty;

			return myBuf.ReadString();
		}

		/// <summary>
		/// Reads object if flag is set, otherwise returns null.
		/// </summary>
		public T ReadObjectOrNull_IfFlagSet<T>(int flagindex)
			where T : class
		{
			if (IsFlagSet(flagindex) == false)
				return null;

			return myBuf.ReadBinary<T>();
		}
	}
}
