using System;
using Ixvazo;
using Xunit;
using Text = System.Text.Encoding;

namespace Security.Tests
{
	public class TranscoderEncodingTests
	{
		/// <summary>
		/// Flush encodes the plain bytes and Reset decodes the encoded ones. Vectors: RFC 4648
		/// (Base64, base64url, hex), RFC 2045 (quoted-printable), the uuencode and yEnc rules,
		/// the form encoding of URLs and RFC 3492 (Punycode).
		/// </summary>
		[Theory]
		[InlineData(Transcoder.Base64, "666F6F626172", "Zm9vYmFy")]
		[InlineData(Transcoder.Base64Url, "FBFF", "-_8=")]
		[InlineData(Transcoder.Hex, "666F6F626172", "666F6F626172")]
		[InlineData(Transcoder.QuotedPrintable, "636166C3A9203D2031", "caf=C3=A9 =3D 1")]
		[InlineData(Transcoder.UuEncoding, "436174", "begin 644 cat.txt\r\n#0V%T\r\n`\r\nend\r\n")]
		[InlineData(Transcoder.YEncoding, "00D6E013", "=ybegin line=76 size=4 name=cat.txt\r\n*=@=J=}\r\n=yend size=4\r\n")]
		[InlineData(Transcoder.Url, "6120622663C3A92F", "a+b%26c%C3%A9%2F")]
		[InlineData(Transcoder.Punycode, "62C3BC636865722E6578616D706C65", "xn--bcher-kva.example")]
		public void EncodingsFollowTheirVectorsBothWays(int coding, string plainHex, string encoded)
		{
			using (Transcoder transcoder = new Transcoder())
			{
				transcoder.SetCodingIndex(coding);
				// SetDelimiter names the file and SetPermissions gives the mode of the uuencode and
				// yEnc headers.
				transcoder.SetDelimiter("cat.txt");
				transcoder.SetPermissions("644");
				transcoder.WriteBytes(Convert.FromHexString(plainHex));
				transcoder.Flush();
				Assert.Equal(encoded, Text.Latin1.GetString(transcoder.GetEncodedBytes()));

				transcoder.WriteBytes(new byte[0]);
				transcoder.WriteRawBytes(Text.Latin1.GetBytes(encoded));
				transcoder.Reset();
				Assert.Equal(plainHex, Convert.ToHexString(transcoder.GetOutputBytes()));
			}
		}

		/// <summary>RFC 1321, FIPS 180 and RFC 2202 test case 2; hashes give the raw digest.</summary>
		[Theory]
		[InlineData(Transcoder.Md5Hash, "abc", "900150983cd24fb0d6963f7d28e17f72")]
		[InlineData(Transcoder.Sha1Hash, "abc", "a9993e364706816aba3e25717850c26c9cd0d89d")]
		[InlineData(Transcoder.Sha256Hash, "abc", "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
		[InlineData(Transcoder.Hmac, "what do ya want for nothing?", "effcdf6ae5eb2fa2d27416d5f184df9c259a7c79")]
		public void HashesFollowPublishedVectors(int coding, string data, string digest)
		{
			using (Transcoder transcoder = new Transcoder())
			{
				transcoder.SetCodingIndex(coding);
				transcoder.Resolve("HMACKey=Jefe");
				transcoder.WriteText(data);
				transcoder.Flush();
				Assert.Equal(digest, Convert.ToHexString(transcoder.GetEncodedBytes()).ToLowerInvariant());
			}
		}

		[Theory]
		[InlineData(Transcoder.Hex, "0G")]
		[InlineData(Transcoder.Base64, "Zm9v!")]
		[InlineData(Transcoder.Punycode, "xn--a-")]
		[InlineData(Transcoder.Sha256Hash, "ba7816bf")]
		public void BadEncodedInputIsACryptoException(int coding, string encoded)
		{
			using (Transcoder transcoder = new Transcoder())
			{
				transcoder.SetCodingIndex(coding);
				transcoder.WriteRawText(encoded);
				Assert.Throws<CryptoException>(() => transcoder.Reset());
			}
		}
	}
}
