using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SessionWrapperTests
	{
		private const string Participant = "0088:5798000000001";
		private const string ParticipantScheme = "iso6523-actorid-upis";
		private const string Document = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2::Invoice##urn:cen.eu:en16931:2017::2.1";
		private const string DocumentScheme = "busdox-docid-qns";
		private const string Process = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";
		private const string Endpoint = "https://ap.example.com/as4";

		// The stand-in SMP (stubs/smp/smp.py) on a free loopback port; it serves what is PUT into it.
		private sealed class Smp : IDisposable
		{
			private readonly System.Diagnostics.Process process;
			public readonly string Url;

			public Smp()
			{
				string directory = AppContext.BaseDirectory;
				while (!File.Exists(Path.Combine(directory, "stubs", "smp", "smp.py")))
				{
					directory = Path.GetDirectoryName(directory);
				}
				ProcessStartInfo start = new ProcessStartInfo("python3", Path.Combine(directory, "stubs", "smp", "smp.py") + " 0");
				start.RedirectStandardOutput = true;
				start.UseShellExecute = false;
				process = System.Diagnostics.Process.Start(start);
				Url = "http://127.0.0.1:" + process.StandardOutput.ReadLine().Split(' ')[1];
			}

			public void Put(string path, string xml)
			{
				using (HttpClient client = new HttpClient())
				{
					client.PutAsync(Url + path, new StringContent(xml, Encoding.UTF8, "text/xml")).Result.EnsureSuccessStatusCode();
				}
			}

			public void Dispose()
			{
				process.Kill();
				process.Dispose();
			}
		}

		private static string Encode(string scheme, string value)
		{
			return Uri.EscapeDataString(scheme + "::" + value);
		}

		[Fact]
		public void ServiceGroupAndMetadataComeFromTheSmp()
		{
			X509Certificate2 accessPoint = As2Sender2Tests.MakeCertificate("CN=Access Point");
			using (Smp smp = new Smp())
			using (SessionWrapper lookup = new SessionWrapper())
			{
				string participantPath = "/" + Encode(ParticipantScheme, Participant);
				smp.Put(participantPath, "<ServiceGroup xmlns=\"http://busdox.org/serviceMetadata/publishing/1.0/\"/>");
				smp.Put(participantPath + "/services/" + Encode(DocumentScheme, Document), Metadata(Document, Process,
					"<RequireBusinessLevelSignature>false</RequireBusinessLevelSignature>"
					+ "<Certificate>" + Convert.ToBase64String(accessPoint.RawData) + "</Certificate>"
					+ "<ServiceDescription>Test access point</ServiceDescription>"
					+ "<TechnicalContactUrl>https://ap.example.com/contact</TechnicalContactUrl>"));

				// The SML domain setting takes the SMP's URL directly in place of a DNS lookup.
				lookup.SetPrivateKeyPolicy(smp.Url);
				lookup.SetHostName(Participant);
				lookup.SetUserName(ParticipantScheme);
				// ResetState reads the participant's service group.
				lookup.ResetState();
				Assert.Equal(1, lookup.GetHeaderCount());
				Assert.Equal(Document, lookup.GetHeaderName(0));
				Assert.Equal(DocumentScheme, lookup.GetHeaderValue(0));

				// SendCommand reads the service metadata of one document.
				lookup.SendCommand(Document, DocumentScheme);
				Assert.Equal(1, lookup.GetTimeout());
				lookup.SetPort(0);
				Assert.Equal(Process, lookup.GetLocalPath());
				Assert.Equal(1, lookup.GetKeyCount());
				Assert.Equal(Endpoint, lookup.GetKeySerial(0));
				Assert.Equal("peppol-transport-as4-v2_0", lookup.GetKeyIssuer(0));
				Assert.Equal(accessPoint.RawData, lookup.GetKeyBytes(0));
				Assert.Equal("Test access point", lookup.GetKeyDescription(0));
			}
		}

		[Fact]
		public void UnknownParticipantGetsTheSmpsNotFound()
		{
			using (Smp smp = new Smp())
			using (SessionWrapper lookup = new SessionWrapper())
			{
				lookup.SetPrivateKeyPolicy(smp.Url);
				lookup.SetHostName(Participant);
				lookup.SetUserName(ParticipantScheme);
				CryptoException error = Assert.Throws<CryptoException>(() => lookup.ResetState());
				Assert.Contains("404", error.Message);
				Assert.Equal(0, lookup.GetHeaderCount());
			}
		}

		[Fact]
		public void SecondDocumentLookupReadsThatDocumentsMetadata()
		{
			const string CreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2::CreditNote##urn:cen.eu:en16931:2017::2.1";
			const string CreditProcess = "urn:fdc:peppol.eu:2017:poacc:credit:01:1.0";
			using (Smp smp = new Smp())
			using (SessionWrapper lookup = new SessionWrapper())
			{
				string participantPath = "/" + Encode(ParticipantScheme, Participant);
				smp.Put(participantPath, "<ServiceGroup xmlns=\"http://busdox.org/serviceMetadata/publishing/1.0/\"/>");
				smp.Put(participantPath + "/services/" + Encode(DocumentScheme, Document), Metadata(Document, Process));
				smp.Put(participantPath + "/services/" + Encode(DocumentScheme, CreditNote), Metadata(CreditNote, CreditProcess));
				lookup.SetPrivateKeyPolicy(smp.Url);
				lookup.SetHostName(Participant);
				lookup.SetUserName(ParticipantScheme);

				lookup.SendCommand(Document, DocumentScheme);
				lookup.SetPort(lookup.GetTimeout() - 1);
				Assert.Equal(Process, lookup.GetLocalPath());

				// The second lookup fetches the credit note's metadata, not the invoice's again.
				lookup.SendCommand(CreditNote, DocumentScheme);
				lookup.SetPort(lookup.GetTimeout() - 1);
				Assert.Equal(CreditProcess, lookup.GetLocalPath());
			}
		}

		[Fact]
		public void ClearedFirewallNoLongerCarriesTheLookup()
		{
			System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			closed.Start();
			int closedPort = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			using (Smp smp = new Smp())
			using (SessionWrapper lookup = new SessionWrapper())
			{
				smp.Put("/" + Encode(ParticipantScheme, Participant), "<ServiceGroup xmlns=\"http://busdox.org/serviceMetadata/publishing/1.0/\"/>");
				lookup.SetPrivateKeyPolicy(smp.Url);
				lookup.SetHostName(Participant);
				lookup.SetUserName(ParticipantScheme);
				// A firewall on a closed port, then ClearCertificate removes it again: the lookup goes
				// straight to the SMP, and the proxy endpoint set meanwhile stays.
				lookup.SetProxyType(1);
				lookup.SetProxyHost("127.0.0.1");
				lookup.SetProxyPort(closedPort);
				lookup.SetEndpointInfo("proxy.example.com", 3128);
				lookup.ClearCertificate();
				Assert.Equal(3128, lookup.GetProxyAuthPort());
				lookup.ClearEndpointInfo();
				lookup.ResetState();
				Assert.Equal(0, lookup.GetHeaderCount());
			}
		}

		// The signed service metadata of one document and process; endpointDetails follow the
		// endpoint's address.
		private static string Metadata(string document, string process, string endpointDetails = "")
		{
			return "<SignedServiceMetadata xmlns=\"http://busdox.org/serviceMetadata/publishing/1.0/\" xmlns:id=\"http://busdox.org/transport/identifiers/1.0/\" xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">"
				+ "<ServiceMetadata><ServiceInformation>"
				+ "<id:ParticipantIdentifier scheme=\"" + ParticipantScheme + "\">" + Participant + "</id:ParticipantIdentifier>"
				+ "<id:DocumentIdentifier scheme=\"" + DocumentScheme + "\">" + document + "</id:DocumentIdentifier>"
				+ "<ProcessList><Process><id:ProcessIdentifier scheme=\"cenbii-procid-ubl\">" + process + "</id:ProcessIdentifier>"
				+ "<ServiceEndpointList><Endpoint transportProfile=\"peppol-transport-as4-v2_0\">"
				+ "<wsa:EndpointReference><wsa:Address>" + Endpoint + "</wsa:Address></wsa:EndpointReference>"
				+ endpointDetails
				+ "</Endpoint></ServiceEndpointList></Process></ProcessList>"
				+ "</ServiceInformation></ServiceMetadata></SignedServiceMetadata>";
		}
	}
}
