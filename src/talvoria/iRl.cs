/*
 * Holds one number and five strings, each string kept in its own RBx. v, B, p, K and h return f()
 * of the first to fifth value, and s, R, T, f and w pass a string to q on the same ones; c and e
 * get and set the number.
 */
namespace talvoria {
    internal sealed class iRl {
        private int number;
        private RBx firstValue = new RBx();
        private RBx secondValue = new RBx();
        private RBx thirdValue = new RBx();
        private RBx fourthValue = new RBx();
        private RBx fifthValue = new RBx();
        public iRl() {
            number = 0;
        }
        public string v() {
            return firstValue.f();
        }
        public string B() {
            return secondValue.f();
        }
        public string p() {
            return thirdValue.f();
        }
        public string K() {
            return fourthValue.f();
        }
        public string h() {
            return fifthValue.f();
        }
        public int c() {
            return number;
        }
        public void s(string value) {
            firstValue.q(value);
        }
        public void R(string value) {
            secondValue.q(value);
        }
        public void T(string value) {
            thirdValue.q(value);
        }
        public void f(string value) {
            fourthValue.q(value);
        }
        public void w(string value) {
            fifthValue.q(value);
        }
        public void e(int value) {
            number = value;
        }
        /// <summary>
        /// MemberwiseClone copies field references, so the clone shares the same five RBx instances
        /// with the original.
        /// </summary>
        public object n() {
            return MemberwiseClone();
        }
    }
}
