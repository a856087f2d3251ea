/*
 * Holds one subkey with its binding signature and any further signatures, and verifies them
 * against a primary key. validationState starts at 1, becomes 2 after e verifies successfully, and
 * becomes 4 when RNw.D reports the binding signature empty; both end states make later e calls do
 * nothing. s stores a copy of the key as an RND when its K() is 7 and as an RNe otherwise, and q,
 * v and Clone use the same test. Key ID and fingerprint text are formatted by RwY.NX into reused
 * buffers. v builds a copy, with publicOnly forcing the public form.
 */
namespace talvoria
{
using System;

    internal sealed class RfB : RBk, System.ICloneable
    {
        private RNO subkey;

        private int validationState;

        private RNl bindingSignature = new RNl();

        private RCi extraSignatures = new RCi();

        private RBx keyIdBuffer = new RBx();

        private RBx fingerprintBuffer = new RBx();

        #region Constructors and Destructors

        public RfB()
        {
            // The binding signature starts from c(), so until R sets it, it may count as empty
            // under RNw.D.
            validationState = 1;
            ((RNT) bindingSignature).c();
            subkey = null;
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        public void s(RNO key)
        {
            if (((RNT) key).K() == 7)
            {
                subkey = new RND();
            }
            else
            {
                subkey = new RNe();
            }
            // The key is copied from Y() and g() rather than kept as a reference, so later changes
            // to the argument do not reach this object.
            subkey.I(((RNT) key).Y(), key.g());
        }

        public RNO o()
        {
            return subkey;
        }

        public void R(RNl signature)
        {
            ((RNT) bindingSignature).I(((RNT) signature).Y(), signature.g());
        }

        public bool B()
        {
            return bindingSignature.sT();
        }

        public int p()
        {
            return bindingSignature.sV();
        }

        public bool q()
        {
            return ((RNT) subkey).K() == 7;
        }

        public void T(RNl signature)
        {
            extraSignatures.Add(signature);
        }

        public void f(RCi list)
        {
            // The binding signature is listed only if RNw.D says it is not empty; extra signatures
            // are always listed, in the order they were added.
            if (!RNw.D(bindingSignature))
            {
                list.Add(bindingSignature);
            }
            for (int index = 0; index < extraSignatures.T(); index++)
            {
                RNT signature = (RNT) extraSignatures.s(index);
                list.Add(signature);
            }
        }

        public void K(RNU signingKey, String passphrase, uint validity)
        {
            bindingSignature.R(validity);
            // R(validity) is applied before signing so the validity is covered by the signature M
            // produces over this subkey.
            bindingSignature.M(signingKey, passphrase, o());
        }

        public String T()
        {
            // keyIdBuffer is reused across calls, with w() called on it before formatting the
            // bytes subkey.D writes into a fresh RBx.
            keyIdBuffer.w();
            RBx buffer = new RBx();
            subkey.D(buffer);
            RwY.NX(buffer.X(), buffer.n(), keyIdBuffer);
            return keyIdBuffer.f();
        }

        public void w(RBx output)
        {
            subkey.T(output);
        }

        public String h()
        {
            // Same pattern as T, but with the bytes subkey.T produces, and fingerprintBuffer as
            // the reused output.
            fingerprintBuffer.w();
            RBx buffer = new RBx();
            subkey.T(buffer);
            RwY.NX(buffer.X(), buffer.n(), fingerprintBuffer);
            return fingerprintBuffer.f();
        }

        public String v()
        {
            return RwY.wI(subkey.sV());
        }

        public int w()
        {
            return subkey.T();
        }

        public int L()
        {
            return subkey.n();
        }

        public long s()
        {
            return subkey.s();
        }

        public uint z()
        {
            return bindingSignature.sF();
        }

        /// <summary>
        /// The binding signature is always verified against the primary key; extra signatures are
        /// verified only when their issuer ID matches it, others are skipped, and the state still
        /// becomes 2.
        /// </summary>
        public void e(RNO primaryKey)
        {
            if ((validationState != 2) && (validationState != 4))
            {
                if (RNw.D(bindingSignature))
                {
                    validationState = 4;
                    return;
                }
                RBx keyId = new RBx();
                primaryKey.D(keyId);
                if (!bindingSignature.e(primaryKey, subkey))
                {
                    throw new RBi(RfY.I, "Subkey signature is not valid!");
                }
                for (int index = 0; index < extraSignatures.T(); index++)
                {
                    RNl signature = (RNl) extraSignatures.s(index);
                    // keyId.o compares 8 bytes of the signature's ss() with the primary key's ID.
                    if (keyId.o(signature.ss(), 8) && !signature.e(primaryKey, subkey))
                    {
                        throw new RBi(RfY.I, "Subkey signature is not valid!");
                    }
                }
                validationState = 2;
            }
        }

        public bool yo()
        {
            for (int index = 0; index < extraSignatures.T(); index++)
            {
                // Reports true on the first extra signature whose s() is 40; the binding signature
                // is not checked.
                if (((RNl) extraSignatures.s(index)).s() == 40)
                {
                    return true;
                }
            }
            return false;
        }

        public bool yB()
        {
            long created = s();
            long validity = z();
            // A validity of 0 never expires; otherwise validity is scaled by 1000 before adding,
            // so with created 5000000 and validity 60, expiry happens once RwY.U() exceeds
            // 5060000.
            return (validity > 0L) && (RwY.U() > created + (validity * 1000L));
        }

        public void U(RfB target)
        {
            RCi targetSignatures = target.extraSignatures;
            RCi sourceSignatures = extraSignatures;
            // The target's list is emptied and refilled with the same signature objects; unlike v,
            // no new RNl is built for each entry.
            targetSignatures.Clear();
            for (int index = 0; index < sourceSignatures.T(); index++)
            {
                targetSignatures.Add((RNT) sourceSignatures.s(index));
            }
        }

        public override Object Clone()
        {
            RfB copy = new RfB();
            v(copy, false);
            return copy;
        }

        public void v(RfB target, bool publicOnly)
        {
            // The state is copied first, so a copy of a verified subkey is not checked again by e.
            target.validationState = validationState;
            if (subkey != null)
            {
                // The public form is built from Y() and Qy() whenever publicOnly is set or the
                // subkey is not the K() == 7 kind; otherwise target.s copies the full key.
                if (publicOnly || (((RNT) subkey).K() != 7))
                {
                    RNe publicKey = new RNe();
                    publicKey.I(((RNT) subkey).Y(), subkey.Qy());
                    target.s(publicKey);
                }
                else
                {
                    target.s(subkey);
                }
            }
            target.R(bindingSignature);
            for (int index = 0; index < extraSignatures.T(); index++)
            {
                // Each extra signature is rebuilt from its Y() and g() into a new RNl, so the two
                // objects share no signature instances.
                RNl signatureCopy = new RNl();
                RNl signature = (RNl) extraSignatures.s(index);
                ((RNT) signatureCopy).I(((RNT) signature).Y(), signature.g());
                target.extraSignatures.Add(signatureCopy);
            }
        }

        #endregion Public Methods and Operators
    }
}
