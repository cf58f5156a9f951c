namespace IxlaRen
{
    /// <summary>
    /// Class that provides functions for classifing unicode characters.
    /// </summary>
    public static class CharType
    {
        /// <summary>
        /// Checks if the input character is a pre-punctuation, i.e. opening brackets or quotes.
        /// </summary>
        public static bool IsPrePunctuation(char ch) => System.Array.IndexOf(prePunct, ch) >= 0;

        /// <summary>
        /// Checks if the input character is a post-punctuation, i.e. closing brackets or quotes or separator punctuation like comma and hyphen.
        /// </summary>
        public static bool IsPostPunctuation(char ch) => System.Array.IndexOf(postPunct, ch) >= 0;

        /// <summary>
        /// Checks if the input character is any kind of punctuation.
        /// </summary>
        public static bool IsPunctuation(char ch) => IsPrePunctuation(ch) || IsPostPunctuation(ch) || IsWordDelimiter(ch);

        /// <summary>
        /// Checks if the input character is an alphabetic (letter) character.
        /// </summary>
        public static bool IsAlphabetic(char ch) => char.IsLetter(ch);

        /// <summary>
        /// Checks if the input character should be considered a symbol for word matching purposes, but have no meaning of it own
        /// and should be able to be either a word separator or part of a word depending on whether surrounded with letters or is surrounded by something else.
        /// </summary>
        public static bool IsCountableSymbol(char ch) => System.Array.IndexOf(countableSymbol, ch) >= 0;

        /// <summary>
        /// Returns true if the character is a mathematical, currency or other symbol.
        /// </summary>
        public static bool IsSymbol(char ch)
        {
            // Symbols are defined by exclusion. Whitespace, control characters and each half of a
            // surrogate pair pass every test here, so they count as symbols. '_' is kept out
            // through the countable symbol list.
            return !IsPrePunctuation(ch) && !IsPostPunctuation(ch) && !IsWordDelimiter(ch) && !char.IsLetterOrDigit(ch) &&
                !IsSpecialNumber(ch) && !IsCountableSymbol(ch);
        }

        /// <summary>
        /// Determines whether the input character is a whitespace.
        /// </summary>
        public static bool IsWhiteSpace(char ch) => System.Array.IndexOf(whiteSpace, ch) >= 0;

        /// <summary>
        /// Checks if the character is a word delimiter.
        /// </summary>
        public static bool IsWordDelimiter(char ch) => System.Array.IndexOf(wordDelimiters, ch) >= 0;

        /// <summary>
        /// Determines whether the specified ch is whitespace or pre punctuation.
        /// </summary>
        public static bool IsWhitespaceOrPrePunctuation(char ch)
        {
            // Gives the same result as IsWhiteSpace(ch) || IsPrePunctuation(ch), but tests the
            // arrays directly.
            return System.Array.IndexOf(whiteSpace, ch) >= 0 || System.Array.IndexOf(prePunct, ch) >= 0;
        }

        /// <summary>
        /// Determines whether the specified ch is whitespace or post punctuation.
        /// </summary>
        public static bool IsWhitespaceOrPostPunctuation(char ch)
        {
            // Gives the same result as IsWhiteSpace(ch) || IsPostPunctuation(ch).
            return System.Array.IndexOf(whiteSpace, ch) >= 0 || System.Array.IndexOf(postPunct, ch) >= 0;
        }

        /// <summary>
        /// Determines whether the specified character is a special number e.g. the ²
        /// </summary>
        public static bool IsSpecialNumber(char ch)
        {
            // OtherNumber covers superscript digits, vulgar fractions and circled numbers. It does
            // not cover ASCII digits, which are DecimalDigitNumber.
            return char.GetUnicodeCategory(ch) == System.Globalization.UnicodeCategory.OtherNumber;
        }

        /// <summary>
        /// Determines whether the specified character is an ideograph. Ideographs are Han, Hangul, Hiragana, Katakana, and Yi characters.
        /// Also called Word letter (Unicode equivalent).
        /// </summary>
        public static bool IsIdeograph(char ch)
        {
            // Every range is inclusive at both ends, and only single UTF-16 code units are tested.
            // Ideographs outside the Basic Multilingual Plane arrive as surrogate pairs and return
            // false. Whole blocks are included, so U+FF61 to U+FF64 count as ideographs while also
            // being in the punctuation lists. Code points between the ranges, such as U+3100 to
            // U+312F, return false.
            return (ch >= _rangeIdeograph1 && ch <= _rangeIdeograph1End) || (ch >= _rangeIdeograph2 && ch <= _rangeIdeograph2End) ||
            (ch >= _rangeIdeograph3 && ch <= _rangeIdeograph3End) || (ch >= _rangeIdeograph4 && ch <= _rangeIdeograph4End) ||
            (ch >= _rangeIdeograph5 && ch <= _rangeIdeograph5End) || (ch >= _rangeIdeograph6 && ch <= _rangeIdeograph6End) ||
            (ch >= _rangeIdeograph7 && ch <= _rangeIdeograph7End) || (ch >= _rangeIdeograph8 && ch <= _rangeIdeograph8End) ||
            (ch >= _rangeIdeograph9 && ch <= _rangeIdeograph9End) || (ch >= _rangeIdeograph10 && ch <= _rangeIdeograph10End) ||
            (ch >= _rangeIdeograph11 && ch <= _rangeIdeograph11End) || (ch >= _rangeIdeograph12 && ch <= _rangeIdeograph12End) ||
            (ch >= _rangeIdeograph13 && ch <= _rangeIdeograph13End) || (ch >= _rangeIdeograph14 && ch <= _rangeIdeograph14End) ||
            (ch >= _rangeIdeograph15 && ch <= _rangeIdeograph15End) || (ch >= _rangeIdeograph16 && ch <= _rangeIdeograph16End) ||
            (ch >= _rangeIdeograph17 && ch <= _rangeIdeograph17End) || (ch >= _rangeIdeograph18 && ch <= _rangeIdeograph18End) ||
            (ch >= _rangeIdeograph19 && ch <= _rangeIdeograph19End) || (ch >= _rangeIdeograph20 && ch <= _rangeIdeograph20End) ||
            (ch >= _rangeIdeograph21 && ch <= _rangeIdeograph21End) || (ch >= _rangeIdeograph22 && ch <= _rangeIdeograph22End);
        }

        /// <summary>
        /// Determines whether the specified ch is separator i.e. one that is not expected to be between other characters of a single word.
        /// </summary>
        public static bool IsSeparator(char c) => IsWhiteSpace(c) || IsSymbol(c) || IsPunctuation(c);

        /// <summary>
        /// Determines whether the specified character is a bidirectional directive.
        /// </summary>
        public static bool IsBidirectionalDirectiveChar(char ch) => System.Array.IndexOf(IxlaRen.Marker.BidirectionalDirectives, ch) >= 0;

        #region Character Data Definition

        /// <summary>
        /// Several characters are in both this list and postPunct: the hyphen-minus, straight
        /// quotes, « », the dashes, ‚, “ and several CJK marks. IsPrePunctuation and
        /// IsPostPunctuation are therefore not mutually exclusive. Each lookup is a linear scan of
        /// the array.
        /// </summary>
        private static char[] prePunct = new char[]
        {
            '-', '\"', '\'', '(', '{', '[', '«', '»', '‐', '‒', '–', '—', '―', '‘', '‚', '“', '„',
            '‵', '‶', '¡', '¿', '〈', '《', '「', '『', '【', '〔', '〖', '〘', '〚', '〝', '〞', '〟',
            '〃', '〰', '〜', '﹙', '﹛', '﹝', '＂', '＇', '（', '［', '｛', '｟', '｢'
        };

        /// <summary>
        /// '—' and '―' are also word delimiters, so IsPunctuation reaches them through three lists.
        /// </summary>
        private static char[] postPunct = new char[]
        {
            '.', '?', '!', ':', ',', ';', '-', '\"', '\'', ')', '}', ']', '«', '»', '‐', '‒', '–', '—', '―',
            '’', '‚', '“', '”', '‟', '…', '′', '″', '‼', '‽', '⁇', '⁈', '⁉', '。', '、',
            '〉', '》', '」', '』', '】', '〕', '〗', '〙', '〛', '〝', '〞', '〟', '〃', '〰', '〜', '﹐',
            '﹑', '﹒', '﹔', '﹕', '﹖', '﹗', '﹘', '﹚', '﹜', '﹞', '！', '＂', '＇', '）', '，', '．', '：', '；', '？', '］',
            '｝', '｠', '｡', '｣', '､'
        };

        /// <summary>
        /// This list differs from char.IsWhiteSpace. U+200B and U+2060 count as whitespace here,
        /// while '\v', '\f', U+0085, U+2028, U+2029, U+202F and U+205F do not.
        /// </summary>
        private static char[] whiteSpace = new char[]
        {
            //Valid XML whitespaces:
            '\n', '\r', '\t', ' ',
            //Unicode whitespaces:
            '\u00A0', //non-breaking space
            '\u1680', //Ogham space mark
            '\u2000', //en quad
            '\u2001', //em quad
            '\u2002', //en space
            '\u2003', //em space
            '\u2004', //three-per-em space
            '\u2005', //four-per-em space
            '\u2006', //six-per-em space
            '\u2007', //figure space
            '\u2008', //punctuation space
            '\u2009', //thin space
            '\u200A', //hair space
            '\u200B', //zero-width space
            '\u2060', //Word Joiner, zero-width non-breaking space
            '\u3000', //ideographic space
        };

        /// <summary>
        /// Word delimiters.  This define a category of punctuation that are not either pre or post punctuation marks, but rather between-word punctuation marks.
        /// If a string is surrounded by this delimiter, then it's a word.
        /// </summary>
        private static char[] wordDelimiters = new char[]
        {
            '—', '―', '/',
        };

        /// <summary>
        /// These are characters that should be considered as letters (or numbers) only for word separation and matching purposes.
        /// This means that a string surrounded by these characters do not constitute a word as soon as there are letters around.
        /// E.g. the <c>_</c> symbol is used for joining words in unicode (and is not a prefix or suffix punct), but it's not found enclosing a word.
        /// </summary>
        private static char[] countableSymbol = new char[]
        {
            '_',
        };

        #endregion Character Data Definition

        #region Ranges
        /// <summary>
        /// Each start constant pairs with the end constant of the same number, and IsIdeograph
        /// tests each pair inclusively. A start must never exceed its end.
        /// </summary>
        private const char _rangeIdeograph1 = '\u1100';      // Hangul Jamo
        private const char _rangeIdeograph2 = '\u2E80';      // CJK Radicals Supplement
        private const char _rangeIdeograph3 = '\u2F00';      // Kangxi Radicals
        private const char _rangeIdeograph4 = '\u2FF0';      // Ideographic Description Characters
        private const char _rangeIdeograph5 = '\u3040';      // Hiragana
        private const char _rangeIdeograph6 = '\u30A0';      // Katakana
        private const char _rangeIdeograph7 = '\u3130';      // Hangul Compatibility Jamo
        private const char _rangeIdeograph8 = '\u31C0';      // CJK Strokes
        private const char _rangeIdeograph9 = '\u31F0';      // Katakana Phonetic Extensions
        private const char _rangeIdeograph10 = '\u3200';      // Enclosed CJK Letters and Months
        private const char _rangeIdeograph11 = '\u3300';      // CJK Compatibility
        private const char _rangeIdeograph12 = '\u3400';      // CJK Unified Ideographs Extension A
        private const char _rangeIdeograph13 = '\u4DC0';      // Yijing Hexagram Symbols
        private const char _rangeIdeograph14 = '\u4E00';      // CJK Unified Ideographs
        private const char _rangeIdeograph15 = '\uA000';      // Yi Syllables
        private const char _rangeIdeograph16 = '\uA490';      // Yi Radicals
        private const char _rangeIdeograph17 = '\uA700';      // Modifier Tone Letters
        private const char _rangeIdeograph18 = '\uAC00';      // Hangul Syllables
        private const char _rangeIdeograph19 = '\uF900';      // CJK Compatibility Ideographs
        private const char _rangeIdeograph20 = '\uFF61';      // Halfwidth CJK Punctuation
        private const char _rangeIdeograph21 = '\uFF65';      // Halfwidth Katakana
        private const char _rangeIdeograph22 = '\uFFA0';      // Halfwidth Hangul

        /// <summary>
        /// Changing an end without its start, or the reverse, widens or empties that block with no
        /// error.
        /// </summary>
        private const char _rangeIdeograph1End = '\u11FF';      // Hangul Jamo
        private const char _rangeIdeograph2End = '\u2EFF';      // CJK Radicals Supplement
        private const char _rangeIdeograph3End = '\u2FDF';      // Kangxi Radicals
        private const char _rangeIdeograph4End = '\u2FFF';      // Ideographic Description Characters
        private const char _rangeIdeograph5End = '\u309F';      // Hiragana
        private const char _rangeIdeograph6End = '\u30FF';      // Katakana
        private const char _rangeIdeograph7End = '\u318F';      // Hangul Compatibility Jamo
        private const char _rangeIdeograph8End = '\u31EF';      // CJK Strokes
        private const char _rangeIdeograph9End = '\u31FF';      // Katakana Phonetic Extensions
        private const char _rangeIdeograph10End = '\u32FF';      // Enclosed CJK Letters and Months
        private const char _rangeIdeograph11End = '\u33FF';      // CJK Compatibility
        private const char _rangeIdeograph12End = '\u4DBF';      // CJK Unified Ideographs Extension A
        private const char _rangeIdeograph13End = '\u4DFF';      // Yijing Hexagram Symbols
        private const char _rangeIdeograph14End = '\u9FFF';      // CJK Unified Ideographs
        private const char _rangeIdeograph15End = '\uA48F';      // Yi Syllables
        private const char _rangeIdeograph16End = '\uA4CF';      // Yi Radicals
        private const char _rangeIdeograph17End = '\uA71F';      // Modifier Tone Letters
        private const char _rangeIdeograph18End = '\uD7AF';      // Hangul Syllables
        private const char _rangeIdeograph19End = '\uFAFF';      // CJK Compatibility Ideographs
        private const char _rangeIdeograph20End = '\uFF64';      // Halfwidth CJK Punctuation
        private const char _rangeIdeograph21End = '\uFF9F';      // Halfwidth Katakana
        private const char _rangeIdeograph22End = '\uFFDC';      // Halfwidth Hangul
        #endregion Ranges
    }
}
