/*
 * Holds the seven delimiter characters of an interchange, with '\0' meaning unset, and answers
 * which class a character belongs to. The tag separator falls back to the element separator, and
 * an unset segment terminator makes CR and LF count as segment ends. w escapes values for output
 * by putting the release character before each delimiter.
 */
namespace talvoria
{
	internal sealed class Rsj : RBk
	{
		private char segmentTerminator = '\0';
		private char elementSeparator = '\0';
		private char componentSeparator = '\0';
		private char subComponentSeparator = '\0';
		private char repetitionSeparator = '\0';
		private char releaseCharacter = '\0';
		private char tagSeparator = '\0';
		public Rsj()
		{
		}
		public void h()
		{
			this.segmentTerminator = '\0';
			this.elementSeparator = '\0';
			this.componentSeparator = '\0';
			this.subComponentSeparator = '\0';
			this.repetitionSeparator = '\0';
			this.releaseCharacter = '\0';
			this.tagSeparator = '\0';
		}
		public char e()
		{
			return this.releaseCharacter;
		}
		public void f(char ch)
		{
			this.releaseCharacter = ch;
		}
		public char v()
		{
			return this.repetitionSeparator;
		}
		public void B(char ch)
		{
			this.repetitionSeparator = ch;
		}
		public char D()
		{
			return this.componentSeparator;
		}
		public void o(char ch)
		{
			this.componentSeparator = ch;
		}
		public char a()
		{
			return this.subComponentSeparator;
		}
		public void I(char ch)
		{
			this.subComponentSeparator = ch;
		}
		public char M()
		{
			return this.elementSeparator;
		}
		public void c(char ch)
		{
			this.elementSeparator = ch;
		}
		public char T()
		{
			return this.segmentTerminator;
		}
		public void X(char ch)
		{
			this.segmentTerminator = ch;
		}
		public char n()
		{
			if (this.tagSeparator != '\0')
			{
				return this.tagSeparator;
			}
			return this.M();
		}
		public void a(char ch)
		{
			this.tagSeparator = ch;
		}
		public bool q(char ch)
		{
			// True for a segment end or an element, repetition or tag separator; U adds components
			// to this set and w adds subcomponents.
			return this.e(ch) || ch == this.M() || ch == this.v() || ch == this.n();
		}
		public bool J()
		{
			return this.segmentTerminator == '\0' && this.elementSeparator == '\0' && this.componentSeparator == '\0' && this.subComponentSeparator == '\0' && this.repetitionSeparator == '\0' && this.releaseCharacter == '\0' && this.tagSeparator == '\0';
		}
		public bool I(char first, char second)
		{
			// Two element separators in a row mark an element with nothing between them.
			return first == this.M() && second == this.M();
		}
		public bool U(char ch)
		{
			return this.p(ch) || this.q(ch);
		}
		public bool w(char ch)
		{
			return this.R(ch) || this.U(ch);
		}
		public bool e(char ch)
		{
			return ch == this.T() || (this.T() == '\0' && (ch == '\r' || ch == '\n'));
		}
		public bool g(char ch)
		{
			return ch == this.e();
		}
		public bool p(char ch)
		{
			return ch == this.D();
		}
		public bool R(char ch)
		{
			return ch == this.a();
		}
		public bool v(char ch)
		{
			// Includes the release character itself, so that character is escaped too; because
			// unset delimiters are '\0', a NUL in a value also matches.
			return ch == this.T() || ch == this.M() || ch == this.v() || ch == this.e() || ch == this.D() || ch == this.a() || ch == this.n();
		}
		public void w(string value, System.Text.StringBuilder output)
		{
			// A null value appends nothing.
			if (value == null)
			{
				return;
			}
			int length = value.Length;
			for (int i = 0; i < length; i++)
			{
				char c = value[i];
				if (this.v(c))
				{
					// With element '*' and release '?', "A*B" is written as "A?*B"; with no
					// release character, any delimiter stops the write with RBi 1099.
					if (this.e() == '\0')
					{
						string text = string.Concat(new string[]
						{
							"A delimiter is present in the document (",
							c.ToString(),
							"), but no release character has been set, or this standard does not support it. If the standard allows for a release character, define it, or remove the delimiter (",
							c.ToString(),
							") from the values to translate this document."
						});
						throw new RBi(1099, text);
					}
					output.Append(this.e());
				}
				output.Append(c);
			}
		}
		public void Gx(Rsj source)
		{
			// Copies the base state first, then all seven delimiters; VA in RsY relies on this to
			// start from the current set.
			base.Gx(source);
			this.segmentTerminator = source.segmentTerminator;
			this.elementSeparator = source.elementSeparator;
			this.componentSeparator = source.componentSeparator;
			this.subComponentSeparator = source.subComponentSeparator;
			this.repetitionSeparator = source.repetitionSeparator;
			this.releaseCharacter = source.releaseCharacter;
			this.tagSeparator = source.tagSeparator;
		}
	}
}
