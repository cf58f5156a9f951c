/*
 * Creates, parses, formats and compares the timestamps that track changes to the word list. It
 * also maps very early values to and from one fixed date for database storage.
 */
using System;
using System.Globalization;

namespace IxlaRen.AutoTranslators
{
    public class TimeStampHelper
    {
        /// <summary>
        /// Marks an item that has not yet been stamped; an item's Timestamp defaults to this value.
        /// </summary>
        public static DateTime MinTimeStamp
        {
            get { return DateTime.MinValue; }
        }

        public static DateTime NewTimeStamp()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Expects the round-trip "o" format that ToString writes, and other strings throw a
        /// FormatException. The result is converted to UTC.
        /// </summary>
        public static DateTime Parse(string timestampStr)
        {
            return DateTime.ParseExact(timestampStr, "o", CultureInfo.InvariantCulture).ToUniversalTime();
        }

        public static string ToString(DateTime timeStamp)
        {
            return timeStamp.ToString("o");
        }

        public static DateTime ParseOrNewIfNull(string timestampStr)
        {
            if (timestampStr != null)
                return DateTime.ParseExact(timestampStr, "o", CultureInfo.InvariantCulture).ToUniversalTime();
            else
                return NewTimeStamp();
        }

        /// <summary>
        /// Any difference between the two values throws.
        /// </summary>
        public static void ValidateTimeStamp(DateTime original, DateTime actual, bool localCopyOfRemote)
        {
            if (original != actual)
                throw new Exception("TimeStamp different");
        }

        public static bool DataChangedByOthers(DateTime original, DateTime actual)
        {
            return original != actual;
        }

        public static void ThrowOptimisticConcurrencyException(bool localCopyOfRemote)
        {
            throw new Exception("TimeStamp different");
        }

        /// <summary>
        /// MinValue and anything before the year 1753 become one fixed date, and
        /// ChangeMinToDateTimeMin maps that date back to MinValue. So a value from the year 1600
        /// returns as MinValue.
        /// </summary>
        public static DateTime ChangeMinToSqlDbMin(DateTime dateTime)
        {
            if (dateTime == MinTimeStamp)
                return new DateTime(1800, 1, 1);
            else if (dateTime.Year < 1753)
                return new DateTime(1800, 1, 1);
            else
                return dateTime;
        }

        public static DateTime ChangeMinToDateTimeMin(DateTime dateTime)
        {
            if (dateTime == new DateTime(1800, 1, 1))
                return MinTimeStamp;
            else
                return dateTime;
        }
    }
}
