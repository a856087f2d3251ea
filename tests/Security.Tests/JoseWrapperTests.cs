using System;
using System.Security.Cryptography;
using System.Text;
using JsonDocument = System.Text.Json.JsonDocument;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class JoseWrapperTests
	{
		private static byte[] FromBase64Url(string text)
		{
			text = text.Replace('-', '+').Replace('_', '/');
			return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
		}

		[Fact]
		public void Hs256TokenCarriesAnHmacThatDotNetRecomputes()
		{
			byte[] secret = Encoding.ASCII.GetBytes("a 256-bit secret for HMAC-SHA256");
			using (JoseWrapper jwt = new JoseWrapper())
			{
				jwt.SetSigningAlgorithmName("HS256");
				jwt.SetSecret(secret);
				// SetTag sets the issuer and SetScope the token id; RefreshSession signs.
				jwt.SetTag("joe");
				jwt.SetScope("id-42");
				jwt.RefreshSession();
				string[] parts = jwt.Purpose().Split('.');
				Assert.Equal(3, parts.Length);

				byte[] mac = HMACSHA256.HashData(secret, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
				Assert.Equal(mac, FromBase64Url(parts[2]));
				using (JsonDocument header = JsonDocument.Parse(FromBase64Url(parts[0])))
				{
					Assert.Equal("HS256", header.RootElement.GetProperty("alg").GetString());
				}
				using (JsonDocument claims = JsonDocument.Parse(FromBase64Url(parts[1])))
				{
					Assert.Equal("joe", claims.RootElement.GetProperty("iss").GetString());
					Assert.Equal("id-42", claims.RootElement.GetProperty("jti").GetString());
				}
			}
		}

		[Fact]
		public void JweWithAnIterationCountBeyondIntRangeFailsWithTheComponentError()
		{
			string header = Convert.ToBase64String(Encoding.ASCII.GetBytes("{\"p2c\":99999999999,\"alg\":\"PBES2-HS256+A128KW\",\"enc\":\"A128GCM\",\"p2s\":\"AAAAAAAAAAAAAAAAAAAAAA\"}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			JweEncryptor jwe = new JweEncryptor(null, new object());
			jwe.SetKeyPassword("secret");
			jwe.SetInputBytes(Encoding.ASCII.GetBytes(header + ".AAAA.AAAA.AAAA.AAAA"));
			PgpException error = Assert.Throws<PgpException>(() => jwe.Decrypt());
			Assert.Contains("p2c", error.Message);
		}

		[Fact]
		public void ClonedCustomHeaderChangesAloneWhenRenamed()
		{
			CustomHeader header = new CustomHeader("kid", "key-1");
			CustomHeader copy = (CustomHeader)header.Clone();
			copy.Name("cty");
			copy.Value("JWT");
			Assert.Equal("kid", header.Name());
			Assert.Equal("key-1", header.Value());
		}
	}
}
