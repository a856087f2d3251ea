/*
 * Static helpers over TextCodec; a null or empty charset falls back to the default encoding for
 * bytes and to US-ASCII for strings.
 */
using System;

namespace Ixvazo
{
    internal sealed class StringEncoding
    {
        public static byte[] GetBytes(String text)
        {
            return TextCodec.GetBytes14(text, null);
        }

        public static byte[] GetBytesWithCharset(String text, String charset)
        {
            return TextCodec.GetBytes14(text, charset);
        }

        public static String GetString(byte[] data, String charset)
        {
            return TextCodec.DecodeBytes(data, charset);
        }
    }
}
