/*
 * Exposes an S/MIME message object through a flat set of get/set and action methods, and relays
 * the message's callbacks to an optional listener. All state lives in the single SmimeMessage the
 * constructor creates and configures with defaults. Each method reads or changes that object's
 * settings, its input and result header lists, or one of its certificate holders: the signing
 * identity, the encryption certificate list, the verified signer and the verified certificate
 * list, all CertificateManager2 objects. Most setters and every action method turn a PgpException
 * into a CryptoException; plain getters and list operations let exceptions pass unchanged. The
 * message gets this object as its callback writer, so events raised during an operation reach the
 * listener through the three Write methods at the end.
 */
using System;
using System.IO;

namespace Ixvazo
{

	/// <summary>
	/// Implements IBlockWriter only to forward the message's callbacks, and IDisposable to release
	/// the wrapped message; every other member delegates to that message.
	/// </summary>
	internal class SmimeComponent : IBlockWriter, IDisposable
	{

		/// <summary>
		/// Owns all settings, inputs, certificates and results; created once in the constructor and
		/// set to null by Dispose, after which any delegating call dereferences null and throws
		/// NullReferenceException.
		/// </summary>
		private SmimeMessage message;
		/// <summary>
		/// Optional receiver for forwarded callbacks; null is allowed at any time, and the Write
		/// methods then drop the event.
		/// </summary>
		private IHeaderWriter2 listener;

		/// <summary>
		/// Chains through the one-argument constructor to the full one, so the listener ends up
		/// null and the owner defaults to this object.
		/// </summary>
		public SmimeComponent() : this(null)
		{ }

		public SmimeComponent(IHeaderWriter2 listener) : this(listener, null)
		{ }

		/// <summary>
		/// The owner, when given, is passed to the message in place of this object; the listener
		/// can also be replaced later through SetListener.
		/// </summary>
		public SmimeComponent(IHeaderWriter2 listener, object owner)
		{
			this.listener = listener;
			// A PgpException from creating the message or from any default step is caught and not
			// rethrown, so construction completes. The defaults after the failing step are then
			// not applied, and if the SmimeMessage constructor itself threw, message stays null.
			try
			{
				// This object goes in as the first argument so the message can call back into
				// WriteTokenCode and the other Write methods; a null owner falls back to this
				// object as well.
				message = new SmimeMessage(this, (owner == null) ? this : owner);
				// Goes through the same BoolToBit call that SetSyncLock uses, so the initial sync
				// lock value read by GetSyncLock starts as true.
				message.BoolToBit(true);
				// Goes through the same ParseLong call that SetEncryptionAlgorithm uses, so the
				// encryption algorithm starts as "3DES" until changed.
				message.ParseLong("3DES");
				// Certificate chains are used by default; SetUseCertChain changes this.
				message.SetUseCertChain(true);
				message.SetIncludeOriginator(false);
				message.SetIncludeHeaders(false);
				// Input path, input bytes, input header text and output path all start empty, so
				// nothing is read or written until the caller supplies a source and target.
				message.SetInputFilePath("");
				message.SetInputBytes(new byte[] {});
				message.SetInputHeaderText("");
				message.SetOutputFilePath("");
				// An existing output file may be replaced by default; SetOverwriteAllowed(false)
				// turns this off.
				message.SetOverwriteAllowed(true);
				// The digest defaults to "SHA256", and both padding choices below start switched
				// off.
				message.SetDigestAlgorithmName("SHA256");
				message.SetUseOaep(false);
				message.SetUsePss(false);
			}
			catch (PgpException)
			{ }
		}

		/// <summary>
		/// Disposes the message at most once: the null check plus the reset below make a repeated
		/// Dispose do nothing.
		/// </summary>
		public void Dispose()
		{
			if (message != null)
			{
				message.Dispose();
				// Dropping the reference means calls made after Dispose fail with
				// NullReferenceException and cannot reach a disposed message.
				message = null;
			}
		}

		/// <summary>
		/// Replaces the callback target without touching the message. Events raised after this call
		/// go to the new listener, and passing null silences them.
		/// </summary>
		public void SetListener(IHeaderWriter2 listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Passes null to the message as the signing identity, so any certificate configured
		/// earlier no longer applies. Whether the GetSigningCert accessors can still be used
		/// afterwards depends on what GetSigningIdentity then returns.
		/// </summary>
		public void ClearSigningCertificate()
		{
			try
			{
				message.SetSigningIdentity(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a new CertificateManager2 built with no arguments. Its fields can then be
		/// filled one by one through the SetSigningCert setters below.
		/// </summary>
		public void SetSigningCertificate()
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds the identity from an encoded string. A PgpException raised while parsing surfaces
		/// to the caller as CryptoException.
		/// </summary>
		public void SetSigningCertificate(string encoded)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2(encoded));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the caller's array before building the identity, so later changes to that array
		/// cannot alter the certificate; a null array is passed through as null.
		/// </summary>
		public void SetSigningCertificate(byte[] encoded)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2((encoded != null) ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds the identity from a store: storeType selects the kind of store (the numbers
		/// listed in GetSigningCertStoreTypeName), store names it, password opens it and subject
		/// selects the entry.
		/// </summary>
		public void SetSigningCertificate(int storeType, string store, string password, string subject)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as the four-argument store overload, plus a configuration string that is passed
		/// unchanged to CertificateManager2.
		/// </summary>
		public void SetSigningCertificate(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store given by name, certificate selected by encoded bytes, which are cloned here so the
		/// caller keeps ownership of its array.
		/// </summary>
		public void SetSigningCertificate(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2(storeType, store, password, (encoded != null) ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store supplied as bytes rather than a name; the store bytes are cloned before use, and
		/// null stays null.
		/// </summary>
		public void SetSigningCertificate(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Byte store plus configuration string; only the byte array is cloned, and the strings are
		/// passed as given.
		/// </summary>
		public void SetSigningCertificate(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both the store bytes and the encoded certificate bytes are cloned independently, each
		/// with its own null check.
		/// </summary>
		public void SetSigningCertificate(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				message.SetSigningIdentity(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, (encoded != null) ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The signing-certificate getters that follow all read from whatever identity the message
		/// currently holds. They have no try block, so any exception reaches the caller unchanged
		/// rather than as CryptoException.
		/// </summary>
		public string GetSigningCertNotAfter()
		{
			return message.GetSigningIdentity().GetNotAfter();
		}

		public byte[] GetSigningCertPublicBytes()
		{
			return message.GetSigningIdentity().GetPublicBytes();
		}

		/// <summary>
		/// Clones the key bytes before handing them on, the same ownership rule the certificate
		/// constructors follow.
		/// </summary>
		public void SetSigningCertKeyData(byte[] value)
		{
			try
			{
				message.GetSigningIdentity().SetKeyData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes buffer, offset and length to StringHelper.CopyRange and stores the array it
		/// returns, so only the selected range is used as key data.
		/// </summary>
		public void SetSigningCertKeyData(byte[] buffer, int offset, int length)
		{
			try
			{
				message.GetSigningIdentity().SetKeyData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Turns the string into bytes with StringHelper.ToBytes, which, unlike SetInputText, does
		/// not consult the message's encoding name.
		/// </summary>
		public void SetSigningCertKeyData(string value)
		{
			try
			{
				message.GetSigningIdentity().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSigningCertNotBefore()
		{
			return message.GetSigningIdentity().GetNotBefore();
		}

		public string GetSigningCertExtKeyUsage()
		{
			return message.GetSigningIdentity().GetExtKeyUsage();
		}

		public void SetSigningCertExtKeyUsage(string value)
		{
			try
			{
				message.GetSigningIdentity().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSigningCertMd5Fingerprint()
		{
			return message.GetSigningIdentity().GetMd5Fingerprint();
		}

		public string GetSigningCertCommonName()
		{
			return message.GetSigningIdentity().GetCommonName();
		}

		/// <summary>
		/// Returns whatever private key export the identity provides; like the other getters, it
		/// has no CryptoException wrapping.
		/// </summary>
		public string GetSigningCertPrivateKeyExport()
		{
			return message.GetSigningIdentity().GetPrivateKeyExport();
		}

		public bool SigningCertHasPrivateKey()
		{
			return message.GetSigningIdentity().HasPrivateKey();
		}

		public string GetSigningCertPrivateKeyInfo()
		{
			return message.GetSigningIdentity().GetPrivateKeyInfo();
		}

		public string GetSigningCertPrivateKeyExportXml()
		{
			return message.GetSigningIdentity().GetPrivateKeyExportXml();
		}

		public string GetSigningCertKeyAlgorithmName()
		{
			return message.GetSigningIdentity().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Forwards the password to the identity's SetStorePasswordIfOpen; whether anything changes
		/// depends on that method's own check.
		/// </summary>
		public void SetSigningCertStorePasswordIfOpen(string value)
		{
			try
			{
				message.GetSigningIdentity().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSigningCertVersion()
		{
			return message.GetSigningIdentity().GetVersion();
		}

		public string GetSigningCertSerialNumber()
		{
			return message.GetSigningIdentity().GetSerialNumber();
		}

		public string GetSigningCertSignature()
		{
			return message.GetSigningIdentity().GetSignature();
		}

		/// <summary>
		/// Returns the identity's certificate bytes as CertificateManager2 gives them; no copy is
		/// made here.
		/// </summary>
		public byte[] GetSigningCertData()
		{
			return message.GetSigningIdentity().GetCertData();
		}

		/// <summary>
		/// The certificate-data setters mirror the key-data ones: whole array cloned, range copied
		/// through CopyRange, or string converted by ToBytes.
		/// </summary>
		public void SetSigningCertData(byte[] value)
		{
			try
			{
				message.GetSigningIdentity().SetCertData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSigningCertData(byte[] buffer, int offset, int length)
		{
			try
			{
				message.GetSigningIdentity().SetCertData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSigningCertData(string value)
		{
			try
			{
				message.GetSigningIdentity().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSigningCertStorePassword()
		{
			return message.GetSigningIdentity().GetStorePassword();
		}

		public void SetSigningCertStorePassword(string value)
		{
			try
			{
				message.GetSigningIdentity().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw store-type number; GetSigningCertStoreTypeName turns it into its name.
		/// </summary>
		public int GetSigningCertStoreType()
		{
			return message.GetSigningIdentity().GetStoreType();
		}

		/// <summary>
		/// Maps the store-type number to its name. The table must stay identical to the one in
		/// SetSigningCertStoreType(string) so that a name read here can be set back unchanged.
		/// </summary>
		public string GetSigningCertStoreTypeName()
		{
			try
			{
				int storeType = GetSigningCertStoreType();
				// Numbers 0 to 22 run without gaps; the only other accepted value is 99. For
				// example 3 gives "PFXBLOB" and 99 gives "AUTO".
				switch (storeType)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					case 18: return "JWKFILE";
					case 19: return "JWKBLOB";
					case 20: return "SECURITY_KEY";
					case 21: return "BCFKSFILE";
					case 22: return "BCFKSBLOB";
					case 99: return "AUTO";
				}

				// Any number without a case, such as 23 or -1, ends here. The PgpException is
				// caught just below and reaches the caller as CryptoException.
				throw new PgpException("The Enum value '" + storeType + "' is invalid.");

			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the number as given without checking it against the table, so a value such as 50
		/// is accepted here but makes GetSigningCertStoreTypeName throw later.
		/// </summary>
		public void SetSigningCertStoreType(int value)
		{
			try
			{
				message.GetSigningIdentity().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Accepts a store-type name and resolves it to its number, then stores it through the int
		/// overload.
		/// </summary>
		public void SetSigningCertStoreType(string value)
		{
			try
			{
				// Null is rejected with a PgpException before ToUpper is called, so the caller
				// gets a CryptoException rather than a NullReferenceException.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Upper-casing first makes the match ignore case: "pfxfile" and "PfxFile" both
					// set 2.
					switch (value.ToUpper())
					{
						case "USER":
							SetSigningCertStoreType(0);
							break;
						case "MACHINE":
							SetSigningCertStoreType(1);
							break;
						case "PFXFILE":
							SetSigningCertStoreType(2);
							break;
						case "PFXBLOB":
							SetSigningCertStoreType(3);
							break;
						case "JKSFILE":
							SetSigningCertStoreType(4);
							break;
						case "JKSBLOB":
							SetSigningCertStoreType(5);
							break;
						case "PEMKEY_FILE":
							SetSigningCertStoreType(6);
							break;
						case "PEMKEY_BLOB":
							SetSigningCertStoreType(7);
							break;
						case "PUBLIC_KEY_FILE":
							SetSigningCertStoreType(8);
							break;
						case "PUBLIC_KEY_BLOB":
							SetSigningCertStoreType(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							SetSigningCertStoreType(10);
							break;
						case "P7BFILE":
							SetSigningCertStoreType(11);
							break;
						case "P7BBLOB":
							SetSigningCertStoreType(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							SetSigningCertStoreType(13);
							break;
						case "PPKFILE":
							SetSigningCertStoreType(14);
							break;
						case "PPKBLOB":
							SetSigningCertStoreType(15);
							break;
						case "XMLFILE":
							SetSigningCertStoreType(16);
							break;
						case "XMLBLOB":
							SetSigningCertStoreType(17);
							break;
						case "JWKFILE":
							SetSigningCertStoreType(18);
							break;
						case "JWKBLOB":
							SetSigningCertStoreType(19);
							break;
						case "SECURITY_KEY":
							SetSigningCertStoreType(20);
							break;
						case "BCFKSFILE":
							SetSigningCertStoreType(21);
							break;
						case "BCFKSBLOB":
							SetSigningCertStoreType(22);
							break;
						case "AUTO":
							SetSigningCertStoreType(99);
							break;
						// Unknown names, including the empty string, throw here and reach the
						// caller as CryptoException; no store type is changed.
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSigningCertSubjectNameText()
		{
			return message.GetSigningIdentity().GetSubjectNameText();
		}

		public void SetSigningCertKeyAlias(string value)
		{
			try
			{
				message.GetSigningIdentity().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSigningCertSubjectAltNames()
		{
			return message.GetSigningIdentity().GetSubjectAltNames();
		}

		public string GetSigningCertSubjectKeyHash()
		{
			return message.GetSigningIdentity().GetSubjectKeyHash();
		}

		public string GetSigningCertSubjectText()
		{
			return message.GetSigningIdentity().GetSubjectText();
		}

		public string GetSigningCertIssuerHash()
		{
			return message.GetSigningIdentity().GetIssuerHash();
		}

		public string GetSigningCertKeyUsageName()
		{
			return message.GetSigningIdentity().GetKeyUsageName();
		}

		public void SetSigningCertKeyUsageName(string value)
		{
			try
			{
				message.GetSigningIdentity().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSigningCertKeyUsageFlags()
		{
			return message.GetSigningIdentity().GetKeyUsageFlags();
		}

		public void SetSigningCertKeyUsageFlags(int value)
		{
			try
			{
				message.GetSigningIdentity().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSigningCertSignatureAlgorithm()
		{
			return message.GetSigningIdentity().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads the flag that SetSyncLock and the constructor write through BoolToBit.
		/// </summary>
		public bool GetSyncLock()
		{
			return message.GetSyncLock();
		}

		/// <summary>
		/// Writes through BoolToBit, the same call the constructor makes with true.
		/// </summary>
		public void SetSyncLock(bool value)
		{
			try
			{
				message.BoolToBit(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the algorithm name the message holds, "3DES" unless changed.
		/// </summary>
		public string GetEncryptionAlgorithm()
		{
			return message.GetEncryptionAlgorithm();
		}

		/// <summary>
		/// The name is handed to ParseLong; rejecting an unsupported name is left to the message,
		/// and its PgpException surfaces as CryptoException.
		/// </summary>
		public void SetEncryptionAlgorithm(string value)
		{
			try
			{
				message.ParseLong(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The following boolean pairs only forward to the message; each setter adds the
		/// CryptoException wrapping that the getters lack.
		/// </summary>
		public bool GetUseCertChain()
		{
			return message.GetUseCertChain();
		}

		public void SetUseCertChain(bool value)
		{
			try
			{
				message.SetUseCertChain(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool GetIncludeOriginator()
		{
			return message.GetIncludeOriginator();
		}

		public void SetIncludeOriginator(bool value)
		{
			try
			{
				message.SetIncludeOriginator(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool GetIncludeHeaders()
		{
			return message.GetIncludeHeaders();
		}

		public void SetIncludeHeaders(bool value)
		{
			try
			{
				message.SetIncludeHeaders(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The input can come from a file path, from bytes, from text or from a stream (see
		/// SetInputStream); this class does not choose between them, the message does.
		/// </summary>
		public string GetInputFilePath()
		{
			return message.GetInputFilePath();
		}

		public void SetInputFilePath(string value)
		{
			try
			{
				message.SetInputFilePath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetInputBytes()
		{
			return message.GetInputBytes();
		}

		/// <summary>
		/// Unlike the certificate setters, this hands the caller's array to the message without
		/// cloning it here.
		/// </summary>
		public void SetInputBytes(byte[] value)
		{
			try
			{
				message.SetInputBytes(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Only the range picked by offset and length is passed on, copied through
		/// StringHelper.CopyRange.
		/// </summary>
		public void SetInputBytes(byte[] buffer, int offset, int length)
		{
			try
			{
				message.SetInputBytes(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Encodes the text with the encoding named by the message, so the same string gives
		/// different bytes under different encoding names. The certificate text getters decode with
		/// the same name.
		/// </summary>
		public void SetInputText(string value)
		{
			try
			{
				message.SetInputBytes(TextEncoder.GetBytes(value, message.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The input-header methods work directly on the list the message returns, so changes take
		/// effect on the message itself. They are not wrapped, and a bad index raises the list's
		/// own exception.
		/// </summary>
		public void RemoveInputHeader(int index)
		{
			System.Collections.IList list = message.GetInputHeaders();
			list.RemoveAt(index);
		}

		public void ClearInputHeaders()
		{
			System.Collections.IList list = message.GetInputHeaders();
			list.Clear();
		}

		/// <summary>
		/// Appends an empty TextAccumulator whose index is GetInputHeaderCount() - 1. That index is
		/// what SetInputHeaderPrefix and SetInputHeaderContent need to fill it in.
		/// </summary>
		public void AddInputHeader()
		{
			System.Collections.IList list = message.GetInputHeaders();
			list.Add(new TextAccumulator());
		}

		/// <summary>
		/// Appends a header already filled with prefix and content in one step.
		/// </summary>
		public void AddInputHeader(string prefix, string content)
		{
			System.Collections.IList list = message.GetInputHeaders();
			list.Add(new TextAccumulator(prefix, content));
		}

		public int GetInputHeaderCount()
		{
			return message.GetInputHeaders().Count;
		}

		/// <summary>
		/// Each entry is cast to TextAccumulator, the type both Add methods here insert.
		/// </summary>
		public string GetInputHeaderPrefix(int index)
		{
			return ((TextAccumulator) message.GetInputHeaders()[index]).GetPrefix();
		}

		/// <summary>
		/// Only the SetPrefix call is inside the try block; an invalid index or a failed cast
		/// passes through without being wrapped.
		/// </summary>
		public void SetInputHeaderPrefix(int index, string value)
		{
			try
			{
				((TextAccumulator) message.GetInputHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetInputHeaderContent(int index)
		{
			return ((TextAccumulator) message.GetInputHeaders()[index]).GetContent();
		}

		public void SetInputHeaderContent(int index, string value)
		{
			try
			{
				((TextAccumulator) message.GetInputHeaders()[index]).SetContent(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Header text is kept apart from the header list, and this pair reads and writes it on the
		/// message without merging the two.
		/// </summary>
		public string GetInputHeaderText()
		{
			return message.GetInputHeaderText();
		}

		public void SetInputHeaderText(string value)
		{
			try
			{
				message.SetInputHeaderText(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The MIME header text has its own getter and setter on the message, separate from the
		/// input header text.
		/// </summary>
		public string GetMimeHeaderText()
		{
			return message.GetMimeHeaderText();
		}

		public void SetMimeHeaderText(string value)
		{
			try
			{
				message.SetMimeHeaderText(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// These two flags report what the last operation found or produced, read directly from the
		/// message with no wrapping.
		/// </summary>
		public bool IsEnvelopedResult()
		{
			return message.IsEnvelopedResult();
		}

		public bool IsSignedResult()
		{
			return message.IsSignedResult();
		}

		/// <summary>
		/// When a path is set, the overwrite flag below decides whether an existing file may be
		/// replaced; the check itself is done by the message.
		/// </summary>
		public string GetOutputFilePath()
		{
			return message.GetOutputFilePath();
		}

		public void SetOutputFilePath(string value)
		{
			try
			{
				message.SetOutputFilePath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the message's output bytes without copying them here.
		/// </summary>
		public byte[] GetOutputBytes()
		{
			return message.GetOutputBytes();
		}

		/// <summary>
		/// Result headers live in a separate list from the input headers. Their entries can be read
		/// and also edited in place through the setters below.
		/// </summary>
		public int GetResultHeaderCount()
		{
			return message.GetResultHeaders().Count;
		}

		public string GetResultHeaderPrefix(int index)
		{
			return ((TextAccumulator) message.GetResultHeaders()[index]).GetPrefix();
		}

		/// <summary>
		/// Changing a result header alters the message's stored result list, not a copy.
		/// </summary>
		public void SetResultHeaderPrefix(int index, string value)
		{
			try
			{
				((TextAccumulator) message.GetResultHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResultHeaderContent(int index)
		{
			return ((TextAccumulator) message.GetResultHeaders()[index]).GetContent();
		}

		public void SetResultHeaderContent(int index, string value)
		{
			try
			{
				((TextAccumulator) message.GetResultHeaders()[index]).SetContent(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the whole result header text as the message holds it.
		/// </summary>
		public string GetResultHeaderText()
		{
			return message.GetResultHeaderText();
		}

		/// <summary>
		/// Starts as true from the constructor.
		/// </summary>
		public bool GetOverwriteAllowed()
		{
			return message.GetOverwriteAllowed();
		}

		public void SetOverwriteAllowed(bool value)
		{
			try
			{
				message.SetOverwriteAllowed(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The encryption-certificate methods work on the message's list in place. The index is the
		/// position given by the order of Add calls, and removing an entry moves every later entry
		/// down by one.
		/// </summary>
		public void RemoveEncryptionCert(int index)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.RemoveAt(index);
		}

		public void ClearEncryptionCerts()
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Clear();
		}

		/// <summary>
		/// Unlike SetSigningCertificate, the Add overloads have no try block, so a PgpException
		/// from a CertificateManager2 constructor reaches the caller unwrapped and nothing is
		/// added.
		/// </summary>
		public void AddEncryptionCert()
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2());
		}

		/// <summary>
		/// Appends a certificate parsed from an encoded string; its index is the count before the
		/// call.
		/// </summary>
		public void AddEncryptionCert(string encoded)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2(encoded));
		}

		/// <summary>
		/// Clones the bytes before building the certificate, as the signing overloads do.
		/// </summary>
		public void AddEncryptionCert(byte[] encoded)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2((encoded != null) ? (byte[]) encoded.Clone() : null));
		}

		/// <summary>
		/// The store overloads build each entry from storeType, store, password and a subject or
		/// encoded certificate, as the matching SetSigningCertificate overloads do, cloning any
		/// byte array first.
		/// </summary>
		public void AddEncryptionCert(int storeType, string store, string password, string subject)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2(storeType, store, password, subject));
		}

		public void AddEncryptionCert(int storeType, string store, string password, string subject, string configuration)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2(storeType, store, password, subject, configuration));
		}

		public void AddEncryptionCert(int storeType, string store, string password, byte[] encoded)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2(storeType, store, password, (encoded != null) ? (byte[]) encoded.Clone() : null));
		}

		public void AddEncryptionCert(int storeType, byte[] store, string password, string subject)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, subject));
		}

		public void AddEncryptionCert(int storeType, byte[] store, string password, string subject, string configuration)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, subject, configuration));
		}

		public void AddEncryptionCert(int storeType, byte[] store, string password, byte[] encoded)
		{
			System.Collections.IList list = message.GetEncryptionCertificates();
			list.Add(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, (encoded != null) ? (byte[]) encoded.Clone() : null));
		}

		/// <summary>
		/// Valid indexes for the per-certificate accessors below run from 0 to this count minus
		/// one.
		/// </summary>
		public int GetEncryptionCertCount()
		{
			return message.GetEncryptionCertificates().Count;
		}

		/// <summary>
		/// Each accessor fetches the entry at index and casts it to CertificateManager2. The lookup
		/// and the cast sit outside any try block, so their failures are never wrapped.
		/// </summary>
		public string GetEncryptionCertNotAfter(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetNotAfter();
		}

		public byte[] GetEncryptionCertPublicBytes(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetPublicBytes();
		}

		/// <summary>
		/// Decodes the public bytes with the message's encoding name, the same name SetInputText
		/// encodes with; decoding failures of type PgpException become CryptoException.
		/// </summary>
		public string GetEncryptionCertPublicText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2) message.GetEncryptionCertificates()[index]).GetPublicBytes(), message.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The per-index setters follow the signing ones: arrays are cloned, ranges go through
		/// CopyRange, and strings go through ToBytes, with the PgpException wrapping limited to the
		/// setter call.
		/// </summary>
		public void SetEncryptionCertKeyData(int index, byte[] value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetKeyData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertKeyData(int index, byte[] buffer, int offset, int length)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetKeyData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertKeyData(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertNotBefore(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetNotBefore();
		}

		public string GetEncryptionCertExtKeyUsage(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetExtKeyUsage();
		}

		public void SetEncryptionCertExtKeyUsage(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertMd5Fingerprint(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetMd5Fingerprint();
		}

		public string GetEncryptionCertCommonName(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetCommonName();
		}

		public string GetEncryptionCertPrivateKeyExport(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetPrivateKeyExport();
		}

		public bool EncryptionCertHasPrivateKey(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).HasPrivateKey();
		}

		public string GetEncryptionCertPrivateKeyInfo(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetPrivateKeyInfo();
		}

		public string GetEncryptionCertPrivateKeyExportXml(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetPrivateKeyExportXml();
		}

		public string GetEncryptionCertKeyAlgorithmName(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetKeyAlgorithmName();
		}

		public void SetEncryptionCertStorePasswordIfOpen(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetEncryptionCertVersion(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetVersion();
		}

		public string GetEncryptionCertSerialNumber(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetSerialNumber();
		}

		public string GetEncryptionCertSignature(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetSignature();
		}

		public byte[] GetEncryptionCertData(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetCertData();
		}

		/// <summary>
		/// Like GetEncryptionCertPublicText, but decodes the certificate data instead of the public
		/// bytes.
		/// </summary>
		public string GetEncryptionCertDataText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2) message.GetEncryptionCertificates()[index]).GetCertData(), message.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertData(int index, byte[] value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetCertData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertData(int index, byte[] buffer, int offset, int length)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetCertData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetEncryptionCertData(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertStorePassword(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetStorePassword();
		}

		public void SetEncryptionCertStorePassword(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Per-index store types have no name-based getter or setter here; only the raw number is
		/// exposed.
		/// </summary>
		public int GetEncryptionCertStoreType(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetStoreType();
		}

		public void SetEncryptionCertStoreType(int index, int value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertSubjectNameText(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetSubjectNameText();
		}

		public void SetEncryptionCertKeyAlias(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertSubjectAltNames(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetSubjectAltNames();
		}

		public string GetEncryptionCertSubjectKeyHash(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetSubjectKeyHash();
		}

		public string GetEncryptionCertSubjectText(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetSubjectText();
		}

		public string GetEncryptionCertIssuerHash(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetIssuerHash();
		}

		public string GetEncryptionCertKeyUsageName(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetKeyUsageName();
		}

		public void SetEncryptionCertKeyUsageName(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetEncryptionCertKeyUsageFlags(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetKeyUsageFlags();
		}

		public void SetEncryptionCertKeyUsageFlags(int index, int value)
		{
			try
			{
				((CertificateManager2) message.GetEncryptionCertificates()[index]).SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetEncryptionCertSignatureAlgorithm(int index)
		{
			return ((CertificateManager2) message.GetEncryptionCertificates()[index]).GetSignatureAlgorithm();
		}

		/// <summary>
		/// Clears the verified signer the same way ClearSigningCertificate clears the signing
		/// identity, by passing null to the message.
		/// </summary>
		public void ClearVerifiedSigner()
		{
			try
			{
				message.SetVerifiedSigner(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The SetVerifiedSigner overloads build a CertificateManager2 exactly as the
		/// SetSigningCertificate ones do, including the cloning of byte arrays, and wrap
		/// PgpException the same way.
		/// </summary>
		public void SetVerifiedSigner()
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(string encoded)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2(encoded));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(byte[] encoded)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2((encoded != null) ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(int storeType, string store, string password, string subject)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2(storeType, store, password, (encoded != null) ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSigner(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				message.SetVerifiedSigner(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, password, (encoded != null) ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The verified-signer getters read from whatever object the message currently holds as
		/// verified signer, set either by the overloads above or by the message itself.
		/// </summary>
		public string GetVerifiedSignerNotAfter()
		{
			return message.GetVerifiedSigner().GetNotAfter();
		}

		public byte[] GetVerifiedSignerPublicBytes()
		{
			return message.GetVerifiedSigner().GetPublicBytes();
		}

		/// <summary>
		/// Key and certificate data setters for the verified signer copy their input as the
		/// signing-identity setters do.
		/// </summary>
		public void SetVerifiedSignerKeyData(byte[] value)
		{
			try
			{
				message.GetVerifiedSigner().SetKeyData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSignerKeyData(byte[] buffer, int offset, int length)
		{
			try
			{
				message.GetVerifiedSigner().SetKeyData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSignerKeyData(string value)
		{
			try
			{
				message.GetVerifiedSigner().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedSignerNotBefore()
		{
			return message.GetVerifiedSigner().GetNotBefore();
		}

		public string GetVerifiedSignerExtKeyUsage()
		{
			return message.GetVerifiedSigner().GetExtKeyUsage();
		}

		public void SetVerifiedSignerExtKeyUsage(string value)
		{
			try
			{
				message.GetVerifiedSigner().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedSignerMd5Fingerprint()
		{
			return message.GetVerifiedSigner().GetMd5Fingerprint();
		}

		public string GetVerifiedSignerCommonName()
		{
			return message.GetVerifiedSigner().GetCommonName();
		}

		public string GetVerifiedSignerPrivateKeyExport()
		{
			return message.GetVerifiedSigner().GetPrivateKeyExport();
		}

		public bool VerifiedSignerHasPrivateKey()
		{
			return message.GetVerifiedSigner().HasPrivateKey();
		}

		public string GetVerifiedSignerPrivateKeyInfo()
		{
			return message.GetVerifiedSigner().GetPrivateKeyInfo();
		}

		public string GetVerifiedSignerPrivateKeyExportXml()
		{
			return message.GetVerifiedSigner().GetPrivateKeyExportXml();
		}

		public string GetVerifiedSignerKeyAlgorithmName()
		{
			return message.GetVerifiedSigner().GetKeyAlgorithmName();
		}

		public void SetVerifiedSignerStorePasswordIfOpen(string value)
		{
			try
			{
				message.GetVerifiedSigner().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetVerifiedSignerVersion()
		{
			return message.GetVerifiedSigner().GetVersion();
		}

		public string GetVerifiedSignerSerialNumber()
		{
			return message.GetVerifiedSigner().GetSerialNumber();
		}

		public string GetVerifiedSignerSignature()
		{
			return message.GetVerifiedSigner().GetSignature();
		}

		public byte[] GetVerifiedSignerData()
		{
			return message.GetVerifiedSigner().GetCertData();
		}

		public void SetVerifiedSignerData(byte[] value)
		{
			try
			{
				message.GetVerifiedSigner().SetCertData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSignerData(byte[] buffer, int offset, int length)
		{
			try
			{
				message.GetVerifiedSigner().SetCertData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedSignerData(string value)
		{
			try
			{
				message.GetVerifiedSigner().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedSignerStorePassword()
		{
			return message.GetVerifiedSigner().GetStorePassword();
		}

		public void SetVerifiedSignerStorePassword(string value)
		{
			try
			{
				message.GetVerifiedSigner().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetVerifiedSignerStoreType()
		{
			return message.GetVerifiedSigner().GetStoreType();
		}

		/// <summary>
		/// Uses the same number-to-name table as GetSigningCertStoreTypeName; values outside 0 to
		/// 22 and 99 end as CryptoException.
		/// </summary>
		public string GetVerifiedSignerStoreTypeName()
		{
			try
			{
				int storeType = GetVerifiedSignerStoreType();
				switch (storeType)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					case 18: return "JWKFILE";
					case 19: return "JWKBLOB";
					case 20: return "SECURITY_KEY";
					case 21: return "BCFKSFILE";
					case 22: return "BCFKSBLOB";
					case 99: return "AUTO";
				}

				throw new PgpException("The Enum value '" + storeType + "' is invalid.");

			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the number without checking it; the name getter is where an unknown number is
		/// caught.
		/// </summary>
		public void SetVerifiedSignerStoreType(int value)
		{
			try
			{
				message.GetVerifiedSigner().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matching ignores case and rejects null and unknown names with CryptoException, like
		/// SetSigningCertStoreType(string); the table must stay aligned with
		/// GetVerifiedSignerStoreTypeName.
		/// </summary>
		public void SetVerifiedSignerStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					switch (value.ToUpper())
					{
						case "USER":
							SetVerifiedSignerStoreType(0);
							break;
						case "MACHINE":
							SetVerifiedSignerStoreType(1);
							break;
						case "PFXFILE":
							SetVerifiedSignerStoreType(2);
							break;
						case "PFXBLOB":
							SetVerifiedSignerStoreType(3);
							break;
						case "JKSFILE":
							SetVerifiedSignerStoreType(4);
							break;
						case "JKSBLOB":
							SetVerifiedSignerStoreType(5);
							break;
						case "PEMKEY_FILE":
							SetVerifiedSignerStoreType(6);
							break;
						case "PEMKEY_BLOB":
							SetVerifiedSignerStoreType(7);
							break;
						case "PUBLIC_KEY_FILE":
							SetVerifiedSignerStoreType(8);
							break;
						case "PUBLIC_KEY_BLOB":
							SetVerifiedSignerStoreType(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							SetVerifiedSignerStoreType(10);
							break;
						case "P7BFILE":
							SetVerifiedSignerStoreType(11);
							break;
						case "P7BBLOB":
							SetVerifiedSignerStoreType(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							SetVerifiedSignerStoreType(13);
							break;
						case "PPKFILE":
							SetVerifiedSignerStoreType(14);
							break;
						case "PPKBLOB":
							SetVerifiedSignerStoreType(15);
							break;
						case "XMLFILE":
							SetVerifiedSignerStoreType(16);
							break;
						case "XMLBLOB":
							SetVerifiedSignerStoreType(17);
							break;
						case "JWKFILE":
							SetVerifiedSignerStoreType(18);
							break;
						case "JWKBLOB":
							SetVerifiedSignerStoreType(19);
							break;
						case "SECURITY_KEY":
							SetVerifiedSignerStoreType(20);
							break;
						case "BCFKSFILE":
							SetVerifiedSignerStoreType(21);
							break;
						case "BCFKSBLOB":
							SetVerifiedSignerStoreType(22);
							break;
						case "AUTO":
							SetVerifiedSignerStoreType(99);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedSignerSubjectNameText()
		{
			return message.GetVerifiedSigner().GetSubjectNameText();
		}

		public void SetVerifiedSignerKeyAlias(string value)
		{
			try
			{
				message.GetVerifiedSigner().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedSignerSubjectAltNames()
		{
			return message.GetVerifiedSigner().GetSubjectAltNames();
		}

		public string GetVerifiedSignerSubjectKeyHash()
		{
			return message.GetVerifiedSigner().GetSubjectKeyHash();
		}

		public string GetVerifiedSignerSubjectText()
		{
			return message.GetVerifiedSigner().GetSubjectText();
		}

		public string GetVerifiedSignerIssuerHash()
		{
			return message.GetVerifiedSigner().GetIssuerHash();
		}

		public string GetVerifiedSignerKeyUsageName()
		{
			return message.GetVerifiedSigner().GetKeyUsageName();
		}

		public void SetVerifiedSignerKeyUsageName(string value)
		{
			try
			{
				message.GetVerifiedSigner().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetVerifiedSignerKeyUsageFlags()
		{
			return message.GetVerifiedSigner().GetKeyUsageFlags();
		}

		public void SetVerifiedSignerKeyUsageFlags(int value)
		{
			try
			{
				message.GetVerifiedSigner().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedSignerSignatureAlgorithm()
		{
			return message.GetVerifiedSigner().GetSignatureAlgorithm();
		}

		/// <summary>
		/// There are no Add, Remove or Clear methods for this list here, so callers can read and
		/// change only the entries the message already holds.
		/// </summary>
		public int GetVerifiedCertCount()
		{
			return message.GetVerifiedCertificates().Count;
		}

		/// <summary>
		/// Every per-index accessor casts the entry to CertificateManager2; a bad index or cast
		/// surfaces unwrapped.
		/// </summary>
		public string GetVerifiedCertNotAfter(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetNotAfter();
		}

		public byte[] GetVerifiedCertPublicBytes(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetPublicBytes();
		}

		/// <summary>
		/// Decodes the public bytes with the message's current encoding name, so the result depends
		/// on that setting at call time.
		/// </summary>
		public string GetVerifiedCertPublicText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2) message.GetVerifiedCertificates()[index]).GetPublicBytes(), message.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Changes made through these setters alter the message's stored entries directly.
		/// </summary>
		public void SetVerifiedCertKeyData(int index, byte[] value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetKeyData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedCertKeyData(int index, byte[] buffer, int offset, int length)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetKeyData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedCertKeyData(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedCertNotBefore(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetNotBefore();
		}

		public string GetVerifiedCertExtKeyUsage(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetExtKeyUsage();
		}

		public void SetVerifiedCertExtKeyUsage(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedCertMd5Fingerprint(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetMd5Fingerprint();
		}

		public string GetVerifiedCertCommonName(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetCommonName();
		}

		public string GetVerifiedCertPrivateKeyExport(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetPrivateKeyExport();
		}

		public bool VerifiedCertHasPrivateKey(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).HasPrivateKey();
		}

		public string GetVerifiedCertPrivateKeyInfo(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetPrivateKeyInfo();
		}

		public string GetVerifiedCertPrivateKeyExportXml(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetPrivateKeyExportXml();
		}

		public string GetVerifiedCertKeyAlgorithmName(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetKeyAlgorithmName();
		}

		public void SetVerifiedCertStorePasswordIfOpen(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetVerifiedCertVersion(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetVersion();
		}

		public string GetVerifiedCertSerialNumber(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetSerialNumber();
		}

		public string GetVerifiedCertSignature(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetSignature();
		}

		public byte[] GetVerifiedCertData(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetCertData();
		}

		/// <summary>
		/// Same decoding rule as GetVerifiedCertPublicText, applied to the certificate data.
		/// </summary>
		public string GetVerifiedCertDataText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2) message.GetVerifiedCertificates()[index]).GetCertData(), message.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedCertData(int index, byte[] value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetCertData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedCertData(int index, byte[] buffer, int offset, int length)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetCertData(StringHelper.CopyRange(buffer, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVerifiedCertData(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedCertStorePassword(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetStorePassword();
		}

		/// <summary>
		/// Forwards the new password to the entry at index and wraps only the PgpException the
		/// setter raises.
		/// </summary>
		public void SetVerifiedCertStorePassword(int index, string str)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetStorePassword(str);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetVerifiedCertStoreType(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetStoreType();
		}

		public void SetVerifiedCertStoreType(int index, int value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedCertSubjectNameText(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetSubjectNameText();
		}

		public void SetVerifiedCertKeyAlias(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedCertSubjectAltNames(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetSubjectAltNames();
		}

		public string GetVerifiedCertSubjectKeyHash(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetSubjectKeyHash();
		}

		public string GetVerifiedCertSubjectText(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetSubjectText();
		}

		public string GetVerifiedCertIssuerHash(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetIssuerHash();
		}

		public string GetVerifiedCertKeyUsageName(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetKeyUsageName();
		}

		public void SetVerifiedCertKeyUsageName(int index, string value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetVerifiedCertKeyUsageFlags(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetKeyUsageFlags();
		}

		public void SetVerifiedCertKeyUsageFlags(int index, int value)
		{
			try
			{
				((CertificateManager2) message.GetVerifiedCertificates()[index]).SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetVerifiedCertSignatureAlgorithm(int index)
		{
			return ((CertificateManager2) message.GetVerifiedCertificates()[index]).GetSignatureAlgorithm();
		}

		/// <summary>
		/// Starts as "SHA256" from the constructor; validating a new name is left to the message.
		/// </summary>
		public string GetDigestAlgorithmName()
		{
			return message.GetDigestAlgorithmName();
		}

		public void SetDigestAlgorithmName(string value)
		{
			try
			{
				message.SetDigestAlgorithmName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// OAEP starts off; the flag is kept on the message and read there.
		/// </summary>
		public bool GetUseOaep()
		{
			return message.GetUseOaep();
		}

		public void SetUseOaep(bool value)
		{
			try
			{
				message.SetUseOaep(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// PSS starts off, as OAEP does, and is forwarded without change.
		/// </summary>
		public bool GetUsePss()
		{
			return message.GetUsePss();
		}

		public void SetUsePss(bool value)
		{
			try
			{
				message.SetUsePss(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Goes through the message's own AddEncryptionCertificate, a different path from the
		/// AddEncryptionCert overloads, which build the CertificateManager2 here. The array is not
		/// cloned, and PgpException is wrapped.
		/// </summary>
		public void AddEncryptionCertificate(byte[] value)
		{
			try
			{
				message.AddEncryptionCertificate(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the configuration text to ApplyConfig and returns that call's string result
		/// unchanged.
		/// </summary>
		public string Config(string value)
		{
			try
			{
				return message.ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The action methods run one operation on the current settings, inputs and certificates,
		/// so those must be set first. Each one turns a PgpException into CryptoException.
		/// </summary>
		public void Decrypt()
		{
			try
			{
				message.DecryptMessage();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs the message's unwrap operation; afterwards the result flags, output and verified
		/// certificates can be read.
		/// </summary>
		public void Unwrap()
		{
			try
			{
				message.UnwrapMessage();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Encrypt()
		{
			try
			{
				message.EncryptMessage();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ExportCertificates()
		{
			try
			{
				message.ExportCertificates();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ExtractContent()
		{
			try
			{
				message.ExtractContent();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls only ResetState; it does not reapply the defaults set in the constructor.
		/// </summary>
		public void Reset()
		{
			try
			{
				message.ResetState();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream is cast to ByteStream2 before it reaches the message. A failing cast throws
		/// InvalidCastException, which the PgpException handler does not catch.
		/// </summary>
		public void SetInputStream(Stream stream)
		{
			try
			{
				message.SetInputStream((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same cast rule as SetInputStream, applied to the output side.
		/// </summary>
		public void SetOutputStream(Stream stream)
		{
			try
			{
				message.SetOutputStream((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Signing uses the configured signing identity together with the digest and PSS settings
		/// held by the message.
		/// </summary>
		public void Sign()
		{
			try
			{
				message.SignMessage();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Envelope uses the encryption certificate list together with the encryption algorithm and
		/// OAEP setting held by the message.
		/// </summary>
		public void Envelope()
		{
			try
			{
				message.EnvelopeMessage();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Verification fills in the verified signer and verified certificates that the getters
		/// above read.
		/// </summary>
		public void Verify()
		{
			try
			{
				message.VerifySignature();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Called by the message during operations, since this object was passed to its
		/// constructor. With no listener set, the event is dropped, so operations run the same
		/// either way.
		/// </summary>
		public virtual void WriteTokenCode(int code, string text)
		{
			if (listener != null)
			{
				listener.Notify(code, text);
			}
		}

		/// <summary>
		/// Forwards the four strings in the same order to the listener's Publish; the call is
		/// skipped if the listener is null.
		/// </summary>
		public virtual void WriteBlockEntry(string first, string second, string third, string fourth)
		{
			if (listener != null)
			{
				listener.Publish(first, second, third, fourth);
			}
		}


		/// <summary>
		/// Like WriteBlockEntry, but the fourth value is a byte array passed to PublishBinary as
		/// given, without cloning.
		/// </summary>
		public virtual void WriteBlockBuffer(string first, string second, string third, byte[] fourth)
		{
			if (listener != null)
			{
				listener.PublishBinary(first, second, third, fourth);
			}
		}
	}
}
