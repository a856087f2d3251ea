/*
 * Base for callback sinks that pass listing and progress events on to an iQH target held in Q.
 * Each forwarding method first checks Q for null and does nothing without it. Cr, CE and CA also
 * stay silent while rm() returns true. The base rm() always returns false, so only subclasses can
 * mute those three; they bind an owner object and test its Ew().
 */
namespace talvoria
{
    internal abstract class iAA
    {
        /// <summary>
        /// Subclasses read this before every report; a null target turns every call here into a
        /// no-op.
        /// </summary>
        protected internal iQH Q;
        public iAA(iQH a)
        {
            this.Q = a;
        }
        /// <summary>
        /// Only Cr, CE and CA consult this; the other forwarding methods ignore it.
        /// </summary>
        protected internal virtual bool rm()
        {
            return false;
        }
        public void Cr(int a)
        {
            if (Q != null && !rm())
            {
                Q.qK(a);
            }
        }
        public void FG(int a, string c)
        {
            if (Q != null)
            {
                Q.R(a, c);
            }
        }
        /// <summary>
        /// Accepted and dropped: nothing reaches Q.
        /// </summary>
        public void b(int a, int c, bool[] d)
        {
        }
        public void FV(string a, string c)
        {
        }
        public void H(int a, string c, string d)
        {
            if (Q != null)
            {
                Q.v(a, c, d);
            }
        }
        public void CW(int a, long c, long d, int f)
        {
            if (Q != null)
            {
                Q.n(a, c, d, f);
            }
        }
        public void t(byte[] a, string c, string d, string f, bool[] g)
        {
            if (Q != null)
            {
                Q.e(a, c, d, f, g);
            }
        }
        public void t(string a)
        {
            if (Q != null)
            {
                Q.qp(a);
            }
        }
        public void CE(int a)
        {
            if (Q != null && !rm())
            {
                Q.qA(a);
            }
        }
        public void CA(int a, long c, int d, byte[] f)
        {
            if (Q != null && !rm())
            {
                Q.s(a, c, d, f);
            }
        }
    }
}
