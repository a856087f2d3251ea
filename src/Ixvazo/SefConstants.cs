/*
 * Gathers named character and integer constants in one place; the class has only an empty
 * constructor and const fields. Several names share a value: CharPeriod and CharDot are both '.',
 * CharDollar and CharCurrency '$', CharDash and CharMinus '-', and CharAmpersand and
 * CharAmpersandAlt '&'.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    internal sealed class SefConstants
    {
        public SefConstants()
        {
        }
        public const char NullChar = '\0';
        public const char CharM = 'M';
        public const char CharO = 'O';
        public const char CharC = 'C';
        public const char CharX = 'X';
        public const char CharBang = '!';
        public const char CharPeriod = '.';
        public const char CharDollar = '$';
        public const char CharDash = '-';
        public const char CharAmpersand = '&';
        public const char CharDot = '.';
        public const char CharHash = '#';
        public const char CharAt = '@';
        public const char CharCurrency = '$';
        public const char CharMinus = '-';
        public const char CharAmpersandAlt = '&';
        public const char CharPlus = '+';
        public const int ModeA = 1;
        public const int ModeB = 2;
        public const int ModeC = 3;
        public const int ModeD = 4;
        public const int ModeE = 5;
        public const int ModeF = 6;
        public const int ModeG = 7;
        /// <summary>
        /// The state groups overlap numerically: NoneState, InitialState and StartState are all 0,
        /// and ActiveState, ReadyState and EndState are all 1, so a value alone does not show which
        /// group it came from.
        /// </summary>
        public const int NoneState = 0;
        public const int ActiveState = 1;
        public const int InitialState = 0;
        public const int ReadyState = 1;
        public const int DoneState = 2;
        public const int ErrorState = 3;
        public const int InvalidState = -2;
        /// <summary>
        /// Equal to int.MaxValue, 2^31 - 1.
        /// </summary>
        public const int NoLimit = 2147483647;
        public const int StartState = 0;
        public const int EndState = 1;
    }
}
