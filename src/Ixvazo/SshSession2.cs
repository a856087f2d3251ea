/*
 * Wraps a SessionCore behind a flat facade. The constructor builds the core and applies default
 * settings; after that, nearly every public member reads or writes one value on the core, on its
 * proxy settings, on one of its two certificate objects, or on an entry in its channel map.
 * Setters and actions catch PgpException and rethrow it wrapped in CryptoException, while plain
 * getters let exceptions pass through unchanged. Paired switch methods map the integer codes for
 * proxy type, key store format and auth method to upper-case names and back. Events travel the
 * other way: they arrive through the IBaseReaderC and IBaseWriter methods at the end and are
 * forwarded to an optional IMessageWriter listener.
 */
using System;
namespace Ixvazo
{
	/// <summary>
	/// Implements IDisposable because it creates and holds the SessionCore, which Dispose releases.
	/// </summary>
	class SshSession2 : IBaseReaderC, IBaseWriter, System.IDisposable
	{
		
		/// <summary>
		/// Connection state codes, numbered consecutively from Idle = 0 to Closed = 6.
		/// </summary>
		public const int Idle = 0;
		
		public const int Connecting = 1;
		
		public const int Handshaking = 2;
		
		public const int Authenticating = 3;
		
		public const int Connected = 4;
		
		public const int Closing = 5;
		
		public const int Closed = 6;
		/// <summary>
		/// Core object holding the settings, channels and certificates. Every member except
		/// Dispose, SetListener and the callback methods dereferences it, so it must be non-null
		/// when they run.
		/// </summary>
		private SessionCore session;
		
		/// <summary>
		/// Receiver for forwarded events. It may be null, in which case each callback does nothing,
		/// and SetListener can replace it at any time.
		/// </summary>
		private IMessageWriter listener;
		
		/// <summary>
		/// Creates a session with no listener, so events are dropped until SetListener supplies
		/// one.
		/// </summary>
		public SshSession2():this((IMessageWriter) null)
		{
		}
		
		/// <summary>
		/// Chains to the full constructor with a null owner, so the instance itself becomes the
		/// owner handed to the core.
		/// </summary>
		public SshSession2(IMessageWriter listener):this(listener, (System.Object) null)
		{
		}
		
		/// <summary>
		/// The owner falls back to this instance when null. The core is built first and the
		/// defaults are then applied in sequence. A PgpException from any of these calls is caught
		/// here, so the defaults after the failing call are skipped.
		/// </summary>
		public SshSession2(IMessageWriter listener, System.Object owner)
		{
			this.listener = listener;
			try
			{
				// The core receives this instance, which implements IBaseReaderC and IBaseWriter,
				// together with the resolved owner.
				session = new SessionCore(this, owner == null?this:owner);
				// Defaults are local port 0 and auth method 2, which GetAuthMethodName reports as
				// PASSWORD. Compression is listed as none, then zlib.
				session.SetLocalPort(0);
				session.SetAuthMethod(2);
				session.SetCompressionAlgorithms("none,zlib");
				// The cipher list is passed as one comma-separated string. GetSessionStatus reads
				// it back and SetSessionBanner replaces it.
				session.SetEncryptionAlgorithms("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com,chacha20-poly1305@openssh.com");
				session.SetIdentity("");
				session.SetCharset("");
				// SSH port 22 and a 60-second timeout, read back later through GetSessionRetries
				// and GetSessionKeepAlive.
				session.SetSshPort(22);
				session.SetVersion("");
				session.SetTimeoutSeconds(60);
			}
			catch (PgpException)
			{}
		}
		
		/// <summary>
		/// Disposes the core and clears the field, so a second call does nothing. After this, only
		/// Dispose, SetListener and the callbacks avoid dereferencing the null session.
		/// </summary>
		public void  Dispose()
		{
			if (session != null)
			{
				session.Dispose();
				session = null;
			}
		}
		
		/// <summary>
		/// Swaps the event receiver, and the next callback uses the new value. Passing null stops
		/// forwarding.
		/// </summary>
		public void  SetListener(IMessageWriter value)
		{
			listener = value;
		}
		
		/// <summary>
		/// Snapshots the channel map's keys into a new array sized to the current count. Later
		/// changes to the map do not alter the returned array, and an empty map yields a
		/// zero-length array.
		/// </summary>
		public System.Object[] GetSettingNames()
		{
			System.Object[] names = new System.Object[session.GetChannels().Keys.Count];
			session.GetChannels().Keys.CopyTo(names, 0);
			return names;
		}
		
		/// <summary>
		/// Membership test on the channel map by name.
		/// </summary>
		public bool HasSetting(System.String name)
		{
			return session.GetChannels().ContainsKey(name);
		}
		
		/// <summary>
		/// Looks up the entry by key and casts it to SshChannel, whereas the sibling accessors cast
		/// to ISettingEntry. A non-null entry of another type raises InvalidCastException.
		/// </summary>
		public int GetIntSetting(System.Object key)
		{
			return ((SshChannel) session.GetChannels()[key]).GetBufferLimit();
		}
		
		/// <summary>
		/// Reads the entry's channel name. The same lookup-and-cast pattern repeats in each keyed
		/// accessor below, and none of these getters wrap exceptions.
		/// </summary>
		public System.String GetStringSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetChannelName();
		}
		
		public System.String GetTextSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetText();
		}
		
		public int GetNumericSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetMaxPacketSize();
		}
		
		/// <summary>
		/// The array is cloned before Send, so later edits by the caller cannot reach the channel,
		/// and null is forwarded as null. A PgpException surfaces as CryptoException.
		/// </summary>
		public void  SetBytesSetting(System.Object key, byte[] data)
		{
			try
			{
				((ISettingEntry) session.GetChannels()[key]).Send(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Passes data, offset and length to StringHelper.CopyRange and sends that result instead
		/// of the whole array.
		/// </summary>
		public void  SetBytesRangeSetting(System.Object key, byte[] data, int offset, int length)
		{
			try
			{
				((ISettingEntry) session.GetChannels()[key]).Send(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Converts the string with StringHelper.ToBytes before sending, which gives a third input
		/// form of the same Send call.
		/// </summary>
		public void  SetEncodedSetting(System.Object key, System.String value)
		{
			try
			{
				((ISettingEntry) session.GetChannels()[key]).Send(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetPlainSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetPlainText();
		}
		
		/// <summary>
		/// Hands the string to the entry's SetString, and a PgpException is rewrapped as in every
		/// setter here.
		/// </summary>
		public void  SetStringSetting(System.Object key, System.String value)
		{
			try
			{
				((ISettingEntry) session.GetChannels()[key]).SetString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public int GetNumberSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetNumber();
		}
		
		/// <summary>
		/// Same lookup, followed by SetInt on the entry.
		/// </summary>
		public void  SetIntSetting(System.Object key, int value)
		{
			try
			{
				((ISettingEntry) session.GetChannels()[key]).SetInt(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetRawSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetRaw();
		}
		
		public int GetFlagSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetFlag();
		}
		
		/// <summary>
		/// Returns the entry's GetChannelKind value.
		/// </summary>
		public System.String GetDescriptionSetting(System.Object key)
		{
			return ((ISettingEntry) session.GetChannels()[key]).GetChannelKind();
		}
		
		/// <summary>
		/// Reports session.IsConnected directly, with no exception wrapping.
		/// </summary>
		public bool IsOpen()
		{
			return session.IsConnected();
		}
		
		/// <summary>
		/// The flag is passed straight to session.ConnectInternal, and a PgpException comes back as
		/// CryptoException.
		/// </summary>
		public void  SetEnabledFlag(bool enabled)
		{
			try
			{
				session.ConnectInternal(enabled);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Passes null to session.SetProxySettings, whereas UseDefaultAuthenticator installs a
		/// fresh FirewallSettings.
		/// </summary>
		public void  ResetAuthenticator()
		{
			try
			{
				session.SetProxySettings(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Passes a newly constructed FirewallSettings to the core.
		/// </summary>
		public void  UseDefaultAuthenticator()
		{
			try
			{
				session.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Reads IsAutoDetect from the proxy settings object the core currently returns.
		/// </summary>
		public bool GetOptionFlag()
		{
			return session.GetProxySettings().IsAutoDetect();
		}
		
		public void  SetOptionFlag(bool value)
		{
			try
			{
				session.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Returns the raw firewall type code, which GetProxyTypeName translates into a name.
		/// </summary>
		public int GetProxyType()
		{
			return session.GetProxySettings().GetFirewallType();
		}
		
		/// <summary>
		/// Maps the proxy code to a name. For example, 3 yields SOCKS5.
		/// </summary>
		public System.String GetProxyTypeName()
		{
			try
			{
				var type = this.GetProxyType();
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
					
					// SOCKS4A uses code 10, not 4, so codes 4 to 9 fall through to the default
					// case.
					case 10: 
						return "SOCKS4A";
					
					// Unknown codes throw inside the try, so the catch below turns the
					// PgpException into a CryptoException.
					default: 
						throw new PgpException("The Enum value '" + type + "' is invalid.");
					
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetProxyType(int type)
		{
			try
			{
				session.GetProxySettings().SetFirewallType(type);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Reverse of GetProxyTypeName. ToUpper makes the match case-insensitive, so socks4a
		/// becomes SOCKS4A and sets code 10.
		/// </summary>
		public void  SetProxyTypeByName(System.String name)
		{
			try
			{
				// Null is rejected explicitly so the case stays on the PgpException path, since
				// calling name.ToUpper on null would raise a different exception.
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				
				switch (name.ToUpper())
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
					
					// An unmatched name throws before any type is set.
					default: 
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
					
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetProxyHost()
		{
			return session.GetProxySettings().GetHost();
		}
		
		public void  SetProxyHost(System.String value)
		{
			try
			{
				session.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Returns the proxy settings' GetPassword value, and SetProxyUser below writes the same
		/// field through SetPassword.
		/// </summary>
		public System.String GetProxyUser()
		{
			return session.GetProxySettings().GetPassword();
		}
		
		public void  SetProxyUser(System.String value)
		{
			try
			{
				session.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Proxy port as stored on the proxy settings, which is separate from GetPort, the core's
		/// local port.
		/// </summary>
		public int GetProxyPort()
		{
			return session.GetProxySettings().GetPort();
		}
		
		public void  SetProxyPort(int value)
		{
			try
			{
				session.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Reads GetUser from the proxy settings, matching SetProxyPassword, which calls SetUser.
		/// </summary>
		public System.String GetProxyPassword()
		{
			return session.GetProxySettings().GetUser();
		}
		
		public void  SetProxyPassword(System.String value)
		{
			try
			{
				session.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The core's own local host value, separate from the proxy host.
		/// </summary>
		public System.String GetHost()
		{
			return session.GetLocalHost();
		}
		
		public void  SetHost(System.String value)
		{
			try
			{
				session.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The core's local port, which the constructor sets to 0.
		/// </summary>
		public int GetPort()
		{
			return session.GetLocalPort();
		}
		
		public void  SetPort(int value)
		{
			try
			{
				session.SetLocalPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Passes null to session.SetCertificate. The Key accessors below all work on
		/// session.GetCertificate().
		/// </summary>
		public void  ClearKey()
		{
			try
			{
				session.SetCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Installs a CertificateManager2 built with no arguments.
		/// </summary>
		public void  SetDefaultKey()
		{
			try
			{
				session.SetCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Builds the certificate from a single string.
		/// </summary>
		public void  SetKeyFromText(System.String text)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The CertificateManager2 overloads differ only in input form. Each byte array is cloned
		/// first, and a null array is passed as null.
		/// </summary>
		public void  SetKeyFromBytes(byte[] data)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Store-based form taking a store type code, store name, password and subject.
		/// GetKeyFormatName lists the store type codes.
		/// </summary>
		public void  SetKeyFromParts(int storeType, System.String store, System.String password, System.String subject)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Same as the store-based form, with an extra options string passed through.
		/// </summary>
		public void  SetKeyFromFullParts(int storeType, System.String store, System.String password, System.String subject, System.String options)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(storeType, store, password, subject, options));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The store is given by name and the key material by a cloned byte array.
		/// </summary>
		public void  SetKeyFromPartsAndBytes(int storeType, System.String store, System.String password, byte[] data)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(storeType, store, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The store is given as cloned bytes, and the certificate is selected by subject.
		/// </summary>
		public void  SetKeyFromBytesAndParts(int storeType, byte[] storeData, System.String password, System.String subject)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(storeType, storeData != null?(byte[]) storeData.Clone():null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetKeyFromBytesFullParts(int storeType, byte[] storeData, System.String password, System.String subject, System.String options)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(storeType, storeData != null?(byte[]) storeData.Clone():null, password, subject, options));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The store and data arrays are cloned independently, and either may be null.
		/// </summary>
		public void  SetKeyFromBytesPair(int storeType, byte[] storeData, System.String password, byte[] data)
		{
			try
			{
				session.SetCertificate(new CertificateManager2(storeType, storeData != null?(byte[]) storeData.Clone():null, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Returns the certificate's GetNotAfter value. Like the other certificate getters here, it
		/// does not wrap exceptions.
		/// </summary>
		public System.String GetKeyFingerprint()
		{
			return session.GetCertificate().GetNotAfter();
		}
		
		/// <summary>
		/// Public key bytes of the current certificate.
		/// </summary>
		public byte[] GetKeyBlob()
		{
			return session.GetCertificate().GetPublicBytes();
		}
		
		/// <summary>
		/// Clones the array before passing it to SetKeyData, and null stays null.
		/// </summary>
		public void  SetKeyBlob(byte[] data)
		{
			try
			{
				session.GetCertificate().SetKeyData(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Range form, which passes the result of StringHelper.CopyRange to SetKeyData.
		/// </summary>
		public void  SetKeyBlobRange(byte[] data, int offset, int length)
		{
			try
			{
				session.GetCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Text form, which passes the result of StringHelper.ToBytes to SetKeyData.
		/// </summary>
		public void  SetKeyBlobText(System.String value)
		{
			try
			{
				session.GetCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetKeyComment()
		{
			return session.GetCertificate().GetNotBefore();
		}
		
		public System.String GetKeyAlias()
		{
			return session.GetCertificate().GetExtKeyUsage();
		}
		
		/// <summary>
		/// Writes through SetExtKeyUsage, the value that GetKeyAlias reads back with
		/// GetExtKeyUsage.
		/// </summary>
		public void  SetKeyPassphrase(System.String value)
		{
			try
			{
				session.GetCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetKeyAlgorithm()
		{
			return session.GetCertificate().GetMd5Fingerprint();
		}
		
		public System.String GetKeyCurve()
		{
			return session.GetCertificate().GetCommonName();
		}
		
		public System.String GetKeyHash()
		{
			return session.GetCertificate().GetPrivateKeyExport();
		}
		
		/// <summary>
		/// True when the certificate's HasPrivateKey reports a private key.
		/// </summary>
		public bool IsKeyProtected()
		{
			return session.GetCertificate().HasPrivateKey();
		}
		
		public System.String GetKeyPath()
		{
			return session.GetCertificate().GetPrivateKeyInfo();
		}
		
		public System.String GetKeyFile()
		{
			return session.GetCertificate().GetPrivateKeyExportXml();
		}
		
		public System.String GetKeyPrefix()
		{
			return session.GetCertificate().GetKeyAlgorithmName();
		}
		
		/// <summary>
		/// Calls SetStorePasswordIfOpen on the certificate.
		/// </summary>
		public void  SetKeyAlgorithm(System.String value)
		{
			try
			{
				session.GetCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Returns the certificate's GetVersion number.
		/// </summary>
		public int GetKeyLength()
		{
			return session.GetCertificate().GetVersion();
		}
		
		public System.String GetKeyOwner()
		{
			return session.GetCertificate().GetSerialNumber();
		}
		
		public System.String GetKeyUser()
		{
			return session.GetCertificate().GetSignature();
		}
		
		/// <summary>
		/// Returns GetCertData. This class's SetKeyData, SetKeyDataRange and SetKeyDataText all
		/// write the same value through SetCertData, whereas the SetKeyBlob methods use SetKeyData.
		/// </summary>
		public byte[] GetKeyData()
		{
			return session.GetCertificate().GetCertData();
		}
		
		public void  SetKeyData(byte[] data)
		{
			try
			{
				session.GetCertificate().SetCertData(data != null?(byte[]) data.Clone():null);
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
				session.GetCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetKeyDataText(System.String value)
		{
			try
			{
				session.GetCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// GetKeyName and SetKeyName read and write the certificate's store password.
		/// </summary>
		public System.String GetKeyName()
		{
			return session.GetCertificate().GetStorePassword();
		}
		
		public void  SetKeyName(System.String value)
		{
			try
			{
				session.GetCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Store type code, which GetKeyFormatName turns into a name.
		/// </summary>
		public int GetKeyFormat()
		{
			return session.GetCertificate().GetStoreType();
		}
		
		/// <summary>
		/// Maps store type codes 0 to 22 to names, with 99 as AUTO; for example, 14 gives PPKFILE.
		/// Any other code, such as 23, ends in CryptoException.
		/// </summary>
		public System.String GetKeyFormatName()
		{
			try
			{
				var format = GetKeyFormat();
				switch (format)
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
					
					// 99 is the only code outside the consecutive range 0 to 22.
					case 99: 
						return "AUTO";
					
					default: 
						throw new PgpException("The Enum value '" + format + "' is invalid.");
					
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetKeyFormat(int format)
		{
			try
			{
				session.GetCertificate().SetStoreType(format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Case-insensitive reverse lookup, so jwkblob sets 19. This table must stay in step with
		/// GetKeyFormatName and GetPublicKeyFormatName so that names round-trip.
		/// </summary>
		public void  SetKeyFormatByName(System.String name)
		{
			try
			{
				// The explicit null check keeps the null case on the
				// PgpException-to-CryptoException path.
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				
				switch (name.ToUpper())
				{
					
					case "USER": 
						this.SetKeyFormat(0);
						break;
					
					case "MACHINE": 
						this.SetKeyFormat(1);
						break;
					
					case "PFXFILE": 
						this.SetKeyFormat(2);
						break;
					
					case "PFXBLOB": 
						this.SetKeyFormat(3);
						break;
					
					case "JKSFILE": 
						this.SetKeyFormat(4);
						break;
					
					case "JKSBLOB": 
						this.SetKeyFormat(5);
						break;
					
					case "PEMKEY_FILE": 
						this.SetKeyFormat(6);
						break;
					
					case "PEMKEY_BLOB": 
						this.SetKeyFormat(7);
						break;
					
					case "PUBLIC_KEY_FILE": 
						this.SetKeyFormat(8);
						break;
					
					case "PUBLIC_KEY_BLOB": 
						this.SetKeyFormat(9);
						break;
					
					case "SSHPUBLIC_KEY_BLOB": 
						this.SetKeyFormat(10);
						break;
					
					case "P7BFILE": 
						this.SetKeyFormat(11);
						break;
					
					case "P7BBLOB": 
						this.SetKeyFormat(12);
						break;
					
					case "SSHPUBLIC_KEY_FILE": 
						this.SetKeyFormat(13);
						break;
					
					case "PPKFILE": 
						this.SetKeyFormat(14);
						break;
					
					case "PPKBLOB": 
						this.SetKeyFormat(15);
						break;
					
					case "XMLFILE": 
						this.SetKeyFormat(16);
						break;
					
					case "XMLBLOB": 
						this.SetKeyFormat(17);
						break;
					
					case "JWKFILE": 
						this.SetKeyFormat(18);
						break;
					
					case "JWKBLOB": 
						this.SetKeyFormat(19);
						break;
					
					case "SECURITY_KEY": 
						this.SetKeyFormat(20);
						break;
					
					case "BCFKSFILE": 
						this.SetKeyFormat(21);
						break;
					
					case "BCFKSBLOB": 
						this.SetKeyFormat(22);
						break;
					
					case "AUTO": 
						this.SetKeyFormat(99);
						break;
					
					// An unmatched name throws before SetKeyFormat is reached, so the store type
					// is left as it was.
					default: 
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
					
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetKeyDescription()
		{
			return session.GetCertificate().GetSubjectNameText();
		}
		
		/// <summary>
		/// Writes through the certificate's SetKeyAlias.
		/// </summary>
		public void  SetKeyDescription(System.String value)
		{
			try
			{
				session.GetCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetKeyUsage()
		{
			return session.GetCertificate().GetSubjectAltNames();
		}
		
		public System.String GetKeyExpiry()
		{
			return session.GetCertificate().GetSubjectKeyHash();
		}
		
		public System.String GetKeyIssuer()
		{
			return session.GetCertificate().GetSubjectText();
		}
		
		public System.String GetKeySubject()
		{
			return session.GetCertificate().GetIssuerHash();
		}
		
		public System.String GetKeyThumbprint()
		{
			return session.GetCertificate().GetKeyUsageName();
		}
		
		/// <summary>
		/// Writes the key usage name that GetKeyThumbprint reads back.
		/// </summary>
		public void  SetKeyThumbprint(System.String value)
		{
			try
			{
				session.GetCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public int GetKeyVersion()
		{
			return session.GetCertificate().GetKeyUsageFlags();
		}
		
		/// <summary>
		/// Key usage flags as an int, read back by GetKeyVersion.
		/// </summary>
		public void  SetKeyVersion(int value)
		{
			try
			{
				session.GetCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetKeyTag()
		{
			return session.GetCertificate().GetSignatureAlgorithm();
		}
		
		/// <summary>
		/// Auth method code, which is 2 right after construction.
		/// </summary>
		public int GetAuthMethod()
		{
			return session.GetAuthMethod();
		}
		
		/// <summary>
		/// Codes 0 to 6 map to NONE through CUSTOM, so the constructor's default of 2 reads as
		/// PASSWORD. Any other code ends in CryptoException.
		/// </summary>
		public System.String GetAuthMethodName()
		{
			try
			{
				var method = GetAuthMethod();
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
						throw new PgpException("The Enum value '" + method + "' is invalid.");
					
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetAuthMethod(int method)
		{
			try
			{
				session.SetAuthMethod(method);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Case-insensitive match, so public_key sets 3 and keyboard_interactive sets 4.
		/// </summary>
		public void  SetAuthMethodByName(System.String name)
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
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
					
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The PublicKey family mirrors the Key family but installs through session.SetPrivateKey
		/// and reads through session.GetSshClientCertificate(). This method passes null.
		/// </summary>
		public void  ClearPublicKey()
		{
			try
			{
				session.SetPrivateKey(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Installs a CertificateManager2 built with no arguments.
		/// </summary>
		public void  SetEmptyPublicKey()
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyFromText(System.String text)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Each byte array is cloned before construction, as in the Key family, and null stays
		/// null.
		/// </summary>
		public void  SetPublicKeyFromBytes(byte[] data)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyFromParts(int storeType, System.String store, System.String password, System.String subject)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyFromFullParts(int storeType, System.String store, System.String password, System.String subject, System.String options)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(storeType, store, password, subject, options));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyFromPartsAndBytes(int storeType, System.String store, System.String password, byte[] data)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(storeType, store, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyFromBytesAndParts(int storeType, byte[] storeData, System.String password, System.String subject)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(storeType, storeData != null?(byte[]) storeData.Clone():null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyFromBytesFullParts(int storeType, byte[] storeData, System.String password, System.String subject, System.String options)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(storeType, storeData != null?(byte[]) storeData.Clone():null, password, subject, options));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The store and data arrays are cloned independently before construction.
		/// </summary>
		public void  SetPublicKeyFromBytesPair(int storeType, byte[] storeData, System.String password, byte[] data)
		{
			try
			{
				session.SetPrivateKey(new CertificateManager2(storeType, storeData != null?(byte[]) storeData.Clone():null, password, data != null?(byte[]) data.Clone():null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Same property mapping as GetKeyFingerprint, applied to the client certificate.
		/// </summary>
		public System.String GetPublicKeyFingerprint()
		{
			return session.GetSshClientCertificate().GetNotAfter();
		}
		
		public byte[] GetPublicKeyBlob()
		{
			return session.GetSshClientCertificate().GetPublicBytes();
		}
		
		/// <summary>
		/// Clones the array, then calls SetKeyData on the client certificate.
		/// </summary>
		public void  SetPublicKeyBlob(byte[] data)
		{
			try
			{
				session.GetSshClientCertificate().SetKeyData(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyBlobRange(byte[] data, int offset, int length)
		{
			try
			{
				session.GetSshClientCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyBlobText(System.String value)
		{
			try
			{
				session.GetSshClientCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetPublicKeyComment()
		{
			return session.GetSshClientCertificate().GetNotBefore();
		}
		
		public System.String GetPublicKeyAlias()
		{
			return session.GetSshClientCertificate().GetExtKeyUsage();
		}
		
		public void  SetPublicKeyPassphrase(System.String value)
		{
			try
			{
				session.GetSshClientCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetPublicKeyAlgorithm()
		{
			return session.GetSshClientCertificate().GetMd5Fingerprint();
		}
		
		public System.String GetPublicKeyCurve()
		{
			return session.GetSshClientCertificate().GetCommonName();
		}
		
		public System.String GetPublicKeyHash()
		{
			return session.GetSshClientCertificate().GetPrivateKeyExport();
		}
		
		/// <summary>
		/// True when the client certificate's HasPrivateKey reports a private key.
		/// </summary>
		public bool IsPublicKeyProtected()
		{
			return session.GetSshClientCertificate().HasPrivateKey();
		}
		
		public System.String GetPublicKeyPath()
		{
			return session.GetSshClientCertificate().GetPrivateKeyInfo();
		}
		
		public System.String GetPublicKeyFile()
		{
			return session.GetSshClientCertificate().GetPrivateKeyExportXml();
		}
		
		public System.String GetPublicKeyPrefix()
		{
			return session.GetSshClientCertificate().GetKeyAlgorithmName();
		}
		
		public void  SetPublicKeyAlgorithm(System.String value)
		{
			try
			{
				session.GetSshClientCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public int GetPublicKeyLength()
		{
			return session.GetSshClientCertificate().GetVersion();
		}
		
		public System.String GetPublicKeyOwner()
		{
			return session.GetSshClientCertificate().GetSerialNumber();
		}
		
		public System.String GetPublicKeyUser()
		{
			return session.GetSshClientCertificate().GetSignature();
		}
		
		/// <summary>
		/// Returns GetCertData of the client certificate, which the SetPublicKeyData overloads
		/// write through SetCertData.
		/// </summary>
		public byte[] GetPublicKeyData()
		{
			return session.GetSshClientCertificate().GetCertData();
		}
		
		public void  SetPublicKeyData(byte[] data)
		{
			try
			{
				session.GetSshClientCertificate().SetCertData(data != null?(byte[]) data.Clone():null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyDataRange(byte[] data, int offset, int length)
		{
			try
			{
				session.GetSshClientCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyDataText(System.String value)
		{
			try
			{
				session.GetSshClientCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetPublicKeyName()
		{
			return session.GetSshClientCertificate().GetStorePassword();
		}
		
		public void  SetPublicKeyName(System.String value)
		{
			try
			{
				session.GetSshClientCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public int GetPublicKeyFormat()
		{
			return session.GetSshClientCertificate().GetStoreType();
		}
		
		/// <summary>
		/// Applies the same code table as GetKeyFormatName to the client certificate's store type;
		/// for example, 20 gives SECURITY_KEY.
		/// </summary>
		public System.String GetPublicKeyFormatName()
		{
			try
			{
				var format = GetPublicKeyFormat();
				switch (format)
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
						throw new PgpException("The Enum value '" + format + "' is invalid.");
					
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public void  SetPublicKeyFormat(int format)
		{
			try
			{
				session.GetSshClientCertificate().SetStoreType(format);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Case-insensitive reverse table, so bcfksfile sets 21. A null or unknown name ends in
		/// CryptoException.
		/// </summary>
		public void  SetPublicKeyFormatByName(System.String name)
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
						this.SetPublicKeyFormat(0);
						break;
					
					case "MACHINE": 
						this.SetPublicKeyFormat(1);
						break;
					
					case "PFXFILE": 
						this.SetPublicKeyFormat(2);
						break;
					
					case "PFXBLOB": 
						this.SetPublicKeyFormat(3);
						break;
					
					case "JKSFILE": 
						this.SetPublicKeyFormat(4);
						break;
					
					case "JKSBLOB": 
						this.SetPublicKeyFormat(5);
						break;
					
					case "PEMKEY_FILE": 
						this.SetPublicKeyFormat(6);
						break;
					
					case "PEMKEY_BLOB": 
						this.SetPublicKeyFormat(7);
						break;
					
					case "PUBLIC_KEY_FILE": 
						this.SetPublicKeyFormat(8);
						break;
					
					case "PUBLIC_KEY_BLOB": 
						this.SetPublicKeyFormat(9);
						break;
					
					case "SSHPUBLIC_KEY_BLOB": 
						this.SetPublicKeyFormat(10);
						break;
					
					case "P7BFILE": 
						this.SetPublicKeyFormat(11);
						break;
					
					case "P7BBLOB": 
						this.SetPublicKeyFormat(12);
						break;
					
					case "SSHPUBLIC_KEY_FILE": 
						this.SetPublicKeyFormat(13);
						break;
					
					case "PPKFILE": 
						this.SetPublicKeyFormat(14);
						break;
					
					case "PPKBLOB": 
						this.SetPublicKeyFormat(15);
						break;
					
					case "XMLFILE": 
						this.SetPublicKeyFormat(16);
						break;
					
					case "XMLBLOB": 
						this.SetPublicKeyFormat(17);
						break;
					
					case "JWKFILE": 
						this.SetPublicKeyFormat(18);
						break;
					
					case "JWKBLOB": 
						this.SetPublicKeyFormat(19);
						break;
					
					case "SECURITY_KEY": 
						this.SetPublicKeyFormat(20);
						break;
					
					case "BCFKSFILE": 
						this.SetPublicKeyFormat(21);
						break;
					
					case "BCFKSBLOB": 
						this.SetPublicKeyFormat(22);
						break;
					
					case "AUTO": 
						this.SetPublicKeyFormat(99);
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
		
		public System.String GetPublicKeyDescription()
		{
			return session.GetSshClientCertificate().GetSubjectNameText();
		}
		
		/// <summary>
		/// Writes through SetKeyAlias on the client certificate.
		/// </summary>
		public void  SetPublicKeyDescription(System.String value)
		{
			try
			{
				session.GetSshClientCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetPublicKeyUsage()
		{
			return session.GetSshClientCertificate().GetSubjectAltNames();
		}
		
		public System.String GetPublicKeyExpiry()
		{
			return session.GetSshClientCertificate().GetSubjectKeyHash();
		}
		
		public System.String GetPublicKeyIssuer()
		{
			return session.GetSshClientCertificate().GetSubjectText();
		}
		
		public System.String GetPublicKeySubject()
		{
			return session.GetSshClientCertificate().GetIssuerHash();
		}
		
		public System.String GetPublicKeyThumbprint()
		{
			return session.GetSshClientCertificate().GetKeyUsageName();
		}
		
		public void  SetPublicKeyThumbprint(System.String value)
		{
			try
			{
				session.GetSshClientCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public int GetPublicKeyVersion()
		{
			return session.GetSshClientCertificate().GetKeyUsageFlags();
		}
		
		/// <summary>
		/// Sets the client certificate's key usage flags, which GetPublicKeyVersion reads back.
		/// </summary>
		public void  SetPublicKeyVersion(int value)
		{
			try
			{
				session.GetSshClientCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetPublicKeyTag()
		{
			return session.GetSshClientCertificate().GetSignatureAlgorithm();
		}
		
		/// <summary>
		/// Casts the core to SshSessionBase to read the compression list, which starts as
		/// none,zlib. SetSessionSetting replaces it.
		/// </summary>
		public System.String GetSessionState()
		{
			return ((SshSessionBase) session).GetCompressionAlgorithms();
		}
		
		public void  SetSessionSetting(System.String value)
		{
			try
			{
				session.SetCompressionAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Reads the encryption list through the same cast; the constructor seeds this list.
		/// </summary>
		public System.String GetSessionStatus()
		{
			return ((SshSessionBase) session).GetEncryptionAlgorithms();
		}
		
		public void  SetSessionBanner(System.String value)
		{
			try
			{
				session.SetEncryptionAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Returns session.GetHost, while SetSessionIdentity below writes through SetIdentity.
		/// </summary>
		public System.String GetSessionIdentity()
		{
			return session.GetHost();
		}
		
		public void  SetSessionIdentity(System.String value)
		{
			try
			{
				session.SetIdentity(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Returns session.GetLocalPath, while the setter below calls SetCharset.
		/// </summary>
		public System.String GetSessionCharset()
		{
			return session.GetLocalPath();
		}
		
		public void  SetSessionCharset(System.String value)
		{
			try
			{
				session.SetCharset(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// SSH port, which is 22 by default.
		/// </summary>
		public int GetSessionRetries()
		{
			return session.GetSshPort();
		}
		
		public void  SetSessionRetries(int value)
		{
			try
			{
				session.SetSshPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String GetSessionVersion()
		{
			return session.GetVersion();
		}
		
		public void  SetSessionVersion(System.String value)
		{
			try
			{
				session.SetVersion(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Timeout in seconds, which is 60 by default.
		/// </summary>
		public int GetSessionKeepAlive()
		{
			return session.GetTimeoutSeconds();
		}
		
		public void  SetSessionKeepAlive(int value)
		{
			try
			{
				session.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Passes a named integer option to SetOptionValue.
		/// </summary>
		public void  SetSessionOptionValue(System.String name, int value)
		{
			try
			{
				session.SetOptionValue(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Calls session.CloseChannel with the given name.
		/// </summary>
		public void  RemoveSessionOption(System.String name)
		{
			try
			{
				session.CloseChannel(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Casts the core to SecurityProvider and returns the result of ApplyConfig. Unlike the
		/// plain getters, a PgpException here is wrapped.
		/// </summary>
		public System.String GetSessionValue(System.String name)
		{
			try
			{
				return ((SecurityProvider) session).ApplyConfig(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Turns text into bytes with DecodeStringToBytes, and EncodeSessionBytes goes the other
		/// way.
		/// </summary>
		public byte[] GetSessionBytes(System.String text)
		{
			try
			{
				return session.DecodeStringToBytes(text);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Calls session.PauseBriefly, and a PgpException comes back as CryptoException.
		/// </summary>
		public void  Connect()
		{
			try
			{
				session.PauseBriefly();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public System.String EncodeSessionBytes(byte[] data)
		{
			try
			{
				return session.EncodeBytesToString(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Disconnects the core without clearing the session field; only Dispose clears it.
		/// </summary>
		public void  Disconnect()
		{
			try
			{
				session.Disconnect();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Returns the string result of Sign, whereas ComputeSignature below returns raw bytes.
		/// </summary>
		public System.String SignWithKey(byte[] data, System.String algorithm)
		{
			try
			{
				return session.Sign(data, algorithm);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		public byte[] ComputeSignature(byte[] data, System.String algorithm)
		{
			try
			{
				return session.ComputeSignature(data, algorithm);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Forwards the four endpoint values to the core unchanged.
		/// </summary>
		public void  ForwardPort(System.String localHost, int localPort, System.String remoteHost, int remotePort)
		{
			try
			{
				session.ForwardPort(localHost, localPort, remoteHost, remotePort);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Calls session.Reset.
		/// </summary>
		public void  Rtorlelix()
		{
			try
			{
				session.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Passes the data to SendChannelData as is, without the clone that the setting and key
		/// setters make.
		/// </summary>
		public void  SendData(System.String channelId, byte[] data)
		{
			try
			{
				session.SendChannelData(channelId, data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Encrypts with the given algorithm and key string, and returns the core's byte result.
		/// </summary>
		public byte[] Encrypt(byte[] data, System.String algorithm, System.String key)
		{
			try
			{
				return session.Encrypt(data, algorithm, key);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Calls Flush on the core.
		/// </summary>
		public void  Flush()
		{
			try
			{
				session.Flush();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// Calls session.ConnectTo with the name and integer value.
		/// </summary>
		public void  OpenChannel(System.String name, int value)
		{
			try
			{
				session.ConnectTo(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		
		/// <summary>
		/// The callback entry points start here. Each forwards its arguments unchanged to one
		/// listener method when a listener is set, and is virtual so a subclass can intercept it.
		/// With no listener, the event is dropped.
		/// </summary>
		public virtual void  ReadBaseCodeC(int code, System.String text)
		{
			if (listener != null)
			{
				listener.WriteMessageCode(code, text);
			}
		}
		
		public virtual void  ReadBaseEntryC(System.String name, int index, System.String value)
		{
			if (listener != null)
			{
				listener.WriteMessageNumbered(name, index, value);
			}
		}
		
		public virtual void  ReadBaseValueC(int code, System.String text)
		{
			if (listener != null)
			{
				listener.WriteMessageText(code, text);
			}
		}
		
		public virtual void  ReadBaseLabelC(int code, System.String text)
		{
			if (listener != null)
			{
				listener.WriteMessageLabel(code, text);
			}
		}
		
		/// <summary>
		/// Forwards to WriteMessagePair.
		/// </summary>
		public virtual void  WriteBaseLabel(int code, System.String name, System.String value)
		{
			if (listener != null)
			{
				listener.WriteMessagePair(code, name, value);
			}
		}
		
		/// <summary>
		/// Passes all nine arguments straight to WriteMessageRecord, including the flags array,
		/// without copying.
		/// </summary>
		public virtual void  ReadBaseRecordC(System.String name, int value1, int value2, int value3, int value4, int value5, int value6, int value7, bool[] flags)
		{
			if (listener != null)
			{
				listener.WriteMessageRecord(name, value1, value2, value3, value4, value5, value6, value7, flags);
			}
		}
		
		public virtual void  ReadBaseNameC(System.String name)
		{
			if (listener != null)
			{
				listener.WriteMessageName(name);
			}
		}
		
		public virtual void  ReadBaseBytesC(System.String name, byte[] data)
		{
			if (listener != null)
			{
				listener.WriteMessageBytes(name, data);
			}
		}
		
		/// <summary>
		/// Forwards to WriteMessageKey, while ReadBaseKeyC below forwards to WriteMessageTag.
		/// </summary>
		public virtual void  ReadBaseTagC(System.String tag)
		{
			if (listener != null)
			{
				listener.WriteMessageKey(tag);
			}
		}
		
		/// <summary>
		/// Forwards to WriteMessageValue.
		/// </summary>
		public virtual void  ReadBaseTitleC(System.String title)
		{
			if (listener != null)
			{
				listener.WriteMessageValue(title);
			}
		}
		
		public virtual void  ReadBaseDetailC(System.String first, System.String second, System.String third, int number, System.String fourth, int count, bool[] flags)
		{
			if (listener != null)
			{
				listener.WriteMessageDetail(first, second, third, number, fourth, count, flags);
			}
		}
		
		public virtual void  ReadBaseKeyC(System.String key)
		{
			if (listener != null)
			{
				listener.WriteMessageTag(key);
			}
		}
		
		public virtual void  ReadBaseBlockC(System.String name, System.String type, byte[] data, bool[] flags)
		{
			if (listener != null)
			{
				listener.WriteMessageBlock(name, type, data, flags);
			}
		}
		
		public virtual void  ReadBaseDataC(System.String name, System.String type, byte[] data)
		{
			if (listener != null)
			{
				listener.WriteMessageData(name, type, data);
			}
		}
		
		/// <summary>
		/// The items array reaches WriteMessageList without a copy, so the listener sees the same
		/// array.
		/// </summary>
		public virtual void  WriteBaseList(System.String[] items)
		{
			if (listener != null)
			{
				listener.WriteMessageList(items);
			}
		}
		
		public virtual void  WriteBaseEntry(System.String first, System.String second, System.String third, System.String[] items, bool flag)
		{
			if (listener != null)
			{
				listener.WriteMessageGroup(first, second, third, items, flag);
			}
		}
		
		public virtual void  WriteBaseSegment(byte[] data, System.String first, System.String second, System.String third, System.String fourth, System.String fifth, bool[] flags)
		{
			if (listener != null)
			{
				listener.WriteMessageSegment(data, first, second, third, fourth, fifth, flags);
			}
		}
		
		/// <summary>
		/// Forwards to WriteMessageTitle.
		/// </summary>
		public virtual void  WriteBaseName(System.String name)
		{
			if (listener != null)
			{
				listener.WriteMessageTitle(name);
			}
		}
	}
}
