using System.Collections.Generic;
using System.Text;

namespace IxlaRen.Core_Structures
{
    // From https://github.com/unicode-org/icu/blob/main/icu4c/source/i18n/normalizer2impl.cpp#L797
    /// <summary>
    /// <para>Performs Hangul syllable precomposition.</para>
    /// </summary>
    public class Hangul
    {
        #region Constants regarding Hangul syllable composition

        // <Constants from https://github.com/unicode-org/icu/blob/main/icu4c/source/i18n/normalizer2impl.cpp#L797>
        // initial lead jamo, vowel jamo and trail jamo
        private const char sBase = '\uAC00';
        private const char lBase = '\u1100';
        private const char vBase = '\u1161';
        private const char tBase = '\u11A7';

        // syllable counts
        private const uint lCount = 19;
        private const uint vCount = 21;
        private const uint tCount = 28;
        // </Constants from https://github.com/unicode-org/icu/blob/main/icu4c/source/i18n/normalizer2impl.cpp#L797>

        #endregion

        /// <summary>
        /// Returns true if the input string contains any un-precomposed Hangul jamo.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool HasJamo(string input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                // A char counts as jamo when its high byte is 0x11, so any char in U+1100..U+11FF
                // matches, including jamo that Compose leaves alone. Example: U+1161 & 0xFF00 =
                // 0x1100.
                if ((input[i] & 0xFF00) == 0x1100)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Composes any Hangul jamo found in the input string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Compose(string input)
        {
            // A null list means no position mapping is kept.
            List<int> old2new = null;
            return Compose(input, old2new);
        }

        /// <summary>
        /// Composes any Hangul jamo found in the input string. Positions in first collection are updated accordingly.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Compose(string input, List<int> old2new)
        {
            var sb = new StringBuilder(input);
            var res = new StringBuilder(input.Length);

            var i = new StringBuilderAdapter(sb);
            var o = new StringBuilderAdapter(res);

            Compose(i, o, old2new);

            return o.Data.ToString();
        }

        public static void Compose(ICharBasedCollection input, ICharBasedCollection output, List<int> old2new)
        {
            if (old2new != null)
            {
                // The caller's list is refilled to exactly one slot per input char, so indexes
                // line up with input positions.
                old2new.Clear();
                for (int i = 0; i < input.Length; i++)
                {
                    old2new.Add(-1);
                }
            }

            for (int i = 0; i < input.Length; i++)
            {
                int originalI = i;
                if (old2new != null)
                {
                    // Only the first char of a combination gets a slot. The vowel and trailing
                    // jamo it absorbs keep -1.
                    old2new[i] = output.Length; // Even if this doesn't return result it would occupy a slot which makes it "replaced"
                }

                char newChar;
                // A lead jamo (U+1100..U+1112) combines only when a vowel (U+1161..U+1175) follows
                // it. A lead jamo with no vowel after it is copied unchanged.
                if (input[i] >= lBase && input[i] < lBase + lCount && i != input.Length - 1 && input[i + 1] >= vBase && input[i + 1] < vBase + vCount)
                {
                    // 2-char combi or 3-char combi
                    if (i == input.Length - 2 || input[i + 2] <= tBase || input[i + 2] >= tBase + tCount)
                    {
                        // 2-char combi
                        newChar = (char)(sBase + ((input[i] - lBase) * vCount + input[i + 1] - vBase) * tCount);
                        // Example: U+1100 + U+1161 -> 0xAC00 + (0*21 + 0)*28 = U+AC00. The
                        // trailing test uses <= because tBase itself means "no trailing
                        // consonant", so valid trailing jamo are U+11A8..U+11C2.
                        i++; // eat vowel
                    }
                    else
                    {
                        // 3-char combi
                        newChar = (char)(sBase + ((input[i] - lBase) * vCount
                            + input[i + 1] - vBase) * tCount + input[i + 2] - tBase);
                        // Example: U+1112 + U+1175 + U+11C2 -> 0xAC00 + (18*21 + 20)*28 + 27 =
                        // U+D7A3, the last syllable.
                        i += 2; // eat vowel + tbase
                    }
                }
                else
                {
                    newChar = input[i];
                }

                // Appending only 1 char because old2new references char positions, not codepoint
                output.Append(newChar, input, originalI);
            }
        }
    }

    /// <summary>
    /// Append ignores the source collection and index and only appends the char.
    /// </summary>
    internal class StringBuilderAdapter : ICharBasedCollection
    {
        public StringBuilder Data { get; private set; }
        public int Length { get { return Data.Length; } }
        public char this[int ix] { get { return Data[ix]; } }

        public StringBuilderAdapter(StringBuilder data) { Data = data; }

        public void Append(char c, ICharBasedCollection sourceColl, int sourceIX)
        {
            Data.Append(c);
        }
    }
}
