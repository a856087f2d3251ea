/*
 * Fixes iAQ to iYi, iYG and iYT for the iYB interface and adds no members.
 */
namespace talvoria
{
    internal sealed class iQV : iAQ<iYi, iYG, iYT>, iYB, iHs, iYD, iPP
    {
        public iQV(iQH a)
            : base(a)
        {
        }
    }
}
