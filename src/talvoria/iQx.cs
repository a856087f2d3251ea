/*
 * Fixes iAQ to iYi, iYG and iYT for the iYC interface and adds no members.
 */
namespace talvoria
{
    internal sealed class iQx : iAQ<iYi, iYG, iYT>, iYC, iHs, iYD, iPP
    {
        public iQx(iQH a)
            : base(a)
        {
        }
    }
}
