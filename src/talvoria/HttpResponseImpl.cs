/*
 * Splits raw response bytes into a header string and a body at the first CR LF CR LF after any
 * leading whitespace.
 */
using System;

namespace talvoria
{
    internal sealed class HttpResponseImpl
    {
        public byte[] Body;

        /// <summary>
        /// Treats space, CR, LF and tab as whitespace.
        /// </summary>
        private bool IsWhitespace(byte value)
        {
            switch (value)
            {
                case 32:
                case 13:
                case 10:
                case 9:
                    return true;
            }
            return false;
        }
        public String Header = "";

        public HttpResponseImpl(byte[] data)
        {
            // Leading whitespace is skipped so the header starts at its first visible byte.
            int start = 0;
            while (IsWhitespace(data[start]))
            {
                start++;
            }
            bool found = false;
            int end = start;
            // end stops on the CR that begins the four-byte separator.
            while (!(found))
            {
                if (data[end] == 13 && data[end + 2] == 13
                    && data[end + 1] == 10 && data[end + 3] == 10)
                {
                    found = true;
                }
                if (!(found)) { end++; }
            }
            this.Header = RHz.NI(data, start, end);
            // Example: "\r\nA: b\r\n\r\nXY" is 12 bytes, so start is 2 and end is 6. The body is
            // 12-6-4 = 2 bytes, copied from index 10.
            Body = new byte[data.Length - end - 4];
            RBH.Y(data, end + 4, Body, 0, Body.Length);
        }
    }
}
