namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// A range of a segment (change-tracked positions) marked by a lookup hit, with the hit that
    /// supplies its tooltip.
    /// </summary>
    public class Highlight
    {
        public readonly CharRange Range;
        public readonly IHighlightSource Source;

        public Highlight(CharRange range, IHighlightSource source)
        {
            Range = range;
            Source = source;
        }
    }
}
