namespace talvoria
{
    internal sealed class iQe : iAP
    {
        private iQH W;
        public bool fqa;
        /// <summary>
        /// G holds the id for the path at the same index in y, and every method here changes the
        /// two lists together.
        /// </summary>
        private RBP G = new RBP();
        private RBP y = new RBP();
        public iQe(object aa, object ab)
            : base(aa, ab)
        {
            fqa = false;
        }
        private void f()
        {
            // f() reseeds the lists with "/" paired with "d:0", which is where q's walk up the
            // parents stops.
            y.e();
            G.e();
            y.p("/");
            G.p("d:0");
        }
        private void T(string aa, string ab)
        {
            if (y.J(aa) < 0)
            {
                y.p(aa);
                G.p(ab);
            }
        }
        /// <summary>
        /// With ab true, every path for which RBx.Af(aa) holds is dropped. After a removal ad steps
        /// back, so the entry that moved into that slot is still tested.
        /// </summary>
        private void J(string aa, bool ab)
        {
            if (ab)
            {
                RBx ac = new RBx();
                for (int ad = 0; ad < y.s(); ad++)
                {
                    ac.q(y.L(ad));
                    if (ac.Af(aa))
                    {
                        y.f(ad);
                        G.f(ad);
                        ad--;
                    }
                }
            }
            else
            {
                int ae = y.J(aa);
                if (ae > -1)
                {
                    y.f(ae);
                    G.f(ae);
                }
            }
        }
        private void M(string aa, RBx ab)
        {
            // An empty path looks up "/"; a miss leaves ab untouched.
            if (((RHH)this).T(aa) == 0)
            {
                aa = "/";
            }
            int ac = y.J(aa);
            if (ac > -1)
            {
                ab.q(G.L(ac));
            }
        }
        private void q(string aa, RBx ab, bool ac)
        {
            // ac forces a reseed; an empty cache is also reseeded.
            if (ac || y.s() == 0)
            {
                f();
            }
            M(aa, ab);
            if (ab.n() == 0)
            {
                RBx ad = new RBx();
                RBx ae = new RBx();
                RBx af = new RBx();
                iAD.D(aa, ad, ae, false);
                q(ad.f(), ab, false);
                // Only a resolved parent is listed, and the children cached along the way stay
                // cached even when the target is missing.
                if (ab.n() > 0)
                {
                    bool ag = false;
                    do
                    {
                        yB(ab.f());
                        for (int ah = 0; ah < X().T(); ah++)
                        {
                            iAU ai = (iAU)(X().s(ah));
                            af.q(ad.f());
                            af.w('/');
                            af.f(ai.L());
                            // Each child is cached as the parent text, '/' and its L() name; for
                            // example, "p" and "x" give "p/x".
                            T(af.f(), ai.J());
                            if (af.v(aa))
                            {
                                ab.q(ai.J());
                                ag = true;
                                break;
                            }
                        }
                    }
                    while (!ag && ((RHH)this).T(Y()) > 0);
                    // A match on an early page leaves the marker set; it is cleared so the next
                    // listing of another folder starts at its first page.
                    g("");
                    // No match on any page clears ab and throws RBi 604 naming the path.
                    if (!ag)
                    {
                        ab.w();
                        RBx ak = new RBx();
                        ak.q("File not found: ");
                        ak.f(aa);
                        throw new RBi(604, ak.f());
                    }
                }
            }
        }
        public void f(string aa)
        {
            RBx ab = new RBx();
            q(aa, ab, false);
            if (ab.n() > 0)
            {
                yL(ab.f());
                // Removes only this exact path; c passes true to J and drops every cached path
                // that J's Af test matches.
                J(aa, false);
            }
        }
        public void B(string aa)
        {
            RBx ab = new RBx();
            q(aa, ab, false);
            if (ab.n() > 0)
            {
                ya(ab.f());
            }
        }
        public bool o(string aa)
        {
            RBx ab = new RBx();
            try
            {
                q(aa, ab, false);
            }
            catch (RBi ac)
            {
                // A lookup failure is swallowed only when dv() is non-empty and jE(dv()) is "404"
                // or "200"; anything else is rethrown.
                if ((((RHH)this).T(dv()) == 0) || ((K(jE(dv()), "404") != 0) && (K(jE(dv()), "200") != 0)))
                {
                    throw ac;
                }
            }
            return ab.n() > 0;
        }
        public void I(string aa)
        {
            RBx ab = new RBx();
            try
            {
                // fqa mutes iQi during the resolve listings. The yB loop after it runs unmuted,
                // and its entries are what the sink reports.
                fqa = true;
                q(aa, ab, false);
            }
            finally
            {
                fqa = false;
            }
            if (ab.n() > 0)
            {
                do
                {
                    yB(ab.f());
                }
                while (((RHH)this).T(Y()) > 0);
            }
        }
        public void Y(string aa, string ab)
        {
            RBx ac = new RBx();
            q(aa, ac, false);
            if (ac.n() > 0)
            {
                string ad;
                iAU ae = new iAU();
                RBx af = new RBx();
                // B(ab, id) returns text that w reads into ae, whose J() is cached under aa, '/'
                // and ae.L().
                ad = B(ab, ac.f());
                w(ad, ae);
                af.q(aa);
                af.w('/');
                af.f(ae.L());
                T(af.f(), ae.J());
            }
        }
        public void c(string aa)
        {
            RBx ab = new RBx();
            q(aa, ab, false);
            if (ab.n() > 0)
            {
                yL(ab.f());
                J(aa, true);
            }
        }
        public void L(string aa, string ab)
        {
            RBx ac = new RBx();
            q(aa, ac, false);
            if (ac.n() > 0)
            {
                iAU ad = new iAU();
                RBx ae = new RBx();
                RBx af = new RBx();
                w(ac.f(), ad);
                // After w fills ad and M(ab) is applied, X() is made to hold only ad before Uy.
                // The old path's cached subtree is then dropped, and the new entry is cached under
                // the parent part.
                ad.M(ab);
                X().Clear();
                X().Add(ad);
                Uy(ad.J());
                J(aa, true);
                iAD.D(aa, ae, af, false);
                ae.w('/');
                ae.f(ad.L());
                T(ae.f(), ad.J());
            }
        }
        public void s(string aa, string ab)
        {
            RBx ac = new RBx();
            q(aa, ac, false);
            if (ac.n() > 0)
            {
                string ad;
                RBx ae = new RBx();
                // I(ab, id) returns the id that is cached for aa + "/" + ab.
                ad = I(ab, ac.f());
                ae.q(aa);
                ae.f("/");
                ae.f(ab);
                T(ae.f(), ad);
            }
        }
        public void X(string aa)
        {
            RBx ab = new RBx();
            q(aa, ab, false);
            if (ab.n() > 0)
            {
                iAU ac = new iAU();
                w(ab.f(), ac);
                X().Clear();
                X().Add(ac);
                // X() holds only the iAU filled from the id when Uy runs.
                Uy(ab.f());
            }
        }
    }
}
