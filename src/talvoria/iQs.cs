/*
 * Reports entries for an iQO bound through s, skipping them while S.W is set. rW reports c as a
 * folder of size 0.
 */
namespace talvoria
{
    internal sealed class iQs : iAA, iYe, iYD, iPP
    {
        private iQO S;
        public iQs(iQH a)
            : base(a)
        {
        }
        public void s(iQO a)
        {
            S = a;
        }
        protected internal override bool rm()
        {
            if (S == null)
            {
                return false;
            }
            return !S.Ew();
        }
        public void Fu(string a, string c, string d, string f, string g, long h)
        {
        }
        public void rW(string a, string c, string d, long f)
        {
            if (Q != null && !S.W)
            {
                Q.h(c, true, 0, "", "");
            }
        }
        public void m(string a, string c, string d, long f, string g, long h, long j, string l, string n)
        {
            if (Q != null && !S.W)
            {
                RBx o = new RBx();
                o.q(S.@if());
                if (o.v(c))
                {
                    return;
                }
                // Only the "folder" kind sets the flag and has a trailing '/' cut; other names
                // keep theirs. The time text comes from S.p(h), so an h of 0 gives the cleared
                // buffer's text.
                bool p = l.Equals("folder");
                if (p && c.EndsWith("/", System.StringComparison.Ordinal))
                {
                    c = RHz.Nv(c, 0, c.Length - 1);
                }
                // The root text from S.@if() goes through RHz.IM only when it is non-empty and
                // starts c.
                if ((o.n() > 0) && c.StartsWith(o.f(), System.StringComparison.Ordinal))
                {
                    c = RHz.IM(c, o.n());
                }
                Q.h(c, p, f, S.p(h), "");
            }
        }
        public void rA(string a, string c, string d, string f)
        {
        }
        public void AE(int a, string c, long d, long f, string g)
        {
        }
    }
}
