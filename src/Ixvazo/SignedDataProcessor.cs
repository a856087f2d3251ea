/*
 * Hands this message's bytes and headers to an SmimeMessage for decryption, signature checking or
 * unwrapping. It then takes the output back as the message and the result header text as the
 * envelope headers. The two status checks load headers on demand and turn a PgpException into a
 * reported error and a false result. Most other members forward one setting or getter to the
 * SmimeMessage.
 */
namespace Ixvazo
{
	internal sealed class SignedDataProcessor : ImapSession
	{
		public SignedDataProcessor(object owner, object context) : base(owner, context)
		{
			signer = new SmimeMessage(owner, context);
		}
		
		public void SetSigner(CertificateManager2 certificate)
		{
			signer.SetSigningIdentity(certificate);
		}
		
		public CertificateManager2 IsPlatformSecurityEnabled()
		{
			return signer.GetSigningIdentity();
		}
		
		public void SetCertificate(CertificateManager2 certificate)
		{
			signer.SetVerifiedSigner(certificate);
		}
		
		public CertificateManager2 GetSynchronizeEvents()
		{
			return signer.GetVerifiedSigner();
		}
		
		public ObjectList AttachCurrentThread()
		{
			return signer.GetVerifiedCertificates();
		}
		
		public void DecodeCharset(string value)
		{
			signer.SetDigestAlgorithmName(value);
		}
		
		public string GetActiveThread()
		{
			return signer.GetDigestAlgorithmName();
		}
		
		public void ParseIntLenient(string value)
		{
			signer.SetMimeHeaderText(value);
		}
		
		public string IsReady()
		{
			return signer.GetMimeHeaderText();
		}
		
		public void SetSignatureCertificate(CertificateManager2 certificate)
		{
			signer.SetDecryptionIdentity(certificate);
		}
		
		/// <summary>
		/// Each of the three operations keeps the same order. Input bytes and headers are set
		/// before the call, and output is read only after it returns, so an exception leaves the
		/// message unchanged.
		/// </summary>
		public void GetRecordFile()
		{
			signer.SetInputBytes(this.GetMessageBytes());
			signer.SetInputHeaderText(this.GetHeaders());
			signer.DecryptMessage();
			this.SetMessageBytes(signer.GetOutputBytes());
			this.SetEnvelopeHeaders(signer.GetResultHeaderText());
		}
		
		public bool IsWindowsPlatform()
		{
			try {
				// Empty headers trigger one FetchHeaders before the header text is passed to
				// signer.
				string headers = this.GetHeaders();
				if (headers.Length == 0) {
					this.FetchHeaders();
					headers = this.GetHeaders();
				}
				this.signer.SetResultHeaderText(headers);
				return this.signer.IsEnvelopedResult();
			} catch (PgpException error) {
				this.ReportError(error);
				return false;
			}
		}
		
		public bool GetAbsoluteTimeout()
		{
			try {
				string headers = this.GetHeaders();
				if (headers.Length == 0) {
					this.FetchHeaders();
					headers = this.GetHeaders();
				}
				this.signer.SetResultHeaderText(headers);
				return this.signer.IsSignedResult();
			} catch (PgpException error) {
				this.ReportError(error);
				return false;
			}
		}
		
		public void GetDelay()
		{
			signer.SetInputBytes(this.GetMessageBytes());
			signer.SetInputHeaderText(this.GetHeaders());
			signer.VerifySignature();
			this.SetMessageBytes(signer.GetOutputBytes());
			this.SetEnvelopeHeaders(signer.GetResultHeaderText());
		}
		
		public void GetCharsetModeValue()
		{
			signer.SetInputBytes(this.GetMessageBytes());
			signer.SetInputHeaderText(this.GetHeaders());
			signer.UnwrapMessage();
			this.SetMessageBytes(signer.GetOutputBytes());
			this.SetEnvelopeHeaders(signer.GetResultHeaderText());
		}
		
		/// <summary>
		/// A UseCryptoAPI or UseInternalSecurityAPI setting with a value goes to both signer and
		/// the base class, and the base result is returned. The listed names otherwise go to signer
		/// alone, including NormalizeMIC, and the rest go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (!property.IsValueless()) {
				if (property.IsNamed("UseCryptoAPI") || property.IsNamed("UseInternalSecurityAPI")) {
					this.signer.ReadSetting(property);
					return base.ApplyConfigProperty(property);
				}
			}
			if (property.IsNamed("UseCryptoAPI") || property.IsNamed("UseInternalSecurityAPI") || property.IsNamed("UsePSS") || property.IsNamed("UseOAEP") || property.IsNamed("RequirePSS") || property.IsNamed("RequireOAEP") || property.IsNamed("OAEPRSAHashAlgorithm") || property.IsNamed("OAEPMGF1HashAlgorithm") || property.IsNamed("OAEPParams") || property.IsNamed("NormalizeMIC")) {
				return this.signer.ReadSetting(property);
			} else {
				return base.ApplyConfigProperty(property);
			}
		}
		
		internal SmimeMessage signer;
	}
}
