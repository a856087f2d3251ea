/*
 * Wraps a SignatureProcessor held in core and exposes its settings, certificate objects, header
 * and recipient lists, and actions as flat getter, setter and action methods. The constructor
 * builds core, passing the client itself, then applies starting values through the same core calls
 * the public setters use. Most members reach one object through core and read or write a single
 * member of it. Setters and actions turn a PgpException into CryptoException, and enum-style
 * members translate integer codes to and from upper-case names. The Raise and Forward methods pass
 * events on to the IRecordEditor listener when one is set. Dispose releases core, and every member
 * that uses core then throws NullReferenceException.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Keeps only two fields: the processor every member delegates to and the listener that
	/// receives relayed events. The members come in parallel groups, each bound to one object
	/// reached through core: GetState() for the Session members and most Store members,
	/// GetRecordFile() for Peer, GetTrustedCertificate() for Root, GetServerCertificate() for
	/// RootPeer, GetRemoteCertificate() for RootPeerKeyData, and the list from
	/// AttachCurrentThread() for the indexed Item members. A change to one group therefore usually
	/// has to be repeated in the others.
	/// </summary>
	internal class SecureTransportClient : TransportBase, IRecordSender, IBaseWriter2, IDisposable
	{
		/// <summary>
		/// Auth codes 0 to 7 are the numbers GetAuthMechanismName and SetAuthMechanismName
		/// translate. A new code needs a constant here and a case in both switches.
		/// </summary>
		public const int AuthUserPassword = 0;

		public const int AuthCramMd5 = 1;

		public const int AuthNtlm = 2;

		public const int AuthApop = 3;
		public const int AuthSaslPlain = 4;
		public const int AuthSaslDigestMd5 = 5;
		public const int AuthKerberos = 6;
		public const int AuthXOAuth2 = 7;
		/// <summary>
		/// Mode codes 0 to 3 are the numbers GetAuthenticationModeName and
		/// SetAuthenticationModeName translate. The constructor sets 3, which is ModeNone, so a new
		/// client reports "NONE".
		/// </summary>
		public const int ModeAutomatic = 0;
		public const int ModeImplicit = 1;
		public const int ModeExplicit = 2;
		public const int ModeNone = 3;
		/// <summary>
		/// Assigned once in the constructor and set to null by Dispose. Every public member apart
		/// from Dispose, SetListener and the event relays dereferences it, so they all throw
		/// NullReferenceException after Dispose, or if construction left it null.
		/// </summary>
		private SignatureProcessor core;

		/// <summary>
		/// May be null. Each relay method checks it before the call, so events raised while no
		/// listener is set are dropped without error.
		/// </summary>
		private IRecordEditor listener;

		/// <summary>
		/// Chains to the one-argument constructor, so both the editor and the owner end up null.
		/// </summary>
		public SecureTransportClient() : this(null)
		{
		}

		/// <summary>
		/// Chains to the full constructor with a null owner, so the processor receives this client
		/// as its owner.
		/// </summary>
		public SecureTransportClient(IRecordEditor editor) : this(editor, null)
		{
		}

		/// <summary>
		/// Sets the listener, builds the processor and then applies the starting values in order.
		/// Because of the catch below, a failure during setup does not stop the object from being
		/// created.
		/// </summary>
		public SecureTransportClient(IRecordEditor editor, object owner)
		{
			// Assigned before the processor is created, so the listener is already in place while
			// SignatureProcessor's constructor runs with this.
			listener = editor;
			// A PgpException from any step below ends setup early and is ignored. If it comes from
			// the SignatureProcessor constructor, core stays null. If it comes from a later call,
			// the remaining starting values are not applied. Any other exception type still leaves
			// the constructor.
			try
			{
				// When owner is null, the client is passed as the second argument as well. The
				// (object) cast gives both branches of the conditional one type. For example, new
				// SecureTransportClient() hands this to SignatureProcessor twice.
				core = new SignatureProcessor(this, owner == null ? (object)this : owner);
				// The starting values go through the same core methods the public setters use:
				// SetState2 is SetAuthMechanism, SetIncludeHeaders is SetConnectionFlag, SetHost
				// is SetConnectionCharset, SetRetrieveLimit is SetConnectionLimit, SetMessageIndex
				// is SetConnectionRetries, ParseLong is SetTransferMode, SetThreadCulture is
				// SetRootName, SetConnectionMode is SetAuthenticationMode, SetTimeoutSeconds is
				// SetKeepAliveInterval and GetLength is SendCommand.
				core.SetState2(0);
				core.SetIncludeHeaders(false);
				core.SetHost("");
				core.SetRetrieveLimit(0);
				core.SetMessageIndex(1);
				core.ParseLong("");
				core.SetThreadCulture("SHA256");
				// The literal 3 is the ModeNone code from the table above.
				core.SetConnectionMode(3);
				core.SetTimeoutSeconds(60);
				core.GetLength("");
			}
			catch (PgpException)
			{
			}
		}
		/// <summary>
		/// A second call does nothing, because the first call sets core to null after disposing it.
		/// The listener is left as it was.
		/// </summary>
		public void Dispose()
		{
			if (core != null)
			{
				core.Dispose();
				core = null;
			}
		}

		/// <summary>
		/// Can be called at any time, and the next relayed event uses the new value. Passing null
		/// stops relaying.
		/// </summary>
		public void SetListener(IRecordEditor editor)
		{
			listener = editor;
		}

		/// <summary>
		/// Reads the code through the FileTransfer view of core, while SetAuthMechanism writes
		/// through SetState2. Like the other plain getters it has no try block, so a PgpException
		/// raised here reaches the caller unwrapped rather than as CryptoException.
		/// </summary>
		public int GetAuthMechanism()
		{
			return ((FileTransfer)core).GetState();
		}

		/// <summary>
		/// Translates the code from GetAuthMechanism using the Auth constants' table. An unknown
		/// code raises PgpException inside the try, and the catch turns it into CryptoException.
		/// For example, 8 produces the message "The Enum value '8' is invalid." A PgpException from
		/// GetAuthMechanism itself is wrapped here too, unlike when the getter is called directly.
		/// </summary>
		public string GetAuthMechanismName()
		{
			try
			{
				int value = GetAuthMechanism();
				switch (value)
				{
				case 0:
					return "USER_PASSWORD";
				case 1:
					return "CRAMMD5";
				case 2:
					return "NTLM";
				case 3:
					return "APOP";
				case 4:
					return "SASLPLAIN";
				case 5:
					return "SASLDIGEST_MD5";
				case 6:
					return "KERBEROS";
				case 7:
					return "XOAUTH2";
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
		/// The code goes to core without any range check in this class. Only a PgpException from
		/// core is translated.
		/// </summary>
		public void SetAuthMechanism(int value)
		{
			try
			{
				core.SetState2(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matching ignores case because the input is upper-cased before the switch. For example,
		/// "cramMd5" becomes "CRAMMD5" and selects code 1. A null or unknown name raises
		/// PgpException, which leaves as CryptoException.
		/// </summary>
		public void SetAuthMechanismName(string value)
		{
			try
			{
				// Checked before ToUpper, which would otherwise throw NullReferenceException and
				// skip the PgpException translation.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "USER_PASSWORD":
					this.SetAuthMechanism(0);
					break;
				case "CRAMMD5":
					this.SetAuthMechanism(1);
					break;
				case "NTLM":
					this.SetAuthMechanism(2);
					break;
				case "APOP":
					this.SetAuthMechanism(3);
					break;
				case "SASLPLAIN":
					this.SetAuthMechanism(4);
					break;
				case "SASLDIGEST_MD5":
					this.SetAuthMechanism(5);
					break;
				case "KERBEROS":
					this.SetAuthMechanism(6);
					break;
				case "XOAUTH2":
					this.SetAuthMechanism(7);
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
		/// The Secret setters hand core.SetKey a new CertificateManager2, and this one hands it
		/// null instead. SetEmptySecret below passes an object built with no arguments.
		/// </summary>
		public void ClearSecret()
		{
			try
			{
				core.SetKey(null);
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
				core.SetKey(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds the certificate object from a single string, which is passed on unchanged.
		/// </summary>
		public void SetSecretText(string value)
		{
			try
			{
				core.SetKey(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The array is cloned first, so later changes to the caller's buffer do not reach the
		/// stored value. A null array is passed on as null.
		/// </summary>
		public void SetSecretBytes(byte[] value)
		{
			try
			{
				core.SetKey(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the store type code, store, password and subject unchanged to the four-argument
		/// CertificateManager2 constructor.
		/// </summary>
		public void SetSecretKeyText(int storeType, string store, string password, string subject)
		{
			try
			{
				core.SetKey(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as SetSecretKeyText with an extra keyPassword, which selects the five-argument
		/// constructor.
		/// </summary>
		public void SetSecretKeyTextWithPass(int storeType, string store, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetKey(new CertificateManager2(storeType, store, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Only the encoded array is cloned. The string arguments are passed as they are.
		/// </summary>
		public void SetSecretKeyBytes(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				core.SetKey(new CertificateManager2(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Here the store itself is a byte array, and it is cloned like every other array argument
		/// before the object is built.
		/// </summary>
		public void SetSecretBlobText(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				core.SetKey(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Combines the cloned store bytes with a subject and keyPassword, which selects the
		/// five-argument constructor.
		/// </summary>
		public void SetSecretBlobTextWithPass(int storeType, byte[] storeData, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetKey(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each array is cloned independently, so either one can be null without affecting the
		/// other.
		/// </summary>
		public void SetSecretBlobBytes(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				core.SetKey(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Session getters call core.GetState() on every call and read the object it returns at
		/// that moment. This class keeps no copy of its own, so results follow whatever core
		/// currently holds.
		/// </summary>
		public string GetSessionText()
		{
			return core.GetState().GetNotAfter();
		}

		/// <summary>
		/// The array is returned exactly as core provides it. Unlike the setters, this getter makes
		/// no clone.
		/// </summary>
		public byte[] GetSessionBytes()
		{
			return core.GetState().GetPublicBytes();
		}

		/// <summary>
		/// Writes key data on the current GetState() object. The clone-or-null rule matches the
		/// Secret setters.
		/// </summary>
		public void SetSessionBytes(byte[] value)
		{
			try
			{
				core.GetState().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The slice is produced by StringHelper.CopyRange from data, offset and length. Any bounds
		/// checking happens in that helper or in SetKeyData, and only PgpException is translated.
		/// </summary>
		public void SetSessionBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetState().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The text goes through StringHelper.GetLatin1Bytes before it is stored as key data.
		/// </summary>
		public void SetSessionText(string value)
		{
			try
			{
				// The conversion used here is StringHelper.GetBytes, and its result is stored
				// through the same SetKeyData call the byte-array setters use.
				core.GetState().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the GetNotBefore member of the current state object.
		/// </summary>
		public string GetSessionLabel()
		{
			return core.GetState().GetNotBefore();
		}

		/// <summary>
		/// GetSessionName and SetSessionName read and write the same ExtKeyUsage member, so they
		/// form a matching pair.
		/// </summary>
		public string GetSessionName()
		{
			return core.GetState().GetExtKeyUsage();
		}

		public void SetSessionName(string value)
		{
			try
			{
				core.GetState().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns whatever GetMd5Fingerprint reports for the current state object.
		/// </summary>
		public string GetSessionFingerprint()
		{
			return core.GetState().GetMd5Fingerprint();
		}

		public string GetSessionHost()
		{
			return core.GetState().GetCommonName();
		}

		public string GetSessionUser()
		{
			return core.GetState().GetPrivateKeyExport();
		}

		/// <summary>
		/// True when the current state object reports HasPrivateKey.
		/// </summary>
		public bool GetSessionFlag()
		{
			return core.GetState().HasPrivateKey();
		}

		public string GetSessionSubject()
		{
			return core.GetState().GetPrivateKeyInfo();
		}

		public string GetSessionIssuer()
		{
			return core.GetState().GetPrivateKeyExportXml();
		}

		/// <summary>
		/// Reads GetKeyAlgorithmName, which is a different member from the SetStorePasswordIfOpen
		/// call that SetSessionSerial makes.
		/// </summary>
		public string GetSessionSerial()
		{
			return core.GetState().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Writes through SetStorePasswordIfOpen, not the GetKeyAlgorithmName member that
		/// GetSessionSerial reads.
		/// </summary>
		public void SetSessionSerial(string value)
		{
			try
			{
				core.GetState().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the integer from GetVersion.
		/// </summary>
		public int GetSessionStatus()
		{
			return core.GetState().GetVersion();
		}

		public string GetSessionAlgorithm()
		{
			return core.GetState().GetSerialNumber();
		}

		public string GetSessionKeyId()
		{
			return core.GetState().GetSignature();
		}

		/// <summary>
		/// Returns the cert data array as core provides it, with no copy made.
		/// </summary>
		public byte[] GetSessionKeyBytes()
		{
			return core.GetState().GetCertData();
		}

		/// <summary>
		/// The cert data counterpart of SetSessionBytes. It follows the same clone-or-null rule but
		/// stores through SetCertData.
		/// </summary>
		public void SetSessionKeyBytes(byte[] value)
		{
			try
			{
				core.GetState().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as SetSessionBytesRange, except the slice from StringHelper.CopyRange becomes cert
		/// data rather than key data.
		/// </summary>
		public void SetSessionKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetState().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the text with StringHelper.GetBytes and stores the result as cert data.
		/// </summary>
		public void SetSessionKeyText(string value)
		{
			try
			{
				core.GetState().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetSessionKeyLabel and SetSessionKeyLabel read and write the same StorePassword member.
		/// </summary>
		public string GetSessionKeyLabel()
		{
			return core.GetState().GetStorePassword();
		}

		public void SetSessionKeyLabel(string value)
		{
			try
			{
				core.GetState().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Store type code of the local certificate. The same table appears for peer, root,
		/// root-peer and the GetPeerCertificate certificate. Adding a code means updating all ten
		/// name switches.
		/// </summary>
		public int GetStoreType()
		{
			// Reads the code from the same GetState() object the Session members use.
			return core.GetState().GetStoreType();
		}

		/// <summary>
		/// Codes 0 to 22 each map to one name, and 99 maps to "AUTO". Codes 23 to 98 and anything
		/// else raise PgpException, which is wrapped as CryptoException. For example, 13 gives
		/// "SSHPUBLIC_KEY_FILE", while 23 gives the message "The Enum value '23' is invalid."
		/// </summary>
		public string GetStoreTypeName()
		{
			try
			{
				int value = GetStoreType();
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
		/// Passes the code straight through. The name table above is not consulted, so an unlisted
		/// code is accepted here and only fails later in GetStoreTypeName.
		/// </summary>
		public void SetStoreType(int value)
		{
			try
			{
				core.GetState().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The reverse of GetStoreTypeName, with matching that ignores case. For example, "auto"
		/// selects 99 and "pfxBlob" selects 3. Every matched name goes through SetStoreType, so a
		/// name and a number take the same path to core.
		/// </summary>
		public void SetStoreTypeName(string value)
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
					SetStoreType(0);
					break;
				case "MACHINE":
					SetStoreType(1);
					break;
				case "PFXFILE":
					SetStoreType(2);
					break;
				case "PFXBLOB":
					SetStoreType(3);
					break;
				case "JKSFILE":
					SetStoreType(4);
					break;
				case "JKSBLOB":
					SetStoreType(5);
					break;
				case "PEMKEY_FILE":
					SetStoreType(6);
					break;
				case "PEMKEY_BLOB":
					SetStoreType(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetStoreType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetStoreType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetStoreType(10);
					break;
				case "P7BFILE":
					SetStoreType(11);
					break;
				case "P7BBLOB":
					SetStoreType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetStoreType(13);
					break;
				case "PPKFILE":
					SetStoreType(14);
					break;
				case "PPKBLOB":
					SetStoreType(15);
					break;
				case "XMLFILE":
					SetStoreType(16);
					break;
				case "XMLBLOB":
					SetStoreType(17);
					break;
				case "JWKFILE":
					SetStoreType(18);
					break;
				case "JWKBLOB":
					SetStoreType(19);
					break;
				case "SECURITY_KEY":
					SetStoreType(20);
					break;
				case "BCFKSFILE":
					SetStoreType(21);
					break;
				case "BCFKSBLOB":
					SetStoreType(22);
					break;
				case "AUTO":
					SetStoreType(99);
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
		/// Reads GetSubjectNameText, while SetStoreLocation writes SetKeyAlias on the same state
		/// object.
		/// </summary>
		public string GetStoreLocation()
		{
			return core.GetState().GetSubjectNameText();
		}

		/// <summary>
		/// Writes through SetKeyAlias, not the GetSubjectNameText member that GetStoreLocation
		/// reads.
		/// </summary>
		public void SetStoreLocation(string value)
		{
			try
			{
				core.GetState().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Store getters from here to GetStoreProvider each return one string member of the
		/// current state object.
		/// </summary>
		public string GetStorePath()
		{
			return core.GetState().GetSubjectAltNames();
		}

		public string GetStoreOwner()
		{
			return core.GetState().GetSubjectKeyHash();
		}

		public string GetStoreAlias()
		{
			return core.GetState().GetSubjectText();
		}

		public string GetStoreProvider()
		{
			return core.GetState().GetIssuerHash();
		}

		/// <summary>
		/// Reads the key usage name. SetStoreScope writes the same member.
		/// </summary>
		public string GetStoreScope()
		{
			return core.GetState().GetKeyUsageName();
		}

		public void SetStoreScope(string value)
		{
			try
			{
				core.GetState().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The count is the state object's key usage flags integer, which both directions pass
		/// unchanged.
		/// </summary>
		public int GetStoreCount()
		{
			return core.GetState().GetKeyUsageFlags();
		}

		public void SetStoreCount(int value)
		{
			try
			{
				core.GetState().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the signature algorithm from the state object.
		/// </summary>
		public string GetStoreHandle()
		{
			return core.GetState().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Unlike the other Store setters, this one does not touch the GetState() object. It sends
		/// the value through core.SendRawCommand.
		/// </summary>
		public void SetStoreHandle(string value)
		{
			try
			{
				core.SendRawCommand(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The open state is core's connection state: the getter asks IsConnected, and SetStoreOpen
		/// passes its flag to ConnectInternal.
		/// </summary>
		public bool GetStoreOpen()
		{
			return core.IsConnected();
		}

		/// <summary>
		/// A PgpException from ConnectInternal reaches the caller as CryptoException.
		/// </summary>
		public void SetStoreOpen(bool value)
		{
			try
			{
				core.ConnectInternal(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The proxy members below read core.GetProxySettings() on every call. This method and
		/// SetStoreEmptySecret are the only ones here that give core a proxy settings value: null
		/// here, and a new FirewallSettings there.
		/// </summary>
		public void ClearStoreSecret()
		{
			try
			{
				core.SetProxySettings(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetStoreEmptySecret()
		{
			try
			{
				core.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The enabled flag is the settings' auto-detect flag.
		/// </summary>
		public bool GetProxyEnabled()
		{
			return core.GetProxySettings().IsAutoDetect();
		}

		public void SetProxyEnabled(bool value)
		{
			try
			{
				core.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetProxyType()
		{
			return core.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// Valid codes are 0 to 3 and 10. For example, a stored 10 gives "SOCKS4A", while 5 raises
		/// PgpException, which leaves as CryptoException.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int value = GetProxyType();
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

		public void SetProxyType(int value)
		{
			try
			{
				core.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Ignores case, so "Socks4a" selects 10. As in the other name setters, null is rejected
		/// before ToUpper is called.
		/// </summary>
		public void SetProxyTypeName(string value)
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
			return core.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string value)
		{
			try
			{
				core.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetProxyUser and SetProxyUser use the settings' password members, while the
		/// ProxyPassword pair below uses its user members.
		/// </summary>
		public string GetProxyUser()
		{
			return core.GetProxySettings().GetPassword();
		}

		public void SetProxyUser(string value)
		{
			try
			{
				core.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the port integer from the proxy settings. SetProxyPort writes it unchanged.
		/// </summary>
		public int GetProxyPort()
		{
			return core.GetProxySettings().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try
			{
				core.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetUser on the proxy settings, and SetProxyPassword writes SetUser.
		/// </summary>
		public string GetProxyPassword()
		{
			return core.GetProxySettings().GetUser();
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				core.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Asks the Pop3Session view of core whether it is ready. Finish calls the same-named
		/// IsReady on core directly and discards the result.
		/// </summary>
		public bool GetConnectionOpen()
		{
			return ((Pop3Session)core).IsReady();
		}

		/// <summary>
		/// Shares the IncludeHeaders value with SetConnectionFlag. The constructor starts it at
		/// false.
		/// </summary>
		public bool IsConnectionReady()
		{
			return core.GetIncludeHeaders();
		}

		public void SetConnectionFlag(bool value)
		{
			try
			{
				core.SetIncludeHeaders(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Through the FileTransfer view, GetRecordFile returns a string. This is distinct from
		/// core.GetRecordFile() in the Peer members, which returns a certificate object.
		/// </summary>
		public string GetConnectionVersion()
		{
			return ((FileTransfer)core).GetRecordFile();
		}

		/// <summary>
		/// The banner is core's local host value, read and written through GetLocalHost and
		/// SetLocalHost.
		/// </summary>
		public string GetConnectionBanner()
		{
			return core.GetLocalHost();
		}

		public void SetConnectionBanner(string value)
		{
			try
			{
				core.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetConnectionState, while SetConnectionTimeout writes SetTimeout. The
		/// TimeoutSeconds members belong to the KeepAliveInterval pair instead.
		/// </summary>
		public int GetConnectionTimeout()
		{
			return core.GetConnectionState();
		}

		public void SetConnectionTimeout(int value)
		{
			try
			{
				core.SetTimeout(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The charset is core's host value. The constructor writes it through the same SetHost
		/// call.
		/// </summary>
		public string GetConnectionCharset()
		{
			return core.GetHost();
		}

		public void SetConnectionCharset(string value)
		{
			try
			{
				core.SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Backed by the retrieve limit, which the constructor starts at 0.
		/// </summary>
		public int GetConnectionLimit()
		{
			return core.GetRetrieveLimit();
		}

		public void SetConnectionLimit(int value)
		{
			try
			{
				core.SetRetrieveLimit(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the body bytes array as core provides it, without a clone.
		/// </summary>
		public byte[] GetConnectionBlob()
		{
			return core.GetBodyBytes();
		}

		public string GetConnectionHostName()
		{
			return core.GetCc();
		}

		/// <summary>
		/// Returns core's message count.
		/// </summary>
		public int GetConnectionPort()
		{
			return core.GetMessageCount();
		}

		public string GetConnectionPath()
		{
			return core.GetDate();
		}

		/// <summary>
		/// Each call runs core.StartTimeoutClock() and returns its result, so reading this value
		/// also invokes that method.
		/// </summary>
		public bool IsConnectionSecure()
		{
			return core.StartTimeoutClock();
		}

		public string GetConnectionSubject()
		{
			return core.GetFrom();
		}

		/// <summary>
		/// Counts the collection returned by core.GetHeaders(). The indexed header members fetch
		/// the collection again on every call.
		/// </summary>
		public int GetHeaderCount()
		{
			return core.GetHeaders().Count;
		}

		/// <summary>
		/// Casts the element at index to TextAccumulator. An element of another type throws
		/// InvalidCastException, which is not translated.
		/// </summary>
		public string GetHeaderName(int index)
		{
			return ((TextAccumulator)core.GetHeaders()[index]).GetPrefix();
		}

		/// <summary>
		/// Changes only the prefix of the element at index. The collection is not added to or
		/// reordered.
		/// </summary>
		public void SetHeaderName(int index, string value)
		{
			try
			{
				((TextAccumulator)core.GetHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The header value is the element's content, while its name is the prefix.
		/// </summary>
		public string GetHeaderValue(int index)
		{
			return ((TextAccumulator)core.GetHeaders()[index]).GetContent();
		}

		/// <summary>
		/// Changes the content of the element at index. Only PgpException is translated, so a
		/// failed cast escapes as InvalidCastException.
		/// </summary>
		public void SetHeaderValue(int index, string value)
		{
			try
			{
				((TextAccumulator)core.GetHeaders()[index]).SetContent(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns core's headers text, not a state code.
		/// </summary>
		public string GetConnectionState()
		{
			return core.GetHeadersText();
		}

		/// <summary>
		/// Backed by the message index, which the constructor starts at 1.
		/// </summary>
		public int GetConnectionRetries()
		{
			return core.GetMessageIndex();
		}

		public void SetConnectionRetries(int value)
		{
			try
			{
				core.SetMessageIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Counts core.GetRecipients(). The indexed Option members cast each element to
		/// NamedReference.
		/// </summary>
		public int GetOptionCount()
		{
			return core.GetRecipients().Count;
		}

		/// <summary>
		/// The option name is the recipient's address, its value the label, its label the comment,
		/// and its number the kind.
		/// </summary>
		public string GetOptionName(int index)
		{
			return ((NamedReference)core.GetRecipients()[index]).GetAddress();
		}

		/// <summary>
		/// Writes the address of the recipient at index. A non-NamedReference element fails the
		/// cast with InvalidCastException.
		/// </summary>
		public void SetOptionName(int index, string value)
		{
			try
			{
				((NamedReference)core.GetRecipients()[index]).SetAddress(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetOptionValue(int index)
		{
			return ((NamedReference)core.GetRecipients()[index]).GetLabel();
		}

		public void SetOptionValue(int index, string value)
		{
			try
			{
				((NamedReference)core.GetRecipients()[index]).SetLabel(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetOptionLabel(int index)
		{
			return ((NamedReference)core.GetRecipients()[index]).GetComment();
		}

		public void SetOptionLabel(int index, string value)
		{
			try
			{
				((NamedReference)core.GetRecipients()[index]).SetComment(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The kind integer is passed through unchanged in both directions.
		/// </summary>
		public int GetOptionNumber(int index)
		{
			return ((NamedReference)core.GetRecipients()[index]).GetKind();
		}

		public void SetOptionNumber(int index, int value)
		{
			try
			{
				((NamedReference)core.GetRecipients()[index]).SetKind(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetReplyTo, while SetTransferMode writes through ParseLong.
		/// </summary>
		public string GetTransferMode()
		{
			return core.GetReplyTo();
		}

		/// <summary>
		/// Each call runs core.CleanSession() and returns its bool.
		/// </summary>
		public bool IsTransferActive()
		{
			return core.CleanSession();
		}

		/// <summary>
		/// The Transfer getters here each return one core value: message size, subject, body, To,
		/// unique id and password.
		/// </summary>
		public int GetTransferSize()
		{
			return core.GetMessageSize();
		}

		public string GetTransferName()
		{
			return core.GetSubject();
		}

		public string GetTransferPath()
		{
			return core.GetMessageBody();
		}

		public string GetTransferStatus()
		{
			return core.GetTo();
		}

		public string GetTransferOwner()
		{
			return core.GetUniqueId();
		}

		public string GetTransferTarget()
		{
			return core.GetPassword();
		}

		/// <summary>
		/// Sends the value to core.ParseLong, the same call the constructor makes during setup.
		/// </summary>
		public void SetTransferMode(string value)
		{
			try
			{
				core.ParseLong(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Peer certificate setters go through core.SetPublicKey, and this one passes null.
		/// </summary>
		public void ClearPeerSecret()
		{
			try
			{
				core.SetPublicKey(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Gives SetPublicKey a certificate built with no arguments.
		/// </summary>
		public void SetPeerEmptySecret()
		{
			try
			{
				core.SetPublicKey(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerSecretText(string value)
		{
			try
			{
				core.SetPublicKey(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the array before building the certificate, so the caller's buffer stays separate
		/// from the stored one.
		/// </summary>
		public void SetPeerSecretBytes(byte[] value)
		{
			try
			{
				core.SetPublicKey(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store-based Peer setters mirror the Secret group's overloads but target
		/// SetPublicKey.
		/// </summary>
		public void SetPeerKeyText(int storeType, string store, string password, string subject)
		{
			try
			{
				core.SetPublicKey(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerKeyTextWithPass(int storeType, string store, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetPublicKey(new CertificateManager2(storeType, store, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerKeyBytes(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				core.SetPublicKey(new CertificateManager2(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerBlobText(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				core.SetPublicKey(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerBlobTextWithPass(int storeType, byte[] storeData, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetPublicKey(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerBlobBytes(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				// Clones both arrays independently before building the peer certificate.
				core.SetPublicKey(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Peer getters read core.GetRecordFile() on every call and return one member of that
		/// object.
		/// </summary>
		public string GetPeerText()
		{
			return core.GetRecordFile().GetNotAfter();
		}

		public byte[] GetPeerBytes()
		{
			return core.GetRecordFile().GetPublicBytes();
		}

		/// <summary>
		/// Replaces the key data of the current GetRecordFile() object. A null array is passed on
		/// as null.
		/// </summary>
		public void SetPeerBytes(byte[] value)
		{
			try
			{
				core.GetRecordFile().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the CopyRange slice of data as key data on the peer object.
		/// </summary>
		public void SetPeerBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetRecordFile().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.GetBytes before storing the result as key data.
		/// </summary>
		public void SetPeerTextValue(string value)
		{
			try
			{
				core.GetRecordFile().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPeerLabel()
		{
			return core.GetRecordFile().GetNotBefore();
		}

		/// <summary>
		/// GetPeerName and SetPeerName both use the ExtKeyUsage member.
		/// </summary>
		public string GetPeerName()
		{
			return core.GetRecordFile().GetExtKeyUsage();
		}

		public void SetPeerName(string value)
		{
			try
			{
				core.GetRecordFile().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPeerFingerprint()
		{
			return core.GetRecordFile().GetMd5Fingerprint();
		}

		public string GetPeerHost()
		{
			return core.GetRecordFile().GetCommonName();
		}

		public string GetPeerUser()
		{
			return core.GetRecordFile().GetPrivateKeyExport();
		}

		/// <summary>
		/// True when the peer object reports HasPrivateKey.
		/// </summary>
		public bool IsPeerFlag()
		{
			return core.GetRecordFile().HasPrivateKey();
		}

		public string GetPeerSubject()
		{
			return core.GetRecordFile().GetPrivateKeyInfo();
		}

		public string GetPeerIssuer()
		{
			return core.GetRecordFile().GetPrivateKeyExportXml();
		}

		public string GetPeerSerial()
		{
			return core.GetRecordFile().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Writes through SetStorePasswordIfOpen, while GetPeerSerial reads GetKeyAlgorithmName.
		/// </summary>
		public void SetPeerSerial(string value)
		{
			try
			{
				core.GetRecordFile().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPeerStatus()
		{
			return core.GetRecordFile().GetVersion();
		}

		public string GetPeerAlgorithm()
		{
			return core.GetRecordFile().GetSerialNumber();
		}

		public string GetPeerKeyId()
		{
			return core.GetRecordFile().GetSignature();
		}

		public byte[] GetPeerKeyBytes()
		{
			return core.GetRecordFile().GetCertData();
		}

		/// <summary>
		/// Stores a clone of the array as cert data, or null if the array is null.
		/// </summary>
		public void SetPeerKeyBytesValue(byte[] value)
		{
			try
			{
				core.GetRecordFile().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetRecordFile().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPeerKeyText(string value)
		{
			try
			{
				core.GetRecordFile().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetPeerKeyLabel and SetPeerKeyLabel both use the StorePassword member.
		/// </summary>
		public string GetPeerKeyLabel()
		{
			return core.GetRecordFile().GetStorePassword();
		}

		public void SetPeerKeyLabel(string value)
		{
			try
			{
				core.GetRecordFile().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the peer object's store type code.
		/// </summary>
		public int GetPeerStoreType()
		{
			return core.GetRecordFile().GetStoreType();
		}

		/// <summary>
		/// Uses the same store-type table as GetStoreTypeName, applied to the GetRecordFile()
		/// object. For example, 99 gives "AUTO".
		/// </summary>
		public string GetPeerStoreTypeName()
		{
			try
			{
				int value = GetPeerStoreType();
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

		public void SetPeerStoreType(int value)
		{
			try
			{
				core.GetRecordFile().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Translates names case-insensitively through SetPeerStoreType. For example, "jwkblob"
		/// selects 19.
		/// </summary>
		public void SetPeerStoreTypeName(string value)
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
					SetPeerStoreType(0);
					break;
				case "MACHINE":
					SetPeerStoreType(1);
					break;
				case "PFXFILE":
					SetPeerStoreType(2);
					break;
				case "PFXBLOB":
					SetPeerStoreType(3);
					break;
				case "JKSFILE":
					SetPeerStoreType(4);
					break;
				case "JKSBLOB":
					SetPeerStoreType(5);
					break;
				case "PEMKEY_FILE":
					SetPeerStoreType(6);
					break;
				case "PEMKEY_BLOB":
					SetPeerStoreType(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetPeerStoreType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetPeerStoreType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetPeerStoreType(10);
					break;
				case "P7BFILE":
					SetPeerStoreType(11);
					break;
				case "P7BBLOB":
					SetPeerStoreType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetPeerStoreType(13);
					break;
				case "PPKFILE":
					SetPeerStoreType(14);
					break;
				case "PPKBLOB":
					SetPeerStoreType(15);
					break;
				case "XMLFILE":
					SetPeerStoreType(16);
					break;
				case "XMLBLOB":
					SetPeerStoreType(17);
					break;
				case "JWKFILE":
					SetPeerStoreType(18);
					break;
				case "JWKBLOB":
					SetPeerStoreType(19);
					break;
				case "SECURITY_KEY":
					SetPeerStoreType(20);
					break;
				case "BCFKSFILE":
					SetPeerStoreType(21);
					break;
				case "BCFKSBLOB":
					SetPeerStoreType(22);
					break;
				case "AUTO":
					SetPeerStoreType(99);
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
		/// Reads GetSubjectNameText, while SetPeerStoreLocation writes SetKeyAlias.
		/// </summary>
		public string GetPeerStoreLocation()
		{
			return core.GetRecordFile().GetSubjectNameText();
		}

		public void SetPeerStoreLocation(string value)
		{
			try
			{
				core.GetRecordFile().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPeerStorePath()
		{
			return core.GetRecordFile().GetSubjectAltNames();
		}

		public string GetPeerStoreOwner()
		{
			return core.GetRecordFile().GetSubjectKeyHash();
		}

		public string GetPeerStoreAlias()
		{
			return core.GetRecordFile().GetSubjectText();
		}

		public string GetPeerStoreProvider()
		{
			return core.GetRecordFile().GetIssuerHash();
		}

		public string GetPeerStoreScope()
		{
			return core.GetRecordFile().GetKeyUsageName();
		}

		public void SetPeerStoreScope(string value)
		{
			try
			{
				core.GetRecordFile().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The key usage flags integer is passed unchanged in both directions.
		/// </summary>
		public int GetPeerStoreCount()
		{
			return core.GetRecordFile().GetKeyUsageFlags();
		}

		public void SetPeerStoreCount(int value)
		{
			try
			{
				core.GetRecordFile().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Peer group has a getter for the signature algorithm but no matching setter.
		/// </summary>
		public string GetPeerStoreHandle()
		{
			return core.GetRecordFile().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The Item members index into core.AttachCurrentThread(), which is called again on every
		/// access. The count and later indexed calls each fetch the list separately.
		/// </summary>
		public int GetItemCount()
		{
			return core.AttachCurrentThread().Count;
		}

		/// <summary>
		/// Casts the element at index to CertificateManager2. Another element type throws
		/// InvalidCastException, and the getters have no try block.
		/// </summary>
		public string GetItemText(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetNotAfter();
		}

		public byte[] GetItemBytes(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetPublicBytes();
		}

		/// <summary>
		/// Decodes the item's public bytes with the encoding named by core.GetEncodingName(), read
		/// at each call. A PgpException from either step is wrapped as CryptoException.
		/// </summary>
		public string GetItemDecrypted(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)core.AttachCurrentThread()[index]).GetPublicBytes(), core.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Replaces the item's key data with a clone of value, or with null if value is null.
		/// </summary>
		public void SetItemBytes(int index, byte[] value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the CopyRange slice of data on the item at index.
		/// </summary>
		public void SetItemBytesRange(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.GetBytes before storing the result as key data.
		/// </summary>
		public void SetItemText(int index, string value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetNotBefore. SetItemLabel below writes SetExtKeyUsage, the member that
		/// GetItemName reads.
		/// </summary>
		public string GetItemLabel(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetNotBefore();
		}

		public string GetItemName(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetExtKeyUsage();
		}

		/// <summary>
		/// Writes ExtKeyUsage, so its effect appears in GetItemName.
		/// </summary>
		public void SetItemLabel(int index, string value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetItemFingerprint(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetMd5Fingerprint();
		}

		public string GetItemHost(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetCommonName();
		}

		public string GetItemUser(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetPrivateKeyExport();
		}

		/// <summary>
		/// True when the item at index reports HasPrivateKey.
		/// </summary>
		public bool IsItemFlag(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).HasPrivateKey();
		}

		public string GetItemSubject(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetPrivateKeyInfo();
		}

		public string GetItemIssuer(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetPrivateKeyExportXml();
		}

		public string GetItemSerial(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetKeyAlgorithmName();
		}

		/// <summary>
		/// Writes through SetStorePasswordIfOpen on the item at index.
		/// </summary>
		public void SetItemSerial(int index, string value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetItemStatus(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetVersion();
		}

		public string GetItemAlgorithm(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetSerialNumber();
		}

		public string GetItemKeyId(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetSignature();
		}

		public byte[] GetItemKeyBytes(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetCertData();
		}

		/// <summary>
		/// Like GetItemDecrypted, but decodes the cert data rather than the public bytes.
		/// </summary>
		public string GetItemKeyDecrypted(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)core.AttachCurrentThread()[index]).GetCertData(), core.GetEncodingName());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores a clone as cert data on the item at index.
		/// </summary>
		public void SetItemKeyBytes(int index, byte[] value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetItemKeyBytesRange(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetItemKeyText(int index, string value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetItemKeyLabel and SetItemKeyLabel both use the item's StorePassword member.
		/// </summary>
		public string GetItemKeyLabel(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetStorePassword();
		}

		public void SetItemKeyLabel(int index, string value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Items expose the store type only as a code, and there are no name-translating members
		/// for them.
		/// </summary>
		public int GetItemKeyType(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetStoreType();
		}

		/// <summary>
		/// The code is passed unchanged, with no check against the store-type table.
		/// </summary>
		public void SetItemKeyType(int index, int value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetSubjectNameText, while SetItemKeyLocation writes SetKeyAlias.
		/// </summary>
		public string GetItemKeyLocation(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetSubjectNameText();
		}

		public void SetItemKeyLocation(int index, string value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetItemKeyPath(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetSubjectAltNames();
		}

		public string GetItemKeyOwner(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetSubjectKeyHash();
		}

		public string GetItemKeyAlias(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetSubjectText();
		}

		public string GetItemKeyProvider(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetIssuerHash();
		}

		public string GetItemKeyScope(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetKeyUsageName();
		}

		public void SetItemKeyScope(int index, string value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The key usage flags of the item at index, passed unchanged in both directions.
		/// </summary>
		public int GetItemKeyCount(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetKeyUsageFlags();
		}

		public void SetItemKeyCount(int index, int value)
		{
			try
			{
				((CertificateManager2)core.AttachCurrentThread()[index]).SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetItemKeyHandle(int index)
		{
			return ((CertificateManager2)core.AttachCurrentThread()[index]).GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads GetLocalPath, while SetRootName writes SetThreadCulture. The constructor seeds
		/// that value with "SHA256" through the same call.
		/// </summary>
		public string GetRootName()
		{
			return core.GetLocalPath();
		}

		public void SetRootName(string value)
		{
			try
			{
				core.SetThreadCulture(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Root group sets its certificate through SetTrustedCertificate. Passing null clears
		/// it, after which the Root getters that read GetTrustedCertificate() throw
		/// NullReferenceException.
		/// </summary>
		public void ClearRootSecret()
		{
			try
			{
				// Passes null to SetTrustedCertificate. SetRootEmptySecret below passes a
				// certificate built with no arguments instead.
				core.SetTrustedCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootEmptySecret()
		{
			try
			{
				core.SetTrustedCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Root setters mirror the Secret overloads but target SetTrustedCertificate.
		/// </summary>
		public void SetRootSecretText(string value)
		{
			try
			{
				core.SetTrustedCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootSecretBytes(byte[] value)
		{
			try
			{
				// Clones the array before building the trusted certificate.
				core.SetTrustedCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootKeyText(int storeType, string store, string password, string subject)
		{
			try
			{
				core.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootKeyTextWithPass(int storeType, string store, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootKeyBytes(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				// Only the encoded array is cloned. The store, password and type code are passed
				// as they are.
				core.SetTrustedCertificate(new CertificateManager2(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootBlobText(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				core.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootBlobTextWithPass(int storeType, byte[] storeData, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootBlobBytes(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				// Clones both arrays independently.
				core.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Root getters read the certificate that GetTrustedCertificate() returns.
		/// </summary>
		public string GetRootText()
		{
			// Like the other plain getters, this one has no try block, so a PgpException here
			// reaches the caller unwrapped.
			return core.GetTrustedCertificate().GetNotAfter();
		}

		public byte[] GetRootBytes()
		{
			return core.GetTrustedCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Replaces the key data of the trusted certificate with a clone, or with null.
		/// </summary>
		public void SetRootBytes(byte[] value)
		{
			try
			{
				core.GetTrustedCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the CopyRange slice of data as key data.
		/// </summary>
		public void SetRootBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.GetBytes before storing the result.
		/// </summary>
		public void SetRootTextValue(string value)
		{
			try
			{
				core.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootLabel()
		{
			return core.GetTrustedCertificate().GetNotBefore();
		}

		/// <summary>
		/// GetRootDisplayName and SetRootDisplayName share the ExtKeyUsage member.
		/// </summary>
		public string GetRootDisplayName()
		{
			return core.GetTrustedCertificate().GetExtKeyUsage();
		}

		public void SetRootDisplayName(string value)
		{
			try
			{
				core.GetTrustedCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootFingerprint()
		{
			return core.GetTrustedCertificate().GetMd5Fingerprint();
		}

		public string GetRootHost()
		{
			return core.GetTrustedCertificate().GetCommonName();
		}

		public string GetRootUser()
		{
			return core.GetTrustedCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// True when the trusted certificate reports HasPrivateKey.
		/// </summary>
		public bool IsRootFlag()
		{
			return core.GetTrustedCertificate().HasPrivateKey();
		}

		public string GetRootSubject()
		{
			return core.GetTrustedCertificate().GetPrivateKeyInfo();
		}

		public string GetRootIssuer()
		{
			return core.GetTrustedCertificate().GetPrivateKeyExportXml();
		}

		public string GetRootSerial()
		{
			return core.GetTrustedCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Writes through SetStorePasswordIfOpen, while GetRootSerial reads GetKeyAlgorithmName.
		/// </summary>
		public void SetRootSerial(string value)
		{
			try
			{
				core.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetRootStatus()
		{
			return core.GetTrustedCertificate().GetVersion();
		}

		public string GetRootAlgorithm()
		{
			return core.GetTrustedCertificate().GetSerialNumber();
		}

		public string GetRootKeyId()
		{
			return core.GetTrustedCertificate().GetSignature();
		}

		public byte[] GetRootKeyBytes()
		{
			return core.GetTrustedCertificate().GetCertData();
		}

		/// <summary>
		/// Stores a clone as cert data, or null.
		/// </summary>
		public void SetRootKeyBytesValue(byte[] value)
		{
			try
			{
				core.GetTrustedCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootKeyTextValue(string value)
		{
			try
			{
				core.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both directions use the StorePassword member.
		/// </summary>
		public string GetRootKeyLabel()
		{
			return core.GetTrustedCertificate().GetStorePassword();
		}

		public void SetRootKeyLabelValue(string value)
		{
			try
			{
				core.GetTrustedCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the trusted certificate's store type code.
		/// </summary>
		public int GetRootStoreType()
		{
			return core.GetTrustedCertificate().GetStoreType();
		}

		/// <summary>
		/// Same store-type table as GetStoreTypeName, applied to the certificate from
		/// GetTrustedCertificate().
		/// </summary>
		public string GetRootStoreTypeName()
		{
			try
			{
				// The code comes through GetRootStoreType, so a PgpException raised while reading
				// it is also wrapped by the catch below.
				int value = GetRootStoreType();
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

		public void SetRootStoreType(int value)
		{
			try
			{
				core.GetTrustedCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Translates names case-insensitively through SetRootStoreType. For example, "machine"
		/// selects 1.
		/// </summary>
		public void SetRootStoreTypeName(string value)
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
					SetRootStoreType(0);
					break;
				case "MACHINE":
					SetRootStoreType(1);
					break;
				case "PFXFILE":
					SetRootStoreType(2);
					break;
				case "PFXBLOB":
					SetRootStoreType(3);
					break;
				case "JKSFILE":
					SetRootStoreType(4);
					break;
				case "JKSBLOB":
					SetRootStoreType(5);
					break;
				case "PEMKEY_FILE":
					SetRootStoreType(6);
					break;
				case "PEMKEY_BLOB":
					SetRootStoreType(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetRootStoreType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetRootStoreType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetRootStoreType(10);
					break;
				case "P7BFILE":
					SetRootStoreType(11);
					break;
				case "P7BBLOB":
					SetRootStoreType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetRootStoreType(13);
					break;
				case "PPKFILE":
					SetRootStoreType(14);
					break;
				case "PPKBLOB":
					SetRootStoreType(15);
					break;
				case "XMLFILE":
					SetRootStoreType(16);
					break;
				case "XMLBLOB":
					SetRootStoreType(17);
					break;
				case "JWKFILE":
					SetRootStoreType(18);
					break;
				case "JWKBLOB":
					SetRootStoreType(19);
					break;
				case "SECURITY_KEY":
					SetRootStoreType(20);
					break;
				case "BCFKSFILE":
					SetRootStoreType(21);
					break;
				case "BCFKSBLOB":
					SetRootStoreType(22);
					break;
				case "AUTO":
					SetRootStoreType(99);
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
		/// Reads GetSubjectNameText, while SetRootStoreLocation writes SetKeyAlias.
		/// </summary>
		public string GetRootStoreLocation()
		{
			return core.GetTrustedCertificate().GetSubjectNameText();
		}

		public void SetRootStoreLocation(string value)
		{
			try
			{
				core.GetTrustedCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootStorePath()
		{
			return core.GetTrustedCertificate().GetSubjectAltNames();
		}

		public string GetRootStoreOwner()
		{
			return core.GetTrustedCertificate().GetSubjectKeyHash();
		}

		public string GetRootStoreAlias()
		{
			return core.GetTrustedCertificate().GetSubjectText();
		}

		public string GetRootStoreProvider()
		{
			return core.GetTrustedCertificate().GetIssuerHash();
		}

		public string GetRootStoreScope()
		{
			return core.GetTrustedCertificate().GetKeyUsageName();
		}

		public void SetRootStoreScope(string value)
		{
			try
			{
				core.GetTrustedCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Key usage flags are passed unchanged in both directions.
		/// </summary>
		public int GetRootStoreCount()
		{
			return core.GetTrustedCertificate().GetKeyUsageFlags();
		}

		public void SetRootStoreCount(int value)
		{
			try
			{
				core.GetTrustedCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Root group reads the signature algorithm but has no setter for it.
		/// </summary>
		public string GetRootStoreHandle()
		{
			return core.GetTrustedCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The RootPeer certificate setters go through core.SetServerCertificate, and this one
		/// passes null.
		/// </summary>
		public void ClearRootPeerSecret()
		{
			try
			{
				core.SetServerCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Gives SetServerCertificate a certificate built with no arguments.
		/// </summary>
		public void SetRootPeerEmptySecret()
		{
			try
			{
				core.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerSecretText(string value)
		{
			try
			{
				core.SetServerCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerSecretBytes(byte[] value)
		{
			try
			{
				// Clones the array before building the server certificate.
				core.SetServerCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerKeyText(int storeType, string store, string password, string subject)
		{
			try
			{
				// The store-based RootPeer setters mirror the Secret overloads but target
				// SetServerCertificate.
				core.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerKeyTextWithPass(int storeType, string store, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerKeyBytes(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				core.SetServerCertificate(new CertificateManager2(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerBlobText(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				core.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerBlobTextWithPass(int storeType, byte[] storeData, string password, string subject, string keyPassword)
		{
			try
			{
				core.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, subject, keyPassword));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerBlobBytes(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				// Clones both arrays independently.
				core.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The RootPeer getters read core.GetServerCertificate() on every call.
		/// </summary>
		public string GetRootPeerText()
		{
			return core.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetRootPeerBytes()
		{
			return core.GetServerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Replaces the server certificate's key data with a clone, or with null.
		/// </summary>
		public void SetRootPeerBytes(byte[] value)
		{
			try
			{
				core.GetServerCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the CopyRange slice as key data.
		/// </summary>
		public void SetRootPeerBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.GetBytes before storing the result.
		/// </summary>
		public void SetRootPeerTextValue(string value)
		{
			try
			{
				core.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerLabel()
		{
			return core.GetServerCertificate().GetNotBefore();
		}

		/// <summary>
		/// GetRootPeerName and SetRootPeerName share the ExtKeyUsage member.
		/// </summary>
		public string GetRootPeerName()
		{
			return core.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetRootPeerName(string value)
		{
			try
			{
				core.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerFingerprint()
		{
			return core.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetRootPeerHost()
		{
			return core.GetServerCertificate().GetCommonName();
		}

		public string GetRootPeerUser()
		{
			return core.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool IsRootPeerFlag()
		{
			return core.GetServerCertificate().HasPrivateKey();
		}

		public string GetRootPeerSubject()
		{
			return core.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetRootPeerIssuer()
		{
			return core.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetRootPeerSerial()
		{
			return core.GetServerCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Writes through SetStorePasswordIfOpen, while GetRootPeerSerial reads
		/// GetKeyAlgorithmName.
		/// </summary>
		public void SetRootPeerSerial(string value)
		{
			try
			{
				core.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetRootPeerStatus()
		{
			return core.GetServerCertificate().GetVersion();
		}

		public string GetRootPeerAlgorithm()
		{
			return core.GetServerCertificate().GetSerialNumber();
		}

		public string GetRootPeerKeyId()
		{
			return core.GetServerCertificate().GetSignature();
		}

		public byte[] GetRootPeerKeyBytes()
		{
			return core.GetServerCertificate().GetCertData();
		}

		/// <summary>
		/// Stores a clone as cert data, or null.
		/// </summary>
		public void SetRootPeerKeyBytesValue(byte[] value)
		{
			try
			{
				core.GetServerCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerKeyBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerKeyTextValue(string value)
		{
			try
			{
				core.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both directions use the StorePassword member.
		/// </summary>
		public string GetRootPeerKeyLabel()
		{
			return core.GetServerCertificate().GetStorePassword();
		}

		public void SetRootPeerKeyLabelValue(string value)
		{
			try
			{
				core.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetRootPeerStoreType()
		{
			return core.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same store-type table, applied to the server certificate's code.
		/// </summary>
		public string GetRootPeerStoreTypeName()
		{
			try
			{
				int value = GetRootPeerStoreType();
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

		public void SetRootPeerStoreType(int value)
		{
			try
			{
				core.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Translates names case-insensitively through SetRootPeerStoreType. For example, "ppkfile"
		/// selects 14.
		/// </summary>
		public void SetRootPeerStoreTypeName(string value)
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
					this.SetRootPeerStoreType(0);
					break;
				case "MACHINE":
					this.SetRootPeerStoreType(1);
					break;
				case "PFXFILE":
					this.SetRootPeerStoreType(2);
					break;
				case "PFXBLOB":
					this.SetRootPeerStoreType(3);
					break;
				case "JKSFILE":
					this.SetRootPeerStoreType(4);
					break;
				case "JKSBLOB":
					this.SetRootPeerStoreType(5);
					break;
				case "PEMKEY_FILE":
					this.SetRootPeerStoreType(6);
					break;
				case "PEMKEY_BLOB":
					this.SetRootPeerStoreType(7);
					break;
				case "PUBLIC_KEY_FILE":
					this.SetRootPeerStoreType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					this.SetRootPeerStoreType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetRootPeerStoreType(10);
					break;
				case "P7BFILE":
					this.SetRootPeerStoreType(11);
					break;
				case "P7BBLOB":
					this.SetRootPeerStoreType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					this.SetRootPeerStoreType(13);
					break;
				case "PPKFILE":
					this.SetRootPeerStoreType(14);
					break;
				case "PPKBLOB":
					this.SetRootPeerStoreType(15);
					break;
				case "XMLFILE":
					this.SetRootPeerStoreType(16);
					break;
				case "XMLBLOB":
					this.SetRootPeerStoreType(17);
					break;
				case "JWKFILE":
					this.SetRootPeerStoreType(18);
					break;
				case "JWKBLOB":
					this.SetRootPeerStoreType(19);
					break;
				case "SECURITY_KEY":
					this.SetRootPeerStoreType(20);
					break;
				case "BCFKSFILE":
					this.SetRootPeerStoreType(21);
					break;
				case "BCFKSBLOB":
					this.SetRootPeerStoreType(22);
					break;
				case "AUTO":
					this.SetRootPeerStoreType(99);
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
		/// Reads GetSubjectNameText, while SetRootPeerStoreLocation writes SetKeyAlias.
		/// </summary>
		public string GetRootPeerStoreLocation()
		{
			return core.GetServerCertificate().GetSubjectNameText();
		}

		public void SetRootPeerStoreLocation(string value)
		{
			try
			{
				core.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerStorePath()
		{
			return core.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetRootPeerStoreOwner()
		{
			return core.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetRootPeerStoreAlias()
		{
			return core.GetServerCertificate().GetSubjectText();
		}

		public string GetRootPeerStoreProvider()
		{
			return core.GetServerCertificate().GetIssuerHash();
		}

		public string GetRootPeerStoreScope()
		{
			return core.GetServerCertificate().GetKeyUsageName();
		}

		public void SetRootPeerStoreScope(string value)
		{
			try
			{
				core.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Key usage flags are passed unchanged in both directions.
		/// </summary>
		public int GetRootPeerStoreCount()
		{
			return core.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetRootPeerStoreCount(int value)
		{
			try
			{
				core.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerStoreHandle()
		{
			return core.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads IsConnectionModeSet, and the setter below writes through SetConnectionModeEnabled.
		/// Both are read and written as a plain bool.
		/// </summary>
		public bool IsRootPeerConnected()
		{
			return core.IsConnectionModeSet();
		}

		public void SetRootPeerConnected(bool value)
		{
			try
			{
				// A PgpException from SetConnectionModeEnabled leaves as CryptoException.
				core.SetConnectionModeEnabled(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The RootPeerKeyData members read and write the certificate that GetPeerCertificate()
		/// returns. No setter here replaces that certificate object, so these members only change
		/// the one GetPeerCertificate() already holds.
		/// </summary>
		public string GetRootPeerKeyText()
		{
			// Each RootPeerKeyData member calls core.GetRemoteCertificate() and works on the
			// object it returns at that moment.
			return core.GetRemoteCertificate().GetNotAfter();
		}

		public byte[] GetRootPeerKeyData()
		{
			return core.GetRemoteCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Replaces that object's key data with a clone, or with null.
		/// </summary>
		public void SetRootPeerKeyDataValue(byte[] value)
		{
			try
			{
				core.GetRemoteCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the CopyRange slice as key data.
		/// </summary>
		public void SetRootPeerKeyDataRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.GetBytes before storing the result.
		/// </summary>
		public void SetRootPeerKeyDataText(string value)
		{
			try
			{
				core.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerKeyDataLabel()
		{
			return core.GetRemoteCertificate().GetNotBefore();
		}

		public string GetRootPeerKeyDataName()
		{
			return core.GetRemoteCertificate().GetExtKeyUsage();
		}

		public void SetRootPeerKeyDataName(string value)
		{
			try
			{
				core.GetRemoteCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Despite the Type in its name, this returns GetMd5Fingerprint.
		/// </summary>
		public string GetRootPeerKeyDataType()
		{
			return core.GetRemoteCertificate().GetMd5Fingerprint();
		}

		public string GetRootPeerKeyDataHost()
		{
			return core.GetRemoteCertificate().GetCommonName();
		}

		public string GetRootPeerKeyDataUser()
		{
			return core.GetRemoteCertificate().GetPrivateKeyExport();
		}

		public bool IsRootPeerKeyDataFlag()
		{
			return core.GetRemoteCertificate().HasPrivateKey();
		}

		public string GetRootPeerKeyDataSubject()
		{
			return core.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		public string GetRootPeerKeyDataIssuer()
		{
			return core.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		public string GetRootPeerKeyDataSerial()
		{
			return core.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Writes through SetStorePasswordIfOpen, while the matching getter reads
		/// GetKeyAlgorithmName.
		/// </summary>
		public void SetRootPeerKeyDataSerial(string value)
		{
			try
			{
				core.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetRootPeerKeyDataStatus()
		{
			return core.GetRemoteCertificate().GetVersion();
		}

		public string GetRootPeerKeyDataAlgorithm()
		{
			return core.GetRemoteCertificate().GetSerialNumber();
		}

		public string GetRootPeerKeyDataKeyId()
		{
			return core.GetRemoteCertificate().GetSignature();
		}

		public byte[] GetRootPeerKeyDataBytes()
		{
			return core.GetRemoteCertificate().GetCertData();
		}

		/// <summary>
		/// Stores a clone as cert data, or null.
		/// </summary>
		public void SetRootPeerKeyDataBytesValue(byte[] value)
		{
			try
			{
				core.GetRemoteCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerKeyDataBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				core.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRootPeerKeyDataTextValue(string value)
		{
			try
			{
				core.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerKeyDataLabelValue()
		{
			return core.GetRemoteCertificate().GetStorePassword();
		}

		/// <summary>
		/// Writes the StorePassword member that GetRootPeerKeyDataLabelValue reads.
		/// </summary>
		public void SetRootPeerKeyDataLabelValueText(string value)
		{
			try
			{
				core.GetRemoteCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetRootPeerKeyDataStoreType()
		{
			return core.GetRemoteCertificate().GetStoreType();
		}

		/// <summary>
		/// Same store-type table again, applied to the certificate from GetPeerCertificate().
		/// </summary>
		public string GetRootPeerKeyDataStoreTypeName()
		{
			try
			{
				// The code comes through GetRootPeerKeyDataStoreType. An unlisted code, for
				// example 50, produces "The Enum value '50' is invalid." as a CryptoException.
				int value = GetRootPeerKeyDataStoreType();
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

		public void SetRootPeerKeyDataStoreType(int value)
		{
			try
			{
				core.GetRemoteCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Translates names case-insensitively through SetRootPeerKeyDataStoreType. For example,
		/// "bcfksfile" selects 21.
		/// </summary>
		public void SetRootPeerKeyDataStoreTypeName(string value)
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
					this.SetRootPeerKeyDataStoreType(0);
					break;
				case "MACHINE":
					this.SetRootPeerKeyDataStoreType(1);
					break;
				case "PFXFILE":
					this.SetRootPeerKeyDataStoreType(2);
					break;
				case "PFXBLOB":
					this.SetRootPeerKeyDataStoreType(3);
					break;
				case "JKSFILE":
					this.SetRootPeerKeyDataStoreType(4);
					break;
				case "JKSBLOB":
					this.SetRootPeerKeyDataStoreType(5);
					break;
				case "PEMKEY_FILE":
					this.SetRootPeerKeyDataStoreType(6);
					break;
				case "PEMKEY_BLOB":
					this.SetRootPeerKeyDataStoreType(7);
					break;
				case "PUBLIC_KEY_FILE":
					this.SetRootPeerKeyDataStoreType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					this.SetRootPeerKeyDataStoreType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetRootPeerKeyDataStoreType(10);
					break;
				case "P7BFILE":
					this.SetRootPeerKeyDataStoreType(11);
					break;
				case "P7BBLOB":
					this.SetRootPeerKeyDataStoreType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					this.SetRootPeerKeyDataStoreType(13);
					break;
				case "PPKFILE":
					this.SetRootPeerKeyDataStoreType(14);
					break;
				case "PPKBLOB":
					this.SetRootPeerKeyDataStoreType(15);
					break;
				case "XMLFILE":
					this.SetRootPeerKeyDataStoreType(16);
					break;
				case "XMLBLOB":
					this.SetRootPeerKeyDataStoreType(17);
					break;
				case "JWKFILE":
					this.SetRootPeerKeyDataStoreType(18);
					break;
				case "JWKBLOB":
					this.SetRootPeerKeyDataStoreType(19);
					break;
				case "SECURITY_KEY":
					this.SetRootPeerKeyDataStoreType(20);
					break;
				case "BCFKSFILE":
					this.SetRootPeerKeyDataStoreType(21);
					break;
				case "BCFKSBLOB":
					this.SetRootPeerKeyDataStoreType(22);
					break;
				case "AUTO":
					this.SetRootPeerKeyDataStoreType(99);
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
		/// Reads GetSubjectNameText, while the setter below writes SetKeyAlias.
		/// </summary>
		public string GetRootPeerKeyDataStoreLocation()
		{
			return core.GetRemoteCertificate().GetSubjectNameText();
		}

		public void SetRootPeerKeyDataStoreLocation(string value)
		{
			try
			{
				core.GetRemoteCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerKeyDataStorePath()
		{
			return core.GetRemoteCertificate().GetSubjectAltNames();
		}

		public string GetRootPeerKeyDataStoreOwner()
		{
			return core.GetRemoteCertificate().GetSubjectKeyHash();
		}

		public string GetRootPeerKeyDataStoreAlias()
		{
			return core.GetRemoteCertificate().GetSubjectText();
		}

		public string GetRootPeerKeyDataStoreProvider()
		{
			return core.GetRemoteCertificate().GetIssuerHash();
		}

		public string GetRootPeerKeyDataStoreScope()
		{
			return core.GetRemoteCertificate().GetKeyUsageName();
		}

		public void SetRootPeerKeyDataStoreScope(string value)
		{
			try
			{
				core.GetRemoteCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Key usage flags are passed unchanged in both directions.
		/// </summary>
		public int GetRootPeerKeyDataStoreCount()
		{
			return core.GetRemoteCertificate().GetKeyUsageFlags();
		}

		public void SetRootPeerKeyDataStoreCount(int value)
		{
			try
			{
				core.GetRemoteCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetRootPeerKeyDataStoreHandle()
		{
			return core.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads core's connection mode, which the constructor sets to 3.
		/// </summary>
		public int GetAuthenticationMode()
		{
			return core.GetConnectionMode();
		}

		/// <summary>
		/// Uses the Mode constants' table. For example, the constructor's value 3 gives "NONE", and
		/// 4 raises PgpException, which is wrapped.
		/// </summary>
		public string GetAuthenticationModeName()
		{
			try
			{
				int value = GetAuthenticationMode();
				switch (value)
				{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "IMPLICIT";
				case 2:
					return "EXPLICIT";
				case 3:
					return "NONE";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthenticationMode(int value)
		{
			try
			{
				core.SetConnectionMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Ignores case, so "Explicit" selects 2. A null name is rejected before ToUpper is called.
		/// </summary>
		public void SetAuthenticationModeName(string value)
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
					this.SetAuthenticationMode(0);
					break;
				case "IMPLICIT":
					this.SetAuthenticationMode(1);
					break;
				case "EXPLICIT":
					this.SetAuthenticationMode(2);
					break;
				case "NONE":
					this.SetAuthenticationMode(3);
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
		/// Backed by core's TimeoutSeconds value, which the constructor sets to 60.
		/// </summary>
		public int GetKeepAliveInterval()
		{
			return core.GetTimeoutSeconds();
		}

		public void SetKeepAliveInterval(int value)
		{
			try
			{
				core.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns core's mailbox size as a long.
		/// </summary>
		public long GetBytesSent()
		{
			return core.GetMailboxSize();
		}

		/// <summary>
		/// Returns core's user name string.
		/// </summary>
		public string GetBytesReceived()
		{
			return core.GetUserName();
		}

		/// <summary>
		/// Passes the command to core.GetLength. The constructor makes the same call during setup,
		/// and the result is not used.
		/// </summary>
		public void SendCommand(string command)
		{
			try
			{
				core.GetLength(command);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls ApplyConfig through the SecurityProvider view of core. ReadResponse below calls
		/// ApplyConfig on core directly with the same argument.
		/// </summary>
		public string ExecuteCommand(string command)
		{
			try
			{
				return ((SecurityProvider)core).ApplyConfig(command);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each action method from here to Finish makes one core call and translates only a
		/// PgpException. This one runs core.GetConfiguration().
		/// </summary>
		public void Connect()
		{
			try
			{
				core.GetConfiguration();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.Address().
		/// </summary>
		public void Disconnect()
		{
			try
			{
				core.Address();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.GetDelay().
		/// </summary>
		public void Rtorlelix()
		{
			try
			{
				core.GetDelay();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.UpdateDelayClock().
		/// </summary>
		public void Authenticate()
		{
			try
			{
				core.UpdateDelayClock();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.Disconnect(). Dispose, not this call, is what releases core.
		/// </summary>
		public void Login()
		{
			try
			{
				core.Disconnect();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.PauseBriefly().
		/// </summary>
		public void Logout()
		{
			try
			{
				core.PauseBriefly();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.Interrupt(). Flush below is the one that calls core.Reset().
		/// </summary>
		public void Reset()
		{
			try
			{
				core.Interrupt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.IsPlatformSecurityEnabled() and discards its result.
		/// </summary>
		public void Open()
		{
			try
			{
				core.IsPlatformSecurityEnabled();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.ListUniqueIds().
		/// </summary>
		public void Close()
		{
			try
			{
				core.ListUniqueIds();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ReadResponse(string command)
		{
			try
			{
				return core.ApplyConfig(command);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.Reset().
		/// </summary>
		public void Flush()
		{
			try
			{
				core.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs GetRecordFile through the Pop3Session view and discards the result.
		/// </summary>
		public void Abort()
		{
			try
			{
				((Pop3Session)core).GetRecordFile();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs GetDataStream through the Pop3Session view and discards the result.
		/// </summary>
		public void Cancel()
		{
			try
			{
				((Pop3Session)core).GetDataStream();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2 at run time. Any other Stream fails the cast with
		/// InvalidCastException, which is not translated, while null passes the cast unchanged.
		/// </summary>
		public void UploadStream(Stream stream)
		{
			try
			{
				core.SetEndpoint((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs core.IsReady() and discards its bool. GetConnectionOpen reads readiness through the
		/// Pop3Session view instead.
		/// </summary>
		public void Finish()
		{
			try
			{
				core.IsReady();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The relay methods are virtual, so an override in a subclass replaces the relay. This one
		/// passes text, code and detail in the same order to OnTextEntry.
		/// </summary>
		public virtual void RaiseStatusEvent(string text, int code, string detail)
		{
			if (listener != null)
			{
				listener.OnTextEntry(text, code, detail);
			}
		}

		/// <summary>
		/// Passes the code to OnCount.
		/// </summary>
		public virtual void RaiseCodeEvent(int code)
		{
			if (listener != null)
			{
				listener.OnCount(code);
			}
		}

		/// <summary>
		/// Passes code and text to OnIndexedName.
		/// </summary>
		public virtual void RaiseCodeTextEvent(int code, string text)
		{
			if (listener != null)
			{
				listener.OnIndexedName(code, text);
			}
		}

		/// <summary>
		/// Passes both strings, in order, to OnPairText.
		/// </summary>
		public virtual void RaiseTextPairEvent(string first, string second)
		{
			if (listener != null)
			{
				listener.OnPairText(first, second);
			}
		}

		/// <summary>
		/// Passes code, text and value to OnTripleValue.
		/// </summary>
		public virtual void RaiseProgressEvent(int code, string text, int value)
		{
			if (listener != null)
			{
				listener.OnTripleValue(code, text, value);
			}
		}

		/// <summary>
		/// Passes code and text to OnNamedIndex.
		/// </summary>
		public virtual void RaiseDataEvent(int code, string text)
		{
			if (listener != null)
			{
				listener.OnNamedIndex(code, text);
			}
		}

		/// <summary>
		/// The data and flags arrays are handed over without a clone, unlike in the setters. The
		/// listener receives the same array objects, and any change it makes is visible to the code
		/// that raised the event.
		/// </summary>
		public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (listener != null)
			{
				listener.OnBinaryPayload(data, first, second, third, flags);
			}
		}

		/// <summary>
		/// Passes the message to OnLabel.
		/// </summary>
		public virtual void ForwardMessage(string message)
		{
			if (listener != null)
			{
				listener.OnLabel(message);
			}
		}

		/// <summary>
		/// Passes the count to OnOrdinal.
		/// </summary>
		public virtual void RaiseCountEvent(int count)
		{
			if (listener != null)
			{
				listener.OnOrdinal(count);
			}
		}

		/// <summary>
		/// Passes direction, total, percent, data and done to OnBlobRecord. The data array is
		/// passed as the same object, without a copy.
		/// </summary>
		public virtual void RaiseTransferEvent(int direction, long total, int percent, byte[] data, bool done)
		{
			if (listener != null)
			{
				listener.OnBlobRecord(direction, total, percent, data, done);
			}
		}
	}
}
