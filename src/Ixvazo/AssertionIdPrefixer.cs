/*
 * Rewrites every reference URI in the signature configuration into an ID-attribute form chosen by
 * Mode when the signature-info event is raised. After that, if an assertion with a token
 * certificate has been set, it passes that certificate to SetSignatureNode. SetAssertion must be
 * called before the event for the certificate step to happen.
 */
namespace Ixvazo
{
	internal sealed class AssertionIdPrefixer : XmlSignatureProcessor
    {
        internal int Mode;

        internal WsTrustTokenClient Assertion;

        public AssertionIdPrefixer(object owner, object context, int mode)
            : base(owner, context)
        {
            Mode = mode;
        }

        public void SetAssertion(WsTrustTokenClient assertion)
        {
            Assertion = assertion;
        }

        public override void RaiseSignatureInfoEvent(string message, bool flag)
        {
            for (int i = 0; i < GetConfiguration().GetCount(); i++)
            {
                SignatureReference reference = (SignatureReference)GetConfiguration().Get(i);
                if (Mode == 0)
                {
                    // Mode 0 drops the first character of the reference type, so "#a1" becomes
                    // "@AssertionID=a1". Mode 1 does the same with "@ID="; any other Mode leaves
                    // the URI unchanged.
                    reference.SetUri("@AssertionID=" + reference.GetReferenceType().Substring(1));
                }
                else if (Mode == 1)
                {
                    reference.SetUri("@ID=" + reference.GetReferenceType().Substring(1));
                }
            }
            if (Assertion != null && Assertion.GetTokenCertificate() != null)
            {
                SetSignatureNode(Assertion.GetTokenCertificate());
            }
        }
    }
}
