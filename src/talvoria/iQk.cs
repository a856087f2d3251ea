/*
 * Reports entries for an iQA bound through o. b maps d == 1 to the folder flag, passes h as the
 * size and builds the time text with L.h(f).
 */
namespace talvoria
{
    internal sealed class iQk : iAA, iYH, iYD, iPP
    {
        private iQA L;
        public iQk(iQH a)
            : base(a)
        {
        }
        public void o(iQA a)
        {
            L = a;
        }
        protected internal override bool rm()
        {
            if (L == null)
            {
                return false;
            }
            return !L.Ew();
        }
        public void b(string a, string c, int d, long f, long g, long h, string j, string l, string n, int p)
        {
            if (Q != null)
            {
                Q.h(a, d == 1, h, L.h(f), "");
            }
        }
    }
}
