/*
 * Loads trust service status list XML, turns it into providers, services and certificates, and
 * checks a certificate against the certificates gathered that way. ImportCertificates accepts a
 * file path, an http(s) address or the XML itself and resolves it to text. ParseProviders then
 * appends every listed certificate to the caller's trusted list as well as to the provider tree.
 * ValidateCertificate later takes that flat list, rejects an expired certificate and requires a
 * chain that reaches one of the trusted certificates. EncodeCertificate is a separate path that
 * writes a certificate's raw bytes to a newly generated temporary file.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ixvazo
{

	internal sealed class TrustStatusList
	{
		private string xmlSource;

		private ObjectList providers;

		public TrustStatusList()
		{
			Initialize();
		}
		public void Initialize()
		{
			xmlSource = "";
			providers = new ObjectList();
		}
		public string GetXmlSource()
		{
			return xmlSource;
		}
		public void SetXmlSource(string value)
		{
			xmlSource = value;
		}
		public int GetProviderCount()
		{
			return providers.GetCount();
		}
		public TrustServiceProvider GetProvider(int index)
		{
			return (TrustServiceProvider)providers.Get(index);
		}
		public void AddProvider(TrustServiceProvider provider)
		{
			providers.Add(provider);
		}
		/// <summary>
		/// Walks the XML with 1-based indexed XPath segments such as "[2]/". Each level's count is
		/// copied into a local right after its ExpectXPath, because the inner loops call
		/// ExpectXPath again before the outer loop finishes. Certificates are appended to
		/// trustedList without clearing it, so repeated calls accumulate entries.
		/// </summary>
		public void ParseProviders(ObjectList trustedList)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			parser.SetBuildDom(true);
			parser.WriteText(xmlSource);
			string listPath = "/TrustServiceStatusList/TrustServiceProviderList/";
			parser.ExpectXPath(listPath);
			int providerCount = parser.GetNodeIndex();
			int providerIndex = 1;
			while (providerIndex <= providerCount)
			{
				string providerPath = listPath + "[" + providerIndex.ToString() + "]/";
				TrustServiceProvider provider = new TrustServiceProvider();
				provider.SetName(parser.ResolvePath(providerPath + "TSPInformation/TSPName/Name").GetAnnotation());
				provider.SetTradeName(parser.ResolvePath(providerPath + "TSPInformation/TSPTradeName/Name").GetAnnotation());
				provider.SetAddress(parser.ResolvePath(providerPath + "TSPInformation/TSPAddress/ElectronicAddress/URI").GetAnnotation());
				string servicesPath = providerPath + "TSPServices/";
				parser.ExpectXPath(servicesPath);
				int serviceCount = parser.GetNodeIndex();
				int serviceIndex = 1;
				while (serviceIndex <= serviceCount)
				{
					string servicePath = servicesPath + "[" + serviceIndex.ToString() + "]/";
					TrustService service = new TrustService();
					service.SetServiceName(parser.ResolvePath(servicePath + "ServiceInformation/ServiceName/Name").GetAnnotation());
					string identityPath = servicePath + "ServiceInformation/ServiceDigitalIdentity/";
					parser.ExpectXPath(identityPath);
					int identityCount = parser.GetNodeIndex();
					int identityIndex = 1;
					while (identityIndex <= identityCount)
					{
						string certificatePath = identityPath + "[" + identityIndex.ToString() + "]/";
						string certificateText = parser.ResolvePath(certificatePath + "X509Certificate").GetAnnotation();
						// The element text is wrapped in PEM header and footer lines before it is
						// handed to CertificateManager2.
						certificateText = "-----BEGIN CERTIFICATE-----\r\n" + certificateText + "\r\n-----END CERTIFICATE-----";
						CertificateManager2 certificate = new CertificateManager2(9, certificateText, "", "*");
						service.AddCertificate(certificate);
						trustedList.Add(certificate);
						identityIndex++;
					}
					provider.AddService(service);
					serviceIndex++;
				}
				AddProvider(provider);
				providerIndex++;
			}
		}
		/// <summary>
		/// A null certificate or an empty trusted list makes this return without any check.
		/// Otherwise a nonzero CompareValidity result throws code 690, and the chain is verified
		/// only after that test passes.
		/// </summary>
		public static void ValidateCertificate(CertificateManager2 certificate, ObjectList trustedList)
		{
			if (certificate == null)
			{
				return;
			}
			if (trustedList.GetCount() == 0)
			{
				return;
			}
			if (certificate.CompareValidity() != 0)
			{
				throw new PgpException(690, "The certificate is expired.");
			}
			VerifyChain(certificate, trustedList);
		}
		/// <summary>
		/// Null or whitespace-only data returns quietly, and a blank encoding falls back to
		/// ISO-8859-1. Every exception inside, including the 303 and 0 errors raised here, is
		/// rewrapped as code 691.
		/// </summary>
		public static void ImportCertificates(string tlscaData, ObjectList trustedList, string tlscaCharacterEncoding, int importMode)
		{
			if (tlscaData == null || tlscaData.Trim().Length == 0)
			{
				return;
			}
			if (tlscaCharacterEncoding == null || tlscaCharacterEncoding.Trim().Length == 0)
			{
				tlscaCharacterEncoding = "ISO-8859-1";
			}
			try
			{
				// An existing file's contents replace the data. Text that is not an existing file
				// but passes LooksLikeFilePath, e.g. "data/list.xml", is treated as a missing
				// file.
				if (new FilePath(tlscaData).Exists())
				{
					tlscaData = ReadFileText(tlscaData, tlscaCharacterEncoding);
				}
				else if (LooksLikeFilePath(tlscaData))
				{
					throw new PgpException(303, "Could not find file '" + tlscaData + "'.");
				}
				if (StringHelper.IsEmpty(tlscaData))
				{
					throw new PgpException(0, "The trusted certificates data is empty.");
				}
				string prefix = StringHelper.Substring(tlscaData, 0, 10).ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if (prefix.StartsWith("http://", StringComparison.Ordinal) || prefix.StartsWith("https://", StringComparison.Ordinal))
				{
					tlscaData = DownloadText(tlscaData, tlscaCharacterEncoding, importMode);
				}
				TrustStatusList statusList = new TrustStatusList();
				statusList.SetXmlSource(tlscaData);
				statusList.ParseProviders(trustedList);
			}
			catch (Exception e)
			{
				throw new PgpException(e, 691, "Failed to import trusted certificates : " + PgpException.GetMessage(e));
			}
		}
		/// <summary>
		/// Writes the certificate's raw bytes to a temporary path from GenerateTempPath and returns
		/// that path. For certificate type 8 the certificate argument also supplies the file name;
		/// other types give no name, so the path carries the millisecond suffix. A blank
		/// keystoreType becomes "*".
		/// </summary>
		public static string EncodeCertificate(string certificate, int certificateType, string keystoreType, string keystorePath, object keystorePassword)
		{
			if (keystoreType == null || keystoreType.Trim().Length == 0)
			{
				keystoreType = "*";
			}
			CertificateManager2 certificateManager = new CertificateManager2(certificateType, certificate, "", keystoreType);
			byte[] certificateBinary = certificateManager.GetRawCertBytes();
			string path = "";
			if (certificateType == 8)
			{
				path = OdetteMessages.GenerateTempPath(keystorePath, certificate, keystorePassword);
			}
			else
			{
				path = OdetteMessages.GenerateTempPath(keystorePath, "", keystorePassword);
			}
			ByteStream2 stream = null;
			try
			{
				stream = new FileOutputStream(path);
				stream.kG(certificateBinary);
				stream.hA();
			}
			catch (System.IO.IOException ex)
			{
				// I/O failures while writing are rethrown wrapped in PgpException; IOExceptions
				// from the call in the finally block are ignored.
				throw new PgpException(ex);
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.ou();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
			return path;
		}
		/// <summary>
		/// Reads the whole file into a buffer sized from SizeInBytes cast to int, then decodes it
		/// with the named encoding; Encoding.GetEncoding throws for an unknown name.
		/// </summary>
		private static string ReadFileText(string filePath, string characterEncoding)
		{
			FileInputStream input = null;
			try
			{
				FilePath file = new FilePath(filePath);
				input = new FileInputStream(filePath);
				byte[] fileBytes = new byte[(int)file.SizeInBytes];
				input.qk(fileBytes);
				return Encoding.GetEncoding(characterEncoding).GetString(fileBytes, 0, fileBytes.Length);
			}
			finally
			{
				if (input != null)
				{
					try
					{
						input.ou();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		/// <summary>
		/// Fetches the address with an HTTP GET and decodes the whole response body with the given
		/// encoding.
		/// </summary>
		private static string DownloadText(string urlStr, string characterEncoding, int followRedirects)
		{
			HttpRequestClient client = new HttpRequestClient(null, new object());
			client.SetFollowRedirects(followRedirects);
			client.Get(urlStr);
			byte[] responseBytes = client.GetResponseBytes();
			return Encoding.GetEncoding(characterEncoding).GetString(responseBytes, 0, responseBytes.Length);
		}
		/// <summary>
		/// Used only after the text was not found as a file. Text longer than 256 characters, or
		/// containing a URL scheme or any of * ? " &lt; &gt; |, is not taken as a path. So XML,
		/// which contains "&lt;", and URLs pass through, while "data/list.xml" counts as a path.
		/// </summary>
		private static bool LooksLikeFilePath(string data)
		{
			if (data.Length > 256)
			{
				return false;
			}
			string[] forbiddenMarkers = new string[] { "http://", "https://", "*", "?", "\"", "<", ">", "|" };
			for (int i = 0; i < forbiddenMarkers.Length; i++)
			{
				if (data.Contains(forbiddenMarkers[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds a chain with revocation checks off and unknown roots allowed, so Build can
		/// succeed on a chain ending at an untrusted root. The trust test is that some chain
		/// element's thumbprint, compared case-insensitively, is in the trusted set. The leaf is
		/// itself an element, so a certificate that is in the list passes. Any other outcome throws
		/// 690.
		/// </summary>
		private static void VerifyChain(CertificateManager2 certificateObject, ObjectList trustedList)
		{
			X509Certificate2 certificate = ToX509Certificate(certificateObject);
			using (X509Chain chain = new X509Chain())
			{
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
				System.Collections.Generic.HashSet<string> thumbprints = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < trustedList.GetCount(); i++)
				{
					X509Certificate2 trusted = ToX509Certificate((CertificateManager2)trustedList.Get(i));
					chain.ChainPolicy.ExtraStore.Add(trusted);
					thumbprints.Add(trusted.Thumbprint);
				}
				if (chain.Build(certificate))
				{
					foreach (X509ChainElement element in chain.ChainElements)
					{
						if (thumbprints.Contains(element.Certificate.Thumbprint))
						{
							return;
						}
					}
				}
				throw new PgpException(690, "The certificate chain could not be verified against the trusted certificates.");
			}
		}
		/// <summary>
		/// Prefers the native handle; a zero handle, or one whose lookup throws, falls back to the
		/// certificate data and store password. For store types 2, 6, 8, 11 and 13 the bytes are
		/// converted to a string and passed to the X509Certificate2 overload taking a file name and
		/// password; other types use the byte-array overload.
		/// </summary>
		private static X509Certificate2 ToX509Certificate(CertificateManager2 certificate)
		{
			IntPtr ptr = IntPtr.Zero;
			try
			{
				ptr = certificate.GetNativeHandle();
			}
			catch (Exception)
			{
			}
			if (ptr != IntPtr.Zero)
			{
				return new X509Certificate2(ptr);
			}
			byte[] certificateBinary = certificate.GetCertData();
			int storeType = certificate.GetStoreType();
			string password = certificate.GetStorePassword();
			switch (storeType)
			{
				case 2:
				case 11:
				case 6:
				case 8:
				case 13:
					return new X509Certificate2(StringHelper.GetString(certificateBinary), password);
				default:
					return new X509Certificate2(certificateBinary, password);
			}
		}
	}
}
