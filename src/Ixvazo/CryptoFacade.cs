/*
 * Wraps one XmlSignatureProcessor behind a flat get/set API and relays the processor-facing
 * IRangeWriter callbacks to an optional ISignalSender listener. Setters call into the processor
 * itself, into the object its GetOutputText returns (Payload and KeyStore members), into the
 * object its GetSignatureNode returns (Secret members), or into SignatureReference items in its
 * GetConfiguration collection, and turn PgpException into CryptoException. Switch tables map
 * integer mode and store-type codes to and from upper-case names. Every member except Dispose,
 * SetListener and the WriteRange callbacks dereferences processor, so none of the others may be
 * called after Dispose.
 */
namespace Ixvazo
{
	#region using ...

	using System;
	using System.IO;

	#endregion

	internal class CryptoFacade : IRangeWriter, IDisposable
	{
		/// <summary>
		/// Mode codes read by GetMode and accepted by SetMode. GetModeName and SetModeName repeat
		/// the numbers 0 to 5 as literals instead of using these constants, so any change here must
		/// be made in both switches as well.
		/// </summary>
		public const int C14NMode = 0;
		public const int C14NCommentsMode = 1;
		public const int C14N11Mode = 2;
		public const int C14N11CommentsMode = 3;
		public const int ExcC14NMode = 4;
		public const int ExcC14NCommentsMode = 5;

		/// <summary>
		/// Created in the constructor and set to null by Dispose. It also stays null if the
		/// processor's own constructor threw the PgpException that the facade constructor swallows.
		/// </summary>
		private XmlSignatureProcessor processor;
		/// <summary>
		/// Optional target for the WriteRange callbacks. It may be null, and it is read on each
		/// callback, so SetListener takes effect for the next event.
		/// </summary>
		private ISignalSender listener;

		#region Methods ...

		public CryptoFacade() : this(null)
		{ }

		public CryptoFacade(ISignalSender listener) : this(listener, null)
		{ }

		/// <summary>
		/// A null owner is replaced by this facade, so the processor always receives a non-null
		/// owner. The facade itself, as an IRangeWriter, is always the first argument.
		/// </summary>
		public CryptoFacade(ISignalSender listener, Object owner)
		{
			this.listener = listener;

			// A PgpException here is swallowed. If the processor constructor threw, processor
			// stays null. If only SetOverwrite threw, the instance is kept with whatever overwrite
			// state it had.
			try
			{
				processor = new XmlSignatureProcessor(this, owner == null ? this : owner);
				// Overwrite starts off. SetCipherFlag later calls the same setter with the
				// caller's value.
				processor.SetOverwrite(false);
			}
			catch (PgpException)
			{ }
		}

		/// <summary>
		/// A second call finds processor null and does nothing. Afterwards, any member that uses
		/// processor throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (processor != null)
			{
				processor.Dispose();
				processor = null;
			}
		}

		public void SetListener(ISignalSender listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Not wrapped: anything the processor throws reaches the caller unchanged. The same holds
		/// for every plain getter in this class.
		/// </summary>
		public int GetMode()
		{
			return processor.GetLevel();
		}

		/// <summary>
		/// Maps the numeric mode back to its name. A value outside 0 to 5 raises PgpException
		/// inside the try, and the catch wraps it. For example, mode 6 reaches the caller as a
		/// CryptoException around "The Enum value '6' is invalid.".
		/// </summary>
		public String GetModeName()
		{
			try
			{
				int mode = GetMode();
				switch (mode)
				{
					case 0:
						return "C14N";
					case 1:
						return "C14NCOMMENTS";
					case 2:
						return "C14N11";
					case 3:
						return "C14N11COMMENTS";
					case 4:
						return "EXC_C14N";
					case 5:
						return "EXC_C14NCOMMENTS";
					default:
						throw new PgpException("The Enum value '" + mode + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The code is passed on without a range check here. Any rejection comes from the processor
		/// as PgpException and is wrapped.
		/// </summary>
		public void SetMode(int value)
		{
			try
			{
				processor.SetAlgorithmCode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetModeName(String value)
		{
			try
			{
				// Null is rejected before ToUpper would dereference it, and it surfaces as
				// CryptoException like any unknown name.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// ToUpper makes matching case-insensitive under the current culture. For example,
				// "exc_c14n" becomes "EXC_C14N" and sets mode 4, while "c14n11comments" sets mode
				// 3.
				switch (value.ToUpper())
				{
					case "C14N":
						SetMode(0);
						break;
					case "C14NCOMMENTS":
						SetMode(1);
						break;
					case "C14N11":
						SetMode(2);
						break;
					case "C14N11COMMENTS":
						SetMode(3);
						break;
					case "EXC_C14N":
						SetMode(4);
						break;
					case "EXC_C14NCOMMENTS":
						SetMode(5);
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
		/// Input slot, set through SetInsertionNode. ClearInput stores null, SetEmptyInput stores a
		/// parameterless CertificateManager2, and the other Set*Input methods store one built from
		/// their arguments.
		/// </summary>
		public void ClearInput()
		{
			try
			{
				processor.SetInsertionNode(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// This differs from ClearInput: the slot holds an object built with default arguments
		/// rather than null.
		/// </summary>
		public void SetEmptyInput()
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The string goes unchanged to the single-string CertificateManager2 overload.
		/// </summary>
		public void SetTextInput(String format)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(format));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The array is cloned, so changing the caller's buffer afterwards cannot alter what was
		/// handed over. A null array passes through as null.
		/// </summary>
		public void SetBytesInput(byte[] value)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(value == null ? null : (byte[]) value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The three strings follow the format code in the order received, choosing the
		/// four-argument string overload of CertificateManager2.
		/// </summary>
		public void SetPartsInput(int format, String value, String keyPath, String valueName)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(format, value, keyPath, valueName));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as SetPartsInput with a trailing subType, which selects the five-argument overload.
		/// </summary>
		public void SetFullPartsInput(int format, String value, String keyPath, String valueName, String subType)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(format, value, keyPath, valueName, subType));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The byte array comes last, after keyPath and valueName. That selects a different
		/// CertificateManager2 overload from SetBytesFirstPartsInput, where it is the second
		/// argument, so keep the argument order as written.
		/// </summary>
		public void SetBytesPartsInput(int format, String keyPath, String valueName, byte[] value)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(format, keyPath, valueName,
						value == null ? null : (byte[]) value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetBytesFirstPartsInput(int format, byte[] value, String keyPath, String valueName)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(format,
						value == null ? null : (byte[]) value.Clone(), keyPath,
						valueName));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Like SetBytesFirstPartsInput plus subType. The array is cloned when non-null.
		/// </summary>
		public void SetBytesFullPartsInput(int format, byte[] value, String keyPath, String valueName,
				String subType)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(format,
						value == null ? null : (byte[]) value.Clone(), keyPath,
						valueName, subType));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both arrays are cloned separately, and either may be null without affecting the other.
		/// </summary>
		public void SetBytesDualInput(int format, byte[] value, String keyPath, byte[] subKey)
		{
			try
			{
				processor.SetInsertionNode(new CertificateManager2(format, value == null ? null : (byte[]) value
						.Clone(), keyPath, subKey == null ? null : (byte[]) subKey
						.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Payload getters and setters act on whatever GetOutputText returns at the moment of the
		/// call. They fetch it afresh each time rather than holding a reference.
		/// </summary>
		public String GetOutputText()
		{
			return processor.GetOutputText().GetNotAfter();
		}

		public byte[] GetOutputBytes()
		{
			return processor.GetOutputText().GetPublicBytes();
		}

		public void SetPayload(byte[] value)
		{
			try
			{
				processor.GetOutputText().SetKeyData(value == null ? null : (byte[]) value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Unlike SetPayload there is no Clone here. The data handed on is whatever
		/// StringHelper.CopyRange returns for value, off and len, and any bounds checking of off
		/// and len is left to that helper.
		/// </summary>
		public void SetPayloadSegment(byte[] value, int off, int len)
		{
			try
			{
				processor.GetOutputText().SetKeyData(StringHelper.CopyRange(value, off, len));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.ToBytes, not with the processor's encoding setting that
		/// SetKeyStoreDataFromText uses.
		/// </summary>
		public void SetPayloadText(String value)
		{
			try
			{
				processor.GetOutputText().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetPayloadEncoded()
		{
			return processor.GetOutputText().GetNotBefore();
		}

		public String GetPayloadString()
		{
			return processor.GetOutputText().GetExtKeyUsage();
		}

		/// <summary>
		/// Writes the value that GetPayloadString reads back.
		/// </summary>
		public void SetPayloadName(String value)
		{
			try
			{
				processor.GetOutputText().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetPayloadNameValue()
		{
			return processor.GetOutputText().GetMd5Fingerprint();
		}

		public String GetPayloadLabel()
		{
			return processor.GetOutputText().GetCommonName();
		}

		public String GetPayloadTag()
		{
			return processor.GetOutputText().GetPrivateKeyExport();
		}

		public bool GetPayloadFlag()
		{
			return processor.GetOutputText().HasPrivateKey();
		}

		public String GetPayloadAlias()
		{
			return processor.GetOutputText().GetPrivateKeyInfo();
		}

		public String GetPayloadVersion()
		{
			return processor.GetOutputText().GetPrivateKeyExportXml();
		}

		public String GetPayloadPrefix()
		{
			return processor.GetOutputText().GetKeyAlgorithmName();
		}

		/// <summary>
		/// The value goes to SetStorePasswordIfOpen, not to SetStorePassword as
		/// SetPayloadIdentifier does.
		/// </summary>
		public void SetPayloadValue(String value)
		{
			try
			{
				processor.GetOutputText().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPayloadCount()
		{
			return processor.GetOutputText().GetVersion();
		}

		public String GetPayloadSubject()
		{
			return processor.GetOutputText().GetSerialNumber();
		}

		public String GetPayloadIssuer()
		{
			return processor.GetOutputText().GetSignature();
		}

		public byte[] GetPayloadBytes()
		{
			return processor.GetOutputText().GetCertData();
		}

		/// <summary>
		/// Writes the data GetPayloadBytes reads back. It is cloned like SetPayload.
		/// </summary>
		public void SetPayloadBuffer(byte[] value)
		{
			try
			{
				processor.GetOutputText().SetCertData(value == null ? null : (byte[]) value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Range form of SetPayloadBuffer. It copies through StringHelper.CopyRange rather than
		/// Clone.
		/// </summary>
		public void SetPayloadRange(byte[] value, int off, int len)
		{
			try
			{
				processor.GetOutputText().SetCertData(StringHelper.CopyRange(value, off, len));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPayloadEncodedText(String value)
		{
			try
			{
				processor.GetOutputText().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetPayloadDescription()
		{
			return processor.GetOutputText().GetStorePassword();
		}

		/// <summary>
		/// Stores the value GetPayloadDescription reads back.
		/// </summary>
		public void SetPayloadIdentifier(String value)
		{
			try
			{
				processor.GetOutputText().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetKeyStoreType()
		{
			return processor.GetOutputText().GetStoreType();
		}

		/// <summary>
		/// Store-type codes 0 to 22 have names, and 99 is AUTO. Codes 23 to 98, negative codes and
		/// codes above 99 fall to the default and surface as CryptoException. The same table
		/// appears in SetKeyStoreTypeName, GetSecretTypeName and SetSecretTypeName, so all four
		/// must change together.
		/// </summary>
		public String GetKeyStoreTypeName()
		{
			try
			{
				int type = GetKeyStoreType();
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
					default:
						throw new PgpException("The Enum value '" + type + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// No range check here. Unless the output object rejects it, a code outside the name table
		/// will make GetKeyStoreTypeName throw later.
		/// </summary>
		public void SetKeyStoreType(int value)
		{
			try
			{
				processor.GetOutputText().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyStoreTypeName(String value)
		{
			try
			{
				// Null is reported as CryptoException before ToUpper runs.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Case-insensitive through ToUpper: "pfxblob" maps to 3 and "Auto" maps to 99.
				switch (value.ToUpper())
				{
					case "USER":
						SetKeyStoreType(0);
						break;
					case "MACHINE":
						SetKeyStoreType(1);
						break;
					case "PFXFILE":
						SetKeyStoreType(2);
						break;
					case "PFXBLOB":
						SetKeyStoreType(3);
						break;
					case "JKSFILE":
						SetKeyStoreType(4);
						break;
					case "JKSBLOB":
						SetKeyStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetKeyStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetKeyStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetKeyStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetKeyStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetKeyStoreType(10);
						break;
					case "P7BFILE":
						SetKeyStoreType(11);
						break;
					case "P7BBLOB":
						SetKeyStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetKeyStoreType(13);
						break;
					case "PPKFILE":
						SetKeyStoreType(14);
						break;
					case "PPKBLOB":
						SetKeyStoreType(15);
						break;
					case "XMLFILE":
						SetKeyStoreType(16);
						break;
					case "XMLBLOB":
						SetKeyStoreType(17);
						break;
					case "JWKFILE":
						SetKeyStoreType(18);
						break;
					case "JWKBLOB":
						SetKeyStoreType(19);
						break;
					case "SECURITY_KEY":
						SetKeyStoreType(20);
						break;
					case "BCFKSFILE":
						SetKeyStoreType(21);
						break;
					case "BCFKSBLOB":
						SetKeyStoreType(22);
						break;
					case "AUTO":
						SetKeyStoreType(99);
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

		public String GetKeyStorePath()
		{
			return processor.GetOutputText().GetSubjectNameText();
		}

		public void SetKeyStorePath(String value)
		{
			try
			{
				processor.GetOutputText().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetKeyStoreAlias()
		{
			return processor.GetOutputText().GetSubjectAltNames();
		}

		public String GetKeyStoreFileName()
		{
			return processor.GetOutputText().GetSubjectKeyHash();
		}

		public String GetKeyStoreFingerprint()
		{
			return processor.GetOutputText().GetSubjectText();
		}

		public String GetKeyStoreFormat()
		{
			return processor.GetOutputText().GetIssuerHash();
		}

		public String GetKeyStoreFlags()
		{
			return processor.GetOutputText().GetKeyUsageName();
		}

		/// <summary>
		/// Stores the text that GetKeyStoreFlags reads back through GetKeyUsageName.
		/// </summary>
		public void SetKeyStorePassword(String value)
		{
			try
			{
				processor.GetOutputText().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetKeyStoreIterations()
		{
			return processor.GetOutputText().GetKeyUsageFlags();
		}

		/// <summary>
		/// Pairs with GetKeyStoreIterations; both go through the output object's key-usage flags.
		/// </summary>
		public void SetKeyStoreIterations(int value)
		{
			try
			{
				processor.GetOutputText().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetKeyStoreSalt()
		{
			return processor.GetOutputText().GetSignatureAlgorithm();
		}

		public byte[] GetKeyStoreData()
		{
			return processor.IsPlatformSecurityEnabled();
		}

		/// <summary>
		/// The caller's array goes to the processor as is, without the copy the other byte setters
		/// make. Later changes to it are therefore visible unless the processor copies it.
		/// </summary>
		public void SetKeyStoreData(byte[] value)
		{
			try
			{
				processor.SetEncodedBytes(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyStoreDataRange(byte[] value, int off, int len)
		{
			try
			{
				processor.SetEncodedBytes(StringHelper.CopyRange(value, off, len));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The string is encoded with the encoding named by the processor's GetEncodingName. The
		/// same text can therefore give different bytes if that setting changes between calls.
		/// </summary>
		public void SetKeyStoreDataFromText(String value)
		{
			try
			{
				processor.SetEncodedBytes(TextEncoder.GetBytes(value, processor.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The call goes through an XmlOutputWriter view of processor, so XmlOutputWriter's member
		/// is the one bound. If processor is not one at run time, the cast throws
		/// InvalidCastException, which is not wrapped. The other XmlOutputWriter casts below behave
		/// the same way.
		/// </summary>
		public String GetCipherName()
		{
			return ((XmlOutputWriter) processor).GetContext();
		}

		public void SetCipherName(String value)
		{
			try
			{
				processor.DigestNameToIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetCipherMode()
		{
			return ((XmlOutputWriter) processor).GetPosition2();
		}

		public void SetCipherMode(String value)
		{
			try
			{
				processor.SetBufferedOutput(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetCipherPadding()
		{
			return ((XmlOutputWriter) processor).GetSyncLock();
		}

		/// <summary>
		/// Any value ApplyConfig returns is discarded here.
		/// </summary>
		public void SetCipherPadding(String value)
		{
			try
			{
				((XmlOutputWriter) processor).ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetCipherKey()
		{
			return ((XmlOutputWriter) processor).GetOutputText();
		}

		public void SetCipherKey(String value)
		{
			try
			{
				((XmlOutputWriter) processor).SetOutputText(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool GetCipherFlag()
		{
			return ((XmlOutputWriter) processor).GetConfiguration();
		}

		/// <summary>
		/// The same setter the constructor called with false.
		/// </summary>
		public void SetCipherFlag(bool value)
		{
			try
			{
				processor.SetOverwrite(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Entries live in the processor's GetConfiguration collection. pos is not checked here, so
		/// an out-of-range index is handled only by the collection, and the exception it throws is
		/// not wrapped.
		/// </summary>
		public void RemoveEntryAt(int pos)
		{
			processor.GetConfiguration().RemoveAt(pos);
		}

		public void ClearEntries()
		{
			processor.GetConfiguration().Clear();
		}

		/// <summary>
		/// Appends a SignatureReference built with its parameterless constructor. Its fields can be
		/// filled afterwards through the SetEntry* methods by index.
		/// </summary>
		public void AddEmptyEntry()
		{
			processor.GetConfiguration().Add(new SignatureReference());
		}

		/// <summary>
		/// The five strings go to the SignatureReference constructor in this order.
		/// </summary>
		public void AddEntry(String name, String nameType, String namePrefix, String uri, String appendPrefixType)
		{
			processor.GetConfiguration().Add(new SignatureReference(name, nameType, namePrefix, uri, appendPrefixType));
		}

		public int GetEntryCount()
		{
			return processor.GetConfiguration().Count;
		}

		/// <summary>
		/// Each indexed accessor casts the item to SignatureReference, so an item of another type
		/// causes InvalidCastException.
		/// </summary>
		public String GetEntryName(int pos)
		{
			return ((SignatureReference) processor.GetConfiguration()[pos]).GetDigestMethod();
		}

		/// <summary>
		/// Writes the digest method, which GetEntryName reads. GetEntryLabel reads the digest value
		/// instead.
		/// </summary>
		public void SetEntryLabel(int pos, String name)
		{
			try
			{
				((SignatureReference) processor.GetConfiguration()[pos]).SetDigestMethod(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetEntryLabel(int pos)
		{
			return ((SignatureReference) processor.GetConfiguration()[pos]).GetDigestValue();
		}

		public String GetEntryValue(int pos)
		{
			return ((SignatureReference) processor.GetConfiguration()[pos]).GetCanonicalMethod();
		}

		/// <summary>
		/// Writes the canonical method that GetEntryValue reads back.
		/// </summary>
		public void SetEntryValue(int pos, String nameType)
		{
			try
			{
				((SignatureReference) processor.GetConfiguration()[pos]).SetCanonicalMethod(nameType);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetEntryKind(int pos)
		{
			return ((SignatureReference) processor.GetConfiguration()[pos]).GetReferenceType();
		}

		/// <summary>
		/// Writes the reference type that GetEntryKind reads back.
		/// </summary>
		public void SetEntryKind(int pos, String namePrefix)
		{
			try
			{
				((SignatureReference) processor.GetConfiguration()[pos]).SetReferenceType(namePrefix);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetEntryData(int pos)
		{
			return ((SignatureReference) processor.GetConfiguration()[pos]).GetUri();
		}

		/// <summary>
		/// Writes the URI that GetEntryData reads back.
		/// </summary>
		public void SetEntryData(int pos, String uri)
		{
			try
			{
				((SignatureReference) processor.GetConfiguration()[pos]).SetUri(uri);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetStoreSecret()
		{
			return processor.IsLegacyPlatformSecurity();
		}

		public void SetStoreSecret(String value)
		{
			try
			{
				processor.SetXPath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Secret slot, set through SetSignatureNode. ResetSecret stores null, and the other
		/// methods down to SetSecretDual build a CertificateManager2 exactly as the matching
		/// input-slot methods do.
		/// </summary>
		public void ResetSecret()
		{
			try
			{
				processor.SetSignatureNode(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEmptySecret()
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetTextSecret(String format)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(format));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the array as SetBytesInput does, so the caller's buffer stays separate.
		/// </summary>
		public void SetBytesSecret(byte[] value)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(value == null ? null : (byte[]) value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretParts(int format, String value, String keyPath, String valueName)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(format, value, keyPath, valueName));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretFullParts(int format, String value, String keyPath, String valueName, String subType)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(format, value, keyPath, valueName, subType));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The byte array comes last here, matching SetBytesPartsInput's overload choice.
		/// </summary>
		public void SetSecretBytesParts(int format, String keyPath, String valueName, byte[] value)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(format, keyPath, valueName,
						value == null ? null : (byte[]) value.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretBytesFirst(int format, byte[] value, String keyPath, String valueName)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(format,
						value == null ? null : (byte[]) value.Clone(), keyPath,
						valueName));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretBytesFull(int format, byte[] value, String keyPath, String valueName,
				String subType)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(format,
						value == null ? null : (byte[]) value.Clone(), keyPath,
						valueName, subType));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both arrays are cloned separately, and either may be null.
		/// </summary>
		public void SetSecretDual(int format, byte[] value, String keyPath, byte[] subKey)
		{
			try
			{
				processor.SetSignatureNode(new CertificateManager2(format, value == null ? null : (byte[]) value
						.Clone(), keyPath, subKey == null ? null : (byte[]) subKey.Clone()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Secret getters and setters mirror the Payload members one for one, but act on
		/// GetSignatureNode instead of GetOutputText. A change to one group usually needs the same
		/// change in the other.
		/// </summary>
		public String GetSecretText()
		{
			return processor.GetSignatureNode().GetNotAfter();
		}

		public byte[] GetSecretBytes()
		{
			return processor.GetSignatureNode().GetPublicBytes();
		}

		public void SetSecretPayloadBytes(byte[] value)
		{
			try
			{
				processor.GetSignatureNode().SetKeyData(value == null ? null : (byte[]) value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// As in SetPayloadSegment, the range goes through StringHelper.CopyRange instead of Clone.
		/// </summary>
		public void SetSecretRange(byte[] value, int off, int len)
		{
			try
			{
				processor.GetSignatureNode().SetKeyData(StringHelper.CopyRange(value, off, len));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretEncodedText(String value)
		{
			try
			{
				processor.GetSignatureNode().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetSecretEncoded()
		{
			return processor.GetSignatureNode().GetNotBefore();
		}

		public String GetSecretString()
		{
			return processor.GetSignatureNode().GetExtKeyUsage();
		}

		/// <summary>
		/// Writes the value that GetSecretString reads back.
		/// </summary>
		public void SetSecretName(String value)
		{
			try
			{
				processor.GetSignatureNode().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetSecretNameValue()
		{
			return processor.GetSignatureNode().GetMd5Fingerprint();
		}

		public String GetSecretLabel()
		{
			return processor.GetSignatureNode().GetCommonName();
		}

		public String GetSecretTag()
		{
			return processor.GetSignatureNode().GetPrivateKeyExport();
		}

		public bool GetSecretFlag()
		{
			return processor.GetSignatureNode().HasPrivateKey();
		}

		public String GetSecretAlias()
		{
			return processor.GetSignatureNode().GetPrivateKeyInfo();
		}

		public String GetSecretVersion()
		{
			return processor.GetSignatureNode().GetPrivateKeyExportXml();
		}

		public String GetSecretPrefix()
		{
			return processor.GetSignatureNode().GetKeyAlgorithmName();
		}

		public void SetSecretValue(String value)
		{
			try
			{
				processor.GetSignatureNode().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSecretCount()
		{
			return processor.GetSignatureNode().GetVersion();
		}

		public String GetSecretSubject()
		{
			return processor.GetSignatureNode().GetSerialNumber();
		}

		public String GetSecretIssuer()
		{
			return processor.GetSignatureNode().GetSignature();
		}

		public byte[] GetSecretRaw()
		{
			return processor.GetSignatureNode().GetCertData();
		}

		/// <summary>
		/// Cloned like SetSecretPayloadBytes; GetSecretRaw reads it back.
		/// </summary>
		public void SetSecretRaw(byte[] value)
		{
			try
			{
				processor.GetSignatureNode().SetCertData(value == null ? null : (byte[]) value.Clone());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretRawRange(byte[] value, int off, int len)
		{
			try
			{
				processor.GetSignatureNode().SetCertData(StringHelper.CopyRange(value, off, len));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretRawText(String value)
		{
			try
			{
				processor.GetSignatureNode().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetSecretDescription()
		{
			return processor.GetSignatureNode().GetStorePassword();
		}

		/// <summary>
		/// Stores the value GetSecretDescription reads back.
		/// </summary>
		public void SetSecretIdentifier(String value)
		{
			try
			{
				processor.GetSignatureNode().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSecretType()
		{
			return processor.GetSignatureNode().GetStoreType();
		}

		/// <summary>
		/// Same code table as GetKeyStoreTypeName, applied to the signature node's store type.
		/// </summary>
		public String GetSecretTypeName()
		{
			try
			{
				int type = this.GetSecretType();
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
					default:
						throw new PgpException("The Enum value '" + type + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passed on unchecked, like SetKeyStoreType.
		/// </summary>
		public void SetSecretType(int value)
		{
			try
			{
				processor.GetSignatureNode().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSecretTypeName(String value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Same name table as SetKeyStoreTypeName, with case ignored through ToUpper. For
				// example, "jwkfile" sets 18.
				switch (value.ToUpper())
				{
					case "USER":
						SetSecretType(0);
						break;
					case "MACHINE":
						SetSecretType(1);
						break;
					case "PFXFILE":
						SetSecretType(2);
						break;
					case "PFXBLOB":
						SetSecretType(3);
						break;
					case "JKSFILE":
						SetSecretType(4);
						break;
					case "JKSBLOB":
						SetSecretType(5);
						break;
					case "PEMKEY_FILE":
						SetSecretType(6);
						break;
					case "PEMKEY_BLOB":
						SetSecretType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetSecretType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetSecretType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetSecretType(10);
						break;
					case "P7BFILE":
						SetSecretType(11);
						break;
					case "P7BBLOB":
						SetSecretType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetSecretType(13);
						break;
					case "PPKFILE":
						SetSecretType(14);
						break;
					case "PPKBLOB":
						SetSecretType(15);
						break;
					case "XMLFILE":
						SetSecretType(16);
						break;
					case "XMLBLOB":
						SetSecretType(17);
						break;
					case "JWKFILE":
						SetSecretType(18);
						break;
					case "JWKBLOB":
						SetSecretType(19);
						break;
					case "SECURITY_KEY":
						SetSecretType(20);
						break;
					case "BCFKSFILE":
						SetSecretType(21);
						break;
					case "BCFKSBLOB":
						SetSecretType(22);
						break;
					case "AUTO":
						SetSecretType(99);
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

		public String GetSecretPath()
		{
			return processor.GetSignatureNode().GetSubjectNameText();
		}

		public void SetSecretPath(String value)
		{
			try
			{
				processor.GetSignatureNode().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetSecretProvider()
		{
			return processor.GetSignatureNode().GetSubjectAltNames();
		}

		public String GetSecretFileName()
		{
			return processor.GetSignatureNode().GetSubjectKeyHash();
		}

		public String GetSecretFingerprint()
		{
			return processor.GetSignatureNode().GetSubjectText();
		}

		public String GetSecretFormat()
		{
			return processor.GetSignatureNode().GetIssuerHash();
		}

		public String GetSecretFlags()
		{
			return processor.GetSignatureNode().GetKeyUsageName();
		}

		/// <summary>
		/// Stores the text GetSecretFlags reads back.
		/// </summary>
		public void SetSecretPassword(String value)
		{
			try
			{
				processor.GetSignatureNode().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSecretIterations()
		{
			return processor.GetSignatureNode().GetKeyUsageFlags();
		}

		/// <summary>
		/// Pairs with GetSecretIterations through the signature node's key-usage flags.
		/// </summary>
		public void SetSecretIterations(int value)
		{
			try
			{
				processor.GetSignatureNode().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public String GetSecretSalt()
		{
			return processor.GetSignatureNode().GetSignatureAlgorithm();
		}

		public String GetRawKeyName()
		{
			return processor.IsWindowsPlatform();
		}

		public void SetRawKeyName(String value)
		{
			try
			{
				processor.SetSignatureMethod(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The cast routes the call to SecurityProvider's ApplyConfig, whose string result is
		/// returned.
		/// </summary>
		public String ResolveName(String name)
		{
			try
			{
				return ((SecurityProvider) processor).ApplyConfig(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The cast to TransformProcessor binds that type's IsReady, which need not be the member
		/// FlushOperation reaches through processor directly. Any result is discarded.
		/// </summary>
		public void FinalizeSecret()
		{
			try
			{
				((TransformProcessor) processor).IsReady();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void CompleteOperation()
		{
			try
			{
				processor.CloseTagNode();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Only a ByteStream2 is accepted: any other Stream makes the cast throw
		/// InvalidCastException, which is not wrapped, while null passes the cast unchanged.
		/// </summary>
		public void SetInputStream(Stream input)
		{
			try
			{
				processor.SetInputStream((ByteStream2) input);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The parameter is named input but sets the output stream. It has the same ByteStream2
		/// requirement as SetInputStream.
		/// </summary>
		public void SetOutputStream(Stream input)
		{
			try
			{
				processor.SetOutputStream((ByteStream2) input);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void FlushOperation()
		{
			try
			{
				processor.IsReady();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void CloseOperation()
		{
			try
			{
				processor.Verify();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// IRangeWriter callbacks: each forwards to listener when one is set and otherwise drops
		/// the event. They are virtual, so a subclass can handle events without a listener.
		/// </summary>
		public virtual void WriteRangeCode(int code, String text)
		{

			if (listener != null)
			{
				listener.OnIndexedValue(code, text);
			}
		}

		public virtual void WriteRangeFlags(long position, int offset, int length, bool[] flags)
		{

			if (listener != null)
			{
				listener.OnBlockReceived(position, offset, length, flags);
			}
		}

		public virtual void WriteRangeFlag(String text, bool flag)
		{

			if (listener != null)
			{
				listener.OnFlagChanged(text, flag);
			}
		}

		public virtual void WriteRangeName(String name)
		{

			if (listener != null)
			{
				listener.OnTextReceived(name);
			}
		}

		#endregion
	}
}
