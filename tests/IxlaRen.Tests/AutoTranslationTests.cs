/*
 * Tests the IxlaRen auto-translation handler with xUnit. Each test builds an AutoTranslationData,
 * either from defaults, by hand, or through CreateRuleData. The data holds translation pairs such
 * as #day#, custom lists such as #unit#, unit converters and match/replace rules. An
 * AutoTranslationHandler for a target code then produces hits, preview text or validation errors,
 * and the tests check these against worked examples. The helper Lookup sorts hits by start
 * position so each assertion can list them in text order. No test shares mutable data with
 * another; only the two CultureInfo fields are shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IxlaRen.AutoTranslators;
using Xunit;

namespace IxlaRen.Tests
{
    public class AutoTranslationTests
    {
        private static readonly CultureInfo English = new CultureInfo("en-US");
        private static readonly CultureInfo German = new CultureInfo("de-DE");

        /// <summary>
        /// Wraps the value in a child ListContainer and adds it under the same name. A piped value
        /// such as "Monday|Tuesday" is stored as one item here, while the second half of
        /// RulesListsAndPairsGiveTargetText adds each value as a separate item.
        /// </summary>
        private static void AddEntry(ListContainer list, string name, string value)
        {
            ListContainer entry = new ListContainer();
            entry.Name = name;
            entry.Add(value);
            list.Add(entry, name);
        }

        /// <summary>Default converters plus a rule over a translation pair and a rule over a custom list.</summary>
        private static AutoTranslationData CreateRuleData()
        {
            // The default data made for the eng/ger pair already carries unit converters;
            // UnitsAreConvertedInTargetNumberFormat relies on its inch-to-cm and °C-to-°F
            // conversions.
            AutoTranslationData data = new AutoTranslationData();
            data.CreateDefaultData(new LanguagePair("eng", "ger"));
            // Source and destination use the same name "#day#", and their items line up by
            // position: Monday pairs with Montag and Tuesday with Dienstag.
            AddEntry(data.TranslationSource, "#day#", "Monday|Tuesday");
            AddEntry(data.TranslationDest, "#day#", "Montag|Dienstag");
            AddEntry(data.RegexExtensionNames, "#unit#", "kg|lb");
            // In the target, "$1" takes the captured day in translated form, so "on Tuesday"
            // becomes "am Dienstag".
            AddEntry(data.AutoTranslateList, @"on (#day#)", "am $1");
            // "$1$2" leaves out the space between the captures, so "20 kg" becomes "20kg".
            AddEntry(data.AutoTranslateList, @"(\d+) (#unit#)", "$1$2");
            return data;
        }

        private static AutoTranslatableHit[] Lookup(AutoTranslationHandler handler, string text)
        {
            List<Highlight> highlights = new List<Highlight>();
            // The handler does not guarantee the order of its hits, so they are sorted by start
            // position before the tests compare them.
            return handler.Lookup(SegmentBuilder.CreateFromString(text), ref highlights).OrderBy(h => h.StartPosInSegment.Value).ToArray();
        }

        [Fact]
        public void RulesListsAndPairsGiveTargetText()
        {
            AutoTranslationHandler handler = new AutoTranslationHandler(CreateRuleData(), true, "ger");

            // In "Ship 20 kg on Tuesday", the unit rule matches "20 kg" and the pair rule matches
            // "on Tuesday".
            AutoTranslatableHit[] hits = Lookup(handler, "Ship 20 kg on Tuesday");

            Assert.Equal(new[] { "20 kg->20kg", "on Tuesday->am Dienstag" }, hits.Select(h => h.S1 + "->" + h.S2));
            // "Ship " is 5 characters long, so the first hit starts at index 5.
            Assert.Equal(5, hits[0].StartPosInSegment.Value);
            // The preview puts each hit's target text in place of its source text.
            Assert.Equal("Ship 20kg am Dienstag", handler.LookupForPreview("Ship 20 kg on Tuesday"));
            // When null is passed by ref, the handler creates the highlight list itself and adds
            // one entry per hit, which gives 2 here.
            List<Highlight> created = null;
            handler.Lookup(SegmentBuilder.CreateFromString("Ship 20 kg on Tuesday"), ref created);
            Assert.Equal(2, created.Count);
            created = new List<Highlight>();
            // ScanWordBoundaries finds no hits in "Ship 20 kg", although the rule lookup above
            // matches "20 kg" in the same text.
            Assert.Empty(new AutoTranslationHandler_Impl(CreateRuleData(), true, "ger").ScanWordBoundaries(SegmentBuilder.CreateFromString("Ship 20 kg"), ref created));

            // A custom list and a pair group whose values are separate items.
            AutoTranslationData items = new AutoTranslationData();
            // Here the units and days are added as separate items rather than as piped strings.
            // The preview shows that both list units are matched and that the day still maps by
            // position.
            ListContainer units = new ListContainer { Name = "#unit#" };
            units.Add("kg");
            units.Add("lb");
            items.RegexExtensionNames.Add(units, units.Name);
            ListContainer days = new ListContainer { Name = "#day#" }, tage = new ListContainer { Name = "#day#" };
            days.Add("Monday");
            days.Add("Tuesday");
            tage.Add("Montag");
            tage.Add("Dienstag");
            items.TranslationSource.Add(days, days.Name);
            items.TranslationDest.Add(tage, tage.Name);
            AddEntry(items.AutoTranslateList, @"(\d+) (#unit#)", "$1$2");
            AddEntry(items.AutoTranslateList, @"on (#day#)", "am $1");
            Assert.Equal("5kg, 7lb am Dienstag", new AutoTranslationHandler(items, true, "ger").LookupForPreview("5 kg, 7 lb on Tuesday"));
        }

        [Fact]
        public void DateRuleGivesTargetForm()
        {
            AutoTranslationData data = new AutoTranslationData();
            // This overrides the German long date pattern, so the date comes out as "24. Dezember
            // 2025" instead of the default weekday form checked at the end of this test.
            DefaultDateTimePatterns targetPatterns = new DefaultDateTimePatterns(German) { LongDatePattern = "d. MMMM yyyy" };
            data.LoadDefaultDateTimeData(English, German, targetPatterns, true, false);
            AutoTranslationHandler handler = new AutoTranslationHandler(data, true, "ger");

            AutoTranslatableHit hit = Lookup(handler, "Delivery on 12/24/2025").Single();

            Assert.Equal(AutoTransRegExprTypes.DateTypes, data.Current_RegExpression_Type);
            // The matched source text includes the space before the date.
            Assert.Equal(" 12/24/2025", hit.S1);
            Assert.Equal("24. Dezember 2025", hit.S2);

            AutoTranslationData spanish = new AutoTranslationData();
            spanish.LoadDefaultDateTimeData(new CultureInfo("es-ES"), German, targetPatterns, true, false);
            // A Spanish long date and a date written in Chinese numerals both come out in the same
            // German pattern.
            Assert.Equal("24. Dezember 2025", Lookup(new AutoTranslationHandler(spanish, true, "ger"), "Entrega el 24 de diciembre de 2025").Single().S2);
            AutoTranslationData chinese = new AutoTranslationData();
            chinese.LoadDefaultDateTimeData(new CultureInfo("zh-CN"), German, targetPatterns, true, false);
            Assert.Equal("24. Dezember 2025", Lookup(new AutoTranslationHandler(chinese, true, "ger"), "日期二零二五年十二月二十四日").Single().S2);
            AutoTranslationData longDates = new AutoTranslationData();
            // With the default German patterns, the output has a weekday. The output still has one
            // when the source date has none, as in "December 24, 2025".
            longDates.LoadDefaultDateTimeData(English, German, new DefaultDateTimePatterns(German), true, false);
            AutoTranslationHandler longDateHandler = new AutoTranslationHandler(longDates, true, "ger");
            Assert.Equal("Mittwoch, 24. Dezember 2025", Lookup(longDateHandler, "Due Wednesday, December 24, 2025").Single().S2);
            Assert.Equal("Mittwoch, 24. Dezember 2025", Lookup(longDateHandler, "Due December 24, 2025").Single().S2);
        }

        [Fact]
        public void ChineseLongTimeWritesZeroParts()
        {
            // The zero hour and zero second are written out rather than left out; 7 is the length
            // of "0:30:00".
            Assert.Equal("零时三十分零秒", new AutoTranslatableHit("0:30:00", "0:30:00", 0, 7).ConvertToChineseLongTime(English));
        }

        [Fact]
        public void UnitsAreConvertedInTargetNumberFormat()
        {
            AutoTranslationData data = new AutoTranslationData();
            data.CreateDefaultData(new LanguagePair("eng", "ger"));

            // 5 inch × 2.54 = 12.7, written as "12,7" with the German decimal comma because the
            // target is ger.
            Assert.Equal("5 inch->12,7 cm", Lookup(new AutoTranslationHandler(data, true, "ger"), "Cut 5 inch").Select(h => h.S1 + "->" + h.S2).Single());
            // With target eng, the default data converts Celsius to Fahrenheit: 100 × 1.8 + 32 =
            // 212.
            Assert.Equal("212 °F", Lookup(new AutoTranslationHandler(data, true, "eng"), "Boil at 100 °C").Single().S2);
            // Convert(5) with scale 2.54 and offset 0 gives 12.7 to six decimals.
            Assert.Equal(12.7, new MetricConverter("inch", "cm", 2.54, 0.0, false, false).Convert(5), 6);
        }

        [Fact]
        public void UnitBeforeValueConvertersKeepTheirOrder()
        {
            AutoTranslationData data = new AutoTranslationData();
            data.CreateDefaultData(new LanguagePair("eng", "ger"));
            // This converter takes true as its fifth argument and matches "USD 30" with the unit
            // first. The result puts the value first: 30 × 0.5 = 15 gives "15 EUR".
            data.MetricsConverterList.Add(new MetricConverter("USD", "EUR", 0.5, 0, true, false));

            AutoTranslatableHit hit = Lookup(new AutoTranslationHandler(data, true, "eng"), "Pay USD 30").Single();

            Assert.Equal("USD 30->15 EUR", hit.S1 + "->" + hit.S2);
        }

        [Fact]
        public void AutoTranslationSettingsSaveAndLoadBack()
        {
            AutoTranslationData data = CreateRuleData();
            AddEntry(data.TranslationSource, "#greeting#", "Hi|Hello");
            // The leading empty item pairs "Hi" with an empty destination, while "Hello" pairs
            // with "Hallo". The round trip must keep that empty value.
            AddEntry(data.TranslationDest, "#greeting#", "|Hallo");
            AutoTranslationResourceHandler resources = new AutoTranslationResourceHandler();
            StringWriter writer = new StringWriter();

            // The data is saved as XML text and parsed back. The lists are compared with EqualsLC
            // and the converters by their joined fields.
            resources.SaveDataContent(writer, data);
            AutoTranslationData loaded = resources.LoadDataContent(new StringReader(writer.ToString()));

            Assert.Contains("<matchRule>on (#day#)</matchRule>", writer.ToString());
            Assert.True(data.AutoTranslateList.EqualsLC(loaded.AutoTranslateList));
            Assert.True(data.RegexExtensionNames.EqualsLC(loaded.RegexExtensionNames));
            Assert.True(data.TranslationSource.EqualsLC(loaded.TranslationSource));
            Assert.True(data.TranslationDest.EqualsLC(loaded.TranslationDest));
            Assert.Equal(data.MetricsConverterList.Cast<MetricConverter>().Select(c => c.Source + c.Dest + c.Scale + c.Offset),
                         loaded.MetricsConverterList.Cast<MetricConverter>().Select(c => c.Source + c.Dest + c.Scale + c.Offset));
            Assert.IsType<AutoTranslationData>(resources.CreateDefaultResourceObject());

            // Empty sections written self-closing, and a pair whose only destination is empty.
            Task<AutoTranslationData> sparse = Task.Run(() => resources.LoadDataContent(new StringReader(
                "<autoTrans><customLists/><translationPairs><translationPair><name>#d#</name><pairs><pair source=\"Sunday\" destination=\"\"/></pairs></translationPair></translationPairs><conversions/></autoTrans>")));
            // Loading runs on a task with a 10-second wait, so a load that never returns fails the
            // test instead of blocking the run.
            Assert.True(sparse.Wait(10000));
            Assert.Empty(sparse.Result.MetricsConverterList);
            writer = new StringWriter();
            resources.SaveDataContent(writer, sparse.Result);
            // An empty destination is still written as an attribute, in self-closing form with a
            // space before "/>".
            Assert.Contains("<pair source=\"Sunday\" destination=\"\" />", writer.ToString());
        }

        [Fact]
        public void PreviewLeavesOnlyOverlappingHitsUnreplaced()
        {
            AutoTranslationData data = new AutoTranslationData();
            AddEntry(data.AutoTranslateList, "alpha be", "X");
            AddEntry(data.AutoTranslateList, "beta gamma", "Y");
            AddEntry(data.AutoTranslateList, "delta", "D");
            AutoTranslationHandler handler = new AutoTranslationHandler(data, true, "ger");

            // The three matches in "alpha be delta beta gamma" do not overlap, so all three are
            // replaced.
            Assert.Equal("X D Y", handler.LookupForPreview("alpha be delta beta gamma"));
            // In "alpha beta gamma", "alpha be" covers characters 0–7 and "beta gamma" covers
            // 6–15; they share "be". The preview returns the unchanged text followed by an
            // "Overlapping" line that lists both hits.
            string overlapping = handler.LookupForPreview("alpha beta gamma");
            Assert.StartsWith("alpha beta gamma\r\nOverlapping", overlapping);
            Assert.EndsWith("beta gamma->Y,alpha be->X;", overlapping);
        }

        [Fact]
        public void InvalidRulesAreRejectedWithTheOffendingEntry()
        {
            AutoTranslationData data = CreateRuleData();
            AddEntry(data.AutoTranslateList, "(#missing#) x", "$1");
            AutoTranslationHandler handler = new AutoTranslationHandler(data, false, "ger");

            // Validation errors arrive wrapped in a TargetInvocationException with an
            // ArgumentException inside. StringBeingValidated names the rule that failed; here it
            // is the rule using the undefined #missing# variable.
            TargetInvocationException unknownVariable = Assert.Throws<TargetInvocationException>(() => handler.UpdateRegexList());
            Assert.IsType<ArgumentException>(unknownVariable.InnerException);
            Assert.Equal("(#missing#) x", handler.StringBeingValidated);

            // The first bad rule is removed so that the next validation reaches the malformed
            // pattern "([a-z".
            data.AutoTranslateList.RemoveName("(#missing#) x");
            AddEntry(data.AutoTranslateList, "([a-z", "x");
            Assert.IsType<ArgumentException>(Assert.Throws<TargetInvocationException>(() => handler.UpdateRegexList()).InnerException);
            Assert.Equal("([a-z", handler.StringBeingValidated);
        }

        [Fact]
        public void ListContainerAndStrDictKeepKeysAlignedWithValues()
        {
            ListContainer rules = new ListContainer();
            // Names here are Regex objects. The private filter further down matches them by their
            // pattern text.
            ListContainer first = new ListContainer { Name = new System.Text.RegularExpressions.Regex("a-b") };
            rules.Add(first, "first");
            rules.Add(new ListContainer { Name = new System.Text.RegularExpressions.Regex("c") }, "second");
            rules.Add(new ListContainer { Name = new System.Text.RegularExpressions.Regex("d-e") }, "third");

            // Removing "first" shifts the keys, so "second" moves to index 0.
            rules.RemoveElement(first);
            Assert.Equal(0, rules.FindName("second"));
            // This private method is reached through reflection. Filtering on "-" drops "second"
            // (pattern "c") and keeps "third" (pattern "d-e").
            typeof(ListContainer).GetMethod("ClearExpressionsThatDoesNotContain", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rules, new object[] { "-" });
            Assert.Equal(new object[] { "third" }, rules.Names.ToArray());

            ListContainer unnamed = new ListContainer();
            // The children are added without a key, yet RemoveName still finds "y", at index 1,
            // and leaves one name.
            unnamed.Add(new ListContainer { Name = "x" });
            unnamed.Add(new ListContainer { Name = "y" });
            Assert.Equal(1, unnamed.RemoveName("y"));
            Assert.Single(unnamed.Names);

            StrDict dict = new StrDict();
            // A null value for "a" does not upset the lookup of "b", which still gives "x".
            dict.Add("a", null);
            dict.Add("b", "x");
            Assert.Equal("x", dict.GetValueByIndex("b"));
        }

        [Fact]
        public void RulePreprocesserRejectsALeadingQuantifiedGroupAndRoundTripsOnePipedChild()
        {
            RulePreprocesser preprocesser = new RulePreprocesser();
            ListContainer rules = new ListContainer();
            AddEntry(rules, "(a+)+b", "x|y");
            AddEntry(rules, "c", "z");

            // After the rules are concatenated and split again, "x|y" comes back as one child item
            // rather than two.
            ListContainer roundTrip = preprocesser.SplitTransform(preprocesser.ConcatTransform(rules, true), true);
            Assert.Equal("x|y", ((ListContainer)roundTrip.List[0]).List[0]);

            // The rule "(a+)+b" is rejected, so the check fails, and removing rules that are not
            // allowed leaves only "c".
            Assert.False(preprocesser.IsEverySegmentationRuleAllowed(rules));
            preprocesser.RemoveNotAllowedSegmentationRules(rules);
            Assert.Equal(new object[] { "c" }, rules.Names.ToArray());
        }
    }
}
