/*
 * Static OpenPGP helper state and routines: it maps numeric algorithm, curve, packet and subpacket
 * ids to and from their text names, builds hash and symmetric algorithm objects, generates key
 * pairs, and shapes signature values and digests before handing them to CryptoUtilities for
 * signing or verifying. It also resolves file paths, reads files, normalises line endings and
 * trailing whitespace in armored text, and formats checksums, times and usage flags. All state is
 * static and set once in the static constructor: the preference lists, the FIPS flag and the
 * ElGamal flag. A setter call changes behaviour for every later caller. The FIPS flag is checked
 * inside CreateHashAlgorithm, CreateSymmetricAlgorithm and GenerateKeyPair, so it must be set
 * before those calls to have any effect.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
	internal sealed class PgpCryptoHelper
	{
		/// <summary>
		/// Platform directory separator that AppendTrailingSeparator adds when a directory string
		/// lacks a trailing slash or backslash.
		/// </summary>
		private static char pathSeparator;

		/// <summary>
		/// User ID pattern: a name with no parentheses or angle brackets, then optionally
		/// whitespace and a parenthesised comment, then optionally whitespace and an
		/// angle-bracketed address holding exactly one @.
		/// </summary>
		private static PatternMatcher userIdPattern;

		/// <summary>
		/// Read by CreateSymmetricAlgorithm, where it selects the creation path used for ids 7, 8
		/// and 9.
		/// </summary>
		private static bool elGamalAllowed;

		/// <summary>
		/// Holds the product text returned by GetProductInfo. It can be replaced through
		/// SetProductInfo.
		/// </summary>
		private static TextBuffer productInfo;

		/// <summary>
		/// Symmetric preference list. It starts empty and is filled with defaults lazily by
		/// GetSymmetricPreferences.
		/// </summary>
		private static TextBuffer symmetricPreferences;

		private static TextBuffer hashPreferences;

		private static TextBuffer compressionPreferences;

		/// <summary>
		/// When true, CreateHashAlgorithm and CreateSymmetricAlgorithm reject ids outside their
		/// allowed lists, and GenerateKeyPair refuses ElGamal.
		/// </summary>
		private static bool fipsMode;

		/// <summary>
		/// Public and mutable. TrimBufferToLimit keeps twice this value in characters, so the
		/// default of 4 keeps the last 8.
		/// </summary>
		public static int paddingBlockFactor;

		/// <summary>
		/// 256-entry lookup table, 32 rows of 8 values, used exactly as stored.
		/// </summary>
		public static int[] crc24Table;

		/// <summary>
		/// Sets the defaults: FIPS off, ElGamal off, an empty buffer for each preference list, and
		/// a fixed product string.
		/// </summary>
		static PgpCryptoHelper()
		{
			pathSeparator = FilePath.DirSeparatorChar;
			userIdPattern = new PatternMatcher("^([^\\(\\)<>]{1,})(\\s+\\([^\\(\\)]+\\))?(\\s+<[^<>@]+@[^<>@]+>)?$");
			elGamalAllowed = false;
			productInfo = new TextBuffer();
			symmetricPreferences = new TextBuffer();
			hashPreferences = new TextBuffer();
			compressionPreferences = new TextBuffer();
			fipsMode = false;
			paddingBlockFactor = 4;
			crc24Table = new int[]
			{
				0, 8801531, 9098509, 825846, 9692897, 1419802, 1651692, 10452759,
				10584377, 2608578, 2839604, 11344079, 3303384, 11807523, 12104405, 4128302,
				12930697, 4391538, 5217156, 13227903, 5679208, 13690003, 14450021, 5910942,
				6606768, 14844747, 15604413, 6837830, 16197969, 7431594, 8256604, 16494759,
				840169, 9084178, 8783076, 18463, 10434312, 1670131, 1434117, 9678590,
				11358416, 2825259, 2590173, 10602790, 4109873, 12122826, 11821884, 3289031,
				13213536, 5231515, 4409965, 12912278, 5929345, 14431610, 13675660, 5693559,
				6823513, 15618722, 14863188, 6588335, 16513208, 8238147, 7417269, 16212302,
				1680338, 10481449, 9664223, 1391140, 9061683, 788936, 36926, 8838341,
				12067563, 4091408, 3340262, 11844381, 2868234, 11372785, 10555655, 2579964,
				14478683, 5939616, 5650518, 13661357, 5180346, 13190977, 12967607, 4428364,
				8219746, 16457881, 16234863, 7468436, 15633027, 6866552, 6578062, 14816117,
				1405499, 9649856, 10463030, 1698765, 8819930, 55329, 803287, 9047340,
				11858690, 3325945, 4072975, 12086004, 2561507, 10574104, 11387118, 2853909,
				13647026, 5664841, 5958079, 14460228, 4446803, 12949160, 13176670, 5194661,
				7454091, 16249200, 16476294, 8201341, 14834538, 6559633, 6852199, 15647388,
				3360676, 11864927, 12161705, 4185682, 10527045, 2551230, 2782280, 11286707,
				9619101, 1346150, 1577872, 10379115, 73852, 8875143, 9172337, 899466,
				16124205, 7357910, 8182816, 16421083, 6680524, 14918455, 15678145, 6911546,
				5736468, 13747439, 14507289, 5968354, 12873461, 4334094, 5159928, 13170435,
				4167245, 12180150, 11879232, 3346363, 11301036, 2767959, 2532769, 10545498,
				10360692, 1596303, 1360505, 9604738, 913813, 9157998, 8856728, 92259,
				16439492, 8164415, 7343561, 16138546, 6897189, 15692510, 14936872, 6662099,
				5986813, 14488838, 13733104, 5750795, 13156124, 5174247, 4352529, 12855018,
				2810998, 11315341, 10498427, 2522496, 12124823, 4148844, 3397530, 11901793,
				9135439, 862644, 110658, 8912057, 1606574, 10407765, 9590435, 1317464,
				15706879, 6940164, 6651890, 14889737, 8145950, 16384229, 16161043, 7394792,
				5123014, 13133629, 12910283, 4370992, 14535975, 5997020, 5707818, 13718737,
				2504095, 10516836, 11329682, 2796649, 11916158, 3383173, 4130419, 12143240,
				8893606, 129117, 876971, 9121104, 1331783, 9576124, 10389322, 1625009,
				14908182, 6633453, 6925851, 15721184, 7380471, 16175372, 16402682, 8127489,
				4389423, 12891860, 13119266, 5137369, 13704398, 5722165, 6015427, 14517560
			};
			productInfo.SetText("IPWorks OpenPGP 2020");
		}

		public static string GetProductInfo() {
            return productInfo.GetText();
		}

		public static void SetProductInfo(string b) {
            productInfo.SetText(b);
		}

		/// <summary>
		/// Returns the stored symmetric preferences. If the buffer is empty, the first 8 bytes of
		/// PgpConstants.PreferredSymmetricCiphers are loaded first, so assigning a zero-length list
		/// brings the defaults back on the next read.
		/// </summary>
		public static byte[] GetSymmetricPreferences() {
			if (symmetricPreferences.GetLength() <= 0)
			{
				symmetricPreferences.Assign(PgpConstants.PreferredSymmetricCiphers, 8);
			}
			return symmetricPreferences.GetBytes();
		}

		/// <summary>
		/// Calls the getter first so that an empty list is replaced by the defaults. The returned
		/// count therefore reflects the defaults and not 0.
		/// </summary>
		public static int GetSymmetricPreferenceCount() {
			GetSymmetricPreferences();
			return symmetricPreferences.GetLength();
		}

		public static void SetSymmetricPreferences(byte[] b, int c) {
			symmetricPreferences.Assign(b, c);
		}

		/// <summary>
		/// Lazily loads the first 7 default hash ids when the buffer is empty, following the same
		/// rule as the symmetric list.
		/// </summary>
		public static byte[] GetHashPreferences() {
			if (hashPreferences.GetLength() <= 0) {
				hashPreferences.Assign(PgpConstants.PreferredHashAlgorithms, 7);
			}
			return hashPreferences.GetBytes();
		}

		public static int GetHashPreferenceCount(){
			GetHashPreferences();
			return hashPreferences.GetLength();
		}

		public static void SetHashPreferences(byte[] b, int c) {
			hashPreferences.Assign(b, c);
		}

		/// <summary>
		/// Lazily loads the first 4 default compression ids when the buffer is empty.
		/// </summary>
		public static byte[] GetCompressionPreferences() {
			if (compressionPreferences.GetLength() <= 0) {
				compressionPreferences.Assign(PgpConstants.PreferredCompressionAlgorithms, 4);
			}
			return compressionPreferences.GetBytes();
		}

		public static int GetCompressionPreferenceCount() {
			GetCompressionPreferences();
			return compressionPreferences.GetLength();
		}

		public static void SetCompressionPreferences(byte[] b, int c) {
			compressionPreferences.Assign(b, c);
		}

		public static bool IsFipsMode() {
			return fipsMode;
		}

		public static void SetFipsMode(bool b) {
			fipsMode = b;
		}

		public static bool IsElGamalAllowed() {
			return elGamalAllowed;
		}

		public static void SetElGamalAllowed(bool b) {
			elGamalAllowed = b;
		}

		/// <summary>
		/// Runs a copy of the string through TrimBufferToLimit, so only the trailing characters
		/// survive. With the default factor, "0123456789ABCDEF" becomes "89ABCDEF".
		/// </summary>
		public static string TruncateUserIdentity(string b) {
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(b);
			TrimBufferToLimit(buffer);
			return buffer.GetText();
		}

		/// <summary>
		/// The limit is paddingBlockFactor * 2. Anything longer loses characters from the start,
		/// not the end, and shorter or equal input is left untouched.
		/// </summary>
		public static void TrimBufferToLimit(TextBuffer b) {
			int limit = paddingBlockFactor * 2;
			if (b.GetLength() > limit) {
				b.RemoveStart(b.GetLength() - limit);
			}
		}

		/// <summary>
		/// Multiplies by 86400 in int arithmetic, then casts to uint. For example, 2 days gives
		/// 172800.
		/// </summary>
		public static uint DaysToSeconds(int b) {
			return (uint)(b * 86400);
		}

		/// <summary>
		/// Rounds up to whole days: 86400 gives 1, 86401 gives 2, and 0 gives 0. A uint divided by
		/// 86400 always fits an int, so the checked cast cannot throw.
		/// </summary>
		public static int SecondsToDays(uint b) {
			return checked((int)(b / 86400 + ((b % 86400 == 0) ? 0 : 1)));
		}

		public static void HashUpdateFromStart(HashAlgorithm b, byte[] c, int d) {
			HashUpdateRange(b, c, 0, d);
		}

		/// <summary>
		/// The range is c[d..e) with e as an exclusive end index, not a count. For example, d=4 and
		/// e=10 feeds 6 bytes. A null hash, a null array or e &lt;= d returns without touching the
		/// hash. The output copy is created only to satisfy TransformBlock and is discarded.
		/// </summary>
		public static void HashUpdateRange(HashAlgorithm b, byte[] c, int d, int e) {
			if (b == null || c == null || e <= d) {
				return;
			}
			byte[] outputBuffer = new byte[checked(e - d)];
			b.TransformBlock(c, d, checked(e - d), outputBuffer, 0);
		}

		/// <summary>
		/// A null hash is ignored. Null data is replaced by the empty array with length 0, so the
		/// digest is completed without extra input.
		/// </summary>
		public static void HashFinalize(HashAlgorithm b, byte[] c, int d) {
			if (b == null) {
				return;
			}
			if (c == null) {
				c = SecurityProvider.EmptyBytes;
				d = 0;
			}
			b.TransformFinalBlock(c, 0, d);
		}

		/// <summary>
		/// Appends the digest bytes that CryptoUtilities.GetHashValue reads from the finished hash.
		/// HashFinalize must have run before this call.
		/// </summary>
		public static void AppendHashDigest(HashAlgorithm b, TextBuffer c) {
			c.Append(CryptoUtilities.GetHashValue(b));
		}

		/// <summary>
		/// In FIPS mode, only ids 2, 8, 9, 10 and 11 pass, which GetHashAlgorithmName maps to SHA1,
		/// SHA256, SHA384, SHA512 and SHA224. Any other id raises error 126, naming the algorithm.
		/// Creation errors from CryptoUtilities are rewrapped as PgpException.
		/// </summary>
		public static HashAlgorithm CreateHashAlgorithm(int b) {
			if (fipsMode && b != 2 && b != 8 && b != 9 && b != 10 && b != 11) {
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(GetHashAlgorithmName(b));
				stringBuilder.Append(" is not a FIPS compliant algorithm.");
				throw new PgpException(126, stringBuilder.ToString());
			}
			try {
				return CryptoUtilities.CreateHashAlgorithm(GetHashAlgorithmName(b));
			} catch (CryptoException2 ex) {
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// Returns a clone of one of five known hash wrapper types, so the caller can take a digest
		/// without disturbing the running state of the original. Any other type, and any failure
		/// while cloning, surfaces as a PgpException.
		/// </summary>
		public static HashAlgorithm UnwrapHashAlgorithm(HashAlgorithm b) {
			try {
				if (b is BlockHashWrapper) {
					return (HashAlgorithm)((BlockHashWrapper)b).Clone();
				}
				if (b is Sha1Hasher) {
					return (HashAlgorithm)((Sha1Hasher)b).Clone();
				}
				if (b is Sha256Base) {
					return (HashAlgorithm)((Sha256Base)b).Clone();
				}
				if (b is Sha512Base) {
					return (HashAlgorithm)((Sha512Base)b).Clone();
				}
				if (b is LegacyHashWrapper) {
					return (HashAlgorithm)((LegacyHashWrapper)b).Clone();
				}
				throw new PgpException(126, "Cannot create hash algorithm.");
			} catch (Exception ex) {
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// Parameters: b is the public key parameters, c/d and e/f are the two signature values
		/// with their lengths, g/i is the digest and its length, and n is the hash name. The buffer
		/// first holds the two values joined without padding, and that form is what reaches
		/// VerifyDigest for key types other than DSA and CertificateKey.
		/// </summary>
		public static bool VerifySignature(object b, byte[] c, int d, byte[] e, int f, byte[] g, int i, string n) {
			TextBuffer buffer = new TextBuffer();
			buffer.Append(c, d);
			buffer.Append(e, f);
			// ElGamal keys are refused here even though the concatenated buffer has already been
			// built.
			if (b is ElGamalParameters) {
				throw new PgpException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
			}
			if (b is System.Security.Cryptography.DSAParameters) {
				System.Security.Cryptography.DSAParameters dSAParameters = (System.Security.Cryptography.DSAParameters)b;
				// Q.Length is in bytes. A digest shorter than Q is an error, and a longer one is
				// cut to Q's length, as DSA uses only the leftmost bits.
				if (dSAParameters.Q.Length > i) {
					throw new PgpException(120, "Incorrect hash size for DSA.  Requires a " + (dSAParameters.Q.Length * 8).ToString() + " bit or larger hash.");
				}
				if (dSAParameters.Q.Length < i) {
					i = dSAParameters.Q.Length;
					g = StringHelper.CopyRange(g, 0, i);
				}
				// Rebuilds the buffer as two fixed-width halves, each left-padded with zeros to
				// Q's length. For example, with a 20-byte Q, a 19-byte first value gets one
				// leading zero and a 20-byte second value gets none, giving 40 bytes.
				buffer.Clear();
				while (checked(d + buffer.GetLength()) < i) {
					buffer.Append('\0');
				}
				buffer.Append(c, d);
				while (checked(f + buffer.GetLength()) < checked(i * 2)) {
					buffer.Append('\0');
				}
				buffer.Append(e, f);
			} else if (b is CertificateKey) {
				CertificateKey certificateKey = (CertificateKey)b;
				// GetEcdsaBitLength gives bits, so dividing by 8 gives the minimum digest length
				// in bytes. For the P-521 id this is 512 / 8 = 64 bytes.
				int minDigestLength = GetEcdsaBitLength(certificateKey.curveId) / 8;
				if (minDigestLength > i) {
					throw new PgpException(120, "Incorrect hash size for ECDSA.  Requires a " + (minDigestLength * 8).ToString() + " bit or larger hash.");
				}
				buffer.Clear();
				// Each value is padded to GetKeySize() units, so the verifier receives a
				// fixed-width pair regardless of leading zeros that were stripped from the values.
				int coordinateSize = certificateKey.GetKeySize();
				while (checked(d + buffer.GetLength()) < coordinateSize) {
					buffer.Append('\0');
				}
				buffer.Append(c, d);
				while (checked(f + buffer.GetLength()) < checked(coordinateSize * 2)) {
					buffer.Append('\0');
				}
				buffer.Append(e, f);
				// Edwards-curve keys verify the message bytes in g directly, with an empty hash
				// name, instead of a precomputed digest.
				if (certificateKey.IsEdwardsCurve()) {
					return CryptoUtilities.VerifyData(b, buffer.GetBytes(), g, "");
				}
			}
			return CryptoUtilities.VerifyDigest(b, buffer.GetBytes(), g, n);
		}

		/// <summary>
		/// Signs digest c of length d with key b, using hash name e, and appends the signature to
		/// f. The length rules mirror VerifySignature: a digest shorter than required raises error
		/// 120, and a longer one is truncated.
		/// </summary>
		public static void PrepareSignatureHash(object b, byte[] c, int d, string e, TextBuffer f) {
			if (b is ElGamalParameters) {
				throw new PgpException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
			}
			if (b is System.Security.Cryptography.DSAParameters) {
				System.Security.Cryptography.DSAParameters dSAParameters = (System.Security.Cryptography.DSAParameters)b;
				if (dSAParameters.Q.Length > d) {
					TextBuffer buffer = new TextBuffer();
					buffer.SetText("Incorrect hash size for DSA.  Requires a ");
					buffer.Append(dSAParameters.Q.Length * 8);
					buffer.Add(" bit or larger hash.");
					throw new PgpException(120, buffer.GetText());
				}
				if (dSAParameters.Q.Length < d) {
					c = StringHelper.CopyRange(c, 0, dSAParameters.Q.Length);
					d = dSAParameters.Q.Length;
				}
			} else if (b is CertificateKey) {
				CertificateKey certificateKey = (CertificateKey)b;
				int minDigestLength = GetEcdsaBitLength(certificateKey.curveId) / 8;
				if (minDigestLength > d) {
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.AppendFormat("Incorrect hash size for ECDSA.  Requires a {0} bit or larger hash.", minDigestLength * 8);
					throw new PgpException(120, stringBuilder.ToString());
				}
				// Truncation to the curve size applies only to non-Edwards curves. Edwards keys
				// sign the full input c through SignData, and the digest step is skipped.
				if (!certificateKey.IsEdwardsCurve() && minDigestLength < d) {
					c = StringHelper.CopyRange(c, 0, minDigestLength);
					d = minDigestLength;
				}
				if (certificateKey.IsEdwardsCurve()) {
					f.Append(CryptoUtilities.SignData(b, c, ""));
					return;
				}
			}
			f.Append(CryptoUtilities.SignDigest(b, c, e));
		}

		/// <summary>
		/// Parameters: b is a public-key algorithm name, c the required digest size in bits, and d
		/// the preferred hash id. An unparsable name leaves the algorithm at 1, so d is returned
		/// unchanged. An empty name parses to 1 as well.
		/// </summary>
		public static byte SelectHashAlgorithm(string b, int c, byte d) {
			byte algorithm = 1;
			try {
				algorithm = ParsePublicKeyAlgorithm(b);
			} catch (PgpException) {
			}
			// Only DSA (17), ECDSA (19) and EdDSA (22) may override d, and only when d's output is
			// too small. Candidates are tried in the order SHA1, SHA224, SHA256, SHA384, SHA512.
			// For example, c=256 with d=2 returns 8. If c exceeds 512, d is kept. An unknown d
			// throws from GetHashOutputBits.
			switch (algorithm) {
			case 17:
			case 19:
			case 22:
				if (GetHashOutputBits(d) < c) {
					if (GetHashOutputBits(2) >= c) {
						return 2;
					}
					if (GetHashOutputBits(11) >= c) {
						return 11;
					}
					if (GetHashOutputBits(8) >= c) {
						return 8;
					}
					if (GetHashOutputBits(9) >= c) {
						return 9;
					}
					if (GetHashOutputBits(10) >= c) {
						return 10;
					}
				}
				break;
			}
			return d;
		}

		/// <summary>
		/// In FIPS mode, only ids 2, 7, 8 and 9 (TripleDES and the three AES sizes) pass. Anything
		/// else raises error 125.
		/// </summary>
		public static SymmetricAlgorithm CreateSymmetricAlgorithm(int b) {
			if (fipsMode && b != 7 && b != 8 && b != 9 && b != 2) {
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(GetSymmetricAlgorithmName(b));
				stringBuilder.Append(" is not a FIPS compliant algorithm.");
				throw new PgpException(125, stringBuilder.ToString());
			}
			try {
				SymmetricAlgorithm symmetricAlgorithm;
				// When either flag is on, ids 7 to 9 are created through
				// CreateSymmetricAlgorithmOfBits with the argument 4. Every other id uses plain
				// creation by name.
				if (elGamalAllowed || SecurityProvider.FipsCompliantEnabled) {
					switch (b) {
					case 7:
					case 8:
					case 9:
						symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithmOfBits(GetSymmetricAlgorithmName(b), 4);
						break;
					default:
						symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm(GetSymmetricAlgorithmName(b));
						break;
					}
				} else {
					symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm(GetSymmetricAlgorithmName(b));
				}
				// The key size comes from GetSymmetricKeySizeBits, which returns 0 for ids it does
				// not list.
				CryptoUtilities.SetKeySize(symmetricAlgorithm, GetSymmetricKeySizeBits(b));
				return symmetricAlgorithm;
			} catch (CryptoException2 ex) {
				throw new PgpException(ex);
			}
		}

		public static void SetCipherMode(SymmetricAlgorithm b, CipherMode c) {
			CryptoUtilities.SetCipherMode(b, c);
		}

		public static void SetPaddingMode(SymmetricAlgorithm b, PaddingMode c) {
			CryptoUtilities.SetPaddingMode(b, c);
		}

		public static void SetKeyBytes(SymmetricAlgorithm b, byte[] c, int d) {
			CryptoUtilities.SetKey(b, c);
		}

		public static void SetInitializationVector(SymmetricAlgorithm b, byte[] c, int d) {
			CryptoUtilities.SetIV(b, c);
		}

		public static int GetKeySize(SymmetricAlgorithm b) {
			return CryptoUtilities.GetBlockSize(b);
		}

		/// <summary>
		/// Parameters: b is the algorithm id, c the key size for RSA, DSA and ElGamal, and d the
		/// curve id for the elliptic-curve ids 18, 19 and 22, all of which are created through the
		/// ECDSA provider. The result is the exported parameter object including private parts. Ids
		/// 1 to 3 count as RSA. Id 255 and any other unlisted id raise error 109.
		/// </summary>
		public static object GenerateKeyPair(int b, int c, int d) {
			object result = null;
			if (IsRsaAlgorithm(b)) {
				RsaCipher rsaCipher = (RsaCipher)CryptoUtilities.CreateAsymmetricAlgorithm("RSA");
				rsaCipher.KeySize = c;
				result = rsaCipher.ExportKeyParameters(true);
			} else if (b == 17) {
				DsaCryptoProvider dsaProvider = (DsaCryptoProvider)CryptoUtilities.CreateAsymmetricAlgorithm("DSA");
				dsaProvider.KeySize = c;
				result = dsaProvider.ExportParameters(true);
			} else if (b == 16) {
				// ElGamal generation is blocked in FIPS mode before any provider is created.
				if (fipsMode) {
					throw new PgpException(109, "ElGamal is not a FIPS compliant algorithm.");
				}
				ElGamalAlgorithm elGamal = (ElGamalAlgorithm)CryptoUtilities.CreateAsymmetricAlgorithm("ElGamal");
				elGamal.KeySize = c;
				result = elGamal.ExportParameters(true);
			} else {
				switch (b) {
				case 19:
				case 22:
				case 18: {
						CngEcdsa ecdsa = (CngEcdsa)CryptoUtilities.CreateAsymmetricAlgorithm("ECDSA");
						ecdsa.SetCurveId(d);
						result = ecdsa.ExportParameters(true);
						break;
					}
				default: {
						TextBuffer buffer = new TextBuffer();
						buffer.SetText("Unsupported public key algorithm: ");
						buffer.Append(b);
						buffer.Add(".");
						throw new PgpException(109, buffer.GetText());
					}
				}
			}
			return result;
		}

		public static byte[] ExportPublicKey(BigIntegerValue b) {
			return CryptoUtilities.GetTrimmedBytes(b);
		}

		/// <summary>
		/// Appends c bytes obtained from CryptoUtilities.GenerateRandomBytes to the buffer.
		/// </summary>
		public static void AppendFingerprintAlgorithm(TextBuffer b, int c) {
			b.Append(CryptoUtilities.GenerateRandomBytes(c));
		}

		/// <summary>
		/// Accepts only input whose first byte is 64 and returns everything after that byte. Any
		/// other first byte raises error 109. An empty array fails on indexing before the check can
		/// run.
		/// </summary>
		public static byte[] ExtractEdDsaPoint(byte[] b) {
			if (b[0] != 64) {
				throw new PgpException(109, "Unsupported EdDSA point format.");
			}
			return StringHelper.CopyRange(b, 1, checked(b.Length - 1));
		}

		/// <summary>
		/// Inverse of ExtractEdDsaPoint: prepends the byte 64 to a copy of the point, so the result
		/// is one byte longer.
		/// </summary>
		public static byte[] EncodeEdDsaPoint(byte[] b) {
			byte[] encoded = new byte[b.Length + 1];
			encoded[0] = 64;
			Buffer.BlockCopy(b, 0, encoded, 1, b.Length);
			return encoded;
		}

		/// <summary>
		/// Current time converted to Unix milliseconds through TimeConverter. The same unit is
		/// expected by ToSyndicationDate and AppendFormattedTime.
		/// </summary>
		public static long GetCurrentTimestamp() {
			return ToTimestamp(SyndicationDate.CreateNow());
		}

		/// <summary>
		/// Sums the first c bytes as unsigned values modulo 65536 and appends the result high byte
		/// first. For example, {0xFF, 0x02} sums to 0x0101 and appends 0x01, 0x01. Reducing on each
		/// step keeps the checked addition from overflowing. A null array appends two zero bytes.
		/// </summary>
		public static void AppendChecksum16(byte[] b, int c, TextBuffer d) {
			int checksum = 0;
			for (int i = 0; b != null && i < c; i = checked(i + 1)) {
				checksum = checked(checksum + (b[i] & 0xFF));
				checksum %= 65536;
			}
			d.Append((byte)((checksum & 0xFF00) >> 8));
			d.Append((byte)(checksum & 0xFF));
		}

		public static bool MatchesUserIdPattern(string b) {
			return userIdPattern.IsMatch(b);
		}

		private static SyndicationDate ToSyndicationDate(long b) {
			return new SyndicationDate(new DateTime(TimeConverter.FromUnixMillis(b)));
		}

		private static long ToTimestamp(SyndicationDate b) {
			return TimeConverter.ToUnixMillis(b.GetDateTime().Ticks);
		}

		public static int GetLengthOrZero(byte[] b) {
			if (b != null) {
				return b.Length;
			}
			return 0;
		}

		/// <summary>
		/// True when the high bit is clear, meaning the byte is 0 to 127.
		/// </summary>
		public static bool IsOneOctetLength(byte b) {
			return (b & 0x80) == 0;
		}

		/// <summary>
		/// When bit 6 is set, the tag is the low six bits, so 0xC2 gives 2. Otherwise the tag is
		/// bits 2 to 5, so 0x88 gives (0x08) &gt;&gt; 2 = 2.
		/// </summary>
		public static int GetPacketTag(byte b) {
			if (IsBitSet(b, 6)) {
				return b & 0x3F;
			}
			return (b & 0x3C) >> 2;
		}

		/// <summary>
		/// True for null or empty text, or for a path that FilePath reports as a directory. Only b
		/// affects the result.
		/// </summary>
		public static bool IsBlankOrFilePath(string b, string c, string d) {
			if (IsNullOrEmptyText(b)) {
				return true;
			}
			if (IsFilePath(b)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// b is a base, c is a name, and d receives the result. An empty base gives c. A directory
		/// base gives c as-is if it is absolute, or base joined with c otherwise. Any other base is
		/// returned unchanged and c is ignored.
		/// </summary>
		public static void ResolveFilePath(string b, string c, TextBuffer d) {
			if (IsNullOrEmptyText(b)) {
				d.SetText(c);
			} else if (IsFilePath(b)) {
				if (IsAbsolutePath(c)) {
					d.SetText(c);
				} else {
					CombinePath(b, c, d);
				}
			} else {
				d.SetText(b);
			}
		}

		/// <summary>
		/// Absolute means a leading backslash or slash, or a colon at index 1 as in "C:\keys".
		/// Empty text is never absolute.
		/// </summary>
		public static bool IsAbsolutePath(string b) {
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(b);
			if (buffer.GetLength() == 0) {
				return false;
			}
			if (buffer.StartsWith("\\")) {
				return true;
			}
			if (buffer.StartsWith("/")) {
				return true;
			}
			if (buffer.IndexOf(':') == 1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns whether FilePath reports the path as an existing directory, not merely whether
		/// the string looks like a path.
		/// </summary>
		public static bool IsFilePath(string b) {
			return new FilePath(b).IsDirectory();
		}

		/// <summary>
		/// Returns whether FilePath reports that the path exists.
		/// </summary>
		public static bool IsValidPathFormat(string b) {
			return new FilePath(b).Exists();
		}

		public static void DeleteFileIfExists(string b) {
			if (File.Exists(b)) {
                File.Delete(b);
			}
		}

		/// <summary>
		/// Overwrites c with b, then adds the platform separator unless c is empty or already ends
		/// in either slash style. So "dir" becomes "dir" plus the separator, and "dir/" is
		/// unchanged.
		/// </summary>
		public static void AppendTrailingSeparator(string b, TextBuffer c) {
			c.SetText(b);
			if (c.GetLength() != 0 && !c.EndsWith("\\") && !c.EndsWith("/")) {
				c.Append(pathSeparator);
			}
		}

		/// <summary>
		/// Clears d first, so any earlier contents are lost. An empty base yields just c, because
		/// no separator is added to empty text.
		/// </summary>
		public static void CombinePath(string b, string c, TextBuffer d) {
			d.Clear();
			AppendTrailingSeparator(b, d);
			d.Add(c);
		}

		/// <summary>
		/// Appends to c rather than replacing it, in 4096-byte chunks, while inputStream.qk(chunk)
		/// returns a positive count. IOExceptions become error 115. In the finally block, ou is
		/// called on any stream that was constructed, and IOExceptions from that call are ignored.
		/// </summary>
		public static void ReadFileInto(string b, TextBuffer c) {
			int bytesRead = 0;
			byte[] chunk = new byte[4096];
			FileInputStream inputStream = null;
			try
			{
				inputStream = new FileInputStream(b);
				while ((bytesRead = inputStream.qk(chunk)) > 0)
				{
					c.Append(chunk, bytesRead);
				}
			}
			catch (IOException ex)
			{
				throw new PgpException(115, "Read key file error: " + PgpException.GetMessage(ex));
			}
			finally
			{
				if (inputStream != null)
				{
					try
					{
						inputStream.ou();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Null and empty both give 0.
		/// </summary>
		public static int GetStringLengthOrZero(string b) {
			if (IsNullOrEmptyText(b)) {
				return 0;
			}
			return b.Length;
		}

		/// <summary>
		/// Strips any run of CR and LF characters from both ends, one character at a time. Spaces
		/// and tabs are kept. For example, "\r\nabc\n" becomes "abc".
		/// </summary>
		public static void TrimLineEndings(TextBuffer b) {
			while (b.StartsWith("\r") || b.StartsWith("\n")) {
				b.RemoveStart(1);
			}
			while (b.EndsWith("\r") || b.EndsWith("\n")) {
				b.KeepRange(0, checked(b.GetLength() - 1));
			}
		}

		/// <summary>
		/// Copies c bytes and inserts CR before each LF that is not already preceded by CR,
		/// including an LF at index 0. For example, "a\nb\r\nc" becomes "a\r\nb\r\nc". Each byte is
		/// appended as a char.
		/// </summary>
		public static void AppendWithCrLf(byte[] b, int c, TextBuffer d) {
			int index = 0;
			while (index < c) {
				char c2 = (char)b[index];
				if (c2 == '\n') {
					if (index == 0) {
						d.Append('\r');
					} else if (b[index - 1] != 13) {
						d.Append('\r');
					}
				}
				d.Append(c2);
				checked {
					index++;
				}
			}
		}

		/// <summary>
		/// One-shot form: the whole buffer is treated as final and no carry buffer is used.
		/// </summary>
		public static void DearmorBuffer(TextBuffer b, TextBuffer c) {
			DearmorLines(b.GetBytes(), b.GetLength(), true, c, null);
		}

		/// <summary>
		/// Removes trailing spaces and tabs from each line, keeping leading whitespace and the
		/// CR/LF characters themselves. Parameters: d marks the last chunk, e receives output, and
		/// f carries an unfinished line between calls. Any carry from the previous call is
		/// prepended to this chunk before scanning.
		/// </summary>
		public static void DearmorLines(byte[] b, int c, bool d, TextBuffer e, TextBuffer f) {
			int lineStart = 0;
			int lineEnd = 0;
			byte[] segment = null;
			if (f != null && f.GetLength() > 0) {
				segment = new byte[c];
				Buffer.BlockCopy(b, 0, segment, 0, c);
				c += f.GetLength();
				b = new byte[c];
				Buffer.BlockCopy(f.GetBytes(), 0, b, 0, f.GetLength());
				Buffer.BlockCopy(segment, 0, b, f.GetLength(), segment.Length);
			}
			// lineEnd marks the position just after the last non-blank byte. At a CR or LF, only
			// bytes up to lineEnd are written. For "ab  \r\n", "ab" and the CR are written, and
			// the LF follows on its own because the empty span writes nothing. A line of only
			// blanks writes nothing but its break.
			for (int i = 0; i < c; i = checked(i + 1)) {
				char c2 = (char)b[i];
				if (c2 == '\r' || c2 == '\n') {
					if (lineEnd > lineStart) {
						segment = new byte[checked(lineEnd - lineStart)];
						Buffer.BlockCopy(b, lineStart, segment, 0, segment.Length);
						e.Append(segment);
					}
					e.Append(c2);
					lineStart = checked(i + 1);
				} else {
					switch (c2) {
					default:
						lineEnd = checked(i + 1);
						break;
					case ' ':
					case '\t':
						break;
					}
				}
			}
			// Bytes after the last line break are handled separately. On the final chunk, they are
			// written with trailing blanks trimmed. Otherwise they are stored untrimmed in f for
			// the next call. When nothing remains, f is cleared so no stale carry is prepended
			// later.
			if (lineStart < c) {
				segment = new byte[checked(c - lineStart)];
				Buffer.BlockCopy(b, lineStart, segment, 0, segment.Length);
				if (d) {
					int lastIndex;
					for (lastIndex = checked(segment.Length - 1); lastIndex >= 0; lastIndex = checked(lastIndex - 1)) {
						byte lastByte = segment[lastIndex];
						if (lastByte != 32 && lastByte != 9) {
							break;
						}
					}
					e.Append(segment, checked(lastIndex + 1));
				} else if (f != null) {
					f.SetBytes(segment);
				}
			} else if (f != null) {
				f.Clear();
			}
		}

		public static bool IsNullOrEmptyText(string b) {
			if (b != null && b.Length > 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unknown codes have an empty description, so the message then starts with a single space
		/// before c.
		/// </summary>
		public static string FormatErrorMessage(int b, string c) {
			return GetErrorDescription(b) + " " + c;
		}

		public static string GetErrorDescription(int b) {
			switch (b) {
			case 105:
				return "Cannot decode PGP Packet.";
			case 106:
				return "Cannot encode PGP Packet.";
			case 107:
				return "Unknown PGP Packet tag.";
			case 112:
				return "Feature not supported.";
			case 113:
				return "Secret data was not encrypted.";
			case 101:
				return "Cannot decode ASCII Armor data.";
			case 102:
				return "Unknown ASCII Armor data type.";
			case 103:
				return "Checksum failed.";
			case 104:
				return "Unknown ASCII Armor header.";
			case 114:
				return "Cannot find the key.";
			case 121:
				return "Invalid UserId.";
			case 122:
				return "Invalid passphrase.";
			case 123:
				return "Data encryption failed.";
			case 120:
				return "Cannot create signature.";
			case 128:
				return "Invalid key usage.";
			case 129:
				return "Component is busy.";
			case 111:
				return "Internal error.";
			case 131:
				return "Data is not compressed.";
			case 141:
				return "No input data.";
			case 130:
				return "Cannot decrypt data.";
			default:
				return "";
			}
		}

		/// <summary>
		/// Writes c into exactly d bytes through StringHelper.PutBytes, then appends those bytes.
		/// </summary>
		public static void AppendLongBigEndian(TextBuffer b, long c, int d) {
			byte[] bytes = new byte[d];
			StringHelper.PutBytes(c, bytes, 0, d);
			b.Append(bytes);
		}

		public static int ReadPackedInteger(byte[] b, int c, int d) {
			return StringHelper.BytesToInt(b, c, d);
		}

		public static void AppendEncodedBytes(TextBuffer b, byte[] c, int d, int e) {
			b.Add(StringHelper.kj(c, d, e));
		}

		public static void AppendStringBytes(TextBuffer b, string c) {
			b.Append(StringHelper.ToByteArray(c));
		}

		public static void AppendFileName(string b, TextBuffer c) {
			string fileName = Path.GetFileName(b);
			c.SetText(fileName);
		}

		public static bool IsBitSet(byte b, int c) {
			return (b & (1 << c)) != 0;
		}

		public static void TransformBytes(byte[] b, int c, byte[] d, int e, int f) {
			DictionaryHelper.Copy(b, c, d, e, f);
		}

		public static int MinimumOf(int b, int c) {
			if (b >= c) {
				return c;
			}
			return b;
		}

		/// <summary>
		/// Decodes the buffer from encoding c and re-encodes it in encoding d. Empty names fall
		/// back to the default encoding's web name. An empty buffer, or names equal ignoring case,
		/// leave the bytes untouched.
		/// </summary>
		public static void ConvertTextEncoding(TextBuffer b, string c, string d) {
			if (b.GetLength() <= 0) {
				return;
			}
			if (StringHelper.IsEmpty(c)) {
				c = StringHelper.GetDefaultEncoding().WebName;
			}
			if (StringHelper.IsEmpty(d)) {
				d = StringHelper.GetDefaultEncoding().WebName;
			}
			if (StringHelper.EqualsIgnoreCase(c, d)) {
				return;
			}
			string s = StringHelper.Decode(b.GetBytes(), c);
			b.SetBytes(StringHelper.GetBytes(s, d));
		}

		/// <summary>
		/// Key length in bits for each symmetric id. Plaintext (0) and unlisted ids give 0, which
		/// CreateSymmetricAlgorithm passes on to SetKeySize unchanged.
		/// </summary>
		public static int GetSymmetricKeySizeBits(int b) {
			switch (b) {
			case 1:
				return 128;
			case 2:
				return 192;
			case 3:
				return 128;
			case 4:
				return 128;
			case 7:
				return 128;
			case 8:
				return 192;
			case 9:
				return 256;
			case 10:
				return 256;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Searches only the first c bytes. A null array or a non-positive count gives false.
		/// </summary>
		public static bool ContainsByte(byte[] b, int c, byte d) {
			if (b == null || c <= 0) {
				return false;
			}
			for (int i = 0; i < c; i = checked(i + 1)) {
				if (b[i] == d) {
					return true;
				}
			}
			return false;
		}

		public static bool IsAlphanumeric(char b) {
			if (b >= 'a' && b <= 'z') {
				return true;
			}
			if (b >= 'A' && b <= 'Z') {
				return true;
			}
			if (b >= '0' && b <= '9') {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares the whole OID byte array against each known curve and returns the internal
		/// curve id 0, 1, 2, 3, 5 or 10, or -1 when none match. GetCurveOid is the reverse mapping
		/// and throws error 144 instead of returning -1.
		/// </summary>
		public static int GetCurveIdFromOid(byte[] b) {
			if (StringHelper.BytesEqual(PgpConstants.P256CurveOid, b)) {
				return 0;
			}
			if (StringHelper.BytesEqual(PgpConstants.P384CurveOid, b)) {
				return 1;
			}
			if (StringHelper.BytesEqual(PgpConstants.P521CurveOid, b)) {
				return 2;
			}
			if (StringHelper.BytesEqual(PgpConstants.Ed25519CurveOid, b)) {
				return 3;
			}
			if (StringHelper.BytesEqual(PgpConstants.Curve25519CurveOid, b)) {
				return 5;
			}
			if (StringHelper.BytesEqual(PgpConstants.Secp256k1CurveOid, b)) {
				return 10;
			}
			return -1;
		}

		public static byte[] GetCurveOid(int b) {
			switch (b) {
			case 0:
				return PgpConstants.P256CurveOid;
			case 1:
				return PgpConstants.P384CurveOid;
			case 2:
				return PgpConstants.P521CurveOid;
			case 3:
				return PgpConstants.Ed25519CurveOid;
			case 5:
				return PgpConstants.Curve25519CurveOid;
			case 10:
				return PgpConstants.Secp256k1CurveOid;
			default: {
					TextBuffer buffer = new TextBuffer();
					buffer.SetText("Unknown ecc algorithm: ");
					buffer.Append(b);
					buffer.Add(".");
					throw new PgpException(144, buffer.GetText());
				}
			}
		}

		/// <summary>
		/// Returns the bit size used to derive minimum digest lengths in signing and verifying.
		/// Curve id 5 is not listed and raises error 144 along with any other unlisted id, so a
		/// CertificateKey on that curve cannot pass through VerifySignature or
		/// PrepareSignatureHash.
		/// </summary>
		public static int GetEcdsaBitLength(int b) {
			switch (b) {
			case 0:
				return 256;
			case 1:
				return 384;
			case 2:
				return 512;
			case 3:
				return 256;
			case 10:
				return 256;
			default: {
					TextBuffer buffer = new TextBuffer();
					buffer.SetText("Unknown algorithm: ");
					buffer.Append(b);
					buffer.Add(".");
					throw new PgpException(144, buffer.GetText());
				}
			}
		}

		public static string DescribeSignatureType(int b) {
			switch (b) {
			case 0:
				return "Signature of a binary document";
			case 1:
				return "Signature of a canonical text document";
			case 2:
				return "Standalone signature";
			case 16:
				return "Generic certification of a User ID and Public-Key packet";
			case 17:
				return "Persona certification of a User ID and Public-Key packet";
			case 18:
				return "Casual certification of a User ID and Public-Key packet";
			case 19:
				return "Positive certification of a User ID and Public-Key packet";
			case 24:
				return "Subkey Binding Signature";
			case 25:
				return "Primary Key Binding Signature";
			case 31:
				return "Signature directly on a key";
			case 32:
				return "Key revocation signature";
			case 40:
				return "Subkey revocation signature";
			case 48:
				return "Certification revocation signature";
			case 64:
				return "Timestamp signature";
			case 80:
				return "Third-Party Confirmation signature";
			default:
				return "Unsupported Signature Type!!!";
			}
		}

		public static string DescribePacketTag(int b) {
			switch (b) {
			case 1:
				return "Public-Key Encrypted Session Key Packet";
			case 2:
				return "Signature Packet";
			case 3:
				return "Symmetric-Key Encrypted Session Key Packet";
			case 4:
				return "One-Pass Signature Packet";
			case 5:
				return "Secret-Key Packet";
			case 6:
				return "Public-Key Packet";
			case 7:
				return "Secret-Subkey Packet";
			case 8:
				return "Compressed Data Packet";
			case 9:
				return "Symmetrically Encrypted Data Packet";
			case 10:
				return "Marker Packet (Obsolete Literal Packet)";
			case 11:
				return "Literal Data Packet";
			case 12:
				return "Trust Packet";
			case 13:
				return "User ID Packet";
			case 14:
				return "Public-Subkey Packet";
			case 17:
				return "User Attribute Packet";
			case 18:
				return "Symmetrically Encrypted Integrity Protected Data Packet";
			case 19:
				return "Modification Detection Code Packet";
			default:
				return "UNKNOWN Packet!!!";
			}
		}

		public static string DescribeSubpacketType(int b) {
			switch (b) {
			case 2:
				return "Signature Creation Time";
			case 3:
				return "Signature Expiration Time";
			case 4:
				return "Exportable Certification";
			case 5:
				return "Trust Signature";
			case 6:
				return "Regular Expression";
			case 7:
				return "Revocable";
			case 9:
				return "Key Expiration Time";
			case 10:
				return "Placeholder for backward compatibility";
			case 11:
				return "Preferred Symmetric Algorithms";
			case 12:
				return "Revocation Key";
			case 16:
				return "Issuer";
			case 20:
				return "Notation Data";
			case 21:
				return "Preferred Hash Algorithms";
			case 22:
				return "Preferred Compression Algorithms";
			case 23:
				return "Key Server Preferences";
			case 24:
				return "Preferred Key Server";
			case 25:
				return "Primary User ID";
			case 26:
				return "Policy URI";
			case 27:
				return "Key Flags";
			case 28:
				return "Signer's User ID";
			case 29:
				return "Reason for Revocation";
			case 30:
				return "Features";
			case 31:
				return "Signature Target";
			case 32:
				return "Embedded Signature";
			case 33:
				return "Issuer Fingerprint";
			default:
				return "UNKNOWN Subpacket!!!";
			}
		}

		/// <summary>
		/// Matching is case-insensitive because the text is upper-cased first. Empty text gives the
		/// first default hash id, and an unrecognised name raises error 126.
		/// </summary>
		public static byte ParseHashAlgorithmId(string b) {
			if (IsNullOrEmptyText(b)) {
				return PgpConstants.PreferredHashAlgorithms[0];
			}
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(b);
			buffer.ToUpperCase();
			if (buffer.Equal("MD5")) {
				return 1;
			}
			if (buffer.Equal("SHA1")) {
				return 2;
			}
			if (buffer.Equal("RIPEMD160")) {
				return 3;
			}
			if (buffer.Equal("SHA256")) {
				return 8;
			}
			if (buffer.Equal("SHA384")) {
				return 9;
			}
			if (buffer.Equal("SHA512")) {
				return 10;
			}
			if (buffer.Equal("SHA224")) {
				return 11;
			}
			throw new PgpException(126, "Unknown hash: " + b + ".");
		}

		public static bool IsRsaAlgorithm(int b) {
			if (b == 1 || b == 2 || b == 3) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Empty text defaults to 1 (RSA). "RSA-LEGACY" maps to 255, which IsRsaAlgorithm does not
		/// count as RSA. Unrecognised names raise error 109.
		/// </summary>
		public static byte ParsePublicKeyAlgorithm(string b) {
			if (IsNullOrEmptyText(b)) {
				return 1;
			}
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(b);
			buffer.ToUpperCase();
			if (buffer.Equal("RSA")) {
				return 1;
			}
			if (buffer.Equal("RSA-LEGACY")) {
				return byte.MaxValue;
			}
			if (buffer.Equal("RSA ENCRYPT-ONLY")) {
				return 2;
			}
			if (buffer.Equal("RSA SIGN-ONLY")) {
				return 3;
			}
			if (buffer.Equal("ELGAMAL")) {
				return 16;
			}
			if (buffer.Equal("DSA")) {
				return 17;
			}
			if (buffer.Equal("ECDH")) {
				return 18;
			}
			if (buffer.Equal("ECDSA")) {
				return 19;
			}
			if (buffer.Equal("EDDSA")) {
				return 22;
			}
			throw new PgpException(109, "Unknown public-key algorithm: " + b + ".");
		}

		/// <summary>
		/// Parameters: b is the primary key's algorithm id, c an optional subkey algorithm name,
		/// and d usage flags, where 2 is sign, 0x20 is authenticate, and 4 or 8 is encrypt.
		/// </summary>
		public static byte ResolveSubkeyAlgorithm(byte b, string c, int d) {
			bool canSign = (d & 2) != 0;
			bool canAuthenticate = (d & 0x20) != 0;
			bool canEncrypt = (d & 0xC) != 0 || (d & 4) != 0 || (d & 8) != 0;
			// With no name, the subkey algorithm is derived: signing or authenticating plus
			// encryption forces RSA, an RSA primary gives RSA, a DSA primary gives DSA for
			// sign/authenticate or ElGamal (16) otherwise, and an ECDSA or EdDSA primary gives
			// ECDH (18) when encrypting. For example, b=19 with d=4 returns 18. Other primaries
			// fall through to parsing the empty name, which yields 1.
			if (IsNullOrEmptyText(c)) {
				if ((canSign || canAuthenticate) && canEncrypt) {
					return 1;
				}
				if (IsRsaAlgorithm(b)) {
					return 1;
				}
				if (b == 17) {
					if (canAuthenticate || canSign) {
						return 17;
					}
					return 16;
				}
				if (b == 19 || b == 22) {
					if (canEncrypt) {
						return 18;
					}
					return b;
				}
			}
			byte algorithm = ParsePublicKeyAlgorithm(c);
			// Flags are passed as 0, so only the per-algorithm rules in AreSubkeyOptionsCompatible
			// apply. A mismatch raises error 144, with the usage shown in hex.
			if (!AreSubkeyOptionsCompatible(algorithm, 0, canEncrypt, canSign || canAuthenticate)) {
				TextBuffer buffer = new TextBuffer();
				buffer.Format("Provided subkey options are incompatible: Usage - 0x%02X, Algorithm - %s", new object[]
				{
					d,
					c
				});
				throw new PgpException(144, buffer.GetText());
			}
			return algorithm;
		}

		/// <summary>
		/// When a flags mask c is given, encryption needs bit 4 or 8 and signing needs bit 2.
		/// Otherwise the algorithm decides: DSA, RSA Sign-Only, ECDSA and EdDSA cannot encrypt, and
		/// ElGamal, RSA Encrypt-Only and ECDH cannot sign. For example, b=17 with d=true gives
		/// false.
		/// </summary>
		public static bool AreSubkeyOptionsCompatible(int b, int c, bool d, bool e) {
			if (c > 0) {
				if (d && (c & 4) == 0 && (c & 8) == 0) {
					return false;
				}
				if (e && (c & 2) == 0) {
					return false;
				}
			} else {
				if (d) {
					switch (b) {
					case 17:
					case 3:
					case 19:
					case 22:
						return false;
					}
				}
				if (e) {
					switch (b) {
					case 16:
					case 2:
					case 18:
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Accepted pairs: ECDSA with curves 0, 1, 2 and 10; EdDSA with 3 and 4; ECDH with 5, 6, 0,
		/// 1, 2 and 10. Every other pairing is false.
		/// </summary>
		public static bool IsValidCurveForAlgorithm(int b, int c) {
			if (b == 19) {
				switch (c) {
				case 0:
				case 1:
				case 2:
				case 10:
					return true;
				}
			}
			if (b == 22 && (c == 3 || c == 4)) {
				return true;
			}
			if (b == 18 && (c == 5 || c == 6 || c == 0 || c == 1 || c == 2 || c == 10)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parameters: b is the primary algorithm, c the primary curve name, d the subkey algorithm
		/// name, and e the subkey curve name. An explicit e wins but is dropped to -1 if d names an
		/// algorithm it does not fit. With only d, ECDSA gives 0, EdDSA gives 3, ECDH uses c or 0,
		/// and other algorithms leave -1. With neither, b decides, with EdDSA defaulting to 5 and
		/// non-elliptic primaries to 0.
		/// </summary>
		public static int ResolveCurveId(byte b, string c, string d, string e) {
			int curveId = -1;
			if (!IsNullOrEmptyText(e)) {
				curveId = ParseCurveName(e);
				if (!IsNullOrEmptyText(d) && !IsValidCurveForAlgorithm(ParsePublicKeyAlgorithm(d), curveId)) {
					curveId = -1;
				}
			} else if (!IsNullOrEmptyText(d)) {
				byte algorithm = ParsePublicKeyAlgorithm(d);
				switch (algorithm) {
				case 19:
					return 0;
				case 22:
					return 3;
				case 18:
					if (IsNullOrEmptyText(c)) {
						return 0;
					}
					curveId = ParseCurveName(c);
					break;
				}
			} else {
				switch (b) {
				case 19:
					if (IsNullOrEmptyText(c)) {
						return 0;
					}
					curveId = ParseCurveName(c);
					break;
				case 22:
					if (IsNullOrEmptyText(c)) {
						return 5;
					}
					curveId = ParseCurveName(c);
					break;
				default:
					return 0;
				}
			}
			// Every path that ends at -1 raises error 144, including an unparsable curve name. For
			// example, d="ECDH" with c="secp384r1" returns 1, but d="RSA" with no e throws.
			if (curveId == -1) {
				TextBuffer buffer = new TextBuffer();
				buffer.Format("Provided subkey options are incompatible: Algorithm - %s, Curve - %s", new object[]
				{
					d,
					e
				});
				throw new PgpException(144, buffer.GetText());
			}
			return curveId;
		}

		/// <summary>
		/// ECDSA defaults to curve 0 and accepts 0, 1, 2 or 10. EdDSA defaults to 3 and accepts
		/// only 3. For any other algorithm the id stays -1 and always reaches the error, whose
		/// message quotes c and the algorithm name.
		/// </summary>
		public static int ValidateCurveForAlgorithm(byte b, string c) {
			int curveId = -1;
			switch (b) {
			case 19:
				if (IsNullOrEmptyText(c)) {
					return 0;
				}
				curveId = ParseCurveName(c);
				break;
			case 22:
				if (IsNullOrEmptyText(c)) {
					return 3;
				}
				curveId = ParseCurveName(c);
				break;
			}
			switch (b) {
			case 19:
				switch (curveId) {
				case 0:
				case 1:
				case 2:
				case 10:
					return curveId;
				}
				break;
			default:
				if (curveId == 3) {
					return curveId;
				}
				break;
			}
			TextBuffer buffer = new TextBuffer();
			buffer.SetText("The curve '");
			buffer.Add(c);
			buffer.Add("' is unsupported for PublicKeyAlgorithm '");
			buffer.Add(GetPublicKeyAlgorithmName(b));
			buffer.Add("'.");
			throw new PgpException(144, buffer.GetText());
		}

		/// <summary>
		/// Only leading whitespace is trimmed before the exact comparisons. An unknown name returns
		/// -1 instead of throwing, and callers such as ResolveCurveId turn that into error 144.
		/// </summary>
		public static int ParseCurveName(string b) {
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(b);
			buffer.TrimStart();
			if (buffer.Equal("secp256r1")) {
				return 0;
			}
			if (buffer.Equal("secp384r1")) {
				return 1;
			}
			if (buffer.Equal("secp521r1")) {
				return 2;
			}
			if (buffer.Equal("ed25519")) {
				return 3;
			}
			if (buffer.Equal("curve25519")) {
				return 5;
			}
			if (buffer.Equal("secp256k1")) {
				return 10;
			}
			return -1;
		}

		public static string GetCurveName(int b) {
			switch (b) {
			case 0:
				return "secp256r1";
			case 1:
				return "secp384r1";
			case 2:
				return "secp521r1";
			case 3:
				return "Ed25519";
			case 5:
				return "Curve25519";
			case 10:
				return "secp256k1";
			default:
				return "";
			}
		}

		/// <summary>
		/// Empty text gives the first default cipher id. Matching is on upper-cased text, with
		/// aliases "3DES" for 2 and "CAST" for 3. Unknown names raise error 109.
		/// </summary>
		public static byte ParseSymmetricAlgorithm(string b) {
			if (IsNullOrEmptyText(b)) {
				return PgpConstants.PreferredSymmetricCiphers[0];
			}
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(b);
			buffer.ToUpperCase();
			if (buffer.Equal("PLAINTEXT")) {
				return 0;
			}
			if (buffer.Equal("IDEA")) {
				return 1;
			}
			if (buffer.Equal("TRIPLEDES") || buffer.Equal("3DES")) {
				return 2;
			}
			if (buffer.Equal("CAST5") || buffer.Equal("CAST")) {
				return 3;
			}
			if (buffer.Equal("BLOWFISH")) {
				return 4;
			}
			if (buffer.Equal("AES128")) {
				return 7;
			}
			if (buffer.Equal("AES192")) {
				return 8;
			}
			if (buffer.Equal("AES256")) {
				return 9;
			}
			if (buffer.Equal("TWOFISH")) {
				return 10;
			}
			throw new PgpException(109, "Unknown symmetric algorithm: " + b + ".");
		}

		/// <summary>
		/// b is an offset in seconds added to a base time c in milliseconds. For example, b=86400
		/// prints the moment one day after c. A zero offset appends nothing.
		/// </summary>
		public static void AppendFormattedTime(uint b, long c, TextBuffer d) {
			if (b != 0) {
				AppendFormattedDateTime(checked(c + (b & 0xFFFFFFFFu) * 1000L), "dd-MMM-yyyy HH:mm:ss", d);
			}
		}

		public static void AppendFormattedDateTime(long b, string c, TextBuffer d) {
			d.Add(SyndicationDate.FormatDate(ToSyndicationDate(b).GetDateTime(), c));
		}

		public static void AppendHexEncoded(byte[] b, int c, TextBuffer d) {
			d.Add(StringHelper.GetString(StringHelper.EncodeByCode(8, b, true)));
		}

		public static void AppendBase64Decoded(string b, TextBuffer c) {
			c.Append(StringHelper.DecodeText(8, StringHelper.GetBytes(b)));
		}

		public static string DescribeLiteralFormat(int b) {
			switch (b) {
			case 98:
				return "Binary";
			case 116:
				return "Text";
			case 117:
				return "UTF8";
			case 108:
				return "Local";
			default:
				return "Unsupported Literal Format!!!";
			}
		}

		/// <summary>
		/// Collects one ", "-terminated phrase per set flag, then cuts the final two characters,
		/// but only if something was added, so earlier contents of c are kept intact. For example,
		/// 3 gives "Certifying other Certificates, Signing Emails and Files". Bits 4 and 8 share
		/// one phrase, and bit 0x40 has no phrase.
		/// </summary>
		public static void AppendKeyUsageFlags(int b, TextBuffer c) {
			int startLength = c.GetLength();
			if ((b & 1) != 0) {
				c.Add("Certifying other Certificates, ");
			}
			if ((b & 2) != 0) {
				c.Add("Signing Emails and Files, ");
			}
			if ((b & 4) != 0 || (b & 8) != 0) {
				c.Add("Encrypting Emails and Files, ");
			}
			if ((b & 0x10) != 0) {
				c.Add("Split Key, ");
			}
			if ((b & 0x20) != 0) {
				c.Add("Authenticate against Servers, ");
			}
			if ((b & 0x80) != 0) {
				c.Add("Group Key, ");
			}
			if (c.GetLength() > startLength) {
				c.KeepRange(0, checked(c.GetLength() - 2));
			}
		}

		/// <summary>
		/// Digest size in bits per hash id, used by SelectHashAlgorithm. Unknown ids raise error
		/// 126, whose message holds the unsupported-name text from GetHashAlgorithmName.
		/// </summary>
		public static int GetHashOutputBits(int b) {
			switch (b) {
			case 1:
				return 128;
			case 2:
				return 160;
			case 3:
				return 160;
			case 8:
				return 256;
			case 9:
				return 384;
			case 10:
				return 512;
			case 11:
				return 224;
			default:
				throw new PgpException(126, "Unknown hash: " + GetHashAlgorithmName(b) + ".");
			}
		}

		public static string GetHashAlgorithmName(int b) {
			switch (b) {
			case 1:
				return "MD5";
			case 2:
				return "SHA1";
			case 3:
				return "RIPEMD160";
			case 8:
				return "SHA256";
			case 9:
				return "SHA384";
			case 10:
				return "SHA512";
			case 11:
				return "SHA224";
			default:
				return "Unsupported Hash Algorithm!!!";
			}
		}

		public static string GetPublicKeyAlgorithmName(int b) {
			switch (b) {
			case 1:
				return "RSA";
			case 2:
				return "RSA Encrypt-Only";
			case 3:
				return "RSA Sign-Only";
			case 16:
				return "ElGamal";
			case 17:
				return "DSA";
			case 18:
				return "ECDH";
			case 19:
				return "ECDSA";
			case 22:
				return "EdDSA";
			case 255:
				return "RSA-Legacy";
			default:
				return "Unsupported public-key Algorithm!!!";
			}
		}

		/// <summary>
		/// Empty text gives the first default compression id. "NONE" and "UNCOMPRESSED" both map to
		/// 0, and unknown names raise error 109.
		/// </summary>
		public static byte ParseCompressionAlgorithm(string b) {
			if (IsNullOrEmptyText(b)) {
				return PgpConstants.PreferredCompressionAlgorithms[0];
			}
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(b);
			buffer.ToUpperCase();
			if (buffer.Equal("NONE") || buffer.Equal("UNCOMPRESSED")) {
				return 0;
			}
			if (buffer.Equal("ZIP")) {
				return 1;
			}
			if (buffer.Equal("ZLIB")) {
				return 2;
			}
			if (buffer.Equal("BZIP2")) {
				return 3;
			}
			throw new PgpException(109, "Unknown compression algorithm: " + b + ".");
		}

		public static string GetCompressionAlgorithmName(int b) {
			switch (b) {
			case 0:
				return "Uncompressed";
			case 1:
				return "ZIP";
			case 2:
				return "ZLIB";
			case 3:
				return "BZip2";
			default:
				return "UNKNOWN Compression Algorithm!!!";
			}
		}

		public static string GetSymmetricAlgorithmName(int b) {
			switch (b) {
			case 0:
				return "Plaintext";
			case 1:
				return "IDEA";
			case 2:
				return "TripleDES";
			case 3:
				return "CAST5";
			case 4:
				return "Blowfish";
			case 7:
				return "AES128";
			case 8:
				return "AES192";
			case 9:
				return "AES256";
			case 10:
				return "Twofish";
			default:
				return "UNKNOWN Symmetric-Key Algorithm!!!";
			}
		}

		/// <summary>
		/// For subpacket types 11, 21 and 22, each byte of c is turned into its algorithm name,
		/// with names joined by ", ". For example, type 11 with {9, 7} gives "AES256, AES128".
		/// Other types return empty text. c.Length is read before the type check, so c must not be
		/// null for any type.
		/// </summary>
		public static string DescribeSubpacketValues(int b, byte[] c) {
			TextBuffer buffer = new TextBuffer();
			int count = c.Length;
			switch (b) {
			case 11:
				{
					for (int i = 0; i < count; i = checked(i + 1)) {
						buffer.Add(GetSymmetricAlgorithmName(c[i]));
						buffer.Add(i == checked(count - 1) ? "" : ", ");
					}
					break;
				}
			case 21:
				{
					for (int j = 0; j < count; j = checked(j + 1)) {
						buffer.Add(GetHashAlgorithmName(c[j]));
						buffer.Add(j == checked(count - 1) ? "" : ", ");
					}
					break;
				}
			case 22:
				{
					for (int k = 0; k < count; k = checked(k + 1)) {
						buffer.Add(GetCompressionAlgorithmName(c[k]));
						buffer.Add(k == checked(count - 1) ? "" : ", ");
					}
					break;
				}
			default:
				return "";
			}
			return buffer.GetText();
		}
	}
}
