/*
 * Finds numbers in a segment's final plain text and turns them into NumberHit objects, both for
 * normal lookups and for QA checks. The text is first split into tag-free ranges. Each range is
 * scanned with shared static patterns (grouped, ungrouped, other, enclosed symbols) and with
 * per-instance mixed and English leading-dot patterns, and each match is parsed into sign,
 * currency prefix, integer digits, decimal digits and trailing unit. Overlapping hits are then
 * pruned, hits other than Symbols and MixedAnything go to NumberTransformer when target formatting
 * is on, chains like "3 x 4" become XNumber hits, and one best hit per start is kept. The repDict
 * field is instance state that carries matched texts from one call into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;

using IxlaRen.Core_Structures;
using IxlaRen;

namespace IxlaRen.AutoTranslators
{
    public class NumberRecognizer_Impl
    {
        #region PatternData

        /// <summary>
        /// A stretch of the final plain text lying between tags, with surrounding whitespace
        /// trimmed. StartPos is the plain-text index of RangeText's first character, so a match
        /// index inside RangeText plus StartPos gives the match's position in the whole plain text.
        /// </summary>
        private class NoTagRange
        {
            public readonly int StartPos;
            public readonly string RangeText;

            public NoTagRange(int startPos, string rangeText)
            {
                StartPos = startPos;
                RangeText = rangeText;
            }
        }

        /// <summary>
        /// Pairs a compiled pattern with the NumberType that addMoreMatches starts from for its
        /// matches; per match, that type may still be lowered to Other or VeryLowPriorityMixed.
        /// </summary>
        private class LookupPattern
        {
            public Regex Pattern { get; private set; }
            public NumberHit.NumberType NumberType { get; private set; }

            public LookupPattern(Regex pattern, NumberHit.NumberType numberType)
            {
                Pattern = pattern;
                NumberType = numberType;
            }
        }

        private ImmersiveNumberSettings targetNumberSettings;
        /// <summary>
        /// Target-side settings. FormatNumbers decides in makeNumberHitFromMatch whether Grouped
        /// and UnGrouped matches are split into parts, and the lookups pass these settings to
        /// NumberTransformer. A new value takes effect on the next lookup.
        /// </summary>
        public ImmersiveNumberSettings TargetNumberSettings
        {
            get { return targetNumberSettings; }
            set { targetNumberSettings = value; }
        }

        /// <summary>
        /// Source-side settings. LanguageCode selects the mixed and English patterns in the
        /// constructor. DecimalSymbol and GroupingChar decide in isRightFormatInSource whether a
        /// Grouped or UnGrouped match keeps its type, and they set the decimal character used to
        /// split Grouped numbers.
        /// </summary>
        private ImmersiveNumberSettings sourceNumberSettings;

        /// <summary>
        /// Texts already matched by a pattern of a type other than Other, keyed by match value;
        /// isRepetition uses it to drop Other matches with the same text. Nothing in this class
        /// clears it, so entries survive across calls on the same instance.
        /// </summary>
        private Dictionary<string, Match> repDict = new Dictionary<string, Match>();

        /// <summary>
        /// Patterns run by findNumbers in list order, filled once by the static constructor. The
        /// order matters because isRepetition only records values from non-Other patterns met
        /// earlier, and sequence1, typed Other, comes last.
        /// </summary>
        private static List<LookupPattern> lookupRegexes = new List<LookupPattern>();
        //Dezimaltrenner Punkt oder Komma, 0 bis n Gruppen mit Punkt/oder Komma getrennt, Integer-Angabe angehängt mit Punkt/Komma getrennt. 
        //Trennzeichen nicht im Integer enthalten. Trennzeichen vorhanden. 

        private static List<LookupPattern> QARegexes = new List<LookupPattern>();

        /// <summary>
        /// Digits with at most one fraction part after a comma or a dot, e.g. "12", "12,5" or
        /// "12.5"; group separators are not allowed.
        /// </summary>
        private static string ungroupedfractions = @"\p{N}+([,\.]\p{N}+){0,1}";

        /// <summary>
        /// Each of the six grouped forms needs one to three leading digits, at least one
        /// three-digit group and an optional fraction. This one groups by comma with a dot
        /// fraction, e.g. "1,234,567.89".
        /// </summary>
        private static string groupedfractions1 = @"\p{N}{1,3}([,]\p{N}{3})+([\.]\p{N}+){0,1}";

        /// <summary>
        /// Groups by dot with a comma fraction, e.g. "1.234.567,89".
        /// </summary>
        private static string groupedfractions2 = @"\p{N}{1,3}([\.]\p{N}{3})+([,]\p{N}+){0,1}";

        /// <summary>
        /// Groups by a space or a no-break space with a dot fraction, e.g. "1 234.5".
        /// </summary>
        private static string groupedfractions3 = @"\p{N}{1,3}([ \u00A0]\p{N}{3})+([\.]\p{N}+){0,1}";

        /// <summary>
        /// Groups by a space or a no-break space with a comma fraction, e.g. "1 234,5".
        /// </summary>
        private static string groupedfractions4 = @"\p{N}{1,3}([ \u00A0]\p{N}{3})+([,]\p{N}+){0,1}";

        /// <summary>
        /// Groups by an apostrophe or one of four apostrophe-like quote marks, with a comma
        /// fraction.
        /// </summary>
        private static string groupedfractions5 = @"\p{N}{1,3}([\'\u02bb\u02bc\u2018\u2019]\p{N}{3})+([,]\p{N}+){0,1}";

        /// <summary>
        /// Groups by the same apostrophe set with a dot fraction, e.g. "1'234.5".
        /// </summary>
        private static string groupedfractions6 = @"\p{N}{1,3}([\'\u02bb\u02bc\u2018\u2019]\p{N}{3})+([\.]\p{N}+){0,1}";

        /// <summary>
        /// Assembled by each instance constructor from the source language and compiled at once
        /// into mixedWhateverPattern. Later constructions overwrite this static string, but
        /// instances already built keep their compiled pattern.
        /// </summary>
        private static string mixedWhatEver;

        private static string exceptions = "";

        /// <summary>
        /// Two or more digit runs joined by commas or dots, with no sign, currency or unit, e.g.
        /// "1.2.3". Its hits are typed Other.
        /// </summary>
        private static string sequence1 = @"\p{N}+([,\.]\p{N}+)+";

        /// <summary>
        /// A dot followed by digits, e.g. ".5". It is used only through
        /// engZeroFractionWithMeasurement, which applies to English sources.
        /// </summary>
        private static string engZeroFraction = "\\.\\d+";

        /// <summary>
        /// The leading-dot pattern wrapped in the same currency/sign prefix and unit suffix as the
        /// other number patterns. The static constructor builds it, and that constructor runs
        /// before any instance constructor reads it.
        /// </summary>
        private static string engZeroFractionWithMeasurement;

        /// <summary>
        /// Per-instance pattern for tokens that mix at least one digit with letters, slashes, dots,
        /// asterisks and dashes. Its hits are typed MixedAnything, and transformAllNumbers never
        /// reformats them.
        /// </summary>
        private LookupPattern mixedWhateverPattern;

        /// <summary>
        /// Set only when the source language code starts with "eng"; when it is null, findNumbers
        /// skips the leading-dot pattern. This field and the QA field wrap the same Regex.
        /// </summary>
        private LookupPattern engZeroFractionNumbersPattern;

        private LookupPattern engZeroFractionNumbersPatternQA;

        /// <summary>
        /// Runs of characters from the three listed symbol ranges. Its hits are typed Symbols, and
        /// the pattern is added to lookupRegexes only.
        /// </summary>
        private static string enclosedNumerals = @"[①-⒛⓪-⓿❶-❾]+";

        /// <summary>
        /// Optional unit suffix: an optional whitespace, then either a unit token that must be
        /// followed by a word boundary or the end of the text, or one of the single symbols in the
        /// last group. The boundary keeps "5 mangoes" from taking "m" as a unit, so only "5"
        /// matches. Alternatives are tried in order, which is why "mm/min" is listed before "mm"
        /// and "mm" before "m".
        /// </summary>
        private static string measurements = @"(\s?(((Ω|yd|W\/m²|W\/m2|VAC|VA|V\/max|V\/m|V\/EN|V|us|um|ul\/min|ug|U\/min|TB|t\/h|sec|rpm|px|pt|PS|ppm|pmol\/L|pF|pcs|Pa|oz|Onm|Ohm|ohm|ºC|oC|ns|Nl\/min|Nl\/h|ng\/ml|ng\/L|nF|N\/mm²|N\/mm2|MWh|MWe|MW|MVA|mV\/min|mV|mTc|mT\/m|ms|mR\/h|mph|MPa|MP|mol\/L|mOhm|mmol\/l|mmHg|mm³|mm3|mm²|mm2|mm\/min|mm\/m|mm\/hr|mm|ml\/s|ml\/min|ml\/l|ml\/hod|mJ\/mm2|mJ\/mm²|Mio|min|MHz|mH|mGy\/h|mg\/qm|mg\/ml|mg\/m3|mg\/m³|mg\/l|mg\/kg|mg\/dl|mg\/d|mg|Mbit\/Sek|Mbit\/s|Mbit|mbar|MB\/s|mAs|mA\/V|mA|m³|m3|m²\/g|m2\/g|m²|m2|m\/sec|m\/s|m\/min|M\/L|m\/h|m|LP\/mm|lbs|lb|l\/s|l\/min|l\/h|kΩ|KWh\/m|kW|kVAr|kVA|kV\/IT|kV|ks|kr|kPa|kOhm|km\/h|km|KKV|KHz|kHz|kg\/t|kg\/min|kg\/m|kg\/h|kg|kbps|Kbit\/s|KB\/sec|kb\/s|K2|K²|K\/sec|K\/K|K|Hz|inch|in|hPa|HP|HA|h\/Tag|h\/a|h|Gy\/h|gr|GHz|ggr|Gbyte|Gbit\/s|Gb\/s|GB|g\/qm|g\/os|g\/min|g\/m2|g\/m²|g\/m|g\/l|g\/kg|g\/h|g\/g|g\/dl|ft|fr\/s|f\/s|F|dBA|dB|ct\/min|cm|cl|C\/h|bits|bit|bar|B\/s|amp|Ah|AC|³|²|µSv\/h|µS\/h|µS\/cm|µs|µm\/m|µm\/ft|µm|µL|µH|µGy\/s|µg\/ml|µg\/l|µA|°K\/h|°K|°F|°C\/W|°C\/sec|°C\/min|°C|°\/s)(\b|$))|(²|³|°|§§|§|€|¥|‴|″|′|˚|\$|%))){0,1}";
        
        /// <summary>
        /// One or more decimal digits; lookupSimpleNumbers compiles it afresh on each QA call.
        /// </summary>
        private static string justDigits = @"\d+";

        private static LookupPattern justDigitsPattern = new LookupPattern(new Regex(justDigits), NumberHit.NumberType.JustDigits);

        /// <summary>
        /// Currency and section signs that may stand directly before a number. The static
        /// constructor turns them into the optional one-character prefix class, and
        /// makeNumberHitFromMatch stores a leading one as preSign.
        /// </summary>
        private static char[] preNrSymbols = new char[] { '¥', '￥', '€', '£', '$', '§', }; //00A6 not included      

        /// <summary>
        /// Leading characters that makeNumberHitFromMatch records as the number's sign, unless a
        /// digit stands right before the match in the segment.
        /// </summary>
        private static char[] signChars = new char[] { '-', '-', '‒', '–', '+', '±', };

        private static char[] prePunct = new char[] { ' ', '"', '\''
                                                , '/', '(', '{', '['
                                                , '-', ':'
                                                , '—', '―'
                                                , '‘', '’', '‚'
                                                , '“', '”', '„', '‟'
                                                , '‵', '‶'
                                                , '¡', '¿', '«', '»'
                                                , '〈', '《', '「', '『', '【', '〔', '〖', '〘', '〚'
                                                , '〝', '〞', '〟', '〃'
                                                , '〰', '〜'
                                                , '﹙', '﹜', '﹞'
                                                , '＂', '＇', '＇', '［', '｛', '｟', '｢'
                                                , '\u200E', '\u200F'
                                                , 'x', 'X'
        };

        private static char[] postPunct = new char[] { ' ', '.', '?', '!', ':', ','
                                                , ';', '-', '"', '\'', '/', ')', '}', ']'
                                                , '‐', '‒', '–', '—', '―'
                                                , '‘', '’', '‚'
                                                , '“', '”',  '„', '‟'
                                                , '…' 
                                                , '′', '″'
                                                , '‼', '‽', '⁇', '⁈', '⁉', '«', '»'      
                                                , '。' , '、', '〉', '》', '」', '』'
                                                , '】', '〕',  '〗', '〙', '〛'
                                                , '〝', '〞', '〟', '〃'
                                                , '〰', '〜'  
                                                , '﹐', '﹑', '﹒', '﹔', '﹕', '﹖', '﹗', '﹘'
                                                , '﹚', '﹛', '﹝'
                                                ,  '！', '＂', '＇',  '）', '，', '．', '？', '］', '｝', '｠', '｡', '｣', '､'
                                                , '\u200E', '\u200F'
                                                , 'x', 'X'     
        };

        #endregion

        /// <summary>
        /// Both settings must be non-null, or an ArgumentException is thrown. The constructor
        /// builds the per-instance patterns from the source language: the mixed pattern always, and
        /// the leading-dot English pattern only for language codes starting with "eng".
        /// </summary>
        public NumberRecognizer_Impl(ImmersiveNumberSettings sourceNumberSettings, ImmersiveNumberSettings targetNumberSettings)
        {
            this.targetNumberSettings = targetNumberSettings;
            if (sourceNumberSettings == null || targetNumberSettings == null)
            {
                throw new ArgumentException("Source/Target settings cannot be null.");
            }

            this.sourceNumberSettings = sourceNumberSettings;

            // The two branches differ only in the extra "-" plus the exceptions text appended
            // inside both character classes for non-spacing languages. In either form, a comma may
            // appear before the last digit taken but not in the tail after it, so in "A4," the
            // comma is left out of the match.
            if (LanguageData.IsNonspacingLanguage(sourceNumberSettings.LanguageCode))
            {
                mixedWhatEver = "[\\\\/\\.,\\*\\-\\u2010\\u2013\\u2212\\u2014\\p{N}\\p{Ll}\\p{Lu}\\p{Lo}-" + exceptions + "]*\\p{N}[\\\\/\\.\\*\\-\\u2010\\u2013\\u2212\\u2014\\p{N}\\p{Ll}\\p{Lu}\\p{Lo}-" + exceptions + "]*";
            }
            else
            {
                mixedWhatEver = "[\\\\/\\.,\\*\\-\\u2010\\u2013\\u2212\\u2014\\p{N}\\p{Ll}\\p{Lu}\\p{Lo}]*\\p{N}[\\\\/\\.\\*\\-\\u2010\\u2013\\u2212\\u2014\\p{N}\\p{Ll}\\p{Lu}\\p{Lo}]*";
            }
            mixedWhateverPattern = new LookupPattern(new Regex(mixedWhatEver), NumberHit.NumberType.MixedAnything);

            // For other languages this pattern stays null, and both findNumbers and findQANumbers
            // skip it.
            if (sourceNumberSettings.LanguageCode.StartsWith("eng"))
            {
                var regex = new Regex(engZeroFractionWithMeasurement);
                engZeroFractionNumbersPattern = new LookupPattern(regex, NumberHit.NumberType.UnGrouped);
                engZeroFractionNumbersPatternQA = new LookupPattern(regex, NumberHit.NumberType.UnGrouped);
            }
        }

        /// <summary>
        /// Removes hits that would overlapp
        /// </summary>
        private List<NumberHit> RemovePlaceHoldersAndIntersectingEntries(List<NumberHit> hits, string segtext)
        {
            // Null passes through unchanged. Otherwise hits is sorted in place by ascending length
            // and walked from the end, so longer hits are taken first, and any hit overlapping one
            // already taken is dropped. Example: "1,234" at 0 (length 5) is kept, while "1" at 0
            // and "234" at 2 are dropped. Ranges are half-open, so hits that merely touch are both
            // kept.
            if (hits == null)
            {
                return hits;
            }

            List<NumberHit> withoutOverlappingHits = new List<NumberHit>();

            hits.Sort(delegate (NumberHit x, NumberHit y)
            {
                // Of two hits with the same length the one with the lower (better) type comes last and is kept.
                return x.LengthInSegment != y.LengthInSegment ? x.LengthInSegment.CompareTo(y.LengthInSegment) : y.NumberStructure.OriginalGroupType.CompareTo(x.NumberStructure.OriginalGroupType);
            });

            NumberHit hit = null;

            for (int i = hits.Count - 1; i >= 0; i--)
            {
                hit = hits[i];

                bool toadd = true;

                for (int j = 0; j < withoutOverlappingHits.Count; j++)
                {
                    // Two ranges overlap when each one starts before the other one ends.
                    if (hit.StartPosInSegment + hit.LengthInSegment > withoutOverlappingHits[j].StartPosInSegment && hit.StartPosInSegment < withoutOverlappingHits[j].StartPosInSegment + withoutOverlappingHits[j].LengthInSegment)
                    {
                        toadd = false;
                        break;
                    }
                }
                if (toadd)
                {
                    withoutOverlappingHits.Add(hit);
                }
            }

            return withoutOverlappingHits;
        }

        /// <summary>
        /// Runs once, before any instance exists. It builds the shared prefix (at most one currency
        /// or section symbol, then at most one sign among hyphen, en dash, U+2012, plus-minus and
        /// plus) and appends the measurements suffix to the ungrouped form, the six grouped forms
        /// and the English leading-dot form. For example, "€12.5 kg" is a single ungrouped match.
        /// </summary>
        static NumberRecognizer_Impl()
        {
            StringBuilder sb = new StringBuilder("[");

            foreach (char c in preNrSymbols)
            {
                sb.Append(c);
            }
            
            string prefixsegment = sb.ToString()  + @"]{0,1}[\-–\u2012\u00b1\+]{0,1}";

            string appendsegment = measurements;

            engZeroFractionWithMeasurement = prefixsegment + engZeroFraction + appendsegment;
            // The enclosed-symbol pattern goes first and into lookupRegexes only, so QA lookups
            // never produce Symbols hits.
            lookupRegexes.Add(new LookupPattern( new Regex(enclosedNumerals), NumberHit.NumberType.Symbols));


            // Each number pattern is compiled once, and the same Regex object is placed in both
            // lists.
            Regex summand1 = new Regex(prefixsegment + ungroupedfractions + appendsegment);
            lookupRegexes.Add(new LookupPattern(summand1, NumberHit.NumberType.UnGrouped));
            QARegexes.Add(new LookupPattern(summand1, NumberHit.NumberType.UnGrouped));

            Regex summand2 = new Regex(prefixsegment + groupedfractions1 + appendsegment);
            lookupRegexes.Add(new LookupPattern(summand2, NumberHit.NumberType.Grouped));
            QARegexes.Add(new LookupPattern(summand2, NumberHit.NumberType.Grouped));

            Regex summand3 = new Regex(prefixsegment + groupedfractions2 + appendsegment);
            lookupRegexes.Add(new LookupPattern(summand3, NumberHit.NumberType.Grouped));
            QARegexes.Add(new LookupPattern(summand3, NumberHit.NumberType.Grouped));

            Regex summand4 = new Regex(prefixsegment + groupedfractions3 + appendsegment);
            lookupRegexes.Add(new LookupPattern(summand4, NumberHit.NumberType.Grouped));
            QARegexes.Add(new LookupPattern(summand4, NumberHit.NumberType.Grouped));

            Regex summand5 = new Regex(prefixsegment + groupedfractions4 + appendsegment);
            lookupRegexes.Add(new LookupPattern(summand5, NumberHit.NumberType.Grouped));
            QARegexes.Add(new LookupPattern(summand5, NumberHit.NumberType.Grouped));

            Regex summand6 = new Regex(prefixsegment + groupedfractions5 + appendsegment);
            lookupRegexes.Add(new LookupPattern(summand6, NumberHit.NumberType.Grouped));
            QARegexes.Add(new LookupPattern(summand6, NumberHit.NumberType.Grouped));

            Regex summand7 = new Regex(prefixsegment + groupedfractions6 + appendsegment);
            lookupRegexes.Add(new LookupPattern(summand7, NumberHit.NumberType.Grouped));
            QARegexes.Add(new LookupPattern(summand7, NumberHit.NumberType.Grouped));

            // sequence1 gets no prefix or suffix and is typed Other. Being last in both lists lets
            // isRepetition drop its matches whose text an earlier non-Other pattern already
            // produced.
            Regex summand8 = new Regex(sequence1);
            lookupRegexes.Add(new LookupPattern(summand8, NumberHit.NumberType.Other));
            QARegexes.Add(new LookupPattern(summand8, NumberHit.NumberType.Other));
        }

        /// <summary>
        /// Public entry for normal recognition. It hands the segment, the private lookup routine
        /// and performOnOriginalView to ChangeTrackedLookupExecuter.Instance, and returns what that
        /// call yields.
        /// </summary>
        public NumberHit[] Lookup(Segment lookupSegment, bool performOnOriginalView = false)
        {
            return ChangeTrackedLookupExecuter.Instance.Lookup(lookupSegment, lookup, performOnOriginalView);
        }

        /// <summary>
        /// The order of steps matters. Tags are split out first, so no match spans a tag. Overlaps
        /// are removed before transformation. getXNumbers concatenates each hit's TargetText, so it
        /// reads whatever transformAllNumbers left there. makeBestHits runs last, so XNumber hits
        /// can displace the numbers they contain.
        /// </summary>
        private List<NumberHit> lookup(Segment lookupSegment)
        {
            List<NoTagRange> ranges = splitByTags(lookupSegment);

            List<NumberHit> hits = findNumbers(lookupSegment, ranges);

            if (hits != null)
            {
                for (int i = 0; i < hits.Count; i++)
                {
                    NumberHit hit = hits[i];

                    // A MixedAnything or JustDigits hit made only of decimal digits, e.g. "123",
                    // is retyped UnGrouped so later steps treat it as an ordinary number. An empty
                    // SourceNumberPart also counts as all digits. Its structure still holds the
                    // whole text as the integer part, because makeNumberHitFromMatch did not split
                    // it.
                    if (hit.NumberStructure.OriginalGroupType == NumberHit.NumberType.MixedAnything || hit.NumberStructure.OriginalGroupType == NumberHit.NumberType.JustDigits)
                    {
                        bool allDigits = true;

                        for (int j = 0; j < hit.SourceNumberPart.Length; j++)
                        {
                            if (!char.IsDigit(hit.SourceNumberPart[j]))
                            {
                                allDigits = false;
                                break;
                            }
                        }

                        if (allDigits)
                        {
                            hit.NumberStructure.OriginalGroupType = NumberHit.NumberType.UnGrouped;
                        }
                    }
                }
            }
            
            // The returned list replaces hits; the sort inside also reorders the list passed in.
            hits = RemovePlaceHoldersAndIntersectingEntries(hits, lookupSegment.FinalView.PlainText);

            transformAllNumbers(hits, targetNumberSettings);

            // getXNumbers may append XNumber hits to the list it is given and then re-sorts that
            // list.
            getXNumbers(lookupSegment, ref hits);

            return makeBestHits(hits);
        }

        /// <summary>
        /// QA variant. It runs the QA pattern list, then prunes overlaps and transforms like
        /// lookup, but builds no X chains and does not retype all-digit mixed hits. transformedHits
        /// ends sorted by descending start, and justDigits holds every plain digit run. Both lists
        /// are moved into change-tracked positions last, so the sort uses final-view positions.
        /// </summary>
        public void LookupForQA(Segment lookupSegment, out List<NumberHit> transformedHits, out List<NumberHit> justDigits)
        {
            List<NoTagRange> ranges = splitByTags(lookupSegment);

            List<NumberHit> hits = findQANumbers(lookupSegment, ranges);

            hits = RemovePlaceHoldersAndIntersectingEntries(hits, lookupSegment.FinalView.PlainText); 

            transformAllNumbers(hits, targetNumberSettings);

            // makeBestHits keeps one hit per start and drops nested hits, as in lookup.
            transformedHits = makeBestHits(hits);

            transformedHits.Sort(delegate (NumberHit x, NumberHit y)
            {
                return y.StartPosInSegment.CompareTo(x.StartPosInSegment); //Important
            }); 

            // Digit runs are collected from the same tag-free ranges, independently of the pattern
            // hits, so a run like "12" can appear in both lists.
            justDigits = lookupSimpleNumbers(lookupSegment, ranges);

            correctQAHitPositions(lookupSegment, transformedHits);
            correctQAHitPositions(lookupSegment, justDigits);
        }

        /// <summary>
        /// For each hit, converts its final-view range to the change-tracked view, takes the
        /// matching subsegment, and lets the hit rewrite its own position data through
        /// IPositionTransformableHit. StartPosInSegment must have a value here, because .Value is
        /// read.
        /// </summary>
        private void correctQAHitPositions(Segment lookupSegment, List<NumberHit> hits)
        {
            //Move hit start and start of hit parts to change tracked view
            //Also update other start positions to adapt changed length
            foreach (NumberHit hit in hits)
            {
                CharRange finalRegionInChangeTrackedRange = lookupSegment.FinalRange2ChangeTrackedRange(IntRange.CreateFromStartLength(hit.StartPosInSegment.Value, hit.LengthInSegment));

                Segment changedHitSegment = lookupSegment.Subsegment(finalRegionInChangeTrackedRange);

                ((IPositionTransformableHit)hit).CorrectPositionRelatedData(finalRegionInChangeTrackedRange, changedHitSegment);
            }
        }

        /// <summary>
        /// Sorts in place with compareHitsAsTheyShouldAppear: ascending start; at an equal start,
        /// hits that are not VeryLowPriorityMixed come first, then longer hits, then the lower
        /// type.
        /// </summary>
        public static void SortHitsByStartPosAsc(NumberHit[] hits)
        {
            Array.Sort(hits, compareHitsAsTheyShouldAppear);
        }

        /// <summary>
        /// Collects raw, possibly overlapping hits for each tag-free range: every static pattern in
        /// list order, then the mixed pattern, then the English leading-dot pattern if present.
        /// Each pattern goes through the filtering overload of addMoreMatches.
        /// </summary>
        private List<NumberHit> findNumbers(Segment segment, List<NoTagRange> ranges)
        {
            List<NumberHit> hits = new List<NumberHit>();

            foreach (NoTagRange ntr in ranges)
            {
                foreach(LookupPattern lp in lookupRegexes)
                {
                    addMoreMatches(hits, segment, ntr, lp.Pattern, lp.NumberType);
                }

                addMoreMatches(hits, segment, ntr, mixedWhateverPattern.Pattern, mixedWhateverPattern.NumberType);

                if (engZeroFractionNumbersPattern != null)
                {
                    addMoreMatches(hits, segment, ntr, engZeroFractionNumbersPattern.Pattern, engZeroFractionNumbersPattern.NumberType);
                }
            }
            return hits;
        }

        /// <summary>
        /// Same scan as findNumbers, but through the four-argument addMoreMatches, which types
        /// every match Grouped and applies no repetition, word, format or currency filter.
        /// </summary>
        private List<NumberHit> findNumbersForHidding(Segment segment, List<NoTagRange> ranges)
        {
            List<NumberHit> hits = new List<NumberHit>();

            foreach (NoTagRange ntr in ranges)
            {
                foreach (LookupPattern lp in lookupRegexes)
                {
                    addMoreMatches(hits, segment, ntr, lp.Pattern);
                }

                addMoreMatches(hits, segment, ntr, mixedWhateverPattern.Pattern);

                if (engZeroFractionNumbersPattern != null)
                {
                    addMoreMatches(hits, segment, ntr, engZeroFractionNumbersPattern.Pattern);
                }
            }
            return hits;
        }

        /// <summary>
        /// Like findNumbers, but it uses QARegexes, so no enclosed-symbol hits arise, and it uses
        /// the QA copy of the English pattern.
        /// </summary>
        private List<NumberHit> findQANumbers(Segment segment, List<NoTagRange> ranges)
        {
            List<NumberHit> hits = new List<NumberHit>();

            foreach (NoTagRange ntr in ranges)
            {
                foreach (LookupPattern lp in QARegexes)
                {
                    addMoreMatches(hits, segment, ntr, lp.Pattern, lp.NumberType);
                }

                addMoreMatches(hits, segment, ntr, mixedWhateverPattern.Pattern, mixedWhateverPattern.NumberType);

                if (engZeroFractionNumbersPatternQA != null)
                {
                    addMoreMatches(hits, segment, ntr, engZeroFractionNumbersPatternQA.Pattern, engZeroFractionNumbersPatternQA.NumberType);
                }
            }
            return hits;
        }

        /// <summary>
        /// A hit goes to NumberTransformer only when the settings ask for formatting and the hit is
        /// neither Symbols nor MixedAnything; every other type, Other and VeryLowPriorityMixed
        /// included, is passed on.
        /// </summary>
        private void transformAllNumbers(List<NumberHit> hits, ImmersiveNumberSettings numberSettings)
        {
            foreach (NumberHit hit in hits)
            {
                if (hit.NumberStructure.OriginalGroupType != NumberHit.NumberType.Symbols && hit.NumberStructure.OriginalGroupType != NumberHit.NumberType.MixedAnything && numberSettings.FormatNumbers)
                {
                    NumberTransformer.TransformNumberInHit(hit, numberSettings);
                }
            }
        }

        /// <summary>
        /// Merges chains of numbers joined by "x" or "X" into one XNumber hit appended to hits;
        /// e.g. "3 x 4" becomes a hit covering all five characters. Only Grouped, UnGrouped and
        /// Other hits take part, walked in ascending start order. A hit whose start equals the
        /// previous one's is skipped, so at each start only the longest is used. With fewer than
        /// two hits, nothing is done.
        /// </summary>
        private void getXNumbers(Segment source, ref List<NumberHit> hits)
        {
            if (hits == null || hits.Count < 2)
            {
                return;
            }

            List<NumberHit> tempHits = hits.FindAll(delegate (NumberHit h)
            {
                return h.NumberStructure.OriginalGroupType == NumberHit.NumberType.Grouped 
                || h.NumberStructure.OriginalGroupType == NumberHit.NumberType.UnGrouped 
                || h.NumberStructure.OriginalGroupType == NumberHit.NumberType.Other;
            });

            tempHits.Sort(compareHitsAsTheyShouldAppear);

            StringBuilder sb = new StringBuilder();

            // xComplete is true while no chain is open. start remembers the plain-text start of
            // the open chain's first number, and sb collects the chain's text.
            bool xComplete = true;
            int start = 0;

            List<NumberHit> add = new List<NumberHit>();

            int lastStart = -1;

            for (int i = 0; i < tempHits.Count; i++)
            {
                NumberHit h = tempHits[i];

                IntRange finalPlainTextRange = finalToFinalPlainTextRange(source, h);

                if (lastStart != finalPlainTextRange.Start)
                {
                    lastStart = finalPlainTextRange.Start;

                    int next = finalPlainTextRange.Start + finalPlainTextRange.Length;

                    // Text already in sb means this hit continues an open chain.
                    if (sb.Length != 0)
                    {
                        xComplete = false;
                    }

                    sb.Append(h.TargetText);

                    if (xComplete)
                    {
                        start = finalPlainTextRange.Start;
                    }

                    // After the number, at most one whitespace, then an x or X, then at most one
                    // more whitespace are taken; for "3 x 4" this appends " x " and moves next
                    // from 1 to 4.
                    if (next < source.FinalPlainText.Length && CharType.IsWhiteSpace(source.FinalPlainText[next]))
                    {
                        sb.Append(source.FinalPlainText[next]);
                        next++;
                    }

                    if (next < source.FinalPlainText.Length && char.ToUpper(source.FinalPlainText[next]) == 'X')
                    {
                        sb.Append(source.FinalPlainText[next]);
                        next++;

                        if (next < source.FinalPlainText.Length && CharType.IsWhiteSpace(source.FinalPlainText[next]))
                        {
                            sb.Append(source.FinalPlainText[next]);
                            next++;
                        }
                    }
                    else if (xComplete)
                    {
                        // A number with no following x and no open chain starts nothing and is
                        // forgotten.
                        sb.Clear();
                        continue;
                    }

                    // The chain continues only if some candidate starts exactly where the x and
                    // its spacing end; with "3 x 4", a hit at plain-text position 4 is looked for.
                    NumberHit nextHit = tempHits.Find(delegate (NumberHit hh)
                    {
                        IntRange nextFinalPlainTextRange = finalToFinalPlainTextRange(source, hh);
                        return nextFinalPlainTextRange.Start == next;
                    });

                    // The chain closes when this is the last candidate or nothing starts at next.
                    // Its range ends at the current number, and trailing x and whitespace are
                    // stripped from the text, so "3 x" followed by a word yields an XNumber
                    // covering just "3".
                    if (i == tempHits.Count - 1 || nextHit == null)
                    {
                        next = finalPlainTextRange.Start + finalPlainTextRange.Length;

                        for (int j = sb.Length - 1; sb[j] == 'x' || sb[j] == 'X' || CharType.IsWhiteSpace(sb[j]); j--)
                        {
                            sb.Remove(j, 1);
                        }

                        // For "3 x 4", start is 0 and next is 5, giving a five-character
                        // plain-text range that is mapped back to the final view.
                        IntRange withXFinal = SegmentExtensions.FinalPlainTextRange2FinalRange(source, IntRange.CreateFromStartLength(start, next - start));

                        // The chain's combined text becomes the integer part, with no decimals,
                        // sign, currency or unit.
                        NumberStructure xStructure = new NumberStructure(sb.ToString(), "", '\0', '\0', "", NumberHit.NumberType.XNumber);

                        Segment xSourceSegment = SegmentExtensions.Subsegment(source, withXFinal.Start, withXFinal.Length);
                        add.Add(new NumberHit(xSourceSegment, SegmentBuilder.CreateFromString(sb.ToString()), xSourceSegment.FinalView.PlainText, sb.ToString(), (CharIndex)withXFinal.Start,
                                        withXFinal.Length, xStructure));
                        sb.Clear();
                        xComplete = true;
                    }
                }

            }
            // The new XNumber hits sit alongside the numbers they cover; makeBestHits later keeps
            // the covering hit where one lies inside another.
            hits.AddRange(add);
            hits.Sort(compareHitsAsTheyShouldAppear);
        }

        /// <summary>
        /// Maps a hit's final-view start and length to the plain-text view, where getXNumbers reads
        /// the neighbouring characters.
        /// </summary>
        private IntRange finalToFinalPlainTextRange(Segment segment, NumberHit hit)
        {
            return SegmentExtensions.FinalRange2FinalPlainTextRange(segment, IntRange.CreateFromStartLength(hit.StartPosInSegment.Value, hit.LengthInSegment));
        }

        /// <summary>
        /// Turns one regex match into a NumberHit. rangeStart is the plain-text start of the range
        /// the match came from, so rangeStart + match.Index is the match's plain-text position,
        /// which is mapped back to the final view for the hit. When FormatNumbers is on, Grouped
        /// and UnGrouped matches are split into sign, currency prefix, integer digits, decimal
        /// digits and trailing unit; any other match keeps its whole text as the integer part.
        /// </summary>
        private NumberHit makeNumberHitFromMatch(Segment sourceSegment, Match match, NumberHit.NumberType type, int rangeStart, char sourceDecChar, char sourceGroupChar)
        {
            string decPart = "";
            string after = "";
            StringBuilder numbersBuilder = new StringBuilder();
            char sign = '\0';
            char preSign = '\0';
            int currentIndex = 0;
            string matchString = match.Value;
            Segment matchSegment = SegmentBuilder.CreateFromString(matchString);
            int rangeStartIndex = rangeStart + match.Index;
            int rangeEndIndex = match.Length;
            int rangeLength = rangeEndIndex;

            // Without target formatting, a Grouped or UnGrouped match is stored as Other with its
            // full text, in the same way as any non-number type.
            if ((type != NumberHit.NumberType.Grouped && type != NumberHit.NumberType.UnGrouped) || !targetNumberSettings.FormatNumbers)
            {
                IntRange originalRange = SegmentExtensions.FinalPlainTextRange2FinalRange(sourceSegment, IntRange.CreateFromStartLength(rangeStartIndex, rangeLength));

                Segment originalSegment = sourceSegment.Subsegment(originalRange.Start, originalRange.Length);

                if (!targetNumberSettings.FormatNumbers && (type == NumberHit.NumberType.Grouped || type == NumberHit.NumberType.UnGrouped))
                {
                    type = NumberHit.NumberType.Other;
                }

                return new NumberHit(originalSegment, matchSegment, originalSegment.FinalView.PlainText, matchSegment.FinalView.PlainText, (CharIndex)originalRange.Start, originalRange.Length, new NumberStructure(matchString, decPart, sign, preSign, after, type));
            }

            //Sign 
            if (!char.IsNumber(matchString[currentIndex]) && signChars.Contains(matchString[currentIndex]))
            {
                // A sign right after a digit in the segment is not taken as a sign. In "5-3", the
                // ungrouped pattern yields "5" and then "-3"; for "-3", the hit's range starts one
                // character later and covers only "3", while currentIndex still steps past the
                // "-".
                if (match.Index == 0 || !char.IsNumber(sourceSegment.FinalText[rangeStart + match.Index - 1].CharValue))
                {
                    sign = matchString[currentIndex];
                }
                else
                {
                    if (match.Index != 0)
                    {
                        rangeStartIndex = rangeStartIndex + 1;
                        rangeLength = rangeLength - 1;
                    }
                }

                currentIndex++;
            }

            //PreSign
            if (!char.IsNumber(matchString[currentIndex]) && preNrSymbols.Contains(matchString[currentIndex]))
            {
                // A currency or section sign at the current position becomes preSign and is
                // skipped; when one is present, after stays empty below.
                preSign = matchString[currentIndex];
                currentIndex++;
            }

            int numberStartIndex = currentIndex;

            //After Symbols and Letters
            int afterFirstCharSignIndex = rangeEndIndex - 1;

            // Walks back from the end of the match to its last digit, passing over a unit such as
            // " kg".
            while (afterFirstCharSignIndex >= 0 && !char.IsNumber(matchString[afterFirstCharSignIndex]))
            {
                afterFirstCharSignIndex--;
            }

            // A letter just before that digit means the digit belongs to a unit such as "m2", so
            // the walk continues back to the previous digit; for "12 m2" it stops on the "2" of
            // "12".
            if (afterFirstCharSignIndex > 1 && char.IsLetter(matchString[afterFirstCharSignIndex - 1]))
            {
                afterFirstCharSignIndex--;

                while (afterFirstCharSignIndex >= 0 && !char.IsNumber(matchString[afterFirstCharSignIndex]))
                {
                    afterFirstCharSignIndex--;
                }
            }

            if (preSign == 0)
            {
                // The unit starts right after the last number digit, skipping one whitespace if
                // present; in "12 m2", after is "m2".
                int afterStart = afterFirstCharSignIndex != matchString.Length - 1 && CharType.IsWhiteSpace(matchString[afterFirstCharSignIndex + 1]) ? afterFirstCharSignIndex + 2 : afterFirstCharSignIndex + 1;
                after = matchString.Substring(afterStart);
            }

            // numberEndIndex fixes the last digit of the number. The next loop moves back over
            // that final digit run to the character before it, which may be a decimal or group
            // separator.
            int numberEndIndex = afterFirstCharSignIndex;

            while (afterFirstCharSignIndex >= currentIndex && char.IsNumber(matchString[afterFirstCharSignIndex]))
            {
                afterFirstCharSignIndex--;
            }

            // Number and decimalpart
            if (type == NumberHit.NumberType.UnGrouped)
            {
                // For UnGrouped, a comma, a dot or one of their fullwidth forms before the last
                // digit run marks a fraction, whatever the source decimal symbol is; a dot at
                // index 0, as in ".5", gives a fraction with no integer part. Example "-12.50 kg":
                // sign "-", integer "12", decPart "50", after "kg", and hit text "12.50".
                if (afterFirstCharSignIndex > 0 &&
                    (matchString[afterFirstCharSignIndex] == ',' || matchString[afterFirstCharSignIndex] == '.' ||
                    matchString[afterFirstCharSignIndex] == '，' || matchString[afterFirstCharSignIndex] == '．'))
                {
                    decPart = matchString.Substring(afterFirstCharSignIndex + 1, numberEndIndex - afterFirstCharSignIndex);
                    afterFirstCharSignIndex--;
                }
                else if (afterFirstCharSignIndex == 0 && matchString[afterFirstCharSignIndex] == '.')
                {
                    decPart = matchString.Substring(afterFirstCharSignIndex + 1, numberEndIndex - afterFirstCharSignIndex);
                    afterFirstCharSignIndex = -1;
                }
                else
                {
                    afterFirstCharSignIndex = numberEndIndex;
                }

                // With no integer part, the builder stays empty.
                if (afterFirstCharSignIndex != -1)
                {
                    numbersBuilder.Append(matchString.Substring(currentIndex, afterFirstCharSignIndex - currentIndex + 1));
                }

                IntRange originalRange = SegmentExtensions.FinalPlainTextRange2FinalRange(sourceSegment, IntRange.CreateFromStartLength(rangeStartIndex, rangeLength));

                // The hit text runs from after the sign and currency prefix to the last number
                // digit, so the unit is left out.
                string targetText = matchString.Substring(numberStartIndex, numberEndIndex + 1 - numberStartIndex);

                return new NumberHit(sourceSegment.Subsegment(originalRange.Start, originalRange.Length),
                    matchSegment, targetText, targetText, (CharIndex)originalRange.Start, originalRange.Length, new NumberStructure(numbersBuilder.ToString(), decPart, sign, preSign, after, type));
            }
            else if (type == NumberHit.NumberType.Grouped)
            {
                // For Grouped, only the exact source decimal symbol starts a fraction; every digit
                // before it is kept, and the group separators are dropped. Example with decimal
                // ".": "1,234,567.89" gives integer "1234567" and decPart "89".
                if (afterFirstCharSignIndex > 0 && matchString[afterFirstCharSignIndex] == sourceDecChar)
                {
                    decPart = matchString.Substring(afterFirstCharSignIndex + 1, numberEndIndex - afterFirstCharSignIndex);
                    afterFirstCharSignIndex--;
                }
                else
                {
                    afterFirstCharSignIndex = numberEndIndex;
                }

                while (currentIndex <= afterFirstCharSignIndex)
                {
                    if (char.IsNumber(matchString[currentIndex]))
                    {
                        numbersBuilder.Append(matchString[currentIndex]);
                    }
                    currentIndex++;
                }

                IntRange originalRange = SegmentExtensions.FinalPlainTextRange2FinalRange(sourceSegment, IntRange.CreateFromStartLength(rangeStartIndex, rangeLength));

                string targetText = matchString.Substring(numberStartIndex, numberEndIndex + 1 - numberStartIndex);

                return new NumberHit(sourceSegment.Subsegment(originalRange.Start, originalRange.Length),
                    matchSegment, targetText, targetText, (CharIndex)originalRange.Start, originalRange.Length, new NumberStructure(numbersBuilder.ToString(), decPart, sign, preSign, after, type));
            }
            return null;
        }

        /// <summary>
        /// Adds a hit for every match, all typed Grouped, without any of the filters used by the
        /// other overload.
        /// </summary>
        private void addMoreMatches(List<NumberHit> hits, Segment sourceSegment, NoTagRange ntr, Regex expression)
        {
            MatchCollection moreMatches = expression.Matches(ntr.RangeText);
            foreach (Match m in moreMatches)
            {
                NumberHit hit = makeNumberHitFromMatch(sourceSegment, m, NumberHit.NumberType.Grouped, ntr.StartPos, sourceNumberSettings.DecimalSymbol, sourceNumberSettings.GroupingChar);
                if (hit != null)
                {
                    hits.Add(hit);
                }
            }
        }

        /// <summary>
        /// Filters each match before making a hit. Repeated Other texts and mixed tokens containing
        /// a whole word are skipped. A Grouped or UnGrouped match not written in the source format
        /// becomes Other. A mixed match ending in "." that reaches the end of the plain text
        /// becomes VeryLowPriorityMixed, e.g. "A4." closing a sentence. A hit is kept only if its
        /// Currency is zero or its AfterNumber is empty.
        /// </summary>
        private void addMoreMatches(List<NumberHit> hits, Segment sourceSegment, NoTagRange ntr, Regex expression, NumberHit.NumberType type)
        {
            MatchCollection moreMatches = expression.Matches(ntr.RangeText);

            bool toAdd = true;

            foreach (Match m in moreMatches)
            {
                toAdd = true;
                NumberHit.NumberType tempType = type;

                // isRepetition and containsWord receive the pattern's type, not the per-match
                // tempType.
                if (!isRepetition(m, type) && !containsWord(m.Value, type))
                {

                    if ((type == NumberHit.NumberType.UnGrouped || type == NumberHit.NumberType.Grouped) && !isRightFormatInSource(m.Value, type, sourceNumberSettings.DecimalSymbol, sourceNumberSettings.GroupingChar))
                    {
                        tempType = NumberHit.NumberType.Other;
                    }


                    // The end test works in plain-text positions: range start plus match index
                    // plus match length must equal the plain-text length.
                    if (type == NumberHit.NumberType.MixedAnything && m.Value.EndsWith(".") && ntr.StartPos + m.Index + m.Value.Length == sourceSegment.FinalView.PlainText.Length)
                    {
                        tempType = NumberHit.NumberType.VeryLowPriorityMixed;
                    }
                    if (type == NumberHit.NumberType.Symbols)
                    {
                        toAdd = true;
                    }

                    if (toAdd)
                    {
                        NumberHit hit = makeNumberHitFromMatch(sourceSegment, m, tempType, ntr.StartPos, sourceNumberSettings.DecimalSymbol, sourceNumberSettings.GroupingChar);
                        if (hit != null)
                        {
                            if (hit.NumberStructure.Currency == 0 || hit.NumberStructure.AfterNumber == "")
                            {
                                hits.Add(hit);
                            }
                        }
                    }
                }
            }
        }

        #region lookPerChar

        /// <summary>
        /// Lists every run of decimal digits in the tag-free ranges as an UnGrouped hit whose
        /// integer part is the run itself, with no parsing, filtering or overlap removal; "12.5"
        /// gives "12" and "5".
        /// </summary>
        private List<NumberHit> lookupSimpleNumbers(Segment lookupSegment, List<NoTagRange> ranges)
        {
            Regex justDigitsRegex = new Regex(justDigits);
            List<NumberHit> hits = new List<NumberHit>();

            foreach (NoTagRange ntr in ranges)
            {
                MatchCollection moreMatches = justDigitsRegex.Matches(ntr.RangeText);
                foreach (Match m in moreMatches)
                {
                    IntRange finalRange = SegmentExtensions.FinalPlainTextRange2FinalRange(lookupSegment, IntRange.CreateFromStartLength(ntr.StartPos + m.Index, m.Value.Length));

                    NumberStructure structure = new NumberStructure(m.Value, "", '\0', '\0', "", NumberHit.NumberType.UnGrouped);

                    Segment hitSegment = lookupSegment.Subsegment(finalRange.Start, finalRange.Length);

                    NumberHit hit = new NumberHit(hitSegment, 
                        SegmentBuilder.CreateFromString(m.Value), hitSegment.FinalView.PlainText, m.Value, (CharIndex)finalRange.Start, finalRange.Length, structure);
                    hits.Add(hit);
                }
            }
            return hits;
        }

        #endregion

        /// <summary>
        /// Keeps one hit per start position, then removes hits that lie inside an earlier-starting
        /// one. At a shared start, a newcomer replaces the stored hit if isFirstHitBetter says so,
        /// or if both have the same length and the newcomer has the lower type; otherwise the first
        /// stored hit stays.
        /// </summary>
        private List<NumberHit> makeBestHits(List<NumberHit> hits)
        {
            Dictionary<CharIndex, NumberHit> hitsByPos = new Dictionary<CharIndex, NumberHit>();

            foreach (NumberHit hit in hits)
            {
                bool toReplace = false;
                bool toAdd = false;

                bool sthInDict = hitsByPos.TryGetValue(hit.StartPosInSegment, out NumberHit dictHit);

                if (sthInDict && isFirstHitBetter(hit, dictHit))
                {
                    toReplace = true;
                }
                else if (sthInDict && dictHit.LengthInSegment == hit.LengthInSegment && dictHit.NumberStructure.OriginalGroupType > hit.NumberStructure.OriginalGroupType)
                {
                    toReplace = true;
                }
                else if (!sthInDict)
                {
                    toAdd = true;
                }


                if (toReplace)
                {
                    hitsByPos[hit.StartPosInSegment] = hit;
                }
                else if (toAdd)
                {
                    hitsByPos.Add(hit.StartPosInSegment, hit);
                }
            }

            // Starts are unique after the dictionary step, so compareHitsDesc orders purely by
            // descending start here; the element at index i - 1 then always starts after the one
            // at index i.
            List<NumberHit> allHits = new List<NumberHit>(hitsByPos.Values);
            allHits.Sort(compareHitsDesc);

            //remove if tiro within tiro or substring hit or hit after Symbols hits
            for (int i = allHits.Count - 1; i > 0; i--)
            {
                bool itLeft = true;

                while (i > 0 & itLeft)
                {
                    // Hit i - 1 is removed when hit i ends past its start and no earlier than its
                    // end, that is, when it lies wholly inside hit i; partial overlaps stay. After
                    // a removal, i drops by one and still points to the same outer hit, so that
                    // hit can swallow several nested hits in turn. Example: the XNumber "3 x 4" at
                    // 0 (length 5) removes "4" at 4.
                    if (allHits[i].StartPosInSegment + allHits[i].LengthInSegment > allHits[i - 1].StartPosInSegment &&
                        allHits[i].StartPosInSegment + allHits[i].LengthInSegment >= allHits[i - 1].StartPosInSegment + allHits[i - 1].LengthInSegment)
                    {
                        allHits.RemoveAt(i - 1);
                        i--;
                    }
                    else
                    {
                        itLeft = false;
                    }
                }
            }

            return allHits;
        }

        /// <summary>
        /// Checks that a Grouped or UnGrouped match uses the source separators. It finds the first
        /// non-digit after the first digit run, the non-digit before the last digit run, and any
        /// non-digits between them. Grouped needs a group separator first, a group or decimal
        /// separator last, and only group separators between. UnGrouped allows at most one decimal
        /// separator. Empty text, other types and text without digits give false.
        /// </summary>
        private bool isRightFormatInSource(string match, NumberHit.NumberType groupType, char decSep, char groupSep)
        {
            //-243,456,576,000.033
            if (string.IsNullOrEmpty(match))
            {
                return false;
            }

            if (groupType != NumberHit.NumberType.Grouped && groupType != NumberHit.NumberType.UnGrouped)
            {
                return false;
            }

            char firstNumberChar = '\0', firstAfterGroupSepChar = '\0';
            int firstAfterGroupSepCharIndex = 0;
            char[] groupsepChars;

            // A space also accepts a no-break space, and an apostrophe also accepts four
            // apostrophe-like marks, matching the character sets used in the grouped patterns.
            switch (groupSep)
            {
                case ' ':
                    groupsepChars = new char[] { ' ', '\u00A0' };
                    break;
                case '\'':
                    groupsepChars = new char[] { '\'', 'ʻ', 'ʼ', '‘', '’' };
                    break;
                default:
                    groupsepChars = new char[] { groupSep };
                    break;
            }

            char[] decsepChars;

            // A comma or dot decimal symbol also accepts its fullwidth form.
            switch (decSep)
            {
                case ',':
                    decsepChars = new char[] { ',', '，' };
                    break;
                case '.':
                    decsepChars = new char[] { '.', '．' };
                    break;
                default:
                    decsepChars = new char[] { decSep };
                    break;
            }

            int i = 0;
            while (i < match.Length && !char.IsNumber(match[i]))
            {
                i++;
            }

            if (i != match.Length)
            {
                int firstNumberCharIndex = i;

                i = match.Length - 1;

                while (i >= 0 && !char.IsNumber(match[i]))
                {
                    i--;
                }

                // Same unit step as in makeNumberHitFromMatch: a letter before the last digit
                // means that digit belongs to a unit like "m2".
                if (i > 1 && char.IsLetter(match[i - 1]))
                {
                    i--;

                    while (i >= 0 && !char.IsNumber(match[i]))
                    {
                        i--;
                    }
                }

                int lastNumberCharIndex = i;

                i = firstNumberCharIndex;

                while (i < match.Length && char.IsNumber(match[i]))
                {
                    i++;
                }

                // Only a non-digit before the last number digit counts as the first separator, so
                // plain "1234" has none.
                if (i < lastNumberCharIndex)
                {
                    firstAfterGroupSepChar = match[i];
                    firstAfterGroupSepCharIndex = i;
                }


                i = lastNumberCharIndex;

                while (i >= 0 && char.IsNumber(match[i]))
                {
                    i--;
                }

                // firstNumberChar holds the separator before the last digit run; it stays zero
                // when that run is also the first one.
                if (i > firstNumberCharIndex)
                {
                    firstNumberChar = match[i];
                }

                int firstNonNumberCharBeforeDec = i;
                char lastBeforeDecSignChar = '\0';

                // Scans between the first and the last separator and stops at the first character
                // that is not a group separator, leaving that character in lastBeforeDecSignChar.
                // When no group separator is set, the scan does not stop early.
                i = firstAfterGroupSepCharIndex + 1;

                while (i < firstNonNumberCharBeforeDec)
                {
                    if (!char.IsNumber(match[i]))
                    {
                        lastBeforeDecSignChar = match[i];

                        if (groupSep != 0 && !groupsepChars.Contains(lastBeforeDecSignChar))
                        {
                            break;
                        }
                    }
                    i++;
                }

                // Example with group "," and decimal ".": "1,234,567.89" has "," first, "." last
                // and "," between, so it passes. With group "." and decimal ",", the leading ","
                // fails, and addMoreMatches turns the match into Other.
                if (groupType != NumberHit.NumberType.UnGrouped)
                {
                    if (groupType == NumberHit.NumberType.Grouped)
                    {
                        if (!groupsepChars.Contains(firstAfterGroupSepChar))
                        {
                            return false;
                        }

                        if (firstAfterGroupSepChar == 0)
                        {
                            return false;
                        }

                        if (!groupsepChars.Contains(firstNumberChar) && firstNumberChar != 0 && !decsepChars.Contains(firstNumberChar))
                        {
                            return false;
                        }

                        if (lastBeforeDecSignChar != 0 && !groupsepChars.Contains(lastBeforeDecSignChar))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // For UnGrouped, "3.5" passes with decimal "." but fails with decimal ",", and
                    // then becomes Other.
                    if (firstNumberChar != 0 && !decsepChars.Contains(firstNumberChar))
                    {
                        return false;
                    }

                    if (lastBeforeDecSignChar != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first match of a text by a non-Other pattern is recorded and kept, and a later Other
        /// match with a recorded text counts as a repetition. Non-Other matches are never reported
        /// as repetitions, even when their text was seen before.
        /// </summary>
        private bool isRepetition(Match m, NumberHit.NumberType type)
        {
            if (type != NumberHit.NumberType.Other && !repDict.ContainsKey(m.Value))
            {
                repDict.Add(m.Value, m);
                return false;
            }
            else
            {
                if (type == NumberHit.NumberType.Other && repDict.ContainsKey(m.Value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only mixed types are checked. The result is true when the whole token, or a piece of it
        /// bounded by hyphens, consists of three or more lowercase letters or of one capital
        /// followed by two or more lowercase letters. "page-12" contains a word, while "A4" and
        /// "COVID-19" do not.
        /// </summary>
        private bool containsWord(string hit, NumberHit.NumberType type)
        {

            switch (type)
            {
                case NumberHit.NumberType.MixedAnything:
                case NumberHit.NumberType.VeryLowPriorityMixed:
                    Regex words = new Regex(@"(^|[-])((\p{Ll}{3,})|(\p{Lu}\p{Ll}{2,}))($|[-])");
                    if (words.Matches(hit).Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
            }

            return false;
        }

        /// <summary>
        /// Ranks two hits at the same start for makeBestHits. A non-null hit beats null, a hit that
        /// is not VeryLowPriorityMixed beats one that is, and XNumber beats MixedAnything. After
        /// that, the longer hit wins, then the lower type; a full tie returns false, so the stored
        /// hit stays.
        /// </summary>
        private bool isFirstHitBetter(NumberHit h1, NumberHit h2)
        {
            if (h1 == null && h2 == null)
            {
                return false;
            }

            if (h1 == null && h2 != null)
            {
                return false;
            }

            if (h1 != null && h2 == null)
            {
                return true;
            }

            if (h1.NumberStructure.OriginalGroupType == NumberHit.NumberType.VeryLowPriorityMixed && h2.NumberStructure.OriginalGroupType != NumberHit.NumberType.VeryLowPriorityMixed)
            {
                return false;
            }

            if (h1.NumberStructure.OriginalGroupType != NumberHit.NumberType.VeryLowPriorityMixed && h2.NumberStructure.OriginalGroupType == NumberHit.NumberType.VeryLowPriorityMixed)
            {
                return true;
            }


            if (h1.NumberStructure.OriginalGroupType == NumberHit.NumberType.MixedAnything && h2.NumberStructure.OriginalGroupType == NumberHit.NumberType.XNumber)
            {
                return false;
            }

            if (h1.NumberStructure.OriginalGroupType == NumberHit.NumberType.XNumber && h2.NumberStructure.OriginalGroupType == NumberHit.NumberType.MixedAnything)
            {
                return true;
            }


            if (h1.LengthInSegment < h2.LengthInSegment)
            {
                return false;
            }

            if (h1.LengthInSegment > h2.LengthInSegment)
            {
                return true;
            }

            if (h1.NumberStructure.OriginalGroupType < h2.NumberStructure.OriginalGroupType) //Less is better
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

        /// <summary>
        /// Comparer for descending start order with nulls last. At an equal start, it puts hits
        /// that are not VeryLowPriorityMixed first, XNumber before MixedAnything, longer before
        /// shorter, and the higher type before the lower.
        /// </summary>
        private int compareHitsDesc(NumberHit h1, NumberHit h2)
        {
            if (h1 == null && h2 == null)
            {
                return 0;
            }

            if (h1 == null && h2 != null)
            {
                return 1;
            }

            if (h1 != null && h2 == null)
            {
                return -1;
            }

            //Important: VeryLowPrio after next check for donttranslaterange priority.

            if (h1.StartPosInSegment < h2.StartPosInSegment)
            {
                return 1;
            }
            else if (h1.StartPosInSegment > h2.StartPosInSegment)
            {
                return -1;
            }

            if (h1.NumberStructure.OriginalGroupType == NumberHit.NumberType.VeryLowPriorityMixed && h2.NumberStructure.OriginalGroupType != NumberHit.NumberType.VeryLowPriorityMixed)
            {
                return 1;
            }

            if (h1.NumberStructure.OriginalGroupType != NumberHit.NumberType.VeryLowPriorityMixed && h2.NumberStructure.OriginalGroupType == NumberHit.NumberType.VeryLowPriorityMixed)
            {
                return -1;
            }

            if (h1.NumberStructure.OriginalGroupType == NumberHit.NumberType.MixedAnything && h2.NumberStructure.OriginalGroupType == NumberHit.NumberType.XNumber)
            {
                return 1;
            }

            if (h1.NumberStructure.OriginalGroupType == NumberHit.NumberType.XNumber && h2.NumberStructure.OriginalGroupType == NumberHit.NumberType.MixedAnything)
            {
                return -1;
            }

            if (h1.LengthInSegment < h2.LengthInSegment)
            {
                return 1;
            }

            if (h1.LengthInSegment > h2.LengthInSegment)
            {
                return -1;
            }

            if (h1.NumberStructure.OriginalGroupType > h2.NumberStructure.OriginalGroupType)
            {
                return -1;
            }
            else if (h1.NumberStructure.OriginalGroupType < h2.NumberStructure.OriginalGroupType)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Comparer for ascending start order with nulls first. At an equal start, hits that are
        /// not VeryLowPriorityMixed come first, then longer hits, then the lower type; getXNumbers
        /// relies on it to meet numbers from left to right.
        /// </summary>
        private static int compareHitsAsTheyShouldAppear(NumberHit h1, NumberHit h2)
        {
            if (h1 == null && h2 == null)
            {
                return 0;
            }

            if (h1 == null && h2 != null)
            {
                return -1;
            }

            if (h1 != null && h2 == null)
            {
                return 1;
            }

            //Important: VeryLowPrio after next check for donttranslaterange priority.

            if (h1.StartPosInSegment > h2.StartPosInSegment)
            {
                return 1;
            }
            else if (h1.StartPosInSegment < h2.StartPosInSegment)
            {
                return -1;
            }

            if (h1.NumberStructure.OriginalGroupType == NumberHit.NumberType.VeryLowPriorityMixed && h2.NumberStructure.OriginalGroupType != NumberHit.NumberType.VeryLowPriorityMixed)
            {
                return 1;
            }

            if (h1.NumberStructure.OriginalGroupType != NumberHit.NumberType.VeryLowPriorityMixed && h2.NumberStructure.OriginalGroupType == NumberHit.NumberType.VeryLowPriorityMixed)
            {
                return -1;
            }

            if (h1.LengthInSegment < h2.LengthInSegment)
            {
                return 1;
            }

            if (h1.LengthInSegment > h2.LengthInSegment)
            {
                return -1;
            }

            if (h1.NumberStructure.OriginalGroupType < h2.NumberStructure.OriginalGroupType)
            {
                return -1;
            }
            else if (h1.NumberStructure.OriginalGroupType > h2.NumberStructure.OriginalGroupType)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Splits the final plain text into the stretches between the tag positions reported by
        /// AnalyzedSegment.BuildWords, trims each stretch and drops empty ones. Example: with
        /// lastEnd 0 and a tag at 5 over "  12 ", the range is (2, "12"). A tag whose Pos is not
        /// past lastEnd adds nothing, and the text after the last tag forms the final range.
        /// </summary>
        private List<NoTagRange> splitByTags(Segment sourceSegment)
        {
            List<NoTagRange> ranges = new List<NoTagRange>();
            int lastEnd = 0;

            var tags = AnalyzedSegment.BuildWords(sourceSegment).Tags;

            foreach (AnalyzedSegment.Tag tag in tags)
            {
                int currentStart = tag.Pos;

                if (currentStart > lastEnd)
                {
                    string rangeText = sourceSegment.FinalView.PlainText.Substring(lastEnd, currentStart - lastEnd);
                    // startPosFix ends up as the number of leading whitespace characters removed,
                    // so StartPos points at the first character that is kept.
                    int startPosFix = rangeText.Length;

                    rangeText = rangeText.TrimStart();
                    startPosFix -= rangeText.Length;

                    rangeText = rangeText.TrimEnd();

                    if (!string.IsNullOrEmpty(rangeText))
                    {
                        ranges.Add(new NoTagRange(lastEnd + startPosFix, rangeText));
                    }

                    lastEnd = currentStart;
                }
            }

            if (lastEnd != sourceSegment.FinalView.PlainText.Length)
            {
                string rangeText = sourceSegment.FinalView.PlainText.Substring(lastEnd, sourceSegment.FinalView.PlainText.Length - lastEnd);
                int startPosFix = rangeText.Length;

                rangeText = rangeText.TrimStart();
                startPosFix -= rangeText.Length;

                rangeText = rangeText.TrimEnd();

                if (!string.IsNullOrEmpty(rangeText))
                {
                    ranges.Add(new NoTagRange(lastEnd + startPosFix, rangeText));
                }
            }

            return ranges;
        }

    }
}
