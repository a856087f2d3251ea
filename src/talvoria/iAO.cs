using System;

namespace talvoria
{
    /// <summary>
    /// Holds nine text values, three longs and two ints. Every field is set through its own getter
    /// and setter pair; nothing here checks one value against another.
    /// </summary>
    internal sealed class iAO:ICloneable
    {
        private RBx firstText = new RBx();
        private RBx secondText = new RBx(), thirdText = new RBx(), fourthText = new RBx(), fifthText = new RBx(), sixthText = new RBx(), seventhText = new RBx(), eighthText = new RBx(), ninthText = new RBx();
        private long firstLongValue;
        private int firstIntValue;
        private int secondIntValue;
        private long secondLongValue;
        private long thirdLongValue;

        /// <summary>
        /// Runs the same reset as D, so a new instance and a reset one start from identical values.
        /// </summary>
        public iAO() {
            D();
        }

        /// <summary>
        /// Sets the numbers to zero and calls w on each text holder. The holders are emptied in
        /// place rather than replaced, so the holder objects stay the same.
        /// </summary>
        public void D() {
            this.firstLongValue = 0L;
            this.firstIntValue = this.secondIntValue = 0;
            this.secondLongValue = this.thirdLongValue = 0L;
            firstText.w();
            secondText.w();
            thirdText.w();
            fourthText.w();
            fifthText.w();
            sixthText.w();
            seventhText.w();
            eighthText.w();
            ninthText.w();
        }

        public string L() { return firstText.f(); }
        public void h(string value) { firstText.q(value); }
        public string B() { return secondText.f(); }
        public void v(string value) { secondText.q(value); }
        public string n() { return thirdText.f(); }
        public void K(string value) { thirdText.q(value); }
        public string R() { return fourthText.f(); }
        public void p(string value) { fourthText.q(value); }
        public string v() { return fifthText.f(); }
        public void o(string value) { fifthText.q(value); }
        public long M() { return this.firstLongValue; }
        public void n(long value) { this.firstLongValue = value; }
        public string Y() { return sixthText.f(); }
        public void e(string value) { sixthText.q(value); }
        public string g() { return seventhText.f(); }
        public void q(string value) { seventhText.q(value); }
        public string h() { return eighthText.f(); }
        public void z(string value) { eighthText.q(value); }
        public int w() { return this.firstIntValue; }
        public void Ah(int value) { this.firstIntValue = value; }
        public int K() { return this.secondIntValue; }
        public void Av(int value) { this.secondIntValue = value; }
        public string c() { return ninthText.f(); }
        public void AK(string value) { ninthText.q(value); }
        public long z() { return this.secondLongValue; }
        public void Ap(long value) { this.secondLongValue = value; }
        public long Dt() { return this.thirdLongValue; }
        public void Ao(long value) { this.thirdLongValue = value; }

        /// <summary>
        /// MemberwiseClone copies each field as it stands and creates no new RBx holders. Whether
        /// the copy's text values stay separate from the original therefore depends on RBx itself.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }
    }
}
