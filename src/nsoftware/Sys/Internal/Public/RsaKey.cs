/*
 * Holds the parts of an RSA key: a 32-bit public exponent, plus the modulus, primes, prime
 * exponents, coefficient and private exponent as byte arrays.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public {
	[StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RsaKey {
		public uint publicExponent;
		public byte[] modulus;
		public byte[] prime1;
		public byte[] prime2;
		public byte[] exponent1;
		public byte[] exponent2;
		public byte[] coefficient; // (inverse of q) mod p
		public byte[] privateExponent;
	}
}
