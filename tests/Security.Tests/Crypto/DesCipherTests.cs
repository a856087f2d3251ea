using System;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class DesCipherTests
	{
		private static byte[] EncryptEcb(CipherProcessor cipher, string key, string plain)
		{
			cipher.SetCipherMode(CipherProcessor.ModeEcb);
			cipher.SetPaddingMode(CipherProcessor.PaddingNone2);
			cipher.SetKey(Convert.FromHexString(key));
			return cipher.EncryptBytes(Convert.FromHexString(plain), true);
		}

		[Fact]
		public void DesFollowsTheFips81EcbExample()
		{
			using (IndexedSegmentCollection des = new IndexedSegmentCollection(null, new object()))
			{
				// "Now is the time for all " under key 0123456789ABCDEF.
				byte[] cipherText = EncryptEcb(des, "0123456789ABCDEF", "4E6F77206973207468652074696D6520666F7220616C6C20");
				Assert.Equal("3FA40E8A984D48156A271787AB8883F9893D51EC4B563B53", Convert.ToHexString(cipherText));
				Assert.Equal("4E6F77206973207468652074696D6520666F7220616C6C20", Convert.ToHexString(des.DecryptBytes(cipherText, true)));
			}
		}

		[Fact]
		public void TripleDesFollowsTheSp80067Example()
		{
			using (Key192Cipher tripleDes = new Key192Cipher(null, new object()))
			{
				// "The qufck brown fox jump" under the three keys of the example.
				byte[] cipherText = EncryptEcb(tripleDes, "0123456789ABCDEF23456789ABCDEF01456789ABCDEF0123", "54686520717566636B2062726F776E20666F78206A756D70");
				Assert.Equal("A826FD8CE53B855FCCE21C8112256FE668D5C05DD9B6B900", Convert.ToHexString(cipherText));
				Assert.Equal("54686520717566636B2062726F776E20666F78206A756D70", Convert.ToHexString(tripleDes.DecryptBytes(cipherText, true)));
			}
		}

		[Fact]
		public void IncludedIvSplitAcrossCallsIsKept()
		{
			byte[] key = Convert.FromHexString("0123456789ABCDEF");
			byte[] plain = Convert.FromHexString("4E6F77206973207468652074696D6520666F7220616C6C20");
			using (IndexedSegmentCollection des = new IndexedSegmentCollection(null, new object()))
			{
				des.SetCipherMode(CipherProcessor.ModeCbc);
				des.SetPaddingMode(CipherProcessor.PaddingPkcs7);
				des.SetIncludeIv(true);
				des.SetKey(key);
				byte[] cipherText = des.EncryptBytes(plain, true);
				// The first chunk holds only part of the 8-byte IV.
				Assert.Empty(des.DecryptBytes(cipherText[..3], false));
				Assert.Equal(plain, des.DecryptBytes(cipherText[3..], true));
			}
		}
	}
}
