/*
 * Classifies the letter case of text and reapplies a chosen case to other text. The string
 * overload sorts text into all lower, all upper, only the first character upper, or mixed, and
 * ignores non-letters. The segment overload cuts the range out of the segment's plain text and
 * runs that same test. When the result is mixed and the text starts with an uppercase character,
 * it then checks the text word by word for title case. Format maps a class back onto a string,
 * changing only the all-lower, all-upper and first-capital cases.
 */
using System;

namespace IxlaRen
{
    public static class CapitalizationHelper
    {
        /// <summary>
        /// Non-letters never affect which value a text gets; All_First_Cap comes only from the
        /// segment overload, when every word checked is capitalised.
        /// </summary>
        public enum Capitalization
        {
            ALLCAPS,
            smallcaps,
            First_cap,
            All_First_Cap,
            MiXEdCapS,
        }

        /// <summary>
        /// Both ends of the range are converted from formatted positions to plain-text indices
        /// first, so only plain-text characters are examined.
        /// </summary>
        public static Capitalization GetCapitalization(Segment segm, IntRange range)
        {
            // check the current segment Cap-style for every set of charracteres in the plaintext 
            int startIndex = segm.FinalView.PlainTextPosFromFormatted(range.Start);
            int endIndex = segm.FinalView.PlainTextPosFromFormatted(range.End);

            string subtext = segm.FinalView.PlainText.Substring(startIndex, endIndex - startIndex);

            Capitalization curr_cap = GetCapitalization(subtext);

            // These three results need no word check. Anything else came back mixed, which also
            // means the substring is non-empty, since empty text classifies as smallcaps.
            if (curr_cap == Capitalization.smallcaps || curr_cap == Capitalization.ALLCAPS || curr_cap == Capitalization.First_cap)
                return curr_cap;
            /* checking characters after the first for uppercase */
            else
            {
                // Mixed text that starts with a lowercase letter or a non-letter cannot be title
                // case.
                if (!char.IsUpper(subtext[0]))
                {
                    return Capitalization.MiXEdCapS;
                }

                AnalyzedSegment analyzedSegm = AnalyzedSegment.BuildWords(segm); //return an entire list of segments to analyze for capitalization 
                bool upper = true;
                foreach (AnalyzedSegment.Word w in analyzedSegm.Words)
                {
                    // Words are built over the whole segment, so only those lying wholly within
                    // [startIndex, endIndex) are checked; a word cut by either end of the range is
                    // ignored.
                    if ((startIndex <= w.Start) && ((w.Start + w.Length) <= endIndex))
                    {
                        // Example: "Hello World" is mixed for the string test, but each word has
                        // an upper first letter and lower letters after it, so upper stays true
                        // and the result is All_First_Cap; "Hello wORLD" sets upper to false.
                        if (!char.IsUpper(segm.FinalView.PlainText[w.Start]) && char.IsLetter(segm.FinalView.PlainText[w.Start])) //check if the first letter IS NOT uppercase
                        {
                            upper = false;
                            break;
                        } else
                            for (int i = w.Start + 1; i < w.Start + w.Length; i++) //check if the other letters after first letter IS lowercase
                            {
                                // Non-letters inside a word, such as digits, pass this check.
                                if (!char.IsLower(segm.FinalView.PlainText[i]) && char.IsLetter(segm.FinalView.PlainText[i]))
                                {
                                    upper = false;
                                    break;
                                }
                            }
                    }
                }

                // upper is never set back to true, so a single failing word makes the result
                // MiXEdCapS.
                if (upper)
                    return Capitalization.All_First_Cap;
                return Capitalization.MiXEdCapS;
            }
        }

        /// <summary>
        /// Letters alone decide the result. Empty or letter-free text leaves both flags true and
        /// returns smallcaps, because the lowercase test is checked first.
        /// </summary>
        public static Capitalization GetCapitalization(string t)
        {
            bool upper_all = true;
            bool lower_all = true;

            foreach (char c in t)
            {
                if (!char.IsUpper(c) && char.IsLetter(c))
                {
                    upper_all = false;
                    break;
                }
            }

            foreach (char c in t)
            {
                if (!char.IsLower(c) && char.IsLetter(c))
                {
                    lower_all = false;
                    break;
                }
            }

            if (lower_all)
                return Capitalization.smallcaps;

            if (upper_all)
                return Capitalization.ALLCAPS;

            // Reached only when the text has both upper and lower letters, so t[0] exists.
            // Example: "Hello" gives First_cap; "Hello World" fails at "W" and "hello" fails at
            // its first character, so both give MiXEdCapS.
            bool first_upper = char.IsUpper(t[0]);

            for (int i = 1; i < t.Length; i++)
            {
                if (!char.IsLower(t[i]) && char.IsLetter(t[i]))
                {
                    first_upper = false;
                    break;
                }
            }

            if (first_upper)
                return Capitalization.First_cap;

            return Capitalization.MiXEdCapS;
        }

        /// <summary>
        /// Casing is culture-invariant. A null or empty text is returned unchanged.
        /// </summary>
        public static string Format(string text, Capitalization capitalization)
        {
            if (String.IsNullOrEmpty(text))
                return text;

            switch (capitalization)
            {
                case Capitalization.ALLCAPS:
                    return text.ToUpperInvariant();

                case Capitalization.smallcaps:
                    return text.ToLowerInvariant();

                case Capitalization.First_cap:
                    // Example: "hELLO wORLD" becomes "Hello world"; only the first character is
                    // raised, and every later word is lowered.
                    return text[0].ToString().ToUpperInvariant() + text.Substring(1).ToLowerInvariant();

                //Ignore diverse cases segments for the follow methods as to not mess-up with the segment translation
                case Capitalization.All_First_Cap:
                    return text;

                case Capitalization.MiXEdCapS:
                    return text;
            }
            // Any enum value not matched above also returns the text unchanged.
            return text;
        }
    }
}
