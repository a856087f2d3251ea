/*
 * Fixes iAQ to the iYk, iYx and iYN type arguments and adds no members.
 */
namespace talvoria
{
    internal sealed class iQN : iAQ<iYk, iYx, iYN>, iHi, iHs, iYD, iPP
    {
        public iQN(iQH a)
            : base(a)
        {
        }
    }
}
