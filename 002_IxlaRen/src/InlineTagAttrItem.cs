/*
 * Holds one filter rule made of a tag name, an attribute name and an attribute value. The parser
 * in InlineTagAttrMatcher fills it field by field, and MatchesInlineTag tests it against an
 * InlineTag. An empty field matches anything. A value matches as a case-insensitive substring,
 * unless allowAttrSubstringMatch is false, in which case it must equal the attribute value,
 * ignoring case.
 */
namespace IxlaRen
{
    using System;
    using System.Linq;
    using System.Text;

    public class InlineTagAttrItem
    {
        public string TagName = "";
        public string AttrName = "";
        public string AttrValue = "";
        /// <summary>
        /// True for substring matching. The parser clears it for a value in single quotes followed
        /// by nothing but whitespace.
        /// </summary>
        public bool allowAttrSubstringMatch = true;

        #region Parser

        /// <summary>
        /// Index of the next field AddStringToItem fills: 0 for tag name, 1 for attribute name, 2
        /// for value.
        /// </summary>
        private int phase = 0;

        #endregion Parser

        #region public methods

        /// <summary>
        /// Writes the rule back in the parser's syntax: fields joined by '&gt;', with the value in
        /// double quotes for substring matching or single quotes for exact matching. It is declared
        /// without override, so it runs only when called through an InlineTagAttrItem reference.
        /// </summary>
        public string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.TagName);
            sb.Append(InlineTagAttrMatcher.CharTagDelim);
            sb.Append(this.AttrName);
            sb.Append(InlineTagAttrMatcher.CharTagDelim);
            if (this.AttrValue.Length > 0)
            {
                if (this.allowAttrSubstringMatch)
                {
                    sb.Append(InlineTagAttrMatcher.CharDqAttrStr);
                    sb.Append(InlineTagAttrMatcher.EscapeString(this.AttrValue));
                    sb.Append(InlineTagAttrMatcher.CharDqAttrStr);
                }
                else
                {
                    sb.Append(InlineTagAttrMatcher.CharSqAttrStr);
                    sb.Append(InlineTagAttrMatcher.EscapeString(this.AttrValue));
                    sb.Append(InlineTagAttrMatcher.CharSqAttrStr);
                }
            }
            return sb.ToString();
        }

        public bool AddStringToItem(string s)
        {
            // A fourth field is refused, and the parser then returns null.
            if (this.phase > 2) { return false; }

            // The parser has already taken the quotes off, so a '>' or ',' from quoted text is
            // kept as it is. The text is only trimmed.
            s = s.Trim();
            if (this.phase == 0) { this.TagName = s; }
            if (this.phase == 1) { this.AttrName = s; }
            if (this.phase == 2) { this.AttrValue = s; }

            this.phase++;
            return true;
        }

        public bool IsValid()
        {
            if (this.TagName == null || this.AttrName == null || this.AttrValue == null) { return false; }
            // A rule with all three fields empty would match any tag, so it is rejected.
            if (this.TagName == "" && this.AttrName == "" && this.AttrValue == "") { return false; }
            return true;
        }

        public bool MatchesInlineTag(InlineTag it)
        {
            if (this.TagName != "" && !String.Equals(it.Name, this.TagName, StringComparison.InvariantCultureIgnoreCase)) { return false; }
            // Example: a rule naming span, with empty attribute name and value, matches any span
            // tag regardless of case.
            if (this.AttrName == "" && this.AttrValue == "") { return true; }
            bool matched = false;
            foreach (AttrValPair attrib in it.Attributes)
            {
                if (this.AttrName == "" || String.Equals(attrib.Name, this.AttrName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (this.AttrValue == "") { matched = true; break; }
                    // allow substring match
                    if (this.allowAttrSubstringMatch)
                    {
                        // Attributes with IsSeparateRowTranslatable never match a value, in either
                        // mode.
                        if (attrib.IsSeparateRowTranslatable || (attrib.ValueString.ToLower().IndexOf(this.AttrValue.ToLower()) < 0)) { continue; }
                        matched = true; break;
                    }
                    else
                    {
                        if (!attrib.IsSeparateRowTranslatable && String.Equals(attrib.ValueString, this.AttrValue, StringComparison.InvariantCultureIgnoreCase))
                        { matched = true; break; }
                    }
                }
            }
            if (!matched) { return false; }
            return true;
        }

        #endregion public methods
    }
}
