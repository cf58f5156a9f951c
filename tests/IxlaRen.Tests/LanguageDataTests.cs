/*
 * Checks IxlaRen's language tables and code conversions through static calls, with worked codes.
 * These include display names, conversions between 2-letter, 3-letter, locale, Hunspell and
 * Windows codes, and RTL and CCJK tests. Number settings, major-language reduction, similarity and
 * handling of unknown codes are checked too.
 */
using System.Linq;
using IxlaRen.Core_Structures;
using Xunit;

namespace IxlaRen.Tests
{
    public class LanguageDataTests
    {
        [Fact]
        public void LanguageListsNamesCodesFlagsAndNumberSettings()
        {
            // A region suffix on a 3-letter code gives the region in the display name.
            Assert.Equal("German (Switzerland)", new Language("ger-CH").DisplayName);
            Assert.Contains(Language.Languages, l => l.LangCode == "zho-TW");
            Assert.Equal(new[] { "ara", "heb" }, Language.RTLLanguages.Select(l => l.LangCode).OrderBy(c => c));
            Assert.Contains(LanguageData.TargetLanguages, c => c == "jpn");

            // Conversions in both directions and to other code forms, each with one worked code.
            // "pt-AO" still maps to "por", and a region on "por-BR" or "ger-AT" carries over as
            // "pt-BR" or "de_AT".
            Assert.Equal("de", LanguageData.GetIsoCode2LetterFromIsoCode3Letter("ger"));
            Assert.Equal("fre", LanguageData.GetIsoCode3LetterFromIsoCode2Letter("fr"));
            Assert.Equal("por", LanguageData.GetIsoCode3LetterFromIsoCode2LetterEvenIfLocalNotFound("pt-AO"));
            Assert.Equal("pt-BR", LanguageData.GetLocaleCodeFromIsoCode3Letter("por-BR"));
            Assert.Equal("de_AT", LanguageData.GetHunspellFromIsoCode3Letter("ger-AT"));
            Assert.Equal("eng-GB", LanguageData.GetThreeLetterIsoLangCodeFromCultureName("en-GB"));
            Assert.Equal("zh-Hans", LanguageData.GetWindowsLocaleNameFromIsoCode3Letter("zho-CN"));
            Assert.True(LanguageData.IsRTL("heb"));
            Assert.True(LanguageData.IsCCJK("kor"));
            Assert.False(LanguageData.IsCCJK("eng"));
            Assert.True(LanguageData.IsNonspacingSource("jpn"));

            // French groups digits with a no-break space (U+00A0) and uses a comma as decimal
            // separator.
            NumberSettings french = LanguageData.GetLanguageSpecificData("fre").NumberSettings;
            Assert.Equal(',', french.DecimalSeparator);
            Assert.Equal('\u00A0', french.NumberGroupingChar);
            // An unknown code still gives number settings, keeping the code and falling back to
            // '.' as decimal separator.
            NumberSettings fallback = LanguageData.GetDefaultNumberSettings("xyz");
            Assert.Equal("xyz", fallback.LanguageCode);
            Assert.Equal('.', fallback.DecimalSeparator);
            Assert.NotEmpty(LanguageData.GetDefaultZhoPunctuationMarks());
        }

        [Fact]
        public void MajorLanguageAndSimilarity()
        {
            // A two-letter code reduces to its language ("en-us" to "en") and "ger-CH" to "ger",
            // but "zho-TW" stays distinct as "zho_TW". This matches zho-CN and zho-TW not counting
            // as the same language below.
            Assert.Equal("en", Language.GetMajorLang("en-us"));
            Assert.Equal("ger", Language.GetMajorLang("ger-CH"));
            Assert.Equal("zho_TW", Language.GetMajorLang("zho-TW"));
            Assert.True(Language.EqualOrSubLangOfTheOther("por-BR", "por"));
            Assert.False(Language.EqualOrSubLangOfTheOther("zho-CN", "zho-TW"));
            // "nno" has "nor" as its main code, and "nob" counts as similar to "nno".
            Assert.Equal("nor", LangCodeHelper.GetMainLangCode("nno"));
            Assert.True(Language.Similar("nob", "nno"));
            // A combined source and target code splits back into its two parts.
            LangCodeHelper.SplitCombinedCode(LangCodeHelper.GetCombinedCode("ell", "eng"), out string source, out string target);
            Assert.Equal("ell|eng", source + "|" + target);
        }

        [Fact]
        public void UnknownCodesFailOrFallBack()
        {
            // An unknown code has no full data, but its display name falls back to the code
            // itself, and Validate throws for it.
            Assert.Null(LanguageData.GetCompleteLanguageData("xyz"));
            Assert.Equal("xyz", new Language("xyz").DisplayName);
            Assert.Throws<System.ArgumentException>(() => Language.Validate("xyz"));
            Language.Validate("ger-AT");
        }
    }
}
