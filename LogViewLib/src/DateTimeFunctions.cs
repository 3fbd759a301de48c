/*
 * Turns log time text into DateTime values by reading digits at fixed character positions instead
 * of using culture-aware parsing. ParseIISTime handles separate date and time fields, and
 * ParseApacheTime handles a single day/month/year:time field, with ParseMonth reading the month
 * abbreviation. Nothing checks that the characters are digits, so malformed input gives wrong
 * numbers or an exception from the DateTime constructor.
 */
using System;
using System.Globalization;

namespace LogViewLib
{
    /// <summary>
    /// Date and time parsing utilities
    /// </summary>
    public class DateTimeFunctions
    {
        static IFormatProvider usFormat = new CultureInfo("en-us");

        /// <summary>
        /// Extract a datetime value from a performance optimized string representation used by the IIS log files
        /// </summary>
        /// <param name="datepart"></param>
        /// <param name="timepart"></param>
        /// <returns></returns>
        public static DateTime ParseIISTime(string datepart, string timepart)
        {
            DateTime t;
            // A 12-character time is read as hh:mm:ss.fff, and its last three digits become
            // milliseconds. Any other length reads only the first eight characters and sets
            // milliseconds to zero. Example: "2015-03-07" with "13:05:09.250" gives 13:05:09.250
            // on 7 March 2015. A time shorter than eight characters throws
            // IndexOutOfRangeException.
            if (timepart.Length != 12)
            {
                t = new DateTime(
                (datepart[0] - '0') * 1000 + (datepart[1] - '0') * 100 + (datepart[2] - '0') * 10 + (datepart[3] - '0'),
                (datepart[5] - '0') * 10 + (datepart[6] - '0'),
                (datepart[8] - '0') * 10 + (datepart[9] - '0'),
                (timepart[0] - '0') * 10 + (timepart[1] - '0'),
                (timepart[3] - '0') * 10 + (timepart[4] - '0'),
                (timepart[6] - '0') * 10 + (timepart[7] - '0'),
                0
                );
            }
            else
            {
                t = new DateTime(
(datepart[0] - '0') * 1000 + (datepart[1] - '0') * 100 + (datepart[2] - '0') * 10 + (datepart[3] - '0'),
(datepart[5] - '0') * 10 + (datepart[6] - '0'),
(datepart[8] - '0') * 10 + (datepart[9] - '0'),
(timepart[0] - '0') * 10 + (timepart[1] - '0'),
(timepart[3] - '0') * 10 + (timepart[4] - '0'),
(timepart[6] - '0') * 10 + (timepart[7] - '0'),
(timepart[9] - '0') * 100 + (timepart[10] - '0') * 10 + (timepart[11] - '0')
);
            }
            return t;
        }

        /// <summary>
        /// Matches three-letter English month abbreviations regardless of case. Anything else,
        /// including a full month name, returns 1, so a bad month silently becomes January.
        /// </summary>
        static int ParseMonth(string str)
        {
            switch (str.ToLower())
            {
                case "jan":
                    return 1;
                case "feb":
                    return 2;
                case "mar":
                    return 3;
                case "apr":
                    return 4;
                case "may":
                    return 5;
                case "jun":
                    return 6;
                case "jul":
                    return 7;
                case "aug":
                    return 8;
                case "sep":
                    return 9;
                case "oct":
                    return 10;
                case "nov":
                    return 11;
                case "dec":
                    return 12;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Extract a datetime value from an Apache log file time string
        /// </summary>
        /// <param name="datestring"></param>
        /// <returns></returns>
        public static DateTime ParseApacheTime(string datestring)
        {
            DateTime t;
            // Everything from the first space on, such as a time zone offset, is dropped, so the
            // result keeps the log's clock time with no offset applied. A space at index 0 leaves
            // the string whole.
            int i = datestring.IndexOf(' ');
            if (i > 0)
            {
                datestring = datestring.Substring(0, i);
            }
            if (datestring.Length < 20)
            {
                throw new Exception("Date string too short");
            }
            // Positions follow dd/Mon/yyyy:hh:mm:ss. Example: "07/Mar/2015:13:05:09 +0100" is cut
            // to 20 characters, giving day 07 and month "Mar" = 3 via ParseMonth. The year comes
            // from indexes 7 to 10, and hours, minutes and seconds from 12-13, 15-16 and 18-19.
            t = new DateTime(
                (datestring[7] - '0') * 1000 + (datestring[8] - '0') * 100 + (datestring[9] - '0') * 10 + (datestring[10] - '0'),
                ParseMonth(datestring.Substring(3, 3)),
                (datestring[0] - '0') * 10 + (datestring[1] - '0'),
                (datestring[12] - '0') * 10 + (datestring[13] - '0'),
                (datestring[15] - '0') * 10 + (datestring[16] - '0'),
                (datestring[18] - '0') * 10 + (datestring[19] - '0'),
                0
                );
            return t;
        }
    }
}
