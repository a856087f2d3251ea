/*
 * Keeps a total and the last computed percentage; T recomputes 100 * done / n only when both are
 * positive (50 of 200 gives 25) and otherwise returns the last value, which starts at -1.
 */
namespace talvoria
{
    internal class iVN
    {
        internal long n;
        private int percent = -1;

        public void U(long total)
        {
            this.n = total;
        }

        public void U()
        {
            this.n = 0L;
            this.percent = -1;
        }

        internal int T(long done)
        {
            if ((this.n > 0) && (done > 0))
            {
                this.percent = (int)((100L * done) / this.n);
            }
            return this.percent;
        }
    }
}
