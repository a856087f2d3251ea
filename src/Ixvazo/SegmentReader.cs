/*
 * Tokenizes one line of text with a cursor that each Read method advances. Words are runs of
 * letters and digits after leading whitespace, and any other character forms a one-character
 * token; ReadUntil and ReadDigits read raw text instead. The Require and Throw methods raise
 * schema validation errors that end with the stored line number and the cursor position as the
 * column.
 */
namespace Ixvazo
{
	/// <summary> Reads words, digits and delimited text from one line of input and
	/// reports parse errors with line and column.
	/// </summary>
	internal sealed class SegmentReader : AtomBase
	{
		private int position;
		private int lineNum;
		private string text = "";

		public SegmentReader()
		{
			position = 0;
			lineNum = 0;
		}

		public SegmentReader(string iString)
		{
			text = iString;
			position = 0;
			lineNum = 0;
		}

		public SegmentReader(string iString, int iLineNum)
		{
			text = iString;
			position = 0;
			lineNum = iLineNum;
		}

		/// <summary>
		/// Example: with the text '  ab+c', successive calls return ab, + and c, and then an empty
		/// string.
		/// </summary>
		public string ReadWord()
		{
			string readString = "";

			if (IsAtEnd())
			{
				return "";
			}

			SkipWhitespace();

			while (true)
			{
				if (IsAtEnd())
				{
					break;
				}

				char c = text[position];

				// A symbol ends a word without being consumed; when it comes first, it becomes its
				// own token.
				if (IsSymbol(c))
				{
					if (readString.Length > 0)
					{
						break;
					}

					position++;
					readString += c;
					break;
				}

				if (IsSpace(c))
				{
					break;
				}

				readString += c;
				position++;
			}

			return readString;
		}

		public char PeekChar()
		{
			if (IsAtEnd())
			{
				return '\0';
			}
			return text[position];
		}

		public string PeekWord()
		{
			// Reads a word and restores the cursor, so nothing is consumed.
			int curPos = position;
			string temp = ReadWord();
			position = curPos;
			return temp;
		}

		public string ReadUntil(char c)
		{
			// The delimiter is consumed but not returned, and without it the rest of the text
			// comes back; for a,b with ',' the result is a and the cursor sits on b.
			string readString = "";

			if (IsAtEnd())
			{
				return "";
			}

			while (true)
			{
				if (IsAtEnd())
				{
					break;
				}

				char cur = text[position++];

				if (cur == c)
				{
					break;
				}

				readString += cur;
			}

			return readString;
		}

		public string ReadDigits(int curPos)
		{
			string readString = "";

			if (IsAtEnd())
			{
				return "";
			}

			// curPos is an offset added to the cursor before reading; for x12y at position 0,
			// ReadDigits(1) returns 12 and stops on y without consuming it.
			position = position + curPos;
			while (true)
			{
				if (IsAtEnd())
				{
					break;
				}

				char cur = text[position++];

				if (Hl7Utilities.IsDigitChar(cur) == false)
				{
					position--;
					break;
				}

				readString += cur;
			}

			return readString;
		}

		public void SkipWhitespace()
		{
			while (true)
			{
				if (IsAtEnd())
				{
					break;
				}

				if (IsSpace(text[position]) == false)
				{
					break;
				}

				position++;
			}
		}

		public bool IsAtEnd()
		{
			return position >= text.Length;
		}

		public bool IsSpace(char ch)
		{
			return Hl7Utilities.IsWhiteSpaceChar(ch);
		}

		public bool IsSymbol(char ch)
		{
			if (Hl7Utilities.IsLetterChar(ch) || Hl7Utilities.IsDigitChar(ch))
			{
				return false;
			}

			return true;
		}

		public bool IsMatch(string expected, string actual)
		{
			// Case-insensitive; a null or empty expected text never matches.
			if (Hl7Utilities.IsNullOrEmpty(expected))
			{
				return false;
			}

			return StringHelper.EqualsIgnoreCase(expected, actual);
		}

		public bool IsSymbolText(string tString)
		{
			if (Hl7Utilities.IsNullOrEmpty(tString))
			{
				return false;
			}

			if (tString.Length > 1)
			{
				return false;
			}

			return IsSymbol(tString[0]);
		}

		public bool IsWordText(string tString)
		{
			if (Hl7Utilities.IsNullOrEmpty(tString))
			{
				return false;
			}

			// Any text longer than one character counts as a word, even one made only of symbols.
			if (tString.Length > 1)
			{
				return true;
			}

			return IsSymbol(tString[0]) == false;
		}

		public void RequireNotEmpty(string tStr, string tFileDesc)
		{
			if (Hl7Utilities.IsNullOrEmpty(tStr))
			{
				ThrowPrematureEnd(tFileDesc);
			}
		}

		public void RequireToken(string t, string tExpected)
		{
			// Missing text is reported as a premature end and other text as a mismatch; the
			// comparison ignores case.
			if (Hl7Utilities.IsNullOrEmpty(t))
			{
				ThrowPrematureEnd(tExpected);
			}
			if (StringHelper.EqualsIgnoreCase(t, tExpected) == false)
			{
				ThrowExpected(tExpected, t);
			}
		}

		public void ThrowExpected(string expected, string t)
		{
			ThrowParseError("Expected '" + expected + "' but found '" + t + "'.");
		}

		public void ThrowPrematureEnd(string tFileDesc)
		{
			ThrowParseError("Premature end of line/file while parsing " + tFileDesc);
		}

		public void ThrowParseError(string t)
		{
			throw Hl7Utilities.SchemaValidationError(t + " Line " + lineNum.ToString() + ", Column " + position.ToString() + ".");
		}

	}
}
