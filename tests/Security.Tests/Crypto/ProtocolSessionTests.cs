using System;
using Ixvazo;
using Org.BouncyCastle.Asn1;
using Xunit;
using Asn1Sequence = Org.BouncyCastle.Asn1.Asn1Sequence;

namespace Security.Tests
{
	/// <summary>
	/// Against the MIT KDC that .ci/servers/07-kerberos.sh starts: realm SECURITY.TEST on
	/// 127.0.0.1:10088, user testuser (password UserPassword1, pre-authentication required) and
	/// service HTTP/service.security.test.
	/// </summary>
	public class ProtocolSessionTests
	{
		private static ProtocolSession Session(string password)
		{
			// SetTitle sets the KDC host, SetCode its port, SetHost the user, SetTag the password
			// and SetPath the service principal; Flush gets the service ticket.
			ProtocolSession kerberos = new ProtocolSession();
			kerberos.SetTitle("127.0.0.1");
			kerberos.SetCode(10088);
			kerberos.SetLimit(10);
			kerberos.SetHost("testuser@SECURITY.TEST");
			kerberos.SetTag(password);
			kerberos.SetPath("HTTP/service.security.test");
			return kerberos;
		}

		[Fact]
		public void ServiceTicketComesFromTheKdc()
		{
			using (ProtocolSession kerberos = Session("UserPassword1"))
			{
				kerberos.Flush();
				// Ticket ::= [APPLICATION 1] SEQUENCE { tkt-vno [0], realm [1], sname [2], enc-part [3] }
				Asn1TaggedObject ticket = (Asn1TaggedObject)Asn1Object.FromByteArray(kerberos.GetBytes());
				Assert.Equal(Asn1Tags.Application, ticket.TagClass);
				Assert.Equal(1, ticket.TagNo);
				Asn1Sequence fields = (Asn1Sequence)ticket.GetBaseObject().ToAsn1Object();
				Assert.Equal("SECURITY.TEST", ((DerGeneralString)((Asn1TaggedObject)fields[1]).GetExplicitBaseObject()).GetString());
				Asn1Sequence sname = (Asn1Sequence)((Asn1TaggedObject)fields[2]).GetExplicitBaseObject();
				Asn1Sequence names = (Asn1Sequence)((Asn1TaggedObject)sname[1]).GetExplicitBaseObject();
				Assert.Equal("HTTP", ((DerGeneralString)names[0]).GetString());
				Assert.Equal("service.security.test", ((DerGeneralString)names[1]).GetString());
			}
		}

		[Fact]
		public void WrongPasswordGivesTheKdcErrorOverTcp()
		{
			using (ProtocolSession kerberos = Session("WrongPassword"))
			{
				kerberos.SetEnabled(true);
				CryptoException error = Assert.Throws<CryptoException>(() => kerberos.Start());
				// KDC_ERR_PREAUTH_FAILED
				Assert.Equal(24, error.ErrorCode);
				Assert.Contains("PREAUTH_FAILED", error.Message);
			}
		}
	}
}
