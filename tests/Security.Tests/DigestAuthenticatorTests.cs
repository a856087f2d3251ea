using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class DigestAuthenticatorTests
	{
		private static string Md5Hex(string text)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();
		}

		private static string Field(string header, string name)
		{
			return Regex.Match(header, name + "=\"?([^\",]*)").Groups[1].Value;
		}

		[Fact]
		public void AuthorizationHeaderCarriesTheRfc2617Response()
		{
			DigestAuthenticator digest = new DigestAuthenticator();
			digest.SetCredentials("Mufasa", "Circle Of Life");
			digest.SetRequestInfo("GET", "/dir/index.html", null);
			digest.ParseChallenge("Digest realm=\"testrealm@host.com\", qop=\"auth,auth-int\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\", opaque=\"5ccc069c403ebaf9f0171e9517f40e41\"");
			string header = digest.BuildAuthorizationHeader();

			Assert.Equal("auth", Field(header, "qop"));
			Assert.Equal("00000001", Field(header, "nc"));
			string cnonce = Field(header, "cnonce");
			string ha1 = Md5Hex("Mufasa:testrealm@host.com:Circle Of Life");
			string ha2 = Md5Hex("GET:/dir/index.html");
			string expected = Md5Hex(ha1 + ":dcd98b7102dd2f0e8b11d0f600bfb0c093:00000001:" + cnonce + ":auth:" + ha2);
			Assert.Equal(expected, Field(header, "response"));
			Assert.Equal("5ccc069c403ebaf9f0171e9517f40e41", Field(header, "opaque"));
		}

		[Fact]
		public void ChallengeWithoutQopUsesTheRfc2069Form()
		{
			DigestAuthenticator digest = new DigestAuthenticator();
			digest.SetCredentials("Mufasa", "CircleOfLife");
			digest.SetRequestInfo("GET", "/dir/index.html", null);
			digest.ParseChallenge("Digest realm=\"testrealm@host.com\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\"");
			string ha1 = Md5Hex("Mufasa:testrealm@host.com:CircleOfLife");
			string ha2 = Md5Hex("GET:/dir/index.html");
			Assert.Equal(Md5Hex(ha1 + ":dcd98b7102dd2f0e8b11d0f600bfb0c093:" + ha2), digest.ComputeResponseDigest());
		}
	}
}
