using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	// Against the .ci/servers/12-net.sh slapd on 127.0.0.1:10389 (suffix dc=security,dc=test).
	public class LdapClientTests
	{
		const string Admin = "cn=admin,dc=security,dc=test";
		const string People = "ou=people,dc=security,dc=test";

		// Each search entry arrives with its attributes in the client's attribute list.
		class EntrySink : TransferSinkBase
		{
			public LdapClient Client;
			public List<string> Entries = new List<string>();

			public override void OnPeerJoined(int messageId, string dn)
			{
				string entry = dn;
				for (int i = 0; i < Client.GetAttributeCount(); i++)
				{
					entry += " " + Client.GetAttributeName(i) + "=" + Client.GetAttributeValue(i);
				}
				Entries.Add(entry);
			}
		}

		static LdapClient Bound(EntrySink sink, string password)
		{
			LdapClient ldap = new LdapClient(sink);
			sink.Client = ldap;
			ldap.SetClientCertificatePath("127.0.0.1");
			ldap.SetClientCertificateFlags(10389);
			ldap.SetBaseDn(Admin);
			ldap.SetCustomFilter(password);
			ldap.Bind();
			return ldap;
		}

		static string Search(LdapClient ldap, EntrySink sink, string filter)
		{
			sink.Entries.Clear();
			ldap.SetBaseDn(People);
			ldap.ClearAttributes();
			// ModifyEntry sends a search with the filter under the base DN.
			ldap.ModifyEntry(filter);
			Assert.Equal(0, ldap.GetRetryCount());
			return string.Join("\n", sink.Entries);
		}

		[Fact]
		public void AddSearchModifyDelete()
		{
			EntrySink sink = new EntrySink();
			string dn = "cn=jobs," + People;
			using (LdapClient ldap = Bound(sink, "adminpw"))
			{
				Assert.Equal(0, ldap.GetRetryCount());
				// Connect sends an add request for the base DN with the attribute list.
				ldap.SetBaseDn(dn);
				ldap.ClearAttributes();
				ldap.AddAttributeValue("objectClass", "inetOrgPerson");
				ldap.AddAttributeValue("cn", "jobs");
				ldap.AddAttributeValue("sn", "Before");
				ldap.Connect();
				Assert.Equal(0, ldap.GetRetryCount());
				Assert.Equal(dn + " objectClass=inetOrgPerson cn=jobs sn=Before", Search(ldap, sink, "cn=jobs"));
				Assert.Contains("sn: Before", Process.Start(new ProcessStartInfo("ldapsearch", "-x -LLL -H ldap://127.0.0.1:10389 -b " + dn + " sn") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd());

				// Flush sends a modify request; 2 is LDAP's replace operation.
				ldap.SetBaseDn(dn);
				ldap.ClearAttributes();
				ldap.AddAttributeTyped("sn", "After", 2);
				ldap.Flush();
				Assert.Equal(0, ldap.GetRetryCount());
				Assert.Equal(dn + " objectClass=inetOrgPerson cn=jobs sn=After", Search(ldap, sink, "cn=jobs"));

				// StartTls sends a delete request for the base DN.
				ldap.SetBaseDn(dn);
				ldap.StartTls();
				Assert.Equal(0, ldap.GetRetryCount());
				Assert.Equal("", Search(ldap, sink, "cn=jobs"));
				ldap.Cancel();
			}
		}

		[Fact]
		public void PasswordModifyExtendedRequestCarriesItsValue()
		{
			EntrySink sink = new EntrySink();
			string dn = "cn=exop," + People;
			using (LdapClient ldap = Bound(sink, "adminpw"))
			{
				ldap.SetBaseDn(dn);
				ldap.ClearAttributes();
				ldap.AddAttributeValue("objectClass", "inetOrgPerson");
				ldap.AddAttributeValue("cn", "exop");
				ldap.AddAttributeValue("sn", "Exop");
				ldap.AddAttributeValue("userPassword", "oldpw");
				ldap.Connect();
				Assert.Equal(0, ldap.GetRetryCount());
				try
				{
					// RFC 3062 password modify: the value is SEQUENCE { [0] userIdentity, [2] newPasswd },
					// sent as the request's [1] requestValue.
					byte[] user = System.Text.Encoding.ASCII.GetBytes(dn), password = System.Text.Encoding.ASCII.GetBytes("newpw");
					List<byte> value = new List<byte> { 0x30, (byte)(4 + user.Length + password.Length), 0x80, (byte)user.Length };
					value.AddRange(user);
					value.Add(0x82);
					value.Add((byte)password.Length);
					value.AddRange(password);
					ldap.SendRequest("1.3.6.1.4.1.4203.1.11.1", value.ToArray());
					Assert.Equal(0, ldap.GetRetryCount());
					Process check = Process.Start(new ProcessStartInfo("ldapwhoami", "-x -H ldap://127.0.0.1:10389 -D " + dn + " -w newpw") { RedirectStandardOutput = true });
					check.WaitForExit();
					Assert.Equal(0, check.ExitCode);
				}
				finally
				{
					// StartTls sends a delete request for the base DN.
					ldap.SetBaseDn(dn);
					ldap.StartTls();
				}
			}
		}

		[Fact]
		public void MoveKeepsRdnWithEscapedComma()
		{
			EntrySink sink = new EntrySink();
			string rdn = "cn=Mover\\, Rdn", dn = rdn + "," + People, moved = rdn + ",dc=security,dc=test";
			using (LdapClient ldap = Bound(sink, "adminpw"))
			{
				ldap.SetBaseDn(dn);
				ldap.ClearAttributes();
				ldap.AddAttributeValue("objectClass", "inetOrgPerson");
				ldap.AddAttributeValue("cn", "Mover, Rdn");
				ldap.AddAttributeValue("sn", "Mover");
				ldap.Connect();
				Assert.Equal(0, ldap.GetRetryCount());
				try
				{
					// AddEntry sends a modifyDN request with the base DN's first RDN and the new superior.
					ldap.AddEntry("dc=security,dc=test");
					Assert.Equal(0, ldap.GetRetryCount());
					// StartTls sends a delete request for the base DN.
					ldap.SetBaseDn(moved);
					ldap.StartTls();
					Assert.Equal(0, ldap.GetRetryCount());
				}
				finally
				{
					ldap.SetBaseDn(dn);
					ldap.StartTls();
				}
			}
		}

		[Fact]
		public void WrongPasswordGetsInvalidCredentials()
		{
			using (LdapClient ldap = Bound(new EntrySink(), "wrong"))
			{
				Assert.Equal(49, ldap.GetRetryCount());
				Assert.Equal("[invalid credentials]", ldap.GetDistinguishedName());
			}
		}
	}
}
