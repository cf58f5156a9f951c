/*
 * Builds the rule tables used to auto-translate dates, times and units between a source and a
 * target culture. LoadDefaultDateTimeData fills TranslationSource and TranslationDest with paired
 * name lists (day names, month names, AM/PM designators) under shared list tokens such as
 * "#GALDENIAenMONS#". It then adds entries to AutoTranslateList, one per source-culture date or
 * time format. Each entry's Name is a match regex and its single item is a replacement that
 * rewrites the hit in the user's target pattern. ConvertDatePatternToRegExp and
 * ConvertTimePatternToRegExp produce both sides from .NET format strings. The static regex
 * fragments embed the list tokens, so they are shared by every instance and rebuilt on each load;
 * a load must come before any conversion that needs month, day-name or designator groups.
 */
namespace IxlaRen.AutoTranslators
{
    using System;
    using System.Xml.Serialization;
    using System.Collections;
    using System.Collections.Generic;
    using IxlaRen.Core_Structures;
    using System.Runtime.Serialization;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// KnownType tells a data-contract serializer that MetricConverter objects may appear where
    /// only object is declared, as in the untyped metricsConverterList.
    /// </summary>
    [Serializable]
    [KnownType(typeof(MetricConverter))]
    public class AutoTranslationData_Impl : IDataWithTimestamp
    {
        /// <summary>
        /// The {0} slot takes the source culture's two-letter ISO code, e.g. "#GALDENIAenMONS#" for
        /// English. The result is used both as a list entry Name and as a token inside regex text.
        /// </summary>
        public static string gMonthNamesFmtStr = "#GALDENIA{0}MONS#";
        /// <summary>
        /// The day-name list token, set up like the month one; the dn groups of gD4RegExpr and
        /// gD3RegExpr wrap it.
        /// </summary>
        public static string gDayNamesFmtStr = "#GALDENIA{0}DAYS#";
        /// <summary>
        /// The AM/PM list token, for example "#GALDENIAenTDSG#" for an English source, wrapped by
        /// the tt group of gTimeDesignatorRegExpr.
        /// </summary>
        public static string gTimeDesignatorsFmtStr = "#GALDENIA{0}TDSG#";
        public static string gDatePatternsFormat = "#GALDENIA{0}DAYS#";

        // Date and Time Placeholders
        public static string gY5Placeholder = "\x2000";
        /// <summary>
        /// Each placeholder is a single character, distinct from all the others. The converters
        /// first write these in place of format tokens and only afterwards swap them for regex
        /// text, so regex text already inserted is never scanned again for tokens.
        /// </summary>
        public static string gY4Placeholder = "\x2001";
        public static string gY3Placeholder = "\x2002";
        public static string gY2Placeholder = "\x2003";
        public static string gY1Placeholder = "\x2004";
        public static string gM4Placeholder = "\x2005";
        public static string gM3Placeholder = "\x2006";
        public static string gM2Placeholder = "\x2007";
        public static string gM1Placeholder = "\x2008";
        public static string gD4Placeholder = "\x2009";
        public static string gD3Placeholder = "\x200A";
        public static string gD2Placeholder = "\x200B";
        public static string gD1Placeholder = "\x200C";

        /// <summary>
        /// In replacement mode every year width collapses to this one marker, and the month and day
        /// widths do the same below, because a replacement only needs ${yr}, ${m} or ${d} whatever
        /// the width.
        /// </summary>
        public static string gYrReplacementPlaceholder = "\x200D";
        public static string gMonReplacementPlaceholder = "\x200E";
        public static string gDayReplacementPlaceholder = "\x200F";

        public static string gDateSeparatorPlaceholder = "\x2010";
        public static string gTimeSeparatorPlaceholder = "\x2011";

        /// <summary>
        /// yyyyy needs five digits, yyyy four, yyy three and yy two, while a single y takes one or
        /// two. Every variant captures into yr and swallows whitespace on both sides, so spaces
        /// around separators still match.
        /// </summary>
        public static string gY5RegExpr = @"\s*(?<yr>[0-9]{5})\s*";
        public static string gY4RegExpr = @"\s*(?<yr>[0-9]{4})\s*";
        public static string gY3RegExpr = @"\s*(?<yr>[0-9]{3})\s*";
        public static string gY2RegExpr = @"\s*(?<yr>[0-9]{2})\s*";
        public static string gY1RegExpr = @"\s*(?<yr>[0-9]{1,2})\s*";

        /// <summary>
        /// Hour, minute and second each take one or two digits whether the format had one letter or
        /// two, so "9:05" and "09:05" both match a regex built from hh:mm.
        /// </summary>
        public static string gHrRegExpr = @"\s*(?<hr>[0-9]{1,2})\s*";
        public static string gMinRegExpr = @"\s*(?<mn>[0-9]{1,2})\s*";
        public static string gSecRegExpr = @"\s*(?<sc>[0-9]{1,2})\s*";
        /// <summary>
        /// Built during type initialization, before any load has set the designator token, so this
        /// starts with an empty tt group until LoadDefaultDateTimeData rebuilds it.
        /// </summary>
        public static string gTimeDesignatorRegExpr = @"\s*(?<tt>" +  _time_designator + @")\s*";

        /// <summary>
        /// LoadDefaultDateTimeData adds rules for these two fixed shapes whenever time patterns are
        /// loaded, each shape mapped onto itself.
        /// </summary>
        public static string gMinSecPatterns = @"mm:ss";
        public static string gHourMinPatterns = @"hh:mm";

        // RegExp Replacement Strings
        public static string gHrReplacementRegExpr = @"${hr}";
        public static string gMinReplacementRegExpr = @"${mn}";
        public static string gSecReplacementRegExpr = @"${sc}";
        public static string gTimeDesignatorReplacementRegExpr = @"${tt}";

        // Date and Time related RegExps
        public static string gM4RegExpr = @"\s*(?<m>" + _month_name + @")\s*";
        public static string gM3RegExpr = @"\s*(?<m>" + _month_name + @"\.?)\s*";
        /// <summary>
        /// A numeric month written MM needs two digits, while M takes one or two.
        /// </summary>
        public static string gM2RegExpr = @"\s*(?<m>[0-9]{2})\s*";
        public static string gM1RegExpr = @"\s*(?<m>[0-9]{1,2})\s*";

        /// <summary>
        /// Day names capture into dn, a group separate from the numeric day group d, so a day name
        /// can never fill ${d}.
        /// </summary>
        public static string gD4RegExpr = @"\s*(?<dn>" + _day_name + @")\s*";
        public static string gD3RegExpr = @"\s*(?<dn>" + _day_name + @"\.?)\s*";
        /// <summary>
        /// A numeric day written dd needs two digits, while d takes one or two.
        /// </summary>
        public static string gD2RegExpr = @"\s*(?<d>[0-9]{2})\s*";
        public static string gD1RegExpr = @"\s*(?<d>[0-9]{1,2})\s*";

        /// <summary>
        /// These hold list names such as "#GALDENIAenMONS#", not the month or day names themselves,
        /// so the m, d and tt groups wrap that token. They are static, so every instance shares the
        /// values from the most recent LoadDefaultDateTimeData call.
        /// </summary>
        public static string _month_name = string.Empty;
        private static string _day_name = string.Empty;
        private static string _time_designator = string.Empty;

        /// <summary>
        /// Year, month and day are written in Chinese numerals here. The year takes two to four
        /// characters, the month one or two and the day one to three (二十四 is 24), with the
        /// character for ten allowed. The captured characters go into the ${yr}, ${m} and ${d}
        /// replacement unchanged.
        /// </summary>
        public static string gZhoLongDateRegExpr = @"\s*(?<yr>[零一二三四五六七八九]{2,4})\s*年\s*(?<m>[零一二三四五六七八九十]{1,2})\s*月\s*(?<d>[零一二三四五六七八九十]{1,3})\s*日";
        /// <summary>
        /// These use the same numeral classes as the long date, cut down to year plus month or
        /// month plus day. For a Chinese source, LoadDefaultDateTimeData maps them onto the user's
        /// year-month and month-day patterns.
        /// </summary>
        public static string gZhoLongYearMonthRegExpr = @"\s*(?<yr>[零一二三四五六七八九]{2,4})\s*年\s*(?<m>[零一二三四五六七八九十]{1,2})\s*月\s*";
        public static string gZhoLongMonthDayRegExpr = @"\s*(?<m>[零一二三四五六七八九十]{1,2})\s*月\s*(?<d>[零一二三四五六七八九十]{1,3})\s*日";

        /// <summary>
        /// Extra match shapes, with the day before or after an abbreviated or full month name. They
        /// are added only for languages that separate words with spaces, and all of them rewrite to
        /// the user's long date pattern.
        /// </summary>
        public static string gWesternLongDatePattern1 = "d MMM, yyyy";
        public static string gWesternLongDatePattern2 = "d MMMM, yyyy";
        public static string gWesternLongDatePattern3 = "MMM d, yyyy";
        public static string gWesternLongDatePattern4 = "MMMM d, yyyy";

        // RegExp Replacement Strings
        public static string gYrReplacementRegExpr = @"${yr}";
        public static string gMonReplacementRegExpr = @"${m}";
        public static string gDayReplacementRegExpr = @"${d}";

        /// <summary>
        /// Loaded date time patterns for the last set of file directions
        /// </summary>
        private CultureInfo _current_cisrc = null;
        private CultureInfo _current_citgt = null;
        private DefaultDateTimePatterns _current_dtpatterns = null;
        public DefaultDateTimePatterns Current_DateTime_Patterns { get { return _current_dtpatterns; } }
        public CultureInfo Current_Target_Culture { get { return _current_citgt; } }
        public CultureInfo Current_Source_Culture { get { return _current_cisrc; } }
        /// <summary>
        /// Stays Unknown until LoadDefaultDateTimeData sets it to DateTypes or TimeTypes.
        /// </summary>
        public AutoTransRegExprTypes Current_RegExpression_Type { get; private set; }

        /// <summary>
        /// The rules: each entry's Name is a match regex and its single item is the replacement
        /// text.
        /// </summary>
        public ListContainer AutoTranslateList
        {
            get { return autoTranslateList; }
            set { autoTranslateList = value; }
        }
        private ListContainer autoTranslateList = new ListContainer();
        private ListContainer translationDest = new ListContainer();
        /// <summary>
        /// Untyped list; the methods here put only MetricConverter objects into it.
        /// </summary>
        public ArrayList MetricsConverterList
        {
            get { return metricsConverterList; }
            set { metricsConverterList = value; }
        }
        /// <summary>
        /// Source-culture lists: each entry's Name is a list token and its single item holds the
        /// alternatives joined by '|'. TranslationDest holds the target lists under the same
        /// tokens, with alternatives in the same order.
        /// </summary>
        public ListContainer TranslationSource
        {
            get { return translationSource; }
            set { translationSource = value; }
        }
        public ListContainer TranslationDest
        {
            get { return translationDest; }
            set { translationDest = value; }
        }
        /// <summary>
        /// Named alternatives with no counterpart in TranslationDest; in CreateTestData the
        /// "#penznem#" list sits here, and the rules that use it only move its capture with $n.
        /// </summary>
        public ListContainer RegexExtensionNames
        {
            get { return translationRegexExtensionNames; }
            set { translationRegexExtensionNames = value; }
        }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Hands back the instance itself as the IDataWithTimestamp payload.
        /// </summary>
        public object Data { get { return this; } }

        private ListContainer translationSource = new ListContainer();
        private ArrayList metricsConverterList = new ArrayList();
        private ListContainer translationRegexExtensionNames = new ListContainer();

        public AutoTranslationData_Impl()
        {
            this.Current_RegExpression_Type = AutoTransRegExprTypes.Unknown;
        }

        /// <summary>
        /// Replaces the converter list, dropping any converters added earlier, with the same three
        /// that LoadDefaultMetricConversionData and CreateTestData create.
        /// </summary>
        public void CreateDefaultData(LanguagePair languagePair)
        {
            metricsConverterList = new ArrayList();
            MetricConverter converter = new MetricConverter("inch", "cm", 2.54, 0.0, false, false);
            metricsConverterList.Add(converter);
            converter = new MetricConverter("°F", "°C", 0.555555, -17.777778, false, false);
            metricsConverterList.Add(converter);
            converter = new MetricConverter("°C", "°F", 1.8, 32.0, false, false);
            metricsConverterList.Add(converter);
        }

        /// <summary>
        /// Replaces all four lists with a small fixed set. The rule Names use "#...#" list tokens,
        /// which TranslationSource, TranslationDest and RegexExtensionNames define further down.
        /// </summary>
        public void CreateTestData()
        {
            // Data for test translation/conversion
            ListContainer regExpression = new ListContainer();

            autoTranslateList = new ListContainer();
            regExpression = new ListContainer();
            // Group 1 is the whole day number, group 2 its inner repeat, group 3 the month token
            // and group 4 the four-digit year. The replacement therefore writes the year in
            // parentheses followed by a period, then the month, then the day followed by a period.
            regExpression.Name = @"(\d(\d)*) (#month#) (\d\d\d\d)";
            regExpression.Add(@"($4.) $3 $1.");
            autoTranslateList.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            // $2 and $1 swaps the two captures around the literal word "and".
            regExpression.Name = @"(#month#) and (#penznem#)";
            regExpression.Add(@"$2 and $1");
            autoTranslateList.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            regExpression.Name = @"(#month#) and (#month#)";
            regExpression.Add(@"$2 and $1");
            autoTranslateList.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            regExpression.Name = @"(#month#)";
            regExpression.Add(@"$1");
            autoTranslateList.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            // (of)* lets the word appear zero or more times. The replacement drops it and puts the
            // year, followed by a period, before the season token's capture.
            regExpression.Name = @"(#evszak#) (of)* (\d\d\d\d)";
            regExpression.Add(@"$3. $1");
            autoTranslateList.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            regExpression.Name = @"(#evszak#)";
            regExpression.Add(@"$1");
            autoTranslateList.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            // Group 1 is the token hit and group 2 the number after it, with optional .digits and
            // ,digits parts; $2$1 moves the token after the number.
            regExpression.Name = @"(#penznem#)((\d+)((\.\d*)(\,\d*))*)";
            regExpression.Add(@"$2$1");
            autoTranslateList.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            // (a)(n) with $2$1 turns "an" into "na".
            regExpression.Name = @"(a)(n)";
            regExpression.Add(@"$2$1");
            autoTranslateList.Add(regExpression, regExpression.Name);

            metricsConverterList = new ArrayList();
            MetricConverter converter = new MetricConverter("inch", "cm", 2.54, 0.0, false, false);
            metricsConverterList.Add(converter);
            converter = new MetricConverter("°F", "°C", 0.555555, -17.777778, false, false);
            metricsConverterList.Add(converter);
            converter = new MetricConverter("°C", "°F", 1.8, 32.0, false, false);
            metricsConverterList.Add(converter);

            // Each source list gets a target list under the same Name, with its alternatives in
            // the same order.
            translationSource = new ListContainer();
            regExpression = new ListContainer();
            regExpression.Name = "#month#";
            regExpression.Add("January|February|March|Apr$l");
            translationSource.Add(regExpression, regExpression.Name);

            translationDest = new ListContainer();
            regExpression = new ListContainer();
            regExpression.Name = "#month#";
            regExpression.Add(@"Január|Február|Március|Áprili$");
            translationDest.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            regExpression.Name = "#evszak#";
            regExpression.Add(@"Winter|Autumn");
            translationSource.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            regExpression.Name = "#evszak#";
            regExpression.Add(@"Tél|Ősz");
            translationDest.Add(regExpression, regExpression.Name);

            translationRegexExtensionNames = new ListContainer();
            regExpression = new ListContainer();
            regExpression.Name = "#penznem#";
            regExpression.Add("$|�|Ft");
            translationRegexExtensionNames.Add(regExpression, regExpression.Name);
        }

        /// <summary>
        /// Precondition: cisrc, citgt and UserSpecifiedDefaultTargetPatterns must not be null, as
        /// all three are dereferenced unconditionally. The name lists are built whatever the flags
        /// are; the flags only choose whether date rules, time rules or both are added. A rule is
        /// added only when FindName reports no entry with that Name, so the first replacement
        /// registered for a given match regex is kept. Within one load the order is user extras,
        /// then the source culture's formats, then the fixed western, Chinese or hh:mm and mm:ss
        /// shapes.
        /// </summary>
        public void LoadDefaultDateTimeData(CultureInfo cisrc, CultureInfo citgt, DefaultDateTimePatterns UserSpecifiedDefaultTargetPatterns, bool loadDatePatterns, bool loadTimePatterns)
        {
            // With both flags set the type is DateTypes; with neither set it is TimeTypes.
            this.Current_RegExpression_Type = loadDatePatterns? AutoTransRegExprTypes.DateTypes : AutoTransRegExprTypes.TimeTypes;
            _current_cisrc = cisrc;
            _current_citgt = citgt;

            // The 13th month name of a culture is empty; seeding it keeps "" out of the month alternatives.
            List<string> monthList = new List<string> { string.Empty };
            // Tracks the source day names already listed, so an abbreviation equal to a full name
            // appears only once.
            List<string> dayList = new List<string>();
            if (this.translationSource == null)
                this.translationSource = new ListContainer();
            string exprStrSource = string.Empty;
            string exprStrDest = string.Empty;
            string exprStrName = string.Empty;

            ListContainer regExpression;

            // Current_DateTime_Patterns then reports the target patterns whose replacements are
            // written below.
            this._current_dtpatterns = UserSpecifiedDefaultTargetPatterns;

            // NB: Days and abbreviated day names are listed BEFORE Months and abbreviated month names
            // This is becausing during REPLACEMENT, the parameter is parsed left to right, top to bottom.
            regExpression = new ListContainer();
            // The static day regexes embed this token once they are rebuilt further down; for an
            // English source it is "#GALDENIAenDAYS#".
            _day_name = gDayNamesFmtStr.Replace(@"{0}", cisrc.TwoLetterISOLanguageName);
            regExpression.Name = exprStrName = gDayNamesFmtStr.Replace(@"{0}", cisrc.TwoLetterISOLanguageName);

            // The loop is bounded by the shorter of the two cultures' arrays. Only the source name
            // is checked for duplicates, and the target name at the same index is appended
            // alongside it, so both strings keep the same count and order of alternatives.
            // Example: source names A,B with target names X,Y give "A|B" and "X|Y".
            for (int i = 0; i < cisrc.DateTimeFormat.DayNames.Length && i < citgt.DateTimeFormat.DayNames.Length; ++i)
            {
                string dn = cisrc.DateTimeFormat.DayNames[i];
                if (!dayList.Contains(dn))
                {
                    dayList.Add(dn);

                    // A separator goes before every alternative except the first; testing the
                    // source string alone is enough because both strings grow together.
                    if (!string.IsNullOrEmpty(exprStrSource))
                    {
                        exprStrSource += "|";
                        exprStrDest += "|";
                    }
                    exprStrSource += dn;
                    exprStrDest += citgt.DateTimeFormat.DayNames[i];
                }
            }
            // Abbreviations come after the full names. Where an abbreviation is a prefix of its
            // full name, the regex alternation therefore tries the full name first and does not
            // stop at the prefix.
            for (int i = 0; i < cisrc.DateTimeFormat.AbbreviatedDayNames.Length && i < citgt.DateTimeFormat.AbbreviatedDayNames.Length; ++i)
            {
                string dn = cisrc.DateTimeFormat.AbbreviatedDayNames[i];
                if (!dayList.Contains(dn))
                {
                    dayList.Add(dn);

                    if (!string.IsNullOrEmpty(exprStrSource))
                    {
                        exprStrSource += "|";
                        exprStrDest += "|";
                    }
                    exprStrSource += dn;
                    exprStrDest += citgt.DateTimeFormat.AbbreviatedDayNames[i];
                }
            }
            // The list is appended to the existing TranslationSource; this method removes no entry
            // left from an earlier load.
            regExpression.Add(exprStrSource);
            this.translationSource.Add(regExpression, regExpression.Name);

            if (this.translationDest == null)
                this.translationDest = new ListContainer();
            regExpression = new ListContainer();
            regExpression.Name = exprStrName;
            regExpression.Add(exprStrDest);
            this.translationDest.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            // The month token is built like the day token, and gM4RegExpr and gM3RegExpr embed it.
            _month_name = gMonthNamesFmtStr.Replace(@"{0}", cisrc.TwoLetterISOLanguageName);
            regExpression.Name = exprStrName = gMonthNamesFmtStr.Replace(@"{0}", cisrc.TwoLetterISOLanguageName);
            exprStrSource = exprStrDest = string.Empty;
            // Full names come first, then genitive forms, then abbreviations, all deduplicated
            // against the one monthList. A genitive form equal to its nominative is skipped
            // together with its target at that index.
            for (int i = 0; i < cisrc.DateTimeFormat.MonthNames.Length && i < citgt.DateTimeFormat.MonthNames.Length; ++i)
            {
                string dn = cisrc.DateTimeFormat.MonthNames[i];
                if (!monthList.Contains(dn))
                {
                    monthList.Add(dn);

                    if (!string.IsNullOrEmpty(exprStrSource))
                    {
                        exprStrSource += "|";
                        exprStrDest += "|";
                    }
                    exprStrSource += dn;
                    exprStrDest += citgt.DateTimeFormat.MonthNames[i];
                }
            }
            for (int i = 0; i < cisrc.DateTimeFormat.MonthGenitiveNames.Length && i < citgt.DateTimeFormat.MonthGenitiveNames.Length; ++i)
            {
                string dn = cisrc.DateTimeFormat.MonthGenitiveNames[i];
                if (!monthList.Contains(dn))
                {
                    monthList.Add(dn);

                    if (!string.IsNullOrEmpty(exprStrSource))
                    {
                        exprStrSource += "|";
                        exprStrDest += "|";
                    }
                    exprStrSource += dn;
                    exprStrDest += citgt.DateTimeFormat.MonthGenitiveNames[i];
                }
            }
            for (int i = 0; i < cisrc.DateTimeFormat.AbbreviatedMonthNames.Length && i < citgt.DateTimeFormat.AbbreviatedMonthNames.Length; ++i)
            {
                string dn = cisrc.DateTimeFormat.AbbreviatedMonthNames[i];
                if (!monthList.Contains(dn))
                {
                    monthList.Add(dn);

                    if (!string.IsNullOrEmpty(exprStrSource))
                    {
                        exprStrSource += "|";
                        exprStrDest += "|";
                    }
                    exprStrSource += dn;
                    exprStrDest += citgt.DateTimeFormat.AbbreviatedMonthNames[i];
                }
            }
            regExpression.Add(exprStrSource);
            this.translationSource.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            regExpression.Name = exprStrName;
            regExpression.Add(exprStrDest);
            this.translationDest.Add(regExpression, regExpression.Name);

            regExpression = new ListContainer();
            _time_designator = gTimeDesignatorsFmtStr.Replace(@"{0}", cisrc.TwoLetterISOLanguageName);
            regExpression.Name = exprStrName = gTimeDesignatorsFmtStr.Replace(@"{0}", cisrc.TwoLetterISOLanguageName);
            exprStrSource = exprStrDest = string.Empty;
            // AM and PM are not deduplicated. A culture whose designators are both empty yields
            // just "|".
            exprStrSource = cisrc.DateTimeFormat.AMDesignator + "|" + cisrc.DateTimeFormat.PMDesignator;
            exprStrDest = citgt.DateTimeFormat.AMDesignator + "|" + citgt.DateTimeFormat.PMDesignator;
            regExpression.Add(exprStrSource);
            this.translationSource.Add(regExpression, regExpression.Name);
            regExpression = new ListContainer();
            regExpression.Name = exprStrName;
            regExpression.Add(exprStrDest);
            this.translationDest.Add(regExpression, regExpression.Name);

            // ------------------------------------------------
            // Create additional Patterns for Date formats
            string[] patterns2CheckForDate = cisrc.DateTimeFormat.GetAllDateTimePatterns('D');
            // Every long-date rule gets this replacement: the user's target long date pattern in
            // ${yr}, ${m}, ${d} form. It is computed even when date patterns are not loaded.
            string refLongDatePattern = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.LongDatePattern, true);
            string refLongDatePatternMatch = string.Empty;

            // Create additional Patterns for Date elements
            if (loadDatePatterns)
            {
                // These must be rebuilt before the converter calls below, which read them, because
                // the static initializers captured empty names. For an English source gM4RegExpr
                // becomes \s*(?<m>#GALDENIAenMONS#)\s*.
                gM4RegExpr = @"\s*(?<m>" + _month_name + @")\s*";
                gM3RegExpr = @"\s*(?<m>" + _month_name + @"\.?)\s*";
                gD4RegExpr = @"\s*(?<dn>" + _day_name + @")\s*";
                gD3RegExpr = @"\s*(?<dn>" + _day_name + @"\.?)\s*";
                gTimeDesignatorRegExpr = @"\s*(?<tt>" + _time_designator + @")\s*";

                if (autoTranslateList == null)
                    autoTranslateList = new ListContainer();

                // User-supplied extra formats go in first, so their rule holds the Name if a
                // culture format later produces the same regex.
                if (UserSpecifiedDefaultTargetPatterns.AdditionalDatePatternsToMatch != null)
                {
                    for (int i = 0; i < UserSpecifiedDefaultTargetPatterns.AdditionalDatePatternsToMatch.Length; i++)
                    {
                        refLongDatePatternMatch = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.AdditionalDatePatternsToMatch[i], false);
                        // Skipped when a rule with exactly this regex text already exists, whether
                        // from this load or an earlier one.
                        if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                        {
                            regExpression = new ListContainer();

                            regExpression.Name = refLongDatePatternMatch;
                            regExpression.Add(refLongDatePattern);
                            autoTranslateList.Add(regExpression, regExpression.Name);
                        }

                    }
                }

                for (int i = 0; i < patterns2CheckForDate.Length; i++)
                {
                    refLongDatePatternMatch = ConvertDatePatternToRegExp(patterns2CheckForDate[i], false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();

                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }

                // The western shapes are added only when LanguageData reports the source language
                // as not nonspacing. The language is judged from the three-letter code derived
                // from the culture name.
                if (!LanguageData.IsNonspacingLanguage(LanguageData.GetThreeLetterIsoLangCodeFromCultureName(cisrc.Name)))
                {
                    refLongDatePatternMatch = ConvertDatePatternToRegExp(gWesternLongDatePattern1, false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();
                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }

                    refLongDatePatternMatch = ConvertDatePatternToRegExp(gWesternLongDatePattern2, false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();
                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }

                    refLongDatePatternMatch = ConvertDatePatternToRegExp(gWesternLongDatePattern3, false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();
                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }

                    refLongDatePatternMatch = ConvertDatePatternToRegExp(gWesternLongDatePattern4, false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();
                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }

                }

                // A case-insensitive test for a Chinese source. It adds the Chinese-numeral long
                // date regex with the same long date replacement computed above.
                if (cisrc.ThreeLetterISOLanguageName.ToLower() == "zho")
                {
                    refLongDatePatternMatch = gZhoLongDateRegExpr;
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        refLongDatePattern = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.LongDatePattern, true);
                        regExpression = new ListContainer();
                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }

                // SHORT DATE PATTERNS
                // ------------------------------------------------
                patterns2CheckForDate = cisrc.DateTimeFormat.GetAllDateTimePatterns('d');
                refLongDatePattern = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.ShortDatePattern, true);
                refLongDatePatternMatch = string.Empty;
                for (int i = 0; i < patterns2CheckForDate.Length; i++)
                {
                    refLongDatePatternMatch = ConvertDatePatternToRegExp(patterns2CheckForDate[i], false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();

                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }

                // YEAR MONTH PATTERNS
                // ------------------------------------------------
                patterns2CheckForDate = cisrc.DateTimeFormat.GetAllDateTimePatterns('Y');
                refLongDatePattern = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.YearMonthPattern, true);
                refLongDatePatternMatch = string.Empty;
                for (int i = 0; i < patterns2CheckForDate.Length; i++)
                {
                    refLongDatePatternMatch = ConvertDatePatternToRegExp(patterns2CheckForDate[i], false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();

                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }

                // MONTH DAY PATTERNS
                // ------------------------------------------------
                patterns2CheckForDate = cisrc.DateTimeFormat.GetAllDateTimePatterns('M');
                refLongDatePattern = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.MonthDayPattern, true);
                refLongDatePatternMatch = string.Empty;
                for (int i = 0; i < patterns2CheckForDate.Length; i++)
                {
                    refLongDatePatternMatch = ConvertDatePatternToRegExp(patterns2CheckForDate[i], false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();

                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }

                // The Chinese year-month and month-day shapes come after the culture's own
                // formats, so an identical regex registered earlier keeps its replacement.
                if (cisrc.ThreeLetterISOLanguageName.ToLower() == "zho")
                {
                    refLongDatePatternMatch = gZhoLongYearMonthRegExpr;
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        refLongDatePattern = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.YearMonthPattern, true);
                        regExpression = new ListContainer();
                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }

                    refLongDatePatternMatch = gZhoLongMonthDayRegExpr;
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        refLongDatePattern = ConvertDatePatternToRegExp(UserSpecifiedDefaultTargetPatterns.MonthDayPattern, true);
                        regExpression = new ListContainer();
                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }
            }

            // Create additional Patterns for Time elements
            if (loadTimePatterns)
            {
                // Rebuilt here as well, so the time rules get the current designator token even
                // when date patterns were not loaded.
                gTimeDesignatorRegExpr = @"\s*(?<tt>" + _time_designator + @")\s*";
                // -------------
                // Time
                if (autoTranslateList == null)
                    autoTranslateList = new ListContainer();

                // LONG TIME PATTERNS
                // ------------------------------------------------
                patterns2CheckForDate = cisrc.DateTimeFormat.GetAllDateTimePatterns('T');
                refLongDatePattern = ConvertTimePatternToRegExp(UserSpecifiedDefaultTargetPatterns.LongTimePattern, true);
                refLongDatePatternMatch = string.Empty;

                if (UserSpecifiedDefaultTargetPatterns.AdditionalTimePatternsToMatch != null)
                {
                    for (int i = 0; i < UserSpecifiedDefaultTargetPatterns.AdditionalTimePatternsToMatch.Length; i++)
                    {
                        refLongDatePatternMatch = ConvertTimePatternToRegExp(UserSpecifiedDefaultTargetPatterns.AdditionalTimePatternsToMatch[i], false);
                        if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                        {
                            regExpression = new ListContainer();

                            regExpression.Name = refLongDatePatternMatch;
                            regExpression.Add(refLongDatePattern);
                            autoTranslateList.Add(regExpression, regExpression.Name);
                        }
                    }
                }

                for (int i = 0; i < patterns2CheckForDate.Length; i++)
                {
                    refLongDatePatternMatch = ConvertTimePatternToRegExp(patterns2CheckForDate[i], false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();

                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }

                // SHORT TIME PATTERNS
                // ------------------------------------------------
                patterns2CheckForDate = cisrc.DateTimeFormat.GetAllDateTimePatterns('t');
                refLongDatePattern = ConvertTimePatternToRegExp(UserSpecifiedDefaultTargetPatterns.ShortTimePattern, true);
                refLongDatePatternMatch = string.Empty;
                for (int i = 0; i < patterns2CheckForDate.Length; i++)
                {
                    refLongDatePatternMatch = ConvertTimePatternToRegExp(patterns2CheckForDate[i], false);
                    if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                    {
                        regExpression = new ListContainer();

                        regExpression.Name = refLongDatePatternMatch;
                        regExpression.Add(refLongDatePattern);
                        autoTranslateList.Add(regExpression, regExpression.Name);
                    }
                }

                // Example: "hh:mm" gives the match \s*(?<hr>[0-9]{1,2})\s*:\s*(?<mn>[0-9]{1,2})\s*
                // and the replacement ${hr}:${mn}. A hit is rewritten with the surrounding spacing
                // removed and the digits unchanged.
                refLongDatePatternMatch = ConvertTimePatternToRegExp(gHourMinPatterns, false);
                refLongDatePattern = ConvertTimePatternToRegExp(gHourMinPatterns, true);
                if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                {
                    regExpression = new ListContainer();
                    regExpression.Name = refLongDatePatternMatch;
                    regExpression.Add(refLongDatePattern);
                    autoTranslateList.Add(regExpression, regExpression.Name);
                }

                // mm:ss is handled the same way with mn and sc groups. It comes after the culture
                // formats, so it cannot replace a replacement they already registered.
                refLongDatePatternMatch = ConvertTimePatternToRegExp(gMinSecPatterns, false);
                refLongDatePattern = ConvertTimePatternToRegExp(gMinSecPatterns, true);
                if (autoTranslateList.FindName(refLongDatePatternMatch) < 0)
                {
                    regExpression = new ListContainer();
                    regExpression.Name = refLongDatePatternMatch;
                    regExpression.Add(refLongDatePattern);
                    autoTranslateList.Add(regExpression, regExpression.Name);
                }
            }
        }

        /// <summary>
        /// Replaces the converter list with three fixed converters: inch to cm, °F to °C and °C to
        /// °F.
        /// </summary>
        public void LoadDefaultMetricConversionData(CultureInfo cisrc, CultureInfo citgt)
        {
            metricsConverterList = new ArrayList();
            MetricConverter converter = new MetricConverter("inch", "cm", 2.54, 0.0, false, false);
            metricsConverterList.Add(converter);
            converter = new MetricConverter("°F", "°C", 0.555555, -17.777778, false, false);
            metricsConverterList.Add(converter);
            converter = new MetricConverter("°C", "°F", 1.8, 32.0, false, false);
            metricsConverterList.Add(converter);
        }


        /// <summary>
        /// Converts date patterns such as yyyy-MM-dd into RegExpressions
        /// if @replacement is true, the pattern is assumed to be a replacement pattern and is thus converted to ${yr}-${m}-${d}
        /// </summary>
        /// <param name="replacement">if true, the pattern is assumed to be a replacement pattern</param>
        private string ConvertDatePatternToRegExp(string pattern, bool replacement)
        {
            // Automatically created patterns, such as the LongDatePattern in zh-CN, is in the format
            // yyyy年M月d日
            // These are NOT escaped, and hence must be escaped first
            // Quoted literal text, such as ' de ' in es-ES, is set aside behind one private-use
            // character per piece, so its letters are not read as tokens; it is put back escaped
            // at the end.
            List<string> literals = new List<string>();
            // Each quoted run becomes one private-use character, U+E100 for the first run and
            // U+E101 for the second, while literals keeps the text without its quotes. Example: "d
            // 'de' MMMM" becomes d, U+E100, MMMM with literals[0] = "de".
            pattern = Regex.Replace(pattern, @"'[^']*'|""[^""]*""", m => { literals.Add(m.Value.Substring(1, m.Length - 2)); return ((char)(0xE100 + literals.Count - 1)).ToString(); });
            // At this point only an unpaired apostrophe can remain.
            pattern = pattern.Replace(@"'", string.Empty);
            // Remaining quote marks that delimit literal text in .NET format strings are removed,
            // and the text between them is kept.
            pattern = pattern.Replace(@"""", string.Empty);
            // Escaping runs before token replacement, so separators such as '.' become literal,
            // while the regex text inserted later stays unescaped. The private-use markers pass
            // through unchanged.
            pattern = Regex.Escape(pattern);

            // Replace year
            pattern = pattern.Replace(@"yyyyy", replacement ? gYrReplacementPlaceholder : gY5Placeholder);
            pattern = pattern.Replace(@"yyyy", replacement ? gYrReplacementPlaceholder : gY4Placeholder);
            pattern = pattern.Replace(@"yyy", replacement ? gYrReplacementPlaceholder : gY3Placeholder);
            pattern = pattern.Replace(@"yy", replacement ? gYrReplacementPlaceholder : gY2Placeholder);
            pattern = pattern.Replace(@"y", replacement ? gYrReplacementPlaceholder : gY1Placeholder);

            // Only upper-case M counts as a month; MMMM and MMM become month-name groups, MM and M
            // digit groups.
            pattern = pattern.Replace(@"MMMM", replacement ? gMonReplacementPlaceholder : gM4Placeholder);
            pattern = pattern.Replace(@"MMM", replacement ? gMonReplacementPlaceholder : gM3Placeholder);
            pattern = pattern.Replace(@"MM", replacement ? gMonReplacementPlaceholder : gM2Placeholder);
            pattern = pattern.Replace(@"M", replacement ? gMonReplacementPlaceholder : gM1Placeholder);

            // A day name has its own group, dn, so it never stands in for the day number ${d}. A
            // replacement writes no day name: the source may have none, and the hit's
            // standardization to the target's long date pattern gives the date's own day name.
            pattern = pattern.Replace(@"dddd", replacement ? string.Empty : gD4Placeholder);
            pattern = pattern.Replace(@"ddd", replacement ? string.Empty : gD3Placeholder);
            pattern = pattern.Replace(@"dd", replacement ? gDayReplacementPlaceholder : gD2Placeholder);
            pattern = pattern.Replace(@"d", replacement ? gDayReplacementPlaceholder : gD1Placeholder);

            // Every year width shares one marker, so "yy" and "yyyy" in the target pattern both
            // write the captured year exactly as it was matched.
            if (replacement)
            {
                pattern = pattern.Replace(gYrReplacementPlaceholder, gYrReplacementRegExpr);
                pattern = pattern.Replace(gMonReplacementPlaceholder, gMonReplacementRegExpr);
                pattern = pattern.Replace(gDayReplacementPlaceholder, gDayReplacementRegExpr);
            }
            else
            {
                // Example: "yyyy-MM-dd" arrives as the Y4, M2 and D2 placeholders separated by
                // '-', and leaves as
                // \s*(?<yr>[0-9]{4})\s*-\s*(?<m>[0-9]{2})\s*-\s*(?<d>[0-9]{2})\s*.
                pattern = pattern.Replace(gY5Placeholder, gY5RegExpr);
                pattern = pattern.Replace(gY4Placeholder, gY4RegExpr);
                pattern = pattern.Replace(gY3Placeholder, gY3RegExpr);
                pattern = pattern.Replace(gY2Placeholder, gY2RegExpr);
                pattern = pattern.Replace(gY1Placeholder, gY1RegExpr);

                pattern = pattern.Replace(gM4Placeholder, gM4RegExpr);
                pattern = pattern.Replace(gM3Placeholder, gM3RegExpr);
                pattern = pattern.Replace(gM2Placeholder, gM2RegExpr);
                pattern = pattern.Replace(gM1Placeholder, gM1RegExpr);

                pattern = pattern.Replace(gD4Placeholder, gD4RegExpr);
                pattern = pattern.Replace(gD3Placeholder, gD3RegExpr);
                pattern = pattern.Replace(gD2Placeholder, gD2RegExpr);
                pattern = pattern.Replace(gD1Placeholder, gD1RegExpr);
            }

            for (int i = 0; i < literals.Count; i++)
                pattern = pattern.Replace(((char)(0xE100 + i)).ToString(), Regex.Escape(literals[i]));
            return pattern;
        }

        /// <summary>
        /// Converts patterns such as h:mm:ss into RegExpressions
        /// if @replacement is true, h:mm:ss is assumed to be a replacement pattern and is thus converted to ${hr}:${mn}:${sc}
        /// </summary>
        /// <param name="replacement">if true, h:mm:ss is assumed to be a replacement pattern and is thus converted to ${hr}:${mn}:${sc}</param>
        private string ConvertTimePatternToRegExp(string pattern, bool replacement)
        {
            // Automatically created patterns, such as the LongTimePattern in zh-CN, is in the format
            // h:mm:ss
            // These are NOT escaped, and hence must be escaped first
            // Quoted literal text, such as ' Uhr' in de-DE, is set aside as in
            // ConvertDatePatternToRegExp.
            List<string> literals = new List<string>();
            pattern = Regex.Replace(pattern, @"'[^']*'|""[^""]*""", m => { literals.Add(m.Value.Substring(1, m.Length - 2)); return ((char)(0xE100 + literals.Count - 1)).ToString(); });
            pattern = pattern.Replace(@"'", string.Empty);
            pattern = pattern.Replace(@"""", string.Empty);
            pattern = Regex.Escape(pattern);

            // The date placeholders serve only as markers here: hours take Y2, minutes M2 and
            // seconds D2, and in replacement mode the year, month and day markers stand for hour,
            // minute and second. Both 12- and 24-hour letters map to the same hr group, so "H:mm"
            // and "hh:mm" give identical regex text and FindName merges them into one rule.
            pattern = pattern.Replace(@"HH", replacement ? gYrReplacementPlaceholder : gY2Placeholder);
            pattern = pattern.Replace(@"hh", replacement ? gYrReplacementPlaceholder : gY2Placeholder);
            pattern = pattern.Replace(@"H", replacement ? gYrReplacementPlaceholder : gY2Placeholder);
            pattern = pattern.Replace(@"h", replacement ? gYrReplacementPlaceholder : gY2Placeholder);

            // One or two m letters both map to the one-or-two-digit mn group.
            pattern = pattern.Replace(@"mm", replacement ? gMonReplacementPlaceholder : gM2Placeholder);
            pattern = pattern.Replace(@"m", replacement ? gMonReplacementPlaceholder : gM2Placeholder);

            pattern = pattern.Replace(@"ss", replacement ? gDayReplacementPlaceholder : gD2Placeholder);
            pattern = pattern.Replace(@"s", replacement ? gDayReplacementPlaceholder : gD2Placeholder);

            // The designator uses Y5 for matching and Y4 for replacement, markers that the steps
            // above leave unused. A single t gets the same whole-designator group as tt.
            pattern = pattern.Replace(@"tt", replacement ? gY4Placeholder : gY5Placeholder);
            pattern = pattern.Replace(@"t", replacement ? gY4Placeholder : gY5Placeholder);

            if (replacement)
            {
                pattern = pattern.Replace(gYrReplacementPlaceholder, gHrReplacementRegExpr);
                pattern = pattern.Replace(gMonReplacementPlaceholder, gMinReplacementRegExpr);
                pattern = pattern.Replace(gDayReplacementPlaceholder, gSecReplacementRegExpr);
                pattern = pattern.Replace(gY4Placeholder, gTimeDesignatorReplacementRegExpr);
            }
            else
            {
                pattern = pattern.Replace(gY2Placeholder, gHrRegExpr);
                pattern = pattern.Replace(gM2Placeholder, gMinRegExpr);
                pattern = pattern.Replace(gD2Placeholder, gSecRegExpr);
                pattern = pattern.Replace(gY5Placeholder, gTimeDesignatorRegExpr);
            }

            for (int i = 0; i < literals.Count; i++)
                pattern = pattern.Replace(((char)(0xE100 + i)).ToString(), Regex.Escape(literals[i]));
            return pattern;
        }
    }
}
