/*
 * Holds a user ID, its current self-signature and extra signatures, with a parallel list of state
 * bytes and labels for the extra ones. q keeps the newer signature as the self-signature by
 * comparing sB() values and moves the rejected one into the extras. When the self-signature is
 * empty by RNw.D, the getters return fixed fallbacks, including the RfY byte arrays written by J,
 * M and Y. JY verifies the self-signature against a key using the same validation states as the
 * other signed holders: 1 unchecked, 2 verified, 4 empty. Clone rebuilds all parts, so the copy
 * shares no signatures.
 */
namespace talvoria
{
using System;

    internal sealed class RfH : RBk, System.ICloneable
    {
        private int validationState;

        private RNk userId = new RNk();

        private RNl selfSignature = new RNl();

        private RCi extraSignatures = new RCi();

        /// <summary>
        /// One state byte per extra signature, kept in step with extraSignatures and
        /// signatureLabels by D.
        /// </summary>
        private RBx signatureStates = new RBx();

        private RBP signatureLabels = new RBP();

        private RBx keyIdBuffer = new RBx();

        #region Constructors and Destructors

        public RfH()
        {
            validationState = 1;
            ((RNT) selfSignature).c();
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        public void T(RNk source)
        {
            userId.I(source.Y(), source.g());
            // A new user ID resets the state to 1, so the next JY verifies again.
            validationState = 1;
        }

        public RNk I()
        {
            return userId;
        }

        public String w()
        {
            return userId.X();
        }

        public uint c()
        {
            if (RNw.D(selfSignature))
            {
                return 0;
            }
            return selfSignature.sF();
        }

        public void J(RBx output)
        {
            if (!RNw.D(selfSignature))
            {
                selfSignature.ue(output);
            }
            else
            {
                // Without a self-signature, all 8 bytes of RfY.T are written; M and Y fall back to
                // RfY.U (7 bytes) and RfY.jfq (4 bytes).
                output.J(RfY.T, 8);
            }
        }

        public void M(RBx output)
        {
            if (!RNw.D(selfSignature))
            {
                selfSignature.uw(output);
            }
            else
            {
                output.J(RfY.U, 7);
            }
        }

        public void Y(RBx output)
        {
            if (!RNw.D(selfSignature))
            {
                selfSignature.uc(output);
            }
            else
            {
                output.J(RfY.jfq, 4);
            }
        }

        public int J()
        {
            if (RNw.D(selfSignature))
            {
                return 0;
            }
            return selfSignature.sV();
        }

        public int g()
        {
            if (RNw.D(selfSignature))
            {
                return 0;
            }
            return selfSignature.su();
        }

        public bool v()
        {
            return !RNw.D(selfSignature) && selfSignature.sT();
        }

        public void q(RNl signature, int state)
        {
            // If the current self-signature is newer than the incoming one, the incoming one is
            // stored as an extra with its state: with current sB() 2000 and incoming 1000, the
            // 1000 one goes to D.
            if (!RNw.D(selfSignature) && s(signature))
            {
                D(signature, state);
                return;
            }
            // Otherwise the incoming signature replaces the self-signature and its state becomes
            // the user ID's validationState.
            validationState = state;
            ((RNT) selfSignature).I(((RNT) signature).Y(), signature.g());
        }

        public void D(RNl signature, int state)
        {
            RNl copy = new RNl();
            ((RNT) copy).I(((RNT) signature).Y(), signature.g());
            extraSignatures.Add(copy);
            // The state keeps only the low 8 bits, and a label entry is added for the signature,
            // so the three lists stay the same length.
            signatureStates.Y((byte) (state & 255));
            signatureLabels.p("");
        }

        public bool L(RfH other)
        {
            return s(other.selfSignature);
        }

        public bool s(RNl signature)
        {
            if (RNw.D(selfSignature))
            {
                return false;
            }
            // An empty other signature counts as older than any present self-signature; an empty
            // self-signature is never newer.
            if (RNw.D(signature))
            {
                return true;
            }
            return selfSignature.sB() > signature.sB();
        }

        public void n(RCi list)
        {
            if (!RNw.D(selfSignature))
            {
                list.Add(selfSignature);
            }
            for (int index = 0; index < extraSignatures.T(); index++)
            {
                RNT signature = (RNT) extraSignatures.s(index);
                list.Add(signature);
            }
        }

        public void f(RNU signingKey, String passphrase, uint validity)
        {
            if (RNw.D(selfSignature))
            {
                // A missing self-signature is first filled with fixed settings and the first byte
                // of RfY.U, and marked as state 2, before R and M sign it.
                selfSignature.e(19);
                selfSignature.D(19);
                selfSignature.o(15);
                selfSignature.c(RfY.U[0]);
                validationState = 2;
            }
            selfSignature.R(validity);
            selfSignature.M(signingKey, passphrase, userId);
        }

        public bool M()
        {
            return !RNw.D(selfSignature);
        }

        public long e()
        {
            if (RNw.D(selfSignature))
            {
                // Without a self-signature the current RwY.U() time is returned, and s and h fall
                // back to 1 and 2.
                return RwY.U();
            }
            return selfSignature.sB();
        }

        public int s()
        {
            if (RNw.D(selfSignature))
            {
                return 1;
            }
            return selfSignature.B();
        }

        public int h()
        {
            if (RNw.D(selfSignature))
            {
                return 2;
            }
            return selfSignature.T();
        }

        public int K()
        {
            return extraSignatures.T();
        }

        public RNl v(int index)
        {
            // Each indexed accessor checks its own list's length and throws code 508 when the
            // index is out of range.
            if ((index < 0) || (index >= extraSignatures.T()))
            {
                throw new RBi(508, "Invalid index, should not happen!");
            }
            return (RNl) extraSignatures.s(index);
        }

        public int w(int index)
        {
            if ((index < 0) || (index >= signatureStates.n()))
            {
                throw new RBi(508, "Invalid index, should not happen!");
            }
            // The state was stored as a byte, so the returned value is between 0 and 255.
            return signatureStates.X()[index];
        }

        public void f(int index, int state)
        {
            if ((index < 0) || (index >= signatureStates.n()))
            {
                throw new RBi(508, "Invalid index, should not happen!");
            }
            signatureStates.f(index, (byte) (state & 255));
        }

        public String h(int index)
        {
            keyIdBuffer.w();
            // Formats 8 bytes of the signature's ss() through RwY.NX, reusing keyIdBuffer after
            // w().
            RwY.NX(v(index).ss(), 8, keyIdBuffer);
            return keyIdBuffer.f();
        }

        public String c(int index)
        {
            if ((index < 0) || (index >= signatureLabels.s()))
            {
                throw new RBi(508, "Invalid index, should not happen!");
            }
            return signatureLabels.L(index);
        }

        public void n(int index, String label)
        {
            if ((index < 0) || (index >= signatureLabels.s()))
            {
                throw new RBi(508, "Invalid index, should not happen!");
            }
            signatureLabels.L(index, label);
        }

        public long JT(int index)
        {
            return v(index).sB();
        }

        public int JJ(int index)
        {
            return v(index).s();
        }

        public int Jd(int index)
        {
            return v(index).B();
        }

        public int JM(int index)
        {
            return v(index).T();
        }

        public void JY(RNO key)
        {
            if ((validationState != 2) && (validationState != 4))
            {
                if (RNw.D(selfSignature))
                {
                    validationState = 4;
                    return;
                }
                if (!selfSignature.e(key, userId))
                {
                    throw new RBi(RfY.I, "UserId signature is not valid!");
                }
                validationState = 2;
            }
        }

        public override Object Clone()
        {
            RfH copy = new RfH();
            copy.T(userId);
            // The copy's self-signature is in its constructor state, so q can take the replace
            // branch and carry over both the signature and validationState.
            copy.q(selfSignature, validationState);
            for (int index = 0; index < extraSignatures.T(); index++)
            {
                RNl signatureCopy = new RNl();
                RNl signature = (RNl) extraSignatures.s(index);
                ((RNT) signatureCopy).I(((RNT) signature).Y(), signature.g());
                copy.extraSignatures.Add(signatureCopy);
            }
            // States, labels (with their second value from v) and keyIdBuffer are copied by
            // content, so the copy can change them on its own.
            copy.signatureStates.K(signatureStates.X(), signatureStates.n());
            for (int labelIndex = 0; labelIndex < signatureLabels.s(); labelIndex++)
            {
                copy.signatureLabels.a(signatureLabels.L(labelIndex), signatureLabels.v(labelIndex));
            }
            copy.keyIdBuffer.K(keyIdBuffer.X(), keyIdBuffer.n());
            return copy;
        }

        #endregion Public Methods and Operators
    }
}
