using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class CipherOptionsTests
	{
		[Fact]
		public void Rc4EncryptsTheKnownVectorAndDecryptsItBack()
		{
			using (CipherOptions rc4 = new CipherOptions())
			{
				rc4.SetSalt(Encoding.ASCII.GetBytes("Key"));
				byte[] cipherText = rc4.Encrypt(Encoding.ASCII.GetBytes("Plaintext"));
				Assert.Equal("BBF316E8D940AF0AD3", System.Convert.ToHexString(cipherText));
				Assert.Equal("Plaintext", Encoding.ASCII.GetString(rc4.Decrypt(cipherText)));
			}
		}
	}
}
