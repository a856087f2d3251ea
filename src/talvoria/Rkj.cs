/*
 * Computes a signature value over a canonicalised SignedInfo. U canonicalises the SignedInfo and
 * reference contents with RkG, chooses the RmU, RTY or RmG path from the method URI, signs the
 * resulting bytes and stores the encoded result in retString.
 */
namespace talvoria
{
    internal sealed class Rkj : Rmz
    {
        /// <summary>
        /// Records which of the three signers runs after the method check; none remains only until
        /// an unsupported method throws.
        /// </summary>
        enum OperationType
        {
            none = -1,
            mdSha1 = 0,
            sha256 = 1,
            hMacSha1 = 2
        }



        /// <summary>
        /// Perform signature operation.
        /// </summary>
        /// <param name="referencesContent">//ds:signedInfo/ds:Reference content.</param>
        /// <param name="signedInfoContent">signedInfo content.</param>
        /// <param name="useInclusiveNamespaces">use p_InclusiveNamespaces.</param>
        /// <param name="useOwnPrefixesOnly">Remove the Signature Of BelongsTo NameSpace Prefix.</param>
        /// <param name="XMLSignatureMethod">signature algorithm.</param>
        /// <param name="signKey">key to use.</param>
        /// <param name="hMACKey">key to use.</param>
        /// <param name="retString">return signed result.</param>
        public void U(string referencesContent, string signedInfoContent, bool useInclusiveNamespaces, bool useOwnPrefixesOnly, string XMLSignatureMethod, iTs signKey, RBf hMACKey, RBx retString)
        {
            RBx signContent = new RBx();
            RmU rsaSigner = new RmU(null, new object());
            RTY sha256Signer = new RTY(null, new object());
            RmG mac = new RmG(null, new object());
            RkG canonicalizer = new RkG();
            OperationType signType = OperationType.none;
            h("Starting to calculate signature value.");
            h(jx("Signature method: {0}", XMLSignatureMethod));
            
            // Both contents are fed to one canonicalizer, and its combined result is what gets
            // signed.
            canonicalizer.q(q());
            canonicalizer.s(signedInfoContent, "SignedInfo", useInclusiveNamespaces, useOwnPrefixesOnly, "");
            canonicalizer.s(referencesContent, true);
            signContent.q(canonicalizer.J());

            // Tj and TN both take the RmU path and differ only in the value given to D; TY uses
            // RTY and TS uses RmG.
            if (Rmz.jM(XMLSignatureMethod, Rmz.Tj)) //algorithm rsa
            {
                rsaSigner.D(2);
                signType = OperationType.mdSha1;
            }
            else if (Rmz.jM(XMLSignatureMethod, Rmz.TN))
            {
                rsaSigner.D(0);
                signType = OperationType.mdSha1;
            }
            else if (Rmz.jM(XMLSignatureMethod, Rmz.TY))
            {
                sha256Signer.T(0);
                signType = OperationType.sha256;
            }
            else if (Rmz.jM(XMLSignatureMethod, Rmz.TS))
            {
                signType = OperationType.hMacSha1;
            }
            else
            {
                // Any other method fails with error 602 before any key is used.
                throw new RBi(602, jx("Signature algorithm '{0}' is not supported.", XMLSignatureMethod));
            }

            byte[] data = RHz.Hr(signContent.f());

            if (signType == OperationType.mdSha1)
            {
                rsaSigner.z(signKey);
                rsaSigner.v(data);
                rsaSigner.We();
                retString.q(RHz.HD(RHz.w(rsaSigner.X(), false)));
            }
            else if (signType == OperationType.sha256)
            {
                sha256Signer.Y(signKey);
                sha256Signer.f(data);
                sha256Signer.jk();
                retString.q(RHz.HD(RHz.w(sha256Signer.h(), false)));
            }
            else if (signType == OperationType.hMacSha1)
            {
                mac.e(false);
                mac.U(11);
                mac.Y(data);
                // The HMAC key is set only when hMACKey holds bytes.
                if (hMACKey.w() > 0)
                {
                    mac.g(hMACKey.h());
                }

                mac.n();
                // All three paths encode the raw result in the same way before storing it in
                // retString.
                retString.q(RHz.HD(RHz.w(mac.v(), false)));
            }
            h(jx("Signature value: {0}", retString.f()));
        }

    }
}
