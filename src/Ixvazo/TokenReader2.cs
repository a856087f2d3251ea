/*
 * Splits a byte buffer into space-separated tokens, treating quoted strings, parenthesised lists
 * and {n}-prefixed literals followed by CRLF as single tokens. Each ReadToken call advances a
 * position within an end bound, and the constructor can trim one outer pair of parentheses from
 * that window. On malformed input ReadToken catches the exception, jumps to the end and returns an
 * empty array. The static helpers unescape and escape quoted text.
 */
namespace Ixvazo;

using System;

internal sealed class TokenReader2
{
    public const string NewLine = "\r\n";

    private const char OpenParen = '(';

    private const char CloseParen = ')';

    private const char Space = ' ';

    private const char OpenBrace = '{';

    private const char CloseBrace = '}';

    private const char Quote = '\x0022';

    private const char Backslash = '\\';

    private byte[] data;

    private int position;

    private int end;

    /// <summary>
    /// Removes at most one leading '(' and one trailing ')'; "(a b)" gives "a b" and "(" gives "".
    /// </summary>
    private static string StripParentheses(string text)
    {
        int start = 0;
        if (start < text.Length && text[start] == OpenParen)
        {
            start++;
        }

        int stop = text.Length;
        if (stop > start && text[stop - 1] == CloseParen)
        {
            stop--;
        }

        return StringHelper.SubstringRange(text, start, stop);
    }

    internal TokenReader2(byte[] buffer) : this(buffer, false)
    {
    }

    internal TokenReader2(byte[] buffer, bool stripParentheses)
    {
        this.data = buffer;
        this.end = buffer.Length;
        // Trims the outer parentheses by moving position and end rather than copying the buffer.
        if (stripParentheses && this.end > 0)
        {
            if (this.data[0] == OpenParen)
            {
                this.position++;
            }

            if (this.data[this.end - 1] == CloseParen)
            {
                this.end--;
            }
        }

        return;
    }

    internal byte[] ReadValue()
    {
        return this.ReadToken(true);
    }

    /// <summary>
    /// Reads the next token and leaves the position on the following token; a single trailing space
    /// after the token is skipped.
    /// </summary>
    internal byte[] ReadToken(bool decode)
    {
        if (!this.HasMore())
        {
            return SecurityProvider.EmptyBytes;
        }

        try
        {
            int stop;
            int start = this.position;
            byte current = this.data[this.position++];
            while (current == 32)
            {
                current = this.data[this.position++];
            }

            byte[] result;
            if (current == OpenBrace)
            {
                // For "{5}\r\nhello" the closing brace is at 2 and the length is 5, so the
                // position moves to 2 + 1 + 2 + 5 = 10 and the token is the bytes 5 to 10,
                // "hello".
                int braceEnd = this.IndexOf((byte)CloseBrace, this.position);
                int literalLength = ImapSession.ParseInt2(StringHelper.DecodeRange(this.data, start + 1, braceEnd - start - 1));
                this.position = braceEnd + 1 + "\r\n".Length + literalLength;
                stop = this.position;
                if (this.position < this.end && this.data[this.position] == 32)
                {
                    this.position++;
                }

                result = this.Slice(braceEnd + 1 + "\r\n".Length, stop);
            }
            else if (current == Quote)
            {
                ByteBuffer2 buffer = new ByteBuffer2();
                // CopyUnescaped returns the index of the closing quote, and +2 steps over it and
                // the separating space; "\"a b\" c" yields "a b" with the next read at "c".
                this.position = CopyUnescaped(this.data, this.position, buffer) + 2;
                result = buffer.ToArray();
            }
            else if (current == OpenParen)
            {
                // Counts nested parentheses and skips quoted strings and literals so that
                // parentheses inside them do not change the depth; the token keeps its outer
                // parentheses.
                int depth = 1;
                while (this.position < this.end)
                {
                    switch ((char)this.data[this.position++])
                    {
                        case Quote:
                            this.position = this.IndexOf((byte)Quote, this.position);
                            while (this.data[this.position - 1] == Backslash)
                            {
                                if (this.data[this.position - 1] == Backslash)
                                {
                                    int count = 1;
                                    while (this.data[this.position - 1 - count] == Backslash)
                                    {
                                        count++;
                                    }

                                    // An even run of backslashes escapes only itself, so the quote
                                    // found really closes the string.
                                    if (count % 2 == 0)
                                    {
                                        break;
                                    }

                                    this.position = this.IndexOf((byte)Quote, this.position + 1);
                                }
                            }

                            this.position++;
                            break;

                        case OpenBrace:
                            int closeIndex = this.IndexOf((byte)CloseBrace, this.position);
                            int length = ImapSession.ParseInt2(StringHelper.DecodeRange(this.data, this.position, closeIndex - this.position));
                            this.position = closeIndex + 1 + "\r\n".Length + length;
                            break;

                        case OpenParen:
                            depth++;
                            break;

                        case CloseParen:
                            depth--;
                            break;
                    }

                    if (depth == 0)
                    {
                        break;
                    }
                }

                stop = this.position;
                if (this.position < this.end && this.data[this.position] == 32)
                {
                    this.position++;
                }

                result = this.Slice(start, stop);
            }
            else
            {
                // A bare token runs to the next space; with no space the position is set past the
                // end, so "abc" is read whole and HasMore then returns false.
                this.position = this.IndexOf(32, this.position) + 1;
                if (this.position == 0)
                {
                    this.position = this.end + 1;
                }

                result = this.Slice(start, this.position - 1);
            }

            return result;
        }
        catch (Exception)
        {
            // Any index or parse error ends reading: the position moves to the end and an empty
            // token is returned.
            this.position = this.end;
            return SecurityProvider.EmptyBytes;
        }
    }

    /// <summary>
    /// Returns the last quoted string in the window without moving the position, skipping opening
    /// quotes preceded by a backslash; for x "a\"b" it returns the still-escaped a\"b.
    /// </summary>
    internal byte[] ReadQuotedTail()
    {
        if (!this.HasMore())
        {
            return SecurityProvider.EmptyBytes;
        }

        try
        {
            int closing = this.LastIndexOf((byte)Quote);
            int opening = this.LastIndexOf((byte)Quote, closing - 1);
            while (opening != 0 && this.data[opening - 1] == Backslash)
            {
                opening = this.LastIndexOf((byte)Quote, opening - 1);
            }

            return this.Slice(opening + 1, closing);
        }
        catch (Exception)
        {
            return SecurityProvider.EmptyBytes;
        }
    }

    /// <summary>
    /// Copies bytes until an unescaped quote. The pairs \" and \\ yield only their second byte, and
    /// any other backslash pair is copied as both bytes. Returns the index of the closing quote, or
    /// source.Length if there is none; for a\"b" it writes a"b and returns 4.
    /// </summary>
    internal static int CopyUnescaped(byte[] source, int index, ByteBuffer2 target)
    {
        while (index < source.Length)
        {
            byte current = source[index];
            if (current == Quote)
            {
                break;
            }

            if (current == Backslash && index < source.Length - 1)
            {
                index++;
                byte next = source[index];
                switch (next)
                {
                    case (byte)Quote:
                        break;

                    case (byte)Backslash:
                        break;

                    default:
                        target.AppendByte(current);
                        break;
                }

                current = next;
            }

            target.AppendByte(current);
            index++;
        }

        return index;
    }

    /// <summary>
    /// Backslash-escapes each backslash and quote and wraps the result in quotes. With skipEnds,
    /// such characters at the first or last position are dropped, so "x" with its quotes gives "x"
    /// instead of "\"x\"".
    /// </summary>
    internal static string EscapeAndQuote(string text, bool skipEnds)
    {
        TextBuffer2 builder = new TextBuffer2();
        for (int i = 0; i < text.Length; i++)
        {
            char current = text[i];
            if (current == Backslash || current == Quote)
            {
                if (skipEnds && (i == 0 || i + 1 == text.Length))
                {
                    continue;
                }

                builder.Append(Backslash);
            }

            builder.Append(current);
        }

        return "\x0022" + builder.GetText() + "\x0022";
    }

    internal bool HasMore()
    {
        return this.position < this.end;
    }

    /// <summary>
    /// Searches forward only up to end, returning -1 when the byte is absent.
    /// </summary>
    private int IndexOf(byte value, int from)
    {
        for (int i = from; i < this.end; i++)
        {
            if (this.data[i] == value)
            {
                return i;
            }
        }

        return -1;
    }

    private int LastIndexOf(byte value)
    {
        return this.LastIndexOf(value, this.end - 1);
    }

    /// <summary>
    /// Searches backward from the given index down to 0, ignoring the current position.
    /// </summary>
    private int LastIndexOf(byte value, int from)
    {
        for (int i = from; i >= 0; i--)
        {
            if (this.data[i] == value)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Copies the half-open range from inclusive to exclusive into a new array.
    /// </summary>
    private byte[] Slice(int from, int to)
    {
        byte[] result = new byte[to - from];
        SystemUtils.CopyElements(this.data, from, result, 0, to - from);
        return result;
    }
}
