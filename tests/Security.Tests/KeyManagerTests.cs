using System;
using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Org.BouncyCastle.Crypto.Digests;
using Xunit;

namespace Security.Tests
{
	public class KeyManagerTests
	{
		private static byte[] Field(byte[] message, int at)
		{
			return message.AsSpan(BitConverter.ToInt32(message, at + 4), BitConverter.ToUInt16(message, at)).ToArray();
		}

		[Fact]
		public void NtlmResponseCarriesTheNtlmV2ProofOfThePassword()
		{
			// .NET answers NTLM itself (no GSSAPI NTLM mechanism is installed here).
			AppContext.SetSwitch("System.Net.Security.UseManagedNtlm", true);
			byte[] serverChallenge = Convert.FromHexString("0123456789ABCDEF");
			byte[] domain = Encoding.Unicode.GetBytes("DOMAIN");
			// Target info: NetBIOS domain and computer names, timestamp, end of list.
			byte[] targetInfo = new byte[2 * (4 + domain.Length) + 12 + 4];
			int at = 0;
			for (ushort id = 2; id >= 1; id--, at += 4 + domain.Length)
			{
				BitConverter.GetBytes(id).CopyTo(targetInfo, at);
				BitConverter.GetBytes((ushort)domain.Length).CopyTo(targetInfo, at + 2);
				domain.CopyTo(targetInfo, at + 4);
			}
			BitConverter.GetBytes((ushort)7).CopyTo(targetInfo, at);
			BitConverter.GetBytes((ushort)8).CopyTo(targetInfo, at + 2);
			BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()).CopyTo(targetInfo, at + 4);
			byte[] challenge = new byte[56 + domain.Length + targetInfo.Length];
			Encoding.ASCII.GetBytes("NTLMSSP\0").CopyTo(challenge, 0);
			challenge[8] = 2;
			BitConverter.GetBytes((ushort)domain.Length).CopyTo(challenge, 12);
			BitConverter.GetBytes((ushort)domain.Length).CopyTo(challenge, 14);
			BitConverter.GetBytes(56).CopyTo(challenge, 16);
			BitConverter.GetBytes(0xE28A8235u).CopyTo(challenge, 20);
			serverChallenge.CopyTo(challenge, 24);
			BitConverter.GetBytes((ushort)targetInfo.Length).CopyTo(challenge, 40);
			BitConverter.GetBytes((ushort)targetInfo.Length).CopyTo(challenge, 42);
			BitConverter.GetBytes(56 + domain.Length).CopyTo(challenge, 44);
			challenge[48] = 10; challenge[50] = 0x61; challenge[51] = 0x4A; challenge[55] = 15;
			domain.CopyTo(challenge, 56);
			targetInfo.CopyTo(challenge, 56 + domain.Length);

			using (KeyManager ntlm = new KeyManager())
			{
				ntlm.SetNtlmVersionIndex(2);
				ntlm.SetKeyInfoName("User");
				ntlm.SetPassword("Password");
				// ResetKey builds the negotiate token; ValidateKey answers the challenge.
				ntlm.ResetKey();
				byte[] negotiate = Convert.FromBase64String(Encoding.ASCII.GetString(ntlm.GetRawKey()));
				Assert.Equal(1, negotiate[8]);
				ntlm.SetKeyData(Encoding.ASCII.GetBytes(Convert.ToBase64String(challenge)));
				ntlm.ValidateKey();
				byte[] response = Convert.FromBase64String(Encoding.ASCII.GetString(ntlm.GetEncodedKey()));
				Assert.Equal(3, response[8]);

				byte[] ntResponse = Field(response, 20);
				string userDomain = Encoding.Unicode.GetString(Field(response, 36)).ToUpperInvariant() + Encoding.Unicode.GetString(Field(response, 28));
				MD4Digest md4 = new MD4Digest();
				byte[] password = Encoding.Unicode.GetBytes("Password");
				byte[] ntHash = new byte[16];
				md4.BlockUpdate(password, 0, password.Length);
				md4.DoFinal(ntHash, 0);
				byte[] ntowf2 = HMACMD5.HashData(ntHash, Encoding.Unicode.GetBytes(userDomain));
				byte[] proofInput = new byte[8 + ntResponse.Length - 16];
				serverChallenge.CopyTo(proofInput, 0);
				Array.Copy(ntResponse, 16, proofInput, 8, ntResponse.Length - 16);
				Assert.Equal(ntResponse[..16], HMACMD5.HashData(ntowf2, proofInput));
			}
		}
	}
}
