using System;

namespace IxlaRen
{
    /// <summary>
    /// Encapsulates a character and different formatting modes applicable to it.
    /// </summary>
    public class FormattedChar : IEquatable<FormattedChar>
    {
        /// <summary>
        /// Flag bits that combine in one byte. Bits 64 and 128 are not used here.
        /// </summary>
        public const byte FMT_BIT_BOLD = 1;
        public const byte FMT_BIT_ITALIC = 2;
        public const byte FMT_BIT_UNDERLINE = 4;
        public const byte FMT_BIT_SUPER = 8;
        public const byte FMT_BIT_SUB = 16;
        /// <summary>
        /// Marker characters are left out of plain text.
        /// </summary>
        public const byte FMT_BIT_MARKER = 32;
        public const char CHR_InlineTag = Marker.ITAG;
        public const char CHR_StructTag = Marker.STAG;

        /// <summary>
        /// The character value.
        /// </summary>
        public readonly char CharValue;

        private byte flags;

        /// <summary>
        /// The formatting flags of this character.
        /// </summary>
        public byte Flags => flags;

        public bool IsFmtBold => (flags & FMT_BIT_BOLD) != 0;
        public bool IsFmtItalic => (flags & FMT_BIT_ITALIC) != 0;
        public bool IsFmtUnderline => (flags & FMT_BIT_UNDERLINE) != 0;
        public bool IsFmtSuper => (flags & FMT_BIT_SUPER) != 0;
        public bool IsFmtSub => (flags & FMT_BIT_SUB) != 0;
        public bool IsMarker => (flags & FMT_BIT_MARKER) != 0;

        /// <summary>
        /// The marker bit does not count as formatting.
        /// </summary>
        public bool IsFormatted => IsFmtBold || IsFmtItalic || IsFmtSub || IsFmtSuper || IsFmtUnderline;

        /// <summary>
        /// A marker carrying U+FFFD is an inline tag, and a marker carrying U+FFFC is a structural
        /// tag. The same characters without the marker bit are ordinary text.
        /// </summary>
        public bool IsInlineTag => IsMarker && CharValue == CHR_InlineTag;
        public bool IsStructuralTag => IsMarker && CharValue == CHR_StructTag;

        public FormattedChar(char value, byte flagByte)
        {
            this.CharValue = value;
            flags = flagByte;
        }

        /// <summary>
        /// To avoid confusion, this function has been removed for FormattedChar. Do not use implicitly or explicitly. CharValue is the character of this FormattedChar.
        /// </summary>
        [Obsolete("do not use implicitly or explicitly. Use .CharValue to extract character.", true)]
        public override string ToString()
        {
            // Obsolete with error set to true stops direct calls at compile time. Calls made
            // through object, such as string concatenation, still reach this method and throw.
            throw new NotImplementedException("Do not use FormattedChar.ToString() either implicitly or explicitly. Always refer to CharValue member.");
        }

        /// <summary>
        /// Tests whether two formatted chars are equal
        /// </summary>
        public static bool operator ==(FormattedChar c1, FormattedChar c2)
        {
            // object.Equals treats two nulls as equal and a single null as unequal before it calls
            // Equals(object).
            return object.Equals(c1, c2);
        }

        /// <summary>
        /// Tests whether two formatted chars are not equal
        /// </summary>
        public static bool operator !=(FormattedChar c1, FormattedChar c2)
        {
            return !object.Equals(c1, c2);
        }
        
        /// <summary>
        /// Implements IEquatable's type-safe Equals method on this FormattedChar
        /// </summary>
        public bool Equals(FormattedChar other)
        {
            // Equality needs the same character and all the same flag bits, marker included. Null
            // is never equal.
            return (object)other != null && this.CharValue == other.CharValue && this.Flags == other.Flags;
        }

        /// <summary>
        /// For correct comparing via Equals (especially in dictionaries, where it matters a lot!), we must override the standard Equals.
        /// </summary>
        public override bool Equals(object other)
        {
            return this.Equals(other as FormattedChar);
        }

        /// <summary>
        /// Because we override Equals, we must override GetHashCode too to keep consistency with the new Equals
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the character with its flags written in decimal, so 'a' with flags 3 gives
            // "a3". Equal instances always produce the same string.
            return (CharValue.ToString() + flags).GetHashCode();
        }
    }
}
