/*
 * Stretches a secret and a seed to any requested number of bytes. Expand chains an HMAC from the
 * seed and joins blocks of HMAC(chain value, seed). The SHA-256 and SHA-384 variants call Expand
 * directly, DeriveXorHmac XORs an MD5 and a SHA-1 expansion keyed by the two halves of the secret,
 * and DerivePbeKey runs rounds of SHA-1 then MD5 with a growing letter prefix.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class KeyDerivation
	{
		public static byte[] DeriveHmacSha256(byte[] secret, byte[] seed, int length)
		{
			KeyedHashAlgorithm keyedHashAlgorithm = CryptoUtilities.CreateKeyedHashAlgorithm("hmacsha256");
			CryptoUtilities.SetHmacKey(keyedHashAlgorithm, secret);
			return KeyDerivation.Expand(keyedHashAlgorithm, seed, length);
		}

		public static byte[] DeriveHmacSha384(byte[] secret, byte[] seed, int length)
		{
			KeyedHashAlgorithm keyedHashAlgorithm = CryptoUtilities.CreateKeyedHashAlgorithm("hmacsha384");
			CryptoUtilities.SetHmacKey(keyedHashAlgorithm, secret);
			return KeyDerivation.Expand(keyedHashAlgorithm, seed, length);
		}

		public static byte[] DeriveXorHmac(byte[] secret, byte[] seed, int length)
		{
			int secretLength = secret.Length;
			// Halves round up, so an odd-length secret shares its middle byte: 5 bytes give halves
			// of bytes 0-2 and 2-4.
			int halfLength = (int)Math.Ceiling(secretLength / 2.0);
			byte[] firstHalf = new byte[halfLength];
			byte[] secondHalf = new byte[halfLength];
			Array.Copy(secret, 0, firstHalf, 0, halfLength);
			Array.Copy(secret, secretLength - halfLength, secondHalf, 0, halfLength);
			HmacBase keyedHashAlgorithm = new Md5HmacKey(firstHalf);
			HmacBase keyedHashAlgorithm2 = new HmacSha1(secondHalf);
			byte[] md5Output = KeyDerivation.Expand(keyedHashAlgorithm, seed, length);
			byte[] sha1Output = KeyDerivation.Expand(keyedHashAlgorithm2, seed, length);
			byte[] result = new byte[md5Output.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (byte)(md5Output[i] ^ sha1Output[i]);
			}
			return result;
		}

		public static byte[] DerivePbeKey(byte[] secret, byte[] seed, int length)
		{
			HashAlgorithm md5 = CryptoUtilities.CreateHashFromProvider("MD5");
			HashAlgorithm sha1 = CryptoUtilities.CreateHashFromProvider("SHA1");
			// Round n hashes n copies of the label, which starts at 'A' (65): first 'A', then
			// 'BB', then 'CCC'.
			byte label = 65;
			byte[] result = new byte[length];
			// Holds at most 100 label bytes, which limits the loop to 100 rounds, or 1600 bytes of
			// 16-byte MD5 output.
			byte[] prefix = new byte[100];
			int prefixLength = 1;
			int remaining = result.Length;
			int offset = 0;
			while (remaining > 0)
			{
				for (int i = 0; i < prefixLength; i++)
				{
					prefix[i] = label;
				}
				sha1.Initialize();
				sha1.TransformBlock(prefix, 0, prefixLength, prefix, 0);
				sha1.TransformBlock(secret, 0, secret.Length, secret, 0);
				sha1.TransformFinalBlock(seed, 0, seed.Length);
				byte[] sha1Hash = CryptoUtilities.GetHashValue(sha1);
				md5.Initialize();
				md5.TransformBlock(secret, 0, secret.Length, secret, 0);
				md5.TransformFinalBlock(sha1Hash, 0, sha1Hash.Length);
				byte[] md5Hash = CryptoUtilities.GetHashValue(md5);
				Array.Copy(md5Hash, 0, result, offset, Math.Min(md5Hash.Length, remaining));
				// remaining can go negative on the last round; the Math.Min above has already
				// trimmed the final copy to what was left.
				remaining -= md5Hash.Length;
				offset += md5Hash.Length;
				prefixLength++;
				label += 1;
			}
			return result;
		}

		private static byte[] Expand(KeyedHashAlgorithm hmac, byte[] seed, int length)
		{
			byte[] result = new byte[length];
			byte[] previous = seed;
			int hashLength = hmac.HashSize / 8;
			// The layout is [chain value | seed]: the seed is copied once, and each round
			// overwrites only the first hashLength bytes.
			byte[] input = new byte[hashLength + seed.Length];
			Array.Copy(seed, 0, input, hashLength, seed.Length);
			int remaining = length;
			int offset = 0;
			while (remaining > 0)
			{
				// The chain starts from HMAC(seed), and each round feeds the previous chain value
				// back in.
				byte[] current = (byte[])hmac.ComputeHash(previous).Clone();
				Array.Copy(current, 0, input, 0, current.Length);
				byte[] block = (byte[])hmac.ComputeHash(input).Clone();
				int count = Math.Min(block.Length, remaining);
				Array.Copy(block, 0, result, offset, count);
				offset += count;
				remaining -= count;
				previous = current;
			}
			return result;
		}
	}
}
