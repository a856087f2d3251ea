/*
 * Turns serialized RSA, DSA, EC and Edwards/Montgomery keys into a KeyContainer by filling its
 * KeyType and one of its RsaParameters, DsaParameters, EcParameters or EdParameters sets. Each
 * loader first works out the algorithm from the input (a type code, an SSH algorithm name, a PEM
 * label, an ASN.1 algorithm OID or a JWK kty), and some decrypt a block before reading the key
 * fields in the order that format stores them. Several loaders hand off to one another: LoadPemKey
 * goes through LoadFromAsn1Key, LoadSshPublicKeyLine through LoadSshPublicKeyBlob,
 * DecodePkcs8PrivateKey through LoadKeyWithType, and LoadKeyWithType and LoadPrivatePem through
 * ImportPkcs8Key. Failures surface as PgpException; code 271 mostly marks an unrecognised format
 * and 280 mostly marks a failure while reading or decrypting fields.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed partial class CertificateEncoding
	{
		/// <summary>
		/// Copies the components of an already parsed key object into the container, choosing the
		/// branch from the source's numeric type code (1 RSA, 2 DSA, 3 EC, 4 Edwards); any other
		/// code leaves the container as Reset left it.
		/// </summary>
		public static void LoadFromAsn1Key(KeyContainer key, AsymmetricKeyBase source)
		{
			// Reset comes first because every component below is copied only when non-null, so
			// anything the source lacks keeps whatever value Reset gives it.
			key.Reset();
			if (source.GetKeyType() == 1)
			{
				RsaKey rsaKey = (RsaKey)source;
				key.KeyType = 1;
				// Field mapping: Prime1 goes to P, Prime2 to Q, Exponent1 to DP, Exponent2 to DQ
				// and Coefficient to InverseQ; a public-only source simply leaves the private
				// fields untouched.
				if (rsaKey.PublicExponent != null)
				{
					key.RsaParameters.Exponent = rsaKey.PublicExponent.ToByteArray();
				}
				if (rsaKey.Modulus != null)
				{
					key.RsaParameters.Modulus = rsaKey.Modulus.ToByteArray();
				}
				if (rsaKey.Prime1 != null)
				{
					key.RsaParameters.P = rsaKey.Prime1.ToByteArray();
				}
				if (rsaKey.Prime2 != null)
				{
					key.RsaParameters.Q = rsaKey.Prime2.ToByteArray();
				}
				if (rsaKey.Exponent1 != null)
				{
					key.RsaParameters.DP = rsaKey.Exponent1.ToByteArray();
				}
				if (rsaKey.Exponent2 != null)
				{
					key.RsaParameters.DQ = rsaKey.Exponent2.ToByteArray();
				}
				if (rsaKey.Coefficient != null)
				{
					key.RsaParameters.InverseQ = rsaKey.Coefficient.ToByteArray();
				}
				if (rsaKey.PrivateExponent != null)
				{
					key.RsaParameters.D = rsaKey.PrivateExponent.ToByteArray();
					return;
				}
			}
			else if (source.GetKeyType() == 2)
			{
				DsaKey dsaKey = (DsaKey)source;
				key.KeyType = KeyTypeDsa;
				if (dsaKey.Prime != null)
				{
					key.DsaParameters.P = dsaKey.Prime.ToByteArray();
				}
				if (dsaKey.Subprime != null)
				{
					key.DsaParameters.Q = dsaKey.Subprime.ToByteArray();
				}
				if (dsaKey.Generator != null)
				{
					key.DsaParameters.G = dsaKey.Generator.ToByteArray();
				}
				if (dsaKey.PublicValue != null)
				{
					key.DsaParameters.Y = dsaKey.PublicValue.ToByteArray();
				}
				if (dsaKey.PrivateValue != null)
				{
					key.DsaParameters.X = dsaKey.PrivateValue.ToByteArray();
					return;
				}
			}
			else if (source.GetKeyType() == 3)
			{
				EcKey ecKey = (EcKey)source;
				// KeyType takes the source's own type code, which is 3 in this branch, rather than
				// a named constant.
				key.KeyType = ecKey.GetKeyType();
				key.EcParameters.curveId = ecKey.CurveId;
				if (ecKey.PublicX != null)
				{
					// Each EC coordinate is passed through CertificateKey.a with the curve's S()
					// value, after curveId has been set from the curve id above, so the curve must
					// be assigned before any coordinate.
					key.EcParameters.publicX = CertificateKey.PadLeft(ecKey.PublicX.ToByteArray(), key.EcParameters.GetKeySize());
				}
				if (ecKey.PublicY != null)
				{
					key.EcParameters.publicY = CertificateKey.PadLeft(ecKey.PublicY.ToByteArray(), key.EcParameters.GetKeySize());
				}
				if (ecKey.PrivateValue != null)
				{
					// The private scalar is padded to the same curve-dependent length as the
					// public coordinates.
					key.EcParameters.privateScalar = CertificateKey.PadLeft(ecKey.PrivateValue.ToByteArray(), key.EcParameters.GetKeySize());
					return;
				}
			}
			else if (source.GetKeyType() == 4)
			{
				EdDsaKey edKey = (EdDsaKey)source;
				key.KeyType = edKey.GetKeyType();
				// The curve id is copied as is, with no mapping, so it must already use the
				// container's curve numbering.
				key.EdParameters.curveId = edKey.Curve;
				if (edKey.GetPublicKey() != null)
				{
					// Despite the names, GetPublicKey() guards the assignment of PrivateData to
					// rawPublicKey and GetPrivateKey() guards PublicData to rawPrivateKey; the PPK
					// and OpenSSH loaders put public bytes in rawPublicKey and private bytes in
					// rawPrivateKey.
					key.EdParameters.rawPublicKey = edKey.PrivateData;
				}
				if (edKey.GetPrivateKey() != null)
				{
					key.EdParameters.rawPrivateKey = edKey.PublicData;
				}
			}
		}

		/// <summary>
		/// Reads a PuTTY PPK key: headers and sections are parsed from the text, the Private
		/// section is decrypted, and the key fields are then read from the Public and decrypted
		/// Private blobs.
		/// </summary>
		public static void LoadPuttyKeyFile(KeyContainer key, string fileText, string password)
		{
			Hashtable headers = new Hashtable();
			Hashtable sections = new Hashtable();
			// ParsePpkHeaders fills both tables; a false return means the text is not a recognised
			// PPK layout and gives error 271.
			if (!ParsePpkHeaders(fileText, headers, sections))
			{
				throw new PgpException(271, "Cannot open certificate store: PPK encoding method is unknown.");
			}
			string encryption = (string)DictionaryHelper.Get(headers, "Encryption");
			string publicBlob = (string)DictionaryHelper.Get(sections, "Public");
			string privateBlob = (string)DictionaryHelper.Get(sections, "Private");
			byte[] derivedKey = null;
			ByteBuffer4 privateReader;
			ByteBuffer4 publicReader;
			// Argon2 is set up only for a PuTTY-User-Key-File-3 header with aes256-cbc; in every
			// other case derivedKey stays null and DecryptPkcs8Block receives only the password
			// and the Encryption value.
			if (headers.ContainsKey("PuTTY-User-Key-File-3") && StringHelper.EqualsIgnoreCase(encryption, "aes256-cbc"))
			{
				try
				{
					Argon2Engine argon2 = new Argon2Engine();
					argon2.SetVariantFromName((string)DictionaryHelper.Get(headers, "Key-Derivation"));
					argon2.SetMemoryCost(int.Parse((string)DictionaryHelper.Get(headers, "Argon2-Memory")));
					argon2.SetIterations(int.Parse((string)DictionaryHelper.Get(headers, "Argon2-Passes")));
					argon2.SetParallelism(int.Parse((string)DictionaryHelper.Get(headers, "Argon2-Parallelism")));
					argon2.SetSalt(StringHelper.HexToBytes((string)DictionaryHelper.Get(headers, "Argon2-Salt")));
					byte[] passwordBytes = StringHelper.GetBytes(password);
					derivedKey = argon2.DeriveKey(passwordBytes, 0, passwordBytes.Length);
				}
				catch (Exception)
				{
					throw new PgpException(280, DecryptFailureMessage);
				}
			}
			// Only the private blob is decrypted; the public blob is read as plain bytes.
			privateReader = new ByteBuffer4(DecryptPkcs8Block(EnsureLeadingZero(StringHelper.GetBytes(privateBlob)), derivedKey, password, encryption));
			publicReader = new ByteBuffer4(EnsureLeadingZero(StringHelper.GetBytes(publicBlob)));
			string algorithm = string.Empty;
			try
			{
				// The public blob starts with the algorithm name, which picks the branch below; if
				// that read fails, the input is reported as a structure error (271), not as a
				// password error.
				algorithm = publicReader.ReadString();
			}
			catch (PgpException ex)
			{
				string message = "Cannot open certificate store: Unknown key structure. Please verify that the PEM data is correctly encoded.";
				throw new PgpException(ex, 271, message);
			}
			if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-rsa"))
			{
				key.KeyType = 1;
				try
				{
					// The public blob holds e and then n; the private blob holds d, p, q and the
					// inverse of q, so DP and DQ are not set by this loader.
					key.RsaParameters.Exponent = publicReader.ReadLengthPrefixed();
					key.RsaParameters.Modulus = publicReader.ReadLengthPrefixed();
					key.RsaParameters.D = privateReader.ReadLengthPrefixed();
					key.RsaParameters.P = privateReader.ReadLengthPrefixed();
					key.RsaParameters.Q = privateReader.ReadLengthPrefixed();
					key.RsaParameters.InverseQ = privateReader.ReadLengthPrefixed();
					return;
				}
				catch (Exception)
				{
					throw new PgpException(280, DecryptFailureMessage);
				}
			}
			if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-dss"))
			{
				key.KeyType = KeyTypeDsa;
				try
				{
					// The four domain and public values come from the public blob, and only X
					// comes from the decrypted private blob.
					key.DsaParameters.P = publicReader.ReadLengthPrefixed();
					key.DsaParameters.Q = publicReader.ReadLengthPrefixed();
					key.DsaParameters.G = publicReader.ReadLengthPrefixed();
					key.DsaParameters.Y = publicReader.ReadLengthPrefixed();
					key.DsaParameters.X = privateReader.ReadLengthPrefixed();
					return;
				}
				catch (Exception)
				{
					throw new PgpException(280, DecryptFailureMessage);
				}
			}
			if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-ed25519") || StringHelper.EqualsIgnoreCase(algorithm, "ssh-ed448"))
			{
				key.KeyType = KeyTypeEdDsa;
				try
				{
					// Each blob holds one length-prefixed field after the algorithm name; the
					// private one is stored as rawPrivateKey without trimming.
					byte[] privateData = privateReader.ReadLengthPrefixed();
					byte[] publicData = publicReader.ReadLengthPrefixed();
					// curveId 3 marks Ed25519 and 4 marks Ed448, the same values the JWK and
					// OpenSSH loaders use.
					key.EdParameters.curveId = (StringHelper.EqualsIgnoreCase(algorithm, "ssh-ed25519") ? 3 : 4);
					key.EdParameters.rawPublicKey = publicData;
					key.EdParameters.rawPrivateKey = privateData;
					return;
				}
				catch (Exception)
				{
					throw new PgpException(280, DecryptFailureMessage);
				}
			}
			if (StringHelper.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp256") || StringHelper.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp384") || StringHelper.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp521"))
			{
				key.KeyType = KeyTypeEc;
				try
				{
					// The public blob repeats a curve name string before the encoded point; the
					// private scalar is stored as read, with no padding to the curve size.
					key.EcParameters.curveId = EcKey.CurveIdFromName(publicReader.ReadString());
					key.EcParameters.SetPublicKey(publicReader.ReadLengthPrefixed());
					key.EcParameters.privateScalar = privateReader.ReadLengthPrefixed();
					return;
				}
				catch (Exception)
				{
					throw new PgpException(280, DecryptFailureMessage);
				}
			}
			throw new PgpException(271, "Cannot open certificate store: Unrecognized SSH public key algorithm.");
		}

		/// <summary>
		/// Builds a key from JWK JSON: kty fixes the key type, then every top-level member is read
		/// once, and only the names that type knows are stored in the key parameters.
		/// </summary>
		public static void LoadJsonWebKey(KeyContainer key, string json)
		{
			JsonDocument document = new JsonDocument(null, new object());
			document.SetParseOptions(1);
			document.SetTrimWhitespace(true);
			document.SetDomMode(true);
			document.FeedText(json);
			// kty has to be read before the loop because the loop uses KeyType to decide how each
			// member is read; RSA, EC and OKP are accepted and anything else, or no kty at all,
			// gives 271.
			if (document.TrySelectPath("/json/kty"))
			{
				string keyType = document.GetCurrentRawText();
				if (keyType.Equals("RSA"))
				{
					key.KeyType = 1;
				}
				else if (keyType.Equals("EC"))
				{
					key.KeyType = KeyTypeEc;
				}
				else
				{
					if (!keyType.Equals("OKP"))
					{
						throw new PgpException(271, "Unsupported 'kty'.");
					}
					key.KeyType = KeyTypeEdDsa;
				}
			}
			else
			{
				throw new PgpException(271, "No 'kty' found.");
			}
			// All members of the top-level object are walked in order, so crv, x, y and d may
			// appear in any order.
			document.SelectPathOrThrow("/json/");
			ObjectList members = document.GetSelectedNodes();
			for (int i = 0; i < members.GetCount(); i++)
			{
				string name = ((JsonNode)members.Get(i)).GetName();
				// Each member is selected by its own path and its raw text is read; for
				// {"kty":"EC","crv":"P-256","x":...,"y":...} this gives curveId 0 plus decoded
				// publicX and publicY.
				document.SelectPathOrThrow("/json/" + name);
				string value = document.GetCurrentRawText();
				// KeyType does not change inside the loop, so at most one of the three type blocks
				// acts on a member; names a block does not know are skipped there but still
				// recorded at the end of the iteration.
				if (key.KeyType == KeyTypeEc)
				{
					if ("crv".Equals(name))
					{
						// EC curve mapping: P-256 to 0, P-384 to 1, P-521 to
						// CertificateKey.CurveP521 and secp256k1 to Secp256k1CurveId; any other
						// crv stops the load with 271.
						if ("P-256".Equals(value))
						{
							key.EcParameters.curveId = 0;
						}
						else if ("P-384".Equals(value))
						{
							key.EcParameters.curveId = 1;
						}
						else if ("P-521".Equals(value))
						{
							key.EcParameters.curveId = CertificateKey.CurveP521;
						}
						else
						{
							if (!"secp256k1".Equals(value))
							{
								throw new PgpException(271, "Unsupported 'crv' value.");
							}
							key.EcParameters.curveId = Secp256k1CurveId;
						}
					}
					else if ("x".Equals(name))
					{
						// Coordinates and the private scalar are stored as decoded, with no
						// padding to the curve size.
						key.EcParameters.publicX = StringHelper.FromBase64Url(value);
					}
					else if ("y".Equals(name))
					{
						key.EcParameters.publicY = StringHelper.FromBase64Url(value);
					}
					else if ("d".Equals(name))
					{
						key.EcParameters.privateScalar = StringHelper.FromBase64Url(value);
					}
				}
				if (key.KeyType == 1)
				{
					// For RSA every member value, including kty itself, is run through
					// StringHelper.FromBase64Url before its name is checked; only the listed names
					// are stored.
					byte[] decoded = StringHelper.FromBase64Url(value);
					if ("n".Equals(name))
					{
						key.RsaParameters.Modulus = decoded;
					}
					else if ("e".Equals(name))
					{
						key.RsaParameters.Exponent = decoded;
					}
					else if ("d".Equals(name))
					{
						key.RsaParameters.D = decoded;
					}
					else if ("p".Equals(name))
					{
						key.RsaParameters.P = decoded;
					}
					else if ("q".Equals(name))
					{
						key.RsaParameters.Q = decoded;
					}
					else if ("dp".Equals(name))
					{
						key.RsaParameters.DP = decoded;
					}
					else if ("dq".Equals(name))
					{
						key.RsaParameters.DQ = decoded;
					}
					else if ("qi".Equals(name))
					{
						key.RsaParameters.InverseQ = decoded;
					}
				}
				if (key.KeyType == KeyTypeEdDsa)
				{
					if ("crv".Equals(name))
					{
						// OKP curve mapping: Ed25519 to 3, Ed448 to 4, X25519 to 5 and X448 to 6;
						// all four share KeyTypeEdDsa, and any other crv gives 271.
						if ("Ed25519".Equals(value))
						{
							key.EdParameters.curveId = 3;
						}
						else if ("Ed448".Equals(value))
						{
							key.EdParameters.curveId = 4;
						}
						else if ("X25519".Equals(value))
						{
							key.EdParameters.curveId = 5;
						}
						else
						{
							if (!"X448".Equals(value))
							{
								throw new PgpException(271, "Unsupported 'crv' value.");
							}
							key.EdParameters.curveId = 6;
						}
					}
					else if ("x".Equals(name))
					{
						key.EdParameters.rawPublicKey = StringHelper.FromBase64Url(value);
					}
					else if ("d".Equals(name))
					{
						key.EdParameters.rawPrivateKey = StringHelper.FromBase64Url(value);
					}
				}
				// Every member, including kty and names the key ignores, is stored in Properties
				// under "JWK_", the text of the current node kind, "_" and the member name,
				// holding the raw text value.
				DictionaryHelper.SetValue(key.Properties, "JWK_" + document.GetCurrentKind().ToString() + "_" + name, value);
			}
			// Only RSA (n and e) and EC (x and y) are checked for required members; an OKP key
			// with no x or d passes without error.
			if (key.KeyType == 1)
			{
				if (key.RsaParameters.Modulus == null || key.RsaParameters.Exponent == null)
				{
					throw new PgpException(271, "RSA's 'n' and/or 'e' header is missing.");
				}
			}
			else if (key.KeyType == KeyTypeEc && (key.EcParameters.publicX == null || key.EcParameters.publicY == null))
			{
				throw new PgpException(271, "ECDSA's 'x' and/or 'y' header is missing.");
			}
		}

		/// <summary>
		/// Routes PEM text to one of two importers by whether it contains "PRIVATE KEY" anywhere,
		/// then copies the parsed key into the container through LoadFromAsn1Key, which resets the
		/// container first.
		/// </summary>
		public static void LoadPemKey(KeyContainer key, string pem)
		{
			AsymmetricKeyBase parsed = null;
			if (pem.Contains("PRIVATE KEY"))
			{
				parsed = ImportPemKeyData(pem);
			}
			else
			{
				parsed = ImportRawKeyData(pem);
			}
			LoadFromAsn1Key(key, parsed);
		}

		/// <summary>
		/// Loads a PKCS#8 private key and, when encrypted is true, first unwraps the encrypted form
		/// using the password; the key type then comes from the algorithm OID of the plain data.
		/// </summary>
		public static void DecodePkcs8PrivateKey(KeyContainer key, byte[] data, bool normalize, bool encrypted, string password)
		{
			BerCodec asn = null;
			try
			{
				if (normalize)
				{
					// When normalize is set, the input first goes through EnsureLeadingZero, the
					// same step the SSH loaders apply.
					data = EnsureLeadingZero(data);
				}
				string message;
				if (encrypted)
				{
					// In the encrypted form, element 1 of the outer sequence holds the ciphertext
					// and the first nested element holds the scheme OID with its parameters.
					asn = new BerCodec(data);
					data = asn.ReadNestedAt(0).ReadBytesAt(1);
					string schemeOid = asn.ReadNestedAt(0).ReadNestedAt(0).ReadObjectIdString();
					BerCodec kdfParams = null;
					string cipherName = "";
					byte[] iv = null;
					byte[] salt = null;
					int iterations = 0;
					string hashName = "";
					// This branch handles PBES2, where the KDF and the cipher each have their own
					// OID and parameters; every other scheme OID goes to the fixed cipher and hash
					// pairs below.
					if (schemeOid.Equals("1.2.840.113549.1.5.13"))
					{
						string kdfOid = asn.ReadNestedAt(0).ReadNestedAt(0).ReadNestedAt(1).ReadNestedAt(0).ReadObjectIdString();
						kdfParams = asn.ReadNestedAt(0).ReadNestedAt(0).ReadNestedAt(1).ReadNestedAt(0).ReadNestedAt(1);
						salt = kdfParams.ReadRawValue();
						iterations = kdfParams.ReadInteger();
						hashName = "hmacsha1";
						// The KDF parameters hold the salt and iteration count, and may hold a PRF
						// OID at index 2; without one, or with a different one, the hash stays
						// hmacsha1, and any exception from reading it is swallowed so a missing
						// PRF is not an error.
						try
						{
							if (kdfParams.ReadNestedAt(2).ReadObjectIdString().Equals("1.2.840.113549.2.9"))
							{
								hashName = "hmacsha256";
							}
						}
						catch (Exception)
						{
						}
						BerCodec cipherParams = asn.ReadNestedAt(0).ReadNestedAt(0).ReadNestedAt(1).ReadNestedAt(1);
						cipherName = cipherParams.ReadObjectIdString();
						iv = cipherParams.ReadRawValue();
						// The KDF OID must be the single one accepted here; otherwise the load
						// stops with 271 before any decryption.
						if (!kdfOid.Equals("1.2.840.113549.1.5.12") || !schemeOid.Equals("1.2.840.113549.1.5.13"))
						{
							throw new PgpException(271, "Failed to decode PKCS8 private key: Unsupported PBKDF or PBES2 algorithm.");
						}
						// Only three cipher OIDs are mapped to names that DecryptWithAlgorithm
						// takes; any other stops the load with its OID in the message.
						if (cipherName.Equals("1.2.840.113549.3.7"))
						{
							cipherName = "DES-EDE3-CBC";
						}
						else if (cipherName.Equals("2.16.840.1.101.3.4.1.2"))
						{
							cipherName = "AES-128-CBC";
						}
						else if (cipherName.Equals("2.16.840.1.101.3.4.1.42"))
						{
							cipherName = "AES-256-CBC";
						}
						else
						{
							string prefix = "Failed to decode PKCS8 private key: Unsupported encryption algorithm.";
							message = prefix + " (OID: " + cipherName + ")";
							throw new PgpException(271, message);
						}
					}
					else
					{
						// In these schemes the salt and iteration count sit directly in the scheme
						// parameters and there is no IV, so iv stays null; each accepted OID fixes
						// one cipher and hash pair.
						kdfParams = asn.ReadNestedAt(0).ReadNestedAt(0).ReadNestedAt(1);
						salt = kdfParams.ReadRawValue();
						iterations = kdfParams.ReadInteger();
						if (schemeOid.Equals("1.2.840.113549.1.5.1"))
						{
							cipherName = "DES-CBC";
							hashName = "MD2";
						}
						else if (schemeOid.Equals("1.2.840.113549.1.5.4"))
						{
							cipherName = "RC2-CBC";
							hashName = "MD2";
						}
						else if (schemeOid.Equals("1.2.840.113549.1.5.3"))
						{
							cipherName = "DES-CBC";
							hashName = "MD5";
						}
						else if (schemeOid.Equals("1.2.840.113549.1.5.6"))
						{
							cipherName = "RC2-CBC";
							hashName = "MD5";
						}
						else if (schemeOid.Equals("1.2.840.113549.1.5.10"))
						{
							cipherName = "DES-CBC";
							hashName = "SHA1";
						}
						else
						{
							if (!schemeOid.Equals("1.2.840.113549.1.5.11"))
							{
								string prefix = "Failed to decode PKCS8 private key: Unsupported pbesType oid: ";
								message = prefix + schemeOid + ".";
								throw new PgpException(271, message);
							}
							cipherName = "RC2-CBC";
							hashName = "SHA1";
						}
					}
					// After this call, data holds the plain PKCS#8 structure, which the
					// unencrypted path reads directly.
					data = DecryptWithAlgorithm(data, password, cipherName, salt, false, hashName, iterations, iv);
				}
				int keyType = MapOidToKeyType(ReadAlgorithmOid(data));
				LoadKeyWithType(key, keyType, data);
			}
			catch (Exception ex)
			{
				throw new PgpException(271, "Failed to decode PKCS8 private key: " + PgpException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Reads an "SSH2 ENCRYPTED PRIVATE" key: after a fixed 32-bit magic value, a header names
		/// the key type and the cipher, a length-prefixed block is decrypted, and the key fields
		/// are read from the plaintext with bit-length-prefixed integers.
		/// </summary>
		public static void LoadSshEncryptedKey(KeyContainer key, byte[] data, string password)
		{
			data = EnsureLeadingZero(data);
			ByteBuffer4 reader = new ByteBuffer4(data);
			if (reader.ReadInt32() != 1064303083)
			{
				string message = "Cannot open certificate store: Invalid header in \"SSH2 ENCRYPTED PRIVATE\" data.";
				throw new PgpException(271, message);
			}
			// The 32-bit value after the magic is read and not used.
			reader.ReadInt32();
			string keyTypeName = reader.ReadString();
			string cipherName = reader.ReadString();
			data = reader.ReadLengthPrefixed();
			// Exceptions raised during decryption are not caught here, so they reach the caller
			// unchanged; only failures while reading the fields afterwards are reported as a wrong
			// password.
			data = DecryptPemBlock(data, password, cipherName, null, true);
			// The type name is lowercased with the invariant culture and matched by ordinal
			// prefix, so for example "if-modn{sign{rsa-pkcs1-sha1}" reaches the RSA branch.
			string lowerTypeName = keyTypeName.ToLower(CultureInfo.InvariantCulture);
			ByteBuffer4 keyReader = new ByteBuffer4(data);
			if (lowerTypeName.StartsWith("if-modn{sign{rsa", StringComparison.Ordinal))
			{
				try
				{
					key.KeyType = 1;
					// After one skipped 32-bit value, the fields come in the order e, d, n,
					// inverse of q, q, p; DP and DQ are not stored in this format and stay unset.
					keyReader.ReadInt32();
					key.RsaParameters.Exponent = keyReader.ReadBitPrefixed();
					key.RsaParameters.D = keyReader.ReadBitPrefixed();
					key.RsaParameters.Modulus = keyReader.ReadBitPrefixed();
					key.RsaParameters.InverseQ = keyReader.ReadBitPrefixed();
					key.RsaParameters.Q = keyReader.ReadBitPrefixed();
					key.RsaParameters.P = keyReader.ReadBitPrefixed();
				}
				catch (Exception)
				{
					string message = "Error decoding key: Password was incorrect.";
					throw new PgpException(280, message);
				}
				return;
			}
			if (lowerTypeName.StartsWith("dl-modp{sign{dsa", StringComparison.Ordinal))
			{
				try
				{
					key.KeyType = KeyTypeDsa;
					// Two 32-bit values are skipped, and the fields follow in the order P, G, Q,
					// Y, X, with G before Q.
					keyReader.ReadInt32();
					keyReader.ReadInt32();
					key.DsaParameters.P = keyReader.ReadBitPrefixed();
					key.DsaParameters.G = keyReader.ReadBitPrefixed();
					key.DsaParameters.Q = keyReader.ReadBitPrefixed();
					key.DsaParameters.Y = keyReader.ReadBitPrefixed();
					key.DsaParameters.X = keyReader.ReadBitPrefixed();
				}
				catch (Exception)
				{
					string message = "Error decoding key: Password was incorrect.";
					throw new PgpException(280, message);
				}
				return;
			}
			if (lowerTypeName.StartsWith("ec-modp", StringComparison.Ordinal))
			{
				try
				{
					key.KeyType = KeyTypeEc;
					keyReader.ReadInt32();
					keyReader.ReadInt32();
					// The curve id is set before the scalar is padded and before ComputePublicKey
					// derives the public point, because both depend on the curve.
					key.EcParameters.curveId = EcKey.CurveIdFromName(keyReader.ReadString());
					key.EcParameters.privateScalar = CertificateKey.PadLeft(keyReader.ReadBitPrefixed(), key.EcParameters.GetKeySize());
					key.EcParameters.ComputePublicKey();
				}
				catch (Exception)
				{
					string message = "Error decoding key: Password was incorrect.";
					throw new PgpException(280, message);
				}
				return;
			}
			// An unrecognised type name gives code 280 here, while the other loaders use 271 for
			// an unknown algorithm.
			throw new PgpException(280, "Unsupported key type.");
		}

		/// <summary>
		/// Parses a one-line SSH public key of the form "algorithm blob [comment]": the comment
		/// goes to Properties and the blob text is decoded and passed to LoadSshPublicKeyBlob.
		/// </summary>
		public static void LoadSshPublicKeyLine(KeyContainer key, string line)
		{
			line = line.Trim();
			int spaceIndex;
			int blobStart;
			// The prefix only lets the line through; the algorithm name inside the blob picks the
			// branch, and LoadSshPublicKeyBlob handles ssh-ed25519 but not ssh-ed448, which ends
			// in the unrecognised-algorithm error there.
			if (line.StartsWith("ssh-rsa ", StringComparison.Ordinal) || line.StartsWith("ssh-dsa ", StringComparison.Ordinal) || line.StartsWith("ssh-dss ", StringComparison.Ordinal) || line.StartsWith("ssh-ed25519 ", StringComparison.Ordinal) || line.StartsWith("ssh-ed448 ", StringComparison.Ordinal) || line.StartsWith("ecdsa-sha2-nistp256 ", StringComparison.Ordinal) || line.StartsWith("ecdsa-sha2-nistp384 ", StringComparison.Ordinal) || line.StartsWith("ecdsa-sha2-nistp521 ", StringComparison.Ordinal))
			{
				// Example: for "ssh-rsa AAAA user", the first space is at 7, blobStart is 8, the
				// second search finds 12, and "user" becomes the Comment.
				spaceIndex = line.IndexOf(' ');
				blobStart = spaceIndex + 1;
				spaceIndex = line.IndexOf(' ', blobStart);
				if (spaceIndex > 0 && StringHelper.Substring(line, spaceIndex + 1, line.Length).Trim().Length > 0)
				{
					DictionaryHelper.SetValue(key.Properties, "Comment", StringHelper.Substring(line, spaceIndex + 1, line.Length).Trim());
				}
				// StringHelper.Substring takes a start and an end index here, so with no comment
				// the blob runs to the end of the line.
				line = StringHelper.Substring(line, blobStart, (spaceIndex > 0) ? spaceIndex : line.Length);
				LoadSshPublicKeyBlob(key, StringHelper.FromHexString(line));
				return;
			}
			string message = "Cannot open certificate store: Unrecognized SSH public key algorithm.";
			throw new PgpException(271, message);
		}

		/// <summary>
		/// Reads the SSH public key format: an algorithm name followed by that algorithm's
		/// length-prefixed public fields; no private fields are set.
		/// </summary>
		public static void LoadSshPublicKeyBlob(KeyContainer key, byte[] blob)
		{
			blob = EnsureLeadingZero(blob);
			ByteBuffer4 reader = new ByteBuffer4(blob);
			string algorithm = "";
			try
			{
				algorithm = reader.ReadString();
			}
			catch (PgpException innerException)
			{
				string message = "Cannot open certificate store: Unknown key structure. Please verify that the PEM data is correctly encoded.";
				throw new PgpException(innerException, 271, message);
			}
			// RSA public blobs store e before n.
			if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-rsa"))
			{
				try
				{
					key.KeyType = 1;
					key.RsaParameters.Exponent = reader.ReadLengthPrefixed();
					key.RsaParameters.Modulus = reader.ReadLengthPrefixed();
					return;
				}
				catch (Exception)
				{
					string message = "Error decoding key: Password was incorrect.";
					throw new PgpException(280, message);
				}
			}
			if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-dss"))
			{
				try
				{
					key.KeyType = KeyTypeDsa;
					key.DsaParameters.P = reader.ReadLengthPrefixed();
					key.DsaParameters.Q = reader.ReadLengthPrefixed();
					key.DsaParameters.G = reader.ReadLengthPrefixed();
					key.DsaParameters.Y = reader.ReadLengthPrefixed();
					return;
				}
				catch (Exception)
				{
					string message = "Error decoding key: Password was incorrect.";
					throw new PgpException(280, message);
				}
			}
			// Every ecdsa-sha2- name is accepted; the curve comes from the second string in the
			// blob, not from the algorithm name.
			if (algorithm.StartsWith("ecdsa-sha2-", StringComparison.Ordinal))
			{
				try
				{
					key.KeyType = KeyTypeEc;
					key.EcParameters.curveId = EcKey.CurveIdFromName(reader.ReadString());
					key.EcParameters.SetPublicKey(reader.ReadLengthPrefixed());
					return;
				}
				catch (Exception)
				{
					string message = "Error decoding key: Password was incorrect.";
					throw new PgpException(280, message);
				}
			}
			// Only Ed25519 is read here, and rawPrivateKey is set to null so that a private key
			// loaded earlier into the same container does not remain.
			if (StringHelper.EqualsIgnoreCase(algorithm, "ssh-ed25519"))
			{
				key.KeyType = KeyTypeEdDsa;
				key.EdParameters.curveId = 3;
				key.EdParameters.rawPublicKey = reader.ReadLengthPrefixed();
				key.EdParameters.rawPrivateKey = null;
				return;
			}
			throw new PgpException(271, "Cannot open certificate store: Unrecognized SSH public key algorithm.");
		}

		/// <summary>
		/// Reads the "openssh-key-v1" private key format: the header gives the cipher and KDF, the
		/// public key copy is skipped, the private section is decrypted when the KDF is bcrypt, and
		/// the key fields are then read from it.
		/// </summary>
		public static void LoadOpenSshPrivateKeyV1(KeyContainer key, byte[] data, string password)
		{
			try
			{
				// These defaults stand for the "none" KDF: an empty salt and 0 rounds.
				byte[] salt = new byte[0];
				byte[] cipherKey = new byte[32];
				byte[] iv = new byte[AesBlockSize];
				int rounds = 0;
				ByteBuffer4 reader = new ByteBuffer4(data);
				if (!StringHelper.EqualsIgnoreCase(reader.ReadCString(), "openssh-key-v1"))
				{
					throw new PgpException("Error decoding MAGIC.");
				}
				string cipherName = reader.ReadString().ToLower(CultureInfo.InvariantCulture);
				string kdfName = reader.ReadString();
				// For "none" the KDF options string is read and discarded; otherwise a 32-bit
				// value is skipped, then the salt and the round count are read.
				if (StringHelper.EqualsIgnoreCase(kdfName, "none"))
				{
					reader.ReadString();
				}
				else
				{
					reader.ReadInt32();
					salt = reader.ReadLengthPrefixed();
					rounds = reader.ReadInt32();
				}
				// Two 32-bit values come before the inline public key and are not used.
				reader.ReadInt32();
				reader.ReadInt32();
				// cipherKey (32 bytes) and iv, later used as the AES key and IV, are passed to
				// DeriveBcryptKeys with the password, KDF name, salt and rounds; the call is made
				// even when the KDF is "none".
				PrivateKeyStore.DeriveBcryptKeys(password, kdfName, salt, rounds, cipherKey, iv);
				// The public key fields are read and discarded according to their type, because
				// the private section repeats them; a type matching none of these branches skips
				// nothing.
				string publicType = reader.ReadString();
				if (StringHelper.EqualsIgnoreCase(publicType, "ssh-rsa"))
				{
					reader.ReadLengthPrefixed();
					reader.ReadLengthPrefixed();
				}
				else if (StringHelper.EqualsIgnoreCase(publicType, "ssh-dss"))
				{
					reader.ReadLengthPrefixed();
					reader.ReadLengthPrefixed();
					reader.ReadLengthPrefixed();
					reader.ReadLengthPrefixed();
				}
				else if (publicType.StartsWith("ecdsa-sha2-", StringComparison.Ordinal))
				{
					reader.ReadString();
					reader.ReadLengthPrefixed();
				}
				else if (StringHelper.EqualsIgnoreCase(publicType, "ssh-ed25519") || StringHelper.EqualsIgnoreCase(publicType, "ssh-ed448"))
				{
					reader.ReadLengthPrefixed();
				}
				// privateLength is the byte count of the private section, which is then either
				// decrypted or read in place.
				int privateLength = reader.ReadInt32();
				// Only bcrypt leads to decryption; with any other KDF name the private section is
				// read directly from the same reader.
				if (StringHelper.EqualsIgnoreCase(kdfName, "bcrypt"))
				{
					SymmetricAlgorithm aes = null;
					// The cipher name must start with "aes" and contain "-cbc" or "-ctr" after its
					// first character; for example "aes256-ctr" selects CTR, while "aes256-gcm" is
					// rejected.
					if (!cipherName.StartsWith("aes", StringComparison.Ordinal))
					{
						throw new PgpException("Unsupported cipher name: " + cipherName);
					}
					try
					{
						aes = CryptoUtilities.CreateSymmetricAlgorithm("aes");
					}
					catch (Exception ex)
					{
						throw new PgpException(271, PgpException.GetMessage(ex));
					}
					if (cipherName.IndexOf("-cbc", StringComparison.Ordinal) > 0)
					{
						CryptoUtilities.SetCipherMode(aes, CipherMode.CBC);
					}
					else
					{
						if (cipherName.IndexOf("-ctr", StringComparison.Ordinal) <= 0)
						{
							throw new PgpException("Unsupported cipher name: " + cipherName);
						}
						CryptoUtilities.SetCipherMode(aes, (CipherMode)CipherModeCtr);
					}
					// With no padding mode the decryptor returns exactly privateLength bytes, so
					// the plaintext layout is read as stored.
					CryptoUtilities.SetPaddingMode(aes, PaddingMode.None);
					byte[] plain = aes.CreateDecryptor(cipherKey, iv).TransformFinalBlock(reader.ReadBytes(privateLength), 0, privateLength);
					// The reader is rebound to the plaintext, so the reads below start at the
					// beginning of the decrypted section.
					reader.Reset();
					reader.SetBytes(plain, 0, plain.Length);
				}
				// Two 32-bit values come before the key type and are read without being compared.
				reader.ReadInt32();
				reader.ReadInt32();
				string privateType = reader.ReadString();
				if (StringHelper.EqualsIgnoreCase(privateType, "ssh-rsa"))
				{
					// The private section stores n before e, unlike the public blob, followed by
					// d, the inverse of q, p and q.
					key.KeyType = 1;
					key.RsaParameters.Modulus = reader.ReadLengthPrefixed();
					key.RsaParameters.Exponent = reader.ReadLengthPrefixed();
					key.RsaParameters.D = reader.ReadLengthPrefixed();
					key.RsaParameters.InverseQ = reader.ReadLengthPrefixed();
					key.RsaParameters.P = reader.ReadLengthPrefixed();
					key.RsaParameters.Q = reader.ReadLengthPrefixed();
					return;
				}
				if (StringHelper.EqualsIgnoreCase(privateType, "ssh-dss"))
				{
					key.KeyType = KeyTypeDsa;
					key.DsaParameters.P = reader.ReadLengthPrefixed();
					key.DsaParameters.Q = reader.ReadLengthPrefixed();
					key.DsaParameters.G = reader.ReadLengthPrefixed();
					key.DsaParameters.Y = reader.ReadLengthPrefixed();
					key.DsaParameters.X = reader.ReadLengthPrefixed();
					return;
				}
				if (privateType.StartsWith("ecdsa-sha2-", StringComparison.Ordinal))
				{
					key.KeyType = KeyTypeEc;
					key.EcParameters.curveId = EcKey.CurveIdFromName(reader.ReadString());
					key.EcParameters.SetPublicKey(reader.ReadLengthPrefixed());
					// The private scalar is padded to the curve size after the curve and the
					// public point have been set.
					key.EcParameters.privateScalar = CertificateKey.PadLeft(reader.ReadLengthPrefixed(), key.EcParameters.GetKeySize());
					return;
				}
				if (StringHelper.EqualsIgnoreCase(privateType, "ssh-ed25519"))
				{
					byte[] publicData = reader.ReadLengthPrefixed();
					byte[] privateData = reader.ReadLengthPrefixed();
					string comment = reader.ReadString();
					// The private field holds the seed followed by the public key, and its first
					// half is kept as the seed; a 64-byte field gives a 32-byte seed.
					byte[] seed = new byte[privateData.Length / 2];
					SystemUtils.CopyElements(privateData, 0, seed, 0, seed.Length);
					key.KeyType = KeyTypeEdDsa;
					key.EdParameters.curveId = 3;
					key.EdParameters.rawPrivateKey = seed;
					key.EdParameters.rawPublicKey = publicData;
					// The comment is stored under lowercase "comment", while LoadSshPublicKeyLine
					// uses "Comment".
					DictionaryHelper.SetValue(key.Properties, "comment", comment);
					return;
				}
				if (StringHelper.EqualsIgnoreCase(privateType, "ssh-ed448"))
				{
					byte[] publicData2 = reader.ReadLengthPrefixed();
					byte[] privateData2 = reader.ReadLengthPrefixed();
					string comment2 = reader.ReadString();
					// Same split as Ed25519: a 114-byte field gives a 57-byte seed.
					byte[] seed2 = new byte[privateData2.Length / 2];
					SystemUtils.CopyElements(privateData2, 0, seed2, 0, seed2.Length);
					key.KeyType = KeyTypeEdDsa;
					key.EdParameters.curveId = 4;
					key.EdParameters.rawPrivateKey = seed2;
					key.EdParameters.rawPublicKey = publicData2;
					DictionaryHelper.SetValue(key.Properties, "comment", comment2);
				}
			}
			catch (PgpException pgpException)
			{
				throw pgpException;
			}
			catch (CryptoException2 cryptoException)
			{
				throw new PgpException(271, "Failed to decode OpenSSH private key: " + PgpException.GetMessage(cryptoException));
			}
			catch (Exception exception)
			{
				throw new PgpException(271, "Failed to decode OpenSSH private key: " + PgpException.GetMessage(exception));
			}
		}

		/// <summary>
		/// Loads a PEM public key: the label picks the key type or marks the data as
		/// SubjectPublicKeyInfo, and the DER is then read into the chosen parameter set; read
		/// errors are gathered and rethrown with code 280.
		/// </summary>
		public static void LoadPublicPem(KeyContainer key, string pem)
		{
			byte[] der = null;
			bool isSubjectPublicKeyInfo = false;
			// The specific labels are tested before the generic "PUBLIC KEY", because that text
			// also appears inside each of them.
			if (pem.Contains("RSA PUBLIC"))
			{
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "RSA PUBLIC KEY");
				key.KeyType = 1;
			}
			else if (pem.Contains("DSA PUBLIC"))
			{
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "DSA PUBLIC KEY");
				key.KeyType = KeyTypeDsa;
			}
			else if (pem.Contains("EC PUBLIC"))
			{
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "EC PUBLIC KEY");
				key.KeyType = KeyTypeEc;
			}
			else
			{
				if (!pem.Contains("PUBLIC KEY"))
				{
					throw new PgpException(271, "Unknown key format.");
				}
				isSubjectPublicKeyInfo = true;
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "PUBLIC KEY");
				// For the generic label, ReadCurveOid on the DER supplies the algorithm OID that
				// chooses the type.
				string oid = ReadCurveOid(der);
				if (oid.Equals("1.2.840.113549.1.1.1"))
				{
					key.KeyType = 1;
				}
				else if (oid.Equals("1.2.840.10040.4.1"))
				{
					key.KeyType = KeyTypeDsa;
				}
				else if (oid.Equals("1.2.840.10045.2.1"))
				{
					key.KeyType = KeyTypeEc;
				}
				else
				{
					// The four Edwards and Montgomery OIDs all map to KeyTypeEdDsa; the exact
					// curve is set later from the same OID by EdParameters.SetAlgorithm.
					if (!oid.Equals("1.3.101.112") && !oid.Equals("1.3.101.113") && !oid.Equals("1.3.101.110") && !oid.Equals("1.3.101.111"))
					{
						string message = "Unknown algorithm OID: " + oid;
						throw new PgpException(271, message);
					}
					key.KeyType = KeyTypeEdDsa;
				}
			}
			string error = "";
			try
			{
				BerCodec asn = new BerCodec(der);
				// The DER is parsed recursively so that GetChild can reach nested elements by
				// index.
				asn.ParseRecursively();
				if (key.KeyType == 1)
				{
					if (isSubjectPublicKeyInfo)
					{
						if (!"1.2.840.113549.1.1.1".Equals(ReadCurveOid(der)))
						{
							throw new Exception("Invalid PKCS8 RSA key data.");
						}
						// In SubjectPublicKeyInfo, the key is a second DER structure inside the
						// bit string of child 1, whose children are the modulus and the exponent.
						asn = new BerCodec(asn.GetChild(1).ReadBitStringBytes());
						asn.ParseRecursively();
						key.RsaParameters.Modulus = asn.GetChild(0).ReadRawValue();
						key.RsaParameters.Exponent = asn.GetChild(1).ReadRawValue();
					}
					else
					{
						key.RsaParameters.Modulus = asn.GetChild(0).ReadRawValue();
						key.RsaParameters.Exponent = asn.GetChild(1).ReadRawValue();
					}
				}
				else if (key.KeyType == KeyTypeDsa)
				{
					if (isSubjectPublicKeyInfo)
					{
						if (!"1.2.840.10040.4.1".Equals(ReadCurveOid(der)))
						{
							throw new Exception("Invalid PKCS8 DSA key data");
						}
						// The DSA domain values sit in the algorithm parameters (child 0, then
						// child 1), while Y is a separate integer wrapped in the bit string.
						key.DsaParameters.P = asn.GetChild(0).GetChild(1).GetChild(0).ReadRawValue();
						key.DsaParameters.Q = asn.GetChild(0).GetChild(1).GetChild(1).ReadRawValue();
						key.DsaParameters.G = asn.GetChild(0).GetChild(1).GetChild(2).ReadRawValue();
						asn = new BerCodec(asn.GetChild(1).ReadBitStringBytes());
						asn.ParseRecursively();
						key.DsaParameters.Y = asn.ReadRawValue();
					}
					else
					{
						key.DsaParameters.P = asn.GetChild(0).ReadRawValue();
						key.DsaParameters.Q = asn.GetChild(1).ReadRawValue();
						key.DsaParameters.G = asn.GetChild(2).ReadRawValue();
						key.DsaParameters.Y = asn.GetChild(3).ReadRawValue();
					}
				}
				else if (key.KeyType == KeyTypeEc)
				{
					// The EC path always expects the SubjectPublicKeyInfo layout with the EC
					// algorithm OID, including input with the "EC PUBLIC KEY" label.
					if (!"1.2.840.10045.2.1".Equals(ReadCurveOid(der)))
					{
						throw new Exception("Invalid PKCS8 ECC key data");
					}
					// Tag 48 is the ASN.1 SEQUENCE tag, which means explicit curve parameters that
					// are mapped to a curve id; otherwise the parameter is read as a named-curve
					// OID.
					if (asn.GetChild(0).GetChild(1).GetTagByte() == 48)
					{
						EcDomainParameters domain = ParseEcPrivateKey(asn.GetChild(0).GetChild(1).ReadRawValue());
						key.EcParameters.curveId = EcKey.CurveIdFromParameters(domain);
					}
					else
					{
						key.EcParameters.SetAlgorithm(asn.GetChild(0).GetChild(1).ReadObjectIdString());
					}
					key.EcParameters.SetPublicKey(asn.GetChild(1).ReadBitStringBytes());
				}
				else if (key.KeyType == KeyTypeEdDsa)
				{
					key.EdParameters.SetAlgorithm(asn.GetChild(0).GetChild(0).ReadObjectIdString());
					key.EdParameters.rawPublicKey = asn.GetChild(1).ReadBitStringBytes();
				}
				else
				{
					throw new PgpException(280, "Unknown key type.");
				}
			}
			catch (Exception ex)
			{
				// Exceptions are turned into a message and rethrown below with code 280, so
				// callers see "Error decoding key:" followed by the cause.
				error = PgpException.GetMessage(ex);
			}
			if (!StringHelper.IsEmpty(error))
			{
				throw new PgpException(280, "Error decoding key: " + error);
			}
		}

		/// <summary>
		/// Loads a PEM private key: the label or, for the generic "PRIVATE KEY" label, the
		/// algorithm OID sets KeyType, and ImportPkcs8Key reads the DER.
		/// </summary>
		public static void LoadPrivatePem(KeyContainer key, string pem)
		{
			byte[] der = null;
			bool isPkcs8 = false;
			if (pem.Contains("RSA PRIVATE"))
			{
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "RSA PRIVATE KEY");
				key.KeyType = 1;
			}
			else if (pem.Contains("DSA PRIVATE"))
			{
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "DSA PRIVATE KEY");
				key.KeyType = KeyTypeDsa;
			}
			else if (pem.Contains("EC PRIVATE"))
			{
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "EC PRIVATE KEY");
				key.KeyType = KeyTypeEc;
			}
			else
			{
				if (!pem.Contains("PRIVATE KEY"))
				{
					throw new PgpException(271, "Unknown key format.");
				}
				isPkcs8 = true;
				der = StringHelper.DecodePem(StringHelper.FromHexString(pem), "PRIVATE KEY");
				string oid = ReadAlgorithmOid(der);
				if (oid.Equals("1.2.840.113549.1.1.1"))
				{
					key.KeyType = 1;
				}
				else if (oid.Equals("1.2.840.10040.4.1"))
				{
					key.KeyType = KeyTypeDsa;
				}
				else if (oid.Equals("1.2.840.10045.2.1"))
				{
					key.KeyType = KeyTypeEc;
				}
				else
				{
					if (!oid.Equals("1.3.101.112") && !oid.Equals("1.3.101.113") && !oid.Equals(CertificateKey.X25519Oid) && !oid.Equals(CertificateKey.X448Oid))
					{
						string message = "Unknown algorithm OID: " + oid;
						throw new PgpException(271, message);
					}
					key.KeyType = KeyTypeEdDsa;
				}
			}
			// isPkcs8 tells ImportPkcs8Key whether the DER is the generic PKCS#8 wrapper or a
			// type-specific structure named by the label.
			ImportPkcs8Key(key, der, isPkcs8);
		}

		/// <summary>
		/// Sets KeyType from the caller and treats the DER as PKCS#8 exactly when ReadAlgorithmOid
		/// returns a non-empty OID; this is the step DecodePkcs8PrivateKey ends with.
		/// </summary>
		public static void LoadKeyWithType(KeyContainer key, int keyType, byte[] der)
		{
			key.KeyType = keyType;
			ImportPkcs8Key(key, der, ReadAlgorithmOid(der) != "");
		}
	}
}
