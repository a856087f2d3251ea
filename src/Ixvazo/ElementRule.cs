/*
 * Parses a rule function into a numeric kind and a list of string arguments, which the loader
 * later turns into validators.
 */
using System;

namespace Ixvazo
{
	
	internal sealed class ElementRule : AtomBase
	{
		private int kind;
		private ObjectList arguments;

		public ElementRule()
		{
			kind = 0;
			arguments = new ObjectList();
		}

		public int GetKind()
		{
			return kind;
		}

		public void SetKind(int i)
		{
			kind = i;
		}

		public string GetArgument(int i)
		{
			return (string) arguments.Get(i);
		}

		public int GetArgumentCount()
		{
			return arguments.GetCount();
		}

		/// <summary>
		/// A code starting with 'D' is the list form: the kind letter is its second character, and
		/// the text's first character is dropped before the rest is split on commas and trimmed.
		/// Otherwise the text is cut into two-character pieces, so "0103" gives "01" and "03".
		/// </summary>
		public void Parse(string code, string text)
		{
			bool isList = false;
			char c = code[0];
			if (c == 'D')
			{
				c = code[1];
				isList = true;
			}
			SetKind(ParseKind(c));
			arguments.Clear();
			if (!isList)
			{
				int length = text.Length;
				for (int i = 0; i < length; i += 2)
					arguments.Add(StringHelper.Substring(text, i, i + 2));
			}
			else
			{
				text = StringHelper.Substring(text, 1, text.Length);
				string[] parts = StringHelper.Split(text, ",");
				for (int i = 0; i < parts.Length; i++)
					arguments.Add(parts[i].Trim());
			}
		}

		/// <summary>
		/// Letters in either case and the digits 1 to 7 map onto kinds 1 to 7. Any other character
		/// yields 0.
		/// </summary>
		private int ParseKind(char c)
		{
			switch (c)
			{
				case 'R':
				case 'r':
					return 3;
				case 'C':
				case 'c':
					return 5;
				case 'E':
				case 'e':
					return 1;
				case 'L':
				case 'l':
					return 6;
				case 'P':
				case 'p':
					return 2;
				case '1':
					return 1;
				case '2':
					return 2;
				case '3':
					return 3;
				case '4':
					return 4;
				case '5':
					return 5;
				case '6':
					return 6;
				case '7':
					return 7;
				default:
					return 0;
			}
		}
	}
}
