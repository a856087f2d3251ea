namespace talvoria
{
using System;

    internal sealed class Rfz : RBk, System.ICloneable
    {
        private int validationState;

        private RNO issuerKey = new RNO();

        private RNl revocationSignature = new RNl();

        private RBx dataBuffer = new RBx();

        private RBx issuerIdBuffer = new RBx();

        #region Constructors and Destructors

        public Rfz()
        {
            validationState = 1;
            ((RNT) revocationSignature).c();
            ((RNT) issuerKey).c();
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        internal void e(RNO key, RNl signature)
        {
            if (key != null)
            {
                // A null key keeps the existing issuerKey contents, but the signature is always
                // replaced and the state is reset to 1.
                issuerKey.I(((RNT) key).Y(), key.g());
            }
            ((RNT) revocationSignature).I(((RNT) signature).Y(), signature.g());
            validationState = 1;
        }

        public bool B()
        {
            // True only when the signature's s() is exactly 32; an empty signature makes s()
            // return the fallback 31 instead.
            return revocationSignature.s() == 32;
        }

        public RNl L()
        {
            return revocationSignature;
        }

        public RNO Y()
        {
            return issuerKey;
        }

        public long v()
        {
            if (RNw.D(revocationSignature))
            {
                return RwY.U();
            }
            return revocationSignature.sB();
        }

        public int K()
        {
            if (RNw.D(revocationSignature))
            {
                return 1;
            }
            return revocationSignature.B();
        }

        public int h()
        {
            if (RNw.D(revocationSignature))
            {
                return 2;
            }
            return revocationSignature.T();
        }

        public int s()
        {
            if (RNw.D(revocationSignature))
            {
                return 31;
            }
            return revocationSignature.s();
        }

        public String M()
        {
            dataBuffer.w();
            RBx buffer = new RBx();
            // The value from sn() goes through a fresh RBx and is then formatted by RwY.NX into
            // the reused dataBuffer.
            buffer.h(revocationSignature.sn());
            RwY.NX(buffer.X(), buffer.n(), dataBuffer);
            return dataBuffer.f();
        }

        public int T()
        {
            return validationState;
        }

        public void D(int state)
        {
            validationState = state;
        }

        public String R()
        {
            issuerIdBuffer.w();
            RwY.NX(revocationSignature.ss(), 8, issuerIdBuffer);
            return issuerIdBuffer.f();
        }

        public int U()
        {
            return revocationSignature.sM();
        }

        public void Y(RBx output)
        {
            output.f(revocationSignature.sd());
        }

        public bool o(long time)
        {
            // Strict comparison: a signature whose sB() equals time does not count as later.
            return revocationSignature.sB() > time;
        }

        public void I(RNO key)
        {
            if ((validationState != 2) && (validationState != 4))
            {
                if (RNw.D(revocationSignature))
                {
                    validationState = 4;
                    return;
                }
                RBx keyId = new RBx();
                key.D(keyId);
                if (keyId.o(revocationSignature.ss(), 8))
                {
                    if (!revocationSignature.e(key, issuerKey))
                    {
                        throw new RBi(RfY.I, "Revocation signature is not valid!");
                    }
                    validationState = 2;
                    return;
                }
                validationState = 0;
            }
        }

        public override Object Clone()
        {
            Rfz copy = new Rfz();
            copy.e(issuerKey, revocationSignature);
            // e resets the state to 1, so D is called afterwards to bring the original state into
            // the copy.
            copy.D(validationState);
            return copy;
        }

        #endregion Public Methods and Operators
    }
}
