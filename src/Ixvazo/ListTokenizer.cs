using System;
namespace Ixvazo
{
	/// <summary>Splits comma- or semicolon-separated lists of entries such as
	/// <c>"Name" &lt;address&gt;</c> into name and value pairs.
	/// </summary>
	internal sealed class ListTokenizer
	{
		/// <summary>Symbol pointing to the start of a state machine.</summary>
		private const int StateStart = 0;
		/// <summary>Symbol pointing to the second state in the state machine.</summary>
		private const int StateName = 1;
		/// <summary>Symbol pointing to the third state in the state machine.</summary>
		private const int StateAddress = 2;
		/// <summary>Current parser state.</summary>
		private int state;
		/// <summary>Current index position within the input.</summary>
		private int position;
		/// <summary>Variable set to the input length.</summary>
		private int length;
		/// <summary>Input character array.</summary>
		private char[] chars;
		/// <summary>Replaces the entries of the given kind in the list with the
		/// entries parsed from the text.
		/// </summary>
		public static void ReplaceEntries(ObjectList list, string text, int kind)
		{
			// Delete existing items
			int index;
			// Walks backwards so that removing an entry does not shift the indexes still to be
			// visited.
			for (index = list.GetCount() - 1; index >= 0; index--)
			{
				if (((NamedReference)list.Get(index)).GetKind() == kind)
				{
					list.RemoveIndex(index);
				}
			}
			// Parse the new items
			ListTokenizer tokenizer = new ListTokenizer(text);
			// Each successful read yields one entry; the name may be empty when the input held
			// only an address.
			while (tokenizer.ReadNext())
			{
				var entry = new NamedReference(tokenizer.GetName(), tokenizer.GetValue(), "", kind);
				list.Add(entry);
			}
		}
		/// <summary>Joins the entries of the given kind in the list, separated by commas.
		/// </summary>
		public static string JoinValues(ObjectList list, int kind)
		{
			// Join the matching items
			TextBuffer2 result = new TextBuffer2();
			for (int index = 0; index < list.GetCount(); index++)
			{
				NamedReference entry = (NamedReference)list.Get(index);
				if (entry.GetKind() == kind)
				{
					// A separator is written only once something is already in the buffer, so the
					// result never starts with a comma.
					if (result.Length != 0)
						result.AppendText(", ");
					result.AppendText(entry.Format());
				}
			}
			return result.ToText();
		}
		/// <summary>The value (address) of the current entry.</summary>
		private string value = "";
		/// <summary>The name shown before the address of the current entry.</summary>
		private string name = "";
		/// <summary>Constructs a tokenizer on the passed in string.</summary>
		/// <param name="text">The string to be parsed.
		/// </param>
		internal ListTokenizer(string text)
		{
			// convert the string into a character array
			chars = text.ToCharArray();
			// length of string can never be modified
			this.length = chars.Length;
		}
		/// <summary>Retrieves the next token as a name, value pair.</summary>
		public bool ReadNext()
		{
			// used to hold the beginning and end token offsets within the string
			if (this.position == this.length)
				return false;
			// Both fields are cleared up front so a read that finds only an address leaves no
			// stale name behind.
			name = value = "";
			int start = this.position;
			int end = this.position;
			bool inQuotes = false;
			while (this.position < this.length)
			{
				// get the character at the current position and move the index forward one
				char ch = chars[this.position++];
				// whitespace never extends a token
				if (char.IsWhiteSpace(ch))
					continue;
				// depending on state in the state machine
				switch (state)
				{
					// Commas and semicolons at the start only separate entries, so runs such as
					// ",,;" are skipped without producing empty entries.
					case StateStart:
						// looking for the start of something we care about (quotes, comma, or semi-colon)
						if ((!char.IsWhiteSpace(ch)) && (ch != ',') && (ch != ';'))
						{
							// otherwise, go into our looking for something mode
							start = this.position - 1;
							state = StateName;
						}
						else
						{
							// we found nothing interesting, go on
							break;
						}
						// Falls through so the first significant character is also examined as
						// part of the name, which lets a leading quote toggle the quote flag.
						goto case StateName;
					case StateName:
						//going until we find quotes, a comma, or a semi-colon
						if (ch == '<' && end > start && !inQuotes)
						{
							// found the address, found it before any quotes, switch states
							if (chars[start] == '\"')
								start += 1;
							// Strips one surrounding quote from each side, so "Joe" <a@b> gives
							// the name Joe.
							if (chars[end - 1] == '\"')
								end--;
							name = new string(chars, start, end - start);
							// The address starts at the '<' itself; the angle brackets are
							// stripped when the value is cut.
							start = this.position - 1;
							state = StateAddress;
						}
						else if (!(char.IsWhiteSpace(ch)))
						{
							// A '<' or separator inside quotes is treated as part of the name, not
							// as the end of it.
							if (ch == '\"')
								inQuotes = !inQuotes;
							// This IS our place - here is where we care...
							if ((!inQuotes) && ((ch == ',') || (ch == ';')))
							{
								// remove any <> from string
								if (chars[start] == '<')
									start += 1;
								if (chars[end - 1] == '>')
									end--;
								value = new string(chars, start, end - start);
								state = StateStart;
								return true;
							}
							else if (ch == '\\' & inQuotes)
							{
								// Skips the character after a backslash inside quotes, so an
								// escaped quote does not end the quoted part.
								if (this.position < this.length)
									this.position += 1; // Escaped - jump to next
							}
						}
						// The end tracks one past the last character taken, so trailing whitespace
						// stays outside the token.
						end = this.position;
						break;
					case StateAddress:
						// eat anything not a comma or a semi-colon
						if (!(char.IsWhiteSpace(ch)))
						{
							if ((ch == ',') || (ch == ';'))
							{
								// remove any <> from string
								if (chars[start] == '<')
									start += 1;
								if (chars[end - 1] == '>')
									end--;
								value = new string(chars, start, end - start);
								state = StateStart;
								return true;
							}
						}
						end = this.position;
						break;
				}
			}
			// Reached at the end of input; whatever is left after the last separator becomes the
			// final value.
			if (start != end)
			{
				// remove any <> from string
				if (chars[start] == '<')
					start += 1;
				if (chars[end - 1] == '>')
					end--;
				value = new string(chars, start, end - start);
			}
			// Returns false when only whitespace or separators remained, so no empty entry is
			// produced.
			return (start != end);
		}
		
		/// <summary>Returns the value (address) of the current entry.</summary>
		public string GetValue()
		{
			return value;
		}
		/// <summary>Returns the name of the current entry.</summary>
		public string GetName()
		{
			return name;
		}
	}
}
