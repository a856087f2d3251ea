/*
 * Fixes iAQ to the ijP, ijO and iYT type arguments and adds no members.
 */
namespace talvoria
{
    internal sealed class iQm : iAQ<ijP, ijO, iYT>, iYY, iHs, iYD, iPP
    {
        public iQm(iQH a)
            : base(a)
        {
        }
    }
}
