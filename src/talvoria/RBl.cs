/*
 * Extension helpers: p and R dispose a socket or text reader, and B lower-cases text by the given
 * culture's casing rules, rejecting a null culture with ArgumentNullException.
 */
using System;
using System.IO;

namespace talvoria
{
    static class RBl
    {
        public static void p(this System.Net.Sockets.Socket socket)
        {
            socket.Dispose();
        }

        public static void R(this TextReader reader)
        {
            reader.Dispose();
        }
        
        public static string B(this string text, System.Globalization.CultureInfo culture)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");

            return culture.TextInfo.ToLower(text);
        }
    }

}
