/*
 * Wraps one mutable DateTime for feed dates and converts between text and dates using en-US
 * culture data. Parsing hands the whole KnownFormats list to DateTime.ParseExact. If that fails,
 * ParseWithFormats replaces a trailing zone abbreviation with a numeric offset and tries once
 * more. Any remaining failure becomes an RBi with code 202, and so do formatting errors. The Add
 * methods change the stored value in place and return the same instance for chaining.
 */
using System;

namespace talvoria
{
    internal sealed class FeedDate
    {
        /// <summary>
        /// Format used by ToString, NowAsString and ToLocalString.
        /// </summary>
        public const string DefaultFormat = "MM/dd/yyyy HH:mm:ss";
        public const string Rfc822ShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";
        public const string Rfc822Format = "ddd, d MMM yyyy HH:mm:ss zzz";
        public const string Rfc822ShortYearNoDayFormat = "d MMM yy HH:mm:ss zzz";
        public const string Rfc822NoDayFormat = "d MMM yyyy HH:mm:ss zzz";
        public const string DayMonthYearFormat = "dd-MMM-yyyy HH:mm:ss";
        public const string CompactTimestampFormat = "yyyyMMddHHmmssffff";
        public const string Iso8601Format = "yyyy-MM-ddTHH:mm:ss.fffZ";
        /// <summary>
        /// Passed as one array to ParseExact, so a string matching any entry parses. Standard
        /// single-letter specifiers such as "R" and "s" sit alongside the custom patterns.
        /// </summary>
        public static string[] KnownFormats = new string[]
        {
            "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yy HH:mm:ss zzz",
            "d MMM yyyy HH:mm:ss zzz", "MM/dd/yyyy HH:mm:ss", "ddd, d MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss zz",
            "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yy HH:mm:ss z",
            "ddd, d MMM yyyy HH:mm:ss z", "ddd, dd MMM yyyy HH:mm:ss 'GMT'", "dddd, MMMM dd, yyyy h:mm:ss tt",
            "dddd, MMMM dd yyyy h:mm tt", "R", "s", "U", "u", "G", "g", "F", "f", "yyMMddHHmmssZ", "yyyyMMddHHmmssZ",
            "yyMMddHHmmsszzzz", "yyyyMMddHHmmsszzzz", "yyyyMMddHHmmssffff", "dd-MMM-yyyy HH:mm:ss"
        };
        /// <summary>
        /// Fixed en-US data, so day and month names parse and print the same whatever the machine
        /// culture is.
        /// </summary>
        static System.Globalization.DateTimeFormatInfo englishFormat = new System.Globalization.CultureInfo("en-US").DateTimeFormat;
        /// <summary>
        /// A zero-tick DateTime that IsZero treats as "no date", making GetUtcOffsetHours fall back
        /// to the current time.
        /// </summary>
        static DateTime zeroDate = new DateTime(0L);
        DateTime value;
        /// <summary>
        /// Returns a boxed DateTime, or null instead of throwing. Unlike Parse, it has no
        /// zone-abbreviation retry.
        /// </summary>
        internal static object TryParse(string text)
        {
            try
            {
                return System.DateTime.ParseExact(text, KnownFormats, englishFormat, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
            }
            catch
            {
                return null;
            }
        }
        static bool IsZero(DateTime date)
        {
            return date == zeroDate;
        }
        public static string NowAsString()
        {
            return FormatNow(DefaultFormat);
        }
        /// <summary>
        /// Formats the current local time. An empty format, as used by NowAsGeneralString, gives
        /// DateTime.ToString's general "G" form.
        /// </summary>
        public static string FormatNow(string format)
        {
            return new FeedDate().ToFormattedString(format);
        }
        internal static System.DateTime Parse(string text)
        {
            return Parse(text, true);
        }
        internal static System.DateTime Parse(string text, bool strict)
        {
            return ParseWithFormats(text, KnownFormats, strict);
        }
        /// <summary>
        /// The outer catch turns every failure into the RBi below: a first failure with no known
        /// zone suffix, which is rethrown, and a failed retry alike.
        /// </summary>
        internal static System.DateTime ParseWithFormats(string text, string[] formats, bool strict)
        {
            try
            {
                DateTime result;
                try
                {
                    result = DateTime.ParseExact(text, formats, englishFormat, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                }
                catch (Exception error)
                {
                    // Abbreviation and offset pairs sit at even and odd indexes. The first
                    // abbreviation in table order that ends the upper-cased text wins, so table
                    // order decides between overlapping suffixes, and "Z" is tried last.
                    string[] zones = new string[]
                    {
                        "ACDT", "+10:30", "ACST", "+09:30", "ADT", "-03:00", "AEDT", "+11:00", "AEST", "+10:00", "AHDT",
                        "-09:00", "AHST", "-10:00", "AST", "-04:00", "AT", "-02:00", "AWDT", "+09:00", "AWST", "+08:00",
                        "BAT", "+03:00", "BDST", "+02:00", "BET", "-11:00", "BST", "-03:00", "BT", "+03:00", "BZT2",
                        "-03:00", "CADT", "+10:30", "CAST", "+09:30", "CAT", "-10:00", "CCT", "+08:00", "CDT", "-05:00",
                        "CED", "+02:00", "CET", "+01:00", "CEST", "+02:00", "CST", "-06:00", "EAST", "+10:00", "EDT",
                        "-04:00", "EED", "+03:00", "EET", "+02:00", "EEST", "+03:00", "EST", "-05:00", "FST", "+02:00",
                        "FWT", "+01:00", "GMT", "+00:00", "GST", "+10:00", "HDT", "-09:00", "HST", "-10:00", "IDLE",
                        "+12:00", "IDLW", "-12:00", "IST", "+05:30", "IT", "+03:30", "JST", "+09:00", "JT", "+07:00",
                        "MDT", "-06:00", "MED", "+02:00", "MET", "+01:00", "MEST", "+02:00", "MEWT", "+01:00", "MST",
                        "-07:00", "MT", "+08:00", "NDT", "-02:30", "NFT", "-03:30", "NT", "-11:00", "NST", "+06:30",
                        "NZ", "+11:00", "NZST", "+12:00", "NZDT", "+13:00", "NZT", "+12:00", "PDT", "-07:00", "PST",
                        "-08:00", "ROK", "+09:00", "SAD", "+10:00", "SAST", "+09:00", "SAT", "+09:00", "SDT", "+10:00",
                        "SST", "+02:00", "SWT", "+01:00", "USZ3", "+04:00", "USZ4", "+05:00", "USZ5", "+06:00", "USZ6",
                        "+07:00", "UT", "-00:00", "UTC", "-00:00", "UZ10", "+11:00", "WAT", "-01:00", "WET", "-00:00",
                        "WST", "+08:00", "YDT", "-08:00", "YST", "-09:00", "ZP4", "+04:00", "ZP5", "+05:00", "ZP6",
                        "+06:00", "Z", "+00:00"
                    };
                    bool found = false;
                    int index = 0;
                    for (index = 0; index < zones.Length; index += 2)
                    {
                        if (text.ToUpper().EndsWith(zones[index], StringComparison.Ordinal))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        // The abbreviation's length is cut from the end of the text and replaced
                        // with the offset. For example, "Mon, 5 Jan 2004 10:00:00 EST" becomes
                        // "... -05:00", which the zzz patterns accept.
                        text = text.Substring(0, text.Length - zones[index].Length) + zones[index + 1];
                        result = DateTime.ParseExact(text, formats, englishFormat, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                    }
                    else
                    {
                        throw error;
                    }
                }

                return result;
            }
            catch (Exception)
            {
            }

            // Reached only on failure, because a successful parse returns from inside the try.
            throw new RBi(202, "Date string is in an unknown format.");
        }
        /// <summary>
        /// A format string that DateTime.ToString rejects raises a FormatException, which is
        /// reported as RBi 202. The pattern and "$1$2" replacement given to RBT.h target offsets
        /// written by zzz, such as "+05:30".
        /// </summary>
        internal static string Format(System.DateTime date, string format)
        {
            try
            {
                return RBT.h(date.ToString(format, englishFormat), "([+-]\\d\\d):(\\d\\d)", "$1$2");
            }
            catch (Exception)
            {
            }

            throw new RBi(202, "Could not understand date format string.");
        }
        /// <summary>
        /// When the first '(' comes before the first ')', the text is rebuilt from RHz.Nv up to
        /// open and RHz.IM from close + 1 before parsing.
        /// </summary>
        internal static string ToLocalString(string text)
        {
            int open = text.IndexOf('(');
            int close = text.IndexOf(')');
            if (open > -1 && close > open)
            {
                text = RHz.Nv(text, 0, open) + RHz.IM(text, close + 1);
            }

            DateTime result = FeedDate.Parse(text);
            // A date parsed without an offset has Unspecified kind, and ToLocalTime treats that
            // kind as UTC.
            result = result.ToLocalTime();
            return FeedDate.Format(result, FeedDate.DefaultFormat);
        }
        public static string NowAsGeneralString()
        {
            return FeedDate.FormatNow("");
        }
        public static string FormatCurrent(string format)
        {
            return FeedDate.FormatNow(format);
        }
        /// <summary>
        /// Uses the local zone's offset at the given date, so daylight saving is included, and
        /// keeps whole hours only, so +05:30 gives 5. The zero date uses the current time instead.
        /// </summary>
        public static int GetUtcOffsetHours(DateTime date)
        {
            return TimeZoneInfo.Local.GetUtcOffset(FeedDate.IsZero(date) ? DateTime.Now : date).Hours;
        }
        public static FeedDate CreateNow()
        {
            return new FeedDate();
        }
        public FeedDate() : this(System.DateTime.Now) { }
        public FeedDate(System.DateTime date)
        {
            this.value = date;
        }
        public FeedDate(string text) : this(FeedDate.Parse(text)) { }
        /// <summary>
        /// Adds the milliseconds to the UTC epoch and stores the result in local time, so 0 gives
        /// the epoch instant in the local zone.
        /// </summary>
        public FeedDate(long unixMilliseconds)
        {
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            date = date.AddMilliseconds((double) unixMilliseconds);
            this.value = date.ToLocalTime();
        }
        /// <summary>
        /// Uses only the given format, but the zone-abbreviation retry still applies.
        /// </summary>
        public FeedDate(string text, string format) : this(FeedDate.ParseWithFormats(text, new string[] {format}, false)) { }
        public override string ToString()
        {
            return this.ToFormattedString(FeedDate.DefaultFormat);
        }
        public string ToFormattedString(string format)
        {
            return FeedDate.Format(this.GetDateTime(), format);
        }
        public System.DateTime GetDateTime()
        {
            return this.value;
        }
        /// <summary>
        /// Inverse of the long constructor. ToUniversalTime treats an Unspecified value as local,
        /// and the cast drops fractional milliseconds.
        /// </summary>
        public long GetUnixMilliseconds()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long) (this.value.ToUniversalTime() - epoch).TotalMilliseconds;
        }
        /// <summary>
        /// Subtracts an Unspecified-kind epoch with no zone conversion, because DateTime
        /// subtraction ignores Kind. For a local value the result therefore differs from
        /// GetUnixMilliseconds by the local offset.
        /// </summary>
        public long GetLocalEpochMilliseconds()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            return (long) (this.value - epoch).TotalMilliseconds;
        }
        public string ToUniversalString(string format)
        {
            return FeedDate.Format(this.value.ToUniversalTime(), format);
        }
        public int GetUtcOffsetHours()
        {
            return FeedDate.GetUtcOffsetHours(this.GetDateTime());
        }
        /// <summary>
        /// Builds a signed two-digit hour offset with ":00" minutes. For example, -5 gives
        /// "-05:00", -11 gives "-11:00", 0 gives "+00:00", 9 gives "+09:00" and 10 gives "+10:00".
        /// </summary>
        public string GetUtcOffsetString()
        {
            int hours = this.GetUtcOffsetHours();
            string r;
            if (hours <= 0)
            {
                r = (-hours).ToString() ?? "";
            }
            else
            {
                r = hours.ToString() ?? "";
            }

            string digits = r;
            if (hours <= -10)
            {
                return "-" + digits + ":00";
            }

            if (hours < 0)
            {
                return "-0" + digits + ":00";
            }

            if (hours < 10)
            {
                return "+0" + digits + ":00";
            }

            return "+" + digits + ":00";
        }
        public int GetDay()
        {
            return this.value.Day;
        }
        /// <summary>
        /// Cast of the DayOfWeek enum, so Sunday is 0 and Saturday is 6.
        /// </summary>
        public int GetDayOfWeek()
        {
            return (int) this.value.DayOfWeek;
        }
        public int GetDayOfYear()
        {
            return this.value.DayOfYear;
        }
        public int GetHour()
        {
            return this.value.Hour;
        }
        public int GetHourOfDay()
        {
            return this.value.Hour;
        }
        public int GetMillisecond()
        {
            return this.value.Millisecond;
        }
        public int GetMinute()
        {
            return this.value.Minute;
        }
        public int GetMonth()
        {
            return this.value.Month;
        }
        public int GetSecond()
        {
            return this.value.Second;
        }
        public int GetYear()
        {
            return this.value.Year;
        }
        /// <summary>
        /// Each Add method overwrites the stored value and returns this, so every holder of the
        /// instance sees the change.
        /// </summary>
        public FeedDate AddDays(int days)
        {
            this.value = this.value.AddDays((double) days);
            return this;
        }
        public FeedDate AddHours(int hours)
        {
            this.value = this.value.AddHours((double) hours);
            return this;
        }
        public FeedDate AddMilliseconds(long milliseconds)
        {
            this.value = this.value.AddMilliseconds((double) milliseconds);
            return this;
        }
        public FeedDate AddMinutes(int minutes)
        {
            this.value = this.value.AddMinutes((double) minutes);
            return this;
        }
        public FeedDate AddMonths(int months)
        {
            this.value = this.value.AddMonths(months);
            return this;
        }
        public FeedDate AddSeconds(int seconds)
        {
            this.value = this.value.AddSeconds((double) seconds);
            return this;
        }
        public FeedDate AddYears(int years)
        {
            this.value = this.value.AddYears(years);
            return this;
        }
        /// <summary>
        /// DateTime.CompareTo compares ticks only and ignores Kind, so a UTC value and a local
        /// value with the same ticks compare as equal.
        /// </summary>
        public int CompareTo(FeedDate other)
        {
            return this.GetDateTime().CompareTo(other.GetDateTime());
        }
    }
}
