using System;

namespace talvoria
{
	/// <summary>
	/// Hides source text and allows for convenient iteration and testing without
	/// deference tracking and checking.
	/// </summary>
	internal sealed class RTT : RBk
	{
		/// <summary>
		/// Current read position in mText. mLine is only reported in error messages; nothing here
		/// advances it.
		/// </summary>
		private int mPointer; private int mLine; private string mText = "";

		/// <summary>
		/// Create an empty source string.
		/// </summary>
		public RTT()
		{
			this.mPointer = 0;
			mLine = 0;
		}

		/// <summary>
		/// Tokenize the value.
		/// </summary>
		/// <param name="s">Value to tokenize.</param>
		public RTT(string s)
		{
			mText = s;
			this.mPointer = 0;
			mLine = 0;
		}

		/// <summary>
		/// Tokenize the value.
		/// </summary>
		/// <param name="s">Value to tokenize.</param>
		/// <param name="line">Line number.</param>
		public RTT(string s, int line)
		{
			mText = s;
			this.mPointer = 0;
			mLine = line;
		}

		/// <summary>
		/// Read until a delimiter character.
		/// </summary>
		/// <returns> returns a delimiter separated token.</returns>
		public string v()
		{
			// Skips leading standard delimiters, then reads until a delimiter, a J character or
			// the end. Past the end it returns "".
			string result = "";
			if(h()) return "";

			K();
			while(true)
			{
				if(h()) break;
				char temp_char = mText[this.mPointer];
				// A character J accepts ends the token. If it is the first character, it is
				// consumed and returned alone. A run of such characters therefore comes back one
				// per call instead of stalling at the same position.
				if(J(temp_char))
				{
					if(result.Length == 0)
					{
						this.mPointer++;
						result += temp_char.ToString();
					}
					break;
				}
				// A delimiter ends the token without being consumed; the K call at the start of
				// the next read skips it.
				if(M(temp_char)) break;

				result += temp_char.ToString();

				this.mPointer++;
			}
			return result;
		}

		/// <summary>
		/// Blindly returns the next character. Does not increment the pointer.
		/// </summary>
		public char B()
		{
			if(h()) return '\0';
			return mText[this.mPointer];
		}

		/// <summary>
		/// Looks at the next token but does not change the pointer.
		/// </summary>
		/// <returns> return seperated next token.</returns>
		public string p()
		{
			// Peek: restores the pointer after reading, so a following v() returns the same token.
			int tmpPtr = this.mPointer;
			string tmpResult = v();
			this.mPointer = tmpPtr;

			return tmpResult;
		}

		/// <summary>
		/// Searches until a specific character is found.
		/// </summary>
		/// <param name="c">Character to search for.</param>
		/// <returns> return substring for the Pointer</returns>
		public string w(char c)
		{
			string result = "";
			if(h()) return "";

			while(true)
			{
				if(h()) break;
				// The terminator is consumed but left out of the result. If c never appears, the
				// rest of the text is returned and the pointer ends at the end.
				char temp_char = mText[this.mPointer++];
				if(temp_char == c) break;
				result += temp_char.ToString();
			}
			return result;
		}

		/// <summary>
		/// Skips the next "length" characters, then reads in characters while they are numbers.
		/// </summary>
		/// <param name="pLength">Length to skip.</param>
		/// <returns> return substring for the Pointer</returns>
		public string c(int pLength)
		{
			string result = "";
			if(h()) return "";

			// The skip is not bounds-checked. If it lands past the end, h() becomes true and the
			// loop returns "".
			this.mPointer += (pLength);

			while(true)
			{
				if(h()) break;
				char temp_char = mText[this.mPointer++];
				if(!Rim.Oc(temp_char))
				{
					// Step back so the first non-matching character is left for the next read.
					this.mPointer--;
					break;
				}
				result += temp_char.ToString();
			}
			return result;
		}

		/// <summary>
		/// Skips any standard delimiters at the current position.
		/// </summary>
		public void K()
		{
			while(!this.h())
			{
				if(!M(mText[this.mPointer])) break;
				this.mPointer++;
			}
		}

		/// <summary>
		/// Whether or not we are at the end of the stream.
		/// </summary>
		public bool h()
		{
			return this.mPointer >= mText.Length;
		}

		/// <summary>
		/// Whether this is a standard delimiter.
		/// </summary>
		/// <param name="c">Character to check.</param>
		/// <returns> Returns a boolean result for the Standard Delimiter</returns>
		public bool M(char c)
		{
			return Rim.B(c);
		}

		/// <summary>
		/// Whether this is a standard character.
		/// </summary>
		/// <param name="c">Character to check.</param>
		/// <returns>Returns a boolean result if the character is a Standard Character</returns>
		public bool J(char c)
		{
			// True for any character that neither Rim.On nor Rim.Oc accepts, so an empty-looking
			// or control character counts as well.
			if(Rim.On(c) || Rim.Oc(c)) return false;
			return true;
		}

		/// <summary>
		/// Matcher where you input two strings to test against one another
		/// </summary>
		/// <param name="s1">String 1 to evaluate</param>
		/// <param name="s2">String 2 to evaluate</param>
		/// <returns>Returns a boolean result from evaluating the two inputs</returns>
		public bool s(string s1, string s2)
		{
			if(Rim.q(s1)) return false;

			return RHz.It(s1, s2);
		}

		/// <summary>
		/// Tests whether the current input is a standard character
		/// </summary>
		/// <param name="pCurToken">String to test as to whether it is a standard character</param>
		/// <returns> Returns a boolean result</returns>
		public bool I(string pCurToken)
		{
			if(Rim.q(pCurToken)) return false;

			// A token longer than one character is never a single standard character.
			if(pCurToken.Length > 1) return false;

			return J(pCurToken[0]);
		}

		/// <summary>
		/// Tests whether the input is anything other than a single standard character
		/// </summary>
		/// <param name="pCurToken">String to test</param>
		/// <returns> Returns a boolean result, true if the input is not a single standard character</returns>
		public bool p(string pCurToken)
		{
			if(Rim.q(pCurToken)) return false;

			if(pCurToken.Length > 1) return true;

			return !J(pCurToken[0]);
		}

		/// <summary>
		/// Throws a premature ending exception if a string is empty.
		/// </summary>
		/// <param name="pCurToken">String to test</param>
		/// <param name="pMsg">What was being parsed</param>
		public void R(string pCurToken, string pMsg)
		{
			if(Rim.q(pCurToken)) n(pMsg);
		}

		/// <summary>
		/// Throws an exception if a string is empty or when the inputs aren't equal to one another
		/// </summary>
		/// <param name="pCurToken">String to evaluate that can't be null or empty when evaluation begins</param>
		/// <param name="pMsg">String to evaluate for equality</param>
		public void T(string pCurToken, string pMsg)
		{
			if(Rim.q(pCurToken)) n(pMsg);

			if(!RHz.It(pCurToken, pMsg)) f(pMsg, pCurToken);
		}

		/// <summary>
		/// A method to exception for expected given that entities are not matching
		/// </summary>
		/// <param name="pExpected">Expected string for evaluation</param>
		/// <param name="pGiven">Actual string for evaluation</param>
		public void f(string pExpected, string pGiven)
		{
			f("Expected '" + pExpected + "' but found '" + pGiven + "'.");
		}

		/// <summary>
		/// General method to throw an exeption for premature endings of strings
		/// </summary>
		/// <param name="pExpected">String that was encountered with premature ending.  Used as the Message for the Exception.</param>
		public void n(string pExpected)
		{
			f("Premature end of line/file while parsing " + pExpected);
		}

		/// <summary>
		/// Method to throw edi exception
		/// </summary>
		/// <param name="pMsg">Message for the exception</param>
		public void f(string pMsg)
		{
			// The column is the zero-based pointer at the time of the throw, which may already be
			// past the offending character.
			throw Rim.OD(pMsg + " Line " + mLine + ", Column " + this.mPointer + ".");
		}
	}
}
