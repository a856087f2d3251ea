/*
 * Reports entries for an iQY bound through L. P passes c as the name, g == 1 as the folder flag, n
 * as the size and l as the time text; Cm drops its call.
 */
namespace talvoria
{
    internal sealed class iQf : iAA, iYz, iYD, iPP
    {
        private iQY h;
        public iQf(iQH a)
            : base(a)
        {
        }
        public void L(iQY a)
        {
            h = a;
        }
        protected internal override bool rm()
        {
            if (h == null)
            {
                return false;
            }
            return !h.Ew();
        }
        public void Cm(string a, string c, string d, int f, string g, string j)
        {
        }
        public void P(string a, string c, string d, string f, int g, string j, string l, long n, string o, bool p)
        {
            if (Q != null)
            {
                Q.h(c, g == 1, n, l, "");
            }
        }
    }
}
