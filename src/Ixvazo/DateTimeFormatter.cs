/*
 * Holds a date, a time of day and a whole-hour UTC offset as separate integer fields, and converts
 * between those fields and text using a pattern of repeated letters. The fields are filled from a
 * DateTime, from milliseconds since the Unix epoch, by setters or by Parse; Format and
 * ToLocalDateTime read them back. Format and Parse both group each run of one repeated pattern
 * character and let the run length choose the width or form. Parse also keeps a shift between
 * pattern and text positions, so fields whose text is shorter or longer than their run stay
 * aligned. The am/pm flag lives beside the 24-hour value and is refreshed by only some methods.
 */
namespace Ixvazo
{
    using System;

    internal sealed class DateTimeFormatter
    {
        /// <summary>
        /// Same number as the 0x2a4 code that Parse throws for unknown names and out-of-range
        /// offsets.
        /// </summary>
        public const int InvalidDateCode = 676;
        private int year;
        private int month;
        private int day;
        private int dayOfWeek;
        private int hour;
        private int minute;
        private int second;
        private int millisecond;
        /// <summary>
        /// Whole hours only; the minutes of an offset are dropped.
        /// </summary>
        private int utcOffsetHours;
        private const long TicksPerHour = 36000000000L;
        private const char YearChar = 'Y';
        private const char ShortYearChar = 'y';
        private const char MonthChar = 'M';
        private const char DayChar = 'd';
        private const char DayNameChar = 'D';
        private const char Hour12Char = 'h';
        private const char AmPmChar = 'a';
        private const char AmPmUpperChar = 'A';
        private const char Hour24Char = 'H';
        private const char MinuteChar = 'm';
        private const char SecondChar = 's';
        private const char MillisecondChar = 'x';
        private const char OffsetChar = 'G';
        private const char ZoneChar = 'Z';
        private const char QuoteChar = '\'';
        /// <summary>
        /// Read by the 'a'/'A' format case. It is updated by SetFromDateTime, GetHour12,
        /// SetHourWithAmPm and a parsed 'A' field, but not by SetHour.
        /// </summary>
        private bool isAm = true;
        /// <summary>
        /// Indexed by offset plus 12: index 0 is -12 hours, index 12 is zero and index 24 is +12.
        /// Entries with a trailing space must match that space when parsed, and Parse skips empty
        /// entries.
        /// </summary>
        private static string[] ZoneNames = new string[] { "IDLW", "NT ", "AHST", "YST", "PST", "MST", "CST", "EST", "EDT", "", "AT ", "WAT", "GMT", "CET", "EET", "BT ", "", "", "", "", "CCT", "JST", "GST", "", "IDLE" };
        private static string[] ShortMonthNames = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        private static string[] MonthNames = new string[] { 
            "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"
         };
        private static string[] MinDayNames = new string[] { "Su", "Mo", "Tu", "We", "Th", "Fr", "Sa" };
        private static string[] ShortDayNames = new string[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        private static string[] DayNames = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        /// <summary>
        /// A DateTime of zero ticks marks "no date". The constructors leave all fields at zero for
        /// it and take the offset from the current time.
        /// </summary>
        private static DateTime EmptyDate = new DateTime(0L);

        public DateTimeFormatter() : this(false)
        {
        }

        private bool IsEmptyDate(DateTime value)
        {
            return (value == EmptyDate);
        }

        public int ComputeUtcOffsetHours(DateTime value)
        {
            // TimeSpan.Hours keeps only the whole-hour part, so a local offset of +05:30 gives 5
            // and -03:30 gives -3.
            return TimeZoneInfo.Local.GetUtcOffset(this.IsEmptyDate(value) ? DateTime.Now : value).Hours;
        }

        public void RecalculateOffset()
        {
            // Called by Parse when no offset was read. The DateTime constructor throws
            // ArgumentOutOfRangeException if the stored fields form no real date, such as month 0.
            DateTime time = new DateTime(this.year, this.month, this.day, this.hour, this.minute, this.second, this.millisecond);
            this.utcOffsetHours = this.ComputeUtcOffsetHours(time);
        }

        public DateTimeFormatter(bool useNow) : this(useNow ? DateTime.Now : EmptyDate)
        {
        }

        public DateTimeFormatter(DateTime value)
        {
            // The offset is taken for this very instant, so a daylight-saving date gets its own
            // offset rather than today's.
            this.utcOffsetHours = this.ComputeUtcOffsetHours(value);
            if (!this.IsEmptyDate(value))
            {
                this.SetFromDateTime(value);
            }
        }

        private void SetFromDateTime(DateTime value)
        {
            this.year = value.Year;
            this.month = value.Month;
            this.day = value.Day;
            this.dayOfWeek = (int) value.DayOfWeek;
            // isAm is derived from the 24-hour value, which is stored unchanged in hour.
            this.isAm = value.Hour < 12;
            this.hour = value.Hour;
            this.minute = value.Minute;
            this.second = value.Second;
            this.millisecond = value.Millisecond;
        }

        public void SetFromUnixTime(long milliseconds)
        {
            // The epoch time is UTC, so the offset is forced to zero instead of taken from the
            // local zone. Example: 86400000 gives 1970-01-02 00:00:00.000, a Friday (dayOfWeek 5).
            this.utcOffsetHours = 0;
            this.SetFromDateTime(new DateTime(0x7b2, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((double) milliseconds));
        }

        public int GetYear()
        {
            return this.year;
        }

        public int GetMonth()
        {
            return this.month;
        }

        public int GetDay()
        {
            return this.day;
        }

        public int GetDayOfWeek()
        {
            return this.dayOfWeek;
        }

        public int GetHour12()
        {
            // Recomputes isAm from hour as a side effect. Examples: hour 0 gives 0, which Format
            // prints as 12; hour 13 gives 1; hour 12 gives 0 with isAm false.
            this.isAm = this.hour < 12;
            return (this.hour - (this.isAm ? 0 : 12));
        }

        public int GetHour()
        {
            return this.hour;
        }

        public int GetMinute()
        {
            return this.minute;
        }

        public int GetSecond()
        {
            return this.second;
        }

        public int GetMillisecond()
        {
            return this.millisecond;
        }

        public int GetUtcOffsetHours()
        {
            return this.utcOffsetHours;
        }

        public bool IsAm()
        {
            return this.isAm;
        }

        public void SetYear(int value)
        {
            this.year = value;
        }

        public void SetMonth(int value)
        {
            this.month = value;
        }

        public void SetDay(int value)
        {
            this.day = value;
        }

        public void SetDayOfWeek(int value)
        {
            this.dayOfWeek = value;
        }

        /// <summary>
        /// Unlike SetHour, this also updates isAm; values of 12 and above count as PM.
        /// </summary>
        public void SetHourWithAmPm(int value)
        {
            this.isAm = value < 12;
            this.hour = value;
        }

        public void SetHour(int value)
        {
            this.hour = value;
        }

        public void SetMinute(int value)
        {
            this.minute = value;
        }

        public void SetSecond(int value)
        {
            this.second = value;
        }

        public void SetMillisecond(int value)
        {
            this.millisecond = value;
        }

        public void SetUtcOffsetHours(int value)
        {
            this.utcOffsetHours = value;
        }

        public string GetZoneName()
        {
            // An offset of +13 reads entry 14, and every other offset reads entry offset+12, so
            // offsets must lie between -12 and 12 or be 13 to stay inside the 25-entry table.
            if (this.utcOffsetHours == 13)
            {
                return ZoneNames[this.utcOffsetHours + 1];
            }
            return ZoneNames[this.utcOffsetHours + 12];
        }

        public int Format(TextBuffer output, string pattern)
        {
            int hour12 = 0;
            int offset = 0;
            TextBuffer patternBuffer = new TextBuffer();
            patternBuffer.SetText(pattern);
            for (int i = 0; i < patternBuffer.GetLength(); i++)
            {
                // Equal consecutive characters form one run; count is its length, and i ends on
                // the run's last character.
                int count = 1;
                char symbol = patternBuffer.GetCharAt(i);
                while (((i + 1) < patternBuffer.GetLength()) && (patternBuffer.GetCharAt(i + 1) == symbol))
                {
                    i++;
                    count++;
                }
                switch (symbol)
                {
                    case 'Y':
                    case 'y':
                        // One to three letters print the last digits, at most two; four or more
                        // print four. For 2024, "Y" prints 4, "YY" and "YYY" print 24, and "YYYY"
                        // prints 2024.
                        if (count <= 3)
                        {
                            this.AppendTruncated(output, this.year, LimitWidth(count, 2), '0');
                            continue;
                        }
                        this.AppendTruncated(output, this.year, LimitWidth(count, 4), '0');
                        continue;

                    case 'M':
                        // M and MM print the number, MMM the short English name and four or more
                        // the full name. The name tables need month 1 to 12.
                        if (count <= 2)
                        {
                            this.AppendTruncated(output, this.month, LimitWidth(count, 2), '0');
                            continue;
                        }
                        if (count == 3)
                        {
                            output.Add(ShortMonthNames[this.month - 1]);
                            continue;
                        }
                        output.Add(MonthNames[this.month - 1]);
                        continue;

                    case 'd':
                        this.AppendPadded(output, this.day, LimitWidth(count, 2), '0', false);
                        continue;

                    // One D prints a two-letter day name, two print three letters and three or
                    // more the full name, indexed by dayOfWeek with 0 for Sunday.
                    case 'D':
                        switch (count)
                        {
                            case 1:
                                output.Add(MinDayNames[this.dayOfWeek]);
                                continue;

                            case 2:
                                output.Add(ShortDayNames[this.dayOfWeek]);
                                continue;
                        }
                        output.Add(DayNames[this.dayOfWeek]);
                        continue;

                    case 'h':
                        hour12 = this.GetHour12();
                        // Midnight and noon both come back from GetHour12 as 0 and are printed as
                        // 12.
                        if (hour12 == 0)
                        {
                            this.AppendPadded(output, 12, LimitWidth(count, 2), '0', false);
                            continue;
                        }
                        this.AppendPadded(output, hour12, LimitWidth(count, 2), '0', false);
                        continue;

                    case 'A':
                    case 'a':
                        // One letter prints A or P; two or more print AM or PM. The flag is
                        // whatever isAm holds, refreshed from hour only if an 'h' field came
                        // earlier in the pattern.
                        if (count != 1)
                        {
                            output.Add(this.isAm ? "AM" : "PM");
                            continue;
                        }
                        output.Add(this.isAm ? "A" : "P");
                        continue;

                    case 'H':
                        this.AppendPadded(output, this.hour, LimitWidth(count, 2), '0', false);
                        continue;

                    case 'm':
                        this.AppendPadded(output, this.minute, LimitWidth(count, 2), '0', false);
                        continue;

                    case 's':
                        this.AppendPadded(output, this.second, LimitWidth(count, 2), '0', false);
                        continue;

                    case 'x':
                        // Milliseconds always take three digits whatever the run length: 7 prints
                        // 007.
                        this.AppendPadded(output, this.millisecond, 3, '0', false);
                        continue;

                    case 'G':
                        // The sign comes first, then the hours. With offset -5, "G" prints -5,
                        // "GG" prints -05 and "GGG" or longer prints -0500.
                        offset = this.utcOffsetHours;
                        if (offset < 0)
                        {
                            output.Append('-');
                            offset = -offset;
                        }
                        else
                        {
                            output.Append('+');
                        }
                        this.AppendPadded(output, offset, LimitWidth(count, 2), '0', false);
                        if (count <= 2)
                        {
                            continue;
                        }
                        output.Add("00");
                        continue;

                    case 'Z':
                        output.Add(this.GetZoneName());
                        continue;

                    // Text up to the next quote is copied literally, and the closing quote is
                    // consumed. Run grouping happens first, so several quotes in a row open a
                    // single literal that starts after the last of them.
                    case '\'':
                        for (i++; i < patternBuffer.GetLength(); i++)
                        {
                            symbol = patternBuffer.GetCharAt(i);
                            if (symbol == '\'')
                            {
                                break;
                            }
                            output.Append(symbol);
                        }
                        continue;

                    default:
                        // Any other character is copied as often as it repeats, so separators such
                        // as / and : pass through.
                        while (count-- > 0)
                        {
                            output.Append(symbol);
                        }
                        continue;
                }
            }
            return 0;
        }

        /// <summary>
        /// Fields absent from the pattern keep their previous values. Each run of count pattern
        /// characters reads count characters of text at the run's start plus shift. Example:
        /// "dd/MM/YYYY" with "5/3/2024": dd reads "5/", sees the non-digit and sets shift to -1;
        /// '/' is read at text position 1; MM reads "3/" at position 2 and sets shift to -2; YYYY
        /// reads "2024" at position 4.
        /// </summary>
        public int Parse(string text, string pattern)
        {
            int result = 0;
            bool hasMillisecond = false;
            bool hasOffset = false;
            TextBuffer patternBuffer = new TextBuffer();
            TextBuffer textBuffer = new TextBuffer();
            patternBuffer.SetText(pattern);
            textBuffer.SetText(text);
            TextBuffer field = new TextBuffer();
            int index = 0;
            int shift = 0;
            for (int i = 0; i < patternBuffer.GetLength(); i++)
            {
                int count = 1;
                // shift goes negative after one-digit fields and positive after names longer than
                // their run.
                int position = i + shift;
                char symbol = patternBuffer.GetCharAt(i);
                while (((i + 1) < patternBuffer.GetLength()) && (patternBuffer.GetCharAt(i + 1) == symbol))
                {
                    i++;
                    count++;
                }
                // SetFirstChars cuts the text to the run length before the case decides how to
                // read it.
                field.SetFirstChars(textBuffer.Substring(position), count);
                switch (symbol)
                {
                    case 'Y':
                    case 'y':
                        // Three or more letters take the number as it is; one or two add 2000, so
                        // 24 with "YY" gives 2024.
                        if (count > 2)
                        {
                            this.year = field.ToInt();
                        }
                        else
                        {
                            this.year = field.ToInt() + 0x7d0;
                        }
                        continue;

                    case 'M':
                        switch (count)
                        {
                            case 1:
                                // A single M reads exactly one character, so a two-digit month
                                // needs MM.
                                this.month = field.ToInt();
                                continue;

                            case 2:
                                this.month = field.ToInt();
                                // A non-digit second character means the month had one digit and
                                // the next field starts one position earlier; shift absorbs that.
                                if ((field.GetCharAt(1) >= '0') && (field.GetCharAt(1) <= '9'))
                                {
                                    continue;
                                }
                                shift--;
                                continue;

                            // MMM compares three characters, ignoring case, against the short
                            // names; no match throws.
                            case 3:
                                for (index = 0; index < 12; index++)
                                {
                                    if (field.EqualsIgnoreCase(ShortMonthNames[index]))
                                    {
                                        this.month = index + 1;
                                        break;
                                    }
                                }
                                if (index != 12)
                                {
                                    continue;
                                }
                                throw new PgpException(0x2a4, "Invalid date.");

                            default:
                                // Four or more M match a full name at the start of the rest of the
                                // text. shift grows by the name length minus the run, so "MMMM"
                                // matching September adds 5.
                                field.SetText(textBuffer.Substring(position));
                                for (index = 0; index < 12; index++)
                                {
                                    if (field.StartsWith(MonthNames[index]))
                                    {
                                        this.month = index + 1;
                                        shift += this.GetTextLength(MonthNames[index]) - count;
                                        break;
                                    }
                                }
                                if (index != 12)
                                {
                                    continue;
                                }
                                throw new PgpException(0x2a4, "Invalid date.");
                        }

                    case 'd':
                        switch (count)
                        {
                            case 1:
                                this.day = field.ToInt();
                                continue;

                            case 2:
                                this.day = field.ToInt();
                                if ((field.GetCharAt(1) >= '0') && (field.GetCharAt(1) <= '9'))
                                {
                                    continue;
                                }
                                shift--;
                                continue;
                        }
                        throw new PgpException(0x2a4, "Invalid date.");

                    // Parse expects DD for two-letter names and DDD for three letters, one letter
                    // more than Format uses; a single D falls to the full-name branch.
                    case 'D':
                        switch (count)
                        {
                            case 2:
                                for (index = 0; index < 7; index++)
                                {
                                    if (field.EqualsIgnoreCase(MinDayNames[index]))
                                    {
                                        this.dayOfWeek = index;
                                        break;
                                    }
                                }
                                if (index != 7)
                                {
                                    continue;
                                }
                                throw new PgpException(0x2a4, "Invalid date.");

                            case 3:
                                for (index = 0; index < 7; index++)
                                {
                                    if (field.EqualsIgnoreCase(ShortDayNames[index]))
                                    {
                                        this.dayOfWeek = index;
                                        break;
                                    }
                                }
                                if (index != 7)
                                {
                                    continue;
                                }
                                throw new PgpException(0x2a4, "Invalid date.");

                            default:
                                field.SetText(textBuffer.Substring(position));
                                for (index = 0; index < 7; index++)
                                {
                                    if (field.StartsWith(DayNames[index]))
                                    {
                                        this.dayOfWeek = index;
                                        shift += this.GetTextLength(DayNames[index]) - count;
                                        break;
                                    }
                                }
                                if (index != 7)
                                {
                                    continue;
                                }
                                throw new PgpException(0x2a4, "Invalid date.");
                        }

                    // The value is stored as given; a later 'A' field adds 12 for PM. Lowercase
                    // 'a' has no case here, so it is read like a literal.
                    case 'h':
                        this.hour = field.ToInt();
                        continue;

                    case 'A':
                        if (field.EqualsIgnoreCase("A") || field.EqualsIgnoreCase("AM"))
                        {
                            this.isAm = true;
                        }
                        else
                        {
                            if (!field.EqualsIgnoreCase("P") && !field.EqualsIgnoreCase("PM"))
                            {
                                throw new PgpException(0x2a4, "Invalid date.");
                            }
                            this.isAm = false;
                            // 12 is added only below 12, so "12 PM" stays 12.
                            if (this.hour < 12)
                            {
                                this.hour += 12;
                            }
                        }
                        continue;

                    case 'H':
                        this.hour = field.ToInt();
                        continue;

                    case 'm':
                        this.minute = field.ToInt();
                        continue;

                    case 's':
                        this.second = field.ToInt();
                        continue;

                    case 'x':
                        this.millisecond = field.ToInt();
                        hasMillisecond = true;
                        continue;

                    case 'G':
                        // A trailing "00" is dropped, so "0500" and "05" both give 5; values above
                        // 24 (0x18) throw.
                        if (field.EndsWith("00"))
                        {
                            field.SetLength(field.GetLength() - 2);
                        }
                        if (field.ToInt() > 0x18)
                        {
                            throw new PgpException(0x2a4, "Invalid date.");
                        }
                        this.utcOffsetHours = field.ToInt();
                        hasOffset = true;
                        continue;

                    case 'Z':
                        field.SetText(textBuffer.Substring(position));
                        // Empty entries are skipped, the first name that begins the remaining text
                        // wins, and its index minus 12 becomes the offset.
                        for (index = 0; index < 0x19; index++)
                        {
                            if (ZoneNames[index].Length > 0 && field.StartsWith(ZoneNames[index]))
                            {
                                this.utcOffsetHours = index - 12;
                                hasOffset = true;
                                shift += this.GetTextLength(ZoneNames[index]) - count;
                                break;
                            }
                        }
                        if (index == 0x19)
                        {
                            throw new PgpException(0x2a4, "Invalid date.");
                        }
                        continue;
                }
                // Reached only for characters with no case here, since each handled case ends in
                // continue or throw. Each such literal resets millisecond to 0 unless an 'x' field
                // has already been read.
                if (!hasMillisecond)
                {
                    this.millisecond = 0;
                }
            }
            // Without a parsed offset, the local zone's offset for the parsed moment is used.
            if (!hasOffset)
            {
                this.RecalculateOffset();
            }
            return result;
        }

        private static int LimitWidth(int width, int maximum)
        {
            if (width > maximum)
            {
                return maximum;
            }
            return width;
        }

        public static int FormatNow(TextBuffer output, string pattern)
        {
            DateTimeFormatter formatter = new DateTimeFormatter(true);
            return formatter.Format(output, pattern);
        }

        /// <summary>
        /// Truncating variant: keeps only the last width digits instead of printing them all.
        /// </summary>
        private int AppendTruncated(TextBuffer output, int value, int width, char padding)
        {
            return this.AppendPadded(output, value, width, padding, true);
        }

        /// <summary>
        /// Prints the sign, then padding up to width, then the digits; the padding count is based
        /// on the digits alone. Examples: -7 at width 2 prints -07, and 2024 at width 2 prints 24
        /// with truncation or 2024 without.
        /// </summary>
        private int AppendPadded(TextBuffer output, int value, int width, char padding, bool truncate)
        {
            TextBuffer digits = new TextBuffer();
            if (value < 0)
            {
                output.Add("-");
                value = -value;
            }
            digits.Append(value);
            for (int j = 0; j < (width - digits.GetLength()); j++)
            {
                output.Append(padding);
            }
            if (truncate && (width < digits.GetLength()))
            {
                digits.RemoveStart(digits.GetLength() - width);
            }
            return output.Add(digits.GetText());
        }

        public DateTime ToLocalDateTime()
        {
            // The fields are wall time in the stored offset. They are labelled UTC, moved back by
            // the offset to real UTC, then converted to the local zone. Example: 10:00 with offset
            // +2 becomes 08:00 UTC before conversion.
            DateTime time = new DateTime(this.year, this.month, this.day, this.hour, this.minute, this.second, this.millisecond, DateTimeKind.Utc);
            TimeZoneInfo local = TimeZoneInfo.Local;
            time = time.AddHours((double) -this.utcOffsetHours);
            return TimeZoneInfo.ConvertTime(time, local);
        }

        public int GetTextLength(string text)
        {
            return text.Length;
        }

        public int CompareFirstChars(string first, string second, int length)
        {
            // Returns 0 when both strings agree on their first length characters as cut by
            // StringHelper.Substring, and 1 otherwise; it gives no ordering.
            if (!StringHelper.Substring(first, 0, length).Equals(StringHelper.Substring(second, 0, length)))
            {
                return 1;
            }
            return 0;
        }
    }
}
