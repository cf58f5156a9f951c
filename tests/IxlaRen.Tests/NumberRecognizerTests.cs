using System.Linq;
using IxlaRen.AutoTranslators;
using IxlaRen.Core_Structures;
using Xunit;

namespace IxlaRen.Tests
{
    public class NumberRecognizerTests
    {
        private static string[] Convert(string sourceLang, string targetLang, string text)
        {
            NumberRecognizer recognizer = new NumberRecognizer(new ImmersiveNumberSettings(sourceLang), new ImmersiveNumberSettings(targetLang));
            return recognizer.Lookup(SegmentBuilder.CreateFromString(text)).OrderBy(h => h.StartPosInSegment.Value)
                .Select(h => h.SourceNumberPart + "->" + h.TargetNumberPart).ToArray();
        }

        [Fact]
        public void I10_EnglishNumberComesOutInGermanFormat()
        {
            NumberRecognizer recognizer = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"));

            NumberHit hit = recognizer.Lookup(SegmentBuilder.CreateFromString("Total: 1,234.5 units")).Single();

            Assert.Equal("1,234.5", hit.SourceNumberPart);
            Assert.Equal("1.234,5", hit.TargetNumberPart);
            Assert.Equal("1.234,5", hit.GetTooltip());
            Assert.Equal(7, hit.StartPosInSegment.Value);
            Assert.True(hit.IsReallyNumber());
        }

        [Fact]
        public void TargetSymbolsSignsAndUnitsAreApplied()
        {
            Assert.Equal(new[] { "1,234,567.25->1\u00A0234\u00A0567,25", "12.5->12,5" }, Convert("eng", "fre", "Pay $1,234,567.25 or -12.5 now"));
            Assert.Equal(new[] { "1.234,5->1'234.5" }, Convert("ger", "ger-CH", "Es sind 1.234,5 kg"));
            Assert.Equal(new[] { "12345->12345" }, Convert("eng", "ger", "Order 12345 pcs"));
        }

        [Fact]
        public void NumbersInTheWrongSourceFormatAreNotReformatted()
        {
            NumberHit hit = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"))
                .Lookup(SegmentBuilder.CreateFromString("Total 1.234,5 units")).Single();

            Assert.False(hit.IsReallyNumber());
            Assert.Equal("1.234,5", hit.TargetNumberPart);
        }

        [Fact]
        public void MultiplicationsBecomeOneHit()
        {
            NumberHit hit = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"))
                .Lookup(SegmentBuilder.CreateFromString("Size 2.5 x 4 m")).Single();

            Assert.Equal(NumberHit.NumberType.XNumber, hit.NumberStructure.OriginalGroupType);
            Assert.Equal("2,5 x 4 m", hit.TargetNumberPart);
        }

        [Fact]
        public void MissingSettingsLeaveTheRecognizerInert()
        {
            Assert.Null(new NumberRecognizer(null, new ImmersiveNumberSettings("ger")).Lookup(SegmentBuilder.CreateFromString("1,234.5")));
        }
    }
}
