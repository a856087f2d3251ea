using System;

namespace talvoria
{
    internal abstract class iAl : iAD
    {
        /// <summary>
        /// Target of the write helpers; ir reinitialises it with Mk, c(true) and D(3).
        /// </summary>
        protected internal iVe E;
        /// <summary>
        /// Source for every read and for the XPath position that J(String) sets.
        /// </summary>
        protected internal iVe fpy;
        private RBx fpx = new RBx();
        public iAl(Object aa, Object ab)
            : base(aa, ab)
        {
            E = new iVe(aa, ab);
            fpy = new iVe(aa, ab);
            c();
        }
        private void c()
        {
            ir();
            ii();
            fpx.w();
        }
        public RCi f()
        {
            return fpy.e();
        }
        public int X()
        {
            return fpy.v();
        }
        public String w()
        {
            return fpy.a();
        }
        public String n()
        {
            return fpy.U();
        }
        public String Y()
        {
            return fpy.z();
        }
        public void J(String aa)
        {
            fpy.X(aa);
        }
        public String s()
        {
            return fpy.MT();
        }
        public String J()
        {
            return fpy.MM();
        }
        public override void tC()
        {
            base.tC();
            c();
        }
        /// <summary>
        /// Keys are matched in turn with aa.w. When aa.T() holds, a recognised key returns its
        /// value; XPath without T() instead passes aa.w() to J. Unmatched keys go to base.QZ, and
        /// recognised keys that return nothing give an empty string.
        /// </summary>
        protected internal override String QZ(RHB aa)
        {
            if (aa.w("XChildCount"))
            {
                if (aa.T())
                {
                    return X() + "";
                }
            }
            else if (aa.w("XChildName"))
            {
                if (aa.T())
                {
                    int ac = aa.s();
                    // An out-of-range index falls through to the final empty return: with X()
                    // equal to 3, an index of 3 or -1 gives "".
                    if (ac >= 0 && ac < X())
                    {
                        return ((iVl)(f().s(ac))).e();
                    }
                }
            }
            else if (aa.w("XChildXText"))
            {
                if (aa.T())
                {
                    int ad = aa.s();
                    if (ad >= 0 && ad < X())
                    {
                        return ((iVl)(f().s(ad))).GG();
                    }
                }
            }
            else if (aa.w("XElement"))
            {
                if (aa.T())
                {
                    return w();
                }
            }
            else if (aa.w("XParent"))
            {
                if (aa.T())
                {
                    return n();
                }
            }
            else if (aa.w("XPath"))
            {
                if (aa.T())
                {
                    return Y();
                }
                J(aa.w());
            }
            else if (aa.w("XSubTree"))
            {
                if (aa.T())
                {
                    return s();
                }
            }
            else if (aa.w("XText"))
            {
                if (aa.T())
                {
                    return J();
                }
            }
            else
            {
                return base.QZ(aa);
            }
            return "";
        }
        /// <summary>
        /// Copies KC() into fpx and tests it with Ah against "application/json".
        /// </summary>
        protected internal bool z()
        {
            fpx.q(KC());
            return fpx.Ah("application/json");
        }
        protected internal override void Gm(RBx aa)
        {
            // ii() runs before the emptiness check, so even an empty aa reinitialises fpy.
            ii();
            if (aa.n() == 0)
            {
                return;
            }
            fpy.K(aa.f());
            fpy.MD();
            fpy.X("/json");
        }
        internal void ir()
        {
            E.Mk();
            E.c(true);
            E.D(3);
        }
        /// <summary>
        /// Names aa through jK only when it is non-empty, then writes every item of ab between Mv
        /// and Ma, passing ac with each one.
        /// </summary>
        internal void v(String aa, RBP ab, int ac)
        {
            if (aa != null && ((RHH)this).T(aa) > 0)
            {
                E.jK(aa);
            }
            E.Mv();
            for (int ad = 0; ad < ab.s(); ad++)
            {
                E.p(ab.L(ad), ac);
            }
            E.Ma();
        }
        internal void B(String aa, RBP ab, int ac)
        {
            // A null or empty name, a null list or an empty list writes nothing.
            if (aa == null || ((RHH)this).T(aa) <= 0 || ab == null || ab.s() == 0)
            {
                return;
            }
            v(aa, ab, ac);
        }
        /// <summary>
        /// The overloads differ only in the third argument to E.J: 2 here, 4 for booleans written
        /// as "true" or "false", 3 for int and long written as decimal text, and 5 for T(String)
        /// with an empty value.
        /// </summary>
        internal void Y(String aa, String ab)
        {
            E.J(aa, ab, 2);
        }
        internal void p(String aa, String ab, int ac)
        {
            // Skips the write when either the name or the value is null or empty.
            if (aa == null || ((RHH)this).T(aa) <= 0 || ab == null || ((RHH)this).T(ab) <= 0)
            {
                return;
            }
            E.J(aa, ab, ac);
        }
        internal void a(String aa, Boolean ab)
        {
            E.J(aa, ab ? "true" : "false", 4);
        }
        internal void I(String aa, int ab)
        {
            E.J(aa, ab + "", 3);
        }
        internal void T(String aa, long ab)
        {
            E.J(aa, ab + "", 3);
        }
        internal void T(String aa)
        {
            E.J(aa, "", 5);
        }
        internal void ii()
        {
            fpy.Mk();
            fpy.c(true);
            fpy.D(3);
        }
        internal void a(RBP aa)
        {
            // aa.e() runs first, and the fpy.MY() result is handed back to fpy.q in finally, even
            // if reading a child throws.
            aa.e();
            bool ab = fpy.MY();
            try
            {
                RCi ac = f();
                for (int ad = X(), ae = 0; ae < ad; ae++)
                {
                    aa.p(((iVl)(ac.s(ae))).GG());
                }
            }
            finally
            {
                fpy.q(ab);
            }
        }
        internal Boolean ic()
        {
            return ((RHH)this).q("true", J()) == 0;
        }
        internal int iE()
        {
            fpx.q(J());
            return fpx.ii();
        }
        internal long @if()
        {
            fpx.q(J());
            return fpx.ic();
        }
        internal Boolean iX()
        {
            return ((RHH)this).q("null", J()) == 0;
        }
        internal void D(String aa, String ab)
        {
            J(aa + ab);
        }
        internal void X(String aa, int ab)
        {
            K(aa, ab, "");
        }
        /// <summary>
        /// Builds an indexed path: K("/json/items", 2, "/name") sets "/json/items/[2]/name", and X
        /// passes an empty tail.
        /// </summary>
        internal void K(String aa, int ab, String ac)
        {
            J(aa + "/[" + ab + "]" + ac);
        }
        internal bool c(String aa)
        {
            return fpy.jV(aa);
        }
        internal bool g(String aa, RBx ab)
        {
            return h(aa, false, ab);
        }
        /// <summary>
        /// The path from fpy.z() is saved first and restored on both exits, so a lookup never moves
        /// the caller's position. With ab true, a value whose text is "null" counts as absent. On
        /// success the MM() text is copied into ac.
        /// </summary>
        internal bool h(String aa, Boolean ab, RBx ac)
        {
            String ad = fpy.z();
            if (!B(aa) || (ab && iX()))
            {
                fpy.X(ad);
                return false;
            }
            ac.q(fpy.MM());
            fpy.X(ad);
            return true;
        }
        internal bool B(String aa)
        {
            return fpy.jT(aa);
        }
        internal Boolean L(String aa, String ab)
        {
            return B(aa + ab);
        }
    }
}
