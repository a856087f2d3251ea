namespace Ixvazo
{
	/// <summary>
	/// The certificates of a PKCS #7 (signed-data) blob, and the one of them that is selected.
	/// </summary>
	internal sealed class Pkcs7Container
	{
		internal ObjectList Entries = new ObjectList();

		internal CertificateWrapper Certificate;

		/// <summary>
		/// Reads the certificates of the signed data; the first one is selected.
		/// </summary>
		public void Load(byte[] data)
		{
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.DecodeComplete(data);
			if (!(contentInfo.Body.Inner is SignedDataContent))
			{
				throw new PgpException(271, "Blob is not a correct PKCS7 structure.");
			}
			SignedDataContent signedData = (SignedDataContent)contentInfo.Body.Inner;
			Entries.Clear();
			for (int i = 0; i < signedData.Certificates.Size(); i++)
			{
				Entries.Add(signedData.Certificates.GetItem(i));
			}
			Certificate = Entries.Count > 0 ? new CertificateWrapper((CertificateChoice)Entries[0]) : null;
		}
	}
}
