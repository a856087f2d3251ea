/*
 * Supplies shared constants for line endings, separators and empty arrays, plus fixed platform tag
 * and version values. Static fields initialize in textual order, so NewLineString must stay below
 * CarriageReturnString and LineFeedString, and NewLineBytes must stay below NewLineText.
 */
namespace Ixvazo
{
    using System;

    internal class PlatformInfo
    {
        public static byte[] EmptyBytes = new byte[0];
        public static char[] EmptyChars = new char[0];
        public const string EmptyString = "";
        public const char CarriageReturnChar = '\r';
        public const char LineFeedChar = '\n';
        public const char SpaceChar = ' ';
        public const char TabChar = '\t';
        public const char ColonChar = ':';
        public const byte CarriageReturnByte = 13;
        public const byte LineFeedByte = 10;
        public const byte SpaceByte = 0x20;
        public const byte TabByte = 9;
        public const byte ColonByte = 0x3a;
        public static string CarriageReturnString = "\r";
        public static string LineFeedString = "\n";
        public static string ColonString = ":";
        /// <summary>
        /// Always CR LF, whatever the running system uses; NewLineText holds the system line
        /// ending.
        /// </summary>
        public static string NewLineString = (CarriageReturnString + LineFeedString);
        public static byte[] CarriageReturnBytes = new byte[] { 13 };
        public static byte[] LineFeedBytes = new byte[] { 10 };
        public static byte[] SpaceBytes = new byte[] { 0x20 };
        public static byte[] TabBytes = new byte[] { 9 };
        public static byte[] CrLfBytes = new byte[] { 13, 10 };
        public static byte[] DoubleCrLfBytes = new byte[] { 13, 10, 13, 10 };
        public const string BackslashString = @"\";
        public static string NewLineText = GetNewLine();
        /// <summary>
        /// Bytes of the system line ending, encoded by StringHelper.GetBytes.
        /// </summary>
        public static byte[] NewLineBytes = StringHelper.GetBytes(NewLineText);
        public static string PlatformName = GetPlatformTag();

        public static int GetVersion() => 
            6;

        public static string GetPlatformTag() => 
            "DN5";

        public static string GetNewLine() => 
            Environment.NewLine;

        public static string GetFrameworkName() => 
            ".NET Standard";
    }
}
