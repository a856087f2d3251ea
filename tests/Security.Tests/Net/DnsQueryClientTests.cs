using System;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	// Against the .ci/servers/12-net.sh dnsmasq on 127.0.0.1:10053 (zone security.test).
	public class DnsQueryClientTests
	{
		static string Query(DnsQueryClient dns, int type, string name, string field)
		{
			dns.SetQueryType(type);
			dns.Query(name);
			string result = dns.GetRetryCount() + " " + dns.GetErrorText();
			for (int i = 0; i < dns.AttachCurrentThread().GetCount(); i++)
			{
				result += " " + dns.GetRecordValue(i, field);
			}
			return result;
		}

		[Fact]
		public void AMxAndTxtRecordsAndMissingName()
		{
			using (DnsQueryClient dns = new DnsQueryClient(null, new object()))
			{
				// The server and port settings point the client at the local dnsmasq.
				dns.SetReplyName("127.0.0.1");
				dns.SetDelay(10053);
				dns.SetTimeoutSeconds(10);

				Assert.Equal("0 OK 127.0.0.5", Query(dns, DnsRecord.TypeA, "www.security.test", "ADDRESS"));
				Assert.Equal("0 OK mail.security.test", Query(dns, DnsRecord.TypeMx, "security.test", "EXCHANGE"));
				Assert.Equal("0 OK 10", Query(dns, DnsRecord.TypeMx, "security.test", "PREFERENCE"));
				Assert.Equal("0 OK v=spf1 -all", Query(dns, DnsRecord.TypeTxt, "security.test", "TXT"));
				Assert.Equal("100 No records were found.", Query(dns, DnsRecord.TypeA, "missing.security.test", "ADDRESS"));
			}
		}

		[Fact]
		public void BothFieldsOfOneMxRecord()
		{
			using (DnsQueryClient dns = new DnsQueryClient(null, new object()))
			{
				dns.SetReplyName("127.0.0.1");
				dns.SetDelay(10053);
				dns.SetTimeoutSeconds(10);
				dns.SetQueryType(DnsRecord.TypeMx);
				dns.Query("security.test");
				Assert.Equal("10", dns.GetRecordValue(0, "PREFERENCE"));
				Assert.Equal("mail.security.test", dns.GetRecordValue(0, "EXCHANGE"));
			}
		}

		[Fact]
		public void AaaaRecordWithAMappedIpv4Address()
		{
			// The rdata of an AAAA answer for ::ffff:192.0.2.1.
			byte[] answer = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 255, 255, 192, 0, 2, 1 };
			DnsRecord record = new DnsRecord(answer, 0, answer.Length, "v4.security.test", 60, DnsRecord.TypeAaaa);
			Assert.Equal("::FFFF:192.0.2.1", System.Text.Encoding.ASCII.GetString(record.GetFieldDataByName("ADDRESS")));
		}
	}
}
