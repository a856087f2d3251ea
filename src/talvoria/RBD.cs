/*
 * Splits a string into tokens on a set of delimiter characters, like a string tokenizer with
 * optional quote handling. The scan state is position, the cached newPosition and delimsChanged,
 * and n, J and o all share it. n looks ahead and caches where the next token starts, and J reuses
 * that cache unless o has swapped delimiters in between. L counts the remaining tokens without
 * moving the state. D or a constructor must set the text and delimiters before scanning, because
 * maxPosition is taken from the text then.
 */
using System;

namespace talvoria
{
    sealed class RBD : RCm
    {
        /// <summary>
        /// Index where the next scan begins. newPosition is the start found by n, or -1 when none
        /// is cached, and maxPosition is the text length taken when the text was set.
        /// </summary>
        int position;
        int newPosition, maxPosition;
        string str;
        string delimiters;
        /// <summary>
        /// retDelims makes each delimiter come back as its own one-character token. handleQuotes
        /// keeps quoted runs inside a token even when they contain delimiters.
        /// </summary>
        bool retDelims, delimsChanged, handleQuotes;
        /// <summary>
        /// Highest delimiter character, used as a quick reject: a char above it cannot be a
        /// delimiter, so IndexOf is skipped.
        /// </summary>
        Char maxDelimChar;

        public bool K()
        {
            return skipDelims;
        }
        public void L(bool value)
        {
            skipDelims = value;
        }
        /// <summary>
        /// When false, delimiters are not skipped before a token and J consumes exactly one
        /// delimiter after it, so adjacent delimiters yield empty tokens.
        /// </summary>
        bool skipDelims=true;


        internal RBD()
        {
            X();
        }

        public void X()
        {
            str="";
            position=0;
            newPosition=-1;
            delimsChanged=false;
            maxPosition=0;

            delimiters=" \t\n\r\f";
            retDelims=false;
            skipDelims=true;
            handleQuotes=false;
        }

        public void J(string text)
        {
            str=text;
        }
        public void Y(string text, int unused)
        {
            str=text;
        }
        public void v(string text, int unused, string delims)
        {
            D(text, delims);
        }
        public void M(string text, int unused, byte[] delims)
        {
            D(text, RHz.HD(delims));
        }
        public void X(string text, byte[] delims)
        {
            D(text, RHz.HD(delims));
        }
        /// <summary>
        /// Starts a fresh scan of text. retDelims is cleared, but skipDelims and handleQuotes keep
        /// their current values.
        /// </summary>
        public void D(string text, string delims)
        {
            position=0;
            newPosition=-1;
            delimsChanged=false;
            str=text;
            maxPosition=str.Length;
            delimiters=delims;
            retDelims=false;
            SetMaxDelimChar();
        }

        public string f()
        {
            return J();
        }
        public string K(string delims)
        {
            return o(delims);
        }
        public string q(byte[] delims)
        {
            return o(RHz.HD(delims));
        }
        /// <summary>
        /// For delimiters ", ;" the stored maximum is ';', whose code 59 is the highest of the
        /// three.
        /// </summary>
        void SetMaxDelimChar()
        {
            if (delimiters==null)
            {
                maxDelimChar='\0';
                return;
            }
            Char max='\0';
            for (int i=0; i<delimiters.Length; i++)
            {
                Char ch=delimiters[i];
                if (max<ch)
                    max=ch;
            }
            maxDelimChar=max;
        }

        internal RBD(string text, string delims, bool returnDelims)
        {
            position=0;
            newPosition=-1;
            delimsChanged=false;
            str=text;
            maxPosition=text.Length;
            delimiters=delims;
            retDelims=returnDelims;
            SetMaxDelimChar();
            skipDelims=true;
            handleQuotes=false;
        }


        internal RBD(string text, string delims):this(text, delims, false)
        {
            
        }

        internal RBD(string text):this(text, " \t\n\r\f", false)
        {
            
        }

        /// <summary>
        /// Skips only when skipDelims is on and retDelims is off; otherwise start comes back
        /// unchanged, so J sees the delimiter itself. A null delimiter set becomes the empty string
        /// so IndexOf can run.
        /// </summary>
        private int SkipDelimiters(int start)
        {
            if (delimiters==null)
                delimiters="";

            int index=start;
            while (skipDelims&&!retDelims&&index<maxPosition)
            {
                Char ch=str[index];
                if (ch<=maxDelimChar&&delimiters.IndexOf(ch)>=0)
                    index++;
                else
                {
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Entered with start on the opening quote. A backslash jumps over the char after it, and
        /// the result is just past the matching closing quote, or maxPosition if nothing closes it.
        /// </summary>
        int SkipQuotedString(int start)
        {
            Char quote=str[start];
            start++;
            int index=start;
            while (index<maxPosition)
            {
                Char ch=str[index];
                if (ch=='\\')
                {
                    index++;
                }
                else if (ch==quote)
                {
                    index++;
                    break;
                }
                index++;
            }
            return index;
        }

        /// <summary>
        /// Returns the index of the first delimiter outside quotes, or maxPosition.
        /// </summary>
        int ScanToken(int start)
        {
            int index = start;
            while (index < maxPosition)
            {
                Char ch = str[index];
                if (handleQuotes && (ch == '"' || ch == '\''))
                {
                    index = SkipQuotedString(index);
                    if (index >= maxPosition) break;
                    continue;
                }
                if (ch <= maxDelimChar && delimiters.IndexOf(ch) >= 0) break;
                ++index;
            }
            // With retDelims, a scan that stops at once on a delimiter returns that delimiter as a
            // one-character token instead of an empty one. J calls this only while start is below
            // maxPosition, so str[index] is in range.
            if (retDelims&&start==index)
            {
                Char ch=str[index];
                if (ch<=maxDelimChar&&delimiters.IndexOf(ch)>=0)
                    index++;
            }
            return index;
        }

        public bool n()
        {
            // Caches the start reached after skipping, so the following J need not skip again.
            newPosition=SkipDelimiters(position);
            return newPosition < maxPosition;
        }
        public string J()
        {
            // The start cached by n is valid only if o has not changed the delimiters since.
            position=(newPosition>=0&&!delimsChanged)?newPosition:SkipDelimiters(position);
            delimsChanged=false;
            newPosition=-1;

            if (position>=maxPosition)
                return "";

            int start=position;
            position=ScanToken(position);

            // Example with text "a,,b", delimiter "," and skipDelims off: successive calls return
            // "a" (position 0 to 2), then "" (2 to 3, since the scan stops at once on the second
            // comma), then "b" (3 to 5).
            if (!skipDelims)
            {
                position++;
                return RHz.Nv(str, start, position - 1);
            }
            return RHz.Nv(str, start, position);
        }
        /// <summary>
        /// Counts the tokens still to come from position without changing it. With skipDelims off,
        /// each extra delimiter in a run adds an empty token, so "a,,b" counts 3, and a delimiter
        /// run at the very end adds one more. With the defaults, " a b " counts 2.
        /// </summary>
        public int L()
        {
            if (position >= maxPosition) return 0;
            int count = 0, current=position;
            while (current < maxPosition)
            {
                int tokenEnd = ScanTokenForCount(current);
                if (tokenEnd>current||(tokenEnd==current&&!skipDelims))
                    ++count;

                current = SkipAllDelimiters(tokenEnd);
                if (!skipDelims&&current<maxPosition&&current>tokenEnd+1)
                    count += current - tokenEnd - 1;
                if (current==maxPosition&&current>tokenEnd&&!skipDelims)
                    ++count;
            }
            return count;
        }

        public void U(bool value)
        {
            handleQuotes = value;
        }

        /// <summary>
        /// Unlike SkipDelimiters, this skips delimiters whatever skipDelims and retDelims say, so L
        /// can step over whole runs.
        /// </summary>
        int SkipAllDelimiters(int start)
        {
            if (delimiters==null)
                delimiters="";

            int index = start;
            while (index < maxPosition) {
                Char ch = str[index];
                if (ch > maxDelimChar || delimiters.IndexOf(ch) < 0)
                    break;
                ++index;
            }
            return index;
        }
        /// <summary>
        /// Same scan as ScanToken, without the retDelims single-delimiter case.
        /// </summary>
        int ScanTokenForCount(int start)
        {
            int index = start;
            while (index < maxPosition)
            {
                Char ch = str[index];
                if (handleQuotes && (ch == '"' || ch == '\''))
                {
                    index = SkipQuotedString(index);
                    if (index >= maxPosition) break;
                    continue;
                }
                if (ch <= maxDelimChar && delimiters.IndexOf(ch) >= 0) break;
                index++;
            }
            return index;
        }
        /// <summary>
        /// Switches the delimiters for this token and later ones. Setting delimsChanged makes J
        /// discard any start cached by n, because that start was found with the old set.
        /// </summary>
        public string o(string delims)
        {
            delimiters=delims;
            delimsChanged=true;
            SetMaxDelimChar();
            return J();
        }
        /// <summary>
        /// The base-class hooks PP and Pd map onto n and J, so the tokenizer can be enumerated.
        /// </summary>
        public override bool PP()
        {
            return n();
        }
        public override object Pd()
        {
            return J();
        }

    }
}
