using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// RC2 block primitive behind LegacyBlockCipher, run on the platform's RC2 in ECB mode. The
	/// schedule returned by ExpandKey carries the key bytes, one per entry; the platform cipher
	/// for a schedule is created once and reused. Effective key bits equal the key length.
	/// </summary>
	internal sealed class LegacyCipherCore : LegacyBlockCipher
	{
		private static readonly ConditionalWeakTable<ushort[], RC2> Ciphers = new ConditionalWeakTable<ushort[], RC2>();

		internal static ushort[] ExpandKey(byte[] key)
		{
			ushort[] schedule = new ushort[key.Length];
			for (int i = 0; i < key.Length; i++)
			{
				schedule[i] = key[i];
			}
			return schedule;
		}

		private static RC2 GetCipher(ushort[] schedule)
		{
			return Ciphers.GetValue(schedule, s =>
			{
				byte[] key = new byte[s.Length];
				for (int i = 0; i < s.Length; i++)
				{
					key[i] = (byte)s[i];
				}
				try
				{
					RC2 cipher = RC2.Create();
					cipher.KeySize = key.Length * 8;
					cipher.EffectiveKeySize = key.Length * 8;
					cipher.Key = key;
					return cipher;
				}
				catch (CryptographicException ex)
				{
					throw new CryptoException2("RC2 key is not supported: " + ex.Message);
				}
			});
		}

		internal static void EncryptBlock(byte[] block, ushort[] schedule)
		{
			byte[] result = GetCipher(schedule).EncryptEcb(new ReadOnlySpan<byte>(block, 0, 8), PaddingMode.None);
			Array.Copy(result, 0, block, 0, 8);
		}

		internal static void DecryptBlock(byte[] block, ushort[] schedule)
		{
			byte[] result = GetCipher(schedule).DecryptEcb(new ReadOnlySpan<byte>(block, 0, 8), PaddingMode.None);
			Array.Copy(result, 0, block, 0, 8);
		}
	}
}
