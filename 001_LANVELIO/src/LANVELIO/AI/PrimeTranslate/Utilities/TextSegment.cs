/*
 * Pairs a TagType with its text; ToString returns only Content, so printing or joining segments
 * drops the type.
 */
using System;

namespace LANVELIO.AI.PrimeTranslate.Utilities
{
    internal class TextSegment
    {
        public TagType Type { get; set; }
        public string Content { get; set; }

        public TextSegment(TagType type, string content)
        {
            Type = type;
            Content = content;
        }

        public override string ToString()
        {
            return Content;
        }
    }
}
