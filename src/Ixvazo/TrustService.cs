/*
 * Holds one trust service read from a status list: its name and the certificates listed under it,
 * both reset to empty by Initialize. ParseProviders fills one per service entry and attaches it to
 * its provider.
 */
namespace Ixvazo
{
	internal sealed class TrustService
	{
		private string serviceName;

		private ObjectList certificates;

		public TrustService()
		{
			Initialize();
		}

		public void Initialize()
		{
			serviceName = "";
			certificates = new ObjectList();
		}

		public string GetServiceName()
		{
			return serviceName;
		}

		public void SetServiceName(string value)
		{
			serviceName = value;
		}

		public int GetCertificateCount()
		{
			return certificates.GetCount();
		}

		public CertificateManager2 GetCertificate(int index)
		{
			return (CertificateManager2)certificates.Get(index);
		}

		public void AddCertificate(CertificateManager2 certificate)
		{
			certificates.Add(certificate);
		}
	}
}
