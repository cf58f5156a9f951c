/*
 * Carries two segments with a count, a flag and two formatted strings; all fields are read-only
 * and fixed when the constructor runs.
 */
namespace IxlaRen
{
    public class SegmentSplitResult
    {
        public readonly int NumOfStructuralTags1;
        public readonly bool LastCharIsStructTag;
        public readonly FormattedString EndingWS1;
        public readonly FormattedString StartingWS2;
        public readonly IxlaRen.Segment Part1;
        public readonly IxlaRen.Segment Part2;

        /// <summary>
        /// Internal, so only code in this assembly creates instances; each argument is stored as
        /// given, with no null checks.
        /// </summary>
        internal SegmentSplitResult(int numOfStructuralTags1, bool lastCharIsStructTag, FormattedString endingWS1, FormattedString startingWS2, IxlaRen.Segment part1, IxlaRen.Segment part2)
        {
            this.NumOfStructuralTags1 = numOfStructuralTags1;
            this.LastCharIsStructTag = lastCharIsStructTag;
            this.EndingWS1 = endingWS1;
            this.StartingWS2 = startingWS2;
            this.Part1 = part1;
            this.Part2 = part2;
        }
    }
}
