/*
 * Reports entries for an iQP bound through J, mapping f == 1 to the folder flag and h to the size.
 * Both callbacks are dropped while r.B is set, which iQP.L does during its probe.
 */
namespace talvoria
{
    internal sealed class iAz : iAA, iYO, iYD, iPP
    {
        private iQP r;
        public iAz(iQH a)
            : base(a)
        {
        }
        public void J(iQP a)
        {
            r = a;
        }
        /// <summary>
        /// Cr, CE and CA are muted only when r is bound and r.Ew() is false.
        /// </summary>
        protected internal override bool rm()
        {
            if (r == null)
            {
                return false;
            }
            return !r.Ew();
        }
        public void t(string a, string c, string d, int f, string g, long h, string j)
        {
            if (Q != null && !r.B)
            {
                Q.h(a, f == 1, h, "", "");
            }
        }
        public void CO(string a, string c, string d, int f)
        {
            if (Q != null && !r.B)
            {
                Q.h(a, true, 0, "", "");
            }
        }
    }
}
