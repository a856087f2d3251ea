/*
 * Extends Rfl with ten more abstract members that each concrete subclass must implement, and
 * passes g to the base constructor.
 */
namespace talvoria
{
using System;

        internal abstract class RfU : Rfl
        {
                #region Constructors

                public RfU(Object g) : base(g)
                {
                }

                #endregion Constructors

                #region Abstract Methods

                public abstract void uH(string manager);

                /// <summary>
                /// Takes ten values; the implementation decides what is done with them.
                /// </summary>
                public abstract void Z(string publicId, string localId, string optionalElement, int protocol, string localDir, int timeCreated, string validUntil, string publicKeyAlgorithm, string fingerprint, bool keyringDestination);

                public abstract Rfm ub(string options);

                public abstract void G(string appTrustPath, string gpgexe, string gpgDir, string gpgHome, string gpgPass, string gpgKeyId, string ownerTrust, int masterKeyCapacity, int subKeyCapacity);

                public abstract void uj(string keyringPass);

                public abstract void uZ(string publicKeyExpiration);

                public abstract void xl(string statusLine);

                public abstract void xC(RCi signatureList);

                /// <summary>
                /// Overloads xC so that a single RNT can be passed instead of an RCi list.
                /// </summary>
                public abstract void xC(RNT key);

                /// <summary>
                /// Takes an Rfm and two flags; ub returns an Rfm built from an options string.
                /// </summary>
                public abstract void QN(Rfm options, bool useDefaults, bool firstRun);

                #endregion Abstract Methods
        }
}
