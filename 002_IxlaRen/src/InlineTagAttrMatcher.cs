/*
 * Parses a filter string into a list of InlineTagAttrItem rules, and escapes values so a rule can
 * be written back. Items are separated by ',' and fields within an item by '>'. Double or single
 * quotes let those characters appear inside a field, and a backslash makes the next character
 * literal, even inside quotes. Malformed input gives null instead of a partial list.
 */
namespace IxlaRen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// インラインタグ&属性値のパース用クラスです
    /// </summary>
    public class InlineTagAttrMatcher
    {
        public const char CharEscapeSign = '\\';
        public const char CharDqAttrStr = '"';
        public const char CharSqAttrStr = '\'';
        public const char CharTagDelim = '>';
        public const char CharAttrDelim = ',';

        /// <summary>
        /// Puts a backslash before each quote character. Other characters, including '&gt;', ','
        /// and the backslash itself, are copied as they are.
        /// </summary>
        public static string EscapeString(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == InlineTagAttrMatcher.CharDqAttrStr || c == InlineTagAttrMatcher.CharSqAttrStr) { sb.Append(InlineTagAttrMatcher.CharEscapeSign); }
                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Empty input gives an empty list, and null gives null. The result is also null when an
        /// item has more than three fields or all fields empty, or when the string ends inside
        /// quotes or right after a backslash. Example: span&gt;class&gt;'note' , b gives a rule
        /// span, class, note with exact matching and a second rule for tag b alone.
        /// </summary>
        public static List<InlineTagAttrItem> CreateInlineTagAttrItemList(string s)
        {
            if (s == "") { return new List<InlineTagAttrItem>(); }
            if (s == null) { return null; }
            List<InlineTagAttrItem> itaiList = new List<InlineTagAttrItem>();

            bool inDoubleQ = false, inSingleQ = false, lastCharWasEscapeSign = false;
            StringBuilder sb = new StringBuilder();
            InlineTagAttrItem itai = new InlineTagAttrItem();

            // pos counts the characters read. lastSingleQPos holds the position of the last
            // closing single quote in the current item, or -1.
            int pos = -1, lastSingleQPos = -1;
            foreach (char curChar in s)
            {
                pos++;
                if (lastCharWasEscapeSign)
                {
                    sb.Append(curChar);
                    lastCharWasEscapeSign = false;
                }
                else
                {
                    switch (curChar)
                    {
                        case CharEscapeSign:
                            lastCharWasEscapeSign = true;
                            break;

                        case CharDqAttrStr:
                            // A quote of the other kind inside quotes is kept as text; the
                            // enclosing quote characters themselves are never kept.
                            if (inSingleQ) { sb.Append(curChar); }
                            else { inDoubleQ = !inDoubleQ; }
                            break;

                        case CharSqAttrStr:
                            if (inDoubleQ) { sb.Append(curChar); }
                            else if (inSingleQ) { lastSingleQPos = pos; inSingleQ = false; }
                            else { inSingleQ = true; }
                            break;

                        case CharTagDelim:
                            if (inDoubleQ || inSingleQ) { sb.Append(curChar); }
                            else
                            {
                                if (!itai.AddStringToItem(sb.ToString())) { return null; }
                                sb.Length = 0;
                            }
                            break;

                        case CharAttrDelim:
                            if (inDoubleQ || inSingleQ) { sb.Append(curChar); }
                            else
                            {
                                if (!itai.AddStringToItem(sb.ToString())) { return null; }
                                sb.Length = 0;
                                if (!itai.IsValid()) { return null; }
                                // Exact matching is chosen only when a closing single quote is
                                // followed by nothing but whitespace up to the comma. Any other
                                // text after the quote keeps substring matching.
                                if (lastSingleQPos >= 0)
                                {
                                    bool onlyWhitespaceAfterQuote = true;
                                    for (int i = lastSingleQPos + 1; i < pos; i++)
                                    {
                                        if (!Char.IsWhiteSpace(s[i])) { onlyWhitespaceAfterQuote = false; break; }
                                    }
                                    if (onlyWhitespaceAfterQuote) { itai.allowAttrSubstringMatch = false; }
                                    lastSingleQPos = -1;
                                }
                                itaiList.Add(itai);
                                itai = new InlineTagAttrItem();
                            }
                            break;

                        default:
                            sb.Append(curChar);
                            break;
                    }
                }
            }
            // The last item ends at the end of the string rather than at a comma, so the comma
            // checks are repeated here.
            if (lastCharWasEscapeSign || inDoubleQ || inSingleQ) { return null; }
            if (lastSingleQPos >= 0)
            {
                bool onlyWhitespaceAfterQuote = true;
                for (int i = lastSingleQPos + 1; i < s.Length; i++)
                {
                    if (!Char.IsWhiteSpace(s[i])) { onlyWhitespaceAfterQuote = false; break; }
                }
                if (onlyWhitespaceAfterQuote) { itai.allowAttrSubstringMatch = false; }
            }
            if (!itai.AddStringToItem(sb.ToString())) { return null; }
            if (!itai.IsValid()) { return null; }
            itaiList.Add(itai);

            return itaiList;
        }
    }
}
