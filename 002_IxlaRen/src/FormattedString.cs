using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using IxlaRen.Core_Structures;

namespace IxlaRen
{
    /// <summary>
    /// Encapsulates a string and formatting metadata for it.
    /// </summary>
    public class FormattedString : ICompactSerializable, IEnumerable<FormattedChar>, SegmentText
    {
        /// <summary>
        /// A shared instance, returned by Substring for zero lengths.
        /// </summary>
        public static readonly FormattedString Empty = new FormattedString("", new byte[0]);

        /// <summary>
        /// The underlying string being formatted, with markers for format.
        /// </summary>
        private readonly string storedText;

        /// <summary>
        /// Gets the length of the stored text of this formatted string
        /// </summary>
        public int Length
        {
            // Counts markers as well as plain characters.
            get { return StoredText.Length; }
        }

        public string StoredText
        {
            get { return storedText; }
        }

        /// <summary>
        /// Records the formatting status for each character.
        /// </summary>
        private byte[] stateBytes;

        /// <summary>
        /// Tests whether the string contains at least one character that has any of the identified formatting flags.
        /// </summary>
        public static bool HasAnyCharFormatsOfType(SegmentText str, byte flags)
        {
            foreach (var c in str)
                if ((c.Flags & flags) != 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns whether all non-marker characters of the string share the same non-default formatting (the marker flag is disregarded).
        /// </summary>
        public static bool HasUniformNonDefaultFormatting(FormattedString str)
        {
            int first = 0;
            while (first < str.Length && str[first].IsMarker)
                ++first;
            if (first == str.Length)
                return false;

            // The marker bit is forced on both sides so it never decides equality. The first
            // non-marker character sets the expected formatting, and if it has none the result is
            // false. Bold (1) gives 33, so a bold-italic character (35) fails the test.
            byte fmt = (byte)(str[first].Flags | FormattedChar.FMT_BIT_MARKER);
            if (fmt == FormattedChar.FMT_BIT_MARKER)
                return false;

            // Markers are skipped.
            for (int i = first + 1; i < str.Length; ++i)
                if (!str[i].IsMarker && ((byte)(str[i].Flags | FormattedChar.FMT_BIT_MARKER) != fmt))
                    return false;

            return true;
        }

        /// <summary>
        /// Retrieves the count of structured tags the string has
        /// </summary>
        public int StructuralTagCount
        {
            get
            {
                int cnt = 0;
                for (int i = 0; i != StoredText.Length; ++i)
                {
                    if (this[i].IsStructuralTag)
                        ++cnt;
                }

                return cnt;
            }
        }

        /// <summary>
        /// Retrieves a readonly character
        /// </summary>
        /// <param name="pos">The position of the character in the original string</param>
        public FormattedChar this[int pos]
        {
            // A new FormattedChar is built on every access, so compare them with ==, not by
            // reference.
            get { return new FormattedChar(StoredText[pos], stateBytes[pos]); }
        }

        /// <summary>
        /// Retrieves a readonly character
        /// </summary>
        /// <param name="pos">The position of the character in the original string</param>
        public FormattedChar this[CharIndex pos]
        {
            get { return new FormattedChar(StoredText[pos.Value], stateBytes[pos.Value]); }
        }
        
        /// <summary>
        /// Reads an instance from a ByteBuffer, assuming that it has been previously saved using CompactSave
        /// </summary>
        public FormattedString(ByteBuffer buf)
        {
            storedText = buf.ReadString();
            // Reads the text first and then one byte per character, the same order in which
            // CompactSave writes them.
            stateBytes = buf.ReadBytes(StoredText.Length);
        }

        /// <summary>
        /// Saves this instance to a ByteBuffer in a format suitable for later retrieval via FormattedString(ByteBuffer)
        /// </summary>
        public void CompactSave(ByteBuffer buf)
        {
            buf.WriteString(storedText);
            buf.Write(stateBytes);
        }

        /// <summary>
        /// Constructor for accepting text and a bunch of state bytes, one for each characet in the text in the same order
        /// </summary>
        /// <param name="text">The text</param>
        /// <param name="statebytes">An array of state bytes, one for each character</param>
        internal FormattedString(string text, byte[] statebytes)
        {
            // Every character must have exactly one state byte. The array is stored rather than
            // copied, so later changes to it show up in this string.
            if (text.Length != statebytes.Length)
                throw new ArgumentException("The length of the text and that of the formatting descriptor array must be the same.");

            storedText = text;
            stateBytes = statebytes;
        }

        /// <summary>
        /// Constructor for accepting text and a single state byte for all characters
        /// </summary>
        /// <param name="text">The text to use</param>
        /// <param name="statebyte">The state byte</param>
        internal FormattedString(string text, byte statebyte)
        {
            storedText = text;
            stateBytes = new byte[text.Length];
            for (int i = 0; i < text.Length; ++i)
                stateBytes[i] = statebyte;
        }

		/// <summary>
		/// Transforms an index into this structure representing the position of an inline tag into the index to the inline tag collection,
		/// or returns -1 if there is no inline tag at the specified position in the formatted string
		/// IMPORTANT: NOT safe to call on empty segments
		/// </summary>
		public int GetInlineTagIndex(CharIndex pos)
        {
            return GetInlineTagIndex(pos.Value);
        }

        /// <summary>
		/// Transforms an index into this structure representing the position of an inline tag into the index to the inline tag collection,
		/// or returns -1 if there is no inline tag at the specified position in the formatted string
		/// IMPORTANT: NOT safe to call on empty segments.
        /// PERFORMANCE:
        /// Somewhat slow: Starts from beginning and loops until the position.
		/// </summary>
		public int GetInlineTagIndex(int pos)
        {
            // Throws unless pos holds an inline tag. On an empty string the indexer itself throws.
            if (!this[pos].IsInlineTag)
                throw new ArgumentException("No inline tag found at the specified position.");
            
            // The result is the number of inline tags before pos. With tags at 2 and 5, position 5
            // gives 1.
            int index = 0;
            for (int i = 0; i < pos; ++i)
            {
                if (this[i].IsInlineTag)
                    ++index;
            }
            return index;
        }

        /// <summary>
        /// Returns a string containing a version of the formatted string where markers are removed.
        /// </summary>
        [Obsolete("Do not call this implicitly. For a non-formatted string, use the PlainText member.", true)]
        public override string ToString()
        {
            return StoredText;
        }

        /// <summary>
        /// Calculates a hash code for this object
        /// </summary>
        public override int GetHashCode()
        {
            // Each state byte is folded in with a factor of 31, so texts that differ only in
            // formatting usually hash differently.
            int code = StoredText.GetHashCode();
            foreach (var b in stateBytes)
                code = (code * 31) + b;

            return code;
        }

        /// <summary>Returns true if two FormattedStrings are equal to each other:
        /// either both are null, or both have the same stored text (including markers)
        /// and the same formatting flags for every character.
        /// 
        /// Even though the Final (flattened) view of two segments may be "the same" in regards to text,
        /// this method may still return false. To test for such an equality, use the FinalPlainText
        /// member of both strings and compare the two.
        /// </summary>
        public static unsafe bool Equals(FormattedString s1, FormattedString s2)
        {
            if (Object.ReferenceEquals(s1, null) && Object.ReferenceEquals(s2, null))
                return true;
            if (Object.ReferenceEquals(s1, null) != Object.ReferenceEquals(s2, null))
                return false;

            if (s1 == null)
                return s2 == null;
            if (s2 == null)
                return false;

            // The text is compared ordinally first. Equal texts have equal lengths, and each state
            // array matches its text length, so the byte loop stays in bounds.
            if (s1.StoredText != s2.StoredText)
                return false;

            //OPTIMIZED - micro-optimizations were necessary according to our measurements
            fixed (byte* s1sb = s1.stateBytes, s2sb = s2.stateBytes)
            {
                byte* s1p = s1sb, s2p = s2sb;
                for (int i = 0; i != s1.stateBytes.Length; ++i)
                {
                    if (*s1p != *s2p)
                        return false;

                    ++s1p;
                    ++s2p;
                }
            }

            return true;
        }

        /// <summary>
        /// Concatenates two instances.
        /// </summary>
        public static FormattedString operator +(FormattedString s1, FormattedString s2)
        {
            // The new array holds s1's bytes followed by s2's, aligned with the concatenated text.
            byte[] bytes = new byte[s1.Length + s2.Length];
            int i = 0;
            for (; i < s1.Length; ++i)
                bytes[i] = s1.stateBytes[i];
            for (int j = 0; j < s2.Length; ++j, ++i)
                bytes[i] = s2.stateBytes[j];

            return new FormattedString(s1.StoredText + s2.StoredText, bytes);
        }

        /// <summary>
        /// Returns true if both operands are equal
        /// </summary>
        public static bool operator ==(FormattedString s1, FormattedString s2)
        {
            return Equals(s1, s2);
        }

        /// <summary>
        /// Returns true if two instances are not equal
        /// </summary>
        public static bool operator !=(FormattedString s1, FormattedString s2)
        {
            return !Equals(s1, s2);
        }

        /// <summary>
        /// Compares this instance with another instance
        /// </summary>
        /// <param name="obj">Instance to compare to</param>
        /// <returns>True if instance equals obj</returns>
        public override bool Equals(object obj)
        {
            FormattedString other = obj as FormattedString;
            if (other == null)
                return false;

            return Equals(this, other);
        }

        /// <summary>
        /// Returns the corresponding plain string (a string without formatting or markers)
        /// </summary>
        public string BuildPlainText()
        {
            var sb = new StringBuilder();
            // Marker characters are dropped, and all other characters are kept regardless of
            // formatting.
            for (var i = 0; i < stateBytes.Length; i++)
                if ((stateBytes[i] & FormattedChar.FMT_BIT_MARKER) == 0)
                    sb.Append(StoredText[i]);
            return sb.ToString();
        }

        /// <summary>
        /// Returns an enumerator to all formatted characters this string contains, including markers.
        /// </summary>
        public IEnumerator<FormattedChar> GetEnumerator()
        {
            // Yields lazily, markers included, with a new FormattedChar for each position.
            for (int i = 0; i < StoredText.Length; ++i)
                yield return this[i];
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<FormattedChar>)this).GetEnumerator();
        }

        /// <summary>
        /// Returns a substring of this string - including the formatting and markers
        /// </summary>
        /// <param name="startIndex">Index to start substring at</param>
        /// <param name="length">Maximum length of substring</param>
        /// <returns>The requested substring</returns>
        public SegmentText Substring(CharIndex startIndex, int length = -1)
        {
            return Substring(startIndex.Value, length);
        }

        /// <summary>
        /// Returns a substring of this string - including the formatting and markers
        /// </summary>
        /// <param name="startIndex">Index to start substring at</param>
        /// <param name="length">Maximum length of substring</param>
        /// <returns>The requested substring</returns>
        public FormattedString Substring(int startIndex, int length = -1)
        {
            // A length of -1 means up to the end, so Substring(Length) yields Empty.
            if (length == -1)
                length = Length - startIndex;

            // A zero length returns Empty before the range checks, so any start is accepted in
            // that case.
            if (length == 0)
                return Empty;

            // Otherwise the start must lie inside the string and the range must end at or before
            // Length.
            if (startIndex < 0 || startIndex >= Length || (startIndex + length) > Length || length < 0)
                throw new ArgumentOutOfRangeException();

            byte[] res = new byte[length];
            for (int i = 0; i < length; ++i)
                res[i] = this[startIndex + i].Flags;

            return new FormattedString(StoredText.Substring(startIndex, length), res);
        }

        /// <summary>
        /// Returns the index of the first occurence of a specific substring in this string. Start the search from startfrom.
        /// Can optionally pay attention to formatting.
        /// </summary>
        public CharIndex IndexOf(SegmentText segmentText, CharIndex startFrom, bool disregardFormatting = true)
        {
            // The cast throws InvalidCastException for a SegmentText that is not a
            // FormattedString.
            return IndexOf((FormattedString) segmentText, startFrom.Value, disregardFormatting);
        }

        /// <summary>
        /// Returns the index of the first occurence of a specific substring in this string. Start the search from startfrom.
        /// Can optionally pay attention to formatting.
        /// </summary>
        public int IndexOf(FormattedString fs, int startfrom = 0, bool disregardFormatting = true)
        {
            int fsl = fs.Length;
            // An empty source or an empty pattern gives -1.
            if (this.Length < 1)
                return -1;
            if (fsl < 1)
                return -1;

            // The bound keeps pos + k inside this string for every k below fs.Length. Every
            // position is tried in turn, so a match may overlap an earlier candidate.
            for (int pos = startfrom; pos + fsl <= Length; ++pos)
            {
                //start by finding the first character that's equal
                if (!disregardFormatting ? this[pos].Equals(fs[0]) : this[pos].CharValue == fs[0].CharValue)
                {
                    //scan for the rest of the chars here
                    int k = 1;
                    do
                    {
                        // This is tested before any comparison, so a one-character pattern returns
                        // at k = 1 without reading fs[1].
                        if (k == fs.Length) //all characters matched
                            return pos;

                        if (!(!disregardFormatting ? this[pos + k].Equals(fs[k]) : this[pos + k].CharValue == fs[k].CharValue))
                            break; //mismatch, try the next position
                    } while (++k <= fs.Length); //this also makes it safe by preventing error if fs[k] overruns
                }
            }

            return -1;
        }
    }
}
