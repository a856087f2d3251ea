using System;
using System.IO;
using System.Security.Cryptography;
namespace Ixvazo
{
	/// <summary>
	/// Shared helper routines for reading and writing messages.
	/// </summary>
	internal sealed class Hl7Utilities
	{

		/// <summary>
		/// The invariant culture keeps case mapping and comparison the same on every machine
		/// locale.
		/// </summary>
		private static System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

		private const int TypeNone = 0;

		private const int TypeId = 1;

		private const int TypeAlphabetic = 2;

		private const int TypeAlphanumeric = 3;

		private const int TypeNumeric = 4;

		private const int TypeDate = 5;

		private const int TypeTime = 6;

		private const int TypeReal = 7;

		private const int TypeBinary = 8;

		private const int TypeComposite = 9;

		/// <summary>
		/// Return whether or not a string is empty.
		/// </summary>
		/// <param name="text">the string.</param>
		/// <returns>whether or not the string is empty.</returns>
		public static bool IsNullOrEmpty(string text)
		{
			// Null and zero-length strings both count as empty.
			return (text == null || !(text.Length > 0));
		}
		
		/// <summary>
		/// Compare a string with a string. Equivalent to first.Equals(second), but also
		/// handles null.
		/// </summary>
		/// <param name="first">The string to compare to.</param>
		/// <param name="second">the string to compare with.</param>
		/// <returns>true if both strings are equal.</returns>
		public static bool EqualsNullSafe(string first, string second)
		{
			if (first == null)
			{
				return (second == null);
			}
			// Ordinal, case-sensitive comparison; a null second string gives false.
			return first.Equals(second);
		}
		
		/// <summary>
		/// Compare a string with a string ignoring case without a culture.
		/// Two strings of different lengths never match.
		/// </summary>
		/// <param name="first">The first string.</param>
		/// <param name="second">the second string.</param>
		/// <returns>true if both strings are equal ignoring case.</returns>
		public static bool EqualsOrdinal(string first, string second)
		{
			return EqualsWithCulture(first, second, null);
		}
		
		/// <summary>
		/// Compare a string with a string using the invariant (english) culture. This is the
		/// preferred way to compare strings. Two strings of different lengths never match.
		/// </summary>
		/// <param name="first">The first string.</param>
		/// <param name="second">the second string.</param>
		/// <returns>true if both strings are equal ignoring case.</returns>
		public static bool EqualsIgnoreCase(string first, string second)
		{
			return EqualsWithCulture(first, second, invariantCulture);
		}
		
		/// <summary>
		/// Compare a string with a string using the identified culture.
		/// Two strings of different lengths never match.
		/// </summary>
		/// <param name="first">The first string.</param>
		/// <param name="second">the second string.</param>
		/// <param name="culture">the culture.</param>
		/// <returns>true if both strings are equal ignoring case.</returns>
		public static bool EqualsWithCulture(string first, string second, System.Globalization.CultureInfo culture)
		{
			if (first == null || second == null)
			{
				// Two nulls match; one null against a string never does.
				return first == second;
			}
			// The length check comes first so strings of different length never match, even where
			// a culture would equate them.
			if (first.Length != second.Length)
			{
				return false;
			}
			if (culture == null)
			{
				// With no culture the comparison is delegated to StringHelper.EqualsIgnoringCase.
				return StringHelper.EqualsIgnoreCase(first, second);
			}
			return (culture.CompareInfo.Compare(first, second, System.Globalization.CompareOptions.IgnoreCase) == 0);
		}
		
		/// <summary>
		/// Convert the given string to lower case using the invariant culture.
		/// </summary>
		/// <param name="source">source string to be converted.</param>
		/// <returns>a lower case version of the string.</returns>
		public static string ToLowerCase(string source)
		{
			if (source != null)
			{
				// Invariant lower-casing avoids locale rules that map letters differently from
				// English.
				return invariantCulture.TextInfo.ToLower(source);
			}
			return null;
		}
		
		/// <summary>
		/// Convert a string to an integer.
		/// </summary>
		/// <param name="text">The string to convert.</param>
		/// <returns>the integer.</returns>
		public static int ParseInt(string text)
		{
			
			// Convert.ToInt32 returns 0 for null and throws FormatException or OverflowException
			// on bad or out-of-range text.
			return System.Convert.ToInt32(text);
		}
		
		/// <summary>
		/// Convert an integer to a string.
		/// </summary>
		/// <param name="value">The integer.</param>
		/// <returns>the string.</returns>
		public static string IntToString(int value)
		{
			return "" + value;
		}
		
		/// <summary>
		/// Convert a two char type designator into an int.
		/// </summary>
		/// <param name="type">The two char type designator.</param>
		/// <returns>the int.</returns>
		public static int DataTypeCode(string type)
		{
			// Upper-casing with the invariant culture makes the codes case-insensitive, so "dt"
			// maps like "DT". A null type throws.
			type = type.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (type.Equals("DT"))
			{
				return TypeDate;
			}
			if (type.Equals("TM"))
			{
				return TypeTime;
			}
			if (type.Equals("R"))
			{
				return TypeReal;
			}
			if (type.Equals("ID"))
			{
				return TypeId;
			}
			if (type.Equals("AN"))
			{
				return TypeAlphanumeric;
			}
			if (type.Equals("A"))
			{
				return TypeAlphabetic;
			}
			if (type.Equals("B"))
			{
				return TypeBinary;
			}
			// Any code starting with N counts as numeric, so "N0" and "N2" all give TypeNumeric.
			if (type.StartsWith("N", System.StringComparison.Ordinal))
			{
				return TypeNumeric;
			}
			// Unknown codes give TypeNone rather than failing. Composite is never produced here,
			// only by DataTypeName.
			return TypeNone;
		}
		
		/// <summary>
		/// Convert an int type designator to its two char counterpart.
		/// </summary>
		/// <param name="type">The int type designator.</param>
		/// <returns>the two char type designator.</returns>
		public static string DataTypeName(int type)
		{
			switch (type)
			{
				
				case TypeAlphabetic: 
					return "A";
				
				case TypeAlphanumeric: 
					return "AN";
				
				case TypeId: 
					return "ID";
				
				case TypeNumeric: 
					return "N";
				
				case TypeReal: 
					return "R";
				
				case TypeDate: 
					return "DT";
				
				case TypeTime: 
					return "TM";
				
				case TypeBinary: 
					return "B";
				case TypeNone: 
					return "None";
				
				case TypeComposite: 
					return "Composite";
				
				default: 
					// Values outside 0 to 9 give an empty string.
					return "";
				
			}
		}
		
		/// <summary>
		/// Returns the normalized name for the given hash algorithm name or identifier.
		/// </summary>
		/// <param name="hashAlgorithm">the algorithm name.</param>
		/// <returns>the name for the given algorithm.</returns>
		public static string NormalizeHashAlgorithm(string hashAlgorithm)
		{
			string name = null;
			if (hashAlgorithm == null)
			{
				// Null is treated like an empty name, which maps to an empty result rather than an
				// error.
				hashAlgorithm = "";
			}
			hashAlgorithm = ToLowerCase(hashAlgorithm);
			if (hashAlgorithm.Equals(""))
			{
				
				name = "";
			}
			else if (hashAlgorithm.Equals("sha1") || hashAlgorithm.Equals("sha-1") || hashAlgorithm.Equals("1.3.14.3.2.26"))
			{
				
				name = "sha1";
			}
			else if (hashAlgorithm.Equals("md5") || hashAlgorithm.Equals("1.2.840.113549.2.5"))
			{
				
				name = "md5";
			}
			else if (hashAlgorithm.Equals("sha-256") || hashAlgorithm.Equals("sha256") || hashAlgorithm.Equals("2.16.840.1.101.3.4.2.1"))
			{
				
				name = "sha-256";
			}
			else if (hashAlgorithm.Equals("sha-384") || hashAlgorithm.Equals("sha384") || hashAlgorithm.Equals("2.16.840.1.101.3.4.2.2"))
			{
				
				name = "sha-384";
			}
			else if (hashAlgorithm.Equals("sha-512") || hashAlgorithm.Equals("sha512") || hashAlgorithm.Equals("2.16.840.1.101.3.4.2.3"))
			{
				
				name = "sha-512";
			}
			else if (hashAlgorithm.Equals("sha-224") || hashAlgorithm.Equals("sha224") || hashAlgorithm.Equals("2.16.840.1.101.3.4.2.4"))
			{
				
				name = "sha-224";
			}
			else
			{
				// Any other name throws, so callers get either a known name or an exception.
				throw new PgpException(1099, "Unsupported hash algorithm.");
			}
			return name;
		}
		
		/// <summary>
		/// Returns an array of String objects containing the tokens in a supplied String object. 
		/// The tokens in a String object are parts of the string that are separated by 
		/// the specified delimiter. The delimiter is not itself a part of the tokens.
		/// </summary>
		/// <param name="text">The string that contains tokens to be returned</param>
		/// <param name="delimiter">character that is used as a delimiter within the string</param>
		/// <returns>An array of strings containing parts of the original string.</returns>
		public static string[] SplitString(string text, char delimiter)
		{
			string[] empty = new string[0];
			// A null text throws here.
			int length = text.Length;
			if (length <= 0)
			{
				// An empty text gives an empty array, not an array with one empty token.
				return empty;
			}
			System.Collections.ArrayList parts = new System.Collections.ArrayList();
			int start = 0;
			for (var index = 0; index < length; index++)
			{
				if (text[index] == delimiter)
				{
					// Adjacent delimiters give empty tokens: "a||b" splits into "a", "", "b".
					parts.Add(StringHelper.Substring(text, start, index));
					start = index + 1;
				}
			}
			// A trailing delimiter adds no final empty token: "a|b|" gives two tokens.
			if (start < length)
			{
				parts.Add(StringHelper.Substring(text, start, length));
			}
			return (string[]) parts.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Returns the string created by appending the number to the prefix, with a leading 
		/// zero if the number has one digit only.
		/// </summary>
		/// <param name="prefix">the prefix string.</param>
		/// <param name="number">the number. Should be within [0..100].
		/// </param>
		/// <returns>the prefixed number. Like prefix = Award, number = 1.
		/// Award01 will be returned.</returns>
		public static string AppendPaddedNumber(string prefix, int number)
		{
			
			string digits = Hl7Utilities.IntToString(number);
			// Only one-digit numbers get a zero: 1 gives "01", 100 gives "100". A negative
			// one-digit number gives "-5" unchanged since its text has two chars.
			if (digits.Length == 1)
			{
				digits = "0" + digits;
			}
			return prefix + digits;
		}
		
		/// <summary>
		/// Return whether or not a char is a number digit between 0 and 9.
		/// </summary>
		/// <param name="digit">The char to check for.</param>
		/// <returns>whether or not a char is a number digit between 0 and 9.</returns>
		public static bool IsAsciiDigit(char digit)
		{
			return (digit >= '0' && digit <= '9');
		}
		
		/// <summary>
		/// Returns whether or not a string consists of the digits 0 to 9 only.
		/// Signs, scientific notation and float values are not considered to be valid.
		/// </summary>
		/// <param name="text">the string to check.</param>
		/// <returns>whether or not the string consists of digits only.</returns>
		public static bool IsAllDigits(string text)
		{
			// An empty string counts as all digits; a null string throws.
			for (var index = 0; index < text.Length; index++)
			{
				if (! (IsAsciiDigit(text[index])))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Returns whether or not a char is a whitespace char.
		/// </summary>
		/// <param name="c">the character to test</param>
		/// <returns>whether or not a char is a whitespace char.</returns>
		public static bool IsWhiteSpaceChar(char c)
		{
			return Char.IsWhiteSpace(c);
		}
		
		/// <summary>
		/// Extract a non-existent key from the contents hashtable.
		/// </summary>
		/// <param name="contents">the contents hashtable.</param>
		/// <param name="key">the key to put in the contents hashtable.</param>
		/// <param name="alwaysNumber">if true will always suffix the key with a counter.</param>
		/// <returns>the uniquely extracted tag. </returns>
		public static string NextSequenceName(System.Collections.Hashtable contents, string key, bool alwaysNumber)
		{
			int count = 0;
			var name = key;
			// The table maps each key to the next counter to use for it.
			object stored = DictionaryHelper.Get(contents, key);
			if (stored != null)
			{
				count = (int) stored;
			}
			if (alwaysNumber)
			{
				count++;
				// With alwaysNumber the first name is key1, then key2 and so on.
				name = key + count;
			}
			else
			{
				if (count != 0)
				{
					// Otherwise the first use returns the bare key and stores 2, so later uses
					// give key_2, key_3.
					name = key + "_" + count;
				}
				else
				{
					count = 1;
				}
				count++;
			}
			stored = count;
			DictionaryHelper.SetValue(contents, key, stored);
			return name;
		}
		 
		/// <summary>
		/// Returns the contents of the file at the given path.
		/// </summary>
		/// <param name="path">the path of the file.</param>
		/// <returns>the contents.</returns>
		public static string ReadAllText(string path)
		{
			var file = new FilePath(path);
			return file.GetParent();
		}
		
		/// <summary>
		/// Convert an integer into a string. Prefixes it with the identified character until
		/// the string has the identified length.
		/// </summary>
		/// <param name="number">The integer to convert.</param>
		/// <param name="prefix">The character to prefix with.</param>
		/// <param name="length">The length to reach.</param>
		/// <returns>the string built from the input.</returns>
		public static string PadNumber(int number, char prefix, int length)
		{
			return Hl7Utilities.PadLeftWith("" + number, prefix, length);
		}
		
		/// <summary>
		/// Prefixes a string with the identified character until
		/// the string has the identified length.
		/// </summary>
		/// <param name="text">The string to pad.</param>
		/// <param name="prefix">The character to prefix with.</param>
		/// <param name="length">The length to reach.</param>
		/// <returns>the string built from the input.</returns>
		public static string PadLeftWith(string text, char prefix, int length)
		{
			var textLength = text.Length;
			// Text already at or past the length is returned as it is, never cut.
			if (textLength >= length)
			{
				return text;
			}
			var padding = "";
			// For 7 padded to 3 with '0', two chars are added, giving "007".
			for (var index = 0; index < length - textLength; index++)
			{
				padding += prefix;
			}
			return padding + text;
		}
		 
		/// <summary>
		/// Appends the number to the prefix with a leading zero if the number is less than 10.
		/// </summary>
		/// <param name="prefix">prefix string.</param>
		/// <param name="number">An integer less than 100 to be precise.</param>
		/// <returns>the string.</returns>
		public static string AppendTwoDigitCode(string prefix, int number)
		{
			// 5 gives prefix + "05"; 123 stays three digits.
			return prefix + Hl7Utilities.PadNumber(number, '0', 2);
		}
		
		/// <summary>
		/// Converts an integer into a string prefixed by zeros until the string 
		/// has length 3.
		/// </summary>
		/// <param name="number">Integer to convert.</param>
		/// <returns>the string.</returns>
		public static string FormatThreeDigits(int number)
		{
			return Hl7Utilities.PadNumber(number, '0', 3);
		}
		/// <summary>
		/// Returns the string with all chars that are not valid in an identifier replaced by an underscore.
		/// </summary>
		/// <param name="text">the original tag.</param>
		/// <returns>the identifier.</returns>
		public static string SanitizeIdentifier(string text)
		{
			return Hl7Utilities.ReplaceInvalidChars(text, '_');
		}
		
		/// <summary>
		/// Replaces all chars that are not valid ID chars with an underscore. The identified
		/// char is prefixed if the string does not start with a letter or an underscore.
		/// </summary>
		/// <param name="text">string to alter.</param>
		/// <param name="prefix">char to write before an invalid first char.</param>
		/// <returns>the escaped string.</returns>
		public static string ReplaceInvalidChars(string text, char prefix)
		{
			if (Hl7Utilities.IsNullOrEmpty(text))
			{
				return "";
			}
			var builder = new System.Text.StringBuilder();
			var current = text[0];
			// A first char that is neither letter nor underscore is kept but preceded by the
			// prefix, so "1a" becomes "_1a".
			if (current != '_' && !(Char.IsLetter(current)))
			{
				builder.Append(prefix);
			}
			builder.Append(current);
			int length = text.Length;
			for (var index = 1; index < length; index++)
			{
				current = text[index];
				// Letters, digits, hyphen, underscore and dot survive after the first char;
				// anything else becomes an underscore.
				if (Char.IsLetter(current) || Char.IsDigit(current) || current == '-' || current == '_' || current == '.')
				{
					builder.Append(current);
				}
				else
				{
					builder.Append('_');
				}
			}
			return builder.ToString();
		}
		
		/// <summary>
		/// Try to parse a String into a DateTime object. The exact pattern has to be 
		/// given by the supplied pattern definition.
		/// Returns true, if parsing succeeds, false otw.
		/// </summary>
		/// <param name="date">the date string.</param>
		/// <param name="pattern">the pattern.</param>
		/// <returns>true, if parsing succeeds, false otw.</returns>
		public static bool IsValidDateFormat(string date, string pattern)
		{
			try
			{
				// A null format provider uses the current culture, so month and day names depend
				// on the machine locale.
				System.DateTime.ParseExact(date, pattern, null);
				return true;
			}
			catch (System.Exception)
			{
				// Any failure, including null input, is reported as false rather than thrown.
				return false;
			}
			
		}
		

		/// <summary>
		/// Returns a new unexpected end of file exception with the counts read.
		/// </summary>
		/// <param name="charsRead">the number of chars read.</param>
		/// <param name="segmentsRead">the number of segments read.</param>
		/// <returns>the exception.</returns>
		public static PgpException EndOfFileWithCountsError(int charsRead, int segmentsRead)
		{
			return new PgpException(1002, "Unexpected end of file found. Chars read " + charsRead + ", Segments Read: " + segmentsRead);
		}
		
		/// <summary>
		/// Returns a unexpected end of file exception.
		/// </summary>
		/// <returns>the exception.</returns>
		public static PgpException EndOfFileError()
		{
			return new PgpException(1002, "Unexpected end of file found");
		}
		
		/// <summary>
		/// Returns a schema not found exception.
		/// </summary>
		/// <param name="version">the release or version.</param>
		/// <param name="type">the type.</param>
		/// <returns>the exception.</returns>
		public static PgpException SchemaNotFoundError(string version, string type)
		{
			return new PgpException(1005, "Could not find schema for spec version " + version + " and transaction code " + type);
		}
		
		/// <summary>
		/// Returns a no such type exception.
		/// </summary>
		/// <param name="tag">the segment tag.</param>
		/// <returns>the exception.</returns>
		public static PgpException UndefinedSegmentError(string tag)
		{
			return new PgpException(1004, "The segment with tag " + tag + " is not defined in the specified schema.");
		}
		
		/// <summary>
		/// Returns a invalid file exception.
		/// </summary>
		/// <param name="message">the message.</param>
		/// <returns>the exception.</returns>
		public static PgpException MessageError(string message)
		{
			return new PgpException(1010, message);
		}
		/// <summary>
		/// Returns an invalid data element position exception.
		/// </summary>
		/// <param name="tag">the segmenttag.</param>
		/// <param name="position">the data element position (default 0 base).</param>
		/// <returns>the exception.</returns>
		 public static PgpException MissingElementError(string tag, int position)
		{
			return new PgpException(1011, "Segment " + tag + " does not have an element at position " + position);
		}
		 /// <summary>
		 /// Returns an invalid element exception for a composite structure.
		 /// </summary>
		 /// <param name="tag">the segment tag.</param>
		 /// <param name="position">the data element position (default 0).</param>
		 /// <returns>the invalid element exception.</returns>
		 public static PgpException CompositeElementError(string tag, int position)
		{
			return new PgpException(1020, "Element at position " + position + " in segment " + tag + " is a composite structure.");
		}
		
		/// <summary>
		/// Returns an invalid element exception for a simple data element.
		/// </summary>
		/// <param name="tag">the segment tag.</param>
		/// <param name="position">the data element position (default 0).</param>
		/// <returns>the invalid element exception.</returns>
		public static PgpException NonCompositeElementError(string tag, int position)
		{
			return new PgpException(1020, "Element at position " + position + " in segment " + tag + " is not a composite structure.");
		}
		
		/// <summary>
		/// Returns an invalid component position exception.
		/// </summary>
		/// <param name="element">the element name.</param>
		/// <param name="position">the component position (default 0 base).</param>
		/// <returns>the exception.</returns>
		public static PgpException MissingComponentError(string element, int position)
		{
			return new PgpException(1011, "Element " + element + " does not have a component at position " + position);
		}
		
		/// <summary>
		/// Returns an exception that indicates that the named data element is not present
		/// within the segment.
		/// </summary>
		/// <param name="tag">segment tag.</param>
		/// <param name="field">Name of the data element that is expected in the segment.</param>
		/// <returns>the invalid element exception.</returns>
		public static PgpException MissingFieldValueError(string tag, string field)
		{
			return new PgpException(1011, "Segment " + tag + " does not have a value for field " + field);
		}
		
		
		/// <summary>
		/// Returns a use of technically incorrect feature exception.
		/// </summary>
		/// <param name="message">What technically incorrect feature has been used.</param>
		/// <returns>the wrong feature exception.</returns>
		public static PgpException SchemaValidationError(string message)
		{
			return new PgpException(1044, message);
		}
		
		/// <summary>
		/// Returns whether or not the file at the given path has valid content.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>true if the content is valid, false otherwise.</returns>
		public static bool HasValidContent(string path)
		{
			var file = new FilePath(path);
			return file.Exists();
		}
		
		/// <summary>
		/// Return whether or not a char is a letter.
		/// </summary>
		/// <param name="c">the char.</param>
		/// <returns>whether or not a char is a letter.</returns>
		public static bool IsLetterChar(char c)
		{
			return Char.IsLetter(c);
		}
		
		/// <summary>
		/// Return whether or not a char is a digit.
		/// </summary>
		/// <param name="c">the char.</param>
		/// <returns>whether or not a char is a digit.</returns>
		public static bool IsDigitChar(char c)
		{
			return Char.IsDigit(c);
		}
		
		/// <summary>
		/// Ignore whitespaces
		/// </summary>
		/// <exception cref="PgpException">if the stream can not be read from.</exception>
		/// <exception cref="IOException">if the stream can not be read from.</exception>
		internal static void SkipWhitespace(TextBuffer buffer)
		{
			var position = 0;
			// Passes repeat until one removes nothing, so mixed runs like "\r\n \t" are all
			// skipped.
			while (position != buffer.GetLength())
			{
				position = buffer.GetLength();
				buffer.TrimEnd(' ');
				buffer.TrimEnd('\t');
				buffer.TrimEnd('\r');
				buffer.TrimEnd('\n');
			}
		}
		
		/// <summary>
		/// Converts an exception into a known exception and throws it.
		/// </summary>
		/// <param name="exception">the exception that we got.</param>
		/// <returns>never returns; the converted exception is thrown.</returns>
		public static PgpException WrapException(System.Exception exception)
		{
			if (exception is System.IO.IOException)
			{
				// I/O failures get code 1000; all other failures get 1099. The method always
				// throws and never returns.
				throw new PgpException(exception, 1000, exception.Message);
			}
			throw new PgpException(exception, 1099, exception.Message);
		}
		
		/// <summary>
		/// Safely writes out the bytes to a file and closes the streams.
		/// </summary>
		/// <param name="header">the bytes to write first.</param>
		/// <param name="writeHeader">whether or not the header bytes are written.</param>
		/// <param name="input">the stream to copy from, or null.</param>
		/// <param name="data">the bytes to write if there is no input stream.</param>
		/// <param name="fileName">the file to write to.</param>
		public static void WriteToStream(byte[] header, bool writeHeader, ByteStream2 input, byte[] data, string fileName)
		{
			FileOutputStream output = null;
			try
			{
				output = new FileOutputStream(new FilePath(fileName));
				if (writeHeader)
				{
					// The header is written only when asked for; a null header with writeHeader
					// set fails and ends as an error.
					output.WriteBytes(header);
				}
				
				if (input != null)
				{
					byte[] buffer = new byte[4096];
					var read = 0;
					// Copies in 4096-byte chunks until the input yields no more bytes.
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, read);
					}
				}
				else
				{
					output.WriteBytes(data);
				}
			}
			catch (System.Exception exception)
			{
				// Any failure is rethrown as code 1000; the finally below still closes both
				// streams.
				throw new PgpException(1000, PgpException.GetMessage(exception));
			}
			finally
			{
				try
				{
					// Each close has its own try so a failing input close does not keep the output
					// from closing.
					if (input != null)
					{
						input.Close();
					}
				}
				catch (System.IO.IOException)
				{
				} 
				try
				{
					if (output != null)
					{
						output.Close();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}
		}
		 
		/// <summary>
		/// Safely writes out the bytes with a preceding header line and content length added.
		/// </summary>
		/// <param name="header">the header line, if any.</param>
		/// <param name="content">the bytes to write.</param>
		/// <param name="fileName">the file to write to.</param>
		public static void WriteWithContentLength(string header, byte[] content, string fileName)
		{
			ByteStream2 output = null;
			
			try
			{
				output = new FileOutputStream(fileName);
				// The header line and its CRLF are written only when StringHelper.IsEmptyOrNull
				// does not hold for the header.
				if (!(StringHelper.IsEmpty(header)))
				{
					output.WriteBytes(StringHelper.GetBytes(header));
					output.WriteBytes(PlatformInfo.CrLfBytes);
				}
				// The length is the byte count of content, not a char count; a blank line then
				// separates it from the body.
				output.WriteBytes(StringHelper.GetBytes("Content-Length: " + content.Length));
				output.WriteBytes(PlatformInfo.DoubleCrLfBytes);
				// Empty content writes only the header lines.
				if (content.Length > 0)
				{
					output.WriteBytes(content);
				}
			}
			catch (FileNotFoundException exception)
			{
				throw new PgpException(exception);
			}
			catch (System.IO.IOException exception)
			{
				throw new PgpException(exception);
			}
			finally
			{
				if (output != null)
				{
					try
					{
						output.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		
		/// <summary>
		/// Truncates the stringbuilder to the identified length.
		/// </summary>
		/// <param name="builder">the stringbuilder to truncate.</param>
		/// <param name="length">the new length.</param>
		public static void TruncateBuilder(System.Text.StringBuilder builder, int length)
		{
			// A length larger than the current one pads with null chars; a negative one throws.
			builder.Length = length;
		}
	}
}
