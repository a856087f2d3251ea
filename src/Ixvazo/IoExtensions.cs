using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace Ixvazo;

/// <summary>
/// Extension methods wrapping difficult-to-refactor calls
/// </summary>
internal static class IoExtensions
    {
        public static void DisposeSocket(this Socket socket)
        {
            socket.Dispose();
        }
        public static void DisposeReader(this TextReader reader)
        {
            reader.Dispose();
        }
    /// <summary>
    /// String.ToLower() can depend on unexpected locales; this method
    /// converts with the given culture.
    /// </summary>
    /// <param name="text">the string to be case converted</param>
    /// <param name="culture">
    /// the locale to be used when performing case conversion
    /// </param>
    /// <returns>the case converted string</returns>
    public static string ToLowerCulture(this string text, CultureInfo culture)
    {
        // Throws at once instead of falling back to the current culture.
        if (culture == null)
        {
            throw new ArgumentNullException("culture");
        }
        return culture.TextInfo.ToLower(text);
    }
    }
