using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	// AS3 over the vsftpd that .ci/servers/11-as3-ftp.sh starts on 127.0.0.1:10021 (user as3test).
	public class SecureMessageSettingsTests
	{
		private const string Edi = "ISA*00*          *00*          *ZZ*SENDER*ZZ*RECEIVER~";

		[Fact]
		public void SignedEncryptedMessageIsPickedUpAndItsSignedMdnVerified()
		{
			X509Certificate2 senderCert = As2Sender2Tests.MakeCertificate("CN=AS3 Sender");
			X509Certificate2 receiverCert = As2Sender2Tests.MakeCertificate("CN=AS3 Receiver");
			string name = "as3-" + Guid.NewGuid().ToString("N");
			using (SecureMessageSettings sender = new SecureMessageSettings())
			using (SecureTransferClient2 receiver = new SecureTransferClient2())
			{
				sender.SetSmimeKeyAliasName("127.0.0.1");
				sender.SetSmimeMode(10021);
				sender.SetSmimeSubjectPrefix("as3test");
				sender.SetReplyTo("as3pass");
				sender.SetContentType("SENDER");
				sender.SetSignatureAlgorithm("RECEIVER");
				sender.AddSmimeSignerWithByteId(3, senderCert.Export(X509ContentType.Pfx, "pw"), "pw", "*");
				sender.AddSmimeKeyBytes(receiverCert.RawData);
				sender.AddSmimeKeyFromData(receiverCert.RawData);
				sender.SetMessageId("sender@example.com");
				sender.AddSignerWithCertificate(Encoding.ASCII.GetBytes(Edi), "application/edi-x12");
				// CloseSmime logs on, ReceiveSmime uploads the AS3 message.
				sender.CloseSmime();
				sender.ReceiveSmime(name + ".as3");

				receiver.SetText51("127.0.0.1");
				receiver.SetInt5(10021);
				receiver.SetText162("as3test");
				receiver.SetText49("as3pass");
				receiver.AddEntryBytesFirst(3, receiverCert.Export(X509ContentType.Pfx, "pw"), "pw", "*");
				receiver.AddDescriptorFromBytes(senderCert.RawData);
				// ResetCoreAlt logs on, SetText168 fetches the message, ClearCoreAlt decrypts,
				// verifies and builds the MDN, SetText169 uploads it.
				receiver.ResetCoreAlt();
				receiver.SetText168(name + ".as3");
				receiver.ClearCoreAlt();
				receiver.SetText169(name + ".as3-mdn");

				// SendSmime fetches the MDN and verifies its signature and MIC.
				sender.SendSmime(name + ".as3-mdn");
				Assert.Equal("SENDER", receiver.GetHeaderValue());
				Assert.EndsWith("automatic-action/MDN-sent-automatically; processed", sender.GetEncryptionKeyIdentifier().Split('\n').First(l => l.StartsWith("Disposition:")).Trim());
				// ProcessSmimeInput deletes a remote file.
				sender.ProcessSmimeInput(name + ".as3");
				sender.ProcessSmimeInput(name + ".as3-mdn");
			}
		}

		[Fact]
		public void SettingsHandledByTheBaseReadBackTheirValues()
		{
			using (SecureMessageSettings sender = new SecureMessageSettings())
			using (SecureTransferClient2 receiver = new SecureTransferClient2())
			{
				sender.FormatSmimeValue("LogOptions=Info,Debug");
				Assert.Equal("info,debug", sender.FormatSmimeValue("LogOptions"));
				receiver.ResolveText("RequireSign=true");
				Assert.Equal("True", receiver.ResolveText("RequireSign"));
			}
		}

		[Fact]
		public void WrongFtpPasswordGetsTheServersRefusal()
		{
			using (SecureTransferClient2 receiver = new SecureTransferClient2())
			{
				receiver.SetText51("127.0.0.1");
				receiver.SetInt5(10021);
				receiver.SetText162("as3test");
				receiver.SetText49("wrong");
				CryptoException error = Assert.Throws<CryptoException>(() => receiver.ResetCoreAlt());
				Assert.Contains("530", error.Message);
			}
		}
	}
}
