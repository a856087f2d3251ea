/*
 * Wraps one DsaSigner and exposes it through flat get and set methods, each forwarding either to
 * the signer or to one of four objects it returns: the key certificate (Key members), the signer
 * certificate (Certificate members), and two DsaKeyParameters sets (Signature and Verification
 * members). Setters and action methods turn a PgpException into a CryptoException, while plain
 * getters call straight through with no try block, so whatever they throw reaches the caller
 * unchanged. Per-field setters call into whatever object the signer returns at that moment, with
 * no null check in this class. Through ILengthReader, the session relays message and progress
 * callbacks to an optional IQueueSender listener.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// IDisposable is used to release the signer, and the ILengthReader members are ReadLengthText
	/// and ReadLengthValue at the end of the class.
	/// </summary>
	internal class CryptoSession : ILengthReader, System.IDisposable
	{
		public const int StateIdle = 0;

		public const int StateInitialized = 1;

		public const int StateLoaded = 2;

		public const int StateProcessing = 3;

		public const int StateCompleted = 4;

		public const int StateFailed = 5;

		/// <summary>
		/// The single signer that every operation delegates to. It is created in the constructor
		/// and disposed and set to null by Dispose, after which any member that calls through it
		/// throws NullReferenceException.
		/// </summary>
		private DsaSigner signer;
		/// <summary>
		/// Optional receiver for ReadLengthText and ReadLengthValue. It may be null, in which case
		/// both callbacks do nothing, and SetListener can replace it at any time.
		/// </summary>
		private IQueueSender listener;

		/// <summary>
		/// Chains to the listener constructor with null, so messages and progress are dropped until
		/// SetListener supplies a listener.
		/// </summary>
		public CryptoSession()
			: this(null)
		{
		}

		/// <summary>
		/// Chains with a null owner, which the main constructor replaces with this session.
		/// </summary>
		public CryptoSession(IQueueSender listener)
			: this(listener, null)
		{
		}

		/// <summary>
		/// owner becomes the signer's second constructor argument. When owner is null the session
		/// itself is used instead, so the signer receives a non-null object in that position.
		/// </summary>
		public CryptoSession(IQueueSender listener, object owner)
		{
			this.listener = listener;

			// A PgpException from any step of this setup is caught and not rethrown, so the
			// constructor completes either way; the steps after the failing one are skipped.
			try
			{
				// The first argument is this session, whose ILengthReader methods forward to the
				// listener.
				signer = new DsaSigner(this, (owner == null) ? this : owner);

				// Default hash id 2, which GetHashTypeName reports as SHA256.
				signer.SetHashId(2);

				// Seeds the slots that AppendBytes, UpdateBytes, SetPasswordText, SetSecretBytes
				// and SetVerificationEnabled later write: three empty arrays, an empty string and
				// false.
				signer.SetSignatureData(new byte[0]);
				signer.SetInputData(new byte[0]);
				signer.ParseInt("");
				signer.SetInputBytes(new byte[0]);
				signer.SetConvertOutput(false);
			}
			catch (PgpException) { }
		}

		/// <summary>
		/// The null check makes a second Dispose a no-op. The listener is left in place.
		/// </summary>
		public void Dispose()
		{
			if (signer != null)
			{
				signer.Dispose();
				signer = null;
			}
		}

		/// <summary>
		/// Takes effect for the next callback. Passing null silences ReadLengthText and
		/// ReadLengthValue.
		/// </summary>
		public void SetListener(IQueueSender value)
		{
			listener = value;
		}

		/// <summary>
		/// Passes null to SetKeyCertificate, whereas SetEmptyInput passes a CertificateManager2
		/// built with no arguments.
		/// </summary>
		public void ClearInput()
		{
			try
			{
				signer.SetKeyCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEmptyInput()
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds a new CertificateManager2 from the text and hands it to the signer as the key
		/// certificate. Because both the construction and SetKeyCertificate run inside the try, a
		/// PgpException from either one becomes a CryptoException.
		/// </summary>
		public void SetInputText(string value)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the array so that later changes the caller makes to value do not reach the
		/// certificate. A null value is passed on as null instead of being cloned, which avoids a
		/// NullReferenceException.
		/// </summary>
		public void SetInputBytes(byte[] value)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2((value == null) ? null : (byte[])value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// storeType uses the same numbering that GetKeyTypeName decodes; for example, 2 means
		/// PFXFILE. store, password and subject go to CertificateManager2 unchanged.
		/// </summary>
		public void SetKeyRecord(int storeType, string store, string password, string subject)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as SetKeyRecord, with one more string passed last as option.
		/// </summary>
		public void SetKeyRecordExtended(int storeType, string store, string password, string subject, string option)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2(storeType, store, password, subject, option));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The last argument here is a byte array, cloned like the others, instead of a subject
		/// string.
		/// </summary>
		public void SetKeyRecordBytes(int storeType, string store, string password, byte[] data)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2(storeType, store, password, (data == null) ? null : (byte[])data.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// In this overload store is a byte array and is cloned, while password and subject stay
		/// strings.
		/// </summary>
		public void SetKeyRecordMixed(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyRecordWide(int storeType, byte[] store, string password, string subject, string option)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject, option));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// store and data are cloned independently, so either one may be null.
		/// </summary>
		public void SetKeyRecordPair(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				signer.SetKeyCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, (data == null) ? null : (byte[])data.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyText()
		{
			return signer.GetKeyCertificate().GetNotAfter();
		}

		public byte[] GetKeyBytes()
		{
			return signer.GetKeyCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Changes the key data inside the current key certificate through SetKeyData, using a
		/// clone of value. SetInputBytes, by contrast, replaces the whole certificate object.
		/// </summary>
		public void SetKeyBytes(byte[] value)
		{
			try
			{
				signer.GetKeyCertificate().SetKeyData((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// offset and length go to StringHelper.CopyRange, and only its result reaches SetKeyData.
		/// This method does not check the range.
		/// </summary>
		public void SetKeySegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetKeyCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.ToBytes, which takes no encoding name. AppendText, UpdateText
		/// and SetSecretText instead encode with the signer's GetEncodingName.
		/// </summary>
		public void SetKeyText(string value)
		{
			try
			{
				signer.GetKeyCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyPassword()
		{
			return signer.GetKeyCertificate().GetNotBefore();
		}

		public string GetKeyAlias()
		{
			return signer.GetKeyCertificate().GetExtKeyUsage();
		}

		/// <summary>
		/// Writes through SetExtKeyUsage, which is the same accessor name GetKeyAlias reads back
		/// from the key certificate.
		/// </summary>
		public void SetKeyPath(string value)
		{
			try
			{
				signer.GetKeyCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyFormatName()
		{
			return signer.GetKeyCertificate().GetMd5Fingerprint();
		}

		public string GetKeyContainer()
		{
			return signer.GetKeyCertificate().GetCommonName();
		}

		public string GetKeySubject()
		{
			return signer.GetKeyCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Reports the key certificate's HasPrivateKey result.
		/// </summary>
		public bool IsKeyLoaded()
		{
			return signer.GetKeyCertificate().HasPrivateKey();
		}

		public string GetKeyIssuer()
		{
			return signer.GetKeyCertificate().GetPrivateKeyInfo();
		}

		public string GetKeySerial()
		{
			return signer.GetKeyCertificate().GetPrivateKeyExportXml();
		}

		public string GetKeyFingerprint()
		{
			return signer.GetKeyCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Calls SetStorePasswordIfOpen. SetKeyLabel calls SetStorePassword instead, and GetKeyHint
		/// reads GetStorePassword.
		/// </summary>
		public void SetKeyPassword(string value)
		{
			try
			{
				signer.GetKeyCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the key certificate's GetVersion value as is.
		/// </summary>
		public int GetKeyBits()
		{
			return signer.GetKeyCertificate().GetVersion();
		}

		public string GetKeyAlgorithm()
		{
			return signer.GetKeyCertificate().GetSerialNumber();
		}

		public string GetKeyCurve()
		{
			return signer.GetKeyCertificate().GetSignature();
		}

		public byte[] GetKeyData()
		{
			return signer.GetKeyCertificate().GetCertData();
		}

		/// <summary>
		/// Replaces the certificate's cert data with a clone of value. SetKeyBytes writes through
		/// SetKeyData instead, so the two setters reach different members.
		/// </summary>
		public void SetKeyData(byte[] value)
		{
			try
			{
				signer.GetKeyCertificate().SetCertData((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyDataSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetKeyCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyDataText(string value)
		{
			try
			{
				signer.GetKeyCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyHint()
		{
			return signer.GetKeyCertificate().GetStorePassword();
		}

		public void SetKeyLabel(string value)
		{
			try
			{
				signer.GetKeyCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Numeric store type of the key certificate. GetKeyTypeName turns it into a name.
		/// </summary>
		public int GetKeyType()
		{
			return signer.GetKeyCertificate().GetStoreType();
		}

		/// <summary>
		/// Maps codes 0 to 22 and 99 to names; for example, 3 gives PFXBLOB and 99 gives AUTO.
		/// Codes 23 to 98 and negative codes fall through to the throw, which the catch turns into
		/// a CryptoException.
		/// </summary>
		public string GetKeyTypeName()
		{
			try
			{
				// This call runs inside the try, so a PgpException raised while reading the type
				// is wrapped here too, unlike a direct call to GetKeyType.
				int type = GetKeyType();
				switch (type)
				{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				case 99:
					return "AUTO";
				}

				throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyType(int value)
		{
			try
			{
				signer.GetKeyCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Inverse of GetKeyTypeName. A null value throws, and matching is case-insensitive through
		/// ToUpper, so "jksblob" sets type 5.
		/// </summary>
		public void SetKeyTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}

				// Each case calls SetKeyType, which has already turned its own PgpException into a
				// CryptoException before control returns here.
				switch (value.ToUpper())
				{
				case "USER":
					SetKeyType(0);
					break;
				case "MACHINE":
					SetKeyType(1);
					break;
				case "PFXFILE":
					SetKeyType(2);
					break;
				case "PFXBLOB":
					SetKeyType(3);
					break;
				case "JKSFILE":
					SetKeyType(4);
					break;
				case "JKSBLOB":
					SetKeyType(5);
					break;
				case "PEMKEY_FILE":
					SetKeyType(6);
					break;
				case "PEMKEY_BLOB":
					SetKeyType(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetKeyType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetKeyType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetKeyType(10);
					break;
				case "P7BFILE":
					SetKeyType(11);
					break;
				case "P7BBLOB":
					SetKeyType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetKeyType(13);
					break;
				case "PPKFILE":
					SetKeyType(14);
					break;
				case "PPKBLOB":
					SetKeyType(15);
					break;
				case "XMLFILE":
					SetKeyType(16);
					break;
				case "XMLBLOB":
					SetKeyType(17);
					break;
				case "JWKFILE":
					SetKeyType(18);
					break;
				case "JWKBLOB":
					SetKeyType(19);
					break;
				case "SECURITY_KEY":
					SetKeyType(20);
					break;
				case "BCFKSFILE":
					SetKeyType(21);
					break;
				case "BCFKSBLOB":
					SetKeyType(22);
					break;
				case "AUTO":
					SetKeyType(99);
					break;
				default:
					// An unknown name, such as "PFX", ends here before any SetKeyType call, so the
					// store type is left unchanged.
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyUsage()
		{
			return signer.GetKeyCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Writes through the certificate's SetKeyAlias, while GetKeyUsage reads
		/// GetSubjectNameText.
		/// </summary>
		public void SetKeyUsage(string value)
		{
			try
			{
				signer.GetKeyCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyProvider()
		{
			return signer.GetKeyCertificate().GetSubjectAltNames();
		}

		public string GetKeyStorage()
		{
			return signer.GetKeyCertificate().GetSubjectKeyHash();
		}

		public string GetKeyCertificateName()
		{
			return signer.GetKeyCertificate().GetSubjectText();
		}

		public string GetKeyCommonName()
		{
			return signer.GetKeyCertificate().GetIssuerHash();
		}

		public string GetKeyAuthority()
		{
			return signer.GetKeyCertificate().GetKeyUsageName();
		}

		/// <summary>
		/// Paired with GetKeyAuthority, since both use the certificate's key usage name.
		/// </summary>
		public void SetKeyAuthority(string value)
		{
			try
			{
				signer.GetKeyCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the certificate's key usage flags as an int; SetKeyLength writes the same flags.
		/// </summary>
		public int GetKeyLength()
		{
			return signer.GetKeyCertificate().GetKeyUsageFlags();
		}

		public void SetKeyLength(int value)
		{
			try
			{
				signer.GetKeyCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyDescription()
		{
			return signer.GetKeyCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The signer's current hash id, which is 2 right after construction.
		/// </summary>
		public int GetHashType()
		{
			return signer.GetHashId();
		}

		/// <summary>
		/// Ids 0 to 5 map, in that order, to SHA1, SHA224, SHA256, SHA384, SHA512 and RIPEMD160.
		/// Any other id becomes a CryptoException.
		/// </summary>
		public string GetHashTypeName()
		{
			try
			{
				int type = GetHashType();
				switch (type)
				{
				case 0:
					return "SHA1";
				case 1:
					return "SHA224";
				case 2:
					return "SHA256";
				case 3:
					return "SHA384";
				case 4:
					return "SHA512";
				case 5:
					return "RIPEMD160";
				}

				throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// value goes to SetHashId without any range check here; only GetHashTypeName limits the
		/// ids it can name to 0 through 5.
		/// </summary>
		public void SetHashType(int value)
		{
			try
			{
				signer.SetHashId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matching is case-insensitive, so "sha384" sets id 3. A null or unknown name throws
		/// before SetHashType runs, which leaves the id unchanged.
		/// </summary>
		public void SetHashTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}

				switch (value.ToUpper())
				{
				case "SHA1":
					SetHashType(0);
					break;
				case "SHA224":
					SetHashType(1);
					break;
				case "SHA256":
					SetHashType(2);
					break;
				case "SHA384":
					SetHashType(3);
					break;
				case "SHA512":
					SetHashType(4);
					break;
				case "RIPEMD160":
					SetHashType(5);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns GetSignatureData, the slot that AppendBytes, AppendSegment and AppendText all
		/// write.
		/// </summary>
		public byte[] GetPendingBytes()
		{
			return signer.GetSignatureData();
		}

		/// <summary>
		/// value is not cloned in this method, unlike the certificate and parameter setters, and
		/// nothing here combines it with earlier data.
		/// </summary>
		public void AppendBytes(byte[] value)
		{
			try
			{
				signer.SetSignatureData(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void AppendSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.SetSignatureData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Uses the encoding name the signer reports at call time, so the resulting bytes depend on
		/// the signer's current encoding setting.
		/// </summary>
		public void AppendText(string value)
		{
			try
			{
				signer.SetSignatureData(TextEncoder.GetBytes(value, signer.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns whatever the signer's GetSyncLock yields.
		/// </summary>
		public byte[] ComputeResult()
		{
			return signer.GetSyncLock();
		}

		/// <summary>
		/// Hands value uncloned to SetInputData, the slot the constructor seeded with an empty
		/// array.
		/// </summary>
		public void UpdateBytes(byte[] value)
		{
			try
			{
				signer.SetInputData(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void UpdateSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.SetInputData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Follows the same encoding rule as AppendText, but writes into SetInputData.
		/// </summary>
		public void UpdateText(string value)
		{
			try
			{
				signer.SetInputData(TextEncoder.GetBytes(value, signer.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the string from the signer's IsLegacyPlatformSecurity.
		/// </summary>
		public string GetResultText()
		{
			return signer.IsLegacyPlatformSecurity();
		}

		/// <summary>
		/// Passes the text to ParseInt, which the constructor first called with an empty string.
		/// </summary>
		public void SetPasswordText(string value)
		{
			try
			{
				signer.ParseInt(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the bytes from the signer's GetLastError.
		/// </summary>
		public byte[] GetResultBytes()
		{
			return signer.GetLastError();
		}

		/// <summary>
		/// Forwards value uncloned to SetInputBytes, the same slot that SetSecretSegment and
		/// SetSecretText fill.
		/// </summary>
		public void SetSecretBytes(byte[] value)
		{
			try
			{
				signer.SetInputBytes(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.SetInputBytes(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretText(string value)
		{
			try
			{
				signer.SetInputBytes(TextEncoder.GetBytes(value, signer.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes null to SetKeyParameters. After this, the Signature members call into whatever
		/// GetKeyParameters returns.
		/// </summary>
		public void ClearKeyComponents()
		{
			try
			{
				signer.SetKeyParameters(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void LoadEmptyKeyComponents()
		{
			try
			{
				signer.SetKeyParameters(new DsaKeyParameters());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each of p, q, g and y is cloned separately, so any of them may be null without affecting
		/// the others.
		/// </summary>
		public void LoadKeyComponents(byte[] p, byte[] q, byte[] g, byte[] y)
		{
			try
			{
				signer.SetKeyParameters(new DsaKeyParameters((p == null) ? null : (byte[])p.Clone(), (q == null) ? null : (byte[])q.Clone(), (g == null) ? null : (byte[])g.Clone(), (y == null) ? null : (byte[])y.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as LoadKeyComponents, with x also cloned and passed fifth.
		/// </summary>
		public void LoadKeyComponentsExtended(byte[] p, byte[] q, byte[] g, byte[] y, byte[] x)
		{
			try
			{
				signer.SetKeyParameters(new DsaKeyParameters((p == null) ? null : (byte[])p.Clone(), (q == null) ? null : (byte[])q.Clone(), (g == null) ? null : (byte[])g.Clone(), (y == null) ? null : (byte[])y.Clone(), (x == null) ? null : (byte[])x.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each Signature getter is paired with byte, segment and text setters on one parameters
		/// field: Value with Generator, Hash with Prime, Salt with Subgroup, Nonce with PrivateKey
		/// and Tag with PublicKey.
		/// </summary>
		public byte[] GetSignatureValue()
		{
			return signer.GetKeyParameters().GetGenerator();
		}

		public void SetSignatureValue(byte[] value)
		{
			try
			{
				signer.GetKeyParameters().SetGenerator((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetKeyParameters().SetGenerator(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Like every parameter text setter, this converts through StringHelper.ToBytes rather than
		/// the signer's encoding.
		/// </summary>
		public void SetSignatureText(string value)
		{
			try
			{
				signer.GetKeyParameters().SetGenerator(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetSignatureHash()
		{
			return signer.GetKeyParameters().GetPrime();
		}

		public void SetSignatureHash(byte[] value)
		{
			try
			{
				signer.GetKeyParameters().SetPrime((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureHashSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetKeyParameters().SetPrime(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureHashText(string value)
		{
			try
			{
				signer.GetKeyParameters().SetPrime(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the key parameters' ExportPrivateKey string; the matching setter calls
		/// ImportPrivateKey.
		/// </summary>
		public string GetSignatureAlgorithm()
		{
			return signer.GetKeyParameters().ExportPrivateKey();
		}

		public void SetSignatureAlgorithm(string value)
		{
			try
			{
				signer.GetKeyParameters().ImportPrivateKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the ExportPublicKey text; SetSignatureEncoding calls ImportPublicKey.
		/// </summary>
		public string GetSignatureEncoding()
		{
			return signer.GetKeyParameters().ExportPublicKey();
		}

		public void SetSignatureEncoding(string value)
		{
			try
			{
				signer.GetKeyParameters().ImportPublicKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetSignatureSalt()
		{
			return signer.GetKeyParameters().GetSubgroup();
		}

		public void SetSignatureSalt(byte[] value)
		{
			try
			{
				signer.GetKeyParameters().SetSubgroup((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureSaltSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetKeyParameters().SetSubgroup(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureSaltText(string value)
		{
			try
			{
				signer.GetKeyParameters().SetSubgroup(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the key parameters' GetPrivateKey bytes.
		/// </summary>
		public byte[] GetSignatureNonce()
		{
			return signer.GetKeyParameters().GetPrivateKey();
		}

		public void SetSignatureNonce(byte[] value)
		{
			try
			{
				signer.GetKeyParameters().SetPrivateKey((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureNonceSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetKeyParameters().SetPrivateKey(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureNonceText(string value)
		{
			try
			{
				signer.GetKeyParameters().SetPrivateKey(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetSignatureTag()
		{
			return signer.GetKeyParameters().GetPublicKey();
		}

		public void SetSignatureTag(byte[] value)
		{
			try
			{
				signer.GetKeyParameters().SetPublicKey((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureTagSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetKeyParameters().SetPublicKey(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignatureTagText(string value)
		{
			try
			{
				signer.GetKeyParameters().SetPublicKey(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Certificate group repeats the Key group but works through SetSignerCertificate and
		/// GetSignerCertificate, so the two certificates are set and read independently.
		/// </summary>
		public void ClearCertificateRecord()
		{
			try
			{
				signer.SetSignerCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEmptyCertificateRecord()
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateRecordText(string value)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones value, passing null through, before it is wrapped in a new signer certificate.
		/// </summary>
		public void SetCertificateRecordBytes(byte[] value)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2((value == null) ? null : (byte[])value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateRecord(int storeType, string store, string password, string subject)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateRecordExtended(int storeType, string store, string password, string subject, string option)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2(storeType, store, password, subject, option));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Takes store as a string and data as bytes, whereas SetKeyRecordMixed takes store as
		/// bytes and subject as a string.
		/// </summary>
		public void SetCertificateRecordMixed(int storeType, string store, string password, byte[] data)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2(storeType, store, password, (data == null) ? null : (byte[])data.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Counterpart of SetKeyRecordMixed, with a byte-array store and a string subject.
		/// </summary>
		public void SetCertificateRecordWithBytes(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateRecordWide(int storeType, byte[] store, string password, string subject, string option)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject, option));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateRecordPair(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				signer.SetSignerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, (data == null) ? null : (byte[])data.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificateText()
		{
			return signer.GetSignerCertificate().GetNotAfter();
		}

		public byte[] GetCertificateBytes()
		{
			return signer.GetSignerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Changes the key data of the current signer certificate in place instead of replacing the
		/// certificate.
		/// </summary>
		public void SetCertificateBytes(byte[] value)
		{
			try
			{
				signer.GetSignerCertificate().SetKeyData((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetSignerCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateText(string value)
		{
			try
			{
				signer.GetSignerCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificatePassword()
		{
			return signer.GetSignerCertificate().GetNotBefore();
		}

		public string GetCertificateAlias()
		{
			return signer.GetSignerCertificate().GetExtKeyUsage();
		}

		public void SetCertificatePath(string value)
		{
			try
			{
				signer.GetSignerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificateFormatName()
		{
			return signer.GetSignerCertificate().GetMd5Fingerprint();
		}

		public string GetCertificateContainer()
		{
			return signer.GetSignerCertificate().GetCommonName();
		}

		public string GetCertificateSubject()
		{
			return signer.GetSignerCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Reports the signer certificate's HasPrivateKey result.
		/// </summary>
		public bool IsCertificateLoaded()
		{
			return signer.GetSignerCertificate().HasPrivateKey();
		}

		public string GetCertificateIssuer()
		{
			return signer.GetSignerCertificate().GetPrivateKeyInfo();
		}

		public string GetCertificateSerial()
		{
			return signer.GetSignerCertificate().GetPrivateKeyExportXml();
		}

		public string GetCertificateFingerprint()
		{
			return signer.GetSignerCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Calls SetStorePasswordIfOpen on the signer certificate; SetCertificateLabel calls
		/// SetStorePassword instead.
		/// </summary>
		public void SetCertificatePassword(string value)
		{
			try
			{
				signer.GetSignerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCertificateBits()
		{
			return signer.GetSignerCertificate().GetVersion();
		}

		public string GetCertificateAlgorithm()
		{
			return signer.GetSignerCertificate().GetSerialNumber();
		}

		public string GetCertificateCurve()
		{
			return signer.GetSignerCertificate().GetSignature();
		}

		public byte[] GetCertificateData()
		{
			return signer.GetSignerCertificate().GetCertData();
		}

		public void SetCertificateData(byte[] value)
		{
			try
			{
				signer.GetSignerCertificate().SetCertData((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateDataSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetSignerCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateDataText(string value)
		{
			try
			{
				signer.GetSignerCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificateHint()
		{
			return signer.GetSignerCertificate().GetStorePassword();
		}

		public void SetCertificateLabel(string value)
		{
			try
			{
				signer.GetSignerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCertificateType()
		{
			return signer.GetSignerCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same code table as GetKeyTypeName, applied to the signer certificate's store
		/// type. Adding a store type means updating all four switches: both getters and both name
		/// setters.
		/// </summary>
		public string GetCertificateTypeName()
		{
			try
			{
				int type = GetCertificateType();
				switch (type)
				{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				case 99:
					return "AUTO";
				}

				throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCertificateType(int value)
		{
			try
			{
				signer.GetSignerCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// A null or unknown name throws before SetCertificateType runs, so the certificate's type
		/// stays as it was.
		/// </summary>
		public void SetCertificateTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}

				switch (value.ToUpper())
				{
				case "USER":
					SetCertificateType(0);
					break;
				case "MACHINE":
					SetCertificateType(1);
					break;
				case "PFXFILE":
					SetCertificateType(2);
					break;
				case "PFXBLOB":
					SetCertificateType(3);
					break;
				case "JKSFILE":
					SetCertificateType(4);
					break;
				case "JKSBLOB":
					SetCertificateType(5);
					break;
				case "PEMKEY_FILE":
					SetCertificateType(6);
					break;
				case "PEMKEY_BLOB":
					SetCertificateType(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetCertificateType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetCertificateType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetCertificateType(10);
					break;
				case "P7BFILE":
					SetCertificateType(11);
					break;
				case "P7BBLOB":
					SetCertificateType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetCertificateType(13);
					break;
				case "PPKFILE":
					SetCertificateType(14);
					break;
				case "PPKBLOB":
					SetCertificateType(15);
					break;
				case "XMLFILE":
					SetCertificateType(16);
					break;
				case "XMLBLOB":
					SetCertificateType(17);
					break;
				case "JWKFILE":
					SetCertificateType(18);
					break;
				case "JWKBLOB":
					SetCertificateType(19);
					break;
				case "SECURITY_KEY":
					SetCertificateType(20);
					break;
				case "BCFKSFILE":
					SetCertificateType(21);
					break;
				case "BCFKSBLOB":
					SetCertificateType(22);
					break;
				case "AUTO":
					SetCertificateType(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificateUsage()
		{
			return signer.GetSignerCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Writes SetKeyAlias on the signer certificate, while GetCertificateUsage reads
		/// GetSubjectNameText.
		/// </summary>
		public void SetCertificateUsage(string value)
		{
			try
			{
				signer.GetSignerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificateProvider()
		{
			return signer.GetSignerCertificate().GetSubjectAltNames();
		}

		public string GetCertificateStorage()
		{
			return signer.GetSignerCertificate().GetSubjectKeyHash();
		}

		/// <summary>
		/// Reads GetSubjectText, the same accessor GetKeyCertificateName uses, but from the signer
		/// certificate.
		/// </summary>
		public string GetCertificateAuthorityName()
		{
			return signer.GetSignerCertificate().GetSubjectText();
		}

		public string GetCertificateCommonName()
		{
			return signer.GetSignerCertificate().GetIssuerHash();
		}

		public string GetCertificateAuthority()
		{
			return signer.GetSignerCertificate().GetKeyUsageName();
		}

		public void SetCertificateAuthority(string value)
		{
			try
			{
				signer.GetSignerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCertificateLength()
		{
			return signer.GetSignerCertificate().GetKeyUsageFlags();
		}

		public void SetCertificateLength(int value)
		{
			try
			{
				signer.GetSignerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificateDescription()
		{
			return signer.GetSignerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The Verification group mirrors the Signature group through SetSignerKeyParameters and
		/// GetSignerKeyParameters. That second parameters object is separate from the key
		/// parameters.
		/// </summary>
		public void ClearVerifyComponents()
		{
			try
			{
				signer.SetSignerKeyParameters(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void LoadEmptyVerifyComponents()
		{
			try
			{
				signer.SetSignerKeyParameters(new DsaKeyParameters());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones each array separately; null entries stay null.
		/// </summary>
		public void LoadVerifyComponents(byte[] p, byte[] q, byte[] g, byte[] y)
		{
			try
			{
				signer.SetSignerKeyParameters(new DsaKeyParameters((p == null) ? null : (byte[])p.Clone(), (q == null) ? null : (byte[])q.Clone(), (g == null) ? null : (byte[])g.Clone(), (y == null) ? null : (byte[])y.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void LoadVerifyComponentsExtended(byte[] p, byte[] q, byte[] g, byte[] y, byte[] x)
		{
			try
			{
				signer.SetSignerKeyParameters(new DsaKeyParameters((p == null) ? null : (byte[])p.Clone(), (q == null) ? null : (byte[])q.Clone(), (g == null) ? null : (byte[])g.Clone(), (y == null) ? null : (byte[])y.Clone(), (x == null) ? null : (byte[])x.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns GetGenerator from the signer key parameters.
		/// </summary>
		public byte[] GetVerificationValue()
		{
			return signer.GetSignerKeyParameters().GetGenerator();
		}

		public void SetVerificationValue(byte[] value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetGenerator((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetSignerKeyParameters().SetGenerator(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationText(string value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetGenerator(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetVerificationHash()
		{
			return signer.GetSignerKeyParameters().GetPrime();
		}

		public void SetVerificationHash(byte[] value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPrime((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationHashSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPrime(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.ToBytes, like every parameter text setter.
		/// </summary>
		public void SetVerificationHashText(string value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPrime(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns ExportPrivateKey from the signer key parameters; SetVerificationAlgorithm calls
		/// ImportPrivateKey.
		/// </summary>
		public string GetVerificationAlgorithm()
		{
			return signer.GetSignerKeyParameters().ExportPrivateKey();
		}

		public void SetVerificationAlgorithm(string value)
		{
			try
			{
				signer.GetSignerKeyParameters().ImportPrivateKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerificationEncoding()
		{
			return signer.GetSignerKeyParameters().ExportPublicKey();
		}

		public void SetVerificationEncoding(string value)
		{
			try
			{
				signer.GetSignerKeyParameters().ImportPublicKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetVerificationSalt()
		{
			return signer.GetSignerKeyParameters().GetSubgroup();
		}

		public void SetVerificationSalt(byte[] value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetSubgroup((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationSaltSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetSignerKeyParameters().SetSubgroup(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationSaltText(string value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetSubgroup(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetVerificationNonce()
		{
			return signer.GetSignerKeyParameters().GetPrivateKey();
		}

		public void SetVerificationNonce(byte[] value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPrivateKey((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationNonceSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPrivateKey(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationNonceText(string value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPrivateKey(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetVerificationTag()
		{
			return signer.GetSignerKeyParameters().GetPublicKey();
		}

		public void SetVerificationTag(byte[] value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPublicKey((value == null) ? null : (byte[])value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationTagSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPublicKey(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerificationTagText(string value)
		{
			try
			{
				signer.GetSignerKeyParameters().SetPublicKey(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the signer's GetConvertOutput flag, which starts as false from the constructor
		/// and is changed by SetVerificationEnabled.
		/// </summary>
		public bool IsVerified()
		{
			return signer.GetConvertOutput();
		}

		public void SetVerificationEnabled(bool value)
		{
			try
			{
				signer.SetConvertOutput(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the text to ApplyConfig and returns its result, wrapping a PgpException like the
		/// setters do.
		/// </summary>
		public string TransformText(string value)
		{
			try
			{
				return signer.ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs signer.GenerateKey.
		/// </summary>
		public void ResetEngine()
		{
			try
			{
				signer.GenerateKey();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs signer.Reset.
		/// </summary>
		public void FlushEngine()
		{
			try
			{
				signer.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The cast to ByteStream2 throws InvalidCastException for any other stream type. That
		/// exception is not a PgpException, so it escapes unwrapped. A null stream casts to null
		/// and is passed on.
		/// </summary>
		public void LoadFromStream(System.IO.Stream stream)
		{
			try
			{
				signer.SetDataSource((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs signer.SignData; a failure there arrives as a CryptoException.
		/// </summary>
		public void ResetKeyState()
		{
			try
			{
				signer.SignData();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the bool from signer.VerifyData. A PgpException thrown instead of a result
		/// becomes a CryptoException.
		/// </summary>
		public bool IsKeyValid()
		{
			try
			{
				return signer.VerifyData();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Relays code and message to the listener's OnMessage, or drops them when no listener is
		/// set. The method is virtual so a subclass can handle them itself.
		/// </summary>
		public virtual void ReadLengthText(int code, string message)
		{
			if (listener != null)
			{
				listener.OnMessage(code, message);
			}
		}

		/// <summary>
		/// Passes bytesDone and percent to OnProgress unchanged; nothing here checks percent's
		/// range.
		/// </summary>
		public virtual void ReadLengthValue(long bytesDone, int percent)
		{
			if (listener != null)
			{
				listener.OnProgress(bytesDone, percent);
			}
		}
	}
}
