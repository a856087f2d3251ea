/*
 * Wraps one SshClient2 session behind a flat set of getters, setters and actions, and relays the
 * session's callbacks to an optional IDocumentReader. The constructor builds the session and loads
 * its defaults. After that, almost every member forwards in a single call to one of these: the
 * session, its channel table, its proxy settings, or one of the two certificate objects returned
 * by GetDataStream and GetSshClientCertificate. Setters and actions that call into the session
 * turn a PgpException into a CryptoException that wraps it, while getters let exceptions pass
 * unchanged. Byte arrays are cloned or sliced before being handed on, and integer codes are
 * translated to and from fixed upper-case names.
 */
namespace Ixvazo
{
	using System;

	/// <summary>
	/// Implements IBaseReaderA and IBaseWriter through the ReadBase and WriteBase members at the
	/// end of the class. Each of those is a null-checked relay to eventHandler.
	/// </summary>
	internal class SshClient : IBaseReaderA, IBaseWriter, IDisposable
	{
		public const int LevelNone = 0;
		public const int LevelOne = 1;
		public const int LevelTwo = 2;
		public const int LevelThree = 3;
		public const int LevelFour = 4;
		public const int LevelFive = 5;
		public const int LevelSix = 6;
		/// <summary>
		/// The wrapped session. It is set once in the constructor and nulled by Dispose, and every
		/// other member dereferences it without a null check.
		/// </summary>
		private SshClient2 client;
		/// <summary>
		/// The target for relayed events. It may be null, in which case every relay method does
		/// nothing.
		/// </summary>
		private IDocumentReader eventHandler;

		/// <summary>
		/// With no handler, events are dropped until SetHandler supplies one.
		/// </summary>
		public SshClient() : this((IDocumentReader) null)
		{
		}

		public SshClient(IDocumentReader handler) : this(handler, null)
		{
		}

		/// <summary>
		/// When owner is null, the session receives this instance as the owner as well, so the
		/// session's second argument is never null.
		/// </summary>
		public SshClient(IDocumentReader handler, object owner)
		{
			eventHandler = handler;
			try
			{
				// This instance is passed as the first argument and implements both callback
				// interfaces. It is also the owner when none is given.
				client = new SshClient2(this, owner != null ? owner : (Object) this);
				// The defaults below are applied in order inside one try block. A PgpException
				// from any step is caught and ends the setup, so the defaults after the failing
				// call are not applied.
				client.SetLocalPort(0);
				// Auth type 2 is the code that SetAuthMethodName produces for "PASSWORD".
				client.SetAuthType(2);
				client.SetCompressionAlgorithms("none,zlib");
				// The algorithm lists are comma-separated name strings. They can be replaced later
				// through SetConnectionString, SetClientBanner, SetMacList, SetCompressionList and
				// SetHostKeyList, which call these same session setters.
				client.ParseEncryptionAlgorithms("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com,chacha20-poly1305@openssh.com");
				// Host, password and user name start as empty strings. They are later replaced by
				// SetCipherPreference, SetKexList and SetHostKeyAlgorithmList respectively, which
				// forward to SetHost, SetPassword and SetUserName.
				client.SetHost("");
				client.SetKeyExchangeAlgorithms("curve25519-sha256,curve25519-sha256@libssh.org,diffie-hellman-group14-sha1,diffie-hellman-group1-sha1,diffie-hellman-group14-sha256,diffie-hellman-group-exchange-sha256,diffie-hellman-group-exchange-sha1,ecdh-sha2-nistp256,diffie-hellman-group16-sha512,diffie-hellman-group18-sha512,ecdh-sha2-nistp384,ecdh-sha2-nistp521");
				client.SetMacAlgorithms("hmac-sha2-256,hmac-sha2-512,hmac-sha1,hmac-md5,hmac-ripemd160,hmac-sha1-96,hmac-md5-96,hmac-sha2-256-96,hmac-sha2-512-96,hmac-ripemd160-96,hmac-sha2-256-etm@openssh.com,hmac-sha2-512-etm@openssh.com");
				client.SetPassword("");
				// This value is later changed through this class's SetTimeoutSeconds, which
				// forwards to SetPort.
				client.SetPort(22);
				client.SetPublicKeyAlgorithms("ssh-ed25519,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,rsa-sha2-256,rsa-sha2-512,ssh-rsa,ssh-dss,x509v3-sign-rsa,x509v3-sign-dss");
				client.SetUserName("");
				// This value is later changed through SetWindowSize, which forwards to the
				// session's SetTimeoutSeconds.
				client.SetTimeoutSeconds(60);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// The null check makes a second call a no-op. After disposal, every forwarding member
		/// would dereference a null session, so the instance must not be used again.
		/// </summary>
		public void  Dispose()
		{
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
		}

		/// <summary>
		/// Can be called at any time. Passing null stops relaying from the next event on.
		/// </summary>
		public void  SetHandler(IDocumentReader handler)
		{
			eventHandler = handler;
		}

		/// <summary>
		/// Returns a snapshot of the session's channel keys: a new array sized to the current
		/// count. Later additions or removals in the session do not change it, and an empty table
		/// gives a zero-length array.
		/// </summary>
		public object[] GetOptionKeys()
		{
			object[] keys = new object[client.GetChannels().Keys.Count];
			client.GetChannels().Keys.CopyTo(keys, 0);
			return keys;
		}

		/// <summary>
		/// Check a key here before using the keyed accessors below. They index the table directly
		/// and cast the result to SshChannel, so an absent key never yields a default value.
		/// </summary>
		public bool HasOption(string key)
		{
			return client.GetChannels().ContainsKey(key);
		}

		/// <summary>
		/// Each keyed accessor looks up the channel by key and forwards to one SshChannel member.
		/// The getters have no try block, so any exception reaches the caller as it is.
		/// </summary>
		public int GetOptionInt(object key)
		{
			return ((SshChannel) client.GetChannels()[key]).GetBufferLimit();
		}

		public string GetOptionString(object key)
		{
			return ((SshChannel) client.GetChannels()[key]).GetChannelName();
		}

		/// <summary>
		/// The caller's array is cloned before sending, so changing it afterwards cannot alter what
		/// the channel got. A null array is passed on as null.
		/// </summary>
		public void  SetOptionBytes(object key, byte[] value)
		{
			try
			{
				((SshChannel) client.GetChannels()[key]).Send(value != null?(byte[]) value.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// StringHelper.CopyRange extracts the offset and length slice before sending, so its
		/// bounds rules apply here.
		/// </summary>
		public void  SetOptionBytesRange(object key, byte[] value, int offset, int length)
		{
			try
			{
				((SshChannel) client.GetChannels()[key]).Send(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The text is turned into bytes by StringHelper.ToBytes before it reaches the channel.
		/// </summary>
		public void  SetOptionText(object key, string value)
		{
			try
			{
				((SshChannel) client.GetChannels()[key]).Send(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool GetOptionFlag(object key)
		{
			return ((SshChannel) client.GetChannels()[key]).HasNoPending();
		}

		public int GetOptionNumber(object key)
		{
			return ((SshChannel) client.GetChannels()[key]).GetFrameSize();
		}

		/// <summary>
		/// The value is passed to SetFrameSize unchanged. GetOptionNumber reads it back through
		/// GetFrameSize.
		/// </summary>
		public void  SetOptionInt(object key, int value)
		{
			try
			{
				((SshChannel) client.GetChannels()[key]).SetFrameSize(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetOptionValue(object key)
		{
			return ((SshChannel) client.GetChannels()[key]).GetChannelKind();
		}

		public bool IsConnected()
		{
			return client.IsConnected();
		}

		/// <summary>
		/// Forwards the flag to the session's ConnectInternal. Failures surface as CryptoException.
		/// </summary>
		public void  SetEnabledFlag(bool enabled)
		{
			try
			{
				client.ConnectInternal(enabled);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Sets the session's proxy settings object to null. ConnectDefault installs a fresh
		/// FirewallSettings instead, and the proxy accessors below work on whatever
		/// GetProxySettings returns.
		/// </summary>
		public void  Connect()
		{
			try
			{
				client.SetProxySettings(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  ConnectDefault()
		{
			try
			{
				client.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsProxyEnabled()
		{
			return client.GetProxySettings().IsAutoDetect();
		}

		/// <summary>
		/// Toggles auto-detection on the current proxy settings object. IsProxyEnabled reads the
		/// same flag back.
		/// </summary>
		public void  SetProxyEnabled(bool enabled)
		{
			try
			{
				client.GetProxySettings().SetAutoDetect(enabled);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetProxyType()
		{
			return client.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// The codes are not contiguous. Codes 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, and
		/// 10 maps to SOCKS4A. Any other code, such as 4, throws a PgpException, which the
		/// surrounding catch turns into a CryptoException.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int type = GetProxyType();
				switch (type)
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
						throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The code is stored without range checks at this level. Only GetProxyTypeName rejects
		/// codes outside its table.
		/// </summary>
		public void  SetProxyType(int type)
		{
			try
			{
				client.GetProxySettings().SetFirewallType(type);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The inverse of GetProxyTypeName. ToUpper makes the match case-insensitive, so "socks4a"
		/// sets code 10. Null and unknown names raise a PgpException, which is rethrown as a
		/// CryptoException.
		/// </summary>
		public void  SetProxyTypeName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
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
						throw new PgpException("The Enum string value '" + name + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The proxy host, port and credential accessors each forward directly to one member of the
		/// proxy settings object, and their setters wrap PgpException.
		/// </summary>
		public string GetProxyHost()
		{
			return client.GetProxySettings().GetHost();
		}

		public void  SetProxyHost(string host)
		{
			try
			{
				client.GetProxySettings().SetHost(host);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetProxyUser()
		{
			return client.GetProxySettings().GetPassword();
		}

		public void  SetProxyUser(string user)
		{
			try
			{
				client.GetProxySettings().SetPassword(user);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetProxyPort()
		{
			return client.GetProxySettings().GetPort();
		}

		public void  SetProxyPort(int port)
		{
			try
			{
				client.GetProxySettings().SetPort(port);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetProxyPassword()
		{
			return client.GetProxySettings().GetUser();
		}

		public void  SetProxyPassword(string password)
		{
			try
			{
				client.GetProxySettings().SetUser(password);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The local host and port of the session. The constructor set the local port to 0.
		/// </summary>
		public string GetHostName()
		{
			return client.GetLocalHost();
		}


		public void  SetHostName(string host)
		{
			try
			{
				client.SetLocalHost(host);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public int GetPort()
		{
			return client.GetLocalPort();
		}

		public void  SetPort(int port)
		{
			try
			{
				client.SetLocalPort(port);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Host-key credential group. Null clears the session's host key, the parameterless
		/// CertificateManager2 installs an empty one, and the other overloads build one from text,
		/// bytes or a store.
		/// </summary>
		public void  ClearCredentials()
		{
			try
			{
				client.SetHostKey(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetEmptyCredentials()
		{
			try
			{
				client.SetHostKey(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetPasswordCredential(string text)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Byte arrays are cloned before they reach CertificateManager2, so the caller may reuse
		/// its buffer. A null array stays null.
		/// </summary>
		public void  SetKeyCredential(byte[] data)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// storeType is an integer code passed through unchanged, and strings are handed over as
		/// they are.
		/// </summary>
		public void  SetCertificateCredential(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetCertificateCredentialFull(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetBlobCredential(int storeType, string store, string password, byte[] data)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(storeType, store, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Only the byte-array arguments are cloned. In the Full and key variants below, each byte
		/// array is cloned separately and null is kept as null.
		/// </summary>
		public void  SetBytesCredential(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(storeType, store != null?(byte[]) store.Clone():null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetBytesCredentialFull(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(storeType, store != null?(byte[]) store.Clone():null, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetBytesKeyCredential(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				client.SetHostKey(new CertificateManager2(storeType, store != null?(byte[]) store.Clone():null, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Accessors for the object returned by GetDataStream, each reading or writing one of its
		/// members. Byte setters clone the data, slice it with CopyRange or convert text with
		/// ToBytes before calling SetKeyData or SetCertData.
		/// </summary>
		public string GetHostKeyText()
		{
			return client.GetDataStream().GetNotAfter();
		}

		public byte[] GetHostKeyBytes()
		{
			return client.GetDataStream().GetPublicBytes();
		}

		public void  SetHostKeyBytes(byte[] data)
		{
			try
			{
				client.GetDataStream().SetKeyData(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The offset and length slice is taken by StringHelper.CopyRange before SetKeyData sees
		/// it.
		/// </summary>
		public void  SetHostKeyRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetDataStream().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetHostKeyString(string text)
		{
			try
			{
				client.GetDataStream().SetKeyData(StringHelper.ToBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyFileName()
		{
			return client.GetDataStream().GetNotBefore();
		}

		public string GetKeyPassword()
		{
			return client.GetDataStream().GetExtKeyUsage();
		}

		public void  SetKeyPassword(string value)
		{
			try
			{
				client.GetDataStream().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyAlgorithm()
		{
			return client.GetDataStream().GetMd5Fingerprint();
		}

		public string GetKeyComment()
		{
			return client.GetDataStream().GetCommonName();
		}

		public string GetKeyFormat()
		{
			return client.GetDataStream().GetPrivateKeyExport();
		}

		public bool IsKeyEncrypted()
		{
			return client.GetDataStream().HasPrivateKey();
		}

		public string GetKeyCurve()
		{
			return client.GetDataStream().GetPrivateKeyInfo();
		}

		public string GetKeyContainer()
		{
			return client.GetDataStream().GetPrivateKeyExportXml();
		}

		public string GetKeyLabel()
		{
			return client.GetDataStream().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Calls SetStorePasswordIfOpen, the conditional variant, whereas SetKeyName calls the
		/// unconditional SetStorePassword.
		/// </summary>
		public void  SetKeyLabel(string value)
		{
			try
			{
				client.GetDataStream().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetKeySize()
		{
			return client.GetDataStream().GetVersion();
		}

		public string GetKeyHashAlgorithm()
		{
			return client.GetDataStream().GetSerialNumber();
		}

		public string GetKeyUsage()
		{
			return client.GetDataStream().GetSignature();
		}

		public byte[] GetKeyData()
		{
			return client.GetDataStream().GetCertData();
		}

		/// <summary>
		/// A clone is stored, so later writes to the caller's array do not reach the stored data.
		/// </summary>
		public void  SetKeyData(byte[] data)
		{
			try
			{
				client.GetDataStream().SetCertData(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetKeyDataRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetDataStream().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The text is converted by StringHelper.ToBytes and stored through the same SetCertData as
		/// the byte overloads.
		/// </summary>
		public void  SetKeyText(string text)
		{
			try
			{
				client.GetDataStream().SetCertData(StringHelper.ToBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyName()
		{
			return client.GetDataStream().GetStorePassword();
		}

		public void  SetKeyName(string value)
		{
			try
			{
				client.GetDataStream().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetKeyStoreType()
		{
			return client.GetDataStream().GetStoreType();
		}

		/// <summary>
		/// Codes 0 to 22 are contiguous, and 99 stands alone for AUTO. So 14 returns PPKFILE, while
		/// 23 or 98 throws a PgpException that leaves as a CryptoException.
		/// </summary>
		public string GetKeyStoreTypeName()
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
						throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The code is passed through unchanged. Only the name methods restrict it to the table.
		/// </summary>
		public void  SetKeyStoreType(int type)
		{
			try
			{
				client.GetDataStream().SetStoreType(type);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The name-to-code inverse of GetKeyStoreTypeName, matched after ToUpper, so "pemkey_file"
		/// sets 6. Null or unknown names raise a PgpException, which is turned into a
		/// CryptoException.
		/// </summary>
		public void  SetKeyStoreTypeName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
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
						throw new PgpException("The Enum string value '" + name + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyStoreLocation()
		{
			return client.GetDataStream().GetSubjectNameText();
		}

		public void  SetKeyStoreLocation(string value)
		{
			try
			{
				client.GetDataStream().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyStoreName()
		{
			return client.GetDataStream().GetSubjectAltNames();
		}

		public string GetKeyStoreUser()
		{
			return client.GetDataStream().GetSubjectKeyHash();
		}

		public string GetKeyStoreSecret()
		{
			return client.GetDataStream().GetSubjectText();
		}

		public string GetKeyStoreAlias()
		{
			return client.GetDataStream().GetIssuerHash();
		}

		public string GetKeyStoreLabel()
		{
			return client.GetDataStream().GetKeyUsageName();
		}

		public void  SetKeyStoreLabel(string value)
		{
			try
			{
				client.GetDataStream().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetKeyStoreIndex()
		{
			return client.GetDataStream().GetKeyUsageFlags();
		}

		/// <summary>
		/// The integer goes to SetKeyUsageFlags as given, with no masking or range check here.
		/// </summary>
		public void  SetKeyStoreIndex(int value)
		{
			try
			{
				client.GetDataStream().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyStoreTag()
		{
			return client.GetDataStream().GetSignatureAlgorithm();
		}

		public int GetAuthMethod()
		{
			return client.GetAbsoluteTimeout();
		}

		/// <summary>
		/// Seven codes, 0 to 6, each have a fixed name. Code 7 or any negative code throws and is
		/// rethrown as a CryptoException.
		/// </summary>
		public string GetAuthMethodName()
		{
			try
			{
				int method = GetAuthMethod();
				switch (method)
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
						throw new PgpException("The Enum value '" + method.ToString() + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Sets the session's auth type, using the same setter the constructor called with 2.
		/// </summary>
		public void  SetAuthMethod(int method)
		{
			try
			{
				client.SetAuthType(method);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The name-to-code inverse of GetAuthMethodName after ToUpper, so "public_key" sets 3. The
		/// value is set through SetAuthMethod, which wraps session errors itself.
		/// </summary>
		public void  SetAuthMethodName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{

					case "NONE": 
						SetAuthMethod(0);
						break;

					case "MULTI_FACTOR": 
						SetAuthMethod(1);
						break;

					case "PASSWORD": 
						SetAuthMethod(2);
						break;

					case "PUBLIC_KEY": 
						SetAuthMethod(3);
						break;

					case "KEYBOARD_INTERACTIVE": 
						SetAuthMethod(4);
						break;

					case "GSSAPIWITH_MIC": 
						SetAuthMethod(5);
						break;

					case "CUSTOM": 
						SetAuthMethod(6);
						break;

					default: 
						throw new PgpException("The Enum string value '" + name + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Client certificate group, parallel to the host-key credential setters. Null clears, an
		/// empty CertificateManager2 resets, and the other overloads clone any byte arrays before
		/// building the certificate.
		/// </summary>
		public void  ClearAuthData()
		{
			try
			{
				client.SetClientCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetEmptyAuthData()
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthText(string text)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthBytes(byte[] data)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthCredentials(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthCredentialsFull(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthBlob(int storeType, string store, string password, byte[] data)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(storeType, store, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthBytesPair(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(storeType, store != null?(byte[]) store.Clone():null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthBytesTriple(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(storeType, store != null?(byte[]) store.Clone():null, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetAuthKeyBytes(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				client.SetClientCertificate(new CertificateManager2(storeType, store != null?(byte[]) store.Clone():null, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The same forwarding as the host-key block above, but against the object returned by
		/// GetSshClientCertificate.
		/// </summary>
		public string GetPublicKeyText()
		{
			return client.GetSshClientCertificate().GetNotAfter();
		}

		public byte[] GetPublicKeyBytes()
		{
			return client.GetSshClientCertificate().GetPublicBytes();
		}

		/// <summary>
		/// The array is cloned before SetKeyData. A null array is forwarded as null.
		/// </summary>
		public void  SetPublicKeyBytes(byte[] data)
		{
			try
			{
				client.GetSshClientCertificate().SetKeyData(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The slice is copied by StringHelper.CopyRange, so the stored key data is independent of
		/// the caller's array.
		/// </summary>
		public void  SetPublicKeyRange(byte[] data, int offset, int length)
		{
			try
			{
				client.GetSshClientCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetPublicKeyString(string text)
		{
			try
			{
				client.GetSshClientCertificate().SetKeyData(StringHelper.ToBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPublicKeyName()
		{
			return client.GetSshClientCertificate().GetNotBefore();
		}

		public string GetPublicKeyAlgorithm()
		{
			return client.GetSshClientCertificate().GetExtKeyUsage();
		}

		public void  SetPublicKeyAlgorithm(string value)
		{
			try
			{
				client.GetSshClientCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPublicKeyComment()
		{
			return client.GetSshClientCertificate().GetMd5Fingerprint();
		}

		public string GetPublicKeyFormat()
		{
			return client.GetSshClientCertificate().GetCommonName();
		}

		public string GetPublicKeyEncryption()
		{
			return client.GetSshClientCertificate().GetPrivateKeyExport();
		}

		public bool IsPublicKeyValid()
		{
			return client.GetSshClientCertificate().HasPrivateKey();
		}

		public string GetPublicKeyContainer()
		{
			return client.GetSshClientCertificate().GetPrivateKeyInfo();
		}

		public string GetPublicKeyUsage()
		{
			return client.GetSshClientCertificate().GetPrivateKeyExportXml();
		}

		public string GetPublicKeyLabel()
		{
			return client.GetSshClientCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Like SetKeyLabel, this uses SetStorePasswordIfOpen, unlike SetPublicKeyTitle, which
		/// calls SetStorePassword.
		/// </summary>
		public void  SetPublicKeyLabel(string value)
		{
			try
			{
				client.GetSshClientCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPublicKeySize()
		{
			return client.GetSshClientCertificate().GetVersion();
		}

		public string GetPublicKeyHash()
		{
			return client.GetSshClientCertificate().GetSerialNumber();
		}

		public string GetPublicKeyTag()
		{
			return client.GetSshClientCertificate().GetSignature();
		}

		public byte[] GetPublicKeyData()
		{
			return client.GetSshClientCertificate().GetCertData();
		}

		/// <summary>
		/// SetPublicKeyDataBytes, SetPublicKeySegment and SetPublicKeyValue all end in SetCertData.
		/// They differ only in whether the bytes are cloned, sliced or converted from text.
		/// </summary>
		public void  SetPublicKeyDataBytes(byte[] data)
		{
			try
			{
				client.GetSshClientCertificate().SetCertData(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetPublicKeySegment(byte[] data, int offset, int length)
		{
			try
			{
				client.GetSshClientCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  SetPublicKeyValue(string text)
		{
			try
			{
				client.GetSshClientCertificate().SetCertData(StringHelper.ToBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPublicKeyTitle()
		{
			return client.GetSshClientCertificate().GetStorePassword();
		}

		public void  SetPublicKeyTitle(string value)
		{
			try
			{
				client.GetSshClientCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPublicKeyFormatCode()
		{
			return client.GetSshClientCertificate().GetStoreType();
		}

		/// <summary>
		/// The same code-to-name table as GetKeyStoreTypeName, applied to GetPublicKeyFormatCode.
		/// When adding a store type, update both tables together.
		/// </summary>
		public string GetPublicKeyFormatName()
		{
			try
			{
				int type = GetPublicKeyFormatCode();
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
						throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The code is forwarded to SetStoreType on the client certificate object without any check
		/// here.
		/// </summary>
		public void  SetPublicKeyFormat(int type)
		{
			try
			{
				client.GetSshClientCertificate().SetStoreType(type);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The inverse of GetPublicKeyFormatName. Matching is case-insensitive, and unknown or null
		/// names surface as a CryptoException.
		/// </summary>
		public void  SetPublicKeyFormatName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper())
				{

					case "USER": 
						SetPublicKeyFormat(0);
						break;

					case "MACHINE": 
						SetPublicKeyFormat(1);
						break;

					case "PFXFILE": 
						SetPublicKeyFormat(2);
						break;

					case "PFXBLOB": 
						SetPublicKeyFormat(3);
						break;

					case "JKSFILE": 
						SetPublicKeyFormat(4);
						break;

					case "JKSBLOB": 
						SetPublicKeyFormat(5);
						break;

					case "PEMKEY_FILE": 
						SetPublicKeyFormat(6);
						break;

					case "PEMKEY_BLOB": 
						SetPublicKeyFormat(7);
						break;

					case "PUBLIC_KEY_FILE": 
						SetPublicKeyFormat(8);
						break;

					case "PUBLIC_KEY_BLOB": 
						SetPublicKeyFormat(9);
						break;

					case "SSHPUBLIC_KEY_BLOB": 
						SetPublicKeyFormat(10);
						break;

					case "P7BFILE": 
						SetPublicKeyFormat(11);
						break;

					case "P7BBLOB": 
						SetPublicKeyFormat(12);
						break;

					case "SSHPUBLIC_KEY_FILE": 
						SetPublicKeyFormat(13);
						break;

					case "PPKFILE": 
						SetPublicKeyFormat(14);
						break;

					case "PPKBLOB": 
						SetPublicKeyFormat(15);
						break;

					case "XMLFILE": 
						SetPublicKeyFormat(16);
						break;

					case "XMLBLOB": 
						SetPublicKeyFormat(17);
						break;

					case "JWKFILE": 
						SetPublicKeyFormat(18);
						break;

					case "JWKBLOB": 
						SetPublicKeyFormat(19);
						break;

					case "SECURITY_KEY": 
						SetPublicKeyFormat(20);
						break;

					case "BCFKSFILE": 
						SetPublicKeyFormat(21);
						break;

					case "BCFKSBLOB": 
						SetPublicKeyFormat(22);
						break;

					case "AUTO": 
						SetPublicKeyFormat(99);
						break;

					default: 
						throw new PgpException("The Enum string value '" + name + "' is invalid.");

				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPublicKeyStore()
		{
			return client.GetSshClientCertificate().GetSubjectNameText();
		}

		public void  SetPublicKeyStore(string value)
		{
			try
			{
				client.GetSshClientCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPublicKeyOwner()
		{
			return client.GetSshClientCertificate().GetSubjectAltNames();
		}

		public string GetPublicKeyIssuer()
		{
			return client.GetSshClientCertificate().GetSubjectKeyHash();
		}

		public string GetPublicKeyRole()
		{
			return client.GetSshClientCertificate().GetSubjectText();
		}

		public string GetPublicKeyScope()
		{
			return client.GetSshClientCertificate().GetIssuerHash();
		}

		public string IsPublicKeyTrusted()
		{
			return client.GetSshClientCertificate().GetKeyUsageName();
		}

		public void  SetPublicKeyScope(string value)
		{
			try
			{
				client.GetSshClientCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPublicKeyIndex()
		{
			return client.GetSshClientCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// The flags integer is passed to SetKeyUsageFlags unchanged.
		/// </summary>
		public void  SetPublicKeyIndex(int value)
		{
			try
			{
				client.GetSshClientCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPublicKeyNote()
		{
			return client.GetSshClientCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The getters in this group cast the session to SshSessionBase, so each call binds to that
		/// type's member even if SshClient2 declares one with the same name. The setters call the
		/// SshClient2 methods the constructor used for the defaults.
		/// </summary>
		public string GetServerBanner()
		{
			return ((SshSessionBase) client).GetCompressionAlgorithms();
		}

		/// <summary>
		/// Forwards to SetCompressionAlgorithms, whose default is "none,zlib" from the constructor.
		/// </summary>
		public void  SetConnectionString(string value)
		{
			try
			{
				client.SetCompressionAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetClientBanner()
		{
			return ((SshSessionBase) client).GetEncryptionAlgorithms();
		}

		/// <summary>
		/// Forwards to ParseEncryptionAlgorithms, the call the constructor used to load the default
		/// cipher list.
		/// </summary>
		public void  SetClientBanner(string value)
		{
			try
			{
				client.ParseEncryptionAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCipherPreference()
		{
			return client.GetHost();
		}

		public void  SetCipherPreference(string value)
		{
			try
			{
				client.SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetMacList()
		{
			return ((SshSessionBase) client).GetKeyExchangeAlgorithms();
		}

		/// <summary>
		/// Forwards to SetKeyExchangeAlgorithms, replacing the constructor's default list.
		/// </summary>
		public void  SetMacList(string value)
		{
			try
			{
				client.SetKeyExchangeAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetCompressionList()
		{
			return ((SshSessionBase) client).GetMacAlgorithms();
		}

		/// <summary>
		/// Forwards to SetMacAlgorithms, replacing the constructor's default list.
		/// </summary>
		public void  SetCompressionList(string value)
		{
			try
			{
				client.SetMacAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKexList()
		{
			return client.GetLocalPath();
		}

		public void  SetKexList(string value)
		{
			try
			{
				client.SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetTimeoutSeconds()
		{
			return client.GetPort();
		}

		/// <summary>
		/// Forwards to the session's SetPort, the setter the constructor called with 22.
		/// </summary>
		public void  SetTimeoutSeconds(int value)
		{
			try
			{
				client.SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyList()
		{
			return ((SshSessionBase) client).GetPublicKeyNames();
		}

		/// <summary>
		/// Forwards to SetPublicKeyAlgorithms, replacing the default list set in the constructor.
		/// </summary>
		public void  SetHostKeyList(string value)
		{
			try
			{
				client.SetPublicKeyAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHostKeyAlgorithmList()
		{
			return client.GetDelay();
		}

		public void  SetHostKeyAlgorithmList(string value)
		{
			try
			{
				client.SetUserName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetWindowSize()
		{
			return client.GetTimeoutSeconds();
		}

		/// <summary>
		/// Forwards to the session's SetTimeoutSeconds, whose default from the constructor is 60.
		/// </summary>
		public void  SetWindowSize(int value)
		{
			try
			{
				client.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// From here on, each action is a single call into the session with PgpException converted.
		/// Results and side effects are those of the SshClient2 method named in the body.
		/// </summary>
		public void  SetSubsystem(string value)
		{
			try
			{
				client.CloseChannel(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ProcessText(string text)
		{
			try
			{
				return client.ApplyConfig(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// ProcessBytes and EncodeBytes map to the session's DecodeStringToBytes and
		/// EncodeBytesToString.
		/// </summary>
		public byte[] ProcessBytes(string text)
		{
			try
			{
				return client.DecodeStringToBytes(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Forwards to PauseBriefly. The session object stays alive, unlike with Dispose.
		/// </summary>
		public void  Shutdown()
		{
			try
			{
				client.PauseBriefly();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string EncodeBytes(byte[] data)
		{
			try
			{
				return client.EncodeBytesToString(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  Reset()
		{
			try
			{
				client.Process();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The data and format go to DecodeText unchanged, and its string result is returned as it
		/// is.
		/// </summary>
		public string ConvertBytesToString(byte[] data, string format)
		{
			try
			{
				return client.DecodeText(data, format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Forwards both arguments to ReadFieldBytes and returns the array it produces.
		/// </summary>
		public byte[] ConvertStringToBytes(byte[] data, string format)
		{
			try
			{
				return client.ReadFieldBytes(data, format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ComputeHash(string text)
		{
			try
			{
				return client.ReadSetting(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// All four arguments go to ReadSettingValue in the same order.
		/// </summary>
		public string ComputeKeyed(string first, int firstValue, string second, int secondValue)
		{
			try
			{
				return client.ReadSettingValue(first, firstValue, second, secondValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// All six arguments go to OpenTerminal in the same order.
		/// </summary>
		public void  SetForwarding(string terminal, string modes, int width, int height, bool request, string extra)
		{
			try
			{
				client.OpenTerminal(terminal, modes, width, height, request, extra);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void  ResetPipe()
		{
			try
			{
				client.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Unlike SetOptionBytes, the data array is passed on as it is rather than cloned.
		/// </summary>
		public void  SendData(string channel, byte[] data)
		{
			try
			{
				client.SendChannelData(channel, data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The type code and data go to SendMessage unchanged, with no clone of the array.
		/// </summary>
		public void  SendPacket(string channel, int type, byte[] data)
		{
			try
			{
				client.SendMessage(channel, type, data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Forwards to AppendField and returns its array.
		/// </summary>
		public byte[] DeriveKey(byte[] data, string first, string second)
		{
			try
			{
				return client.AppendField(data, first, second);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Forwards to Disconnect2. The session object is kept, unlike Dispose, which releases and
		/// nulls it.
		/// </summary>
		public void  Flush()
		{
			try
			{
				client.Disconnect2();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The host and port are passed straight to ConnectTo.
		/// </summary>
		public void  SetOption(string host, int port)
		{
			try
			{
				client.ConnectTo(host, port);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The service name and both strings go to StartServiceChannel in order.
		/// </summary>
		public void  Notify(string service, string first, string second)
		{
			try
			{
				client.StartServiceChannel(service, first, second);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each relay checks eventHandler and forwards its arguments unchanged to one
		/// IDocumentReader method, doing nothing when no handler is set. Handler exceptions are not
		/// caught here and reach whoever raised the event.
		/// </summary>
		public virtual void  ReadBaseCode(int command, string message)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentCode(command, message);
		}
		public virtual void  ReadBaseEntry(string prompt, int echo, string reply)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentEntry(prompt, echo, reply);
		}
		public virtual void  ReadBaseValue(int command, string message)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentValue(command, message);
		}
		public virtual void  ReadBaseLabel(int command, string message)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentLabel(command, message);
		}
		/// <summary>
		/// This pairs by call, not by name: it relays to ReadDocumentPair.
		/// </summary>
		public virtual void  WriteBaseLabel(int command, string user, string message)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentPair(command, user, message);
		}
		public virtual void  ReadBaseName(string key)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentName(key);
		}
		public virtual void  ReadBaseBytes(string host, byte[] key)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentBytes(host, key);
		}
		/// <summary>
		/// Relays to ReadDocumentKey. ReadBaseKey below goes to ReadDocumentTag and ReadBaseTag to
		/// ReadDocumentTitle, so follow the call when tracing an event.
		/// </summary>
		public virtual void  ReadBaseTitle(string key)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentKey(key);
		}
		public virtual void  ReadBaseKey(string key)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentTag(key);
		}
		/// <summary>
		/// The reject array is the caller's own instance, so values a handler writes into it are
		/// visible once this method returns.
		/// </summary>
		public virtual void  ReadBaseBlock(string hostname, string alg, byte[] fingerprint, bool[] reject)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentBlock(hostname, alg, fingerprint, reject);
		}
		public virtual void  ReadBaseTag(string banner)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentTitle(banner);
		}
		public virtual void  ReadBaseSegment(string hostname, string alg, byte[] fingerprint, bool[] reject)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentSegment(hostname, alg, fingerprint, reject);
		}
		public virtual void  ReadBaseData(string hostname, string alg, byte[] fingerprint)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentData(hostname, alg, fingerprint);
		}
		public virtual void  WriteBaseList(string[] methods)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentList(methods);
		}
		/// <summary>
		/// accept is passed by value, so a handler cannot change it. Only the bool arrays in the
		/// block, segment and WriteBaseSegment relays carry a decision back.
		/// </summary>
		public virtual void  WriteBaseEntry(string username, string service, string methodname, string[] info, bool accept)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentGroup(username, service, methodname, info, accept);
		}
		/// <summary>
		/// All seven arguments go through in order. The same array instance reaches
		/// ReadDocumentSegment2, so a handler's writes to reject reach the caller.
		/// </summary>
		public virtual void  WriteBaseSegment(byte[] clientid, string cversion, string sversion, string extensions, string capabilities, string kexalgs, bool[] reject)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentSegment2(clientid, cversion, sversion, extensions, capabilities, kexalgs, reject);
		}
		public virtual void  WriteBaseName(string message)
		{
			if (eventHandler != null)
				eventHandler.ReadDocumentItem(message);
		}
	}
}
