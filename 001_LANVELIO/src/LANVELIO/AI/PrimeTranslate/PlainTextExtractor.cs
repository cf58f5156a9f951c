/*
 * Gets the plain text of a segment or paragraph. Each of its top-level markup items is passed to
 * one SegmentPlainTextVisitor, and the text that visitor gathered is returned.
 */
using System.Collections.Generic;
using LANVELIO.AI.PrimeTranslate.Integration;
using Sdl.FileTypeSupport.Framework.BilingualApi;

namespace LANVELIO.AI.PrimeTranslate
{
    /// <summary>
    /// The plain text of a segment or paragraph, taken with SegmentPlainTextVisitor.
    /// </summary>
    internal class PlainTextExtractor
    {
        /// <summary>
        /// A segment and a paragraph are both sequences of markup items, so either one is kept here
        /// as the same enumeration.
        /// </summary>
        private readonly IEnumerable<IAbstractMarkupData> _items;

        public PlainTextExtractor(ISegment segment)
        {
            _items = segment;
        }

        public PlainTextExtractor(IParagraph paragraph)
        {
            _items = paragraph;
        }

        public string Text()
        {
            SegmentPlainTextVisitor visitor = new SegmentPlainTextVisitor();
            foreach (IAbstractMarkupData item in _items)
            {
                item.AcceptVisitor(visitor);
            }
            return visitor.Text;
        }
    }
}
