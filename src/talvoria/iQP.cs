/*
 * Wraps ilz operations behind slash paths that iAD.D splits into a first part and a rest. The
 * first part is passed to f through J, and the rest is used as the name. J throws RBi 604 when the
 * first part is empty. Several operations also reject an empty rest, while others switch to the ss
 * or sh call instead. B is true only while L probes with yL, so the iAz sink ignores that probe's
 * callbacks.
 */
namespace talvoria
{
    internal sealed class iQP : ilz
    {
        private iQH s;
        public bool B;
        public iQP(object aa, object ab)
            : base(aa, ab)
        {
            B = false;
        }
        /// <summary>
        /// Returns true when yL finishes and false when it throws RBi; any other exception
        /// propagates.
        /// </summary>
        private bool L(string aa)
        {
            bool ab = false;
            B = true;
            try
            {
                yL(aa);
                ab = true;
            }
            catch (RBi)
            {
            }
            B = false;
            return ab;
        }
        private void J(RBx aa)
        {
            if (aa.n() == 0)
            {
                throw new RBi(604, "RemotePath must be specified.");
            }
            f(aa.f());
        }
        public void K(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            J(ab);
            if (ac.n() == 0)
            {
                throw new RBi(604, "Invalid file name.");
            }
            base.K(ac.f());
        }
        public void q(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            J(ab);
            if (ac.n() == 0)
            {
                throw new RBi(604, "Invalid file name.");
            }
            M(ac.f());
        }
        public void w(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            if (ab.n() == 0)
            {
                // With no first part, se() repeats until o() is empty; otherwise f selects the
                // first part and ya repeats until T() is empty.
                do
                {
                    se();
                }
                while (((RHH)this).T(o()) > 0);
                return;
            }
            f(ab.f());
            do
            {
                ya(ac.f());
            }
            while (((RHH)this).T(T()) > 0);
        }
        public void a(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            J(ab);
            if (ac.n() == 0)
            {
                ss();
                return;
            }
            base.o(ac.f());
        }
        public void p(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            J(ab);
            if (ac.n() == 0)
            {
                sh();
                return;
            }
            U(ac.f());
        }
        public void o(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            J(ab);
            if (ac.n() == 0)
            {
                throw new RBi(604, "Cannot upload files to the root of an AzureFile account.");
            }
            // An existing name raises RBi 608 unless fpe is set, in which case base.K runs on it
            // before yT.
            if (L(ac.f()))
            {
                if (fpe)
                {
                    base.K(ac.f());
                }
                else
                {
                    throw new RBi(608, "Item with the same name already exists.");
                }
            }
            yT(ac.f());
        }
    }
}
