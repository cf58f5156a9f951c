/*
 * Pairs a formatted character with an index of any caller-chosen type, both fixed at construction.
 */
namespace IxlaRen
{
    public class FormattedCharWithIndex<TIndex>
    {
        public readonly FormattedChar Value;
        public readonly TIndex Index;

        public FormattedCharWithIndex(IxlaRen.FormattedChar value, TIndex index)
        {
            this.Value = value;
            this.Index = index;
        }
    }
}
