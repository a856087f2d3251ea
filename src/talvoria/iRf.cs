/*
 * Holds one integer code and six text values, each text kept in its own RBx buffer, with a getter
 * and a setter for every value plus a copying method. The getters read each buffer through f() and
 * the setters replace its content through q(), so the object only stores what it is given and
 * applies no checks.
 */
namespace talvoria
{
    internal sealed class iRf
    {
        private int code;
        private RBx text1 = new RBx();
        private RBx text2 = new RBx();
        private RBx text3 = new RBx();
        private RBx text4 = new RBx();
        private RBx text5 = new RBx();
        private RBx text6 = new RBx();

        public iRf()
        {
            // The code stays zero until a() stores another value.
            code = 0;
        }
        public string B()
        {
            return this.text1.f();
        } 
        public string J()
        {
            return this.text2.f();
        }
        public string h()
        {
            return this.text3.f();
        }
        public string T()
        {
            return this.text4.f();
        }
        public string X()
        {
            return this.text5.f();
        }
        public string K()
        {
            return this.text6.f();
        }
        public int q()
        {
            return this.code;
        }
        public void f(string value)
        {
            this.text1.q(value);
        }
        public void B(string value)
        {
            this.text2.q(value);
        }
        public void o(string value)
        {
            this.text3.q(value);
        }
        public void I(string value)
        {
            this.text4.q(value);
        }
        public void c(string value)
        {
            this.text5.q(value);
        }
        public void X(string value)
        {
            this.text6.q(value);
        }
        public void a(int value)
        {
            this.code = value;
        }
        /// <summary>
        /// The copy gets six new RBx buffers filled from this object's current texts, so setting a
        /// text on the copy writes to its own buffer and leaves this object's text as it was; the
        /// int code is carried over by MemberwiseClone.
        /// </summary>
        public object s()
        {
            iRf copy = (iRf)MemberwiseClone();
            copy.text1 = new RBx();
            copy.text1.q(text1.f());
            copy.text2 = new RBx();
            copy.text2.q(text2.f());
            copy.text3 = new RBx();
            copy.text3.q(text3.f());
            copy.text4 = new RBx();
            copy.text4.q(text4.f());
            copy.text5 = new RBx();
            copy.text5.q(text5.f());
            copy.text6 = new RBx();
            copy.text6.q(text6.f());
            return copy;
        }
    }
}
