/*
 * Fixes iAQ to iYi, iYG and iYT for the iYA interface and adds no members.
 */
namespace talvoria
{
    internal sealed class iQR : iAQ<iYi, iYG, iYT>, iYA, iHs, iYD, iPP
    {
        public iQR(iQH a)
            : base(a)
        {
        }
    }
}
