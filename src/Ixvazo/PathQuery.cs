using System;

namespace Ixvazo
{
	/// <summary>
	/// Splits a string into tokens separated by any of the delimiter chars.
	/// </summary>
	internal sealed class PathQuery
	{
		private int position;
		private int nextPosition;
		private int length;
		private string text;
		private string delimiters;
		private bool returnDelimiters;
		private char maxDelimiter;

		internal PathQuery(string input, string delimiterChars, bool returnDelims)
		{
			position = 0;
			nextPosition = -1;
			if (input == null)
			{
				input = "";
			}
			text = input;
			length = input.Length;
			delimiters = delimiterChars;
			returnDelimiters = returnDelims;
			UpdateMaxDelimiter();
		}

		internal PathQuery(string input, string delimiterChars) : this(input, delimiterChars, false)
		{
		}

		/// <summary>
		/// Default delimiters: space, tab, newline, carriage return and form feed.
		/// </summary>
		internal PathQuery(string input) : this(input, " \t\n\r\u000C", false)
		{
		}

		private void UpdateMaxDelimiter()
		{
			char max = '\0';
			if (delimiters != null)
			{
				for (int i = 0; i < delimiters.Length; i++)
				{
					if (max < delimiters[i])
					{
						max = delimiters[i];
					}
				}
			}
			maxDelimiter = max;
		}

		private bool IsDelimiter(char c)
		{
			return c <= maxDelimiter && delimiters.IndexOf(c) >= 0;
		}

		private int SkipDelimiters(int start)
		{
			if (delimiters == null)
			{
				throw new NullReferenceException();
			}
			int index = start;
			while (!returnDelimiters && index < length && IsDelimiter(text[index]))
			{
				index++;
			}
			return index;
		}

		private int ScanToken(int start)
		{
			int index = start;
			while (index < length && !IsDelimiter(text[index]))
			{
				index++;
			}
			if (returnDelimiters && start == index && index < length && IsDelimiter(text[index]))
			{
				index++;
			}
			return index;
		}

		/// <summary>Whether another token is left.</summary>
		internal bool HasTokenLeft()
		{
			nextPosition = SkipDelimiters(position);
			return nextPosition < length;
		}
		internal bool HasMoreTokens() { return HasTokenLeft(); }
		internal bool HasTokens() { return HasMoreTokens(); }

		/// <summary>Next token; throws when none is left.</summary>
		internal string ReadNextToken()
		{
			position = nextPosition >= 0 ? nextPosition : SkipDelimiters(position);
			nextPosition = -1;
			if (position >= length)
			{
				throw new Exception();
			}
			int start = position;
			position = ScanToken(position);
			return text.Substring(start, position - start);
		}
		internal string NextToken() { return ReadNextToken(); }
	}
}
