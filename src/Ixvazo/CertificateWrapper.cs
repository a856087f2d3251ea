namespace Ixvazo
{
	/// <summary>
	/// One X.509 certificate of a store entry: its decoded structure and, on demand, its public key.
	/// </summary>
	internal sealed class CertificateWrapper
	{
		internal CertificateChoice Structure;

		private KeyContainer keyStore;

		public CertificateWrapper(CertificateChoice structure)
		{
			Structure = structure;
		}

		/// <summary>
		/// Decodes the DER bytes of a certificate.
		/// </summary>
		public CertificateWrapper(byte[] data)
		{
			Structure = new CertificateChoice();
			Structure.DecodeComplete(data);
		}

		/// <summary>
		/// The certificate's public key, loaded from its subject public key info.
		/// </summary>
		internal KeyContainer KeyStore
		{
			get
			{
				if (keyStore == null)
				{
					KeyContainer key = new KeyContainer();
					CertificateEncoding.LoadPemKey(key, CertificateEncoding.PublicKeyPem(Structure.Certificate.TbsCertificate.SubjectPublicKeyInfo));
					keyStore = key;
				}
				return keyStore;
			}
		}

		public byte[] ToBytes()
		{
			return Structure.GetEncoded();
		}
	}
}
