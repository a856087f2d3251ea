/*
 * Reports entries for an iQU bound through v. C passes c as the name, f == 1 as the folder flag, h
 * as the size and g as the time text.
 */
namespace talvoria
{
    internal sealed class iQG : iAA, iYQ, iYD, iPP
    {
        private iQU P;
        public iQG(iQH a)
            : base(a)
        {
        }
        public void v(iQU a)
        {
            P = a;
        }
        /// <summary>
        /// Mutes Cr, CE and CA only when P is bound and P.Ew() is false.
        /// </summary>
        protected internal override bool rm()
        {
            if (P == null)
            {
                return false;
            }
            return !P.Ew();
        }
        public void C(string a, string c, string d, int f, string g, long h, int j, string l, string n, bool o)
        {
            if (Q != null)
            {
                Q.h(c, f == 1, h, g, "");
            }
        }
        public void y(string a, string c, string d, string f, int g, int h, string j)
        {
        }
    }
}
