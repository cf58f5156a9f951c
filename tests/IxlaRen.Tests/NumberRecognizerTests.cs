/*
 * Tests NumberRecognizer with English source and German target number settings: each test builds a
 * plain segment, calls Lookup and checks the one hit it returns, or the null it returns when
 * source settings are missing.
 */
using System.Linq;
using IxlaRen.AutoTranslators;
using IxlaRen.Core_Structures;
using Xunit;

namespace IxlaRen.Tests
{
    public class NumberRecognizerTests
    {
        [Fact]
        public void EnglishNumberComesOutInGermanFormat()
        {
            NumberRecognizer recognizer = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"));

            // Single() also proves that the comma and the period inside "1,234.5" do not split the
            // number into several hits.
            NumberHit hit = recognizer.Lookup(SegmentBuilder.CreateFromString("Total: 1,234.5 units")).Single();

            Assert.Equal("1,234.5", hit.SourceNumberPart);
            // Going to German swaps the separators: the comma grouping thousands becomes a period
            // and the decimal period becomes a comma.
            Assert.Equal("1.234,5", hit.TargetNumberPart);
            Assert.Equal("1.234,5", hit.GetTooltip());
            // "Total: " is seven characters (five letters, the colon and a space), so the hit
            // starts at index 7.
            Assert.Equal(7, hit.StartPosInSegment.Value);
            Assert.True(hit.IsReallyNumber());
        }

        [Fact]
        public void NumbersInTheWrongSourceFormatAreNotReformatted()
        {
            NumberHit hit = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"))
                .Lookup(SegmentBuilder.CreateFromString("Total 1.234,5 units")).Single();

            // "1.234,5" is still found but does not fit English rules, so it is flagged as not
            // really a number and its target is left exactly as written.
            Assert.False(hit.IsReallyNumber());
            Assert.Equal("1.234,5", hit.TargetNumberPart);
        }

        [Fact]
        public void MultiplicationsBecomeOneHit()
        {
            NumberHit hit = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"))
                .Lookup(SegmentBuilder.CreateFromString("Size 2.5 x 4 m")).Single();

            // "2.5 x 4 m" is grouped into one multiplication hit: the decimal of 2.5 is converted
            // while " x 4 m" is carried into the target unchanged.
            Assert.Equal(NumberHit.NumberType.XNumber, hit.NumberStructure.OriginalGroupType);
            Assert.Equal("2,5 x 4 m", hit.TargetNumberPart);
        }

        [Fact]
        public void MixedHitEndingTheSegmentWithAPeriodHasVeryLowPriorityAfterLeadingSpaces()
        {
            NumberHit hit = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"))
                .Lookup(SegmentBuilder.CreateFromString("  Model A12.")).Single();

            Assert.Equal(NumberHit.NumberType.VeryLowPriorityMixed, hit.NumberStructure.OriginalGroupType);
        }

        [Fact]
        public void MissingSettingsLeaveTheRecognizerInert()
        {
            // Without source settings, Lookup gives null rather than an empty sequence, so callers
            // must check for null before enumerating.
            Assert.Null(new NumberRecognizer(null, new ImmersiveNumberSettings("ger")).Lookup(SegmentBuilder.CreateFromString("1,234.5")));
        }
    }
}
