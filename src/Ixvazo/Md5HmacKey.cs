/*
 * Supplies HmacBase with an MD5 hash, created by name through CryptoUtilities and keyed with the
 * bytes passed in.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class Md5HmacKey : HmacBase
	{
		public Md5HmacKey(byte[] key) : base("MD5", key)
		{
		}

		protected override HashAlgorithm CreateHash(string hashName)
		{
			return CryptoUtilities.CreateHashFromProvider(hashName);
		}
	}
}
