using System;

namespace talvoria
{
    internal sealed class iAC : iAA, iYP, iYD, iPP
    {
        private iQw y;
        internal static Byte[] IV;
        public iAC(iQH a)
            : base(a)
        {
        }
        public void I(iQw a)
        {
            y = a;
        }
        /// <summary>
        /// An unbound sink never mutes; once bound, Cr, CE and CA are muted whenever y.Ew() is
        /// false.
        /// </summary>
        protected internal override bool rm()
        {
            if (y == null)
            {
                return false;
            }
            return !y.Ew();
        }
        public void C(string a, string c, int d, string f, long g, string h, string j, string l, string n, bool o, bool p, int q)
        {
            if (Q != null && !y.L)
            {
                RBx r = new RBx();
                r.q(y.Su());
                if (r.v(a))
                {
                    return;
                }
                // A trailing '/' is the only folder sign here, and it is cut before Q sees the
                // name.
                bool u = a.EndsWith("/", StringComparison.Ordinal);
                if (u)
                {
                    a = RHz.Nv(a, 0, a.Length - 1);
                }
                if ((r.n() > 0) && a.StartsWith(r.f(), StringComparison.Ordinal))
                {
                    a = RHz.IM(a, r.n());
                }
                // Passes g as the size and l as the time text; CO sends size 0 and empty time text
                // instead.
                Q.h(a, u, g, l, "");
            }
        }
        public void i(string a, int c, int d)
        {
        }
        /// <summary>
        /// Always reported as a folder of size 0, with c as the time text.
        /// </summary>
        public void G(string a, string c, string d, bool f, int g)
        {
            if (Q != null)
            {
                Q.h(a, true, 0, c, "");
            }
        }
        public void V(string a, string c, string d, string f, string g)
        {
        }
        public void CO(string a)
        {
            if (Q != null && !y.L)
            {
                RBx c = new RBx();
                c.q(y.Su());
                if (c.v(a))
                {
                    return;
                }
                bool d = a.EndsWith("/", StringComparison.Ordinal);
                if (d)
                {
                    a = RHz.Nv(a, 0, a.Length - 1);
                }
                if ((c.n() > 0) && a.StartsWith(c.f(), StringComparison.Ordinal))
                {
                    a = RHz.IM(a, c.n());
                }
                Q.h(a, d, 0, "", "");
            }
        }
    }
}
