/*
 * Presents an RnifHttpSender as a flat settings object with one method per property. Getters read
 * directly from the sender, or from one of the certificate, proxy or list objects it hands out.
 * Setters write back the same way and turn any PgpException into a CryptoException. The
 * constructor builds the sender with this object as its callback target and applies a fixed set of
 * defaults; Dispose releases the sender. Numeric enumerations get matching pairs of switch
 * statements that translate between names and numbers, and the WriteMailbox and Forward methods
 * relay callbacks to an optional IRowSender2 handler.
 */
namespace Ixvazo
{
	using System;
	using System.IO;

	/// <summary>
	/// Owns exactly one RnifHttpSender for its lifetime and delegates every property to it. The
	/// sender is handed this object in its constructor, so it can call back through the
	/// IMailboxWriter and IBaseWriter2 members below. Those members forward to the handler field.
	/// </summary>
	internal class SecureSettings : IMailboxWriter, IBaseWriter2, IDisposable
	{
		/// <summary>
		/// Parameterless form with no handler. The cast to IRowSender2 is needed because a bare
		/// null would match more than one constructor overload.
		/// </summary>
		public SecureSettings() : this((IRowSender2)null)
		{
		}

		/// <summary>
		/// Chains with a null owner. The cast to object picks the three-argument overload, and the
		/// null owner then makes the sender use this object as its owner.
		/// </summary>
		public SecureSettings(IRowSender2 eventHandler) : this(eventHandler, (object)null)
		{
		}

		/// <summary>
		/// Full constructor. Stores the handler, creates the sender, and writes the default value
		/// of each property that has a setter. A PgpException thrown while applying those defaults
		/// does not reach the caller.
		/// </summary>
		public SecureSettings(IRowSender2 eventHandler, object owner)
		{
			// Assigned before the sender is created, so any callback the sender makes while being
			// built already finds the handler in place.
			handler = eventHandler;
			// Any PgpException raised here is caught and discarded. Defaults applied before the
			// failing call stay in place, and the later ones are skipped. If the sender's own
			// constructor is what throws, the sender field stays null.
			try
			{
				// The first argument is always this object, so this instance receives the sender's
				// callbacks. The second falls back to this object when owner is null, so the
				// sender never receives a null owner.
				sender = new RnifHttpSender(this, owner == null ? this : owner);
				// Starting here, most header fields are set to an empty string or false. Each call
				// is the same one made by the public setter for that field further down, so a new
				// instance reports these values until a caller changes them.
				sender.SetServiceHeaderNote("");
				sender.SetServiceHeaderFlag(false);
				sender.SetServiceHeaderRemark("");
				sender.SetServiceHeaderDetail("");
				sender.SetServiceHeaderTag("");
				// Empties the digest algorithm. SetDigestAlgorithm makes this same PassThrough
				// call.
				sender.PassThrough("");
				// Default encryption algorithm is "3DES". This is the same ParseIntLenient call
				// that SetEncryptionAlgorithm makes with a caller's value.
				sender.ParseIntLenient("3DES");
				sender.SetServiceHeaderTitle("");
				sender.SetServiceHeaderType("");
				// Level 0 is the number that SetRunModeByName sends for "TEST", so the run mode
				// starts at that value.
				sender.SetServiceHeaderLevel(0);
				sender.SetDeliveryHeaderId("");
				sender.SetServiceHeaderName("");
				sender.SetDeliveryHeaderAddress("");
				sender.SetServiceHeaderVersion("");
				sender.SetDeliveryHeaderDescription("");
				sender.SetSenderName("");
				sender.SetServiceHeaderValue("");
				sender.SetServiceHeaderLabel("");
				sender.SetServiceHeaderRegion("");
				sender.SetServiceHeaderFormat("");
				sender.SetServiceHeaderPath("");
				// False here is what SetTimeStampRequired(false) would write.
				sender.SetServiceAttached(false);
				sender.SetServiceHeaderFileName("");
				sender.SetServiceHeaderSubject("");
				sender.SetServiceHeaderLink("");
				sender.SetServiceHeaderSender("");
				sender.SetServiceHeaderReceiver("");
				sender.SetServiceHeaderStamp("");
				// Empties the record file setting through the same ParseLong call that
				// SetRecordFile uses.
				sender.ParseLong("");
				sender.SetServiceHeaderActive(false);
				sender.SetDeliveryHeaderSigned(false);
				sender.SetPayloadName("");
				sender.SetServiceHeaderFile("");
				sender.SetServiceHeaderInfo("");
				sender.SetServiceHeaderEnabled(false);
				sender.SetServiceHeaderKey("");
				// Default hash algorithm is "sha-256". It goes through GetLength, the call that
				// SetHashAlgorithm makes.
				sender.GetLength("sha-256");
				sender.SetServerCaKey("");
				sender.SetProcessInstanceId("");
				// Default timeout of 60, written through the same sender method that
				// SetTimeoutSeconds calls.
				sender.SetTimeoutSeconds(60);
				sender.SetServiceHeaderCategory("");
				sender.SetServiceHeaderGroup("");
				// The URL is the last default applied. A PgpException from any earlier call means
				// this one is skipped.
				sender.SetUrl("");
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Releases the sender. Because of the null check, calling Dispose twice is harmless. All
		/// other members dereference the sender without a check, so none of them may be called
		/// after Dispose.
		/// </summary>
		public void Dispose()
		{
			if (sender != null)
			{
				sender.Dispose();
				// Nulling the field drops the reference and makes a second Dispose call a no-op.
				sender = null;
			}
		}

		/// <summary>
		/// Swaps the callback target at any time. Passing null stops all forwarding, because each
		/// Write and Forward method checks the handler before calling it.
		/// </summary>
		public void SetHandler(IRowSender2 eventHandler)
		{
			handler = eventHandler;
		}

		public string GetSettingsText()
		{
			// Reads GetPerformTime from the sender. Its counterpart, SetSettingsText, writes
			// through SetServiceHeaderNote.
			return sender.GetPerformTime();
		}

		/// <summary>
		/// Writes the value that the constructor sets to an empty string.
		/// </summary>
		public void SetSettingsText(string value)
		{
			try
			{
				sender.SetServiceHeaderNote(value);
			}
			catch (PgpException ex)
			{
				// This wrap-and-rethrow shape repeats in every setter. Only PgpException is
				// converted, and the original is passed to the CryptoException constructor. Other
				// exception types pass through unchanged. Plain getters such as GetSettingsText
				// have no try block, so a PgpException from a read reaches the caller as is.
				throw new CryptoException(ex);
			}
		}

		public bool GetFlag()
		{
			// Reads GetAcknowledgeReceiptTime. SetFlag writes through SetServiceHeaderFlag, which
			// the constructor sets to false.
			return sender.GetAcknowledgeReceiptTime();
		}

		public void SetFlag(bool value)
		{
			try
			{
				sender.SetServiceHeaderFlag(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPassword()
		{
			// Reads GetBusinessCode. SetPassword below writes through SetServiceHeaderRemark,
			// which starts as an empty string.
			return sender.GetBusinessCode();
		}

		public void SetPassword(string value)
		{
			try
			{
				sender.SetServiceHeaderRemark(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyFile()
		{
			// Read-only accessor backed by GetFromRole. No matching setter appears in this class.
			return sender.GetFromRole();
		}

		/// <summary>
		/// Returns nothing. It writes the value through SetServiceHeaderDetail, the field the
		/// constructor empties.
		/// </summary>
		public void GetNamedValue(string value)
		{
			try
			{
				sender.SetServiceHeaderDetail(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The attachment list comes from GetSyncLock on each call, and nothing is cached here. An
		/// out-of-range index raises the list's own exception, unconverted, because there is no try
		/// block.
		/// </summary>
		public void RemoveEntryAt(int index)
		{
			sender.GetSyncLock().RemoveAt(index);
		}

		/// <summary>
		/// Removes every attachment part. The indices used by the per-entry methods below are then
		/// all invalid until new parts are added.
		/// </summary>
		public void ClearEntries()
		{
			sender.GetSyncLock().Clear();
		}

		/// <summary>
		/// Appends at the end, so the new part's index is the previous count. For example, with two
		/// parts present, the blank one becomes index 2.
		/// </summary>
		public void AddEmptyEntry()
		{
			sender.GetSyncLock().Add(new AttachmentPart());
		}

		/// <summary>
		/// Each AddEntry overload passes one to four strings straight to the matching
		/// AttachmentPart constructor. What each position means is decided by that constructor.
		/// </summary>
		public void AddEntry(string first)
		{
			sender.GetSyncLock().Add(new AttachmentPart(first));
		}

		public void AddEntry(string first, string second)
		{
			sender.GetSyncLock().Add(new AttachmentPart(first, second));
		}

		public void AddEntry(string first, string second, string third)
		{
			sender.GetSyncLock().Add(new AttachmentPart(first, second, third));
		}

		public void AddEntry(string first, string second, string third, string fourth)
		{
			sender.GetSyncLock().Add(new AttachmentPart(first, second, third, fourth));
		}

		/// <summary>
		/// Upper bound for the index argument of every per-entry method: valid indices run from 0
		/// to this count minus one.
		/// </summary>
		public int GetEntryCount()
		{
			return sender.GetSyncLock().Count;
		}

		/// <summary>
		/// Returns the array from GetContentTypeParams directly, with no copy made in this method.
		/// The element is cast to AttachmentPart, so any other element type raises
		/// InvalidCastException.
		/// </summary>
		public byte[] GetEntryBytes(int index)
		{
			return ((AttachmentPart)sender.GetSyncLock()[index]).GetContentTypeParams();
		}

		/// <summary>
		/// Decodes the same bytes that GetEntryBytes returns, using TextEncoder and the encoding
		/// name reported by the sender.
		/// </summary>
		public string GetEntryText(int index)
		{
			try
			{
				// A PgpException from the decode or from the encoding lookup is wrapped below. An
				// index error from the list is not a PgpException, so it passes through.
				return TextEncoder.GetString(((AttachmentPart)sender.GetSyncLock()[index]).GetContentTypeParams(), sender.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Copies the caller's array with Clone before storing it, so later changes to the caller's
		/// buffer do not reach the attachment. A null value is stored as null.
		/// </summary>
		public void SetEntryBytes(int index, byte[] value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetData2(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the result of StringHelper.CopyRange for the given offset and length. Any range
		/// checking is left to that helper.
		/// </summary>
		public void SetEntryBytes(int index, byte[] data, int offset, int length)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetData2(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the string with StringHelper.GetBytes and stores the resulting bytes in the
		/// same data slot as SetEntryBytes.
		/// </summary>
		public void SetEntryFromText(int index, string value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetData2(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEntryValue(int index)
		{
			// Reads GetHeaderString. SetEntryValue writes through SetContentId2.
			return ((AttachmentPart)sender.GetSyncLock()[index]).GetHeaderString();
		}

		public void SetEntryValue(int index, string value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetContentId2(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetFileName. SetEntryName writes the same part through SetFileName.
		/// </summary>
		public string GetEntryName(int index)
		{
			return ((AttachmentPart)sender.GetSyncLock()[index]).GetFileName();
		}

		public void SetEntryName(int index, string value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEntryLabel(int index)
		{
			// Reads GetContentType. SetEntryLabel writes through SetContentType.
			return ((AttachmentPart)sender.GetSyncLock()[index]).GetContentType();
		}

		public void SetEntryLabel(int index, string value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetContentType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the part's stream object cast to Stream. The caller shares the instance; nothing
		/// is copied here.
		/// </summary>
		public Stream GetEntryStream(int index)
		{
			return (Stream)((AttachmentPart)sender.GetSyncLock()[index]).GetStream();
		}

		/// <summary>
		/// The incoming Stream is cast to ByteStream2. Any other Stream type raises
		/// InvalidCastException, which the PgpException catch does not convert.
		/// </summary>
		public void SetEntryStream(int index, Stream value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetInputStream((ByteStream2)value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEntryAlias(int index)
		{
			// Reads GetFileName2. SetEntryAlias writes through SetFileName2.
			return ((AttachmentPart)sender.GetSyncLock()[index]).GetFileName2();
		}

		public void SetEntryAlias(int index, string value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetFileName2(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public Stream GetEntryOutputStream(int index)
		{
			// The stream is obtained through GetMediaType and cast to Stream, which pairs with
			// SetEntryOutputStream.
			return (Stream)((AttachmentPart)sender.GetSyncLock()[index]).GetMediaType();
		}

		/// <summary>
		/// The same ByteStream2 cast rule as SetEntryStream applies here.
		/// </summary>
		public void SetEntryOutputStream(int index, Stream value)
		{
			try
			{
				((AttachmentPart)sender.GetSyncLock()[index]).SetOutputStream((ByteStream2)value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCertificateText()
		{
			// Reads GetAcknowledgeAcceptanceTime. SetCertificateText writes through
			// SetServiceHeaderTag, which the constructor empties.
			return sender.GetAcknowledgeAcceptanceTime();
		}

		public void SetCertificateText(string value)
		{
			try
			{
				sender.SetServiceHeaderTag(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passing null removes the signing certificate from the sender altogether. Compare
		/// SetEmptyKeyData, which installs a blank CertificateManager2 instead.
		/// </summary>
		public void ClearCertificate()
		{
			try
			{
				sender.SetSigningCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a freshly constructed CertificateManager2 that has no arguments, replacing any
		/// previous signing certificate.
		/// </summary>
		public void SetEmptyKeyData()
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds the signing certificate from one string. How that string is interpreted is
		/// decided by the CertificateManager2 constructor.
		/// </summary>
		public void SetKeyDataText(string value)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the caller's bytes before building the certificate, so later edits to the
		/// caller's array do not alter it. Null is passed through as null.
		/// </summary>
		public void SetKeyDataBytes(byte[] value)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store overloads differ only in argument types. The store is given as a string or as
		/// bytes, and the selector as a subject string or as encoded bytes, optionally with an
		/// extra string. Every byte array is cloned first, and null stays null.
		/// </summary>
		public void SetKeyDataFromStore(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as the four-argument overload, with an extra string passed to CertificateManager2
		/// as its last argument.
		/// </summary>
		public void SetKeyDataFromStore(int storeType, string store, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyDataFromStore(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store contents are supplied as bytes instead of a store name. The bytes are cloned
		/// before use.
		/// </summary>
		public void SetKeyDataFromStore(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyDataFromStore(int storeType, byte[] storeData, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both byte arrays are cloned independently, so either one may be null without affecting
		/// the other.
		/// </summary>
		public void SetKeyDataFromStore(int storeType, byte[] storeData, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetSigningCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Every key-data reader goes through GetActiveThread and asks the sender again on each
		/// call. A certificate replaced through SetSigningCertificate is therefore not held here.
		/// </summary>
		public string GetKeyDataName()
		{
			return sender.GetActiveThread().GetNotAfter();
		}

		/// <summary>
		/// Returns whatever array GetPublicBytes produces; this method makes no copy.
		/// </summary>
		public byte[] GetKeyDataBytes()
		{
			return sender.GetActiveThread().GetPublicBytes();
		}

		/// <summary>
		/// Overwrites key data on the object returned by GetActiveThread rather than replacing the
		/// whole certificate. The input is cloned, and null stays null.
		/// </summary>
		public void SetKeyDataKeyBytes(byte[] value)
		{
			try
			{
				sender.GetActiveThread().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same target as the single-array overload, but the slice described by offset and length
		/// is copied through StringHelper.CopyRange.
		/// </summary>
		public void SetKeyDataKeyBytes(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetActiveThread().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the text with StringHelper.GetBytes before storing it as key data.
		/// </summary>
		public void SetKeyDataKeyText(string value)
		{
			try
			{
				sender.GetActiveThread().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyDataLabel()
		{
			// Reads GetNotBefore from the object returned by GetActiveThread.
			return sender.GetActiveThread().GetNotBefore();
		}

		public string GetKeyDataAlias()
		{
			// Reads GetExtKeyUsage. SetKeyDataExtKeyUsage below writes the same property.
			return sender.GetActiveThread().GetExtKeyUsage();
		}

		public void SetKeyDataExtKeyUsage(string value)
		{
			try
			{
				sender.GetActiveThread().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyDataFingerprint()
		{
			// Reads GetMd5Fingerprint.
			return sender.GetActiveThread().GetMd5Fingerprint();
		}

		public string GetKeyDataPassword()
		{
			// Reads GetCommonName from the key-data object.
			return sender.GetActiveThread().GetCommonName();
		}

		public string GetKeyDataPrivateKeyExport()
		{
			return sender.GetActiveThread().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns the HasPrivateKey result as is. It pairs with the private-key export getters
		/// around it.
		/// </summary>
		public bool HasKeyDataPrivateKey()
		{
			return sender.GetActiveThread().HasPrivateKey();
		}

		public string GetKeyDataPrivateKeyInfo()
		{
			return sender.GetActiveThread().GetPrivateKeyInfo();
		}

		public string GetKeyDataPrivateKeyXml()
		{
			return sender.GetActiveThread().GetPrivateKeyExportXml();
		}

		public string GetKeyDataKeyAlgorithm()
		{
			return sender.GetActiveThread().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Passes the value to SetStorePasswordIfOpen. Whatever condition that method checks is its
		/// own; this wrapper only converts a PgpException.
		/// </summary>
		public void SetKeyDataStorePasswordIfOpen(string value)
		{
			try
			{
				sender.GetActiveThread().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetKeyDataVersion()
		{
			// Reads GetVersion as an int. No name translation exists for this number.
			return sender.GetActiveThread().GetVersion();
		}

		public string GetKeyDataSerialNumber()
		{
			return sender.GetActiveThread().GetSerialNumber();
		}

		public string GetKeyDataSignature()
		{
			return sender.GetActiveThread().GetSignature();
		}

		public byte[] GetKeyDataCertData()
		{
			// Returns the certificate bytes from GetCertData without copying them.
			return sender.GetActiveThread().GetCertData();
		}

		/// <summary>
		/// Clones the input before SetCertData, for the same reason as the other byte setters.
		/// </summary>
		public void SetKeyDataCertData(byte[] value)
		{
			try
			{
				sender.GetActiveThread().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyDataCertData(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetActiveThread().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyDataCertDataText(string value)
		{
			try
			{
				sender.GetActiveThread().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetStorePassword. SetKeyDataStorePassword below writes it unconditionally, unlike
		/// SetKeyDataStorePasswordIfOpen.
		/// </summary>
		public string GetKeyDataStorePassword()
		{
			return sender.GetActiveThread().GetStorePassword();
		}

		public void SetKeyDataStorePassword(string value)
		{
			try
			{
				sender.GetActiveThread().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw store type number. GetKeyStorageType below turns it into a name.
		/// </summary>
		public int GetKeyStorageTypeIndex()
		{
			return sender.GetActiveThread().GetStoreType();
		}

		/// <summary>
		/// Maps the numeric store type to its name. Valid numbers are 0 through 22 plus 99. For
		/// example, 3 yields "PFXBLOB" and 99 yields "AUTO", while 23 or -1 reach the default
		/// branch and end up as a CryptoException.
		/// </summary>
		public string GetKeyStorageType()
		{
			try
			{
				// Goes through GetKeyStorageTypeIndex rather than the sender, so both paths read
				// the same number.
				int value = GetKeyStorageTypeIndex();
				switch (value)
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
					// 99 sits outside the contiguous range 0 to 22. Any number from 23 to 98 is
					// rejected.
					case 99:
						return "AUTO";
					default:
						// Thrown inside the try block on purpose, so the catch below turns it into
						// a CryptoException like every other failure.
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the number through to SetStoreType without checking its range in this method.
		/// Only the by-name setter limits the input to known names.
		/// </summary>
		public void SetKeyStorageType(int value)
		{
			try
			{
				sender.GetActiveThread().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Accepts any letter case, because the name is upper-cased before matching. For example,
		/// "pfxfile" matches "PFXFILE" and stores 2.
		/// </summary>
		public void SetKeyStorageTypeByName(string value)
		{
			try
			{
				// Null is rejected with a PgpException before ToUpper would raise a
				// NullReferenceException. The catch below therefore reports it as a
				// CryptoException.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// The matched number is handed to SetKeyStorageType, which does its own
				// PgpException conversion, so the storing path is shared with the numeric setter.
				switch (value.ToUpper())
				{
					case "USER":
						SetKeyStorageType(0);
						break;
					case "MACHINE":
						SetKeyStorageType(1);
						break;
					case "PFXFILE":
						SetKeyStorageType(2);
						break;
					case "PFXBLOB":
						SetKeyStorageType(3);
						break;
					case "JKSFILE":
						SetKeyStorageType(4);
						break;
					case "JKSBLOB":
						SetKeyStorageType(5);
						break;
					case "PEMKEY_FILE":
						SetKeyStorageType(6);
						break;
					case "PEMKEY_BLOB":
						SetKeyStorageType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetKeyStorageType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetKeyStorageType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetKeyStorageType(10);
						break;
					case "P7BFILE":
						SetKeyStorageType(11);
						break;
					case "P7BBLOB":
						SetKeyStorageType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetKeyStorageType(13);
						break;
					case "PPKFILE":
						SetKeyStorageType(14);
						break;
					case "PPKBLOB":
						SetKeyStorageType(15);
						break;
					case "XMLFILE":
						SetKeyStorageType(16);
						break;
					case "XMLBLOB":
						SetKeyStorageType(17);
						break;
					case "JWKFILE":
						SetKeyStorageType(18);
						break;
					case "JWKBLOB":
						SetKeyStorageType(19);
						break;
					case "SECURITY_KEY":
						SetKeyStorageType(20);
						break;
					case "BCFKSFILE":
						SetKeyStorageType(21);
						break;
					case "BCFKSBLOB":
						SetKeyStorageType(22);
						break;
					// "AUTO" maps to 99, the value outside the 0 to 22 range, which keeps this
					// switch the exact inverse of GetKeyStorageType.
					case "AUTO":
						SetKeyStorageType(99);
						break;
					default:
						// An unknown name such as "PFX" is rejected. The message includes the
						// original spelling, not the upper-cased one.
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyDataHint()
		{
			// Reads GetSubjectNameText from the key-data object.
			return sender.GetActiveThread().GetSubjectNameText();
		}

		/// <summary>
		/// Sets the alias used to pick a key from the current store. No getter for the alias exists
		/// here.
		/// </summary>
		public void SetKeyDataKeyAlias(string value)
		{
			try
			{
				sender.GetActiveThread().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyDataSubjectAltNames()
		{
			// The subject, issuer and key-usage getters below all read from the object returned by
			// GetActiveThread, with no conversion of any kind.
			return sender.GetActiveThread().GetSubjectAltNames();
		}

		public string GetKeyDataSubjectKeyHash()
		{
			return sender.GetActiveThread().GetSubjectKeyHash();
		}

		public string GetKeyDataSubjectText()
		{
			return sender.GetActiveThread().GetSubjectText();
		}

		public string GetKeyDataIssuerHash()
		{
			return sender.GetActiveThread().GetIssuerHash();
		}

		public string GetKeyDataKeyUsageName()
		{
			return sender.GetActiveThread().GetKeyUsageName();
		}

		public void SetKeyDataKeyUsageName(string value)
		{
			try
			{
				sender.GetActiveThread().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns GetKeyUsageFlags from the key-data object as an int.
		/// </summary>
		public int GetRetryCount()
		{
			return sender.GetActiveThread().GetKeyUsageFlags();
		}

		/// <summary>
		/// Writes the number through SetKeyUsageFlags on the key-data object.
		/// </summary>
		public void SetRetryCount(int value)
		{
			try
			{
				sender.GetActiveThread().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyDataSignatureAlgorithm()
		{
			// Reads GetSignatureAlgorithm from the key-data object.
			return sender.GetActiveThread().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The cookie list comes from GetCookies on each call. Index errors surface unconverted,
		/// because there is no try block.
		/// </summary>
		public void RemoveCookieAt(int index)
		{
			sender.GetCookies().RemoveAt(index);
		}

		public void ClearCookies()
		{
			sender.GetCookies().Clear();
		}

		/// <summary>
		/// Appends a Cookie built with no arguments. Its index is the count before the call.
		/// </summary>
		public void AddEmptyCookie()
		{
			sender.GetCookies().Add(new Cookie());
		}

		public void AddCookie(string name, string value)
		{
			// Appends a cookie built from a name and a value. Existing cookies with the same name
			// are not checked for, so duplicates can coexist.
			sender.GetCookies().Add(new Cookie(name, value));
		}

		public int GetCookieCount()
		{
			// Valid cookie indices run from 0 to this count minus one.
			return sender.GetCookies().Count;
		}

		public string GetCookieDomain(int index)
		{
			// Each cookie getter casts the list element to Cookie, so a different element type
			// raises InvalidCastException.
			return ((Cookie)sender.GetCookies()[index]).Domain();
		}

		public string GetCookieExpires(int index)
		{
			return ((Cookie)sender.GetCookies()[index]).Expires();
		}

		public string GetCookieName(int index)
		{
			return ((Cookie)sender.GetCookies()[index]).Name();
		}

		/// <summary>
		/// Only the name and value of a cookie can be changed here. Domain, expiry, path and the
		/// secure flag are read-only through this class.
		/// </summary>
		public void SetCookieName(int index, string value)
		{
			try
			{
				((Cookie)sender.GetCookies()[index]).SetName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCookiePath(int index)
		{
			return ((Cookie)sender.GetCookies()[index]).Path();
		}

		public bool IsCookieSecure(int index)
		{
			// Returns the cookie's Secure flag as reported by Cookie.
			return ((Cookie)sender.GetCookies()[index]).Secure();
		}

		public string GetCookieValue(int index)
		{
			return ((Cookie)sender.GetCookies()[index]).Value();
		}

		public void SetCookieValue(int index, string value)
		{
			try
			{
				((Cookie)sender.GetCookies()[index]).SetValue(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetDigestAlgorithm()
		{
			// Reads GetDigestAlgorithm. SetDigestAlgorithm writes through PassThrough, which the
			// constructor calls with an empty string.
			return sender.GetDigestAlgorithm();
		}

		public void SetDigestAlgorithm(string value)
		{
			try
			{
				sender.PassThrough(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionAlgorithm()
		{
			// Reads GetDataStream. The setter below writes through ParseIntLenient, whose default
			// is "3DES".
			return sender.GetDataStream();
		}

		/// <summary>
		/// The string goes to ParseIntLenient unchanged. No list of accepted names is checked in
		/// this class.
		/// </summary>
		public void SetEncryptionAlgorithm(string value)
		{
			try
			{
				sender.ParseIntLenient(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetEncryptionModeIndex()
		{
			// Raw encryption mode number from GetResponseState. GetEncryptionModeName below
			// translates it.
			return sender.GetResponseState();
		}

		/// <summary>
		/// Maps 0, 1 and 2 to the three mode names. For example, 2 yields
		/// "ENCRYPT_PAYLOAD_CONTAINER", and 3 is rejected as a CryptoException.
		/// </summary>
		public string GetEncryptionModeName()
		{
			try
			{
				int value = GetEncryptionModeIndex();
				switch (value)
				{
					case 0:
						return "NO_ENCRYPTION";
					case 1:
						return "ENCRYPT_SERVICE_CONTENT";
					case 2:
						return "ENCRYPT_PAYLOAD_CONTAINER";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The mode number is written through the sender's SetRetryCount. Nothing in this method
		/// checks its range.
		/// </summary>
		public void SetEncryptionMode(int value)
		{
			try
			{
				sender.SetRetryCount(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive inverse of GetEncryptionModeName. For example, "no_encryption" stores
		/// 0.
		/// </summary>
		public void SetEncryptionModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "NO_ENCRYPTION":
						SetEncryptionMode(0);
						break;
					case "ENCRYPT_SERVICE_CONTENT":
						SetEncryptionMode(1);
						break;
					case "ENCRYPT_PAYLOAD_CONTAINER":
						SetEncryptionMode(2);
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
		/// The cast selects the SetProxySettings overload that takes FirewallSettings. Without it,
		/// null would be ambiguous against the ProxySettings overload used by the auth-policy
		/// methods.
		/// </summary>
		public void ClearProxyData()
		{
			try
			{
				sender.SetProxySettings((FirewallSettings)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a blank FirewallSettings. The firewall getters and setters below then work on
		/// that object through GetProxySettings.
		/// </summary>
		public void SetEmptyProxyData()
		{
			try
			{
				sender.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads IsAutoDetect from the FirewallSettings side, not from the ProxySettings side that
		/// GetAuthEnabled uses.
		/// </summary>
		public bool GetProxyEnabled()
		{
			return sender.GetProxySettings().IsAutoDetect();
		}

		public void SetProxyEnabled(bool value)
		{
			try
			{
				sender.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw firewall type number from GetFirewallType.
		/// </summary>
		public int GetProxyTypeIndex()
		{
			return sender.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// Valid numbers are 0 to 3 and 10. For example, 10 yields "SOCKS4A", while 4 through 9
		/// fall to the default branch and are rejected.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int value = GetProxyTypeIndex();
				switch (value)
				{
					case 0:
						return "NONE";
					case 1:
						return "TUNNEL";
					case 2:
						return "SOCKS4";
					case 3:
						return "SOCKS5";
					case 10:
						return "SOCKS4A";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Writes the number to SetFirewallType without a range check here.
		/// </summary>
		public void SetProxyType(int value)
		{
			try
			{
				sender.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "socks4a" stores 10.
		/// </summary>
		public void SetProxyTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "NONE":
						SetProxyType(0);
						break;
					case "TUNNEL":
						SetProxyType(1);
						break;
					case "SOCKS4":
						SetProxyType(2);
						break;
					case "SOCKS5":
						SetProxyType(3);
						break;
					case "SOCKS4A":
						SetProxyType(10);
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

		public string GetProxyHost()
		{
			// Host, password, port and user below all read from and write to the FirewallSettings
			// object that GetProxySettings returns.
			return sender.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string value)
		{
			try
			{
				sender.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetProxyPassword()
		{
			return sender.GetProxySettings().GetPassword();
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				sender.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetProxyPort()
		{
			// Port is passed through as an int. This method applies no range limits.
			return sender.GetProxySettings().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try
			{
				sender.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetProxyUser()
		{
			return sender.GetProxySettings().GetUser();
		}

		public void SetProxyUser(string value)
		{
			try
			{
				sender.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetMessageGuideline()
		{
			// The header getters from here on read sender members whose names match the method,
			// while each setter writes through a differently named SetServiceHeader or
			// SetDeliveryHeader member. The constructor emptied all of these.
			return sender.GetMessageGuideline();
		}

		public void SetMessageGuideline(string value)
		{
			try
			{
				// Writes through SetServiceHeaderTitle.
				sender.SetServiceHeaderTitle(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetValidationCode()
		{
			return sender.GetValidationCode();
		}

		public void SetValidationCode(string value)
		{
			try
			{
				// Writes through SetServiceHeaderType.
				sender.SetServiceHeaderType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetRunModeIndex()
		{
			// Raw run mode number, read through GetRetryLimit.
			return sender.GetRetryLimit();
		}

		/// <summary>
		/// 0 yields "TEST" and 1 yields "PRODUCTION". Any other number is rejected as a
		/// CryptoException.
		/// </summary>
		public string GetRunModeName()
		{
			try
			{
				int value = GetRunModeIndex();
				switch (value)
				{
					case 0:
						return "TEST";
					case 1:
						return "PRODUCTION";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The number is written through SetServiceHeaderLevel, the call the constructor makes with
		/// 0.
		/// </summary>
		public void SetRunMode(int value)
		{
			try
			{
				sender.SetServiceHeaderLevel(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "Production" stores 1.
		/// </summary>
		public void SetRunModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "TEST":
						SetRunMode(0);
						break;
					case "PRODUCTION":
						SetRunMode(1);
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

		public string GetLocalHost()
		{
			// Local host is one of the few properties where the getter and setter share the sender
			// member name.
			return sender.GetLocalHost();
		}

		public void SetLocalHost(string value)
		{
			try
			{
				sender.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSignatureMethod()
		{
			return sender.GetSignatureMethod();
		}

		public void SetSignatureMethod(string value)
		{
			try
			{
				// Signature method is written through SetDeliveryHeaderId.
				sender.SetDeliveryHeaderId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetActionCode()
		{
			return sender.GetActionCode();
		}

		public void SetActionCode(string value)
		{
			try
			{
				// Writes through SetServiceHeaderName.
				sender.SetServiceHeaderName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetDocumentVersion()
		{
			return sender.GetDocumentVersion();
		}

		public void SetDocumentVersion(string value)
		{
			try
			{
				// Writes through SetDeliveryHeaderAddress.
				sender.SetDeliveryHeaderAddress(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPropertyCode()
		{
			return sender.GetPropertyCode();
		}

		public void SetPropertyCode(string value)
		{
			try
			{
				// Writes through SetServiceHeaderVersion.
				sender.SetServiceHeaderVersion(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetTrackingId()
		{
			return sender.GetTrackingId();
		}

		public void SetTrackingId(string value)
		{
			try
			{
				// Writes through SetDeliveryHeaderDescription.
				sender.SetDeliveryHeaderDescription(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetNotificationUrl()
		{
			return sender.GetNotificationUrl();
		}

		public void SetNotificationUrl(string value)
		{
			try
			{
				// Writes through SetSenderName.
				sender.SetSenderName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSenderTimestamp()
		{
			return sender.GetSenderTimestamp();
		}

		public void SetSenderTimestamp(string value)
		{
			try
			{
				// Writes through SetServiceHeaderValue.
				sender.SetServiceHeaderValue(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetReceiverTimestamp()
		{
			return sender.GetReceiverTimestamp();
		}

		public void SetReceiverTimestamp(string value)
		{
			try
			{
				// Writes through SetServiceHeaderLabel.
				sender.SetServiceHeaderLabel(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The count is handled as a string in both directions. It is not derived from
		/// GetEntryCount.
		/// </summary>
		public string GetAttachmentCount()
		{
			return sender.GetAttachmentCount();
		}

		public void SetAttachmentCount(string value)
		{
			try
			{
				sender.SetServiceHeaderRegion(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetMimeBoundary()
		{
			return sender.GetMimeBoundary();
		}

		public void SetMimeBoundary(string value)
		{
			try
			{
				// Writes through SetServiceHeaderFormat.
				sender.SetServiceHeaderFormat(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHttpContentType()
		{
			return sender.GetHttpContentType();
		}

		public void SetHttpContentType(string value)
		{
			try
			{
				// Writes through SetServiceHeaderPath.
				sender.SetServiceHeaderPath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsTimeStampRequired()
		{
			return sender.IsTimeStampRequired();
		}

		public void SetTimeStampRequired(bool value)
		{
			try
			{
				// The flag is written through SetServiceAttached, which starts as false.
				sender.SetServiceAttached(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHttpUserAgent()
		{
			return sender.GetHttpUserAgent();
		}

		public void SetHttpUserAgent(string value)
		{
			try
			{
				// Writes through SetServiceHeaderFileName.
				sender.SetServiceHeaderFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetTransactionType()
		{
			return sender.GetTransactionType();
		}

		public void SetTransactionType(string value)
		{
			try
			{
				// Writes through SetServiceHeaderSubject.
				sender.SetServiceHeaderSubject(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPartnerName()
		{
			return sender.GetPartnerName();
		}

		public void SetPartnerName(string value)
		{
			try
			{
				// Writes through SetServiceHeaderLink.
				sender.SetServiceHeaderLink(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetTransactionUrl()
		{
			return sender.GetTransactionUrl();
		}

		public void SetTransactionUrl(string value)
		{
			try
			{
				// Writes through SetServiceHeaderSender.
				sender.SetServiceHeaderSender(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHeaderDigest()
		{
			return sender.GetHeaderDigest();
		}

		public void SetHeaderDigest(string value)
		{
			try
			{
				// Writes through SetServiceHeaderReceiver.
				sender.SetServiceHeaderReceiver(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCorrelationId()
		{
			return sender.GetCorrelationId();
		}

		public void SetCorrelationId(string value)
		{
			try
			{
				// Writes through SetServiceHeaderStamp.
				sender.SetServiceHeaderStamp(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRecordFile()
		{
			// The value is read through OpenRecordFile and returned as a string.
			return sender.OpenRecordFile();
		}

		public void SetRecordFile(string value)
		{
			try
			{
				// Written through ParseLong, the call the constructor makes with an empty string.
				sender.ParseLong(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ClearAuthPolicy()
		{
			try
			{
				// The cast picks the ProxySettings overload, which is separate from the
				// FirewallSettings one used by ClearProxyData. Null here clears only the
				// auth-policy side.
				sender.SetProxySettings((ProxySettings)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetDefaultAuthPolicy()
		{
			try
			{
				// Installs a ProxySettings built with no arguments. Later auth setters then modify
				// it through GetProxySettings2.
				sender.SetProxySettings(new ProxySettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthPolicy(string host, int port)
		{
			try
			{
				// Replaces the whole auth-policy object with one built from host and port. Values
				// set earlier through SetAuthPort or SetAuthHost are discarded with it.
				sender.SetProxySettings(new ProxySettings(host, port));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthPolicy(string host, int port, string user, string password)
		{
			try
			{
				// Same as the two-argument form, but the user and password go into the constructor
				// as well.
				sender.SetProxySettings(new ProxySettings(host, port, user, password));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetAuthMethodIndex()
		{
			// Reads the scheme number from the object that GetProxySettings2 returns.
			return sender.GetProxySettings2().GetSchemeIndex();
		}

		/// <summary>
		/// 0 to 5 map to BASIC, DIGEST, PROPRIETARY, NONE, NTLM and NEGOTIATE. For example, 4
		/// yields "NTLM", and 6 is rejected.
		/// </summary>
		public string GetAuthMethodName()
		{
			try
			{
				int value = GetAuthMethodIndex();
				switch (value)
				{
					case 0:
						return "BASIC";
					case 1:
						return "DIGEST";
					case 2:
						return "PROPRIETARY";
					case 3:
						return "NONE";
					case 4:
						return "NTLM";
					case 5:
						return "NEGOTIATE";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Writes the scheme number through SetSchemeIndex without a range check here.
		/// </summary>
		public void SetAuthMethod(int value)
		{
			try
			{
				sender.GetProxySettings2().SetSchemeIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive inverse. For example, "negotiate" stores 5.
		/// </summary>
		public void SetAuthMethodByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "BASIC":
						SetAuthMethod(0);
						break;
					case "DIGEST":
						SetAuthMethod(1);
						break;
					case "PROPRIETARY":
						SetAuthMethod(2);
						break;
					case "NONE":
						SetAuthMethod(3);
						break;
					case "NTLM":
						SetAuthMethod(4);
						break;
					case "NEGOTIATE":
						SetAuthMethod(5);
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

		public bool GetAuthEnabled()
		{
			// Reads IsAutoDetect from the ProxySettings side. GetProxyEnabled reads the same flag
			// name from the FirewallSettings side.
			return sender.GetProxySettings2().IsAutoDetect();
		}

		public void SetAuthEnabled(bool value)
		{
			try
			{
				sender.GetProxySettings2().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAuthPassword()
		{
			// The password, port and host accessors below work on the object that
			// GetProxySettings2 returns at the moment of the call.
			return sender.GetProxySettings2().GetPassword();
		}

		public void SetAuthPassword(string value)
		{
			try
			{
				sender.GetProxySettings2().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetAuthPort()
		{
			return sender.GetProxySettings2().GetPort();
		}

		public void SetAuthPort(int value)
		{
			try
			{
				sender.GetProxySettings2().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAuthHost()
		{
			return sender.GetProxySettings2().GetHost();
		}

		public void SetAuthHost(string value)
		{
			try
			{
				sender.GetProxySettings2().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetConnectionModeIndex()
		{
			// The connection mode is stored through GetAuthType and SetAuthType on the auth-policy
			// object.
			return sender.GetProxySettings2().GetAuthType();
		}

		/// <summary>
		/// 0 to 3 map to AUTOMATIC, ALWAYS, NEVER and TUNNEL. For example, 3 yields "TUNNEL", and 4
		/// is rejected.
		/// </summary>
		public string GetConnectionModeName()
		{
			try
			{
				int value = GetConnectionModeIndex();
				switch (value)
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "ALWAYS";
					case 2:
						return "NEVER";
					case 3:
						return "TUNNEL";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetConnectionMode(int value)
		{
			try
			{
				sender.GetProxySettings2().SetAuthType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "never" stores 2.
		/// </summary>
		public void SetConnectionModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "AUTOMATIC":
						SetConnectionMode(0);
						break;
					case "ALWAYS":
						SetConnectionMode(1);
						break;
					case "NEVER":
						SetConnectionMode(2);
						break;
					case "TUNNEL":
						SetConnectionMode(3);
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

		public string GetRetryPolicy()
		{
			// The retry policy is stored as the auth-policy user name, through GetUserName and
			// SetUserName.
			return sender.GetProxySettings2().GetUserName();
		}

		public void SetRetryPolicy(string value)
		{
			try
			{
				sender.GetProxySettings2().SetUserName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The name/value list comes from GetHeaderDocument2 on each call. Index errors pass
		/// through unconverted.
		/// </summary>
		public void RemoveMappingAt(int index)
		{
			sender.GetHeaderDocument2().RemoveAt(index);
		}

		public void ClearMappings()
		{
			sender.GetHeaderDocument2().Clear();
		}

		public void AddEmptyMapping()
		{
			// Appends a NameValuePair built with no arguments at index equal to the previous
			// count.
			sender.GetHeaderDocument2().Add(new NameValuePair());
		}

		public void AddMapping(string name, string value)
		{
			// Appends without checking for an existing pair with the same name, so duplicate names
			// are allowed.
			sender.GetHeaderDocument2().Add(new NameValuePair(name, value));
		}

		public int GetMappingCount()
		{
			return sender.GetHeaderDocument2().Count;
		}

		public string GetMappingName(int index)
		{
			// Returns the pair's Name.
			return ((NameValuePair)sender.GetHeaderDocument2()[index]).GetName();
		}

		/// <summary>
		/// Writes the value into the pair's Name through SetName. GetMappingName reads that same
		/// field back.
		/// </summary>
		public void SetMappingValue(int index, string value)
		{
			try
			{
				((NameValuePair)sender.GetHeaderDocument2()[index]).SetName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetMappingLabel(int index)
		{
			// Returns the pair's Value. SetMappingLabel below writes that same field.
			return ((NameValuePair)sender.GetHeaderDocument2()[index]).GetValue();
		}

		public void SetMappingLabel(int index, string value)
		{
			try
			{
				((NameValuePair)sender.GetHeaderDocument2()[index]).SetValue(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ClearPrimaryCredentials()
		{
			try
			{
				// The explicit cast to CertificateManager2 picks one SetCredentialsCertificate
				// overload for null. Passing null removes the credentials certificate.
				sender.SetCredentialsCertificate((CertificateManager2)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetDefaultCredentials()
		{
			try
			{
				// Installs a blank CertificateManager2 as the credentials certificate.
				sender.SetCredentialsCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsName(string value)
		{
			try
			{
				// Builds the credentials certificate from a single string.
				sender.SetCredentialsCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsBytes(byte[] value)
		{
			try
			{
				// The input bytes are cloned first, and null stays null.
				sender.SetCredentialsCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store overloads mirror the key-data ones. Byte arrays are cloned, and the store and
		/// selector argument shapes choose the CertificateManager2 constructor.
		/// </summary>
		public void SetCredentialsFromStore(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				sender.SetCredentialsCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsFromStore(int storeType, string store, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetCredentialsCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsFromStore(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetCredentialsCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsFromStore(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				sender.SetCredentialsCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsFromStore(int storeType, byte[] storeData, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetCredentialsCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsFromStore(int storeType, byte[] storeData, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetCredentialsCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Credentials readers go through GetLocalPath on each call, so nothing is cached here.
		/// </summary>
		public string GetCredentialsNotAfter()
		{
			return sender.GetLocalPath().GetNotAfter();
		}

		public byte[] GetCredentialsPublicBytes()
		{
			return sender.GetLocalPath().GetPublicBytes();
		}

		/// <summary>
		/// Changes key data on the current credentials object in place rather than replacing it.
		/// The input is cloned.
		/// </summary>
		public void SetCredentialsKeyBytes(byte[] value)
		{
			try
			{
				sender.GetLocalPath().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Copies the requested slice through StringHelper.CopyRange before storing it.
		/// </summary>
		public void SetCredentialsKeyBytes(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetLocalPath().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the text with StringHelper.GetBytes and stores it as key data.
		/// </summary>
		public void SetCredentialsKeyText(string value)
		{
			try
			{
				sender.GetLocalPath().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCredentialsNotBefore()
		{
			return sender.GetLocalPath().GetNotBefore();
		}

		public string GetCredentialsExtKeyUsage()
		{
			return sender.GetLocalPath().GetExtKeyUsage();
		}

		public void SetCredentialsExtKeyUsage(string value)
		{
			try
			{
				sender.GetLocalPath().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCredentialsFingerprint()
		{
			return sender.GetLocalPath().GetMd5Fingerprint();
		}

		public string GetCredentialsCommonName()
		{
			return sender.GetLocalPath().GetCommonName();
		}

		public string GetCredentialsPrivateKeyExport()
		{
			return sender.GetLocalPath().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns HasPrivateKey for the credentials object.
		/// </summary>
		public bool HasCredentialsPrivateKey()
		{
			return sender.GetLocalPath().HasPrivateKey();
		}

		public string GetCredentialsPrivateKeyInfo()
		{
			return sender.GetLocalPath().GetPrivateKeyInfo();
		}

		public string GetCredentialsPrivateKeyXml()
		{
			return sender.GetLocalPath().GetPrivateKeyExportXml();
		}

		public string GetCredentialsKeyAlgorithm()
		{
			return sender.GetLocalPath().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Forwards to SetStorePasswordIfOpen on the credentials object. Any condition lives there.
		/// </summary>
		public void SetCredentialsStorePasswordIfOpen(string value)
		{
			try
			{
				sender.GetLocalPath().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCredentialsVersion()
		{
			return sender.GetLocalPath().GetVersion();
		}

		public string GetCredentialsSerialNumber()
		{
			return sender.GetLocalPath().GetSerialNumber();
		}

		public string GetCredentialsSignature()
		{
			return sender.GetLocalPath().GetSignature();
		}

		public byte[] GetCredentialsCertData()
		{
			return sender.GetLocalPath().GetCertData();
		}

		/// <summary>
		/// Replaces the certificate bytes of the credentials object with a clone of the input.
		/// </summary>
		public void SetCredentialsCertData(byte[] value)
		{
			try
			{
				sender.GetLocalPath().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsCertData(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetLocalPath().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetCredentialsCertDataText(string value)
		{
			try
			{
				sender.GetLocalPath().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCredentialsStorePassword()
		{
			return sender.GetLocalPath().GetStorePassword();
		}

		public void SetCredentialsStorePassword(string value)
		{
			try
			{
				sender.GetLocalPath().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCredentialsStoreTypeIndex()
		{
			// Raw credentials store type number.
			return sender.GetLocalPath().GetStoreType();
		}

		/// <summary>
		/// Same table as GetKeyStorageType. For example, 21 yields "BCFKSFILE", and 50 is rejected.
		/// </summary>
		public string GetCredentialsStoreType()
		{
			try
			{
				int value = GetCredentialsStoreTypeIndex();
				switch (value)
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
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Writes through SetStoreType on the credentials object without a range check here.
		/// </summary>
		public void SetCredentialsStoreType(int value)
		{
			try
			{
				sender.GetLocalPath().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "jwkblob" stores 19, and null is rejected before
		/// upper-casing.
		/// </summary>
		public void SetCredentialsStoreTypeByName(string value)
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
						SetCredentialsStoreType(0);
						break;
					case "MACHINE":
						SetCredentialsStoreType(1);
						break;
					case "PFXFILE":
						SetCredentialsStoreType(2);
						break;
					case "PFXBLOB":
						SetCredentialsStoreType(3);
						break;
					case "JKSFILE":
						SetCredentialsStoreType(4);
						break;
					case "JKSBLOB":
						SetCredentialsStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetCredentialsStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetCredentialsStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetCredentialsStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetCredentialsStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetCredentialsStoreType(10);
						break;
					case "P7BFILE":
						SetCredentialsStoreType(11);
						break;
					case "P7BBLOB":
						SetCredentialsStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetCredentialsStoreType(13);
						break;
					case "PPKFILE":
						SetCredentialsStoreType(14);
						break;
					case "PPKBLOB":
						SetCredentialsStoreType(15);
						break;
					case "XMLFILE":
						SetCredentialsStoreType(16);
						break;
					case "XMLBLOB":
						SetCredentialsStoreType(17);
						break;
					case "JWKFILE":
						SetCredentialsStoreType(18);
						break;
					case "JWKBLOB":
						SetCredentialsStoreType(19);
						break;
					case "SECURITY_KEY":
						SetCredentialsStoreType(20);
						break;
					case "BCFKSFILE":
						SetCredentialsStoreType(21);
						break;
					case "BCFKSBLOB":
						SetCredentialsStoreType(22);
						break;
					case "AUTO":
						SetCredentialsStoreType(99);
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

		public string GetCredentialsSubjectName()
		{
			return sender.GetLocalPath().GetSubjectNameText();
		}

		public void SetCredentialsKeyAlias(string value)
		{
			try
			{
				sender.GetLocalPath().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCredentialsSubjectAltNames()
		{
			return sender.GetLocalPath().GetSubjectAltNames();
		}

		public string GetCredentialsSubjectKeyHash()
		{
			return sender.GetLocalPath().GetSubjectKeyHash();
		}

		public string GetCredentialsSubjectText()
		{
			return sender.GetLocalPath().GetSubjectText();
		}

		public string GetCredentialsIssuerHash()
		{
			return sender.GetLocalPath().GetIssuerHash();
		}

		public string GetCredentialsKeyUsageName()
		{
			return sender.GetLocalPath().GetKeyUsageName();
		}

		public void SetCredentialsKeyUsageName(string value)
		{
			try
			{
				sender.GetLocalPath().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw usage flag number for the credentials object.
		/// </summary>
		public int GetCredentialsKeyUsageFlags()
		{
			return sender.GetLocalPath().GetKeyUsageFlags();
		}

		public void SetCredentialsKeyUsageFlags(int value)
		{
			try
			{
				sender.GetLocalPath().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCredentialsSignatureAlgorithm()
		{
			return sender.GetLocalPath().GetSignatureAlgorithm();
		}

		public void ClearEncryptionCert()
		{
			try
			{
				// Null removes the encryption certificate. SetEmptyEncryptionCert installs a blank
				// one instead.
				sender.SetEncryptionCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEmptyEncryptionCert()
		{
			try
			{
				sender.SetEncryptionCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertText(string value)
		{
			try
			{
				// Builds the encryption certificate from one string.
				sender.SetEncryptionCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertBytes(byte[] value)
		{
			try
			{
				// The input is cloned before building, and null stays null.
				sender.SetEncryptionCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store overloads for the encryption certificate, with the same argument shapes and
		/// cloning as the other certificate setters.
		/// </summary>
		public void SetEncryptionCertFromStore(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				sender.SetEncryptionCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertFromStore(int storeType, string store, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetEncryptionCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertFromStore(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetEncryptionCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertFromStore(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				sender.SetEncryptionCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertFromStore(int storeType, byte[] storeData, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetEncryptionCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertFromStore(int storeType, byte[] storeData, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetEncryptionCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertNotAfter()
		{
			// Encryption certificate readers go through GetDelay on each call.
			return sender.GetDelay().GetNotAfter();
		}

		/// <summary>
		/// Returns the public key bytes of the object from GetDelay, uncopied.
		/// </summary>
		public byte[] SetTimeoutText()
		{
			return sender.GetDelay().GetPublicBytes();
		}

		/// <summary>
		/// Modifies key data on the object from GetDelay in place.
		/// </summary>
		public void SetEncryptionCertKeyBytes(byte[] value)
		{
			try
			{
				sender.GetDelay().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the slice that StringHelper.CopyRange copies from the caller's array.
		/// </summary>
		public void SetEncryptionCertKeyBytes(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetDelay().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertKeyText(string value)
		{
			try
			{
				sender.GetDelay().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertNotBefore()
		{
			return sender.GetDelay().GetNotBefore();
		}

		public string GetEncryptionCertExtKeyUsage()
		{
			return sender.GetDelay().GetExtKeyUsage();
		}

		public void SetEncryptionCertExtKeyUsage(string value)
		{
			try
			{
				sender.GetDelay().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertFingerprint()
		{
			return sender.GetDelay().GetMd5Fingerprint();
		}

		public string GetEncryptionCertCommonName()
		{
			return sender.GetDelay().GetCommonName();
		}

		public string GetEncryptionCertPrivateKeyExport()
		{
			return sender.GetDelay().GetPrivateKeyExport();
		}

		public bool HasEncryptionCertPrivateKey()
		{
			// Returns HasPrivateKey for the encryption certificate object.
			return sender.GetDelay().HasPrivateKey();
		}

		public string GetEncryptionCertPrivateKeyInfo()
		{
			return sender.GetDelay().GetPrivateKeyInfo();
		}

		public string GetEncryptionCertPrivateKeyXml()
		{
			return sender.GetDelay().GetPrivateKeyExportXml();
		}

		public string GetEncryptionCertKeyAlgorithm()
		{
			return sender.GetDelay().GetKeyAlgorithmName();
		}

		public void SetEncryptionCertStorePasswordIfOpen(string value)
		{
			try
			{
				// Forwards to SetStorePasswordIfOpen on the encryption certificate object.
				sender.GetDelay().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetEncryptionCertVersion()
		{
			return sender.GetDelay().GetVersion();
		}

		public string GetEncryptionCertSerialNumber()
		{
			return sender.GetDelay().GetSerialNumber();
		}

		public string GetEncryptionCertSignature()
		{
			return sender.GetDelay().GetSignature();
		}

		public byte[] GetEncryptionCertCertData()
		{
			return sender.GetDelay().GetCertData();
		}

		public void SetEncryptionCertCertData(byte[] value)
		{
			try
			{
				// Clones the input before SetCertData.
				sender.GetDelay().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertCertData(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetDelay().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertCertDataText(string value)
		{
			try
			{
				sender.GetDelay().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertStorePassword()
		{
			return sender.GetDelay().GetStorePassword();
		}

		public void SetEncryptionCertStorePassword(string value)
		{
			try
			{
				sender.GetDelay().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetEncryptionCertStoreTypeIndex()
		{
			// Raw store type number of the encryption certificate.
			return sender.GetDelay().GetStoreType();
		}

		/// <summary>
		/// Same 0 to 22 plus 99 table as the other store types. For example, 14 yields "PPKFILE".
		/// </summary>
		public string GetEncryptionCertStoreType()
		{
			try
			{
				int value = GetEncryptionCertStoreTypeIndex();
				switch (value)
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
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Writes the number through SetStoreType without a range check here.
		/// </summary>
		public void SetEncryptionCertStoreType(int value)
		{
			try
			{
				sender.GetDelay().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "xmlfile" stores 16.
		/// </summary>
		public void SetEncryptionCertStoreTypeByName(string value)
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
						SetEncryptionCertStoreType(0);
						break;
					case "MACHINE":
						SetEncryptionCertStoreType(1);
						break;
					case "PFXFILE":
						SetEncryptionCertStoreType(2);
						break;
					case "PFXBLOB":
						SetEncryptionCertStoreType(3);
						break;
					case "JKSFILE":
						SetEncryptionCertStoreType(4);
						break;
					case "JKSBLOB":
						SetEncryptionCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetEncryptionCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetEncryptionCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetEncryptionCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetEncryptionCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetEncryptionCertStoreType(10);
						break;
					case "P7BFILE":
						SetEncryptionCertStoreType(11);
						break;
					case "P7BBLOB":
						SetEncryptionCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetEncryptionCertStoreType(13);
						break;
					case "PPKFILE":
						SetEncryptionCertStoreType(14);
						break;
					case "PPKBLOB":
						SetEncryptionCertStoreType(15);
						break;
					case "XMLFILE":
						SetEncryptionCertStoreType(16);
						break;
					case "XMLBLOB":
						SetEncryptionCertStoreType(17);
						break;
					case "JWKFILE":
						SetEncryptionCertStoreType(18);
						break;
					case "JWKBLOB":
						SetEncryptionCertStoreType(19);
						break;
					case "SECURITY_KEY":
						SetEncryptionCertStoreType(20);
						break;
					case "BCFKSFILE":
						SetEncryptionCertStoreType(21);
						break;
					case "BCFKSBLOB":
						SetEncryptionCertStoreType(22);
						break;
					case "AUTO":
						SetEncryptionCertStoreType(99);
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

		public string GetEncryptionCertSubjectName()
		{
			return sender.GetDelay().GetSubjectNameText();
		}

		public void SetEncryptionCertKeyAlias(string value)
		{
			try
			{
				sender.GetDelay().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertSubjectAltNames()
		{
			return sender.GetDelay().GetSubjectAltNames();
		}

		public string GetEncryptionCertSubjectKeyHash()
		{
			return sender.GetDelay().GetSubjectKeyHash();
		}

		public string GetEncryptionCertSubjectText()
		{
			return sender.GetDelay().GetSubjectText();
		}

		public string GetEncryptionCertIssuerHash()
		{
			return sender.GetDelay().GetIssuerHash();
		}

		public string GetEncryptionCertKeyUsageName()
		{
			return sender.GetDelay().GetKeyUsageName();
		}

		public void SetEncryptionCertKeyUsageName(string value)
		{
			try
			{
				sender.GetDelay().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetEncryptionCertKeyUsageFlags()
		{
			// Returns the raw usage flags of the encryption certificate.
			return sender.GetDelay().GetKeyUsageFlags();
		}

		public void SetEncryptionCertKeyUsageFlags(int value)
		{
			try
			{
				sender.GetDelay().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertSignatureAlgorithm()
		{
			return sender.GetDelay().GetSignatureAlgorithm();
		}

		public byte[] GetRequestBodyBytes()
		{
			// Returns the sender's request body bytes without copying them.
			return sender.GetRequestBodyBytes();
		}

		public string GetRequestHeaderText()
		{
			// Returns the sender's request header text.
			return sender.GetRequestHeaderText();
		}

		public bool IsSigned()
		{
			// Reads IsSigned. SetSigned writes through SetServiceHeaderActive, which starts as
			// false.
			return sender.IsSigned();
		}

		public void SetSigned(bool value)
		{
			try
			{
				sender.SetServiceHeaderActive(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSyncModeName()
		{
			// Returns an int read from GetLastError. GetSyncModeLabel below turns it into a name.
			return sender.GetLastError();
		}

		/// <summary>
		/// 0 yields "SYNC" and 1 yields "ASYNC". Any other number becomes a CryptoException.
		/// </summary>
		public string GetSyncModeLabel()
		{
			try
			{
				int value = GetSyncModeName();
				switch (value)
				{
					case 0:
						return "SYNC";
					case 1:
						return "ASYNC";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSyncMode(int value)
		{
			try
			{
				// The mode number is written through the sender's IntToString method.
				sender.IntToString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "async" stores 1.
		/// </summary>
		public void SetSyncModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					case "SYNC":
						SetSyncMode(0);
						break;
					case "ASYNC":
						SetSyncMode(1);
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

		public int GetSyncModeIndex()
		{
			// Returns an int read from IsLegacyPlatformSecurity.
			return sender.IsLegacyPlatformSecurity();
		}

		/// <summary>
		/// Index 0 is shown as "1" and index 1 as "2". For example, a stored 1 returns "2", and 2
		/// is rejected.
		/// </summary>
		public string GetSyncModeIndexName()
		{
			try
			{
				int value = GetSyncModeIndex();
				switch (value)
				{
					case 0:
						return "1";
					case 1:
						return "2";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSyncModeIndex(int value)
		{
			try
			{
				// Writes the index through SetRnifVersion without a range check here.
				sender.SetRnifVersion(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Inverse of GetSyncModeIndexName. Upper-casing has no effect on the digit strings.
		/// </summary>
		public void SetSyncModeIndexByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
					// "1" stores index 0 and "2" stores index 1, so a round trip through the name
					// getter returns the same string.
					case "1":
						SetSyncModeIndex(0);
						break;
					case "2":
						SetSyncModeIndex(1);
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

		public bool GetAutoUpdate()
		{
			// Reads IsEncryptionRequired. SetAutoUpdate writes through SetDeliveryHeaderSigned,
			// which starts as false.
			return sender.IsEncryptionRequired();
		}

		public void SetAutoUpdate(bool value)
		{
			try
			{
				sender.SetDeliveryHeaderSigned(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAddress()
		{
			// Reads Address. SetAddress writes through SetPayloadName.
			return sender.Address();
		}

		public void SetAddress(string value)
		{
			try
			{
				sender.SetPayloadName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetConversationId()
		{
			return sender.GetConversationId();
		}

		public void SetConversationId(string value)
		{
			try
			{
				// Writes through SetServiceHeaderFile.
				sender.SetServiceHeaderFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAcknowledgmentUrl()
		{
			return sender.GetAcknowledgmentUrl();
		}

		public void SetAcknowledgmentUrl(string value)
		{
			try
			{
				// Writes through SetServiceHeaderInfo.
				sender.SetServiceHeaderInfo(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsAcknowledgmentRequired()
		{
			return sender.IsAcknowledgmentRequired();
		}

		public void SetAcknowledgmentRequired(bool value)
		{
			try
			{
				// Writes through SetServiceHeaderEnabled, which starts as false.
				sender.SetServiceHeaderEnabled(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetServiceCode()
		{
			return sender.GetServiceCode();
		}

		public void SetServiceCode(string value)
		{
			try
			{
				// Writes through SetServiceHeaderKey.
				sender.SetServiceHeaderKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHashAlgorithm()
		{
			// Reads GetPostDataAfterNegotiate.
			return sender.GetPostDataAfterNegotiate();
		}

		public void SetHashAlgorithm(string value)
		{
			try
			{
				// Writes through GetLength, the call the constructor makes with "sha-256".
				sender.GetLength(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ClearSecurityPolicy()
		{
			try
			{
				// Null removes the signer certificate. SetDefaultSecurityPolicy installs a blank
				// one instead.
				sender.SetSignerCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetDefaultSecurityPolicy()
		{
			try
			{
				// Installs a CertificateManager2 built with no arguments as the signer
				// certificate.
				sender.SetSignerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertText(string value)
		{
			try
			{
				// Builds the signer certificate from one string.
				sender.SetSignerCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertBytes(byte[] value)
		{
			try
			{
				// The input bytes are cloned first.
				sender.SetSignerCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store overloads for the signer certificate. Byte arguments are cloned and null stays
		/// null.
		/// </summary>
		public void SetSignerCertFromStore(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				sender.SetSignerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertFromStore(int storeType, string store, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetSignerCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertFromStore(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetSignerCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertFromStore(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				sender.SetSignerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertFromStore(int storeType, byte[] storeData, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetSignerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertFromStore(int storeType, byte[] storeData, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetSignerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSignerCertNotAfter()
		{
			// Signer certificate readers go through GetAbsoluteTimeout on each call.
			return sender.GetAbsoluteTimeout().GetNotAfter();
		}

		public byte[] GetSignerCertPublicBytes()
		{
			return sender.GetAbsoluteTimeout().GetPublicBytes();
		}

		public void SetSignerCertKeyBytes(byte[] value)
		{
			try
			{
				// Modifies key data on the object from GetAbsoluteTimeout in place. The input is
				// cloned.
				sender.GetAbsoluteTimeout().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertKeyBytes(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertKeyText(string value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSignerCertNotBefore()
		{
			return sender.GetAbsoluteTimeout().GetNotBefore();
		}

		public string GetSignerCertExtKeyUsage()
		{
			return sender.GetAbsoluteTimeout().GetExtKeyUsage();
		}

		public void SetSignerCertExtKeyUsage(string value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSignerCertFingerprint()
		{
			return sender.GetAbsoluteTimeout().GetMd5Fingerprint();
		}

		public string GetSignerCertCommonName()
		{
			return sender.GetAbsoluteTimeout().GetCommonName();
		}

		public string GetSignerCertPrivateKeyExport()
		{
			return sender.GetAbsoluteTimeout().GetPrivateKeyExport();
		}

		public bool HasSignerCertPrivateKey()
		{
			// Returns HasPrivateKey for the signer certificate object.
			return sender.GetAbsoluteTimeout().HasPrivateKey();
		}

		public string GetSignerCertPrivateKeyInfo()
		{
			return sender.GetAbsoluteTimeout().GetPrivateKeyInfo();
		}

		public string GetSignerCertPrivateKeyXml()
		{
			return sender.GetAbsoluteTimeout().GetPrivateKeyExportXml();
		}

		public string GetSignerCertKeyAlgorithm()
		{
			return sender.GetAbsoluteTimeout().GetKeyAlgorithmName();
		}

		public void SetSignerCertStorePasswordIfOpen(string value)
		{
			try
			{
				// Forwards to SetStorePasswordIfOpen on the signer certificate object.
				sender.GetAbsoluteTimeout().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSignerCertVersion()
		{
			return sender.GetAbsoluteTimeout().GetVersion();
		}

		public string GetSignerCertSerialNumber()
		{
			return sender.GetAbsoluteTimeout().GetSerialNumber();
		}

		public string GetSignerCertSignature()
		{
			return sender.GetAbsoluteTimeout().GetSignature();
		}

		public byte[] GetSignerCertCertData()
		{
			return sender.GetAbsoluteTimeout().GetCertData();
		}

		public void SetSignerCertCertData(byte[] value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertCertData(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertCertDataText(string value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSignerCertStorePassword()
		{
			return sender.GetAbsoluteTimeout().GetStorePassword();
		}

		public void SetSignerCertStorePassword(string value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSignerCertStoreTypeIndex()
		{
			// Raw store type number of the signer certificate.
			return sender.GetAbsoluteTimeout().GetStoreType();
		}

		/// <summary>
		/// Same table as the other store types. For example, 0 yields "USER" and 1 yields
		/// "MACHINE".
		/// </summary>
		public string GetSignerCertStoreType()
		{
			try
			{
				int value = GetSignerCertStoreTypeIndex();
				switch (value)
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
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSignerCertStoreType(int value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "security_key" stores 20.
		/// </summary>
		public void SetSignerCertStoreTypeByName(string value)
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
						SetSignerCertStoreType(0);
						break;
					case "MACHINE":
						SetSignerCertStoreType(1);
						break;
					case "PFXFILE":
						SetSignerCertStoreType(2);
						break;
					case "PFXBLOB":
						SetSignerCertStoreType(3);
						break;
					case "JKSFILE":
						SetSignerCertStoreType(4);
						break;
					case "JKSBLOB":
						SetSignerCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetSignerCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetSignerCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetSignerCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetSignerCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetSignerCertStoreType(10);
						break;
					case "P7BFILE":
						SetSignerCertStoreType(11);
						break;
					case "P7BBLOB":
						SetSignerCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetSignerCertStoreType(13);
						break;
					case "PPKFILE":
						SetSignerCertStoreType(14);
						break;
					case "PPKBLOB":
						SetSignerCertStoreType(15);
						break;
					case "XMLFILE":
						SetSignerCertStoreType(16);
						break;
					case "XMLBLOB":
						SetSignerCertStoreType(17);
						break;
					case "JWKFILE":
						SetSignerCertStoreType(18);
						break;
					case "JWKBLOB":
						SetSignerCertStoreType(19);
						break;
					case "SECURITY_KEY":
						SetSignerCertStoreType(20);
						break;
					case "BCFKSFILE":
						SetSignerCertStoreType(21);
						break;
					case "BCFKSBLOB":
						SetSignerCertStoreType(22);
						break;
					case "AUTO":
						SetSignerCertStoreType(99);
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

		public string GetSignerCertSubjectName()
		{
			return sender.GetAbsoluteTimeout().GetSubjectNameText();
		}

		public void SetSignerCertKeyAlias(string value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSignerCertSubjectAltNames()
		{
			return sender.GetAbsoluteTimeout().GetSubjectAltNames();
		}

		public string GetSignerCertSubjectKeyHash()
		{
			return sender.GetAbsoluteTimeout().GetSubjectKeyHash();
		}

		public string GetSignerCertSubjectText()
		{
			return sender.GetAbsoluteTimeout().GetSubjectText();
		}

		public string GetSignerCertIssuerHash()
		{
			return sender.GetAbsoluteTimeout().GetIssuerHash();
		}

		public string GetSignerCertKeyUsageName()
		{
			return sender.GetAbsoluteTimeout().GetKeyUsageName();
		}

		public void SetSignerCertKeyUsageName(string value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSignerCertKeyUsageFlags()
		{
			// Returns the raw usage flags of the signer certificate.
			return sender.GetAbsoluteTimeout().GetKeyUsageFlags();
		}

		public void SetSignerCertKeyUsageFlags(int value)
		{
			try
			{
				sender.GetAbsoluteTimeout().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSignerCertSignatureAlgorithm()
		{
			return sender.GetAbsoluteTimeout().GetSignatureAlgorithm();
		}

		public void ClearSslCert()
		{
			try
			{
				// Null removes the SSL certificate. SetEmptySslCert installs a blank one.
				sender.SetSslCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEmptySslCert()
		{
			try
			{
				sender.SetSslCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertText(string value)
		{
			try
			{
				// Builds the SSL certificate from one string.
				sender.SetSslCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertBytes(byte[] value)
		{
			try
			{
				// The input bytes are cloned first.
				sender.SetSslCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store overloads for the SSL certificate, with the same shapes and cloning as the others.
		/// </summary>
		public void SetSslCertFromStore(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				sender.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertFromStore(int storeType, string store, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertFromStore(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertFromStore(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				sender.SetSslCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertFromStore(int storeType, byte[] storeData, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetSslCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertFromStore(int storeType, byte[] storeData, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetSslCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertNotAfter()
		{
			// SSL certificate readers go through GetSslCertificate on each call.
			return sender.GetSslCertificate().GetNotAfter();
		}

		public byte[] GetSslCertPublicBytes()
		{
			return sender.GetSslCertificate().GetPublicBytes();
		}

		public void SetSslCertKeyBytes(byte[] value)
		{
			try
			{
				// Modifies key data on the object from GetSslCertificate in place.
				sender.GetSslCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertKeyBytes(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetSslCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertKeyText(string value)
		{
			try
			{
				sender.GetSslCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertNotBefore()
		{
			return sender.GetSslCertificate().GetNotBefore();
		}

		public string GetSslCertExtKeyUsage()
		{
			return sender.GetSslCertificate().GetExtKeyUsage();
		}

		public void SetSslCertExtKeyUsage(string value)
		{
			try
			{
				sender.GetSslCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertFingerprint()
		{
			return sender.GetSslCertificate().GetMd5Fingerprint();
		}

		public string GetSslCertCommonName()
		{
			return sender.GetSslCertificate().GetCommonName();
		}

		public string GetSslCertPrivateKeyExport()
		{
			return sender.GetSslCertificate().GetPrivateKeyExport();
		}

		public bool HasSslCertPrivateKey()
		{
			// Returns HasPrivateKey for the SSL certificate object.
			return sender.GetSslCertificate().HasPrivateKey();
		}

		public string GetSslCertPrivateKeyInfo()
		{
			return sender.GetSslCertificate().GetPrivateKeyInfo();
		}

		public string GetSslCertPrivateKeyXml()
		{
			return sender.GetSslCertificate().GetPrivateKeyExportXml();
		}

		public string GetSslCertKeyAlgorithm()
		{
			return sender.GetSslCertificate().GetKeyAlgorithmName();
		}

		public void SetSslCertStorePasswordIfOpen(string value)
		{
			try
			{
				// Forwards to SetStorePasswordIfOpen on the SSL certificate object.
				sender.GetSslCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertVersion()
		{
			return sender.GetSslCertificate().GetVersion();
		}

		public string GetSslCertSerialNumber()
		{
			return sender.GetSslCertificate().GetSerialNumber();
		}

		public string GetSslCertSignature()
		{
			return sender.GetSslCertificate().GetSignature();
		}

		public byte[] GetSslCertCertData()
		{
			return sender.GetSslCertificate().GetCertData();
		}

		public void SetSslCertCertData(byte[] value)
		{
			try
			{
				sender.GetSslCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertCertData(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetSslCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertCertDataText(string value)
		{
			try
			{
				sender.GetSslCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertStorePassword()
		{
			return sender.GetSslCertificate().GetStorePassword();
		}

		public void SetSslCertStorePassword(string value)
		{
			try
			{
				sender.GetSslCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertStoreTypeIndex()
		{
			// Raw store type number of the SSL certificate.
			return sender.GetSslCertificate().GetStoreType();
		}

		/// <summary>
		/// Same table. For example, 11 yields "P7BFILE".
		/// </summary>
		public string GetSslCertStoreType()
		{
			try
			{
				int value = GetSslCertStoreTypeIndex();
				switch (value)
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
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertStoreType(int value)
		{
			try
			{
				sender.GetSslCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "p7bblob" stores 12.
		/// </summary>
		public void SetSslCertStoreTypeByName(string value)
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
						SetSslCertStoreType(0);
						break;
					case "MACHINE":
						SetSslCertStoreType(1);
						break;
					case "PFXFILE":
						SetSslCertStoreType(2);
						break;
					case "PFXBLOB":
						SetSslCertStoreType(3);
						break;
					case "JKSFILE":
						SetSslCertStoreType(4);
						break;
					case "JKSBLOB":
						SetSslCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetSslCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetSslCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetSslCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetSslCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetSslCertStoreType(10);
						break;
					case "P7BFILE":
						SetSslCertStoreType(11);
						break;
					case "P7BBLOB":
						SetSslCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetSslCertStoreType(13);
						break;
					case "PPKFILE":
						SetSslCertStoreType(14);
						break;
					case "PPKBLOB":
						SetSslCertStoreType(15);
						break;
					case "XMLFILE":
						SetSslCertStoreType(16);
						break;
					case "XMLBLOB":
						SetSslCertStoreType(17);
						break;
					case "JWKFILE":
						SetSslCertStoreType(18);
						break;
					case "JWKBLOB":
						SetSslCertStoreType(19);
						break;
					case "SECURITY_KEY":
						SetSslCertStoreType(20);
						break;
					case "BCFKSFILE":
						SetSslCertStoreType(21);
						break;
					case "BCFKSBLOB":
						SetSslCertStoreType(22);
						break;
					case "AUTO":
						SetSslCertStoreType(99);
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

		public string GetSslCertSubjectName()
		{
			return sender.GetSslCertificate().GetSubjectNameText();
		}

		public void SetSslCertKeyAlias(string value)
		{
			try
			{
				sender.GetSslCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSubjectAltNames()
		{
			return sender.GetSslCertificate().GetSubjectAltNames();
		}

		public string GetSslCertSubjectKeyHash()
		{
			return sender.GetSslCertificate().GetSubjectKeyHash();
		}

		public string GetSslCertSubjectText()
		{
			return sender.GetSslCertificate().GetSubjectText();
		}

		public string GetSslCertIssuerHash()
		{
			return sender.GetSslCertificate().GetIssuerHash();
		}

		public string GetSslCertKeyUsageName()
		{
			return sender.GetSslCertificate().GetKeyUsageName();
		}

		public void SetSslCertKeyUsageName(string value)
		{
			try
			{
				sender.GetSslCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertKeyUsageFlags()
		{
			// Returns the raw usage flags of the SSL certificate.
			return sender.GetSslCertificate().GetKeyUsageFlags();
		}

		public void SetSslCertKeyUsageFlags(int value)
		{
			try
			{
				sender.GetSslCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSignatureAlgorithm()
		{
			return sender.GetSslCertificate().GetSignatureAlgorithm();
		}

		public void ClearServerCert()
		{
			try
			{
				// Null removes the server certificate. SetEmptyServerCert installs a blank one.
				sender.SetServerCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEmptyServerCert()
		{
			try
			{
				sender.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertText(string value)
		{
			try
			{
				// Builds the server certificate from one string.
				sender.SetServerCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertBytes(byte[] value)
		{
			try
			{
				// The input bytes are cloned first.
				sender.SetServerCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store overloads for the server certificate, with the same shapes and cloning as the
		/// others.
		/// </summary>
		public void SetServerCertFromStore(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				sender.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertFromStore(int storeType, string store, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertFromStore(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertFromStore(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				sender.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertFromStore(int storeType, byte[] storeData, string storePassword, string subject, string extra)
		{
			try
			{
				sender.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertFromStore(int storeType, byte[] storeData, string storePassword, byte[] encoded)
		{
			try
			{
				sender.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertNotAfter()
		{
			// Server certificate readers go through GetServerCertificate on each call.
			return sender.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetServerCertPublicBytes()
		{
			return sender.GetServerCertificate().GetPublicBytes();
		}

		public void SetServerCertKeyBytes(byte[] value)
		{
			try
			{
				// Modifies key data on the object from GetServerCertificate in place.
				sender.GetServerCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertKeyBytes(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertKeyText(string value)
		{
			try
			{
				sender.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertNotBefore()
		{
			return sender.GetServerCertificate().GetNotBefore();
		}

		public string GetServerCertExtKeyUsage()
		{
			return sender.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetServerCertExtKeyUsage(string value)
		{
			try
			{
				sender.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertFingerprint()
		{
			return sender.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetServerCertCommonName()
		{
			return sender.GetServerCertificate().GetCommonName();
		}

		public string GetServerCertPrivateKeyExport()
		{
			return sender.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool HasServerCertPrivateKey()
		{
			// Returns HasPrivateKey for the server certificate object.
			return sender.GetServerCertificate().HasPrivateKey();
		}

		public string GetServerCertPrivateKeyInfo()
		{
			return sender.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetServerCertPrivateKeyXml()
		{
			return sender.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetServerCertKeyAlgorithm()
		{
			return sender.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetServerCertStorePasswordIfOpen(string value)
		{
			try
			{
				// Forwards to SetStorePasswordIfOpen on the server certificate object.
				sender.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetServerCertVersion()
		{
			return sender.GetServerCertificate().GetVersion();
		}

		public string GetServerCertSerialNumber()
		{
			return sender.GetServerCertificate().GetSerialNumber();
		}

		public string GetServerCertSignature()
		{
			return sender.GetServerCertificate().GetSignature();
		}

		public byte[] GetServerCertCertData()
		{
			return sender.GetServerCertificate().GetCertData();
		}

		public void SetServerCertCertData(byte[] value)
		{
			try
			{
				sender.GetServerCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertCertData(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertCertDataText(string value)
		{
			try
			{
				sender.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertStorePassword()
		{
			return sender.GetServerCertificate().GetStorePassword();
		}

		public void SetServerCertStorePassword(string value)
		{
			try
			{
				sender.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetServerCertStoreTypeIndex()
		{
			// Raw store type number of the server certificate.
			return sender.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Same table. For example, 13 yields "SSHPUBLIC_KEY_FILE".
		/// </summary>
		public string GetServerCertStoreType()
		{
			try
			{
				int value = GetServerCertStoreTypeIndex();
				switch (value)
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
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertStoreType(int value)
		{
			try
			{
				sender.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "sshpublic_key_blob" stores 10.
		/// </summary>
		public void SetServerCertStoreTypeByName(string value)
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
						SetServerCertStoreType(0);
						break;
					case "MACHINE":
						SetServerCertStoreType(1);
						break;
					case "PFXFILE":
						SetServerCertStoreType(2);
						break;
					case "PFXBLOB":
						SetServerCertStoreType(3);
						break;
					case "JKSFILE":
						SetServerCertStoreType(4);
						break;
					case "JKSBLOB":
						SetServerCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetServerCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetServerCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetServerCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetServerCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetServerCertStoreType(10);
						break;
					case "P7BFILE":
						SetServerCertStoreType(11);
						break;
					case "P7BBLOB":
						SetServerCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetServerCertStoreType(13);
						break;
					case "PPKFILE":
						SetServerCertStoreType(14);
						break;
					case "PPKBLOB":
						SetServerCertStoreType(15);
						break;
					case "XMLFILE":
						SetServerCertStoreType(16);
						break;
					case "XMLBLOB":
						SetServerCertStoreType(17);
						break;
					case "JWKFILE":
						SetServerCertStoreType(18);
						break;
					case "JWKBLOB":
						SetServerCertStoreType(19);
						break;
					case "SECURITY_KEY":
						SetServerCertStoreType(20);
						break;
					case "BCFKSFILE":
						SetServerCertStoreType(21);
						break;
					case "BCFKSBLOB":
						SetServerCertStoreType(22);
						break;
					case "AUTO":
						SetServerCertStoreType(99);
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

		public string GetServerCertSubjectName()
		{
			return sender.GetServerCertificate().GetSubjectNameText();
		}

		public void SetServerCertKeyAlias(string value)
		{
			try
			{
				sender.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertSubjectAltNames()
		{
			return sender.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetServerCertSubjectKeyHash()
		{
			return sender.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetServerCertSubjectText()
		{
			return sender.GetServerCertificate().GetSubjectText();
		}

		public string GetServerCertIssuerHash()
		{
			return sender.GetServerCertificate().GetIssuerHash();
		}

		public string GetServerCertKeyUsageName()
		{
			return sender.GetServerCertificate().GetKeyUsageName();
		}

		public void SetServerCertKeyUsageName(string value)
		{
			try
			{
				sender.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetServerCertKeyUsageFlags()
		{
			// Returns the raw usage flags of the server certificate.
			return sender.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetServerCertKeyUsageFlags(int value)
		{
			try
			{
				sender.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertSignatureAlgorithm()
		{
			return sender.GetServerCertificate().GetSignatureAlgorithm();
		}

		public string GetSslServerCertNotAfter()
		{
			// The SSL server certificate has no replace or clear methods in this class. Its
			// properties can only be read or edited in place through GetSslServerCertificate.
			return sender.GetSslServerCertificate().GetNotAfter();
		}

		public byte[] GetSslServerCertPublicBytes()
		{
			return sender.GetSslServerCertificate().GetPublicBytes();
		}

		public void SetSslServerCertKeyBytes(byte[] value)
		{
			try
			{
				// Modifies key data on the object from GetSslServerCertificate in place. The input
				// is cloned.
				sender.GetSslServerCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertKeyBytes(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetSslServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertKeyText(string value)
		{
			try
			{
				sender.GetSslServerCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertNotBefore()
		{
			return sender.GetSslServerCertificate().GetNotBefore();
		}

		public string GetSslServerCertExtKeyUsage()
		{
			return sender.GetSslServerCertificate().GetExtKeyUsage();
		}

		public void SetSslServerCertExtKeyUsage(string value)
		{
			try
			{
				sender.GetSslServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertFingerprint()
		{
			return sender.GetSslServerCertificate().GetMd5Fingerprint();
		}

		public string GetSslServerCertCommonName()
		{
			return sender.GetSslServerCertificate().GetCommonName();
		}

		public string GetSslServerCertPrivateKeyExport()
		{
			return sender.GetSslServerCertificate().GetPrivateKeyExport();
		}

		public bool HasSslServerCertPrivateKey()
		{
			// Returns HasPrivateKey for the SSL server certificate object.
			return sender.GetSslServerCertificate().HasPrivateKey();
		}

		public string GetSslServerCertPrivateKeyInfo()
		{
			return sender.GetSslServerCertificate().GetPrivateKeyInfo();
		}

		public string GetSslServerCertPrivateKeyXml()
		{
			return sender.GetSslServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetSslServerCertKeyAlgorithm()
		{
			return sender.GetSslServerCertificate().GetKeyAlgorithmName();
		}

		public void SetSslServerCertStorePasswordIfOpen(string value)
		{
			try
			{
				// Forwards to SetStorePasswordIfOpen on the SSL server certificate object.
				sender.GetSslServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslServerCertVersion()
		{
			return sender.GetSslServerCertificate().GetVersion();
		}

		public string GetSslServerCertSerialNumber()
		{
			return sender.GetSslServerCertificate().GetSerialNumber();
		}

		public string GetSslServerCertSignature()
		{
			return sender.GetSslServerCertificate().GetSignature();
		}

		public byte[] GetSslServerCertCertData()
		{
			return sender.GetSslServerCertificate().GetCertData();
		}

		public void SetSslServerCertCertData(byte[] value)
		{
			try
			{
				sender.GetSslServerCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertCertData(byte[] data, int offset, int length)
		{
			try
			{
				sender.GetSslServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertCertDataText(string value)
		{
			try
			{
				sender.GetSslServerCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertStorePassword()
		{
			return sender.GetSslServerCertificate().GetStorePassword();
		}

		public void SetSslServerCertStorePassword(string value)
		{
			try
			{
				sender.GetSslServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslServerCertStoreTypeIndex()
		{
			// Raw store type number of the SSL server certificate.
			return sender.GetSslServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Same table. For example, 22 yields "BCFKSBLOB", and 98 is rejected.
		/// </summary>
		public string GetSslServerCertStoreType()
		{
			try
			{
				int value = GetSslServerCertStoreTypeIndex();
				switch (value)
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
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertStoreType(int value)
		{
			try
			{
				sender.GetSslServerCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive. For example, "auto" stores 99.
		/// </summary>
		public void SetSslServerCertStoreTypeByName(string value)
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
						SetSslServerCertStoreType(0);
						break;
					case "MACHINE":
						SetSslServerCertStoreType(1);
						break;
					case "PFXFILE":
						SetSslServerCertStoreType(2);
						break;
					case "PFXBLOB":
						SetSslServerCertStoreType(3);
						break;
					case "JKSFILE":
						SetSslServerCertStoreType(4);
						break;
					case "JKSBLOB":
						SetSslServerCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetSslServerCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetSslServerCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetSslServerCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetSslServerCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetSslServerCertStoreType(10);
						break;
					case "P7BFILE":
						SetSslServerCertStoreType(11);
						break;
					case "P7BBLOB":
						SetSslServerCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetSslServerCertStoreType(13);
						break;
					case "PPKFILE":
						SetSslServerCertStoreType(14);
						break;
					case "PPKBLOB":
						SetSslServerCertStoreType(15);
						break;
					case "XMLFILE":
						SetSslServerCertStoreType(16);
						break;
					case "XMLBLOB":
						SetSslServerCertStoreType(17);
						break;
					case "JWKFILE":
						SetSslServerCertStoreType(18);
						break;
					case "JWKBLOB":
						SetSslServerCertStoreType(19);
						break;
					case "SECURITY_KEY":
						SetSslServerCertStoreType(20);
						break;
					case "BCFKSFILE":
						SetSslServerCertStoreType(21);
						break;
					case "BCFKSBLOB":
						SetSslServerCertStoreType(22);
						break;
					case "AUTO":
						SetSslServerCertStoreType(99);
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

		public string GetSslServerCertSubjectName()
		{
			return sender.GetSslServerCertificate().GetSubjectNameText();
		}

		public void SetSslServerCertKeyAlias(string value)
		{
			try
			{
				sender.GetSslServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertSubjectAltNames()
		{
			return sender.GetSslServerCertificate().GetSubjectAltNames();
		}

		public string GetSslServerCertSubjectKeyHash()
		{
			return sender.GetSslServerCertificate().GetSubjectKeyHash();
		}

		public string GetSslServerCertSubjectText()
		{
			return sender.GetSslServerCertificate().GetSubjectText();
		}

		public string GetSslServerCertIssuerHash()
		{
			return sender.GetSslServerCertificate().GetIssuerHash();
		}

		public string GetSslServerCertKeyUsageName()
		{
			return sender.GetSslServerCertificate().GetKeyUsageName();
		}

		public void SetSslServerCertKeyUsageName(string value)
		{
			try
			{
				sender.GetSslServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslServerCertKeyUsageFlags()
		{
			// Returns the raw usage flags of the SSL server certificate.
			return sender.GetSslServerCertificate().GetKeyUsageFlags();
		}

		public void SetSslServerCertKeyUsageFlags(int value)
		{
			try
			{
				sender.GetSslServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertSignatureAlgorithm()
		{
			return sender.GetSslServerCertificate().GetSignatureAlgorithm();
		}

		public string GetProcessInstanceId()
		{
			// Reads GetProcessInstanceId. The setter below writes through SetServerCaKey.
			return sender.GetProcessInstanceId();
		}

		public void SetProcessInstanceId(string value)
		{
			try
			{
				sender.SetServerCaKey(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetContentType()
		{
			// Reads GetContentType2. SetContentType writes through the sender's
			// SetProcessInstanceId.
			return sender.GetContentType2();
		}

		public void SetContentType(string value)
		{
			try
			{
				sender.SetProcessInstanceId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetTimeoutSeconds()
		{
			// The timeout getter and setter share sender member names. The default is 60, written
			// by the constructor.
			return sender.GetTimeoutSeconds();
		}

		public void SetTimeoutSeconds(int value)
		{
			try
			{
				sender.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetDigestValue()
		{
			return sender.GetDigestValue();
		}

		public void SetDigestValue(string value)
		{
			try
			{
				// Writes through SetServiceHeaderCategory.
				sender.SetServiceHeaderCategory(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSchemaLocation()
		{
			return sender.GetSchemaLocation();
		}

		public void SetSchemaLocation(string value)
		{
			try
			{
				// Writes through SetServiceHeaderGroup.
				sender.SetServiceHeaderGroup(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetUrl()
		{
			// Reads GetRequestUrl. SetUrl writes through the sender's SetUrl, whose default is an
			// empty string.
			return sender.GetRequestUrl();
		}

		public void SetUrl(string value)
		{
			try
			{
				sender.SetUrl(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the setting string to the sender and returns its reply unchanged. Only a
		/// PgpException is converted.
		/// </summary>
		public string ApplyConfig(string setting)
		{
			try
			{
				return sender.ApplyConfig(setting);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Delegates to the sender's PrepareSend. The properties set above are held by the sender,
		/// so they need to be in place before this call.
		/// </summary>
		public void PrepareSend()
		{
			try
			{
				sender.PrepareSend();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Delegates to the sender's Reset. What it restores is decided by the sender, not by the
		/// defaults applied in the constructor.
		/// </summary>
		public void Reset()
		{
			try
			{
				sender.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Delegates to the sender's CleanSession, converting a PgpException.
		/// </summary>
		public void CleanSession()
		{
			try
			{
				sender.CleanSession();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the name and value to the sender's CompareOrdinal method and discards its result.
		/// </summary>
		public void SetHeaderValue(string name, string value)
		{
			try
			{
				sender.CompareOrdinal(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The callback relays below are virtual so a subclass can intercept them. Each relay drops
		/// the call silently when no handler is set.
		/// </summary>
		public virtual void WriteMailboxCode(int code, string message)
		{
			if (handler != null)
			{
				// Forwards the code and message to the handler's WriteIntText unchanged.
				handler.WriteIntText(code, message);
			}
		}

		public virtual void WriteMailboxText(int code, string message)
		{
			if (handler != null)
			{
				// Forwards to WriteIndexedText.
				handler.WriteIndexedText(code, message);
			}
		}

		public virtual void WriteMailboxFlag(int code)
		{
			if (handler != null)
			{
				// Forwards only the code to WriteCode.
				handler.WriteCode(code);
			}
		}

		public virtual void WriteMailboxLabel(int code, string message)
		{
			if (handler != null)
			{
				// Forwards to WriteTaggedText.
				handler.WriteTaggedText(code, message);
			}
		}

		public virtual void WriteMailboxPair(string name, string value)
		{
			if (handler != null)
			{
				// Forwards the name and value to WriteNamedText.
				handler.WriteNamedText(name, value);
			}
		}

		public virtual void WriteMailboxFlags(string text, bool[] flags)
		{
			if (handler != null)
			{
				// Passes the flags array itself, not a copy, so the handler can see and change the
				// caller's array.
				handler.WriteFlags(text, flags);
			}
		}

		public virtual void WriteMailboxHeader(string first, string second, string third, string fourth, string fifth, bool flag)
		{
			if (handler != null)
			{
				// Relays all six arguments to WriteRecord in the same order.
				handler.WriteRecord(first, second, third, fourth, fifth, flag);
			}
		}

		public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (handler != null)
			{
				// Passes the data and flags arrays by reference to WriteBlob, with no copy made
				// here.
				handler.WriteBlob(data, first, second, third, flags);
			}
		}

		public virtual void ForwardMessage(string message)
		{
			if (handler != null)
			{
				// Forwards the message to WriteLabel.
				handler.WriteLabel(message);
			}
		}

		public virtual void WriteMailboxCount(int count)
		{
			if (handler != null)
			{
				// Forwards the count to WriteCount.
				handler.WriteCount(count);
			}
		}

		public virtual void WriteMailboxBuffer(int code, long position, int length, byte[] data)
		{
			if (handler != null)
			{
				// Forwards the code, position, length and buffer to WriteChunk. This method checks
				// none of their ranges.
				handler.WriteChunk(code, position, length, data);
			}
		}

		/// <summary>
		/// Three consecutive numbers 0, 1 and 2 for callers that prefer names over literals when
		/// passing ints to the setters.
		/// </summary>
		public const int FirstOption = 0;

		public const int SecondOption = 1;

		public const int ThirdOption = 2;

		/// <summary>
		/// Two-value constant pair, 0 and 1.
		/// </summary>
		public const int FirstMode = 0;

		public const int SecondMode = 1;

		/// <summary>
		/// Two-value constant pair, 0 and 1.
		/// </summary>
		public const int FirstFormat = 0;

		public const int SecondFormat = 1;

		/// <summary>
		/// Two-value constant pair, 0 and 1.
		/// </summary>
		public const int FirstLevel = 0;

		public const int SecondLevel = 1;

		/// <summary>
		/// Set in the constructor and nulled by Dispose. Every member except the constructors,
		/// Dispose, SetHandler and the relays dereferences it.
		/// </summary>
		private RnifHttpSender sender;

		/// <summary>
		/// Optional callback target. Null is allowed and simply disables the relays.
		/// </summary>
		private IRowSender2 handler;
	}
}
