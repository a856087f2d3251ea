/*
 * Reports entries for an iQD bound through c, and drops them while U.fqb is set.
 */
namespace talvoria
{
    internal sealed class iQT : iAA, iYj, iYD, iPP
    {
        private iQD U;
        public iQT(iQH a)
            : base(a)
        {
        }
        public void c(iQD a)
        {
            U = a;
        }
        protected internal override bool rm()
        {
            if (U == null)
            {
                return false;
            }
            return !U.Ew();
        }
        public void Cu(string a, string d, bool f, string g, int h)
        {
        }
        public void Cl(string a, int d, int f, string g, string h, bool j)
        {
        }
        public void t(string a, string d, string f, string g, int h, string j, string l, string n, long o, bool p)
        {
            if (Q != null && !U.fqb)
            {
                // The index is U.Tg().T() - 1, so a value of 5 reads "NormalizedFileName[4]". The
                // result goes to Q.h as the last argument, which the other sinks leave empty.
                string q = ((RHH)U).M("NormalizedFileName[" + (U.Tg().T() - 1) + "]");
                Q.h(d, h == 1, o, n, q);
            }
        }
        public void CC(string a, string d, string f, bool g, int h, int j)
        {
        }
    }
}
