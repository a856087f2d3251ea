/*
 * Generic sink that reports entries for an ijB owner bound through D. A and tt compare the name
 * with the root text from O.iV() and skip a match. They take a trailing '/' as the folder flag and
 * cut it, and apply RHz.IM when the root text is non-empty and starts the name, before calling
 * Q.h. tr reports a folder of size 0. Concrete subclasses only choose the type arguments.
 */
using System;

namespace talvoria
{
    internal abstract class iAQ<iAj, iAY, iAH> : iAA where iAj : iYi where iAY : iYG where iAH : iYT
    {
        /// <summary>
        /// A and tt read O.iV() on every call, so D must run before those callbacks arrive.
        /// </summary>
        private ijB<iAj, iAY, iAH> O;
        public iAQ(iQH a)
            : base(a)
        {
        }
        public void D(ijB<iAj, iAY, iAH> a)
        {
            O = a;
        }
        /// <summary>
        /// An unbound owner never mutes; a bound one mutes Cr, CE and CA whenever its Ew() is
        /// false.
        /// </summary>
        protected internal override bool rm()
        {
            if (O == null)
            {
                return false;
            }
            return !O.Ew();
        }
        public void tr(string a, string c, string d, string f)
        {
            if (Q != null)
            {
                Q.h(a, true, 0, c, "");
            }
        }
        public void AC(string a, string c)
        {
        }
        /// <summary>
        /// Passes d as the size and c as the time text, unlike tt, which sends size 0 and empty
        /// time.
        /// </summary>
        public void A(string a, string c, long d, string f, string g, string h, string j, string l, bool n, bool o)
        {
            if (Q != null)
            {
                RBx p = new RBx();
                p.q(O.iV());
                if (p.v(a))
                {
                    return;
                }
                bool q = a.EndsWith("/", StringComparison.Ordinal);
                if (q)
                {
                    a = RHz.Nv(a, 0, a.Length - 1);
                }
                if ((p.n() > 0) && a.StartsWith(p.f(), StringComparison.Ordinal))
                {
                    a = RHz.IM(a, p.n());
                }
                Q.h(a, q, d, c, "");
            }
        }
        public void CH(int a, string c, string d, long f, string g, string h, string j)
        {
        }
        public void tt(string a)
        {
            if (Q != null)
            {
                RBx c = new RBx();
                c.q(O.iV());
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
