/*
 * Holds 26 integer constants, each named by a distinct single letter, with values 0 through 25 in
 * declaration order and no gaps or repeats. Apart from them the class has only an empty
 * constructor.
 */
namespace talvoria
{
    internal sealed class RjU
    {
        internal const int B = 0;
        internal const int J = 1;
        internal const int h = 2;
        internal const int T = 3;
        internal const int l = 4;
        internal const int i = 5;
        internal const int X = 6;
        internal const int N = 7;
        internal const int K = 8;
        internal const int C = 9;
        internal const int q = 10;
        internal const int s = 11;
        internal const int d = 12;
        internal const int v = 13;
        internal const int f = 14;
        internal const int p = 15;
        internal const int m = 16;
        internal const int o = 17;
        internal const int R = 18;
        internal const int E = 19;
        internal const int a = 20;
        internal const int W = 21;
        internal const int G = 22;
        internal const int y = 23;
        internal const int u = 24;
        internal const int Z = 25;
        /// <summary>
        /// Nothing needs initialising, since every member is a constant.
        /// </summary>
        public RjU()
        {
        }
    }
}
