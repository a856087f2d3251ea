namespace talvoria
{
	using System;

	/// <summary>
	/// Implementasi tipe data "RFC3339 Timestamp" sesuai dengan RFC-3339 Date/Time format.
	/// 
	/// ABNF:
	///
	/// ts-string = YEAR "-" MONTH "-" DAY SEP TIME-HOUR ":" TIME-MINUTE ":" TIME-SECOND [TIME-FRACTION] TIME-OFFSET
	/// YEAR = DIGIT4
	/// MONTH = DIGIT2
	/// DAY = DIGIT2
	/// SEP = "\x20" / "T" / "t"
	/// TIME-HOUR = DIGIT2
	/// TIME-MINUTE = DIGIT2
	/// TIME-SECOND = DIGIT2
	/// TIME-FRACTION = "." 1*DIGIT
	/// TIME-OFFSET = "Z" / "Z" TIME-NUMOFFSET / TIME-NUMOFFSET
	/// TIME-NUMOFFSET = ("+" / "-") DIGIT2 ":" DIGIT2
	/// DIGIT4 = 4DIGIT
	/// DIGIT2 = 2DIGIT
	/// DIGIT = %x30-39
	/// </summary>
	internal sealed class RHY
	{
		/// <summary>Kode error</summary>
		public const int W = 676;

		// UTC timestamp
		private int year;
		private int month;
		private int day;
		private int dayOfWeek;
		private int hour;
		private int minute;
		private int second;
		private int millisecond;

		// time-offset
		private int offset;

		private static DateTime emptyTime;

		// ticks in one hour
		private const long TicksPerHour = 36000000000L;
		private static string[] zoneNames = new string[] { "IDLW", "NT ", "AHST", "YST", "PST", "MST", "CST", "EST", "EDT", "", "AT ", "WAT", "GMT", "CET", "EET", "BT ", "", "", "", "", "CCT", "JST", "GST", "", "IDLE" };
		private static string[] shortMonths = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
		private static string[] longMonths = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
		private static string[] twoLetterDays = new string[] { "Su", "Mo", "Tu", "We", "Th", "Fr", "Sa" };
		private static string[] shortDays = new string[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
		private static string[] longDays = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

		private const char FormatYear = 'Y';
		private const char FormatYearLower = 'y';
		private const char FormatMonth = 'M';
		private const char FormatDay = 'd';
		private const char FormatWeekday = 'D';
		private const char FormatHour12 = 'h';
		private const char FormatMarkerLower = 'a';
		private const char FormatMarker = 'A';
		private const char FormatHour24 = 'H';
		private const char FormatMinute = 'm';
		private const char FormatSecond = 's';
		private const char FormatMillisecond = 'x';
		private const char FormatOffset = 'G';
		private const char FormatZone = 'Z';
		private const char FormatQuote = '\'';

		/// <summary>Membuat object kosong.</summary>
		public RHY() : this(false)
		{
		}

		private bool IsEmpty(DateTime value)
		{
			return value == emptyTime;
		}

		/// <summary>Mendapatkan time-offset timestamp saat ini.</summary>
		public int B(DateTime value)
		{
			return TimeZoneInfo.Local.GetUtcOffset(IsEmpty(value) ? DateTime.Now : value).Hours;
		}

		/// <summary>
		/// Mendapatkan ulang time-offset sesuai dengan timestamp saat ini.
		/// </summary>
		public void n()
		{
			DateTime current = new DateTime(year, month, day, hour, minute, second, millisecond);
			offset = B(current);
		}

		/// <param name="now">
		/// - false, membuat UTC time-stamp kosong.
		/// - true, membuat UTC time-stamp saat ini.
		/// </param>
		public RHY(bool now) : this(now ? DateTime.Now : emptyTime)
		{
		}

		private bool isMorning = true;

		/// <summary>
		/// Membuat RFC3339 Timestamp dari sebuah DateTime.
		/// </summary>
		/// <param name="value">Nilai instance yang akan digunakan</param>
		public RHY(DateTime value)
		{
			offset = B(value);
			if (!IsEmpty(value))
			{
				SetTime(value);
			}
		}
		/// <summary>Set time-stamp sesuai dengan instance yang diberikan.</summary>
		/// <param name="value">Instance yang digunakan untuk membuat time-stamp</param>
		///
		private void SetTime(DateTime value)
		{
			year = value.Year;
			month = value.Month;
			day = value.Day;
			dayOfWeek = (int)value.DayOfWeek;
			isMorning = value.Hour < 12;
			hour = value.Hour;
			minute = value.Minute;
			second = value.Second;
			millisecond = value.Millisecond;
		}


		/// <summary>
		/// Set waktu timestampp berdasarkan UNIX epoch time.
		/// </summary>
		/// <param name="milliseconds">Nilai timestamp</param>
		public void R(long milliseconds)
		{
			offset = 0;
			SetTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds));
		}


		/// <summary>Mendapatkan tahun pada time-stamp saat ini.</summary>
		/// <returns>Tahun</returns>
		public int h()
		{
			return year;
		}


		/// <summary>Mendapatkan bulan pada time-stamp saat ini.</summary>
		/// <returns>Bulan</returns>
		public int B()
		{
			return month;
		}


		/// <summary>Mendapatkan tanggal pada time-stamp saat ini.</summary>
		/// <returns>Hari</returns>
		public int f()
		{
			return day;
		}


		/// <summary>Mendapatkan hari pada time-stamp saat ini.</summary>
		/// <returns>Hari dalam seminggu</returns>
		public int U()
		{
			return dayOfWeek;
		}


		/// <summary>Mendapatkan jam pada time-stamp saat ini dalam waktu "12" jam.</summary>
		/// <returns>Jam dalam waktu "12" jam</returns>
		public int g()
		{
			isMorning = hour < 12;
			return hour - (isMorning ? 0 : 12);
		}


		/// <summary>Mendapatkan jam pada time-stamp saat ini dalam waktu "24" jam.</summary>
		/// <returns>Jam dalam waktu "24" jam</returns>
		public int e()
		{
			return hour;
		}


		/// <summary>Mendapatkan menit pada time-stamp saat ini.</summary>
		/// <returns>Menit dalam waktu "60" menit</returns>
		public int s()
		{
			return minute;
		}


		/// <summary>Mendapatkan detik pada time-stamp saat ini.</summary>
		/// <returns>Detik dalam waktu "60" detik</returns>
		public int p()
		{
			return second;
		}


		/// <summary>Mendapatkan mili-detik pada time-stamp saat ini.</summary>
		/// <returns>Mili-detik dalam waktu "1000" mili-detik</returns>
		public int K()
		{
			return millisecond;
		}


		/// <summary>Mendapatkan selisih UTC dari jam local ke UTC.</summary>
		/// <returns>Selisih UTC</returns>
		public int v()
		{
			return offset;
		}


		/// <summary>Mendapatkan tanda pagi atau siang pada time-stamp saat ini.</summary>
		/// <returns>true jika pagi hari, false jika siang hari</returns>
		public bool I()
		{
			return isMorning;
		}


		/// <summary>
		/// Memberikan nilai tahun ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai tahun</param>
		public void h(int value)
		{
			year = value;
		}


		/// <summary>
		/// Memberikan nilai bulan ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai bulan</param>
		public void v(int value)
		{
			month = value;
		}


		/// <summary>
		/// Memberikan nilai tanggal ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai tanggal</param>
		public void I(int value)
		{
			day = value;
		}


		/// <summary>
		/// Memberikan nilai hari ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai hari</param>
		public void L(int value)
		{
			dayOfWeek = value;
		}


		/// <summary>
		/// Memberikan nilai jam ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai jam dalam waktu "24" jam</param>
		public void X(int value)
		{
			isMorning = value < 12;
			hour = value;
		}

		/// <summary>
		/// Memberikan nilai jam ke dalam time-stamp. Tanpa perhiitungan AM/PM.
		/// </summary>
		/// <param name="value">Nilai jam dalam waktu "24" jam</param>
		public void z(int value)
		{
			hour = value;
		}


		/// <summary>
		/// Memberikan nilai menit ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai menit dalam waktu "60" menit.</param>
		public void ND(int value)
		{
			minute = value;
		}


		/// <summary>
		/// Memberikan nilai detik ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai detik dalam waktu "60" detik.</param>
		public void NB(int value)
		{
			second = value;
		}


		/// <summary>
		/// Memberikan nilai mili-detik ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai mili-detik dalam waktu "1000" mili-detik.</param>
		public void No(int value)
		{
			millisecond = value;
		}

		/// <summary>
		/// Memberikan nilai selisih UTC ke dalam time-stamp.
		/// </summary>
		/// <param name="value">Nilai selisih UTC</param>
		public void NR(int value)
		{
			offset = value;
		}


		/// <summary>Mendapatkan nama time-zone waktu local saat ini.</summary>
		/// <returns>Nama Time-zone</returns>
		public string J()
		{
			if (offset == 13)
			{
				return zoneNames[offset + 1];
			}
			else
			{
				return zoneNames[offset + 12];
			}
		}


		/// <summary>Konversi time-stamp saat ini sesuai dengan format RFC3339.</summary>
		/// <remarks>
		/// Contoh format waktu, "HH:mm:ss.x AP".
		/// Formater di bawah yang dapat dipakai untuk membuat format:
		/// - y    : tahun menggunakan angka
		/// - M    : bulan menggunakan angka
		/// - d    : tanggal menggunakan angka
		/// - D    : hari dalam seminggu, memiliki 3 format
		///          * 1, nama hari dalam 2 karakter
		///          * 2, nama hari dalam 3 karakter
		///          * 3, nama hari lengkap
		/// - h    : jam dalam waktu "12" jam
		/// - a\A  : Tanda pagi (AM) atau siang (PM) dengan bentuk "a" atau "A"
		/// - H    : jam dalam waktu "24" jam
		/// - m    : menit dalam waktu "60" menit
		/// - s    : detik dalam waktu "60" detik
		/// - x    : mili-detik dalam waktu "1000" mili-detik
		/// - G    : selisih UTC dari waktu local dalam jam
		/// - Z    : nama time-zone
		/// - '    : karakter yang dianggap sebagai text dan tidak dikonversi
		/// </remarks>
		/// <param name="output">Parameter yang digunakan untuk konversi</param>
		/// <param name="format">Format untuk konversi</param>
		/// <returns>0 adalah konversi sukses.</returns>
		public int T(RBx output, string format)
		{
			// return code
			int result = 0;

			// 12H clock time
			int hour12 = 0;

			// GMT
			int difference = 0;
			RBx work = new RBx();

			// Set work as a copy of string that passed.
			work.q(format);

			// Start creating format.
			for (int index = 0; index < work.n(); index++)
			{
				int count = 1;
				char current = work.Az(index);
				while (index + 1 < work.n() && work.Az(index + 1) == current)
				{
					index++;
					count++;
				}

				// Check format position.
				switch (current)
				{
					case FormatYear:
					case FormatYearLower:
						// Up to three "Y" or "y" give a two digit year.
						if (count <= 3)
						{
							AppendTrimmed(output, year, Min(count, 2), '0');
						}
						else
						{
							AppendTrimmed(output, year, Min(count, 4), '0');
						}
						break;
					case FormatMonth:
						// From 3 "M" become name of month.
						if (count <= 2)
						{
							AppendTrimmed(output, month, Min(count, 2), '0');
						}
						else if (count == 3)
						{
							output.f(shortMonths[month - 1]);
						}
						else
						{
							output.f(longMonths[month - 1]);
						}
						break;
					case FormatDay:
						AppendNumber(output, day, Min(count, 2), '0', false);
						break;
					case FormatWeekday:
						// Create image based on repetition format.
						switch (count)
						{
							case 1:
								output.f(twoLetterDays[dayOfWeek]);
								break;
							case 2:
								output.f(shortDays[dayOfWeek]);
								break;
							default:
								output.f(longDays[dayOfWeek]);
								break;
						}
						break;
					case FormatHour12:
						hour12 = g();

						// Clock `12` starts with number 12.
						if (hour12 == 0)
						{
							AppendNumber(output, 12, Min(count, 2), '0', false);
						}
						else
						{
							AppendNumber(output, hour12, Min(count, 2), '0', false);
						}
						break;
					case FormatMarkerLower:
					case FormatMarker:
						if (count == 1)
						{
							output.f(isMorning ? "A" : "P");
						}
						else
						{
							output.f(isMorning ? "AM" : "PM");
						}
						break;
					case FormatHour24:
						AppendNumber(output, hour, Min(count, 2), '0', false);
						break;
					case FormatMinute:
						AppendNumber(output, minute, Min(count, 2), '0', false);
						break;
					case FormatSecond:
						AppendNumber(output, second, Min(count, 2), '0', false);
						break;
					case FormatMillisecond:
						AppendNumber(output, millisecond, 3, '0', false);
						break;
					case FormatOffset:
						difference = offset;

						// Create image for GMT difference.
						if (difference < 0)
						{
							output.w('-');
							difference = -difference;
						}
						else
						{
							output.w('+');
						}
						AppendNumber(output, difference, Min(count, 2), '0', false);
						if (count > 2)
						{
							output.f("00");
						}
						break;
					case FormatZone:
						output.f(J());
						break;
					case FormatQuote:
						// Ignore any character that after this format
						// and before closed format.
						index++;
						for (; index < work.n(); index++)
						{
							current = work.Az(index);
							if (current == FormatQuote)
							{
								break;
							}
							else
							{
								output.w(current);
							}
						}
						break;
					default:
						// Keep any character that does not match any format.
						while (count-- > 0)
						{
							output.w(current);
						}
						break;
				}
			}

			// Return value
			return result;
		}


		/// <summary>
		/// Konversi string yang didapat menjadi RFC3339 timestamp.
		/// </summary>
		/// <param name="text">String yang akan dikonversi</param>
		/// <param name="format">Format yang ingin dikonversi</param>
		/// <exception cref="RBi">Jika tanggal tidak valid.</exception>
		public int J(string text, string format)
		{
			// return code
			int result = 0;

			// Append .000
			bool hasMillisecond = false;

			// GMT time-offset
			bool hasOffset = false;

			// Workspace
			RBx formatWork = new RBx();
			RBx textWork = new RBx();

			// Set workspace as copy of format and string that gets passed.
			formatWork.q(format);
			textWork.q(text);

			// Parsing workspace
			RBx token = new RBx();

			// Loop in parsing workspace
			int lookup = 0;

			// Counter to sync string and format length.
			int shift = 0;

			// Start parsing all string char by char.
			for (int position = 0; position < formatWork.n(); position++)
			{
				// Variable used in this loop
				int count = 1;
				int textPosition = position + shift;

				// Standard formatter
				char current = formatWork.Az(position);

				// Handling repetition character in formatter.
				while (position + 1 < formatWork.n() && formatWork.Az(position + 1) == current)
				{
					// Count the repetition char and then ignore it.
					position++;
					count++;
				}
				token.B(textWork.Av(textPosition), count);

				// Check formatter position and parse.
				switch (current)
				{
					case FormatYear:
					case FormatYearLower:
						if (count <= 2)
						{
							year = token.ii() + 2000;
						}
						else
						{
							year = token.ii();
						}
						break;
					case FormatMonth:
						switch (count)
						{
							case 1:
								month = token.ii();
								break;
							case 2:
								month = token.ii();
								if (token.Az(1) < '0' || token.Az(1) > '9')
								{
									shift--;
								}
								break;
							case 3:
								for (lookup = 0; lookup < 12; lookup++)
								{
									if (token.M(shortMonths[lookup]))
									{
										month = lookup + 1;
										break;
									}
								}
								if (lookup == 12)
								{
									throw new RBi(W, "Invalid date.");
								}
								break;
							default:
								token.q(textWork.Av(textPosition));
								for (lookup = 0; lookup < 12; lookup++)
								{
									if (token.Af(longMonths[lookup]))
									{
										month = lookup + 1;
										shift += Nh(longMonths[lookup]) - count;
										break;
									}
								}
								if (lookup == 12)
								{
									throw new RBi(W, "Invalid date.");
								}
								break;
						}
						break;
					case FormatDay:
						switch (count)
						{
							case 1:
								day = token.ii();
								break;
							case 2:
								day = token.ii();
								if (token.Az(1) < '0' || token.Az(1) > '9')
								{
									shift--;
								}
								break;
							default:
								throw new RBi(W, "Invalid date.");
						}
						break;
					case FormatWeekday:
						switch (count)
						{
							case 2:
								for (lookup = 0; lookup < 7; lookup++)
								{
									if (token.M(twoLetterDays[lookup]))
									{
										dayOfWeek = lookup;
										break;
									}
								}
								if (lookup == 7)
								{
									throw new RBi(W, "Invalid date.");
								}
								break;
							case 3:
								for (lookup = 0; lookup < 7; lookup++)
								{
									if (token.M(shortDays[lookup]))
									{
										dayOfWeek = lookup;
										break;
									}
								}
								if (lookup == 7)
								{
									throw new RBi(W, "Invalid date.");
								}
								break;
							default:
								token.q(textWork.Av(textPosition));
								for (lookup = 0; lookup < 7; lookup++)
								{
									if (token.Af(longDays[lookup]))
									{
										dayOfWeek = lookup;
										shift += Nh(longDays[lookup]) - count;
										break;
									}
								}
								if (lookup == 7)
								{
									throw new RBi(W, "Invalid date.");
								}
								break;
						}
						break;
					case FormatHour12:
						hour = token.ii();
						break;
					case FormatMarker:
						if (token.M("A") || token.M("AM"))
						{
							isMorning = true;
						}
						else if (token.M("P") || token.M("PM"))
						{
							isMorning = false;
							if (hour < 12)
							{
								hour += 12;
							}
						}
						else
						{
							throw new RBi(W, "Invalid date.");
						}
						break;
					case FormatHour24:
						hour = token.ii();
						break;
					case FormatMinute:
						minute = token.ii();
						break;
					case FormatSecond:
						second = token.ii();
						break;
					case FormatMillisecond:
						millisecond = token.ii();
						hasMillisecond = true;
						break;
					case FormatOffset:
						if (token.z("00"))
						{
							token.Gf(token.n() - 2);
						}
						if (token.ii() > 24)
						{
							throw new RBi(W, "Invalid date.");
						}
						offset = token.ii();
						hasOffset = true;
						break;
					case FormatZone:
						token.q(textWork.Av(textPosition));
						for (lookup = 0; lookup < 25; lookup++)
						{
							if (zoneNames[lookup].Length > 0 && token.Af(zoneNames[lookup]))
							{
								offset = lookup - 12;
								hasOffset = true;
								shift += Nh(zoneNames[lookup]) - count;
								break;
							}
						}
						if (lookup == 25)
						{
							throw new RBi(W, "Invalid date.");
						}
						break;
					default:
						// Add no milliseconds if none found.
						if (!hasMillisecond)
						{
							millisecond = 0;
						}
						break;
				}
			}
			if (!hasOffset)
			{
				n();
			}
			return result;
		}


		/// <summary>
		/// Mendapatkan nilai minimum
		/// </summary>
		/// <param name="first">Nilai pertama yang dibandingkan</param>
		/// <param name="second">Nilai kedua yang dibandingkan</param>
		private static int Min(int first, int second)
		{
			return ((first) < (second)) ? (first) : (second);
		}


		/// <summary>
		/// Mendapatkan hasil konversi dari sebuah time-stamp.
		/// </summary>
		/// <param name="output">Workspace untuk hasil timestamp</param>
		/// <param name="format">Format untuk konversi timestamp</param>
		/// <remarks>
		/// Contoh format waktu, "HH:mm:ss.x AP".
		/// Formater di bawah yang dapat dipakai untuk membuat format:
		/// y   : tahun menggunakan angka
		/// M   : bulan menggunakan angka
		/// d   : tanggal menggunakan angka
		/// D   : hari dalam seminggu, memiliki 3 format
		///       * 1, nama dua huruf
		///       * 2, nama tiga huruf
		///       * 3, nama hari lengkap
		/// h   : jam dalam waktu "12" jam
		/// a/A : Tanda pagi (AM) atau siang (PM) dengan bentuk "a" atau "A"
		/// H   : jam dalam waktu "24" jam
		/// m   : menit dalam waktu "60" menit
		/// s   : detik dalam waktu "60" detik
		/// x   : mili-detik dalam waktu "1000" mili-detik
		/// G   : selisih UTC dari local time ke UTC dalam jam
		/// Z   : nama Time-zone
		/// '   : karakter yang dianggap sebagai text dan tidak dikonversi
		/// </remarks>
		/// <returns>Hasil konversi</returns>
		public static int Y(RBx output, string format)
		{
			RHY stamp = new RHY(true);
			return stamp.T(output, format);
		}


		/// <summary>
		/// Memberikan hasil konversi sebuah tipe data ke dalam workspace.
		/// </summary>
		/// <param name="output">Workspace hasil</param>
		/// <param name="number">Nilai tipe data</param>
		/// <param name="width">Jumlah karakter yang diberikan untuk penempatan</param>
		/// <param name="fill">Karakter pemberian jika tidak memenuhi ukuran</param>
		/// <returns>Hasil jumlah karakter yang telah ditempatkan</returns>
		private int AppendTrimmed(RBx output, int number, int width, char fill)
		{
			return AppendNumber(output, number, width, fill, true);
		}


		/// <summary>
		/// Memberikan hasil konversi sebuah tipe data ke dalam workspace.
		/// </summary>
		/// <param name="output">Workspace hasil</param>
		/// <param name="number">Nilai tipe data</param>
		/// <param name="width">Jumlah karakter yang diberikan untuk penempatan</param>
		/// <param name="fill">Karakter pemberian jika tidak memenuhi ukuran</param>
		/// <param name="trim">Membatasi ukuran buffer yang ditempatkan</param>
		/// <returns>Hasil jumlah karakter yang telah ditempatkan</returns>
		private int AppendNumber(RBx output, int number, int width, char fill, bool trim)
		{
			RBx digits = new RBx();
			if (number < 0)
			{
				output.f("-");
				number = -number;
			}
			// Append the number.
			digits.o(number);

			// Append the fill char.
			for (int pad = 0; pad < (width - digits.n()); pad++)
			{
				output.w(fill);
			}

			// If the data in the string work is more than the number
			// of digits specified by the parameter, the length of the string
			// will be trimmed so the extra digit will be not appended
			if (trim && width < digits.n())
			{
				digits.GX(digits.n() - width);
			}
			return output.f(digits.f());
		}


		/// <summary>
		/// Konvertasi ke dalam format DateTime.NET Standard.
		/// </summary>
		/// <returns>Instance DateTime</returns>
		public DateTime c()
		{
			// UTC Datetime
			DateTime utc = new DateTime(year, month, day, hour, minute, second, millisecond);

			// Local timezone
			TimeZoneInfo local = TimeZoneInfo.Local;

			// UTC convert to local time.
			utc = utc.AddHours(-offset);
			return TimeZoneInfo.ConvertTime(utc, local);
		}


		/// <summary>
		/// Handler internal untuk tidak mengandalkan strlen silang platform.
		/// </summary>
		public int Nh(string text)
		{
			return text.Length;
		}


		/// <summary>
		/// Membandingkan awal dua string sepanjang jumlah karakter yang diberikan.
		/// </summary>
		public int q(string first, string second, int length)
		{
			return !RHz.Nv(first, 0, length).Equals(RHz.Nv(second, 0, length)) ? 1 : 0;
		}
	}
}
