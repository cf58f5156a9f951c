/*
 * Holds a span given by a start and a length, with End derived as the exclusive bound; the
 * one-argument constructor makes a span of length one.
 */
namespace IxlaRen
{
    public class AnalyzedSegmentElement
    {
        public int End { get { return Start + Length; } }
        public int Length { get; private set; }
        public int Start { get; private set; }

        public AnalyzedSegmentElement(int start) { Start = start; Length = 1; }

        public AnalyzedSegmentElement(int start, int length) { Start = start; Length = length; }
    }
}
