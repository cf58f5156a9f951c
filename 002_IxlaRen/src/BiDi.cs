using System.Text;

namespace IxlaRen
{
    /// <summary>
    /// Bidirectional text helpers.
    /// </summary>
    public static class BiDi
    {
        /// <summary>
        /// Wraps each run whose direction differs from the paragraph direction in an embedding:
        /// RLE ... PDF for an RTL run in LTR text, LRE ... PDF for an LTR run in RTL text.
        /// Characters are only added, never removed, so the caller can match the result against
        /// the original text. charInRtlRange has one entry per character of text.
        /// </summary>
        public static string AdjustRTL(string text, bool globalRtl, bool[] charInRtlRange)
        {
            StringBuilder sb = new StringBuilder(text.Length + 8);
            bool inEmbedding = false;
            for (int i = 0; i < text.Length; i++)
            {
                bool differs = charInRtlRange[i] != globalRtl;
                if (differs && !inEmbedding)
                    sb.Append(globalRtl ? Marker.LeftToRightEmbedding : Marker.RightToLeftEmbedding);
                else if (!differs && inEmbedding)
                    sb.Append(Marker.PopDirectionalFormatting);
                inEmbedding = differs;
                sb.Append(text[i]);
            }
            if (inEmbedding)
                sb.Append(Marker.PopDirectionalFormatting);
            return sb.ToString();
        }
    }
}
