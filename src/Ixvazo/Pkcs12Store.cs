/*
 * Loads a PKCS#12 (PFX) bundle, given either as bytes or as a file path, and answers certificate
 * and private-key queries against it. OpenStore keeps the password and the input, then ParsePfx
 * walks the outer content infos, decrypting the encrypted ones through
 * DecryptWithPasswordFallback. ParseSafeContents then fills the inherited certificate list and
 * keyEntries. Keys stay encrypted until asked for: each query finds an entry through FindKeyEntry
 * and decrypts and decodes it on that call. Decoding writes the detected algorithm into
 * keyAlgorithmOid, which the same call reads straight afterwards.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class Pkcs12Store : PrivateKeyStore
	{
		protected internal Pkcs12Store()
		{
		}

		/// <summary>
		/// With fallbackToFirstKey true, a key lookup that finds no matching local key ID returns
		/// the first key in the bundle instead of nothing.
		/// </summary>
		protected internal Pkcs12Store(bool fallbackToFirstKey)
		{
			this.FallbackToFirstKey = fallbackToFirstKey;
		}

		/// <summary>
		/// Type 2 treats data as the bytes of a file path, and other types treat data as the bundle
		/// itself. A null or empty file read, or empty input, leaves the store empty without an
		/// error. Input not recognised as binary is converted with DecodeText first. Only a
		/// PgpException from parsing is rewrapped with the combined format-or-password message;
		/// other exception types pass through unchanged.
		/// </summary>
		public override void OpenStore(int type, byte[] data, string storePassword)
		{
			this.password = storePassword;
			// The argument is copied before data may be replaced below, so for type 2 storeBytes
			// keeps the path that AddGeneratedCertificate later writes to.
			this.storeBytes = StringHelper.CloneBytes(data);
			base.storeType = type;
			if (type == 2)
			{
				byte[] fileBytes = CertificateEncoding.ReadFileBytes2(StringHelper.BytesToString(data));
				if (fileBytes == null || fileBytes.Length == 0)
				{
					return;
				}
				data = fileBytes;
			}
			else if (data.Length == 0)
			{
				return;
			}
			if (!StringHelper.IsBinaryEncoding(data))
			{
				data = StringHelper.DecodeText(1, data);
			}
			try
			{
				this.ParsePfx(data);
			}
			catch (PgpException ex)
			{
				throw new PgpException(ex, "Cannot open certificate store: Invalid format or the specified password is not correct.");
			}
		}

		/// <summary>
		/// If the outer content is not an octet string, contentInfos stays empty and nothing is
		/// loaded. Each inner content info is either plain data, parsed directly, or
		/// password-encrypted data, decrypted first; any other body type is skipped.
		/// </summary>
		private void ParsePfx(byte[] data)
		{
			EncryptedContentWithParams pfx = new EncryptedContentWithParams();
			pfx.DecodeComplete(data);
			ContentInfoList contentInfos = new ContentInfoList();
			if (pfx.ContentType.Body.Value is BerOctetString)
			{
				contentInfos.DecodeComplete(((BerOctetString)pfx.ContentType.Body.Value).content);
			}
			for (int i = 0; i < contentInfos.ChildCount(); i++)
			{
				ContentInfo contentInfo = (ContentInfo)contentInfos.GetChild(i);
				if (contentInfo.Body.Value is BerOctetString)
				{
					this.ParseSafeContents(((BerOctetString)contentInfo.Body.Value).content);
				}
				else if (contentInfo.Body.Value is VersionAndKey)
				{
					VersionAndKey encryptedData = (VersionAndKey)contentInfo.Body.Value;
					string oid = encryptedData.Key.EncryptionAlgorithm.Algorithm.Value;
					Asn1Sequence parameters = encryptedData.Key.EncryptionAlgorithm.Parameters;
					byte[] value = this.DecryptWithPasswordFallback(encryptedData.Key.EncryptedData.content, oid, parameters);
					this.ParseSafeContents(value);
				}
			}
		}

		/// <summary>
		/// Only certificate bags of the X.509 certificate type are kept; other certificate types
		/// are skipped silently. Each key bag becomes a KeyEntry with exactly one of EncryptedKey
		/// or PlainKey set, added in file order, which FindKeyEntry and GetSlotIndex depend on.
		/// </summary>
		private void ParseSafeContents(byte[] data)
		{
			SafeContentsList safeContents = new SafeContentsList();
			safeContents.DecodeComplete(data);
			for (int i = 0; i < safeContents.ChildCount(); i++)
			{
				ContentInfo3 safeBag = (ContentInfo3)safeContents.GetChild(i);
				if (safeBag.Content.Value is CertBag)
				{
					CertBag certBag = (CertBag)safeBag.Content.Value;
					if (certBag.ContentTypeId.Value.Equals("1.2.840.113549.1.9.22.1"))
					{
						CertificateChoice certificate = new CertificateChoice();
						certificate.DecodeComplete(((X509Certificate)certBag.Content.Value).content);
						CertificateBag certificateBag = new CertificateBag();
						// The local key ID links this certificate to its key entry in FindKeyEntry
						// and ReadCertificates.
						certificateBag.LocalKeyId = this.GetAttributeValue(safeBag.Attributes.Items, "1.2.840.113549.1.9.21");
						certificateBag.FriendlyName = this.GetAttributeValue(safeBag.Attributes.Items, "1.2.840.113549.1.9.20");
						certificateBag.Certificate = certificate;
						this.certificates.Add(certificateBag);
					}
				}
				else if (safeBag.Content.Value is ShroudedKeyBag)
				{
					KeyEntry keyEntry = new KeyEntry();
					keyEntry.LocalKeyId = this.GetAttributeValue(safeBag.Attributes.Items, "1.2.840.113549.1.9.21");
					keyEntry.FriendlyName = this.GetAttributeValue(safeBag.Attributes.Items, "1.2.840.113549.1.9.20");
					keyEntry.EncryptedKey = (ShroudedKeyBag)safeBag.Content.Value;
					this.keyEntries.Add(keyEntry);
				}
				else if (safeBag.Content.Value is KeyBag)
				{
					KeyEntry keyEntry2 = new KeyEntry();
					keyEntry2.LocalKeyId = this.GetAttributeValue(safeBag.Attributes.Items, "1.2.840.113549.1.9.21");
					keyEntry2.FriendlyName = this.GetAttributeValue(safeBag.Attributes.Items, "1.2.840.113549.1.9.20");
					keyEntry2.PlainKey = (KeyBag)safeBag.Content.Value;
					this.keyEntries.Add(keyEntry2);
				}
			}
		}

		/// <summary>
		/// Returns the value of the first attribute with the requested OID whose first value has
		/// the expected tag. An OCTET STRING (tag 4) local key ID becomes hex text, and a BMPString
		/// (tag 30) friendly name is decoded as UTF-16BE. A matching OID with a different tag is
		/// passed over and the search continues; no match gives "".
		/// </summary>
		private string GetAttributeValue(ObjectList attributes, string oid)
		{
			for (int i = 0; i < attributes.Count; i++)
			{
				PkcsAttribute attribute = (PkcsAttribute)attributes.GetItem(i);
				if (attribute.AttributeType.Value.Equals(oid))
				{
					Asn1Sequence element = attribute.Values.GetChild(0);
					byte[] content = element.content;
					if (oid.Equals("1.2.840.113549.1.9.21") && element.expectedTag == 4)
					{
						string text = StringHelper.ToHexString(content, 0, content.Length).ToString();
						return (text != null) ? text : "";
					}
					if (oid.Equals("1.2.840.113549.1.9.20") && element.expectedTag == 30)
					{
						string name = StringHelper.DecodeString(content, "UTF-16BE");
						// Trailing NUL characters are stripped one at a time, so a name decoded as
						// "Key\0\0" becomes "Key".
						while (name.Length > 0 && name[name.Length - 1] == '\0')
						{
							name = StringHelper.Substring(name, 0, name.Length - 1);
						}
						return name;
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Later matches override earlier ones, so with "*" the last certificate wins, and a
		/// raw-bytes match beats a name match only if it comes later. Gives "" if nothing matches.
		/// </summary>
		public override string GetPublicKeyPem(string identifier, byte[] mac_bytes)
		{
			CertificateBag found = null;
			for (int i = 0; i < this.certificates.Count; i++)
			{
				CertificateBag bag = (CertificateBag)this.certificates.GetItem(i);
				if (identifier.Equals("*"))
				{
					found = bag;
				}
				else if (CertificateEncoding.NormalizeDistinguishedName(PrivateKeyStore.GetDisplayName(bag.Certificate)).IndexOf(CertificateEncoding.NormalizeDistinguishedName(identifier), StringComparison.Ordinal) > -1)
				{
					found = bag;
				}
				if (StringHelper.BytesEqual(mac_bytes, this.GetRawBytes(bag.Certificate)))
				{
					found = bag;
				}
			}
			if (found == null)
			{
				return "";
			}
			// The result is the string that PrivateKeyStore.GetSerialNumber gives for the chosen
			// certificate.
			return PrivateKeyStore.GetSerialNumber(found.Certificate);
		}

		/// <summary>
		/// An empty password may have been encoded either as no bytes or as a single NUL, depending
		/// on the tool that wrote the bundle. If the first try fails or does not yield complete BER,
		/// the other form is tried; its failure is ignored and the password is always restored.
		/// </summary>
		private byte[] DecryptWithPasswordFallback(byte[] data, string oid, Asn1Sequence parameters)
		{
			byte[] result = null;
			Exception firstError = null;
			try
			{
				result = this.DecryptContent(data, oid, parameters);
			}
			catch (Exception ex) when (this.password.Equals("") || this.password.Equals("\0"))
			{
				firstError = ex;
			}
			if (this.password.Equals("") || this.password.Equals("\0"))
			{
				// A first attempt that returned bytes but not complete BER still triggers the
				// retry. If the retry also fails, those incomplete bytes are returned as they are.
				bool complete = result != null && BerCodec.IsCompleteEncoding(result);
				if (!complete)
				{
					string savedPassword = this.password;
					try
					{
						this.password = ((this.password.Equals("")) ? "\0" : "");
						byte[] retry = this.DecryptContent(data, oid, parameters);
						if (BerCodec.IsCompleteEncoding(retry))
						{
							result = retry;
						}
					}
					catch (Exception)
					{
					}
					finally
					{
						this.password = savedPassword;
					}
				}
			}
			// The first error is rethrown only when neither form produced any bytes.
			if (result == null && firstError != null)
			{
				throw firstError;
			}
			return result;
		}

		/// <summary>
		/// Decrypts with the store password, using PBES2 or one of the PKCS#12 password-based
		/// schemes, chosen by the OID. In PBES2, an unsupported hash or cipher is raised as its own
		/// error. Every failure in the PKCS#12 branch, including the FIPS refusal of RC4, is
		/// reported as a wrong password.
		/// </summary>
		private byte[] DecryptContent(byte[] data, string oid, Asn1Sequence parameters)
		{
			if (oid.Equals("1.2.840.113549.1.5.13"))
			{
				BerCodec pbes2 = new BerCodec(parameters.content);
				// The PBES2 parameters hold the key derivation function first and the encryption
				// scheme second. The derivation's own parameters are its second element, read in
				// order as salt, iteration count, an optional key length and the PRF identifier.
				BerCodec kdfParams = pbes2.ReadNestedAt(0).ReadNestedAt(1);
				byte[] salt = kdfParams.ReadRawValue();
				int iterations = kdfParams.ReadInteger();
				// Tag 2 is INTEGER, so an optional key length here is read and discarded; it is
				// never passed to DecryptWithAlgorithm.
				if (kdfParams.PeekByte() == 2)
				{
					kdfParams.ReadInteger();
				}
				string hashName = kdfParams.ReadNestedBuffer().ReadObjectIdString();
				BerCodec encryptionScheme = pbes2.ReadNestedAt(1);
				string cipherName = encryptionScheme.ReadObjectIdString();
				byte[] iv = encryptionScheme.ReadRawValue();
				// HMAC-SHA256 is the only PRF accepted; any other PRF OID ends the call with error
				// 271.
				if (hashName.Equals("1.2.840.113549.2.9"))
				{
					hashName = "hmacsha256";
				}
				else
				{
					throw new PgpException(271, "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + hashName);
				}
				if (cipherName.Equals("2.16.840.1.101.3.4.1.42"))
				{
					cipherName = "AES-256-CBC";
				}
				else if (cipherName.Equals("2.16.840.1.101.3.4.1.2"))
				{
					cipherName = "AES-128-CBC";
				}
				else if (cipherName.Equals("1.2.840.113549.3.7"))
				{
					cipherName = "DES-EDE3-CBC";
				}
				else
				{
					throw new PgpException(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + cipherName);
				}
				return CertificateEncoding.DecryptWithAlgorithm(data, this.password, cipherName, salt, false, hashName, iterations, iv);
			}
			// Key sizes are in bits and become keySize / 8 bytes below: 192 bits gives a 24-byte
			// key and 40 bits gives 5 bytes. OIDs not listed keep 0.
			int keySize = 0;
			if (oid.Equals("1.2.840.113549.1.12.1.1"))
			{
				keySize = 128;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.2"))
			{
				keySize = 40;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.3"))
			{
				keySize = 192;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.4"))
			{
				keySize = 128;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.5"))
			{
				keySize = 128;
			}
			else if (oid.Equals("1.2.840.113549.1.12.1.6"))
			{
				keySize = 40;
			}
			byte[] encoded = parameters.GetEncoded();
			KeyEncryptionInfo pbeParams = new KeyEncryptionInfo();
			pbeParams.DecodeComplete(encoded);
			// The key and IV come from the PKCS#12 generator with SHA-1, the salt and the
			// iteration count in the parameters. An 8-byte IV is derived for every scheme, though
			// the RC4 branch does not use it.
			Pkcs12KeyGenerator generator = new Pkcs12KeyGenerator();
			generator.SetSalt(pbeParams.Identifier.content);
			generator.SetHashName("SHA1");
			generator.SetPassword(this.password);
			try
			{
				byte[] key = generator.DeriveKey(pbeParams.Payload.Iterations, keySize / 8);
				byte[] iv2 = generator.DeriveIv(pbeParams.Payload.Iterations, 8);
				if (oid.Equals("1.2.840.113549.1.12.1.1") || oid.Equals("1.2.840.113549.1.12.1.2"))
				{
					if (SecurityProvider.FipsCompliantEnabled)
					{
						throw new CryptoException2("Error decrypting. RC4 is not supported in FIPS compliance mode.");
					}
					return Rc4Cipher2.Decrypt(data, key);
				}
				else if (oid.Equals("1.2.840.113549.1.12.1.3") || oid.Equals("1.2.840.113549.1.12.1.4"))
				{
					SymmetricAlgorithm symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm("3des");
					CryptoUtilities.SetPaddingMode(symmetricAlgorithm, PaddingMode.PKCS7);
					CryptoUtilities.SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
					return symmetricAlgorithm.CreateDecryptor(key, iv2).TransformFinalBlock(data, 0, data.Length);
				}
				else
				{
					if (oid.Equals("1.2.840.113549.1.12.1.5") || oid.Equals("1.2.840.113549.1.12.1.6"))
					{
						SymmetricAlgorithm symmetricAlgorithm2 = CryptoUtilities.CreateSymmetricAlgorithm("rc2");
						CryptoUtilities.SetPaddingMode(symmetricAlgorithm2, PaddingMode.PKCS7);
						CryptoUtilities.SetCipherMode(symmetricAlgorithm2, CipherMode.CBC);
						CryptoUtilities.SetKeySize(symmetricAlgorithm2, keySize);
						return symmetricAlgorithm2.CreateDecryptor(key, iv2).TransformFinalBlock(data, 0, data.Length);
					}
					// OIDs outside the list above end here with empty bytes rather than an
					// exception.
					return SecurityProvider.EmptyBytes;
				}
			}
			catch (Exception ex)
			{
				throw new PgpException(ex, 271, "Cannot open certificate store: The specified password is not correct.");
			}
		}

		public override void RemoveCertificate(string name)
		{
			throw new PgpException(SecurityProvider.PlatformUnavailableError, "Not implemented.");
		}

		/// <summary>
		/// The first entry whose local key ID is exactly equal wins, so later duplicates are never
		/// returned. With FallbackToFirstKey set, a miss returns entry 0 instead of null, which
		/// makes HasPrivateKeyFor true for any ID whenever the bundle holds a key.
		/// </summary>
		private KeyEntry FindKeyEntry(string localKeyId)
		{
			for (int i = 0; i < this.keyEntries.Count; i++)
			{
				KeyEntry keyEntry = (KeyEntry)this.keyEntries.GetItem(i);
				if (keyEntry.LocalKeyId.Equals(localKeyId))
				{
					return keyEntry;
				}
			}
			if (this.FallbackToFirstKey && this.keyEntries.Count > 0)
			{
				return (KeyEntry)this.keyEntries.GetItem(0);
			}
			return null;
		}

		/// <summary>
		/// Returns the key as PKCS#8 PEM only for RSA, DSA, EC, Ed25519 and Ed448; other algorithms
		/// give "". Shrouded keys are decoded here, and plain key bags are written as they are.
		/// </summary>
		public override string GetPrivateKeyXml(string localKeyId)
		{
			KeyEntry keyEntry = this.FindKeyEntry(localKeyId);
			if (keyEntry == null)
			{
				throw new PgpException(289, "Unable to parse private key");
			}
			string text;
			try
			{
				byte[] value;
				if (keyEntry.EncryptedKey != null)
				{
					value = this.DecodePrivateKey(keyEntry.EncryptedKey);
				}
				else
				{
					// Plain keys set keyAlgorithmOid here, and the shrouded path sets it inside
					// DecodePrivateKey; the check below relies on one of them having just run.
					this.keyAlgorithmOid = keyEntry.PlainKey.PrivateKeyAlgorithm.Algorithm.Value;
					value = keyEntry.PlainKey.GetEncoded();
				}
				// DecodePrivateKey returns null for other algorithms, but this check keeps such a
				// result from reaching ToPem and gives "" instead.
				if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1") || this.keyAlgorithmOid.Equals("1.2.840.10040.4.1") || this.keyAlgorithmOid.Equals("1.2.840.10045.2.1") || this.keyAlgorithmOid.Equals("1.3.101.112") || this.keyAlgorithmOid.Equals("1.3.101.113"))
				{
					text = StringHelper.BytesToText(StringHelper.ToPem(value, "PRIVATE KEY"));
				}
				else
				{
					text = "";
				}
			}
			catch (Exception)
			{
				// Any failure, including a wrong password reported by decryption, is replaced by
				// the same code 289 error, without the original exception attached.
				throw new PgpException(289, "Unable to parse private key");
			}
			return text;
		}

		/// <summary>
		/// Decrypts a shrouded key bag, decodes the PrivateKeyInfo inside and re-encodes it as a
		/// new structure. That structure is version 0, or version 1 with a public key for Ed25519
		/// and Ed448. Unsupported algorithms give null, after keyAlgorithmOid has been set.
		/// </summary>
		private byte[] DecodePrivateKey(ShroudedKeyBag keyBag)
		{
			byte[] decrypted = null;
			if (keyBag != null)
			{
				string oid = keyBag.EncryptionAlgorithm.Algorithm.Value;
				Asn1Sequence parameters = keyBag.EncryptionAlgorithm.Parameters;
				decrypted = this.DecryptWithPasswordFallback(keyBag.EncryptedData.content, oid, parameters);
			}
			PrivateKeyInfo keyInfo = new PrivateKeyInfo();
			keyInfo.DecodeComplete(decrypted);
			this.keyAlgorithmOid = keyInfo.PrivateKeyAlgorithm.Algorithm.Value;
			if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
			{
				byte[] value = StringHelper.CloneBytes(keyInfo.PrivateKey.content);
				PrivateKeyInfo rsaKey = new PrivateKeyInfo();
				rsaKey.Version.Value = 0;
				// For RSA only the algorithm OID is copied into the new structure, whereas DSA and
				// EC below copy the whole algorithm identifier, keeping its parameters.
				rsaKey.PrivateKeyAlgorithm.Algorithm.Value = this.keyAlgorithmOid;
				rsaKey.PrivateKey.content = value;
				return StringHelper.CloneBytes(rsaKey.GetEncoded());
			}
			if (this.keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
			{
				byte[] value2 = StringHelper.CloneBytes(keyInfo.PrivateKey.content);
				PrivateKeyInfo dsaKey = new PrivateKeyInfo();
				dsaKey.Version.Value = 0;
				dsaKey.PrivateKeyAlgorithm = keyInfo.PrivateKeyAlgorithm;
				dsaKey.PrivateKey.content = value2;
				return StringHelper.CloneBytes(dsaKey.GetEncoded());
			}
			if (this.keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
			{
				byte[] value3 = StringHelper.CloneBytes(keyInfo.PrivateKey.content);
				PrivateKeyInfo ecKey = new PrivateKeyInfo();
				ecKey.Version.Value = 0;
				ecKey.PrivateKeyAlgorithm = keyInfo.PrivateKeyAlgorithm;
				ecKey.PrivateKey.content = value3;
				return StringHelper.CloneBytes(ecKey.GetEncoded());
			}
			if (this.keyAlgorithmOid.Equals("1.3.101.112") || this.keyAlgorithmOid.Equals("1.3.101.113"))
			{
				byte[] content = StringHelper.CloneBytes(keyInfo.PrivateKey.content);
				PrivateKeyInfo edKeyInfo = new PrivateKeyInfo();
				edKeyInfo.Version.Value = 1;
				edKeyInfo.PrivateKeyAlgorithm = keyInfo.PrivateKeyAlgorithm;
				edKeyInfo.PrivateKey.content = content;
				// When the source carries no trailing public key, one is computed from the raw
				// private key read out of the key field. It is stored under tag 129 (0x81,
				// context-specific [1]), which version 1 needs.
				if (keyInfo.trailingBytes == null || keyInfo.trailingBytes.Length == 0)
				{
					CertificateKey edKey = new CertificateKey();
					edKey.SetAlgorithm(keyInfo.PrivateKeyAlgorithm.Algorithm.Value);
					BerCodec reader = new BerCodec(content);
					edKey.PrivateKeyBytes = reader.ReadRawValue();
					edKey.ComputePublicKey();
					BerCodec writer = new BerCodec();
					writer.WriteBytesWithTag(edKey.PublicKeyBytes, 129);
					keyInfo.trailingBytes = writer.GetEncodedBytes();
				}
				edKeyInfo.trailingBytes = keyInfo.trailingBytes;
				return StringHelper.CloneBytes(edKeyInfo.GetEncoded());
			}
			return null;
		}

		public override bool HasPrivateKeyFor(string localKeyId)
		{
			return this.FindKeyEntry(localKeyId) != null;
		}

		/// <summary>
		/// Returns the friendly name of the matched key entry, which is "" when its bag had no
		/// friendly name attribute.
		/// </summary>
		public override string GetKeyContainerName(string localKeyId)
		{
			KeyEntry keyEntry = this.FindKeyEntry(localKeyId);
			if (keyEntry != null)
			{
				return keyEntry.FriendlyName;
			}
			return "";
		}

		/// <summary>
		/// Classifies the first key entry only, decrypting it if it is shrouded. It returns 1 for
		/// RSA, 2 for DSA, 3 for EC, 4 for Ed25519 or Ed448, and -1 when there are no keys or the
		/// algorithm is none of these. Decryption errors are not caught here.
		/// </summary>
		public override int GetSlotIndex()
		{
			if (this.keyEntries.Count > 0)
			{
				KeyEntry firstEntry = (KeyEntry)this.keyEntries.GetItem(0);
				ShroudedKeyBag keyBag = firstEntry.EncryptedKey;
				PrivateKeyInfo keyInfo = firstEntry.PlainKey;
				if (keyBag != null)
				{
					byte[] decrypted = null;
					string oid = keyBag.EncryptionAlgorithm.Algorithm.Value;
					Asn1Sequence parameters = keyBag.EncryptionAlgorithm.Parameters;
					decrypted = this.DecryptWithPasswordFallback(keyBag.EncryptedData.content, oid, parameters);
					keyInfo = new PrivateKeyInfo();
					keyInfo.DecodeComplete(decrypted);
				}
				this.keyAlgorithmOid = keyInfo.PrivateKeyAlgorithm.Algorithm.Value;
				if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
				{
					return 1;
				}
				if (this.keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
				{
					return 2;
				}
				if (this.keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
				{
					return 3;
				}
				if (this.keyAlgorithmOid.Equals("1.3.101.112") || this.keyAlgorithmOid.Equals("1.3.101.113"))
				{
					return 4;
				}
			}
			return -1;
		}

		/// <summary>
		/// Builds a private key object for the matched entry, or null for algorithms other than
		/// RSA, DSA, EC and the two Edwards curves. RSA and DSA are built from their decoded
		/// integers, while EC and Edwards keys pass the whole encoded PrivateKeyInfo to
		/// LoadKeyWithType. Every failure becomes the code 289 parse error.
		/// </summary>
		public override AsymmetricKey GetPrivateKeyAlgorithm(string localKeyId)
		{
			KeyEntry keyEntry = this.FindKeyEntry(localKeyId);
			if (keyEntry == null)
			{
				throw new PgpException(289, "Unable to parse private key");
			}
			AsymmetricKey result;
			try
			{
				byte[] decrypted = null;
				PrivateKeyInfo keyInfo = null;
				if (keyEntry.EncryptedKey != null)
				{
					string oid = keyEntry.EncryptedKey.EncryptionAlgorithm.Algorithm.Value;
					Asn1Sequence parameters = keyEntry.EncryptedKey.EncryptionAlgorithm.Parameters;
					decrypted = this.DecryptWithPasswordFallback(keyEntry.EncryptedKey.EncryptedData.content, oid, parameters);
				}
				else if (keyEntry.PlainKey != null)
				{
					// A plain key is already a PrivateKeyInfo, so it is used directly and its
					// encoding supplies the bytes the EC and Edwards branches need. Shrouded keys
					// are decoded from the decrypted bytes below.
					keyInfo = keyEntry.PlainKey;
					decrypted = keyInfo.GetEncoded();
				}
				if (keyInfo == null)
				{
					keyInfo = new PrivateKeyInfo();
					keyInfo.DecodeComplete(decrypted);
				}
				this.keyAlgorithmOid = keyInfo.PrivateKeyAlgorithm.Algorithm.Value;
				if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
				{
					RsaPrivateKey rsaKey = new RsaPrivateKey();
					rsaKey.DecodeComplete(keyInfo.PrivateKey.content);
					BigIntegerValue modulus = new BigIntegerValue(1, rsaKey.Modulus.content);
					BigIntegerValue publicExponent = new BigIntegerValue(1, rsaKey.PublicExponent.content);
					BigIntegerValue privateExponent = new BigIntegerValue(1, rsaKey.PrivateExponent.content);
					BigIntegerValue prime1 = new BigIntegerValue(1, rsaKey.Prime1.content);
					BigIntegerValue prime2 = new BigIntegerValue(1, rsaKey.Prime2.content);
					BigIntegerValue exponent1 = new BigIntegerValue(1, rsaKey.Exponent1.content);
					BigIntegerValue exponent2 = new BigIntegerValue(1, rsaKey.Exponent2.content);
					BigIntegerValue coefficient = new BigIntegerValue(1, rsaKey.Coefficient.content);
					AsymmetricKeyParameters rsaSpec = new RsaCrtPrivateKeySpec(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
					result = CertificateEncoding.GetAsymmetricProvider("RSA").GeneratePrivate(rsaSpec);
				}
				else if (this.keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
				{
					IntegerTriple dsaParams = new IntegerTriple();
					// DSA p, q and g come from the algorithm identifier's parameters; the key
					// field holds only x.
					dsaParams.DecodeComplete(keyInfo.PrivateKeyAlgorithm.Parameters.GetEncoded());
					IntegerValue dsaX = new IntegerValue();
					dsaX.DecodeComplete(keyInfo.PrivateKey.content);
					BigIntegerValue x = new BigIntegerValue(1, dsaX.content);
					BigIntegerValue p = new BigIntegerValue(1, dsaParams.First.content);
					BigIntegerValue q = new BigIntegerValue(1, dsaParams.Second.content);
					BigIntegerValue g = new BigIntegerValue(1, dsaParams.Third.content);
					AsymmetricKeyParameters dsaSpec = new DsaPrivateKeySpec(x, p, q, g);
					result = CertificateEncoding.GetAsymmetricProvider("DSA").GeneratePrivate(dsaSpec);
				}
				else if (this.keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
				{
					KeyContainer ecContainer = new KeyContainer();
					CertificateEncoding.LoadKeyWithType(ecContainer, 3, decrypted);
					result = CertificateEncoding.CreateKeyObject(ecContainer, this.alias).GetPrivateKey();
				}
				else if (this.keyAlgorithmOid.Equals("1.3.101.112") || this.keyAlgorithmOid.Equals("1.3.101.113"))
				{
					KeyContainer edContainer = new KeyContainer();
					CertificateEncoding.LoadKeyWithType(edContainer, 4, decrypted);
					result = CertificateEncoding.CreateKeyObject(edContainer, this.alias).GetPrivateKey();
				}
				else
				{
					result = null;
				}
			}
			catch (Exception)
			{
				throw new PgpException(289, "Unable to parse private key");
			}
			return result;
		}

		/// <summary>
		/// Hands each certificate to the manager as PEM, with subject, issuer, fingerprint and
		/// whether a key shares its local key ID. With FallbackToFirstKey set, every certificate
		/// reports a key whenever the bundle holds any key.
		/// </summary>
		public override void ReadCertificates(CertificateManager manager)
		{
			for (int i = 0; i < this.certificates.Count; i++)
			{
				CertificateChoice certificate = ((CertificateBag)this.certificates.GetItem(i)).Certificate;
				manager.WriteExtendedEntry(StringHelper.ToPem(this.GetRawBytes(certificate), "CERTIFICATE"), PrivateKeyStore.GetDisplayName(certificate), this.GetIssuerName(certificate), this.GetFingerprint(certificate), this.HasPrivateKeyFor(((CertificateBag)this.certificates.GetItem(i)).LocalKeyId));
			}
		}

		/// <summary>
		/// Sorts the certificate list in place with OrderCertificateChain before choosing, so the
		/// "*" case, where the last entry wins, depends on that order, and later calls see it too.
		/// Name matching here is a plain ordinal substring of the display name, without
		/// normalisation. A raw-bytes match still overrides a name match only when it comes later.
		/// No match gives null.
		/// </summary>
		public override Certificate GetPublicKeyAlgorithm(string identifier, byte[] certificateBytes)
		{
			CertificateBag found = null;
			CertificateEncoding.OrderCertificateChain(this.certificates);
			for (int i = 0; i < this.certificates.Count; i++)
			{
				CertificateBag bag = (CertificateBag)this.certificates.GetItem(i);
				if (identifier.Equals("*"))
				{
					found = bag;
				}
				else if (PrivateKeyStore.GetDisplayName(bag.Certificate).IndexOf(identifier, StringComparison.Ordinal) > -1)
				{
					found = bag;
				}
				if (StringHelper.BytesEqual(certificateBytes, this.GetRawBytes(bag.Certificate)))
				{
					found = bag;
				}
			}
			if (found == null)
			{
				return null;
			}
			return this.GetKeyFromCertificate(found.Certificate);
		}

		/// <summary>
		/// Generates a new bundle protected by the store password. For a file-backed store (type 2)
		/// it overwrites the file whose path is held in storeBytes; otherwise the new bytes replace
		/// storeBytes in memory. Any failure is rethrown as code 291 carrying the original message.
		/// </summary>
		public override void AddGeneratedCertificate(string subject, int keyAlgorithm, int keyLength, int validityDays, CertificateManager2 issuerCertificate, SessionSettings settings, ObjectList extendedAttributes, string certificateName, int serial, string signatureAlgorithm, string keyUsage)
		{
			try
			{
				byte[] encoded = CertificateEncoding.CreateKeyBytes(subject, keyAlgorithm, this.password, keyLength, validityDays, issuerCertificate, settings, extendedAttributes, serial, signatureAlgorithm, keyUsage);
				if (base.storeType == 2)
				{
					FileOutputStream stream = new FileOutputStream(StringHelper.BytesToString(this.storeBytes));
					stream.Write(encoded);
					stream.Close();
				}
				else
				{
					this.storeBytes = StringHelper.CloneBytes(encoded);
				}
			}
			catch (Exception ex)
			{
				throw new PgpException(291, PgpException.GetMessage(ex));
			}
		}

		public bool FallbackToFirstKey;

		/// <summary>
		/// Holds the algorithm OID of the most recently decoded key; each decode writes it and the
		/// same call reads it straight afterwards.
		/// </summary>
		private string keyAlgorithmOid = "";
		/// <summary>
		/// KeyEntry objects in the order their bags appear in the bundle; FindKeyEntry and
		/// GetSlotIndex rely on that order.
		/// </summary>
		private ObjectList keyEntries = new ObjectList();
	}
}
