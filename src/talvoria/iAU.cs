using System;

namespace talvoria
{
    /// <summary>
    /// Holds twenty-one text values, three ints, three flags and one long.
    /// </summary>
    internal sealed class iAU:ICloneable
    {
        private RBx firstText = new RBx();
        private RBx secondText = new RBx();
        private RBx thirdText = new RBx();
        private RBx fourthText = new RBx();
        private RBx fifthText = new RBx();
        private RBx sixthText = new RBx();
        private RBx seventhText = new RBx();
        private RBx eighthText = new RBx(), ninthText = new RBx(), tenthText = new RBx(), eleventhText = new RBx(), twelfthText = new RBx();
        private RBx thirteenthText = new RBx();
        private RBx fourteenthText = new RBx(), fifteenthText = new RBx(), sixteenthText = new RBx(), seventeenthText = new RBx();
        private RBx eighteenthText = new RBx();
        private RBx nineteenthText = new RBx();
        private RBx twentiethText = new RBx();
        private RBx twentyFirstText = new RBx();

        private int firstIntValue;
        private bool firstFlag;
        private bool secondFlag;
        private long longValue;
        private int secondIntValue;
        private bool thirdFlag;
        private int thirdIntValue;


        /// <summary>
        /// Starts from the same state that v gives.
        /// </summary>
        public iAU() {
            v();
        }

        /// <summary>
        /// Clears the numbers and flags, then empties every text holder in place. No field is left
        /// out, so a reset instance matches a new one.
        /// </summary>
        public void v() {
            firstIntValue = 0;
            firstFlag = false;
            secondFlag = false;
            this.longValue = 0L;
            secondIntValue = 0;
            thirdFlag = false;
            thirdIntValue = 0;

            firstText.w();
            this.secondText.w();
            this.thirdText.w();
            this.fourthText.w();
            fifthText.w();
            sixthText.w();
            this.seventhText.w();
            eighthText.w();
            this.ninthText.w();
            tenthText.w();
            eleventhText.w();
            twelfthText.w();
            thirteenthText.w();
            fourteenthText.w();
            fifteenthText.w();
            this.sixteenthText.w();
            seventeenthText.w();
            this.eighteenthText.w();
            nineteenthText.w();
            this.twentiethText.w();
            this.twentyFirstText.w();
        }

        public string B() { return firstText.f(); }
        public void L(string value) { firstText.q(value); }
        public string p() { return this.secondText.f(); }
        public void J(string value) { this.secondText.q(value); }
        public string K() { return this.thirdText.f(); }
        /// <summary>
        /// Getter and setter share the name K and differ only by parameter. Several other pairs
        /// here (D, R) do the same, so calls with and without an argument reach different fields'
        /// accessors only by overload.
        /// </summary>
        public void K(string value) { this.thirdText.q(value); }
        public string h() { return this.fourthText.f(); }
        public void q(string value) { fourthText.q(value); }
        public string c() { return fifthText.f(); }
        public void w(string value) { fifthText.q(value); }
        public string n() { return sixthText.f(); }
        public void a(string value) { sixthText.q(value); }
        public string Y() { return this.seventhText.f(); }
        public void p(string value) { seventhText.q(value); }
        /// <summary>
        /// The name w is both this getter for eighthText and the setter w(string) for fifthText.
        /// Overloads here do not always belong to the same field.
        /// </summary>
        public string w() { return eighthText.f(); }
        public void o(string value) { eighthText.q(value); }
        public string J() { return this.ninthText.f(); }
        public void U(string value) { this.ninthText.q(value); }
        public string D() { return tenthText.f(); }
        public void D(string value) { tenthText.q(value); }
        public string T() { return eleventhText.f(); }
        public void c(string value) { eleventhText.q(value); }
        public string L() { return twelfthText.f(); }
        public void M(string value) { twelfthText.q(value); }
        public string R() { return thirteenthText.f(); }
        public void R(string value) { thirteenthText.q(value); }
        public string f() { return fourteenthText.f(); }
        public void bL(string value) { fourteenthText.q(value); }
        public string z() { return fifteenthText.f(); }
        public void bb(string value) { fifteenthText.q(value); }
        public string Bv() { return this.sixteenthText.f(); }
        public void by(string value) { this.sixteenthText.q(value); }
        public int BB() { return this.firstIntValue; }
        public void bJ(int value) { this.firstIntValue = value; }
        public bool BA() { return firstFlag; }
        public void bi(bool value) { this.firstFlag = value; }
        public string Bp() { return seventeenthText.f(); }
        public void bV(string value) { seventeenthText.q(value); }
        public string BK() { return this.eighteenthText.f(); }
        public void bK(string value) { this.eighteenthText.q(value); }
        public bool Bh() { return secondFlag; }
        public void bq(bool value) { this.secondFlag = value; }
        public long BS() { return this.longValue; }
        public void bw(long value) { this.longValue = value; }
        public int BE() { return this.secondIntValue; }
        public void ba(int value) { this.secondIntValue = value; }
        public string BO() { return this.nineteenthText.f(); }
        public void bp(string value) { this.nineteenthText.q(value); }
        public bool Bx() { return thirdFlag; }
        public void bN(bool value) { this.thirdFlag = value; }
        public string Bc() { return this.twentiethText.f(); }
        public void bo(string value) { this.twentiethText.q(value); }
        public int Bi() { return this.thirdIntValue; }
        public void bF(int value) { this.thirdIntValue = value; }
        public string Bn() { return this.twentyFirstText.f(); }
        public void bH(string value) { this.twentyFirstText.q(value); }


        /// <summary>
        /// MemberwiseClone is a field-by-field copy, and no new RBx holders are made.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// Copies all twenty-eight values from other through its getters into this instance's
        /// setters. Each text is passed through q, not by sharing other's holders, so the two
        /// instances keep their own holders. A null other throws NullReferenceException on the
        /// first getter, before anything is copied. Passing this instance copies each value onto
        /// itself.
        /// </summary>
        public void bU(iAU other) {
            // Pairs are matched by field, not by name. For example, w(other.c()) fills fifthText
            // from fifthText, and o(other.w()) fills eighthText from eighthText.
            L(other.B()); J(other.p()); K(other.K()); q(other.h()); w(other.c()); a(other.n()); p(other.Y()); o(other.w());
            U(other.J()); D(other.D()); c(other.T()); M(other.L()); R(other.R()); bL(other.f()); bb(other.z()); by(other.Bv()); bJ(other.BB());
            bi(other.BA()); bV(other.Bp()); bK(other.BK()); bq(other.Bh()); bw(other.BS()); ba(other.BE()); bp(other.BO()); bN(other.Bx());
            bo(other.Bc()); bF(other.Bi()); bH(other.Bn());
        }
    }
}
