/*
 * Computes a signature value over a SignedInfo fragment. The fragment is canonicalized through a
 * TransformPipe with the given method and then signed with RSA, DSA or HMAC, chosen by signature
 * method name. The result is base64 text in result, and all three signers are created up front
 * though only one is used.
 */
namespace Ixvazo
{
	internal sealed class SignatureValueCalculator : XmlCryptoUtilities
	{
		/// <summary>
		/// Selects the signing branch. MethodNone only lasts until a supported name is matched.
		/// </summary>
		private const int MethodNone = -1;
		private const int MethodRsa = 0;
		private const int MethodDsa = 1;
		private const int MethodHmac = 2;
		public void CalculateSignatureValue(string signedInfo, string canonicalizationMethod, bool exclusive, bool withComments, string signatureMethod, CertificateManager2 certificate, ByteBuffer3 hmacKey, TextBuffer result)
		{
			TextBuffer canonicalXml = new TextBuffer();
			RsaOperation rsa = new RsaOperation(null, new object());
			DsaSigner dsa = new DsaSigner(null, new object());
			HashCalculator hmac = new HashCalculator(null, new object());
			TransformPipe pipe = new TransformPipe();
			int method = MethodNone;
			base.ParseLong("Starting to calculate signature value.");
			base.ParseLong(this.FormatOne("Signature method: {0}", signatureMethod));
			pipe.SetContext(this.GetContext());
			pipe.AddDefaultCanonicalProcessor(canonicalizationMethod, "SignedInfo", exclusive, withComments, "");
			pipe.SetFirstInput(signedInfo, true);
			canonicalXml.SetText(pipe.GetOutput());
			// Supported names are RsaSha256Name and RsaSha1Name, which differ only in hash id,
			// plus DsaSha1Name and HmacSha1Name. Any other name throws 602 before anything is
			// signed.
			if (XmlCryptoUtilities.CompareOrdinal(signatureMethod, RsaSha256Name))
			{
				rsa.SetHashAlgorithmId(2);
				method = MethodRsa;
			}
			else if (XmlCryptoUtilities.CompareOrdinal(signatureMethod, RsaSha1Name))
			{
				rsa.SetHashAlgorithmId(0);
				method = MethodRsa;
			}
			else if (XmlCryptoUtilities.CompareOrdinal(signatureMethod, DsaSha1Name))
			{
				dsa.SetHashId(0);
				method = MethodDsa;
			}
			else if (XmlCryptoUtilities.CompareOrdinal(signatureMethod, HmacSha1Name))
			{
				method = MethodHmac;
			}
			else
			{
				throw new PgpException(602, this.FormatOne("Signature algorithm '{0}' is not supported.", signatureMethod));
			}
			// The canonical text is converted to bytes once, and those bytes are what every branch
			// signs.
			byte[] data = StringHelper.GetBytes(canonicalXml.GetText());
			if (method == MethodRsa)
			{
				rsa.SetKeyCertificate(certificate);
				rsa.SetDataBuffer(data);
				rsa.Sign();
				result.SetText(StringHelper.BytesToString(StringHelper.EncodeBase64(rsa.GetSignature(), false)));
			}
			else if (method == MethodDsa)
			{
				dsa.SetKeyCertificate(certificate);
				dsa.SetInputBytes(data);
				dsa.SignData();
				result.SetText(StringHelper.BytesToString(StringHelper.EncodeBase64(dsa.GetSignatureData(), false)));
			}
			else if (method == MethodHmac)
			{
				hmac.SetRawOutput(false);
				hmac.SetHashId(11);
				hmac.SetHashValue(data);
				// An empty HMAC key is never passed to the hash calculator.
				if (hmacKey.GetLength() > 0)
				{
					hmac.SetKey(hmacKey.GetBytes());
				}
				hmac.ProcessInput();
				result.SetText(StringHelper.BytesToString(StringHelper.EncodeBase64(hmac.GetFinalResult(), false)));
			}
			base.ParseLong(this.FormatOne("Signature value: {0}", result.GetText()));
		}
	}
}
