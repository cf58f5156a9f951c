/*
 * Holds one auto-translation match: the source text S1, a target text S2, and where the match
 * starts in a segment and how long it is. Every write through the S2 property turns Chinese
 * numerals into ASCII digits. ConvertToChineseLongDate, ConvertToChineseLongTime and
 * StandardizeDateTimeString parse the stored text with a culture's date format and write their
 * result straight into the backing field, so that result keeps its characters exactly as built.
 * GetText1, GetText2 and SourceText build fresh segments from the strings on each read.
 * CorrectPositionRelatedData replaces the position and S1 from the range and segment it is given,
 * and leaves S2 alone.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using IxlaRen.AutoTranslators;
using System.Linq;

namespace IxlaRen.AutoTranslators
{
	[Serializable]
	public class AutoTranslatableHit : ITextPairProvider, IHighlightSource, IPositionTransformableHit
	{
		/// <summary>
		/// Backing store for S2. The setter fills it with normalized text, while the three
		/// conversion methods assign it directly and skip that normalization, so reading S2 after a
		/// conversion returns the Chinese numerals or formatted text as they were built.
		/// </summary>
		private string _s2;
		/// <summary>
		/// Fixed label returned by SourceName and written into ToString.
		/// </summary>
		private readonly string sourceName = "AutoTranslation";

		/// <summary>
		/// Source-side text, public and writable; CorrectPositionRelatedData overwrites it with the
		/// plain text of the segment it receives.
		/// </summary>
		public string S1;

        public string S2 { get {
                return _s2;
            }

            // Every assignment, the constructor's included, normalizes the text. Runs of 月 or 日
            // collapse to one, then each Chinese digit becomes an ASCII digit, one character at a
            // time. 十 gives a 1 when no digit precedes it and a 0 when none follows, so "二十"
            // gives "20", "十二" gives "12", "二十五" gives "25" and "十" gives "10". A null
            // value makes Regex.Replace throw.
            set
            {
                value = Regex.Replace(value, @"[月]{2,}","月");
                value = Regex.Replace(value, @"[日]{2,}", "日");

                string s2mod = string.Empty;
                for(int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                        switch (c)
                        {
                            case '一':
                                s2mod += "1";
                                break;
                            case '二':
                                s2mod += "2";
                                break;
                            case '三':
                                s2mod += "3";
                                break;
                            case '四':
                                s2mod += "4";
                                break;
                            case '五':
                                s2mod += "5";
                                break;
                            case '六':
                                s2mod += "6";
                                break;
                            case '七':
                                s2mod += "7";
                                break;
                            case '八':
                                s2mod += "8";
                                break;
                            case '九':
                                s2mod += "9";
                                break;
                            case '十':
                                s2mod += (i > 0 && "一二三四五六七八九".IndexOf(value[i - 1]) >= 0 ? "" : "1")
                                    + (i + 1 < value.Length && "一二三四五六七八九".IndexOf(value[i + 1]) >= 0 ? "" : "0");
                                break;
                            case '零':
                                s2mod += "0";
                                break;
                            default:
                                s2mod += c;
                                break;
                    }
                }
                _s2 = s2mod;
            }
        }

		public string SourceName
		{
			get { return sourceName; }
		}

		/// <summary>
		/// Calls SegmentBuilder.CreateFromString on every read instead of caching, so the result
		/// always reflects the current S1.
		/// </summary>
		public Segment GetText1
		{
			get { return SegmentBuilder.CreateFromString(S1); }
		}

		/// <summary>
		/// Same as GetText1 but built from S2, which holds the normalized or converted text.
		/// </summary>
		public Segment GetText2
		{
			get { return SegmentBuilder.CreateFromString(S2); }
		}

		/// <summary>
		/// Gives only the source label line from ToString; neither text appears in it.
		/// </summary>
		public string Description
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Final text of a segment rebuilt from S1 through GetText1 on each read.
		/// </summary>
		FormattedString IPositionTransformableHit.SourceText
		{
			get { return GetText1.FinalText; }
		}

		CharIndex IPositionTransformableHit.StartPosInSegment
		{
			get { return StartPosInSegment; }
		}

		int IPositionTransformableHit.LengthInSegment
		{
			get { return LengthInSegment; }
		}

		bool IPositionTransformableHit.CreatedInPlainTextPosition
		{
			// Always false for this type.
			get { return false; }
		}

		/// <summary>
		/// Set by the constructor and replaced by CorrectPositionRelatedData; the explicit
		/// interface members above read these two fields.
		/// </summary>
		public CharIndex StartPosInSegment;
		public int LengthInSegment;

		/// <summary>
		/// len is stored as passed and is not checked against s1. s2 goes through the S2 setter, so
		/// a value such as "二十" is held as "20".
		/// </summary>
		public AutoTranslatableHit(string s1, string s2, CharIndex idx, int len)
		{
			S1 = s1;
			S2 = s2;
			StartPosInSegment = idx;
			LengthInSegment = len;
		}

		/// <summary>
		/// Yields exactly "Source: AutoTranslation" followed by CRLF.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Source: ");
			sb.Append(sourceName);
			sb.Append("\r\n");

			return sb.ToString();
		}

		/// <summary>
		/// This is useful for providing tooltips for scanned strings in LB
		/// </summary>
		public string GetTooltip()
		{
			// Returns the text as stored, so after a conversion the tooltip shows the Chinese or
			// reformatted form rather than normalized digits.
			return S2;
		}

		/// <summary>
		/// The hit is its own text-pair provider, so it hands back itself.
		/// </summary>
		public ITextPairProvider GetCreatorObject()
		{
			return this;
		}

		/// <summary>
		/// Takes start and length from range and rebuilds S1 as the plain text of sourceText. S2 is
		/// not touched, so the target text is not derived again from the new source.
		/// </summary>
		void IPositionTransformableHit.CorrectPositionRelatedData(CharRange range, Segment sourceText)
		{
			StartPosInSegment = range.Start;
			LengthInSegment = range.Length;
			S1 = sourceText.Text.BuildPlainText();
		}

        /// <summary>
        /// Parses the stored text as a date with ci's format and rewrites it with Chinese numerals
        /// followed by 年, 月 and 日; any time part is dropped. Null or whitespace text returns an
        /// empty string and leaves the field as it is. Text that fails to parse, or a null ci (its
        /// DateTimeFormat is read inside the try), returns the stored text unchanged.
        /// </summary>
        public string ConvertToChineseLongDate(CultureInfo ci)
        {
            if (string.IsNullOrWhiteSpace(_s2)) return string.Empty;

            DateTime result = DateTime.MinValue;
            try
            {
                // Parses the digits the setter produced, for example "二十" stored as "20", not the
                // Chinese numerals that were first assigned.
                result = DateTime.Parse(_s2, ci.DateTimeFormat);
            }
            catch
            {
                return _s2;
            }

            // Plain decimal strings without padding, so month and day have one or two characters.
            string year = result.Year.ToString();
            string month = result.Month.ToString();
            string day = result.Day.ToString();

            string resultString = string.Empty;
            // Year digits map one by one, with 0 written as 零, so a year of 2008 gives 二零零八.
            for (int i = 0; i < year.Length; i++)
            {
                var c = year[i];
                switch (c)
                {
                    case '1':
                        resultString += "一";
                        break;
                    case '2':
                        resultString += "二";
                        break;
                    case '3':
                        resultString += "三";
                        break;
                    case '4':
                        resultString += "四";
                        break;
                    case '5':
                        resultString += "五";
                        break;
                    case '6':
                        resultString += "六";
                        break;
                    case '7':
                        resultString += "七";
                        break;
                    case '8':
                        resultString += "八";
                        break;
                    case '9':
                        resultString += "九";
                        break;
                    case '0':
                        resultString += "零";
                        break;
                    default:
                        resultString += c;
                        break;
                }
            }

            resultString += "年";

            // Months 10 to 12 are spelled out with no leading 一. Months 1 to 9 are a single digit
            // and go through the loop, so 7 gives 七.
            if(month == "10")
            {
                resultString += "十";
            }
            else if(month =="11")
            {
                resultString += "十一";
            }
            else if (month =="12")
            {
                resultString += "十二";
            }
            else
            {
                for (int i = 0; i < month.Length; i++)
                {
                    var c = month[i];
                    switch (c)
                    {
                        case '1':
                            resultString += "一";
                            break;
                        case '2':
                            resultString += "二";
                            break;
                        case '3':
                            resultString += "三";
                            break;
                        case '4':
                            resultString += "四";
                            break;
                        case '5':
                            resultString += "五";
                            break;
                        case '6':
                            resultString += "六";
                            break;
                        case '7':
                            resultString += "七";
                            break;
                        case '8':
                            resultString += "八";
                            break;
                        case '9':
                            resultString += "九";
                            break;
                        case '0':
                            resultString += "零";
                            break;
                        default:
                            resultString += c;
                            break;
                    }
                }
            }

            resultString += "月";

            // Day 10 is written 十 alone; every other day goes digit by digit.
            if(day == "10")
            {
                resultString += "十";
            }

            else
            {
                // A two-digit day gets 十 after its first digit, and a units 0 is dropped: 20 gives
                // 二十, 25 gives 二十五, 15 gives 一十五 and 30 gives 三十.
                for (int i = 0; i < day.Length; i++)
                {
                    var c = day[i];
                    switch (c)
                    {
                        case '1':
                            resultString += "一";
                            break;
                        case '2':
                            resultString += "二";
                            break;
                        case '3':
                            resultString += "三";
                            break;
                        case '4':
                            resultString += "四";
                            break;
                        case '5':
                            resultString += "五";
                            break;
                        case '6':
                            resultString += "六";
                            break;
                        case '7':
                            resultString += "七";
                            break;
                        case '8':
                            resultString += "八";
                            break;
                        case '9':
                            resultString += "九";
                            break;
                        // Adds nothing, because a 0 here can only be the units digit of 20 or 30,
                        // since DateTime days start at 1.
                        case '0':
                            break;
                        default:
                            resultString += c;
                            break;
                    }
                    if (day.Length > 1 && i==0) resultString += "十";
                }
            }

            resultString += "日";
            // Written to the field, not through S2. Passing 一十五 back through the setter would give
            // "15" again.
            _s2 = resultString;
            return resultString;
        }

        /// <summary>
        /// Like ConvertToChineseLongDate, overwrites _s2 only on success. Hour, minute and second
        /// each follow the day rule: 14:05:30 gives 一十四时五分三十秒. A 0 value is written 零, so
        /// midnight gives 零时零分零秒.
        /// </summary>
        public string ConvertToChineseLongTime(CultureInfo ci)
        {
            // Null or whitespace text returns an empty string. A parse failure or a null ci
            // returns the field unchanged. The date part of the parsed value is ignored.
            if (string.IsNullOrWhiteSpace(_s2)) return string.Empty;

            DateTime result = DateTime.MinValue;
            try
            {
                result = DateTime.Parse(_s2, ci.DateTimeFormat);
            }
            catch
            {
                return _s2;
            }

            // Hour runs from 0 to 23, so afternoon hours are two-digit values: 15 gives 一十五.
            string hh = result.Hour.ToString();
            string mm = result.Minute.ToString();
            string ss = result.Second.ToString();

            string resultString = string.Empty;

            // True for values of 10 or more, and it places 十 after the first digit. It is computed
            // again for minutes and seconds.
            bool isMoreThan10 = hh.Length>1;

            if (hh == "10")
            {
                resultString+="十";
            }
            else
            {
                for (int i = 0; i < hh.Length; i++)
                {
                    var c = hh[i];
                    switch (c)
                    {
                        case '1':
                            resultString += "一";
                            break;
                        case '2':
                            resultString += "二";
                            break;
                        case '3':
                            resultString += "三";
                            break;
                        case '4':
                            resultString += "四";
                            break;
                        case '5':
                            resultString += "五";
                            break;
                        case '6':
                            resultString += "六";
                            break;
                        case '7':
                            resultString += "七";
                            break;
                        case '8':
                            resultString += "八";
                            break;
                        case '9':
                            resultString += "九";
                            break;
                        case '0':
                            // A units 0 adds nothing after 十; a value of 0 alone is written 零.
                            if (hh.Length == 1) resultString += "零";
                            break;
                        default:
                            resultString += c;
                            break;
                    }
                    if (isMoreThan10 && i==0) resultString += "十";
                }
            }

            resultString += "时";

            isMoreThan10=mm.Length>1;
            if (mm == "10")
            {
                resultString += "十";
            }
            else
            {
                for (int i = 0; i < mm.Length; i++)
                {
                    var c = mm[i];
                    switch (c)
                    {
                        case '1':
                            resultString += "一";
                            break;
                        case '2':
                            resultString += "二";
                            break;
                        case '3':
                            resultString += "三";
                            break;
                        case '4':
                            resultString += "四";
                            break;
                        case '5':
                            resultString += "五";
                            break;
                        case '6':
                            resultString += "六";
                            break;
                        case '7':
                            resultString += "七";
                            break;
                        case '8':
                            resultString += "八";
                            break;
                        case '9':
                            resultString += "九";
                            break;
                        case '0':
                            if (mm.Length == 1) resultString += "零";
                            break;
                        default:
                            resultString += c;
                            break;
                    }
                    if(isMoreThan10 && i==0 ) resultString += "十";
                }
            }

            resultString += "分";

            isMoreThan10=ss.Length>1;

            if (ss == "10")
            {
                resultString += "十";
            }
            else
            {
                for (int i = 0; i < ss.Length; i++)
                {
                    var c = ss[i];
                    switch (c)
                    {
                        case '1':
                            resultString += "一";
                            break;
                        case '2':
                            resultString += "二";
                            break;
                        case '3':
                            resultString += "三";
                            break;
                        case '4':
                            resultString += "四";
                            break;
                        case '5':
                            resultString += "五";
                            break;
                        case '6':
                            resultString += "六";
                            break;
                        case '7':
                            resultString += "七";
                            break;
                        case '8':
                            resultString += "八";
                            break;
                        case '9':
                            resultString += "九";
                            break;
                        case '0':
                            if (ss.Length == 1) resultString += "零";
                            break;
                        default:
                            resultString += c;
                            break;
                    }
                    if (isMoreThan10 && i==0) resultString += "十";
                }
            }

            resultString += "秒";
            // Stored directly, as in the date conversion, so a later read of S2 returns the
            // Chinese form.
            _s2 = resultString;
            return resultString;
        }

        /// <summary>
        /// Parses the field again with ci's format and rewrites it with pattern in the same
        /// culture; a pattern of "yyyy-MM-dd" gives a four-digit year and a two-digit month and day
        /// joined by hyphens. Any exception is swallowed and the field is left unchanged, whether
        /// it comes from a null or unparseable field, a null ci or an invalid pattern. The result
        /// does not pass through the S2 setter.
        /// </summary>
        public void StandardizeDateTimeString(CultureInfo ci, string pattern)
        {
            try
            {
                DateTime result = DateTime.Parse(_s2, ci.DateTimeFormat);
                _s2 = result.ToString(pattern, ci.DateTimeFormat);
            }
            catch(Exception)
            { }
        }
    }
}
