namespace IxlaRen
{
    /// <summary>
    /// Static class for unicode marker characters.
    /// </summary>
    public static class Marker
    {
        /// <summary>
        /// Replacement tag for object replacements ('￼').
        /// </summary>
        public const char STAG = '￼';

        /// <summary>
        /// Replacement tag for inline code ('�').
        /// </summary>
        public const char ITAG = '�';

        /// <summary>
        /// The char '‪' (LTR directional mark).
        /// Used as Bidirectional marker to control text direction.
        /// </summary>
        public const char LeftToRightEmbedding = '\u202A';

        /// <summary>
        /// The char '‫' (RTL directional mark).
        /// Used as Bidirectional marker to control text direction.
        /// </summary>
        public const char RightToLeftEmbedding = '\u202B';

        /// <summary>
        /// The char '‭‪' (LTR directional mark).
        /// Used as Bidirectional marker to control text direction.
        /// </summary>
        public const char LeftToRightOverride = '\u202D';

        /// <summary>
        /// The char '‮' (RTL directional mark).
        /// Used as Bidirectional marker to control text direction.
        /// </summary>
        public const char RightToLeftOverride = '\u202E';

        /// <summary>
        /// The char '‬' (PDF directional mark).
        /// Used as Bidirectional marker to control text direction.
        /// </summary>
        public const char PopDirectionalFormatting = '\u202C';

        /// <summary>
        /// The char '‎‎' (LTR directional mark).
        /// Used as Bidirectional marker to control text direction (without width).
        /// </summary>
        public const char LeftToRightMarkZeroWidth = '\u200E';

        /// <summary>
        /// The char '‏' (RTL directional mark).
        /// Used as Bidirectional marker to control text direction (without width).
        /// </summary>
        public const char RightToLeftMarkZeroWidth = '\u200F';

        /// <summary>
        /// True if the char <i>c</i> is a Bidirectional marker.
        /// </summary>
        public static bool IsBidirectionalMarker(char c)
        {
            // The cases must match BidirectionalDirectives exactly, so a marker added to one list
            // needs adding to the other.
            switch (c)
            {
                case LeftToRightEmbedding:
                case RightToLeftEmbedding:
                case LeftToRightOverride:
                case RightToLeftOverride:
                // Embedding, override and pop directives occupy U+202A to U+202E. The zero-width
                // marks below are U+200E and U+200F.
                case PopDirectionalFormatting:
                case LeftToRightMarkZeroWidth:
                case RightToLeftMarkZeroWidth:
                    return true;
                // STAG, ITAG and every other char return false, including Unicode format chars not
                // listed above.
                default:
                    return false;
            }
        }

        /// <summary>
        /// These markers are just for debdugging purposes.
        /// Other usages are discouraged.
        /// </summary>
        public static readonly char[] BidirectionalDirectives =
        {
            LeftToRightEmbedding,
            RightToLeftEmbedding,
            LeftToRightOverride,
            RightToLeftOverride,
            PopDirectionalFormatting,
            LeftToRightMarkZeroWidth,
            RightToLeftMarkZeroWidth
        };
    }
}
