/*
 * Tokenizer over a byte buffer that returns one item per call, from position up to end. Items are
 * space-separated atoms, quoted strings with backslash escapes, parenthesised lists kept whole,
 * and literals written as {n} followed by CRLF and n bytes. The constructor can strip one outer
 * pair of parentheses by moving position and end, and p reports whether anything remains. Static
 * helpers unescape (X) and quote (U) text in the same backslash syntax, and B() extracts the last
 * quoted string in the buffer.
 */
namespace talvoria
{
    using System;

    internal sealed class iVk
    {
        /// <summary>
        /// Line break that follows a {n} literal header; its length is skipped before the literal
        /// bytes start.
        /// </summary>
        public const String P = "\r\n";
        private const char OpenParen = '(';
        private const char CloseParen = ')';
        private const char Space = ' ';
        private const char OpenBrace = '{';
        private const char CloseBrace = '}';
        private const char Quote = '"';
        private const char Backslash = '\\';
        /// <summary>
        /// Input bytes; position is the next byte to read and end is the exclusive limit.
        /// </summary>
        private byte[] buffer;
        private int position;
        private int end;

        /// <summary>
        /// Drops one leading '(' and one trailing ')': "(a b)" gives "a b" and "a)" gives "a".
        /// </summary>
        private static String Unwrap(String text)
        {
            int start = 0;
            if ((start < text.Length) && text[start] == OpenParen)
            {
                ++start;
            }
            int stop = text.Length;
            if ((stop > start) && (text[stop - 1] == CloseParen))
            {
                --stop;
            }
            return RHz.Nv(text, start, stop);
        }

        internal iVk(byte[] data) : this(data, false)
        {
        }

        /// <summary>
        /// With stripParens, a leading '(' advances position and a trailing ')' lowers end, so "(a
        /// b)" is read as "a b".
        /// </summary>
        internal iVk(byte[] data, bool stripParens)
        {
            this.buffer = data;
            this.end = data.Length;
            if (stripParens && (this.end > 0))
            {
                if (this.buffer[0] == OpenParen)
                {
                    ++this.position;
                }
                if (this.buffer[this.end - 1] == CloseParen)
                {
                    --this.end;
                }
            }
        }

        internal byte[] v()
        {
            return this.B(true);
        }

        /// <summary>
        /// Returns RHH.kzw when nothing is left. If parsing throws, it also returns RHH.kzw and
        /// moves position to end, so later calls stop as well.
        /// </summary>
        internal byte[] B(bool raw)
        {
            if (!this.p())
            {
                return RHH.kzw;
            }
            try
            {
                int itemEnd;
                int start = this.position;
                byte current = this.buffer[this.position++];
                // Leading spaces are skipped before the first byte decides what kind of item
                // follows.
                while (current == Space)
                {
                    current = this.buffer[this.position++];
                }
                byte[] result;
                if (current == OpenBrace)
                {
                    // For a literal, the count between the braces is parsed with iVm.Tv and the n
                    // bytes after the CRLF are returned. For "{3}\r\nabc def", the brace is at 2,
                    // position becomes 2+1+2+3 = 8, bytes 5 to 8 give "abc" and the following
                    // space is skipped.
                    int braceEnd = this.IndexOf((byte)CloseBrace, this.position);
                    int literalLength = iVm.Tv(RHz.NL(this.buffer, start + 1, braceEnd - start - 1));
                    this.position = (braceEnd + 0x1) + P.Length + literalLength;
                    itemEnd = this.position;
                    if (this.position < this.end && this.buffer[this.position] == Space)
                    {
                        ++this.position;
                    }
                    result = this.Copy((braceEnd + 0x1) + P.Length, itemEnd);
                }
                else if (current == Quote)
                {
                    RBV unescaped = new RBV();
                    // X stops at the closing quote; the +2 skips that quote and the space after
                    // it, and the unescaped bytes are returned.
                    this.position = iVk.X(this.buffer, this.position, unescaped) + 2;
                    result = unescaped.h();
                }
                else if (current == OpenParen)
                {
                    // A list is copied whole, brackets included, by tracking depth. Quoted strings
                    // and literals inside are skipped so their brackets don't count. "(a (b)) c"
                    // yields "(a (b))" and leaves position at "c".
                    int depth = 0x1;
                    while (this.position < this.end)
                    {
                        switch ((char)this.buffer[this.position++])
                        {
                            case Quote:
                                this.position = this.IndexOf((byte)Quote, this.position);
                                // A quote after an odd number of backslashes is escaped, so the
                                // search moves on. After an even number, the backslashes escape
                                // each other and the quote ends the string.
                                while (this.buffer[this.position - 0x1] == Backslash)
                                {
                                    if (this.buffer[this.position - 0x1] == Backslash)
                                    {
                                        int backslashes = 0x1;
                                        while (this.buffer[this.position - 0x1 - backslashes] == Backslash)
                                        {
                                            ++backslashes;
                                        }
                                        if ((backslashes % 0x2) == 0x0)
                                        {
                                            break;
                                        }
                                        this.position = this.IndexOf((byte)Quote, this.position + 0x1);
                                    }
                                }
                                ++this.position;
                                break;
                            case OpenBrace:
                                int closing = this.IndexOf((byte)CloseBrace, this.position);
                                int length = iVm.Tv(RHz.NL(this.buffer, this.position, closing - this.position));
                                this.position = (closing + 0x1) + P.Length + length;
                                break;
                            case OpenParen:
                                ++depth;
                                break;
                            case CloseParen:
                                --depth;
                                break;
                        }
                        if (depth == 0x0)
                        {
                            break;
                        }
                    }
                    itemEnd = this.position;
                    if (this.position < this.end && this.buffer[this.position] == Space)
                    {
                        ++this.position;
                    }
                    result = this.Copy(start, itemEnd);
                }
                else
                {
                    // An atom runs to the next space. With no space, IndexOf gives -1, position
                    // becomes end + 1 and the copy runs to end. "abc def" gives "abc" with
                    // position 4.
                    this.position = this.IndexOf((byte)Space, this.position) + 0x1;
                    if (this.position == 0x0)
                    {
                        this.position = this.end + 0x1;
                    }
                    result = this.Copy(start, this.position - 0x1);
                }
                return result;
            }
            catch (Exception)
            {
                this.position = this.end;
                return RHH.kzw;
            }
        }

        /// <summary>
        /// Returns the bytes of the last quoted string, still escaped, passing over any quote that
        /// has a backslash before it. For a "b" "cd" the result is cd. A buffer with too few quotes
        /// gives RHH.kzw.
        /// </summary>
        internal byte[] B()
        {
            if (!this.p())
            {
                return RHH.kzw;
            }
            try
            {
                int lastQuote = this.LastIndexOf((byte)Quote);
                int openQuote = this.LastIndexOf((byte)Quote, lastQuote - 0x1);
                while (this.buffer[openQuote - 0x1] == Backslash)
                {
                    openQuote = this.LastIndexOf((byte)Quote, openQuote - 0x1);
                }
                return this.Copy(openQuote + 0x1, lastQuote);
            }
            catch (Exception)
            {
                return RHH.kzw;
            }
        }

        /// <summary>
        /// Copies bytes up to the first unescaped quote and returns that quote's index, or
        /// data.Length if there is none. A backslash before a quote or a backslash emits only the
        /// escaped byte; before anything else, both bytes are kept. The bytes a, backslash, quote,
        /// b, quote produce a, quote, b and return 4.
        /// </summary>
        internal static int X(byte[] data, int index, RBV output)
        {
            while (index < data.Length)
            {
                byte current = data[index];
                if (current == Quote)
                {
                    break;
                }
                if ((current == Backslash) && (index < data.Length - 0x1))
                {
                    ++index;
                    byte next = data[index];
                    switch (next)
                    {
                        case (byte)Quote:
                        case (byte)Backslash:
                            break;
                        default:
                            output.p(current);
                            break;
                    }
                    current = next;
                }
                output.p(current);
                ++index;
            }
            return index;
        }

        /// <summary>
        /// Wraps text in quotes, putting a backslash before each quote and backslash. With
        /// skipEnds, such a character in the first or last position is dropped instead, so text
        /// already wrapped in quotes is not quoted twice. Without skipEnds, a, quote, b gives
        /// quote, a, backslash, quote, b, quote.
        /// </summary>
        internal static String U(String text, bool skipEnds)
        {
            RCU builder = new RCU();
            for (int i = 0; i < text.Length; ++i)
            {
                char ch = text[i];
                if (ch == Backslash || ch == Quote)
                {
                    if (skipEnds && (i == 0 || i + 1 == text.Length))
                    {
                        continue;
                    }
                    builder.bO(Backslash);
                }
                builder.bO(ch);
            }
            return Quote + builder.p() + Quote;
        }

        internal bool p()
        {
            return this.position < this.end;
        }

        /// <summary>
        /// Searches only below end, so a byte cut off by stripParens is never matched; -1 means not
        /// found.
        /// </summary>
        private int IndexOf(byte value, int from)
        {
            for (int i = from; i < this.end; ++i)
            {
                if (this.buffer[i] == value)
                {
                    return i;
                }
            }
            return -0x1;
        }

        /// <summary>
        /// Ignores position and searches back from end - 1, so B() can see bytes already consumed
        /// by B(bool).
        /// </summary>
        private int LastIndexOf(byte value)
        {
            return this.LastIndexOf(value, this.end - 0x1);
        }

        private int LastIndexOf(byte value, int from)
        {
            for (int i = from; i >= 0; i--)
            {
                if (this.buffer[i] == value)
                {
                    return i;
                }
            }
            return -0x1;
        }

        /// <summary>
        /// to is exclusive: Copy(5, 8) returns three bytes.
        /// </summary>
        private byte[] Copy(int from, int to)
        {
            byte[] result = new byte[to - from];
            RBH.Y(this.buffer, from, result, 0, to - from);
            return result;
        }
    }
}
