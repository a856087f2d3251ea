/*
 * Holds a user attribute with the signatures on it. B copies an RNf into the held attribute, J
 * adds signatures, and h lists them. Clone copies the attribute and rebuilds each signature as a
 * new RNl.
 */
namespace talvoria
{
using System;

    internal sealed class RfC : RBk, System.ICloneable
    {
        private RNf userAttribute = new RNf();

        private RCi signatures = new RCi();

        #region Constructors and Destructors

        public RfC()
        {
            // c() is called on the attribute before any data is set by B.
            userAttribute.c();
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        internal void B(RNf source)
        {
            userAttribute.I(source.Y(), source.g());
        }

        public RNf L()
        {
            return userAttribute;
        }

        public void J(RNl signature)
        {
            signatures.Add(signature);
        }

        public void h(RCi list)
        {
            // Appends every signature in the order added; unlike RfB and RfH, there is no separate
            // primary signature to filter.
            for (int index = 0; index < signatures.T(); index++)
            {
                RNT signature = (RNT) signatures.s(index);
                list.Add(signature);
            }
        }

        public override Object Clone()
        {
            RfC copy = new RfC();
            copy.B(userAttribute);
            for (int index = 0; index < signatures.T(); index++)
            {
                RNl signatureCopy = new RNl();
                RNl signature = (RNl) signatures.s(index);
                ((RNT) signatureCopy).I(((RNT) signature).Y(), signature.g());
                copy.signatures.Add(signatureCopy);
            }
            return copy;
        }

        #endregion Public Methods and Operators
    }
}
