/*
 * Splits grammar text into tokens with one character of lookahead, counting line and column for
 * error messages. Quoted strings come back without their quotes, delimiter characters come back as
 * one-character tokens, and other runs come back as words; NextToken gives null at end of file.
 * Every failed check throws with the current position.
 */
namespace talvoria {
	using System;
	using System.IO;

	internal sealed class BotsGrammarTokenizer : RBk {

		private TextReader reader = null;
		/// <summary>
		/// Starts at -1 so the first character read is column 0; a newline resets it the same way.
		/// </summary>
		private int column = -1;
		private int line = 1;
		private bool endOfFile = false;
		/// <summary>
		/// Zero means no character is waiting, so the next read goes to the reader.
		/// </summary>
		private char peekedChar = '\x00';

		public BotsGrammarTokenizer () {
		}

		public BotsGrammarTokenizer (string text) {
			reader = new StringReader(text);
			this.column = -1;
			line = 1;
			endOfFile = false;
			this.peekedChar = '\x00';
		}

		public BotsGrammarTokenizer (RCD stream) {
			reader = new StreamReader(stream);
			this.column = -1;
			line = 1;
			endOfFile = false;
			this.peekedChar = '\x00';
		}

		public void Close () {
			if (reader != null) {
				try {
					reader.Close();
				} catch (IOException) {
				}
// Clearing the reader makes a second Close do nothing.
reader = null;
			}
			return;
		}

		public string NextRequiredToken (string description) {
			string token = this.NextToken();
			this.RequireToken(token, description);
			return token;
		}

		public string NextToken () {
			try {
				if (this.IsEndOfFile()) {
					return null;
				}
				SkipWhitespace();
				if (this.IsEndOfFile()) {
					return null;
				}
				char first = ReadChar();
				if (first == '\'') {
					return ReadQuotedString();
				}
				return ReadWord(first);
			} catch (IOException ex) {
				throw new RBi((Exception)ex);
			}
		}

		public void SkipWhitespace () {
			while (!this.IsEndOfFile()) {
				char next = PeekChar();
				if (this.IsEndOfFile() || !Rim.B(next)) {
					break;
				}				ReadChar();
			}
			return;
		}

		public bool IsDelimiter (char c) {
			// Every character other than '.' and those that Rim.On or Rim.Oc accept counts as a
			// delimiter.
			if (Rim.On(c) || Rim.Oc(c) || c == '.') {
				return false;
			}
			return true;
		}

		public bool Matches (string token, string expected) {
			if (Rim.q(token)) {
				return false;
			}
			return RHz.It(token, expected);
		}

		public bool IsEndOfFile () {
			return endOfFile;
		}

		public void RequireToken (string token, string description) {
			// ThrowError always throws, so RequireToken returns only for a token that Rim.q
			// rejects.
			if (Rim.q(token)) {
				ReportPrematureEnd(description);
			}
			return;
		}

		public void Expect (string token, string expected) {
			if (Rim.q(token)) {
				ReportPrematureEnd(expected);
			}
			if (!RHz.It(token, expected)) {
				this.ReportExpected(expected, token);
			}
			return;
		}

		private string ReadQuotedString () {
			string text = "";
			while (true) {
				char c = ReadChar();
				if (this.IsEndOfFile()) {
					ReportPrematureEnd("quoted string");
				}
				// There is no escape; the first quote after the opening one ends the string.
				if (c == '\'') {
					break;
				}
				text += c.ToString();
			}
			return text;
		}

		private string ReadWord (char first) {
			string word = first.ToString() ?? "";
			if (this.IsDelimiter(first)) {
				return word;
			}
			do {
				char next = PeekChar();
				// The character that stops the word stays peeked and starts the next token.
				if (this.IsEndOfFile() || (Rim.B(next) || this.IsDelimiter(next))) {
					break;
				}
				word += next.ToString();
				ReadChar();
			} while (true);
			return word;
		}

		private char PeekChar () {
			if (this.peekedChar != 0) {
				return this.peekedChar;
			}
			int value = reader.Read();
			if (value < 0) {
				endOfFile = true;
				return '\x00';
			}
			// A newline seen while peeking is counted here. ReadChar only moves the column when it
			// hands over the peeked character, so each newline is counted once.
			if (value == 10) {
				line++;
				this.column = -1;
			}
			this.peekedChar = (char)value;
			return this.peekedChar;
		}

		private char ReadChar () {
			char peeked = this.peekedChar;
			this.peekedChar = '\x00';
			if (peeked != 0) {
				this.column++;
				return peeked;
			}
			if (endOfFile) {
				return '\x00';
			}
			int value = reader.Read();
			if (value < 0) {
				endOfFile = true;
				return '\x00';
			}
			if (value == 10) {
				line++;
				this.column = -1;
			}
			this.column++;
			return (char)value;
		}

		private void ReportExpected (string expected, string found) {
			ThrowError(((("Expected \'" + expected) + ("\' but found \'" + found)) + "\'."));
			return;
		}

		private void ReportPrematureEnd (string description) {
			ThrowError((("Premature end of file while parsing " + description) + "."));
			return;
		}

		private void ThrowError (string message) {
			message = (((message + (" Line " + line.ToString())) + ", Column ") + this.column.ToString()) + ".";
			throw Rim.OD(message);
		}

	}
}
