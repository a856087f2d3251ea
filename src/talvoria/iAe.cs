using System;

namespace talvoria
{
    /// <summary>
    /// Holds six text values and two ints. Three of the texts act as filters for o.
    /// </summary>
    internal sealed class iAe:ICloneable
    {
        internal const int U = 0, m = 1, fmq = 2, l = 3, E = 4, b = 5, k = 6;
        internal const int j = 0, p = 1, W = 2;

        private int firstIntValue;
        private int secondIntValue;
        private RBx firstText = new RBx(), secondText = new RBx(), thirdText = new RBx(), fourthText = new RBx();
        private RBx fifthText = new RBx(), sixthText = new RBx();

        /// <summary>
        /// Starts from the same state that a gives.
        /// </summary>
        public iAe() {
            a();
        }

        /// <summary>
        /// Sets both ints to zero and empties all six text holders in place.
        /// </summary>
        public void a() {
            this.firstIntValue = 0;
            this.secondIntValue = 0;
            firstText.w();
            secondText.w();
            thirdText.w();
            fourthText.w();
            fifthText.w();
            sixthText.w();
        }

        /// <summary>
        /// Each argument meets a different filter: first against fourthText, second against
        /// firstText, third against secondText. A filter whose n() is 0 is skipped, so it accepts
        /// any value. All three filters must pass for a true result.
        /// </summary>
        internal bool o(string first, string second, string third) {
            if (this.fourthText.n() == 0 || this.fourthText.v(first))
                if (this.firstText.n() == 0 || this.firstText.v(second))
                    if (secondText.n() == 0 || secondText.v(third))
                        return true;
            return false;
        }

        public string I() { return firstText.f(); }
        public void D(string value) { firstText.q(value); }
        public string g() { return secondText.f(); }
        public void f(string value) { secondText.q(value); }
        public int s() { return firstIntValue; }
        public void v(int value) { this.firstIntValue = value; }
        public string X() { return thirdText.f(); }
        public void R(string value) { thirdText.q(value); }
        public string D() { return fourthText.f(); }
        public void K(string value) { fourthText.q(value); }
        public string T() { return fifthText.f(); }
        public void a(string value) { fifthText.q(value); }
        public string J() { return sixthText.f(); }
        public void w(string value) { sixthText.q(value); }
        public int n() { return this.secondIntValue; }
        public void s(int value) { this.secondIntValue = value; }

        /// <summary>
        /// MemberwiseClone is a field-by-field copy, and no new RBx holders are made.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }
    }
}
