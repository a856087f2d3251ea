/*
 * Shared characters, bytes and strings for line and header handling, plus a few runtime facts;
 * TextCodec inherits from this class so its code uses these names unqualified.
 */
using System;

namespace Ixvazo
{
    internal class Constants
    {
        public static byte[]    EmptyBytes              = new byte[0];
        public static char[]    EmptyChars              = new char[0];
        public static string    EmptyString             = "";
        public const  char      CarriageReturn          = '\r';
        public const  char      LineFeed                = '\n';
        public const  char      Space                   = ' ';
        public const  char      Tab                     = '\t';
        public const  char      Colon                   = ':';
        public const  byte      CarriageReturnByte      = 13;
        public const  byte      LineFeedByte            = 10;
        public const  byte      SpaceByte               = 32;
        public const  byte      TabByte                 = 9;
        public const  byte      ColonByte               = 58;
        public static string    CarriageReturnString    = "\r";
        public static string    LineFeedString          = "\n";
        public static string    ColonString             = ":";
        /// <summary>
        /// Static initializers run in textual order, so CrLf must stay below the two strings it
        /// joins; placed above them, it would be built from nulls and end up empty.
        /// </summary>
        public static string    CrLf                    = Constants.CarriageReturnString + Constants.LineFeedString;
        public static byte[]    CarriageReturnBytes     = new byte[] { 13 };
        public static byte[]    LineFeedBytes           = new byte[] { 10 };
        public static byte[]    SpaceBytes              = new byte[] { 32 };
        public static byte[]    TabBytes                = new byte[] { 9  };
        public static byte[]    CrLfBytes               = new byte[] { 13, 10 };
        /// <summary>
        /// Two CRLF pairs in a row.
        /// </summary>
        public static byte[]    HeaderEndBytes          = new byte[] { 13, 10, 13, 10 };
        public static string    Backslash               = "\\";
        /// <summary>
        /// Platform-dependent, unlike the fixed CrLf: CRLF on Windows, LF elsewhere.
        /// </summary>
        public static string    LineSeparator           = Constants.GetNewLine();
        /// <summary>
        /// Encoded with the default encoding; relies on LineSeparator being initialized first.
        /// </summary>
        public static byte[]    LineSeparatorBytes      = TextCodec.GetBytes15(Constants.LineSeparator);
        
        public static string GetNewLine() {
            return Environment.NewLine;
        }

        public static string GetRuntimeName() {
            // A fixed label, not read from the running runtime.
            return ".NET CORE CLR";
        }

        public static int GetOsMajorVersion() {
            return Environment.OSVersion.Version.Major;
        }
    }
}
