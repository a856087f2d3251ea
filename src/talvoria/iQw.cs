/*
 * Wraps ilY operations behind slash paths that iAD.D splits into a container part and a rest. The
 * container part is selected through e, and the rest is used as a name or prefix. e throws RBi 604
 * for an empty container, and single-item calls also reject an empty rest. L is set during s's
 * probe and during p's listing, so the iAC sink reports neither.
 */
namespace talvoria
{
    internal sealed class iQw : ilY
    {
        private iQH P;
        public bool L;
        public iQw(object aa, object ab)
            : base(aa, ab)
        {
            L = false;
        }
        /// <summary>
        /// Returns true when Ui completes and false when it throws RBi; other exceptions propagate.
        /// </summary>
        private bool s(string aa)
        {
            bool ab = false;
            L = true;
            try
            {
                Ui(aa);
                ab = true;
            }
            catch (RBi)
            {
            }
            L = false;
            return ab;
        }
        private void e(RBx aa)
        {
            if (aa.n() == 0)
            {
                throw new RBi(604, "RemotePath must be specified.");
            }
            X(aa.f());
        }
        public void f(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            e(ab);
            if (ac.n() == 0)
            {
                throw new RBi(604, "Invalid file name.");
            }
            q(ac.f(), 0);
        }
        public void w(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            e(ab);
            if (ac.n() == 0)
            {
                throw new RBi(604, "Invalid file name.");
            }
            UU(ac.f());
        }
        public void X(string aa, bool ab)
        {
            RBx ac = new RBx();
            RBx ad = new RBx();
            iAD.D(aa, ac, ad, true);
            if (ac.n() == 0)
            {
                // With no container, SO repeats until SS() is empty.
                do
                {
                    SO();
                }
                while (((RHH)this).T(SS()) > 0);
                return;
            }
            X(ac.f());
            // Unless ab is true, g("/") is set for the listing. A non-empty prefix gets a trailing
            // '/' and turns yc on.
            if (!ab)
            {
                g("/");
            }
            if (ad.n() > 0)
            {
                if (!ad.z("/"))
                {
                    ad.f("/");
                }
                yL(ad.f());
                yc(true);
            }
            // Si repeats until n() is empty. The finally block clears g, yL and yc, so a throw
            // leaves no prefix set.
            try
            {
                do
                {
                    Si();
                }
                while (((RHH)this).T(n()) > 0);
            }
            finally
            {
                g("");
                yL("");
                yc(false);
            }
        }
        public void I(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            e(ab);
            // An empty rest calls SV; otherwise the prefix gets a trailing '/' and goes to g with
            // 0 and -1.
            if (ac.n() == 0)
            {
                SV();
                return;
            }
            if (!ac.z("/"))
            {
                ac.f("/");
            }
            g(ac.f(), 0, -1);
        }
        public void p(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            e(ab);
            if (ac.n() == 0)
            {
                SR();
                return;
            }
            if (!ac.z("/"))
            {
                ac.f("/");
            }
            // Lists everything under the prefix with L set, so iAC does not report it; the flag
            // and the prefix are reset in finally.
            L = true;
            try
            {
                yL(ac.f());
                do
                {
                    Si();
                }
                while (((RHH)this).T(n()) > 0);
            }
            finally
            {
                L = false;
                yL("");
            }
            string ad = null;
            // Each listed name except the prefix itself is passed to q, and the prefix goes last.
            // For prefix "d/" with "d/a" and "d/" listed, q runs for "d/a" and then for "d/".
            for (int ae = 0; ae < h().T(); ae++)
            {
                ad = ((ilH)h().s(ae)).lg();
                if (!ac.v(ad))
                {
                    q(ad, 0);
                }
            }
            q(ac.f(), 0);
        }
        public void K(string aa)
        {
            RBx ab = new RBx();
            RBx ac = new RBx();
            iAD.D(aa, ab, ac, true);
            e(ab);
            if (ac.n() == 0)
            {
                throw new RBi(604, "Cannot upload files to the root of an AzureBlob account.");
            }
            // Unless fpe is set, an existing name raises RBi 608; the probe runs with L set.
            if (!fpe)
            {
                if (s(ac.f()))
                {
                    throw new RBi(608, "Item with the same name already exists.");
                }
            }
            g(ac.f(), 0, -1);
        }
    }
}
