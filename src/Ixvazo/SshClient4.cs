/*
 * Wraps one ScpCommandRunner and exposes its settings and operations as flat getter, setter and
 * call methods, while relaying the runner's event callbacks to a replaceable ILogSink. The
 * constructor creates the runner, passes it this object as its first argument, and applies default
 * settings; callers then adjust settings and invoke operations, and Dispose releases the runner.
 * Most methods that change the runner catch PgpException and rethrow it wrapped in
 * CryptoException, while plain getters let exceptions pass unchanged. Each accessor is a one-line
 * pass-through, so the runner member it calls, not its own name, decides what it reads or writes.
 */
using System;
namespace Ixvazo
{
	/// <summary>
	/// Acts both as the writer object whose WriteBase methods feed the sink and as the outward
	/// facade; its only state is the runner and the sink.
	/// </summary>
	internal class SshClient4:IBaseWriterB, IBaseWriter, System.IDisposable
	{
		/// <summary>
		/// Created once in the constructor and set to null by Dispose; the configuration and
		/// operation methods dereference it directly, so they must not be called after Dispose.
		/// </summary>
		private ScpCommandRunner client;
		/// <summary>
		/// May be null: the WriteBase forwarders use the ?. operator, so events are dropped while
		/// no sink is set, and SetEventSink can swap it at any time.
		/// </summary>
		private ILogSink eventSink;
		public const int Unset = 0;
		public const int Pending = 1;
		public const int Connected = 2;
		public const int Closed = 3;
		public const int Failed = 4;
		public const int Retrying = 5;
		public const int Cancelled = 6;
		/// <summary>
		/// Chains with a null sink, so events are discarded until SetEventSink supplies one.
		/// </summary>
		public SshClient4(): this((ILogSink)null)
		{
		}
		/// <summary>
		/// Chains with a null external object, which the main constructor replaces with this
		/// instance.
		/// </summary>
		public SshClient4(ILogSink eventSink): this(eventSink, (object)null)
		{
		}
		/// <summary>
		/// Both arguments are optional: a null externalObject makes this instance the runner's
		/// second argument as well, and a null sink mutes events.
		/// </summary>
		public SshClient4(ILogSink eventSink, object externalObject)
		{
			this.eventSink = eventSink;
			// Creating the runner and applying the defaults share one try: a PgpException from any
			// step ends the setup and is absorbed, so the constructor returns normally with the
			// later defaults unapplied, and with client still null if the runner's own
			// construction threw.
			try
			{
				// The first argument is this object, which implements the IBaseWriter interfaces
				// whose WriteBase methods forward to the sink.
				this.client = new ScpCommandRunner(this, (externalObject == null) ? this : externalObject);
				this.client.SetLocalPort(0);
				// Defaults in order: local port 0, auth type 2 (the code SetAuthMethodName maps
				// "PASSWORD" to), compression "none,zlib", the cipher list below, an empty host,
				// password and user name, port 22 and a 60-second timeout.
				this.client.SetAuthType(2);
				this.client.SetCompressionAlgorithms("none,zlib");
				// The whole comma-separated list goes to ParseEncryptionAlgorithms as one string;
				// SetPassword later replaces it through the same call.
				this.client.ParseEncryptionAlgorithms("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com,chacha20-poly1305@openssh.com");
				((SshSessionBase)this.client).SetHost("");
				this.client.SetPassword("");
				this.client.SetPort(22);
				this.client.SetUserName("");
				this.client.SetTimeoutSeconds(60);
			}
			catch (PgpException)
			{
			}
		}
		/// <summary>
		/// The null check together with the null assignment makes a second call a no-op instead of
		/// disposing the runner twice.
		/// </summary>
		public void Dispose()
		{
			if (this.client != null)
			{
				this.client.Dispose();
				this.client = null;
			}
		}
		/// <summary>
		/// Replaces only the sink; the next WriteBase call goes to the new one, and null turns
		/// forwarding off.
		/// </summary>
		public void SetEventSink(ILogSink eventSink)
		{
			this.eventSink = eventSink;
		}
		/// <summary>
		/// Reads straight from the runner with no exception translation, unlike the wrapped
		/// setters.
		/// </summary>
		public string GetServerVersion()
		{
			return this.client.GetServerVersion();
		}
		/// <summary>
		/// Forwards the value to the runner's SetLocalVersion; a PgpException raised there reaches
		/// the caller as CryptoException.
		/// </summary>
		public void SetClientVersion(string value)
		{
			try
			{
				this.client.SetLocalVersion(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public bool IsConnected()
		{
			return this.client.IsConnected();
		}
		/// <summary>
		/// Passes the flag on to ConnectInternal on the runner, wrapping any PgpException.
		/// </summary>
		public void SetVerbose(bool value)
		{
			try
			{
				this.client.ConnectInternal(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads the host through the SshSessionBase view of the runner; the constructor sets it to
		/// an empty string, and SetHostKeyFingerprint writes the same field.
		/// </summary>
		public string GetHostName()
		{
			return ((SshSessionBase)this.client).GetHost();
		}
		/// <summary>
		/// The same port field the constructor sets to 22 and that GetKeepAliveCount and
		/// SetKeepAliveCount also read and write.
		/// </summary>
		public int GetPort()
		{
			return ((SshSessionBase)this.client).GetPort();
		}
		/// <summary>
		/// Passes null to SetProxySettings, whereas ConnectWithCallback passes a new
		/// FirewallSettings; every proxy accessor below works on whatever GetProxySettings returns.
		/// </summary>
		public void Connect()
		{
			try
			{
				this.client.SetProxySettings(null);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Supplies a freshly built FirewallSettings, so the proxy accessors then act on a new
		/// object that starts from that class's own defaults.
		/// </summary>
		public void ConnectWithCallback()
		{
			try
			{
				this.client.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns the auto-detect flag of the current proxy settings object; SetProxyEnabled
		/// writes it through SetAutoDetect.
		/// </summary>
		public bool GetProxyEnabled()
		{
			return this.client.GetProxySettings().IsAutoDetect();
		}
		public void SetProxyEnabled(bool value)
		{
			try
			{
				this.client.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns the raw firewall type code; GetProxyTypeName turns it into a name.
		/// </summary>
		public int GetProxyType()
		{
			return this.client.GetProxySettings().GetFirewallType();
		}
		/// <summary>
		/// Maps 0, 1, 2, 3 and 10 to names; any other code, for example 4, raises a PgpException
		/// inside the try, so the caller receives a CryptoException built from it with the text
		/// "The Enum value '4' is invalid.".
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int proxyType = this.GetProxyType();
				switch (proxyType)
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
					throw new PgpException("The Enum value '" + proxyType.ToString() + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Stores the code as given, with no range check in this method.
		/// </summary>
		public void SetProxyType(int value)
		{
			try
			{
				this.client.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Matching is case-insensitive through ToUpper: "socks4a" becomes "SOCKS4A" and sets code
		/// 10. A null or unknown name throws before SetProxyType runs, so the stored type stays
		/// unchanged.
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
					this.SetProxyType(0);
					break;
				case "TUNNEL":
					this.SetProxyType(1);
					break;
				case "SOCKS4":
					this.SetProxyType(2);
					break;
				case "SOCKS5":
					this.SetProxyType(3);
					break;
				case "SOCKS4A":
					this.SetProxyType(10);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads the host of the current proxy settings object; SetProxyHost writes it.
		/// </summary>
		public string GetProxyHost()
		{
			return this.client.GetProxySettings().GetHost();
		}
		public void SetProxyHost(string value)
		{
			try
			{
				this.client.GetProxySettings().SetHost(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns the settings object's GetPassword value, the same field SetProxyUserName writes
		/// through SetPassword.
		/// </summary>
		public string GetProxyUserName()
		{
			return this.client.GetProxySettings().GetPassword();
		}
		public void SetProxyUserName(string value)
		{
			try
			{
				this.client.GetProxySettings().SetPassword(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Port of the current proxy settings object, written by SetProxyPort.
		/// </summary>
		public int GetProxyPort()
		{
			return this.client.GetProxySettings().GetPort();
		}
		public void SetProxyPort(int value)
		{
			try
			{
				this.client.GetProxySettings().SetPort(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns the settings object's GetUser value, the same field SetProxyPassword writes
		/// through SetUser.
		/// </summary>
		public string GetProxyPassword()
		{
			return this.client.GetProxySettings().GetUser();
		}
		public void SetProxyPassword(string value)
		{
			try
			{
				this.client.GetProxySettings().SetUser(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads the runner's local host, the value SetRemoteAddress writes through SetLocalHost.
		/// </summary>
		public string GetRemoteAddress()
		{
			return this.client.GetLocalHost();
		}
		public void SetRemoteAddress(string value)
		{
			try
			{
				this.client.SetLocalHost(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads the runner's local port, set to 0 by the constructor and changed by
		/// SetKeepAliveInterval.
		/// </summary>
		public int GetKeepAliveInterval()
		{
			return this.client.GetLocalPort();
		}
		public void SetKeepAliveInterval(int value)
		{
			try
			{
				this.client.SetLocalPort(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Passes null to SetHostKey, whereas SetEmptyKey passes a real object built by the
		/// parameterless CertificateManager2 constructor.
		/// </summary>
		public void ClearKey()
		{
			try
			{
				this.client.SetHostKey((CertificateManager2)null);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetEmptyKey()
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2());
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Builds the key object from a single string and installs it with SetHostKey; how the
		/// string is read is up to that constructor.
		/// </summary>
		public void SetKeyFromText(string value)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2(value));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Clones the array before building the key, so later edits to the caller's buffer cannot
		/// reach the installed key; a null array is passed on as null rather than throwing here.
		/// </summary>
		public void SetKeyFromBytes(byte[] value)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2((value != null) ? ((byte[])value.Clone()) : null));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Forwards store type, store, store password and subject to the matching
		/// CertificateManager2 constructor; nothing is copied because all of them are ints or
		/// immutable strings.
		/// </summary>
		public void SetKeyFromFileParts(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// As SetKeyFromFileParts, with the alias as a fifth constructor argument.
		/// </summary>
		public void SetKeyFromFileAndPassphrase(int storeType, string store, string storePassword, string subject, string alias)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2(storeType, store, storePassword, subject, alias));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Only the encoded array is cloned here; the store arrives as a string, unlike the
		/// byte-array store overloads below.
		/// </summary>
		public void SetKeyFromBlobParts(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2(storeType, store, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// The store itself arrives as bytes and is cloned, null staying null, before going to the
		/// four-argument constructor together with a subject string.
		/// </summary>
		public void SetKeyFromBlobAndName(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetKeyFromBlobAndPassphrase(int storeType, byte[] store, string storePassword, string subject, string alias)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject, alias));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Both arrays are cloned independently, so the caller may reuse either buffer right after
		/// the call returns.
		/// </summary>
		public void SetKeyFromBlobPair(int storeType, byte[] store, string storePassword, byte[] encoded)
		{
			try
			{
				this.client.SetHostKey(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// From here to GetPrivateKeyFile, each accessor calls one member on the object returned by
		/// GetDataStream; getters return that member's value unchanged and setters wrap its
		/// PgpException.
		/// </summary>
		public string GetPublicKeyComment()
		{
			return this.client.GetDataStream().GetNotAfter();
		}
		public byte[] GetPublicKeyBlob()
		{
			return this.client.GetDataStream().GetPublicBytes();
		}
		/// <summary>
		/// Clones the array before SetKeyData so the caller keeps sole use of its buffer; null
		/// passes through as null.
		/// </summary>
		public void SetPublicKeyBlob(byte[] value)
		{
			try
			{
				this.client.GetDataStream().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Passes the slice that StringHelper.CopyRange extracts for offset and length to
		/// SetKeyData; for offset 2 and length 4 that slice is data[2] through data[5].
		/// </summary>
		public void SetPublicKeyBlobRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetDataStream().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Converts the text with StringHelper.GetBytes first, so text and byte input both end in
		/// SetKeyData.
		/// </summary>
		public void SetPublicKeyText(string value)
		{
			try
			{
				this.client.GetDataStream().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetPublicKeyFormat()
		{
			return this.client.GetDataStream().GetNotBefore();
		}
		public string GetPublicKeyAlgorithm()
		{
			return this.client.GetDataStream().GetExtKeyUsage();
		}
		/// <summary>
		/// Writes through SetExtKeyUsage, the field GetPublicKeyAlgorithm reads back with
		/// GetExtKeyUsage.
		/// </summary>
		public void SetPublicKeyFingerprint(string value)
		{
			try
			{
				this.client.GetDataStream().SetExtKeyUsage(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetPublicKeyPath()
		{
			return this.client.GetDataStream().GetMd5Fingerprint();
		}
		public string GetPublicKeyHost()
		{
			return this.client.GetDataStream().GetCommonName();
		}
		public string GetPublicKeyKeyType()
		{
			return this.client.GetDataStream().GetPrivateKeyExport();
		}
		/// <summary>
		/// Returns HasPrivateKey of the data-stream object as is.
		/// </summary>
		public bool IsPublicKeyValid()
		{
			return this.client.GetDataStream().HasPrivateKey();
		}
		public string GetPublicKeyOwner()
		{
			return this.client.GetDataStream().GetPrivateKeyInfo();
		}
		public string GetPublicKeyIssuer()
		{
			return this.client.GetDataStream().GetPrivateKeyExportXml();
		}
		public string GetPublicKeyLabel()
		{
			return this.client.GetDataStream().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Delegates to SetStorePasswordIfOpen; this method adds no condition of its own.
		/// </summary>
		public void SetPublicKeyLabel(string value)
		{
			try
			{
				this.client.GetDataStream().SetStorePasswordIfOpen(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public int GetPublicKeyBits()
		{
			return this.client.GetDataStream().GetVersion();
		}
		public string GetPrivateKeyComment()
		{
			return this.client.GetDataStream().GetSerialNumber();
		}
		public string GetPrivateKeyFormat()
		{
			return this.client.GetDataStream().GetSignature();
		}
		public byte[] GetPrivateKeyBlob()
		{
			return this.client.GetDataStream().GetCertData();
		}
		/// <summary>
		/// Clones the array before SetCertData; SetPrivateKeyBlobRange and SetPrivateKeyText end in
		/// the same call with a slice or converted text.
		/// </summary>
		public void SetPrivateKeyBlob(byte[] value)
		{
			try
			{
				this.client.GetDataStream().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetPrivateKeyBlobRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetDataStream().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetPrivateKeyText(string value)
		{
			try
			{
				this.client.GetDataStream().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads GetStorePassword, the field SetPrivateKeyFingerprint writes with SetStorePassword.
		/// </summary>
		public string GetPrivateKeyAlgorithm()
		{
			return this.client.GetDataStream().GetStorePassword();
		}
		public void SetPrivateKeyFingerprint(string value)
		{
			try
			{
				this.client.GetDataStream().SetStorePassword(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Raw store-type code from GetStoreType; GetPrivateKeyTypeName maps it to a name.
		/// </summary>
		public int GetPrivateKeyType()
		{
			return this.client.GetDataStream().GetStoreType();
		}
		/// <summary>
		/// Codes 0 to 22 and 99 have names; 7 is answered by the if before the switch, which
		/// therefore has no case 7. Any other code, such as 23 or -1, becomes a PgpException inside
		/// the try and leaves as CryptoException.
		/// </summary>
		public string GetPrivateKeyTypeName()
		{
			try
			{
				int storeType = this.GetPrivateKeyType();
				if (storeType == 7)
				{
					return "PEMKEY_BLOB";
				}
				switch (storeType)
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
					throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// No range check happens in this method; if SetStoreType accepts a code such as 23,
		/// GetPrivateKeyTypeName will later throw for it.
		/// </summary>
		public void SetPrivateKeyType(int value)
		{
			try
			{
				this.client.GetDataStream().SetStoreType(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// The inverse of GetPrivateKeyTypeName over the same 24 names, compared after
		/// upper-casing: "pfxfile" stores 2 and "auto" stores 99. Null or unknown text throws
		/// before any value is stored.
		/// </summary>
		public void SetPrivateKeyTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "PEMKEY_BLOB":
					this.SetPrivateKeyType(7);
					break;
				case "USER":
					this.SetPrivateKeyType(0);
					break;
				case "MACHINE":
					this.SetPrivateKeyType(1);
					break;
				case "PFXFILE":
					this.SetPrivateKeyType(2);
					break;
				case "PFXBLOB":
					this.SetPrivateKeyType(3);
					break;
				case "JKSFILE":
					this.SetPrivateKeyType(4);
					break;
				case "JKSBLOB":
					this.SetPrivateKeyType(5);
					break;
				case "PEMKEY_FILE":
					this.SetPrivateKeyType(6);
					break;
				case "PUBLIC_KEY_FILE":
					this.SetPrivateKeyType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					this.SetPrivateKeyType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetPrivateKeyType(10);
					break;
				case "P7BFILE":
					this.SetPrivateKeyType(11);
					break;
				case "P7BBLOB":
					this.SetPrivateKeyType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					this.SetPrivateKeyType(13);
					break;
				case "PPKFILE":
					this.SetPrivateKeyType(14);
					break;
				case "PPKBLOB":
					this.SetPrivateKeyType(15);
					break;
				case "XMLFILE":
					this.SetPrivateKeyType(16);
					break;
				case "XMLBLOB":
					this.SetPrivateKeyType(17);
					break;
				case "JWKFILE":
					this.SetPrivateKeyType(18);
					break;
				case "JWKBLOB":
					this.SetPrivateKeyType(19);
					break;
				case "SECURITY_KEY":
					this.SetPrivateKeyType(20);
					break;
				case "BCFKSFILE":
					this.SetPrivateKeyType(21);
					break;
				case "BCFKSBLOB":
					this.SetPrivateKeyType(22);
					break;
				case "AUTO":
					this.SetPrivateKeyType(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads GetSubjectNameText, while SetPrivateKeyPath writes through SetKeyAlias.
		/// </summary>
		public string GetPrivateKeyPath()
		{
			return this.client.GetDataStream().GetSubjectNameText();
		}
		public void SetPrivateKeyPath(string value)
		{
			try
			{
				this.client.GetDataStream().SetKeyAlias(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetPrivateKeyHost()
		{
			return this.client.GetDataStream().GetSubjectAltNames();
		}
		public string GetPrivateKeyKeyType()
		{
			return this.client.GetDataStream().GetSubjectKeyHash();
		}
		public string GetPrivateKeyOwner()
		{
			return this.client.GetDataStream().GetSubjectText();
		}
		public string GetPrivateKeyIssuer()
		{
			return this.client.GetDataStream().GetIssuerHash();
		}
		public string GetPrivateKeyLabel()
		{
			return this.client.GetDataStream().GetKeyUsageName();
		}
		public void SetPrivateKeyLabel(string value)
		{
			try
			{
				this.client.GetDataStream().SetKeyUsageName(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public int GetPrivateKeyBits()
		{
			return this.client.GetDataStream().GetKeyUsageFlags();
		}
		/// <summary>
		/// SetKeyUsageFlags receives the int as given; GetPrivateKeyBits reads it back through
		/// GetKeyUsageFlags.
		/// </summary>
		public void SetPrivateKeyBits(int value)
		{
			try
			{
				this.client.GetDataStream().SetKeyUsageFlags(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetPrivateKeyFile()
		{
			return this.client.GetDataStream().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Reads GetAbsoluteTimeout through the SshClient2 view of the runner, while SetAuthMethod
		/// writes through SetAuthType.
		/// </summary>
		public int GetAuthMethod()
		{
			return ((SshClient2)this.client).GetAbsoluteTimeout();
		}
		/// <summary>
		/// Names codes 0 to 6 in order, so code 2 yields "PASSWORD"; any code outside 0 to 6 leaves
		/// as CryptoException.
		/// </summary>
		public string GetAuthMethodName()
		{
			try
			{
				int authMethod = this.GetAuthMethod();
				switch (authMethod)
				{
				case 0:
					return "NONE";
				case 1:
					return "MULTI_FACTOR";
				case 2:
					return "PASSWORD";
				case 3:
					return "PUBLIC_KEY";
				case 4:
					return "KEYBOARD_INTERACTIVE";
				case 5:
					return "GSSAPIWITH_MIC";
				case 6:
					return "CUSTOM";
				default:
					throw new PgpException("The Enum value '" + authMethod.ToString() + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthMethod(int value)
		{
			try
			{
				this.client.SetAuthType(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Upper-cases the name and maps it to 0 to 6, the reverse of GetAuthMethodName:
		/// "public_key" sets 3. Null or unknown names throw before SetAuthMethod is called.
		/// </summary>
		public void SetAuthMethodName(string value)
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
					this.SetAuthMethod(0);
					break;
				case "MULTI_FACTOR":
					this.SetAuthMethod(1);
					break;
				case "PASSWORD":
					this.SetAuthMethod(2);
					break;
				case "PUBLIC_KEY":
					this.SetAuthMethod(3);
					break;
				case "KEYBOARD_INTERACTIVE":
					this.SetAuthMethod(4);
					break;
				case "GSSAPIWITH_MIC":
					this.SetAuthMethod(5);
					break;
				case "CUSTOM":
					this.SetAuthMethod(6);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// The authentication key goes through SetClientCertificate. Its overloads copy the
		/// host-key setters above, including cloning every byte array.
		/// </summary>
		public void ClearAuthKey()
		{
			try
			{
				this.client.SetClientCertificate(null);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetEmptyAuthKey()
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2());
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyText(string value)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2(value));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyBytes(byte[] value)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2((value != null) ? ((byte[])value.Clone()) : null));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyParts(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyPartsPassphrase(int storeType, string store, string storePassword, string subject, string alias)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject, alias));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyBlobParts(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyBlobNamed(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyBlobPassphrase(int storeType, byte[] store, string storePassword, string subject, string alias)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject, alias));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthKeyBlobPair(int storeType, byte[] store, string storePassword, byte[] encoded)
		{
			try
			{
				this.client.SetClientCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// From here to IsAuthKeyValid, each accessor calls on the object returned by
		/// GetSshClientCertificate the same member that its host-key counterpart above calls on
		/// GetDataStream.
		/// </summary>
		public string GetAuthPublicComment()
		{
			return this.client.GetSshClientCertificate().GetNotAfter();
		}
		public byte[] GetAuthPublicBlob()
		{
			return this.client.GetSshClientCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Clones before SetKeyData; null passes through as null.
		/// </summary>
		public void SetAuthPublicBlob(byte[] value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// The CopyRange slice is a separate array, so the caller's buffer stays untouched.
		/// </summary>
		public void SetAuthPublicBlobRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetSshClientCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Text goes through StringHelper.GetBytes into the same SetKeyData call as the byte
		/// overloads.
		/// </summary>
		public void SetAuthPublicText(string value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetAuthPublicFormat()
		{
			return this.client.GetSshClientCertificate().GetNotBefore();
		}
		public string GetAuthPublicAlgorithm()
		{
			return this.client.GetSshClientCertificate().GetExtKeyUsage();
		}
		public void SetAuthPublicFingerprint(string value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetAuthPublicPath()
		{
			return this.client.GetSshClientCertificate().GetMd5Fingerprint();
		}
		public string GetAuthPublicHost()
		{
			return this.client.GetSshClientCertificate().GetCommonName();
		}
		public string GetAuthPublicKeyType()
		{
			return this.client.GetSshClientCertificate().GetPrivateKeyExport();
		}
		public bool IsAuthPublicValid()
		{
			return this.client.GetSshClientCertificate().HasPrivateKey();
		}
		public string GetAuthPublicOwner()
		{
			return this.client.GetSshClientCertificate().GetPrivateKeyInfo();
		}
		public string GetAuthPublicIssuer()
		{
			return this.client.GetSshClientCertificate().GetPrivateKeyExportXml();
		}
		public string GetAuthPublicLabel()
		{
			return this.client.GetSshClientCertificate().GetKeyAlgorithmName();
		}
		public void SetAuthPublicLabel(string value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public int GetAuthPublicBits()
		{
			return this.client.GetSshClientCertificate().GetVersion();
		}
		public string GetAuthPrivateComment()
		{
			return this.client.GetSshClientCertificate().GetSerialNumber();
		}
		public string GetAuthPrivateFormat()
		{
			return this.client.GetSshClientCertificate().GetSignature();
		}
		public byte[] GetAuthPrivateBlob()
		{
			return this.client.GetSshClientCertificate().GetCertData();
		}
		/// <summary>
		/// Clones before SetCertData, so the stored data no longer depends on the caller's array.
		/// </summary>
		public void SetAuthPrivateBlob(byte[] value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthPrivateBlobRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetSshClientCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public void SetAuthPrivateText(string value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetAuthPrivateAlgorithm()
		{
			return this.client.GetSshClientCertificate().GetStorePassword();
		}
		public void SetAuthPrivateFingerprint(string value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetStorePassword(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Raw store-type code of the authentication key; GetAuthPrivateTypeName maps it with the
		/// same table as GetPrivateKeyTypeName.
		/// </summary>
		public int GetAuthPrivateType()
		{
			return this.client.GetSshClientCertificate().GetStoreType();
		}
		/// <summary>
		/// Same 24-entry table as the host-key version: 7 is handled before the switch, and unnamed
		/// codes such as 23 leave as CryptoException.
		/// </summary>
		public string GetAuthPrivateTypeName()
		{
			try
			{
				int storeType = this.GetAuthPrivateType();
				if (storeType == 7)
				{
					return "PEMKEY_BLOB";
				}
				switch (storeType)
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
					throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// No range check happens here; the code is stored by SetStoreType as given.
		/// </summary>
		public void SetAuthPrivateType(int value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetStoreType(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Same case-insensitive name table as SetPrivateKeyTypeName, writing to the authentication
		/// key: "ppkblob" stores 15; null or unknown names store nothing.
		/// </summary>
		public void SetAuthPrivateTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "PEMKEY_BLOB":
					this.SetAuthPrivateType(7);
					break;
				case "USER":
					this.SetAuthPrivateType(0);
					break;
				case "MACHINE":
					this.SetAuthPrivateType(1);
					break;
				case "PFXFILE":
					this.SetAuthPrivateType(2);
					break;
				case "PFXBLOB":
					this.SetAuthPrivateType(3);
					break;
				case "JKSFILE":
					this.SetAuthPrivateType(4);
					break;
				case "JKSBLOB":
					this.SetAuthPrivateType(5);
					break;
				case "PEMKEY_FILE":
					this.SetAuthPrivateType(6);
					break;
				case "PUBLIC_KEY_FILE":
					this.SetAuthPrivateType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					this.SetAuthPrivateType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetAuthPrivateType(10);
					break;
				case "P7BFILE":
					this.SetAuthPrivateType(11);
					break;
				case "P7BBLOB":
					this.SetAuthPrivateType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					this.SetAuthPrivateType(13);
					break;
				case "PPKFILE":
					this.SetAuthPrivateType(14);
					break;
				case "PPKBLOB":
					this.SetAuthPrivateType(15);
					break;
				case "XMLFILE":
					this.SetAuthPrivateType(16);
					break;
				case "XMLBLOB":
					this.SetAuthPrivateType(17);
					break;
				case "JWKFILE":
					this.SetAuthPrivateType(18);
					break;
				case "JWKBLOB":
					this.SetAuthPrivateType(19);
					break;
				case "SECURITY_KEY":
					this.SetAuthPrivateType(20);
					break;
				case "BCFKSFILE":
					this.SetAuthPrivateType(21);
					break;
				case "BCFKSBLOB":
					this.SetAuthPrivateType(22);
					break;
				case "AUTO":
					this.SetAuthPrivateType(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetAuthPrivatePath()
		{
			return this.client.GetSshClientCertificate().GetSubjectNameText();
		}
		/// <summary>
		/// Writes SetKeyAlias, while GetAuthPrivatePath reads GetSubjectNameText.
		/// </summary>
		public void SetAuthPrivatePath(string value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetKeyAlias(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public string GetAuthPrivateHost()
		{
			return this.client.GetSshClientCertificate().GetSubjectAltNames();
		}
		public string GetAuthKeyFormat()
		{
			return this.client.GetSshClientCertificate().GetSubjectKeyHash();
		}
		public string GetAuthUserName()
		{
			return this.client.GetSshClientCertificate().GetSubjectText();
		}
		public string GetAuthPassword()
		{
			return this.client.GetSshClientCertificate().GetIssuerHash();
		}
		public string GetAuthKeyOwner()
		{
			return this.client.GetSshClientCertificate().GetKeyUsageName();
		}
		public void SetAuthKeyOwner(string value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetKeyUsageName(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		public int GetAuthKeyBits()
		{
			return this.client.GetSshClientCertificate().GetKeyUsageFlags();
		}
		public void SetAuthKeyBits(int value)
		{
			try
			{
				this.client.GetSshClientCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns the string from GetSignatureAlgorithm unchanged.
		/// </summary>
		public string IsAuthKeyValid()
		{
			return this.client.GetSshClientCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Reads the compression algorithm list, "none,zlib" after construction; SetUserName
		/// replaces it through SetCompressionAlgorithms.
		/// </summary>
		public string GetUserName()
		{
			return ((SshSessionBase)this.client).GetCompressionAlgorithms();
		}
		public void SetUserName(string value)
		{
			try
			{
				this.client.SetCompressionAlgorithms(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads the encryption algorithm list; SetPassword replaces it through
		/// ParseEncryptionAlgorithms, the call the constructor used for the default list.
		/// </summary>
		public string GetPassword()
		{
			return ((SshSessionBase)this.client).GetEncryptionAlgorithms();
		}
		public void SetPassword(string value)
		{
			try
			{
				this.client.ParseEncryptionAlgorithms(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads and writes the same host field as GetHostName, which starts as an empty string.
		/// </summary>
		public string GetHostKeyFingerprint()
		{
			return ((SshSessionBase)this.client).GetHost();
		}
		public void SetHostKeyFingerprint(string value)
		{
			try
			{
				((SshSessionBase)this.client).SetHost(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads GetLocalPath, while SetBannerText writes through SetPassword, the call the
		/// constructor used to set an empty password.
		/// </summary>
		public string GetBannerText()
		{
			return this.client.GetLocalPath();
		}
		public void SetBannerText(string value)
		{
			try
			{
				this.client.SetPassword(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads the port field the constructor sets to 22, shared with GetPort.
		/// </summary>
		public int GetKeepAliveCount()
		{
			return ((SshSessionBase)this.client).GetPort();
		}
		public void SetKeepAliveCount(int value)
		{
			try
			{
				this.client.SetPort(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads GetDelay through the SshClient2 view, while SetSessionTag writes through
		/// SetUserName, which the constructor set to an empty string.
		/// </summary>
		public string GetSessionTag()
		{
			return ((SshClient2)this.client).GetDelay();
		}
		public void SetSessionTag(string value)
		{
			try
			{
				this.client.SetUserName(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Passes the caller's array itself to WriteInput, not a clone as the key setters do.
		/// </summary>
		public void SendBytes(byte[] value)
		{
			try
			{
				this.client.WriteInput(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// StringHelper.CopyRange first copies the chosen slice, and that copy is what WriteInput
		/// receives.
		/// </summary>
		public void SendBytesRange(byte[] data, int offset, int length)
		{
			try
			{
				this.client.WriteInput(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Encodes with the runner's encoding name read at call time, so a later change of encoding
		/// affects only later calls.
		/// </summary>
		public void SendText(string value)
		{
			try
			{
				this.client.WriteInput(TextEncoder.GetBytes(value, this.client.GetEncodingName()));
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Reads GetTimeoutSeconds, 60 after construction; SetBufferLimit writes it.
		/// </summary>
		public int GetBufferedCount()
		{
			return this.client.GetTimeoutSeconds();
		}
		public void SetBufferLimit(int value)
		{
			try
			{
				this.client.SetTimeoutSeconds(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns ApplyConfig's result for the given string; a PgpException there arrives as
		/// CryptoException.
		/// </summary>
		public string Query(string destinationHost)
		{
			try
			{
				return this.client.ApplyConfig(destinationHost);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns the array produced by DecodeStringToBytes, with the same exception wrapping.
		/// </summary>
		public byte[] QueryBytes(string destinationHost)
		{
			try
			{
				return this.client.DecodeStringToBytes(destinationHost);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Calls PauseBriefly on the runner; this Reset does not call the runner's own Reset, which
		/// Close uses.
		/// </summary>
		public void Reset()
		{
			try
			{
				this.client.PauseBriefly();
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns EncodeBytesToString's result for the given bytes.
		/// </summary>
		public string ProcessBytes(byte[] enquiryBytes)
		{
			try
			{
				return this.client.EncodeBytesToString(enquiryBytes);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Hands the string to the runner's WriteText.
		/// </summary>
		public void SetCommand(string value)
		{
			try
			{
				this.client.WriteText(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns DecodeText's result for the data and feature string.
		/// </summary>
		public string Encode(byte[] data, string feature)
		{
			try
			{
				return this.client.DecodeText(data, feature);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns ReadFieldBytes' result for the two arguments.
		/// </summary>
		public byte[] Decode(byte[] connectionInfo, string identityFile)
		{
			try
			{
				return this.client.ReadFieldBytes(connectionInfo, identityFile);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Calls Interrupt on the runner.
		/// </summary>
		public void Flush()
		{
			try
			{
				this.client.Interrupt();
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Calls the runner's Reset but keeps the runner; Dispose is what releases it and sets the
		/// field to null.
		/// </summary>
		public void Close()
		{
			try
			{
				this.client.Reset();
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Passes the caller's array to SendBytes without cloning.
		/// </summary>
		public void SetData(byte[] value)
		{
			try
			{
				this.client.SendBytes(value);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Returns the array AppendField builds from the data, algorithm and identity arguments.
		/// </summary>
		public byte[] Sign(byte[] data, string algorithm, string identity)
		{
			try
			{
				return this.client.AppendField(data, algorithm, identity);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Calls Disconnect2 on the runner.
		/// </summary>
		public void Verify()
		{
			try
			{
				this.client.Disconnect2();
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Passes host and port to the runner's ConnectTo, wrapping any PgpException.
		/// </summary>
		public void SetOption(string destinationHost, int destinationPort)
		{
			try
			{
				this.client.ConnectTo(destinationHost, destinationPort);
			}
			catch (PgpException error)
			{
				throw new CryptoException(error);
			}
		}
		/// <summary>
		/// Each WriteBase method relays one callback to the sink member of matching shape; the ?.
		/// operator makes every one a no-op while the sink is null, and all are virtual so a
		/// subclass can handle events before or instead of the sink.
		/// </summary>
		public virtual void WriteBaseCode(int code, string text) => this.eventSink?.LogCode(code, text);

        public virtual void WriteBaseEntry2(string text, int code, string detail) => this.eventSink?.LogNamedEvent(text, code, detail);

        /// <summary>
        /// Goes to LogCount, although it has the same parameters as WriteBaseCode and the first
        /// WriteBaseLabel.
        /// </summary>
        public virtual void WriteBaseValue(int code, string text) => this.eventSink?.LogCount(code, text);

        public virtual void WriteBaseLabel(int code, string text) => this.eventSink?.LogStatus(code, text);

        /// <summary>
        /// This overload takes two strings and goes to LogTriple; the one-string WriteBaseLabel
        /// goes to LogStatus.
        /// </summary>
        public virtual void WriteBaseLabel(int code, string first, string second) => this.eventSink?.LogTriple(code, first, second);

        public virtual void WriteBaseList(string[] items) => this.eventSink?.LogNames(items);

        public virtual void WriteBaseEntry(string user, string name, string instruction, string[] prompts, bool echo) => this.eventSink?.LogDetails(user, name, instruction, prompts, echo);

        /// <summary>
        /// The proceed array is passed by reference, so any value the sink writes into it is
        /// visible to whoever raised the event.
        /// </summary>
        public virtual void WriteBaseSegment(byte[] data, string lineage, string user, string service, string keyAlgorithm, string publicKey, bool[] proceed) => this.eventSink?.LogBlob(data, lineage, user, service, keyAlgorithm, publicKey, proceed);

        public virtual void WriteBaseName(string text) => this.eventSink?.LogMessage(text);

        public virtual void WriteBaseBuffer(byte[] data) => this.eventSink?.LogBytes(data);

        /// <summary>
        /// Same byte-array shape as WriteBaseBuffer but relayed to LogPayload instead of LogBytes.
        /// </summary>
        public virtual void WriteBaseData(byte[] data) => this.eventSink?.LogPayload(data);
	}
}
