/*
 * Captures six date and time format patterns from a culture and offers them as two '|'-joined
 * strings that can be read and written back. The constructor copies the patterns from the
 * culture's DateTimeFormat. DatePatternsString and TimePatternsString join them in a fixed order,
 * and their setters split a string back into the same properties by position.
 */
using System;
using System.Globalization;

namespace IxlaRen.AutoTranslators
{
    public class DefaultDateTimePatterns
    {
        private char _value_separator = '|';

        public string LongDatePattern{get;set;}
        public string ShortDatePattern{get;set;}
        public string YearMonthPattern {get;set;}
        public string MonthDayPattern {get;set;}
        public string LongTimePattern {get;set;}
        public string ShortTimePattern {get;set;}
        
        /// <summary>
        /// These arrays are not set by the constructor and stay null until assigned.
        /// </summary>
        public string[] AdditionalDatePatternsToMatch{get;set;}
        public string[] AdditionalTimePatternsToMatch{get;set;}

        private CultureInfo _current_ci;

        public DefaultDateTimePatterns(CultureInfo ci)
        {
            _current_ci = ci;
            LongDatePattern = _current_ci.DateTimeFormat.LongDatePattern;
            ShortDatePattern = _current_ci.DateTimeFormat.ShortDatePattern;
            LongTimePattern = _current_ci.DateTimeFormat.LongTimePattern;
            ShortTimePattern = _current_ci.DateTimeFormat.ShortTimePattern;
            YearMonthPattern = _current_ci.DateTimeFormat.YearMonthPattern;
            MonthDayPattern = _current_ci.DateTimeFormat.MonthDayPattern;                
        }

        public string DatePatternsString
        {
            get
            {
                return LongDatePattern + _value_separator + ShortDatePattern
                    + _value_separator + YearMonthPattern + _value_separator + MonthDayPattern;
            }
            // Blank input leaves all four patterns unchanged. Empty pieces are removed before
            // assigning, so positions shift: "d||y|m|x" fills the patterns with "d", "y", "m" and
            // "x". With fewer than four pieces, the IndexOutOfRangeException is swallowed after
            // the earlier assignments have run, so "dd|MM" sets only the long and short date
            // patterns. Pieces beyond the fourth are ignored.
            set 
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                var split_value = value.Split(new char[] {_value_separator}, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    LongDatePattern = split_value[0];
                    ShortDatePattern = split_value[1];
                    YearMonthPattern = split_value[2];
                    MonthDayPattern = split_value[3];
                }catch{}
            }
        }

        public string TimePatternsString
        {
            get {return LongTimePattern + _value_separator + ShortTimePattern;}
            // Same rules with two pieces: a single piece sets LongTimePattern and leaves
            // ShortTimePattern as it was.
            set 
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;

                var split_value = value.Split(new char[] {_value_separator}, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    LongTimePattern = split_value[0];
                    ShortTimePattern = split_value[1];
                }catch{}
            }
        }
    }
}
