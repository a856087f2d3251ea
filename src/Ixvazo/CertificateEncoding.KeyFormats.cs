/*
 * Converts asymmetric keys and certificates between encodings: BER private-key structures (PKCS#8
 * and the per-algorithm traditional layouts), little-endian binary key blobs tagged RSA2, DSS2 or
 * DSS4, XML key values, PEM text and the many export formats chosen in ExportKey. Most import
 * paths fill a caller-supplied KeyContainer, switching on its KeyType for RSA, DSA, EC and EdDSA,
 * while export paths read the container back through helpers elsewhere in the partial class.
 * BerCodec nodes are reached by child index, so each parser relies on the exact field order of the
 * structure it reads. Certificate helpers build issuer chains by signature checks and pick a
 * certificate by subject text, and small text helpers split lines and header fields.
 */
#pragma warning disable 1591

namespace Ixvazo
{

	using System;
	using System.Collections;
	using System.Text;
	
	using System.Security.Cryptography;
	
	using System.Globalization;
	
	sealed partial class CertificateEncoding
	{
		/// <summary>
		/// Fills key from BER data according to key.KeyType, which the caller must set first.
		/// isPkcs8 says whether data is a PKCS#8 PrivateKeyInfo (version, AlgorithmIdentifier,
		/// OCTET STRING holding the algorithm's own structure) or that inner structure alone. Child
		/// indices assume the field order of those structures, with child 0 the version integer.
		/// Any exception inside, including the unknown-type one, is reduced to its message and
		/// rethrown at the end as a PgpException with code 280.
		/// </summary>
		private static void ImportPkcs8Key(KeyContainer key, byte[] data, bool isPkcs8)
		{
			string error = "";
			try
			{
				BerCodec codec = new BerCodec(data);
				codec.ParseRecursively();
				if (key.KeyType == 1)
				{
					if (isPkcs8)
					{
						// ReadAlgorithmOid returns an empty string on any shape mismatch, so a
						// malformed header fails this rsaEncryption comparison instead of throwing
						// there.
						if (!"1.2.840.113549.1.1.1".Equals(ReadAlgorithmOid(data)))
						{
							throw new System.Exception("Invalid PKCS8 RSA key data");
						}
						// Child 2 of PrivateKeyInfo is the OCTET STRING; its content is parsed
						// again as RSAPrivateKey, whose children 1 to 8 hold modulus, public
						// exponent, private exponent, the two primes, the two CRT exponents and
						// the coefficient.
						codec = new BerCodec(codec.GetChild(2).ReadRawValue());
						codec.ParseRecursively();
						key.RsaParameters.Modulus = codec.GetChild(1).ReadRawValue();
						key.RsaParameters.Exponent = codec.GetChild(2).ReadRawValue();
						key.RsaParameters.D = codec.GetChild(3).ReadRawValue();
						key.RsaParameters.P = codec.GetChild(4).ReadRawValue();
						key.RsaParameters.Q = codec.GetChild(5).ReadRawValue();
						key.RsaParameters.DP = codec.GetChild(6).ReadRawValue();
						key.RsaParameters.DQ = codec.GetChild(7).ReadRawValue();
						key.RsaParameters.InverseQ = codec.GetChild(8).ReadRawValue();
					}
					else
					{
						// Without the PKCS#8 wrapper the outer sequence itself is RSAPrivateKey,
						// so the same indices apply directly.
						key.RsaParameters.Modulus = codec.GetChild(1).ReadRawValue();
						key.RsaParameters.Exponent = codec.GetChild(2).ReadRawValue();
						key.RsaParameters.D = codec.GetChild(3).ReadRawValue();
						key.RsaParameters.P = codec.GetChild(4).ReadRawValue();
						key.RsaParameters.Q = codec.GetChild(5).ReadRawValue();
						key.RsaParameters.DP = codec.GetChild(6).ReadRawValue();
						key.RsaParameters.DQ = codec.GetChild(7).ReadRawValue();
						key.RsaParameters.InverseQ = codec.GetChild(8).ReadRawValue();
					}
				}
				else if (key.KeyType == KeyTypeDsa)
				{
					if (isPkcs8)
					{
						if (!"1.2.840.10040.4.1".Equals(ReadAlgorithmOid(data)))
						{
							throw new System.Exception("Invalid PKCS8 DSA key data");
						}
						// In PKCS#8 the DSA domain values P, Q and G sit in the
						// AlgorithmIdentifier parameters (child 1, then its child 1), not inside
						// the private-key octets.
						key.DsaParameters.P = codec.GetChild(1).GetChild(1).GetChild(0).ReadRawValue();
						key.DsaParameters.Q = codec.GetChild(1).GetChild(1).GetChild(1).ReadRawValue();
						key.DsaParameters.G = codec.GetChild(1).GetChild(1).GetChild(2).ReadRawValue();
						// The OCTET STRING content is a single INTEGER, so X is read from the
						// parsed node itself rather than from a child; Y is only taken in the
						// traditional layout below.
						codec = new BerCodec(codec.GetChild(2).ReadRawValue());
						codec.ParseRecursively();
						key.DsaParameters.X = codec.ReadRawValue();
					}
					else
					{
						// Traditional DSA layout: version, P, Q, G, Y, X as children 0 to 5.
						key.DsaParameters.P = codec.GetChild(1).ReadRawValue();
						key.DsaParameters.Q = codec.GetChild(2).ReadRawValue();
						key.DsaParameters.G = codec.GetChild(3).ReadRawValue();
						key.DsaParameters.Y = codec.GetChild(4).ReadRawValue();
						key.DsaParameters.X = codec.GetChild(5).ReadRawValue();
					}
				}
				else if (key.KeyType == KeyTypeEc)
				{
					if (isPkcs8)
					{
						if (!"1.2.840.10045.2.1".Equals(ReadAlgorithmOid(data)))
						{
							throw new System.Exception("Invalid PKCS8 ECC key data");
						}
						// Tag 48 is a constructed SEQUENCE, meaning explicit curve parameters that
						// are parsed and mapped to a curve id; any other tag is read as a
						// named-curve OBJECT IDENTIFIER.
						if (codec.GetChild(1).GetChild(1).GetTagByte() == 48)
						{
							EcDomainParameters domainParameters = CertificateEncoding.ParseEcPrivateKey(codec.GetChild(1).GetChild(1).ReadRawValue());
							key.EcParameters.CurveType = EcKey.CurveIdFromParameters(domainParameters);
						}
						else
						{
							 key.EcParameters.SetCurveOid(codec.GetChild(1).GetChild(1).ReadObjectIdString());
						}
						// From here codec is the inner ECPrivateKey, so the common code below
						// serves both the PKCS#8 and the bare layout.
						codec = codec.GetChild(2).ReadNestedBuffer();
						codec.ParseRecursively();
					}
					// Child 1 of ECPrivateKey is the private value OCTET STRING, after the version
					// at child 0.
					key.EcParameters.PrivateKeyValue = codec.GetChild(1).ReadRawValue();
					BerCodec parametersNode = null;
					BerCodec publicKeyNode = null;
					// Both optional fields present: [0] parameters at child 2 and [1] public key
					// at child 3, each wrapping one value read as its child 0.
					if (codec.GetChildCount() == 4)
					{
						parametersNode = codec.GetChild(2).GetChild(0);
						publicKeyNode = codec.GetChild(3).GetChild(0);
					}
					else if (codec.GetChildCount() == 3)
					{
						// With one optional field the tag tells which it is: bit 0x20 marks a
						// constructed tag and the low nibble gives the context number, 0 for
						// parameters and 1 for the public key. With only version and private
						// value, neither node is set.
						if ((codec.GetChild(2).GetTagByte() & 0x20) == 0x20 && (codec.GetChild(2).GetTagByte() & 0x0F) == 0x00)
						{
							parametersNode = codec.GetChild(2).GetChild(0);
						}
						if ((codec.GetChild(2).GetTagByte() & 0x20) == 0x20 && (codec.GetChild(2).GetTagByte() & 0x0F) == 0x01)
						{
							publicKeyNode = codec.GetChild(2).GetChild(0);
						}
					}
					
					// Parameters found here are applied after any taken from the PKCS#8
					// AlgorithmIdentifier, so when both exist these are the values kept.
					if (parametersNode != null)
					{
						// Same split as above between explicit parameters and a named-curve OID,
						// here decided by masking the tag with AesBlockSize.
						if ((parametersNode.GetTagByte() & CertificateEncoding.AesBlockSize) == CertificateEncoding.AesBlockSize )
						{
							EcDomainParameters curveParameters = CertificateEncoding.ParseEcPrivateKey(parametersNode.ReadRawValue());
							key.EcParameters.CurveType = EcKey.CurveIdFromParameters(curveParameters);
						}
						else
						{
							key.EcParameters.SetCurveOid(parametersNode.ReadObjectIdString());
						}
					}

					if (publicKeyNode != null)
					{
						// The public key is a BIT STRING; ReadBitStringBytes yields its content
						// for SetPublicKey.
						key.EcParameters.SetPublicKey(publicKeyNode.ReadBitStringBytes());
					}
										
				}
                else if (key.KeyType == KeyTypeEdDsa)
                {
                    // The EdDSA branch reads the PKCS#8 layout whatever isPkcs8 says: the curve
                    // OID is the first child of the AlgorithmIdentifier at child 1.
                    key.EdParameters.SetCurveOid(codec.GetChild(1).GetChild(0).ReadObjectIdString());
                    // The private key OCTET STRING wraps another OCTET STRING; parsing the outer
                    // content once exposes the inner value, whose bytes become EdPrivateKey.
                    BerCodec privateCodec = new BerCodec(codec.GetChild(2).ReadRawValue());
                    privateCodec.ParseChildren();
                    key.EdParameters.EdPrivateKey = privateCodec.ReadRawValue();
                    // Children after index 2 are optional trailing fields; each primitive one
                    // whose tag has bits 0x80 and 0x01 set, as a context-specific [1] tag does, is
                    // taken as the public key, so a later match overwrites an earlier one.
                    for (int index = 3; codec.GetChildCount() > index; ++index)
                    {
						if ((codec.GetChild(index).GetTagByte() & 0x20) == 0x20)
						{
							continue;
						}
                        if ((codec.GetChild(index).GetTagByte() & 0x81) != 0x81)
                        {
                            continue;
                        }
                        key.EdParameters.EdPublicKey = codec.GetChild(index).ReadRawValue();
                    }
                    // Initialize runs only after curve, private key and the optional public key
                    // are all assigned.
                    key.EdParameters.Initialize();

                }
                else
                {
                    throw new PgpException(280, "Unknown key type.");
                }
			}
			catch (System.Exception ex)
			{
				// The message is captured here and the exception replaced after the try, so
				// callers see one exception type and code for decoding failures in this method.
				error = PgpException.GetMessage(ex);
			}
			if (!StringHelper.IsNullOrEmpty(error))
			{
				throw new PgpException(280, "Error decoding key: " + error);
			}
		}

		/// <summary>
		/// Text holding 'PRIVATE KEY' goes through the PEM decoder; anything else, such as an RSA
		/// PUBLIC KEY block, goes through ImportRawKey. Either result is copied into key by
		/// LoadFromAsn1Key.
		/// </summary>
		public static void ImportPrivateKeyPem(KeyContainer key, string pem)
		{
			AsymmetricKeyBase asymmetricKey = null;
			if (pem.Contains("PRIVATE KEY"))
			{
				// This one-argument ImportPemKey returns a key object, unlike the two-argument
				// method below that fills a container.
				asymmetricKey = CertificateEncoding.ImportPemKey(pem);
			}
			else
			{
				asymmetricKey = CertificateEncoding.ImportRawKey(pem);
			}
			CertificateEncoding.LoadFromAsn1Key(key, asymmetricKey);
		}

		public static void ImportPemKey(KeyContainer key, string pem)
		{
			// Traditional per-algorithm PEM labels go to ImportPrivateKeyPem; every other PEM
			// text, including PKCS#8 labels, is handled by LoadPemKey.
			if (pem.Contains("BEGIN RSA PRIVATE KEY") || pem.Contains("BEGIN RSA PUBLIC KEY") || 
				pem.Contains("BEGIN DSA PRIVATE KEY") || pem.Contains("BEGIN EC PRIVATE KEY"))
			{
				CertificateEncoding.ImportPrivateKeyPem(key, pem);
				return;
			}
			CertificateEncoding.LoadPemKey(key, pem);
		}

		/// <summary>
		/// Reads a binary blob whose four ASCII bytes at offset 8 name the layout and whose bit
		/// length is the int at HeaderLengthOffset. Each number field is reversed after extraction
		/// into the big-endian order RSAParameters and DSAParameters use. Any magic other than RSA2
		/// or DSS2 throws PgpException 280.
		/// </summary>
		public static KeyContainer ParsePuttyKeyBlob(byte[] blob)
		{
			KeyContainer key = new KeyContainer();
			string magic = StringHelper.GetAsciiString(blob, 8, 4);
			int bitLength = System.BitConverter.ToInt32(blob, HeaderLengthOffset);
			int byteLength = bitLength / 8;
			if (magic == "RSA2")
			{
				key.KeyType = 1;
				// Fields after the modulus are half the modulus length. For a 2048-bit key
				// byteLength is 256 and halfLength 128, so P starts at IvBlockBytes + 256, Q at +
				// 384, DP at + 512, DQ at + 640, and D at + 896 with 256 bytes; the 128-byte slot
				// at + 768 is not read.
				int halfLength = byteLength / 2;
				key.RsaParameters.Exponent = StringHelper.SubArray(blob, AesBlockSize, 4);
				key.RsaParameters.Modulus = StringHelper.SubArray(blob, IvBlockBytes, halfLength * 2);
				key.RsaParameters.P = StringHelper.SubArray(blob, IvBlockBytes + halfLength * 2, halfLength);
				key.RsaParameters.Q = StringHelper.SubArray(blob, IvBlockBytes + halfLength * 3, halfLength);
				key.RsaParameters.DP = StringHelper.SubArray(blob, IvBlockBytes + halfLength * 4, halfLength);
				key.RsaParameters.DQ = StringHelper.SubArray(blob, IvBlockBytes + halfLength * 5, halfLength);
				key.RsaParameters.D = StringHelper.SubArray(blob, IvBlockBytes + halfLength * 7, halfLength * 2);
				System.Array.Reverse(key.RsaParameters.Exponent);
				System.Array.Reverse(key.RsaParameters.Modulus);
				System.Array.Reverse(key.RsaParameters.P);
				System.Array.Reverse(key.RsaParameters.Q);
				System.Array.Reverse(key.RsaParameters.DP);
				System.Array.Reverse(key.RsaParameters.DQ);
				System.Array.Reverse(key.RsaParameters.D);
				// InverseQ is computed as the inverse of Q modulo P from the reversed, positive
				// primes.
				BigIntegerValue q = new BigIntegerValue(1, key.RsaParameters.Q);
				BigIntegerValue p = new BigIntegerValue(1, key.RsaParameters.P);
				key.RsaParameters.InverseQ = q.ModInverse(p).ToUnsignedBytes();
				return key;
			}
			if (magic == "DSS2")
			{
				key.KeyType = KeyTypeDsa;
				// P and G are byteLength long and Q and X IvBlockBytes long; G starts at 36 +
				// byteLength and X at 36 + 2 * byteLength.
				key.DsaParameters.P = StringHelper.SubArray(blob, AesBlockSize, bitLength / 8);
				key.DsaParameters.Q = StringHelper.SubArray(blob, AesBlockSize + byteLength, IvBlockBytes);
				key.DsaParameters.G = StringHelper.SubArray(blob, 36 + byteLength, byteLength);
				key.DsaParameters.X = StringHelper.SubArray(blob, 36 + byteLength * 2, IvBlockBytes);
				System.Array.Reverse(key.DsaParameters.P);
				System.Array.Reverse(key.DsaParameters.Q);
				System.Array.Reverse(key.DsaParameters.G);
				System.Array.Reverse(key.DsaParameters.X);
				BigIntegerValue g = new BigIntegerValue(1, key.DsaParameters.G);
				BigIntegerValue p = new BigIntegerValue(1, key.DsaParameters.P);
				BigIntegerValue x = new BigIntegerValue(1, key.DsaParameters.X);
				// Y is not read from the blob; it is derived as G^X mod P.
				key.DsaParameters.Y = g.ModPow(x, p).ToUnsignedBytes();
				return key;
			}
			string message = "The certificate could not be decoded: corrupt key blob.";
			throw new PgpException(280, message);
		}

		/// <summary>
		/// Writes a little-endian RSA2 blob for RSA and a DSS4 blob for DSA; any other key yields
		/// an empty array. The fixed eight-byte prefixes are written as given.
		/// </summary>
		public static byte[] ExportPuttyKeyBlob(KeyContainer key)
		{
			ByteBuffer2 buffer = new ByteBuffer2();
			if (key.IsRsa())
			{
				System.Security.Cryptography.RSAParameters rsaParameters = key.ExportRsaPrivate();
				CryptoUtilities.NormalizeRsaParameters(ref rsaParameters);
				// Adds 8 to the modulus bit length and rounds down to a multiple of 512, which
				// absorbs one leading zero byte: 256 bytes gives (2048 + 8) / 512 * 512 = 2048,
				// and 257 bytes gives (2056 + 8) / 512 * 512 = 2048 as well.
				int bitLength = ((rsaParameters.Modulus.Length * 8 + 8) / 512 * 512);
				BigIntegerValue p = new BigIntegerValue(1, rsaParameters.P);
				BigIntegerValue inverseQ = new BigIntegerValue(1, rsaParameters.InverseQ);
				// The coefficient is reduced modulo P before writing, so its value never exceeds
				// P.
				BigIntegerValue coefficient = inverseQ.Mod(p);
				buffer.Write(new byte[] {7, 2, 0, 0, 0, 164, 0, 0});
				buffer.WriteString("RSA2");
				buffer.Write(StringHelper.IntToBytes(bitLength, 4));
				// Only the first four bytes of the exponent are read into the integer that is
				// written.
				int exponent = StringHelper.BytesToInt(rsaParameters.Exponent, 0, 4);
				buffer.Write(StringHelper.IntToBytes(exponent, 4));
				// Modulus and D take bitLength / 8 bytes; P, Q, DP, DQ and the coefficient take
				// bitLength / AesBlockSize bytes.
				CertificateEncoding.WriteUnsignedBlock(buffer, rsaParameters.Modulus, bitLength / 8);
				CertificateEncoding.WriteUnsignedBlock(buffer, rsaParameters.P, bitLength / CertificateEncoding.AesBlockSize);
				CertificateEncoding.WriteUnsignedBlock(buffer, rsaParameters.Q, bitLength / CertificateEncoding.AesBlockSize);
				CertificateEncoding.WriteUnsignedBlock(buffer, rsaParameters.DP, bitLength / CertificateEncoding.AesBlockSize);
				CertificateEncoding.WriteUnsignedBlock(buffer, rsaParameters.DQ, bitLength / CertificateEncoding.AesBlockSize);
				// GetTrimmedBytes turns the reduced big integer into bytes before padding.
				byte[] coefficientBytes = CryptoUtilities.GetTrimmedBytes(coefficient);
				CertificateEncoding.WriteUnsignedBlock(buffer, coefficientBytes, bitLength / CertificateEncoding.AesBlockSize);
				CertificateEncoding.WriteUnsignedBlock(buffer, rsaParameters.D, bitLength / 8);
				return buffer.ToArray();
			}
			if (key.IsDsa())
			{
				System.Security.Cryptography.DSAParameters dsaParameters = key.ExportDsaPrivate();
				CryptoUtilities.NormalizeDsaParameters(ref dsaParameters);
				byte[] pBytes = CryptoUtilities.TrimLeadingZero(dsaParameters.P);
				byte[] qBytes = CryptoUtilities.TrimLeadingZero(dsaParameters.Q);
				byte[] gBytes = CryptoUtilities.TrimLeadingZero(dsaParameters.G);
				byte[] yBytes = CryptoUtilities.TrimLeadingZero(dsaParameters.Y);
				byte[] xBytes = CryptoUtilities.TrimLeadingZero(dsaParameters.X);
				// G and Y are padded to P's bit length plus 8, rounded down to a multiple of 64: a
				// 128-byte P gives (1024 + 8) / 64 * 64 = 1024 bits, so 128 bytes each.
				int paddedLength = (pBytes.Length * 8 + 8) / 64 * 64;
				buffer.Write(new byte[] {7, 3, 0, 0, 0, 34, 0, 0});
				buffer.WriteString("DSS4");
				// Header words record the bit lengths of P, Q and X; the zero word between them
				// and the all-ones and zero filler bytes are written as constants.
				buffer.Write(StringHelper.IntToBytes(pBytes.Length * 8, 4));
				buffer.Write(StringHelper.IntToBytes(qBytes.Length * 8, 4));
				buffer.Write(new byte[4]);
				buffer.Write(StringHelper.IntToBytes(xBytes.Length * 8, 4));
				buffer.Write(new byte[] {CertificateEncoding.AllOnesByte, CertificateEncoding.AllOnesByte, CertificateEncoding.AllOnesByte, CertificateEncoding.AllOnesByte});
				buffer.Write(new byte[CertificateEncoding.IvBlockBytes]);
				// P, Q and X are written at their own trimmed length with no padding.
				CertificateEncoding.WriteUnsignedBlock(buffer, pBytes, pBytes.Length);
				CertificateEncoding.WriteUnsignedBlock(buffer, qBytes, qBytes.Length);
				CertificateEncoding.WriteUnsignedBlock(buffer, gBytes, paddedLength / 8);
				CertificateEncoding.WriteUnsignedBlock(buffer, yBytes, paddedLength / 8);
				CertificateEncoding.WriteUnsignedBlock(buffer, xBytes, xBytes.Length);
				return buffer.ToArray();
			}
			return SecurityProvider.EmptyBytes;
		}

		/// <summary>
		/// Writes a big-endian value as exactly length little-endian bytes. It reverses the
		/// caller's array in place, so that array is little-endian after the call. Shorter values
		/// are zero-padded at the high end; longer values are cut to their first length bytes after
		/// reversal, the low-order ones. Example: a 257-byte modulus with a leading zero and length
		/// 256 loses only that zero.
		/// </summary>
		private static void WriteUnsignedBlock(ByteBuffer2 buffer, byte[] value, int length)
		{
			int padding = 0;
			if (value.Length < length)
			{
				padding = length - value.Length;
				length -= padding;
			}
			System.Array.Reverse(value);
			buffer.Write(value, 0, length);
			for (int i = 0; i < padding; i++)
			{
				buffer.WriteByte((byte)0);
			}
		}

		/// <summary>
		/// Loads any PEM accepted by LoadPemKey and re-exports the private key under the 'PKCS1'
		/// option of ExportPrivateKey.
		/// </summary>
		public static string ConvertToPkcs1Pem(string pem)
		{
			KeyContainer key = new KeyContainer();
			CertificateEncoding.LoadPemKey(key, pem);
			return CertificateEncoding.ExportPrivateKey(key, "PKCS1");
		}

		/// <summary>
		/// Loads the PEM key and returns the ExportPuttyKeyBytes output for password and comment,
		/// converted to a string by BytesToString.
		/// </summary>
		public static string ExportKeyBase64(string pem, string password, string comment)
		{
			KeyContainer key = new KeyContainer();
			CertificateEncoding.LoadPemKey(key, pem);
			return StringHelper.BytesToString(CertificateEncoding.ExportPuttyKeyBytes(key, password, comment));
		}

		/// <summary>
		/// Dispatches on format: most names match case-insensitively in full, while the openssh,
		/// ssh2publickey and ssh2privatekey families match by prefix so a '|N' suffix can set the
		/// line length. Branches that return nothing fall through to the final 'Unsupported export
		/// format' exception, and 'PEM' recurses into this method with a concrete format. options
		/// may supply 'Comment', 'FakeCertSubject' and 'CertAttrs'.
		/// </summary>
		public static byte[] ExportKey(CertificateStore2 store, string format, bool exportPrivate, string password, System.Collections.Hashtable options)
		{
			if (store.IsEmpty())
			{
				throw new PgpException(288, "A valid certificate must be loaded before exporting.");
			}
			// Refuses private export whenever the store reports a secret entry, before any format
			// is considered.
			if (exportPrivate && store.HasSecretEntry())
			{
				throw new PgpException(288, "Cannot export PKCS#11 certificate\'s private key");
			}
			string comment = DictionaryHelper.Get(options, "Comment") == null ? "" : (string)DictionaryHelper.Get(options, "Comment");
			// Auto picks by entry kind: a PKCS#12 entry with private export yields an empty array,
			// certificate-bearing entries yield a PEM certificate, and plain key entries yield
			// PKCS#8 text, encrypted with password when private.
			if (StringHelper.EqualsIgnoreCase(format, "Auto"))
			{
				// Both operands are evaluated because & does not short-circuit; the outcome equals
				// that of &&.
				if (store.HasPkcs12Entry() & exportPrivate)
				{
					return SecurityProvider.EmptyBytes;
				}
				if (store.HasTrustedEntry() || (store.HasCertificateChainEntry() || store.HasPkcs12Entry()))
				{
					return StringHelper.EncodePem(store.GetCertificateBytes(), "CERTIFICATE");
				}
				if (store.HasPlainKeyEntry())
				{
					if (exportPrivate)
					{
						if (!store.HasSecretKey())
						{
							throw new PgpException(288, "Cannot export public key to PKCS8 private key format.");
						}
						return StringHelper.StringToBytes(CertificateEncoding.ExportPkcs8Encrypted(store.GetActiveKey(), password));
					}
					return StringHelper.StringToBytes(CertificateEncoding.ExportPkcs8Unencrypted(store.GetActiveKey()));
				}
			}
			else if (StringHelper.EqualsIgnoreCase(format, "PFX") || StringHelper.EqualsIgnoreCase(format, "PKCS12"))
			{
				// An existing PKCS#12 entry yields an empty array rather than being re-encoded.
				if (store.HasPkcs12Entry())
				{
					return SecurityProvider.EmptyBytes;
				}
				if (store.HasPlainKeyEntry())
				{
					// A plain key has no certificate, so a self-signed one is built with the
					// optional FakeCertSubject; the key is bundled only when IsComplete reports
					// true.
					string fakeSubject = (string)DictionaryHelper.Get(options, "FakeCertSubject");
					SignedCertificateBody certificate = CertificateEncoding.CreateSelfSigned(store.GetActiveKey(), fakeSubject);
					if (!store.GetActiveKey().IsComplete())
					{
						return CertificateEncoding.CreatePkcs12(certificate, password, null, null);
					}
					return CertificateEncoding.CreatePkcs12(certificate, password, store.GetActiveKey(), null);
				}
				if (store.HasTrustedEntry())
				{
					return CertificateEncoding.CreatePkcs12(store.GetCertificate().Structure.Certificate, password, null, null);
				}
			}
			else if (StringHelper.EqualsIgnoreCase(format, "P7B"))
			{
				// A chain entry returns the stored bytes unchanged; otherwise a new SignedData is
				// built holding the store's single certificate.
				if (store.HasCertificateChainEntry())
				{
					return store.GetData();
				}
				if (store.HasPlainKeyEntry())
				{
					throw new PgpException(288, "Cannot export key to P7B format.");
				}
				ContentInfo contentInfo = Pkcs7CertificateStore.CreateSignedData();
				Pkcs7CertificateStore.AddCertificate(contentInfo, store.GetCertificateBytes());
				return contentInfo.GetEncoded();
			}
			else if (StringHelper.EqualsIgnoreCase(format, "X509"))
			{
				if (store.HasPlainKeyEntry())
				{
					throw new PgpException(288, "Cannot export key to X509 format.");
				}
				return StringHelper.EncodePem(store.GetCertificateBytes(), "CERTIFICATE");
			}
			else if (StringHelper.EqualsIgnoreCase(format, "XML"))
			{
				// && binds tighter than ||, so chain and trusted entries export the certificate
				// here even with exportPrivate, while a PKCS#12 entry does so only for public
				// export.
				if (!exportPrivate && store.HasPkcs12Entry() || (store.HasCertificateChainEntry() || store.HasTrustedEntry()))
				{
					return StringHelper.StringToBytes("<X509Data><X509Certificate>" + StringHelper.BytesToString(StringHelper.EncodeBase64(store.GetCertificateBytes())) + "</X509Certificate></X509Data>");
				}
				// Key XML is produced for RSA and DSA only; EC and EdDSA keys reach the exception
				// at the end of this block.
				if (store.GetActiveKey() != null)
				{
					if (exportPrivate && !store.HasSecretKey())
					{
						throw new PgpException(288, "Cannot export public key to XML private key format.");
					}
					if (store.HasRsaKey())
					{
						if (!exportPrivate)
						{
							return StringHelper.StringToBytes(CertificateEncoding.RsaToXml(store.ExportRsaParameters(), false));
						}
						return StringHelper.StringToBytes(CertificateEncoding.RsaToXml(store.ExportRsaPrivateParameters(), true));
					}
					else if (store.HasDsaKey())
					{
						if (!exportPrivate)
						{
							return StringHelper.StringToBytes(CertificateEncoding.DsaToXml(store.ExportDsaParameters(), false));
						}
						return StringHelper.StringToBytes(CertificateEncoding.DsaToXml(store.ExportDsaPrivateParameters(), true));
					}
					throw new PgpException(288, "Cannot export ECDSA key or EdDSA key to XML format.");
				}
			}
			else if (StringHelper.EqualsIgnoreCase(format, "PKCS8"))
			{
				if (store.GetActiveKey() == null)
				{
					throw new PgpException(288, "Cannot export certificate to PKCS8 format.");
				}
				if (exportPrivate)
				{
					if (!store.HasSecretKey())
					{
						throw new PgpException(288, "Cannot export public key to PKCS8 private key format.");
					}
					return StringHelper.StringToBytes(CertificateEncoding.ExportPkcs8Encrypted(store.GetActiveKey(), password));
				}
				return StringHelper.StringToBytes(CertificateEncoding.ExportPkcs8Unencrypted(store.GetActiveKey()));
			}
			else if (StringHelper.EqualsIgnoreCase(format, "PEM"))
			{
				if (exportPrivate)
				{
					// PEM maps RSA and DSA keys to PKCS1 and other keys to PKCS8; for public
					// export a loaded certificate takes priority over the key.
					return CertificateEncoding.ExportKey(store, (store.GetActiveKey().IsRsa() || store.GetActiveKey().IsDsa()) ? "PKCS1" : "PKCS8", true, password, options);
				}
				if (store.GetCertificate() != null)
				{
					return CertificateEncoding.ExportKey(store, "X509", false, password, options);
				}
				if (store.GetActiveKey() != null)
				{
					return CertificateEncoding.ExportKey(store, (store.GetActiveKey().IsRsa() || store.GetActiveKey().IsDsa()) ? "PKCS1" : "PKCS8", false, password, options);
				}
			}
			else if (StringHelper.EqualsIgnoreCase(format, "PKCS1"))
			{
				if (store.GetActiveKey() == null)
				{
					throw new PgpException(288, "Cannot export certificate to PKCS1 format.");
				}
				if (exportPrivate)
				{
					if (!store.HasSecretKey())
					{
						throw new PgpException(288, "Cannot export public key to PKCS1/PEM private key format.");
					}
					return StringHelper.StringToBytes(CertificateEncoding.ExportPkcs1Encrypted(store.GetActiveKey(), password));
				}
				return StringHelper.StringToBytes(CertificateEncoding.ExportPkcs1Unencrypted(store.GetActiveKey()));
			}
			else if (format.ToLower(CultureInfo.InvariantCulture).StartsWith("openssh", System.StringComparison.Ordinal))
			{
				if (store.GetActiveKey() == null)
				{
					throw new PgpException(288, "Cannot export certificate to OpenSSH format.");
				}
				if (exportPrivate)
				{
					if (!store.HasSecretKey())
					{
						throw new PgpException(288, "Cannot export public key to OpenSSHPrivateKey format.");
					}
					// The OpenSSH private path takes its comment from the key's own 'comment'
					// property, not from the options 'Comment' used by the public formats.
					string keyComment = DictionaryHelper.Get(store.GetActiveKey().Properties, "comment") == null ? "" : (string)DictionaryHelper.Get(store.GetActiveKey().Properties, "comment");
					return StringHelper.StringToBytes(ExportOpenSshPrivateKey(store.GetActiveKey(), password, keyComment));
				}
				// 'OpenSSH|64' gives a line length of 64; without a second part 72 is used, and a
				// non-numeric second part makes int.Parse throw.
				string[] parts = StringHelper.Split(format, "|", true);
				int lineLength = parts.Length > 1 ? int.Parse(parts[1]) : 72;
				return StringHelper.StringToBytes(CertificateEncoding.ExportSshPublicKey(store.GetActiveKey(), false, lineLength, comment));
		
			}
			else if (format.ToLower(CultureInfo.InvariantCulture).StartsWith("ssh2publickey", System.StringComparison.Ordinal))
			{
				if (store.GetActiveKey() == null)
				{
					throw new PgpException(288, "Cannot export certificate to SSH2PublicKey format.");
				}
				string[] publicParts = StringHelper.Split(format, "|", true);
				int publicLineLength = publicParts.Length > 1 ? int.Parse(publicParts[1]) : 72;
				return StringHelper.StringToBytes(CertificateEncoding.ExportSshPublicKey(store.GetActiveKey(), true, publicLineLength, comment));
			}
			else if (format.ToLower(CultureInfo.InvariantCulture).StartsWith("ssh2privatekey", System.StringComparison.Ordinal))
			{
				if (store.GetActiveKey() == null)
				{
					throw new PgpException(288, "Cannot export certificate to SSH2PublicKey format.");
				}
				string[] privateParts = StringHelper.Split(format, "|", true);
				int privateLineLength = privateParts.Length > 1 ? int.Parse(privateParts[1]) : 72;
				return StringHelper.StringToBytes(ExportSsh2PrivateKey(store.GetActiveKey(), privateLineLength, comment, password));
				
			}
			else if (StringHelper.EqualsIgnoreCase(format, "JWK"))
			{
				if (store.GetActiveKey() == null)
				{
					throw new PgpException(288, "Cannot export certificate to JWK format.");
				}
				// The active key's Properties are replaced with options 'CertAttrs' before the
				// secret-key check, so the assignment stays on the store's key even when the
				// export then throws.
				store.GetActiveKey().Properties = (System.Collections.Hashtable)DictionaryHelper.Get(options, "CertAttrs");
				if (exportPrivate && !store.HasSecretKey())
				{
					throw new PgpException(288, "Cannot export public key to JWK private key format.");
				}
				return StringHelper.StringToBytes(CertificateEncoding.ExportJwk(store.GetActiveKey(), exportPrivate));
			}
            else if (StringHelper.EqualsIgnoreCase(format, "PPK"))
            {
                if (store.GetActiveKey() == null)
                {
                    throw new PgpException(288, "Cannot export certificate to PPK format.");
                }
                if (!store.HasSecretKey())
                {
                    throw new PgpException(288, "Cannot export public key to PPK format.");
                }
                // PPK returns the bytes of ExportPuttyKeyBytes directly instead of converting a
                // string, and always needs the secret key.
                return CertificateEncoding.ExportPuttyKeyBytes(store.GetActiveKey(), password, comment);

            }
            throw new PgpException(292, "Unsupported export format: " + format);
		}


		/// <summary>
		/// Generates a new key pair and stores its private parameters in a fresh KeyContainer.
		/// keySize applies to RSA and DSA only; ECDSA and EdDSA names pick a fixed curve id
		/// instead. Names compare case-insensitively.
		/// </summary>
		public static KeyContainer CreateKeyFromAlgorithm(string algorithm, int keySize)
		{
			KeyContainer key = new KeyContainer();
			if (StringHelper.EqualsIgnoreCase(algorithm, "RSA"))
			{
				System.Security.Cryptography.AsymmetricAlgorithm rsa = CryptoUtilities.CreateAsymmetricAlgorithm("RSA");
				CryptoUtilities.SetAsymmetricKeySize(rsa, keySize);
				System.Security.Cryptography.RSAParameters rsaParameters = (System.Security.Cryptography.RSAParameters)CryptoUtilities.ExportAsymmetricKey(rsa, true);
				key.KeyType = 1;
				key.RsaParameters = rsaParameters;
			}
			else if (StringHelper.EqualsIgnoreCase(algorithm, "DSA"))
			{
				System.Security.Cryptography.AsymmetricAlgorithm dsa = CryptoUtilities.CreateAsymmetricAlgorithm("DSA");
				CryptoUtilities.SetAsymmetricKeySize(dsa, keySize);
				System.Security.Cryptography.DSAParameters dsaParameters = (System.Security.Cryptography.DSAParameters)CryptoUtilities.ExportAsymmetricKey(dsa, true);
				key.KeyType = KeyTypeDsa;
				key.DsaParameters = dsaParameters;
			}
			else if (algorithm.ToUpper(CultureInfo.InvariantCulture).StartsWith("ECDSA", System.StringComparison.Ordinal))
			{
				int curveId;
				if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_P256"))
				{
					curveId = 0;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_P384"))
				{
					curveId = 1;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_P521"))
				{
					curveId = 2;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_secp256k1"))
				{
					curveId = CertificateEncoding.Secp256k1CurveId;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_secp224k1"))
				{
					curveId = 9;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_secp192k1"))
				{
					curveId = 8;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "ECDSA_secp160k1"))
				{
					curveId = 7;
				}
				else
				{
					throw new CryptoException2("Unsupported public key algorithm.");
				}
				// The generic algorithm object is cast to CngEcdsa so the curve can be set before
				// the private key is exported.
				System.Security.Cryptography.AsymmetricAlgorithm ecdsa = CryptoUtilities.CreateAsymmetricAlgorithm("ECDSA");
				((CngEcdsa)ecdsa).SetCurveId(curveId);
				CertificateKey ecParameters = (CertificateKey)CryptoUtilities.ExportAsymmetricKey(ecdsa, true);
				key.KeyType = KeyTypeEc;
				key.EcParameters = ecParameters;
			}
			else if (algorithm.ToUpper(CultureInfo.InvariantCulture).StartsWith("ED", System.StringComparison.Ordinal))
			{
				int edCurveId;
				if (StringHelper.EqualsIgnoreCase(algorithm, "Ed25519"))
				{
					edCurveId = 3;
				}
				else if (StringHelper.EqualsIgnoreCase(algorithm, "Ed448"))
				{
					edCurveId = 4;
				}
				else
				{
					throw new CryptoException2("Unsupported public key algorithm.");
				}
				// Ed25519 and Ed448 keys come from the same ECDSA object with curve id 3 or 4 and
				// are stored in EdParameters.
				System.Security.Cryptography.AsymmetricAlgorithm eddsa = CryptoUtilities.CreateAsymmetricAlgorithm("ECDSA");
				((CngEcdsa)eddsa).SetCurveId(edCurveId);
				CertificateKey edParameters = (CertificateKey)CryptoUtilities.ExportAsymmetricKey(eddsa, true);
				key.KeyType = KeyTypeEdDsa;
				key.EdParameters = edParameters;
			}
			
			
			else
			{
				throw new CryptoException2("Unsupported public key algorithm.");
			}
			return key;
		}

		/// <summary>
		/// Drops exactly one leading zero byte and returns the same array otherwise; value must
		/// hold at least one byte for the first index check.
		/// </summary>
		private static byte[] TrimLeadingZero(byte[] value)
		{
			if (value[0] == 0)
			{
				return StringHelper.SubArray(value, 1, value.Length - 1);
			}
			return value;
		}

		/// <summary>
		/// Reads a private PEM key, builds a key object with an empty string argument, and encodes
		/// it with password and cipher as an OpenSSH private key inside PEM armor.
		/// </summary>
		public static string ExportOpenSshPrivateKey(string pem, string password, string cipher)
		{
			KeyContainer key = new KeyContainer();
			CertificateEncoding.LoadPrivatePem(key, pem);
			byte[] encoded = PrivateKeyStore.EncodeOpenSsh(CertificateEncoding.CreateKeyObject(key, ""), password, cipher);
			return StringHelper.BytesToString(StringHelper.EncodePem(encoded, "OPENSSH PRIVATE KEY"));
		}

		/// <summary>
		/// Returns the first OBJECT IDENTIFIER (tag 6) inside the first SEQUENCE (tag 48) of data,
		/// or an empty string when that shape is absent or parsing throws; no exception reaches the
		/// caller.
		/// </summary>
		public static string ReadCurveOid(byte[] data)
		{
			try
			{
				BerCodec codec = new BerCodec(data);
				codec.ParseChildren();
				if (codec.GetChildCount() > 0 && codec.GetChild(0).tagByte == 48)
				{
					codec.GetChild(0).ParseChildren();
					if (codec.GetChild(0).GetChildCount() > 0 && codec.GetChild(0).GetChild(0).tagByte == 6)
					{
						return codec.GetChild(0).GetChild(0).ReadObjectIdString();
					}
				}
			}
			catch (System.Exception)
			{
			}
			return "";
		}

		/// <summary>
		/// Matches the PKCS#8 PrivateKeyInfo shape: an INTEGER version (tag 2) then an
		/// AlgorithmIdentifier SEQUENCE (tag 48) whose first element is an OID. Any other shape or
		/// parse error returns an empty string, which the OID comparisons in ImportPkcs8Key then
		/// reject.
		/// </summary>
		public static string ReadAlgorithmOid(byte[] data)
		{
			try
			{
				BerCodec codec = new BerCodec(data);
				codec.ParseChildren();
				if (codec.GetChildCount() >= 2 && codec.GetChild(0).tagByte == 2 && codec.GetChild(1).tagByte == 48)
				{
					codec.GetChild(1).ParseChildren();
					if (codec.GetChild(1).GetChildCount() > 0 && codec.GetChild(1).GetChild(0).tagByte == 6)
					{
						return codec.GetChild(1).GetChild(0).ReadObjectIdString();
					}
				}
			}
			catch (System.Exception)
			{
			}
			return "";
		}

		/// <summary>
		/// Maps the well-known OIDs rsaEncryption, id-dsa, id-ecPublicKey and the Ed25519 and Ed448
		/// OIDs to 1 to 4; both Edwards OIDs share 4, and any other string, including an empty one,
		/// gives 0. oid must not be null.
		/// </summary>
		public static int MapOidToKeyType(string oid)
		{
			int keyType = 0;
			if (oid.Equals("1.2.840.113549.1.1.1"))
			{
				keyType = 1;
			}
			else if (oid.Equals("1.2.840.10040.4.1"))
			{
				keyType = 2;
			}
			else if (oid.Equals("1.2.840.10045.2.1"))
			{
				keyType = 3;
			}
			else if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113"))
			{
				keyType = 4;
			}
			else
			{
				keyType = 0;
			}
			return keyType;
		}

		/// <summary>
		/// Decodes a certificate collection and appends the GetKeyBytes text of each entry, walking
		/// from the last stored certificate to the first, each followed by CRLF.
		/// </summary>
		public static string GetCertificateChainPem(byte[] data)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			AttributeCollection collection = new AttributeCollection();
			collection.DecodeComplete(data);
			ObjectList certificates = collection.Attributes;
			for (int i = certificates.Size() - 1; i >= 0; i--)
			{
				CertificateManager2 certificate = new CertificateManager2(((SignedCertificateBody)certificates.Get(i)).GetEncoded());
				builder.Append(StringHelper.GetString(certificate.GetKeyBytes()) + "\r\n");
			}
			return builder.ToString();
		}

		/// <summary>
		/// Starts from certificate and repeatedly searches its store chain for a certificate that
		/// VerifyCertificateSignature accepts with the current one; each found issuer goes to the
		/// front and becomes current, so the result runs from the topmost issuer found down to
		/// certificate. The encoded collection keeps that order.
		/// </summary>
		public static byte[] BuildCertificateChain(CertificateManager2 certificate)
		{
			AttributeCollection collection = new AttributeCollection();
			CertificateManager2[] storeChain = certificate.GetChainFromStore();
			ObjectList chain = new ObjectList();
			chain.Add(certificate);
			CertificateManager2 current = certificate;
			for (int i = 0; i < storeChain.Length; i++)
			{
				CertificateManager2 candidate = storeChain[i];
				// A candidate byte-identical to current is skipped, so a self-signed top
				// certificate cannot match itself.
				if (!StringHelper.BytesEqual(current.GetRawCertBytes(), candidate.GetRawCertBytes()))
				{
					try
					{
						if (CertificateEncoding.VerifyCertificateSignature(current.GetRawCertBytes(), candidate.GetRawCertBytes()))
						{
							chain.Insert(0, candidate);
							current = candidate;
							// Setting i to -1 restarts the scan at index 0 after the loop
							// increment, since the next issuer may sit anywhere in storeChain.
							i = -1;
						}
					}
					catch (CryptoException2)
					{
						// A CryptoException2 from the signature check ends the search with the
						// chain built so far.
						break;
					}
				}
			}
			for (int j = 0; j < chain.Size(); j++)
			{
				CertificateManager2 member = (CertificateManager2)chain.Get(j);
				SignedCertificateBody body = new SignedCertificateBody();
				body.DecodeComplete(member.GetRawCertBytes());
				collection.Attributes.Add(body);
			}
			return collection.GetEncoded();
		}

		/// <summary>
		/// Appends certificate and then issuers found among the certificates in pemText, leaf
		/// first, unlike BuildCertificateChain which prepends. Each step looks for a candidate
		/// whose normalized subject equals the normalized GetCommonName text of the current
		/// certificate and whose signature check passes.
		/// </summary>
		public static void AppendIssuerChain(CertificateManager2 certificate, string pemText, ObjectList chain)
		{
			chain.Add(certificate);
			if (StringHelper.IsNullOrEmpty(pemText))
			{
				return;
			}
			string[] parts = SplitCertificates(pemText);
			ObjectList candidates = new ObjectList();
			int index;
			for (index = 0; index < parts.Length; index++)
			{
				CertificateManager2 parsed = new CertificateManager2(7, parts[index], "", "*");
				candidates.Add(parsed);
			}
			CertificateManager2 current = certificate;
			while (true)
			{
				string issuer = CertificateEncoding.NormalizeDistinguishedName(current.GetCommonName());
				for (index = 0; index < candidates.Size(); index++)
				{
					CertificateManager2 candidate = (CertificateManager2)candidates.Get(index);
					try
					{
						if (CertificateEncoding.NormalizeDistinguishedName(candidate.GetSubjectNameText()).Equals(issuer) && CertificateEncoding.VerifyCertificateSignature(current.GetRawCertBytes(), candidate.GetRawCertBytes()))
						{
							current = candidate;
							chain.Add(candidate);
							break;
						}
					}
					catch (CryptoException2)
					{
						// On CryptoException2 the inner loop stops with index on that candidate;
						// it is removed below and the search continues from the same current
						// certificate.
						break;
					}
				}
				// A full pass without a match ends the walk. Each used or failing candidate is
				// removed, so candidates shrinks every pass and the loop always ends.
				if (index >= candidates.Size())
				{
					break;
				}
				candidates.RemoveAt(index);
			}
		}

		/// <summary>
		/// Compares two big-endian byte arrays as unsigned integers, so leading zeros do not
		/// matter: {0x00, 0x01} equals {0x01}. Two nulls are equal; exactly one null is not.
		/// </summary>
		public static bool AreIntegerBytesEqual(byte[] first, byte[] second)
		{
			if (first == null && second == null)
			{
				return true;
			}
			if (first == null || second == null)
			{
				return false;
			}
			BigIntegerValue firstValue = new BigIntegerValue(1, first);
			BigIntegerValue secondValue = new BigIntegerValue(1, second);
			return firstValue.Equals(secondValue);
		}

        /// <summary>
        /// Reads explicit elliptic-curve domain parameters in order: version, field (type OID then
        /// prime), curve (a, b and an optional seed BIT STRING), base point, order and an optional
        /// cofactor that defaults to 1. The field-type OID is read and not checked; the next value
        /// is always used as a prime modulus.
        /// </summary>
        public static EcDomainParameters ParseEcPrivateKey(byte[] data)
		{
			BerCodec codec = new BerCodec(data);
			codec.ReadInteger();
			BerCodec fieldCodec = new BerCodec(codec.ReadRawValue());
			fieldCodec.ReadObjectIdArcs();
			PrimeField field = new PrimeField(new BigIntegerValue(1, fieldCodec.ReadRawValue()));
			BerCodec curveCodec = new BerCodec(codec.ReadRawValue());
			BigIntegerValue coefficientA = new BigIntegerValue(1, curveCodec.ReadRawValue());
			BigIntegerValue coefficientB = new BigIntegerValue(1, curveCodec.ReadRawValue());
			byte[] seed = null;
			if (!curveCodec.IsAtEnd())
			{
				seed = curveCodec.ReadBitStringBytes();
			}
			EcCurve curve = new EcCurve(field, coefficientA, coefficientB, seed);
			byte[] encodedPoint = codec.ReadRawValue();
			// The base point must be uncompressed, 0x04 followed by X and Y of equal length: a
			// 65-byte point gives (65 - 1) / 2 = 32 bytes per coordinate. Any other first byte
			// throws.
			int coordinateLength = (encodedPoint.Length - 1) / 2;
			byte[] xBytes = new byte[coordinateLength];
			byte[] yBytes = new byte[coordinateLength];
			if (encodedPoint[0] == 4)
			{
				SystemUtils.CopyElements(encodedPoint, 1, xBytes, 0, coordinateLength);
				SystemUtils.CopyElements(encodedPoint, 1 + coordinateLength, yBytes, 0, coordinateLength);
			}
			else
			{
				throw new PgpException("Unsupported ECPoint format.");
			}
			EcPoint generator = new EcPoint(new BigIntegerValue(1, xBytes), new BigIntegerValue(1, yBytes));
			BigIntegerValue order = new BigIntegerValue(1, codec.ReadRawValue());
			int cofactor = 1;
			if (!codec.IsAtEnd())
			{
				cofactor = codec.ReadInteger();
			}
			return new EcDomainParameters(curve, generator, order, cofactor);
		}

		/// <summary>
		/// Walks the XML tree depth-first with pending as a stack, collecting certificates from
		/// X509Data and RSA or DSA keys from RSAKeyValue and DSAKeyValue into the caller's lists.
		/// Matching elements are not descended into. Siblings are popped last first, so items under
		/// one parent are appended in reverse document order.
		/// </summary>
		public static void ParseXmlKeyValues(string xml, ObjectList certificates, ObjectList keys)
		{
			// Text without any of the three element names is rejected before any parsing.
			if (xml.IndexOf("DSAKeyValue", System.StringComparison.Ordinal) >= 0 || xml.IndexOf("RSAKeyValue", System.StringComparison.Ordinal) >= 0 || xml.IndexOf("X509Data", System.StringComparison.Ordinal) >= 0)
			{
				XmlStreamParser parser = new XmlStreamParser(null, new object());
				parser.SetBuildDom(true);
				parser.WriteText(xml);
				ObjectList pending = new ObjectList();
				if (parser.rootNode != null)
				{
					pending.Add(parser.rootNode);
				}
				while (pending.Size() > 0)
				{
					XmlNode node = (XmlNode)pending.Get(pending.Size() - 1);
					pending.RemoveAt(pending.Size() - 1);
					if (node.MatchesName("X509Data"))
					{
						// Only the first X509Certificate child is used; its text content is
						// Base64-decoded.
						XmlNode certificateNode = node.FindChild("X509Certificate");
						if (certificateNode != null)
						{
							certificates.Add(new CertificateWrapper(StringHelper.DecodeBase64(certificateNode.GetAnnotation())));
						}
					}
					else if (node.MatchesName("RSAKeyValue"))
					{
						KeyContainer rsaKey = new KeyContainer();
						rsaKey.KeyType = 1;
						// Child names map to RSAParameters fields; unknown children are ignored
						// and a field absent from the XML stays unset.
						for (int i = 0; i < node.CountChildren(); i++)
						{
							XmlNode child = node.ChildAt(i);
							if (child.MatchesName("Modulus"))
							{
								rsaKey.RsaParameters.Modulus = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("Exponent"))
							{
								rsaKey.RsaParameters.Exponent = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("D"))
							{
								rsaKey.RsaParameters.D = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("P"))
							{
								rsaKey.RsaParameters.P = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("Q"))
							{
								rsaKey.RsaParameters.Q = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("DP"))
							{
								rsaKey.RsaParameters.DP = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("DQ"))
							{
								rsaKey.RsaParameters.DQ = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("InverseQ"))
							{
								rsaKey.RsaParameters.InverseQ = StringHelper.DecodeBase64(child.GetAnnotation());
							}
						}
						keys.Add(rsaKey);
					}
					else if (node.MatchesName("DSAKeyValue"))
					{
						KeyContainer dsaKey = new KeyContainer();
						dsaKey.KeyType = KeyTypeDsa;
						for (int j = 0; j < node.CountChildren(); j++)
						{
							XmlNode child = node.ChildAt(j);
							if (child.MatchesName("P"))
							{
								dsaKey.DsaParameters.P = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("Q"))
							{
								dsaKey.DsaParameters.Q = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("G"))
							{
								dsaKey.DsaParameters.G = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("Y"))
							{
								dsaKey.DsaParameters.Y = StringHelper.DecodeBase64(child.GetAnnotation());
							}
							else if (child.MatchesName("X"))
							{
								dsaKey.DsaParameters.X = StringHelper.DecodeBase64(child.GetAnnotation());
							}
						}
						keys.Add(dsaKey);
					}
					else
					{
						for (int k = 0; k < node.CountChildren(); k++)
						{
							pending.Add(node.ChildAt(k));
						}
					}
				}
				// The check uses the list sizes, so lists passed in non-empty suppress this error
				// even when nothing new was found.
				if (certificates.Size() <= 0 && keys.Size() <= 0)
				{
					throw new PgpException(271, "Cannot open certificate store: XML encoding method is unknown.");
				}
			}
			else
			{
				throw new PgpException(271, "Cannot open certificate store: XML encoding method is unknown.");
			}
		}

		/// <summary>
		/// Returns the first index whose subject contains subject as a distinguished name, raw or
		/// after normalization; failing that, the first index whose subject text contains subject
		/// case-insensitively; otherwise -1. A null, empty or '*' subject picks the first non-null
		/// entry, and null entries are skipped.
		/// </summary>
		public static int FindMatchingCertIndex(ObjectList certificates, string subject)
		{
			if (certificates.Size() == 0)
			{
				return -1;
			}
			int partialMatch = -1;
			for (int i = 0; i < certificates.Size(); i++)
			{
				if (certificates.Get(i) != null)
				{
					string name = CertificateEncoding.ToDistinguishedName(((CertificateChoice)certificates.Get(i)).Certificate.TbsCertificate.Subject.Name);
					if (subject == null || (subject.Length == 0 || subject.Equals("*")))
					{
						return i;
					}
					if (CertificateEncoding.ContainsDistinguishedName(name, subject) || CertificateEncoding.ContainsDistinguishedName(CertificateEncoding.NormalizeDistinguishedName(name), CertificateEncoding.NormalizeDistinguishedName(subject)))
					{
						return i;
					}
					if (partialMatch < 0)
					{
						if (name.ToLower(CultureInfo.InvariantCulture).Contains(subject.ToLower(CultureInfo.InvariantCulture)) || CertificateEncoding.NormalizeDistinguishedName(name).ToLower(CultureInfo.InvariantCulture).Contains(CertificateEncoding.NormalizeDistinguishedName(subject.ToLower(CultureInfo.InvariantCulture))))
						{
							partialMatch = i;
						}
					}
				}
			}
			return partialMatch;
		}

		/// <summary>
		/// Copies text from start up to the next CR or LF into line[0] and returns where the next
		/// line begins, treating CRLF as one break. For 'ab\r\ncd' from 0, line[0] is 'ab' and the
		/// result is 4; at the end of text the result is text.Length.
		/// </summary>
		private static int ReadLine(string text, int start, string[] line)
		{
			line[0] = "";
			int end = start;
			while (end < text.Length && (text[end] != '\r' && text[end] != '\n'))
			{
				end++;
			}
			line[0] = StringHelper.SubstringRange(text, start, end);
			if (end + 1 < text.Length && (text[end] == '\r' && text[end + 1] == '\n'))
			{
				return end + 2;
			}
			if (end < text.Length)
			{
				return end + 1;
			}
			return end;
		}

		/// <summary>
		/// Accepts letters, digits, '+' and '/', and '=' only as the final character or as the
		/// first of a final '=='. Any whitespace makes it false; an empty string returns true.
		/// </summary>
		private static bool IsBase64String(string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (ch != '/' && ch != '+' && (ch < '0' || (ch > '9' && ((ch < 'a' || ch > 'z') && ((ch < 'A' || ch > 'Z') && (ch != '=' || i + 1 != text.Length && (ch != '=' || i + 2 != text.Length || text[i + 1] != '=')))))))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the first index at or after position that is not a space, tab, CR or LF, or
		/// text.Length when none remains.
		/// </summary>
		private static int SkipWhitespace(string text, int position)
		{
			while (position < text.Length && (text[position] == ' ' || (text[position] == '\t' || (text[position] == '\r' || text[position] == '\n'))))
			{
				position++;
			}
			return position;
		}

		/// <summary>
		/// Parses 'Name: value' header lines into a table of trimmed names and values, or returns
		/// null when text is null, empty or yields no header. For 'Proc-Type: 4,ENCRYPTED\r\n' the
		/// entry is 'Proc-Type' with '4,ENCRYPTED'. A backslash before CRLF continues a value on
		/// the next line, dropping the backslash and break.
		/// </summary>
		private static System.Collections.Hashtable ParseKeyHeaders(string text)
		{
			System.Collections.Hashtable headers = new System.Collections.Hashtable();
			if (text != null && text.Length > 0)
			{
				int position = 0;
				// Parsing continues while a colon remains beyond index 0; trailing text without a
				// colon is ignored.
				while (position < text.Length && text.IndexOf(':', position) > 0)
				{
					string key = "";
					string value = "";
					while (text[position] != ':')
					{
						key += text[position];
						position++;
					}
					position++;
					while (position < text.Length && text[position] == ' ')
					{
						position++;
					}
					while (position < text.Length && text[position] != '\r')
					{
						if (text[position] == '\\' && position + 2 < text.Length && (text[position + 1] == '\r' && text[position + 2] == '\n'))
						{
							position += 3;
						}
						else
						{
							value += text[position];
							position++;
						}
					}
					// Each line is expected to end in CRLF: after the value stops at CR, two
					// characters are skipped to reach the next name.
					position += 2;
					key = key.Trim();
					value = value.Trim();
					DictionaryHelper.Set(headers, key, value);
				}
			}
			if (headers.Count <= 0)
			{
				return null;
			}
			return headers;
		}

	}
#pragma warning restore 1591
}
