/*
 * Defines two integer constants, T as 0 and M as 1, and holds no state.
 */
namespace talvoria
{
    internal sealed class iVx
    {
        internal const int T = 0x0;     // 0
        internal const int M = 0x1;     // 1

        public iVx()
        {
        }
    }
}
