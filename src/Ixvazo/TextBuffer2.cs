using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Character buffer for building text (a thin StringBuilder wrapper). AppendText and AppendChar
	/// append, GetString() reads the text back, Length is the current length; the other names
	/// forward to these.
	/// </summary>
	internal class TextBuffer2
	{
		private readonly StringBuilder text;

		public TextBuffer2()
		{
			text = new StringBuilder();
		}

		public TextBuffer2(int capacity)
		{
			text = new StringBuilder(capacity > 0 ? capacity : 16);
		}

		public TextBuffer2(string initial)
		{
			text = new StringBuilder(initial ?? "");
		}

		/// <summary>Number of characters held.</summary>
		public int Length
		{
			get { return text.Length; }
		}

		/// <summary>Appends the text (null appends nothing).</summary>
		public TextBuffer2 AppendText(string value)
		{
			if (value != null) text.Append(value);
			return this;
		}

		/// <summary>Appends a single character.</summary>
		public TextBuffer2 AppendChar(char value)
		{
			text.Append(value);
			return this;
		}

		public void Append(string value) { AppendText(value); }
		public void Append(char value) { AppendChar(value); }

		/// <summary>Appends count characters of the array starting at offset.</summary>
		public void AppendChars(char[] chars, int offset, int count)
		{
			if (chars != null && count > 0) text.Append(chars, offset, count);
		}

		/// <summary>The text held.</summary>
		public string GetString() { return text.ToString(); }
		public string GetText() { return ToText(); }
		public string ToText() { return GetString(); }
		public override string ToString() { return ToText(); }

		public char this[int index]
		{
			get { return text[index]; }
			set { text[index] = value; }
		}

		public void SetCharAt(int index, char value)
		{
			text[index] = value;
		}

		/// <summary>Truncates (or pads with NUL) the text to the given length; r(0) empties it.</summary>
		public void SetLength(int newLength)
		{
			text.Length = newLength < 0 ? 0 : newLength;
		}
	}
}
