using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxlaRen;
using IxlaRen.AutoTranslators;

namespace IxlaRenExample
{
    /// <summary>
    /// Builds a segment from the text given as arguments and prints what auto-translation, the
    /// non-translatable list and number recognition find in it (English source, German target).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Returns 1 when no arguments are given, 0 after the lookups run, or whatever
        /// SettingsWindow.Run returns in settings mode.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // "--settings" switches mode only when it is the sole argument; next to other words it
            // is read as source text.
            if (args.Length == 1 && args[0] == "--settings")
                return SettingsWindow.Run();
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: IxlaRenExample.exe <source text> | --settings");
                return 1;
            }
            // Separate arguments are joined with single spaces, so "a b" typed unquoted gives the
            // same segment text as "a b" quoted.
            RunLookups(string.Join(" ", args));
            return 0;
        }

        private static void RunLookups(string text)
        {
            Segment segment = SegmentBuilder.CreateFromString(text);
            Console.WriteLine("Segment: " + segment.FinalPlainText);

            AutoTranslationData data = new AutoTranslationData();
            data.CreateDefaultData(new LanguagePair("eng", "ger"));
            CultureInfo target = new CultureInfo("de-DE");
            data.LoadDefaultDateTimeData(new CultureInfo("en-US"), target, new DefaultDateTimePatterns(target), true, false);
            // The same highlights list is passed by ref to the auto-translation lookup and then to
            // the non-translatable lookup.
            List<Highlight> highlights = new List<Highlight>();
            using (AutoTranslationHandler handler = new AutoTranslationHandler(data, true, "ger"))
            {
                // OrderBy runs lazily, so this enumeration stays inside the using block. A hit
                // whose StartPosInSegment has no value throws InvalidOperationException when it is
                // sorted.
                foreach (AutoTranslatableHit hit in handler.Lookup(segment, ref highlights).OrderBy(h => h.StartPosInSegment.Value))
                    Console.WriteLine("Auto-translation @" + hit.StartPosInSegment + ": " + hit.S1 + " -> " + hit.S2);
            }

            NonTranslatableData nonTranslatables = new NonTranslatableData { new NonTranslatableDataItem("IxlaRen"), new NonTranslatableDataItem("LANVELIO") };
            foreach (NonTranslatableHit hit in new NonTranslationHandler(nonTranslatables, "eng").Lookup(segment, ref highlights).OrderBy(h => h.StartPosInSegment.Value))
                Console.WriteLine("Non-translatable @" + hit.StartPosInSegment + ": " + hit.S1);

            NumberRecognizer numbers = new NumberRecognizer(new ImmersiveNumberSettings("eng"), new ImmersiveNumberSettings("ger"));
            foreach (NumberHit hit in numbers.Lookup(segment).OrderBy(h => h.StartPosInSegment.Value))
                Console.WriteLine("Number @" + hit.StartPosInSegment + ": " + hit.SourceNumberPart + " -> " + hit.TargetNumberPart);
        }
    }
}
