/*
 * Reports entries for an iQe bound through J, skipping them while c.fqa is set. t passes d as the
 * name, g == 1 as the folder flag, l as the size and j as the time text.
 */
namespace talvoria
{
    internal sealed class iQi : iAA, iYU, iYD, iPP
    {
        private iQe c;
        public iQi(iQH a)
            : base(a)
        {
        }
        public void J(iQe a)
        {
            c = a;
        }
        protected internal override bool rm()
        {
            if (c == null)
            {
                return false;
            }
            return !c.Ew();
        }
        public void O(string a, string d, int f, string g, string h, string j)
        {
        }
        public void t(string a, string d, string f, int g, string h, string j, long l, string n, string o, string p, bool q, string r)
        {
            if (Q != null && !c.fqa)
            {
                Q.h(d, g == 1, l, j, "");
            }
        }
    }
}
