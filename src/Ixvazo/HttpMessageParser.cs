/*
 * Splits a raw HTTP message into a header string and a body byte array. Leading whitespace is
 * skipped, the first CR LF CR LF ends the headers, and the bytes after it become Body.
 */
namespace Ixvazo
{
    internal sealed class HttpMessageParser
    {
        /// <summary>
        /// Treats tab, LF, CR and space as whitespace.
        /// </summary>
        private bool IsWhitespace(byte b)
        {
            switch (b)
            {
                default:
                    return b == 9;
                case 10:
                case 13:
                case 32:
                    break;
            }
            return true;
        }

        public string Headers = "";

        public byte[] Body;

        public HttpMessageParser(byte[] b)
        {
            int i = 0;
            while (i < b.Length && this.IsWhitespace(b[i]))
            {
                i++;
            }

            bool foundSeparator = false;
            int num = i;
            // Stops with num at the separator's first CR. The num + 3 < b.Length test keeps all
            // four indexed bytes in range.
            while (!foundSeparator && num + 3 < b.Length)
            {
                if (b[num] == 13 && b[num + 2] == 13 && b[num + 1] == 10 && b[num + 3] == 10)
                {
                    foundSeparator = true;
                }

                if (!foundSeparator)
                {
                    num++;
                }
            }

            if (!foundSeparator)
            {
                num = b.Length;
            }

            this.Headers = StringHelper.GetUtf8String(b, i, num);
            if (foundSeparator)
            {
                // For the 6 bytes A CR LF CR LF B, num is 1, so Body gets 6 - 1 - 4 = 1 byte, B,
                // copied from index 5.
                this.Body = new byte[b.Length - num - 4];
                SystemUtils.CopyElements(b, num + 4, this.Body, 0, this.Body.Length);
            }
            else
            {
                this.Body = new byte[0];
            }
        }
    }
}
