namespace talvoria
{
    internal sealed class iQO : iAw
    {
        private iQH t;
        /// <summary>
        /// Read by iQs to drop callbacks. It is true only inside Vt's call to VF and is reset in
        /// finally, even when VF throws.
        /// </summary>
        public bool W;
        private RBx M = new RBx();
        private RHY u = new RHY();
        private RBx b = new RBx();
        private RBP fpz = new RBP();
        private RBP I = new RBP();
        public iQO(object aa, object ab)
            : base(aa, ab)
        {
            W = false;
        }
        /// <summary>
        /// Zero skips formatting and returns the cleared buffer's text. Any exception from u.T
        /// makes b.L(aa) write the raw number instead.
        /// </summary>
        public string p(long aa)
        {
            b.w();
            if (aa == 0)
            {
                return b.f();
            }
            try
            {
                u.R(aa);
                u.T(b, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
            }
            catch (System.Exception)
            {
                b.L(aa);
            }
            return b.f();
        }
        /// <summary>
        /// Applies M.R(1) when M.Af("/") holds and M.p(0, n() - 1) when M.z("/") holds; each test
        /// runs once per call.
        /// </summary>
        private string R(string aa)
        {
            M.q(aa);
            if (M.Af("/"))
            {
                M.R(1);
            }
            if (M.z("/"))
            {
                M.p(0, M.n() - 1);
            }
            return M.f();
        }
        private void Vl(string aa, string ab)
        {
            // An empty name, or one equal to "/", is never cached, and a name already present
            // keeps its first value.
            if (((RHH)this).T(aa) == 0 || K("/", aa) == 0)
            {
                return;
            }
            aa = R(aa);
            if (I.J(aa) < 0)
            {
                I.p(aa);
                fpz.p(ab);
            }
        }
        private void T(string aa)
        {
            // Searches the values, not the names, so callers pass the resolved value.
            int ab = fpz.J(aa);
            if (ab > -1)
            {
                I.f(ab);
                fpz.f(ab);
            }
        }
        private bool VC(string aa, RBx ab)
        {
            if (((RHH)this).T(aa) == 0 || K("/", aa) == 0)
            {
                return false;
            }
            aa = R(aa);
            int ac = I.J(aa);
            if (ac > -1)
            {
                ab.q(fpz.L(ac));
                return true;
            }
            return false;
        }
        /// <summary>
        /// On a cache miss the whole listing is scanned, caching each iAV seen up to the match.
        /// With entries A, B, C and target B, A and B are cached and C is not. No match clears ab
        /// and throws RBi 604.
        /// </summary>
        private void VF(string aa, RBx ab)
        {
            RBx ac = new RBx();
            ac.q(R(aa));
            if (!VC(ac.f(), ab))
            {
                RBx ad = new RBx();
                RBx ae = new RBx();
                iAD.D(ac.f(), ad, ae, true);
                il();
                bool af = false;
                for (int ag = 0; ag < U().T(); ag++)
                {
                    iAV ah = (iAV)(U().s(ag));
                    Vl(ah.w(), ah.f());
                    if (ad.v(ah.w()))
                    {
                        ab.q(ah.f());
                        af = true;
                        break;
                    }
                }
                if (!af)
                {
                    ab.w();
                    RBx ai = new RBx();
                    ai.q("Bucket not found: ");
                    ai.f(ad.f());
                    throw new RBi(604, ai.f());
                }
            }
        }
        public void q(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            aa = R(aa);
            iAD.D(aa, ab, ac, true);
            // ab is overwritten with the resolved value before f receives it together with the
            // rest.
            VF(ab.f(), ab);
            f(ab.f(), ac.f());
        }
        public void v(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            aa = R(aa);
            iAD.D(aa, ab, ac, true);
            // Uses the first part as given: this is the only public method here that skips the VF
            // lookup.
            T(ab.f(), ac.f());
        }
        public void Vt(string aa, bool ab)
        {
            RBx ac = new RBx();
            RBx ad = new RBx();
            aa = R(aa);
            iAD.D(aa, ac, ad, true);
            // A path with no first part only runs il() and returns.
            if (ac.n() == 0)
            {
                il();
                return;
            }
            try
            {
                // W mutes the iQs sink, so the lookup listing is not reported as the requested
                // content.
                W = true;
                VF(ac.f(), ac);
            }
            finally
            {
                W = false;
            }
            // Unless ab is true, base.n("/") is set before the paged loop; the finally block
            // clears it along with @if and s.
            if (!ab)
            {
                base.n("/");
            }
            if (ad.n() > 0)
            {
                if (!ad.z("/"))
                {
                    ad.f("/");
                }
                @if(ad.f());
            }
            try
            {
                // iJ repeats until z() returns empty text.
                do
                {
                    iJ(ac.f());
                }
                while (((RHH)this).T(z()) > 0);
            }
            finally
            {
                base.n("");
                @if("");
                s("");
            }
        }
        public void e(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            aa = R(aa);
            iAD.D(aa, ab, ac, true);
            // With no rest, L(first, "") runs and its result is cached for the first part, with no
            // lookup.
            if (ac.n() == 0)
            {
                string ad = L(ab.f(), "");
                Vl(ab.f(), ad);
                return;
            }
            if (!ac.z("/"))
            {
                ac.f("/");
            }
            VF(ab.f(), ab);
            w(ab.f(), ac.f());
        }
        public void n(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            aa = R(aa);
            iAD.D(aa, ab, ac, true);
            VF(ab.f(), ab);
            if (ac.n() == 0)
            {
                // Drains id pages until ie() is empty, then visits @is() from last to first. It
                // calls iY for entries whose c() equals "start" and it for the others, then iV
                // runs on the value and T drops its cache pair.
                do
                {
                    id(ab.f());
                }
                while (((RHH)this).T(ie()) > 0);
                iAx ad = null;
                for (int ae = @is().T() - 1; ae >= 0; ae--)
                {
                    ad = (iAx)(@is().s(ae));
                    if (K("start", ad.c()) == 0)
                    {
                        iY(ad.e());
                    }
                    else
                    {
                        it(ad.e());
                    }
                }
                iV(ab.f());
                T(ab.f());
                return;
            }
            if (!ac.z("/"))
            {
                ac.f("/");
            }
            f(ab.f(), ac.f());
        }
        public void VW(string aa, bool ab)
        {
            RBx ac = new RBx();
            RBx ad = new RBx();
            aa = R(aa);
            iAD.D(aa, ac, ad, true);
            // bb is checked with the raw first part, before VF resolves it.
            if (!ab)
            {
                if (bb(ac.f(), ad.f()))
                {
                    throw new RBi(608, "Item with the same name already exists.");
                }
            }
            VF(ac.f(), ac);
            w(ac.f(), ad.f());
        }
    }
}
