/*
 * Fixes iAQ to the iYi, iYG and iYT type arguments and adds no members.
 */
namespace talvoria
{
    internal sealed class iAB : iAQ<iYi, iYG, iYT>, iYw, iHs, iYD, iPP
    {
        public iAB(iQH a)
            : base(a)
        {
        }
    }
}
