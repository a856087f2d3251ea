/*
 * Exposes the transfer, proxy, key and certificate settings of a TransferClient4 through flat
 * getter, setter and action methods, and relays its events to one IRecordReader. Almost every
 * member forwards to the transfer object or to a settings object that transfer returns (connection
 * settings, proxy info, transfer options, or one of three certificate holders). Setters and
 * actions catch PgpException and rethrow it wrapped in CryptoException; plain getters do not
 * catch. Integer-coded settings also get Name accessors that translate between the code and an
 * upper-case string with two mirrored switches. The reader starts from the constructor, can be
 * swapped with SetCallback, and is skipped by every callback while it is null.
 */
using System;
namespace Ixvazo {
	/// <summary>
	/// Implements IRangeWriter2, IBaseWriter2 and IDisposable, and owns the TransferClient4 it
	/// creates, which Dispose releases.
	/// </summary>
	internal class TransferClient : IRangeWriter2, IBaseWriter2, IDisposable {
		#region EnumsI
		/// <summary>
		/// Named integers 0 through 12. The name setters below use Option12 for 12 instead of the
		/// literal, so Option12 must keep that value.
		/// </summary>
		public const int Option0 = 0;
		public const int Option1 = 1;
		public const int Option2 = 2;
		public const int Option3 = 3;
		public const int Option4 = 4;
		public const int Option5 = 5;
		public const int Option6 = 6;
		public const int Option7 = 7;
		public const int Option8 = 8;
		public const int Option9 = 9;
		public const int Option10 = 10;
		public const int Option11 = 11;
		public const int Option12 = 12;
		/// <summary>
		/// Named integers 0 through 14 with no 5. Code10, Code13 and Code14 stand in for 10, 13 and
		/// 14 in several name setters, so changing them would change the ids those setters store.
		/// </summary>
		public const int Code0 = 0;
		public const int Code1 = 1;
		public const int Code2 = 2;
		public const int Code3 = 3;
		public const int Code4 = 4;
		public const int Code6 = 6;
		public const int Code7 = 7;
		public const int Code8 = 8;
		public const int Code9 = 9;
		public const int Code10 = 10;
		public const int Code11 = 11;
		public const int Code12 = 12;
		public const int Code13 = 13;
		public const int Code14 = 14;
		#endregion
		/// <summary>
		/// The wrapped engine that receives nearly every call. Dispose sets it to null, and most
		/// members use it without a null check, so the object is not usable after Dispose.
		/// </summary>
		TransferClient4 transfer;
		/// <summary>
		/// Target of every callback in the CallbackWrappers region. It may be null, and each
		/// wrapper checks for that before forwarding.
		/// </summary>
		IRecordReader reader;
		/// <summary>
		/// Chains to the one-argument constructor with a null reader, so callbacks are dropped
		/// until SetCallback supplies one.
		/// </summary>
		public TransferClient()	: this(null) {	
		}
		/// <summary>
		/// Chains to the full constructor with a null second argument, which the full constructor
		/// replaces with this.
		/// </summary>
		public TransferClient(IRecordReader c)	: this(c, null) {	
		}
		/// <summary>
		/// Stores the reader, then creates the engine and applies starting values. The reader is
		/// assigned before the try, so it is kept even if the setup below throws.
		/// </summary>
		public TransferClient(IRecordReader c, object e)	{
			reader = c;
			try {			
				// The engine gets this as its first argument. The second is e when e is non-null
				// and this otherwise, so passing null gives the same result as passing this.
				transfer	= new TransferClient4(this, e == null ? this : e);
				// Starting values follow. Each one matches a getter or setter of this class:
				// remote path for StatusText, transfer mode 0 (the id GetCipherName maps to
				// "AES"), ApplyConfig for Signature, overwrite false for IsCompressed, ParseLong
				// for Subject, ChangeDirectory for Issuer, and 60 seconds for ChunkSize.
				transfer.SetRemotePath("");
				transfer.SetTransferMode(0);
				transfer.ApplyConfig("");
				transfer.SetOverwrite(false);
				transfer.ParseLong("");
				transfer.ChangeDirectory("");
				// Any PgpException from these steps is swallowed by the empty catch below.
				// Construction then completes, and the steps that ran before the failing call keep
				// their effect.
				transfer.SetTimeoutSeconds(60);
			}
			catch(PgpException )			
			{			
			}
		}
		/// <summary>
		/// Disposes the engine once. Because the field is then nulled, a second Dispose call finds
		/// null and does nothing.
		/// </summary>
		public void Dispose() {
			if (transfer != null) {
				transfer.Dispose();
				transfer=null;
			}
		}
		/// <summary>
		/// Replaces the callback target. Passing null turns off forwarding for all the callback
		/// wrappers, because each one tests reader first.
		/// </summary>
		public void SetCallback(IRecordReader c) {
			reader = c;
		}
		/// <summary>
		/// Passes null to SetConnectionSettings. Every Username, Password, Hostname, Domain,
		/// Authentication, Realm and Proxy* credential accessor reads or writes through the object
		/// that GetConnectionSettings returns.
		/// </summary>
		public void ResetHandler() {
			try {
				transfer.SetConnectionSettings(null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Installs a fresh ClientSettings2 as the connection settings object that the following
		/// accessors reach through GetConnectionSettings.
		/// </summary>
		public void SetDefaultHandler() {
			try {
				transfer.SetConnectionSettings(new ClientSettings2());
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Reads straight from the connection settings. Like the other plain getters here it has no
		/// try/catch, so any exception reaches the caller unwrapped.
		/// </summary>
		public string GetUsername() {
			return transfer.GetConnectionSettings().GetUsername();
		}
		/// <summary>
		/// Wraps PgpException in CryptoException, the same error contract every setter and action
		/// in this class follows.
		/// </summary>
		public void SetUsername(string c) {
			try {
				transfer.GetConnectionSettings().SetUsername(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetPassword() {
			return transfer.GetConnectionSettings().GetPassword();
		}
		public void SetPassword(string c) {
			try {
				transfer.GetConnectionSettings().SetPassword(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The host name is kept in the settings field reached by GetSource and SetSource.
		/// </summary>
		public string GetHostname() {
			return transfer.GetConnectionSettings().GetSource();
		}
		public void SetHostname(string c) {
			try {
				transfer.GetConnectionSettings().SetSource(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The domain is kept in the settings Realm field, while GetRealm below uses the
		/// ServiceName field. Each pair reads and writes the same field, so a value set through one
		/// accessor is read back through its matching getter.
		/// </summary>
		public string GetDomain() {
			return transfer.GetConnectionSettings().GetRealm();
		}
		public void SetDomain(string c) {
			try {
				transfer.GetConnectionSettings().SetRealm(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Returns the raw authentication code. GetAuthenticationName turns it into text.
		/// </summary>
		public int GetAuthenticationId() {
			return transfer.GetConnectionSettings().GetAuthMechanism();
		}
		/// <summary>
		/// Maps the stored code to text: 0 NONE, 1 SIMPLE, 2 BASIC, 3 NTLM, 4 NEGOTIATE, 5 OAUTH.
		/// For example, a stored 3 returns "NTLM".
		/// </summary>
		public string GetAuthenticationName() {
			try {
				int c = this.GetAuthenticationId();
				switch (c) {
					case 0:
					return "NONE";
					case 1:
					return "SIMPLE";
					case 2:
					return "BASIC";
					case 3:
					return "NTLM";
					case 4:
					return "NEGOTIATE";
					case 5:
					return "OAUTH";
					default:
					// Any other code, such as 6, raises PgpException. The catch below turns it
					// into CryptoException, so callers see only CryptoException.
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Stores the code unchecked. SetAuthenticationName is the checked path, and the name
		/// getter rejects codes outside 0 to 5.
		/// </summary>
		public void SetAuthenticationId(int c) {
			try {
				transfer.GetConnectionSettings().SetAuthMechanism(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The inverse of GetAuthenticationName, using the same table, so a name written here reads
		/// back unchanged in upper case.
		/// </summary>
		public void SetAuthenticationName(string c) {
			try {
				// A null name is rejected before ToUpper would be called on it.
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				// ToUpper makes matching case-insensitive, so "ntlm" and "Ntlm" both become "NTLM"
				// and store 3. An unknown name reaches the default case and throws.
				switch (c.ToUpper()) {
					case "NONE":
					SetAuthenticationId(0);
					break;
					case "SIMPLE":
					SetAuthenticationId(1);
					break;
					case "BASIC":
					SetAuthenticationId(2);
					break;
					case "NTLM":
					SetAuthenticationId(3);
					break;
					case "NEGOTIATE":
					SetAuthenticationId(4);
					break;
					case "OAUTH":
					SetAuthenticationId(5);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Realm uses the settings ServiceName field, which is separate from the field Domain uses.
		/// </summary>
		public string GetRealm() {
			return transfer.GetConnectionSettings().GetServiceName();
		}
		public void SetRealm(string c) {
			try {
				transfer.GetConnectionSettings().SetServiceName(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The proxy host name, user name, password and domain accessors below read and write the
		/// connection settings fields Domain, Token, Database and Locale. They do not use the proxy
		/// info object that the ProxyType and ProxyAddress accessors use.
		/// </summary>
		public string GetProxyHostname() {
			return transfer.GetConnectionSettings().GetDomain();
		}
		public void SetProxyHostname(string c) {
			try {
				transfer.GetConnectionSettings().SetDomain(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetProxyUsername() {
			return transfer.GetConnectionSettings().GetToken();
		}
		public void SetProxyUsername(string c) {
			try {
				transfer.GetConnectionSettings().SetToken(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetProxyPassword() {
			return transfer.GetConnectionSettings().GetDatabase();
		}
		public void SetProxyPassword(string c) {
			try {
				transfer.GetConnectionSettings().SetDatabase(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetProxyDomain() {
			return transfer.GetConnectionSettings().GetLocale();
		}
		public void SetProxyDomain(string c) {
			try {
				transfer.GetConnectionSettings().SetLocale(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The status text is the engine's remote path, which the constructor sets to an empty
		/// string.
		/// </summary>
		public string GetStatusText() {
			return transfer.GetRemotePath();
		}
		public void SetStatusText(string c) {
			try {
				transfer.SetRemotePath(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		#region LIC Functions
		/// <summary>
		/// The Item accessors all index the same collection returned by GetRemoteItems. Valid
		/// indexes run from 0 to GetItemCount() - 1.
		/// </summary>
		public int GetItemCount() {	
			return transfer.GetRemoteItems().Count;
		}
		/// <summary>
		/// Each element is cast to FieldDescriptor before it is read, so the collection must hold
		/// only that type. The index is used as given, with no range check.
		/// </summary>
		public string GetItemName(int c) {
			return ((FieldDescriptor)transfer.GetRemoteItems()[c]).GetName();
		}
		public long GetItemSize(int c) {
			return ((FieldDescriptor)transfer.GetRemoteItems()[c]).GetSize();
		}
		public string GetItemPath(int c) {
			return ((FieldDescriptor)transfer.GetRemoteItems()[c]).GetValue();
		}
		/// <summary>
		/// The directory flag comes from the descriptor's IsReadOnly result.
		/// </summary>
		public bool GetItemIsDirectory(int c) {
			return ((FieldDescriptor)transfer.GetRemoteItems()[c]).IsReadOnly();
		}
		/// <summary>
		/// The cipher id is the engine's transfer mode, which the constructor sets to 0.
		/// </summary>
		public int GetCipherId() {	
			return transfer.GetTransferMode();
		}
		/// <summary>
		/// Translates ids 0 to 12 to cipher names in the order AES, BLOWFISH, CAST, DES, IDEA, RC2,
		/// RC4, TEA, TRIPLE_DES, TWOFISH, RIJNDAEL, CHA_CHA, XSALSA_20. For example, the default 0
		/// gives "AES" and 8 gives "TRIPLE_DES".
		/// </summary>
		public string GetCipherName() {
			try {
				int c = GetCipherId();
				switch (c) {
					case 0:
					return "AES";
					case 1:
					return "BLOWFISH";
					case 2:
					return "CAST";
					case 3:
					return "DES";
					case 4:
					return "IDEA";
					case 5:
					return "RC2";
					case 6:
					return "RC4";
					case 7:
					return "TEA";
					case 8:
					return "TRIPLE_DES";
					case 9:
					return "TWOFISH";
					case 10:
					return "RIJNDAEL";
					case 11:
					return "CHA_CHA";
					case 12:
					return "XSALSA_20";
					default:
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Writes the transfer mode without a range check. Only 0 to 12 can later be named by
		/// GetCipherName.
		/// </summary>
		public void SetCipherId(int c) {
			try {
				transfer.SetTransferMode(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Case-insensitive inverse of GetCipherName. For example, "twofish" becomes "TWOFISH" and
		/// stores 9.
		/// </summary>
		public void SetCipherName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				switch (c.ToUpper()) {
					case "AES":
					SetCipherId(0);
					break;
					case "BLOWFISH":
					SetCipherId(1);
					break;
					case "CAST":
					SetCipherId(2);
					break;
					case "DES":
					SetCipherId(3);
					break;
					case "IDEA":
					SetCipherId(4);
					break;
					case "RC2":
					SetCipherId(5);
					break;
					case "RC4":
					SetCipherId(6);
					break;
					case "TEA":
					SetCipherId(7);
					break;
					case "TRIPLE_DES":
					SetCipherId(8);
					break;
					case "TWOFISH":
					SetCipherId(9);
					break;
					case "RIJNDAEL":
					// Code10 equals 10, keeping RIJNDAEL aligned with the getter's case 10.
					SetCipherId(Code10);
					break;
					case "CHA_CHA":
					SetCipherId(11);
					break;
					case "XSALSA_20":
					// Option12 equals 12, the id GetCipherName maps back to XSALSA_20.
					SetCipherId(Option12);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The note is stored with the engine's encryption password accessors.
		/// </summary>
		public string GetNote() {
			return transfer.GetEncryptionPassword();
		}
		public void SetNote(string c) {
			try {
				transfer.SetEncryptionPassword(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes null to SetProxyInfo. The proxy enabled, type, address, host, port and login
		/// accessors below all go through GetProxyInfo.
		/// </summary>
		public void ClearEvents() {
			try {
				transfer.SetProxyInfo(null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Installs a fresh FirewallSettings as the proxy info object used by the following
		/// accessors.
		/// </summary>
		public void SetEvents() {
			try {
				transfer.SetProxyInfo(new FirewallSettings());
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The enabled flag is the proxy info auto-detect setting.
		/// </summary>
		public bool IsProxyEnabled() {	
			return transfer.GetProxyInfo().IsAutoDetect();
		}
		public void SetProxyEnabled(bool c) {
			try {
				transfer.GetProxyInfo().SetAutoDetect(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Raw proxy type code from the proxy info firewall type.
		/// </summary>
		public int GetProxyTypeId() {	
			return transfer.GetProxyInfo().GetFirewallType();
		}
		/// <summary>
		/// Codes 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5. SOCKS4A is 10, not 4, so 4 through
		/// 9 all fall to the default and throw.
		/// </summary>
		public string GetProxyTypeName() {
			try {
				int c = this.GetProxyTypeId();
				switch (c) {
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
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Stores the firewall type code unchecked.
		/// </summary>
		public void SetProxyTypeId(int c) {
			try {
				transfer.GetProxyInfo().SetFirewallType(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Case-insensitive inverse of GetProxyTypeName. For example, "socks4a" stores 10 through
		/// Code10.
		/// </summary>
		public void SetProxyTypeName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				switch (c.ToUpper()) {
					case "NONE":
					SetProxyTypeId(0);
					break;
					case "TUNNEL":
					SetProxyTypeId(1);
					break;
					case "SOCKS4":
					SetProxyTypeId(2);
					break;
					case "SOCKS5":
					SetProxyTypeId(3);
					break;
					case "SOCKS4A":
					SetProxyTypeId(Code10);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Proxy address reads the proxy info host.
		/// </summary>
		public string GetProxyAddress() {
			return transfer.GetProxyInfo().GetHost();
		}
		public void SetProxyAddress(string c) {
			try {
				transfer.GetProxyInfo().SetHost(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Proxy host reads and writes the proxy info password field.
		/// </summary>
		public string GetProxyHost() {
			return transfer.GetProxyInfo().GetPassword();
		}
		public void SetProxyHost(string c) {
			try {
				transfer.GetProxyInfo().SetPassword(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Port is passed through with no range check.
		/// </summary>
		public int GetProxyPort() {	
			return transfer.GetProxyInfo().GetPort();
		}
		public void SetProxyPort(int c) {
			try {
				transfer.GetProxyInfo().SetPort(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetProxyLogin() {
			return transfer.GetProxyInfo().GetUser();
		}
		public void SetProxyLogin(string c) {
			try {
				transfer.GetProxyInfo().SetUser(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Returns the engine's IsIdle result.
		/// </summary>
		public bool IsConnected() {	
			return transfer.IsIdle();
		}
		/// <summary>
		/// The getter reads GetLocalFile while the setter calls ApplyConfig. Reading back does not
		/// go through the same engine call as the setter.
		/// </summary>
		public string GetSignature() {	
			return transfer.GetLocalFile();
		}
		public void SetSignature(string c) {
			try {
				transfer.ApplyConfig(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The getter reads GetLocalHost while SetLocale calls ParseIntLenient with the string.
		/// </summary>
		public string GetLocale() {	
			return transfer.GetLocalHost();
		}
		public void SetLocale(string c) {
			try {
				transfer.ParseIntLenient(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The compressed flag is the engine's overwrite flag, false after construction.
		/// </summary>
		public bool IsCompressed() {	
			return transfer.GetOverwrite();
		}
		public void SetCompressed(bool c) {
			try {
				transfer.SetOverwrite(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes null to SetTransferOptions. The AuthScheme, Fallback, Workstation, Timeout,
		/// Agent, RtorlelixMode and Banner accessors below go through GetTransferOptions.
		/// </summary>
		public void ClearRecords() {
			try {
				transfer.SetTransferOptions(null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Installs a ProxySettings built with no arguments as the transfer options.
		/// </summary>
		public void ResetRecords() {
			try {
				transfer.SetTransferOptions(new ProxySettings());
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Builds a ProxySettings from a string and an int and hands it to SetTransferOptions.
		/// </summary>
		public void AddRecord(string c, int e) {
			try {
				transfer.SetTransferOptions(new ProxySettings(c, e));
			} catch (PgpException f) {
				throw new CryptoException(f);
			}
		}
		/// <summary>
		/// Same as AddRecord but with two extra strings passed to the four-argument ProxySettings
		/// constructor.
		/// </summary>
		public void AddDetailedRecord(string c, int e, string f, string g) {
			try {
				transfer.SetTransferOptions(new ProxySettings(c, e, f, g));
			} catch (PgpException n) {
				throw new CryptoException(n);
			}
		}
		/// <summary>
		/// Raw auth scheme code from the transfer options SchemeIndex.
		/// </summary>
		public int GetAuthSchemeId() {	
			return transfer.GetTransferOptions().GetSchemeIndex();
		}
		/// <summary>
		/// Codes 0 to 5 map to BASIC, DIGEST, PROPRIETARY, NONE, NTLM and NEGOTIATE. Here NONE is
		/// 3, while in the authentication table NONE is 0, so the two tables must not be mixed.
		/// </summary>
		public string GetAuthSchemeName() {
			try {
				int c = GetAuthSchemeId();
				switch (c) {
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
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetAuthSchemeId(int c) {
			try {
				transfer.GetTransferOptions().SetSchemeIndex(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Case-insensitive inverse of GetAuthSchemeName. For example, "digest" stores 1.
		/// </summary>
		public void SetAuthSchemeName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				switch (c.ToUpper()) {
					case "BASIC":
					SetAuthSchemeId(0);
					break;
					case "DIGEST":
					SetAuthSchemeId(1);
					break;
					case "PROPRIETARY":
					SetAuthSchemeId(2);
					break;
					case "NONE":
					SetAuthSchemeId(3);
					break;
					case "NTLM":
					SetAuthSchemeId(4);
					break;
					case "NEGOTIATE":
					SetAuthSchemeId(5);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Fallback is the transfer options auto-detect flag.
		/// </summary>
		public bool IsFallbackAllowed() {	
			return transfer.GetTransferOptions().IsAutoDetect();
		}
		public void SetFallbackAllowed(bool c) {
			try {
				transfer.GetTransferOptions().SetAutoDetect(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Workstation reads and writes the transfer options password field.
		/// </summary>
		public string GetWorkstation() {
			return transfer.GetTransferOptions().GetPassword();
		}
		public void SetWorkstation(string c) {
			try {
				transfer.GetTransferOptions().SetPassword(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Timeout reads and writes the transfer options port value as an int.
		/// </summary>
		public int GetTimeout() {	
			return transfer.GetTransferOptions().GetPort();
		}
		public void SetTimeout(int c) {
			try {
				transfer.GetTransferOptions().SetPort(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Agent is the transfer options host.
		/// </summary>
		public string GetAgent() {
			return transfer.GetTransferOptions().GetHost();
		}
		public void SetAgent(string c) {
			try {
				transfer.GetTransferOptions().SetHost(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Raw mode code from the transfer options AuthType.
		/// </summary>
		public int GetRtorlelixModeId() {	
			return transfer.GetTransferOptions().GetAuthType();
		}
		/// <summary>
		/// Codes 0 to 3 map to AUTOMATIC, ALWAYS, NEVER and TUNNEL. Any other code throws and
		/// arrives as CryptoException.
		/// </summary>
		public string GetRtorlelixModeName() {
			try {
				int c = this.GetRtorlelixModeId();
				switch (c) {
					case 0:
					return "AUTOMATIC";
					case 1:
					return "ALWAYS";
					case 2:
					return "NEVER";
					case 3:
					return "TUNNEL";
					default:
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetRtorlelixModeId(int c) {
			try {
				transfer.GetTransferOptions().SetAuthType(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Case-insensitive inverse of GetRtorlelixModeName. For example, "never" stores 2.
		/// </summary>
		public void SetRtorlelixModeName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				switch (c.ToUpper()) {
					case "AUTOMATIC":
					SetRtorlelixModeId(0);
					break;
					case "ALWAYS":
					SetRtorlelixModeId(1);
					break;
					case "NEVER":
					SetRtorlelixModeId(2);
					break;
					case "TUNNEL":
					SetRtorlelixModeId(3);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Banner is the transfer options user name.
		/// </summary>
		public string GetBanner() {
			return transfer.GetTransferOptions().GetUserName();
		}
		public void SetBanner(string c) {
			try {
				transfer.GetTransferOptions().SetUserName(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The getter reads GetRemoteFile while SetSubject calls ParseLong with the string.
		/// </summary>
		public string GetSubject() {	
			return transfer.GetRemoteFile();
		}
		public void SetSubject(string c) {
			try {
				transfer.ParseLong(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Issuer is the engine's current directory, and SetIssuer changes it through
		/// ChangeDirectory.
		/// </summary>
		public string GetIssuer() {
			return transfer.GetCurrentDirectory();
		}
		public void SetIssuer(string c) {
			try {
				transfer.ChangeDirectory(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Provider id comes from GetProviderType.
		/// </summary>
		public int GetStorageProviderId() {	
			return transfer.GetProviderType();
		}
		/// <summary>
		/// Ids 0 to 4 and 6 to 14 map to provider names. There is no entry for 5, so a stored 5
		/// throws like any unknown id. For example, 6 gives "AZURE_BLOB".
		/// </summary>
		public string GetStorageProviderName() {
			try {
				int c = GetStorageProviderId();
				switch (c) {
					case 0:
					return "AMAZON_S3";
					case 1:
					return "BOX";
					case 2:
					return "DROPBOX";
					case 3:
					return "GOOGLE_DRIVE";
					case 4:
					return "ONE_DRIVE";
					case 6:
					return "AZURE_BLOB";
					case 7:
					return "WASABI";
					case 8:
					return "DIGITAL_OCEAN";
					case 9:
					return "GOOGLE_STORAGE";
					case 10:
					return "HADOOP_DFS";
					case 11:
					return "AZURE_FILE";
					case 12:
					return "BACKBLAZE_B2";
					case 13:
					return "IBMSTORAGE";
					case 14:
					return "LINODE";
					default:
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes the id to the engine's IntToString call, with no range check here.
		/// </summary>
		public void SetStorageProviderId(int c) {
			try {
				transfer.IntToString(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Case-insensitive inverse of GetStorageProviderName. Names after ONE_DRIVE skip 5, so
		/// "azure_blob" stores 6, and Code10 to Code14 supply 10 to 14.
		/// </summary>
		public void SetStorageProviderName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				switch (c.ToUpper()) {
					case "AMAZON_S3":
					SetStorageProviderId(0);
					break;
					case "BOX":
					SetStorageProviderId(1);
					break;
					case "DROPBOX":
					SetStorageProviderId(2);
					break;
					case "GOOGLE_DRIVE":
					SetStorageProviderId(3);
					break;
					case "ONE_DRIVE":
					SetStorageProviderId(4);
					break;
					case "AZURE_BLOB":
					SetStorageProviderId(6);
					break;
					case "WASABI":
					SetStorageProviderId(7);
					break;
					case "DIGITAL_OCEAN":
					SetStorageProviderId(8);
					break;
					case "GOOGLE_STORAGE":
					SetStorageProviderId(9);
					break;
					case "HADOOP_DFS":
					SetStorageProviderId(Code10);
					break;
					case "AZURE_FILE":
					SetStorageProviderId(11);
					break;
					case "BACKBLAZE_B2":
					SetStorageProviderId(Option12);
					break;
					case "IBMSTORAGE":
					SetStorageProviderId(Code13);
					break;
					case "LINODE":
					SetStorageProviderId(Code14);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes null to SetProgressHandler. Every Key* accessor below, up to GetKeyContent, reads
		/// or writes the object GetProgressHandler returns.
		/// </summary>
		public void ClearPrivateKey() {
			try {
				transfer.SetProgressHandler(null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Installs a CertificateManager2 built with no arguments as the progress handler.
		/// </summary>
		public void ResetPrivateKey() {
			try {
				transfer.SetProgressHandler(new CertificateManager2());
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Builds the handler from a single string.
		/// </summary>
		public void SetPrivateKeyPath(string c) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The array is cloned before it is handed over, so later changes by the caller do not
		/// reach the handler. Null is passed through as null.
		/// </summary>
		public void SetPrivateKeyBytes(byte[] c) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c != null ? (byte[])c.Clone() : null));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Builds the handler from an int and three strings. The variants that follow differ only
		/// in whether some arguments are byte arrays and whether a fifth string is added.
		/// </summary>
		public void SetPrivateKeyRecord(int c, string e, string f, string g) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c, e, f, g));
			} catch (PgpException n) {
				throw new CryptoException(n);
			}
		}
		public void SetPrivateKeyRecordFull(int c, string e, string f, string g, string n) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c, e, f, g, n));
			} catch (PgpException u) {
				throw new CryptoException(u);
			}
		}
		/// <summary>
		/// Byte-array arguments are cloned the same way in every overload: copied when non-null,
		/// passed as null otherwise.
		/// </summary>
		public void SetPrivateKeyRecordBytes(int c, string e, string f, byte[] g) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c, e, f, g != null ? (byte[])g.Clone() : null));
			} catch (PgpException ah) {
				throw new CryptoException(ah);
			}
		}
		public void SetPrivateKeyRecordBytesAlt(int c, byte[] e, string f, string g) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c, e != null ? (byte[])e.Clone() : null, f, g));
			} catch (PgpException af) {
				throw new CryptoException(af);
			}
		}
		public void SetPrivateKeyRecordBytesFull(int c, byte[] e, string f, string g, string n) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c, e != null ? (byte[])e.Clone() : null, f, g, n));
			} catch (PgpException ag) {
				throw new CryptoException(ag);
			}
		}
		/// <summary>
		/// Both arrays are cloned separately, so neither the caller's first nor second buffer is
		/// shared with the handler.
		/// </summary>
		public void SetPrivateKeyRecordBothBytes(int c, byte[] e, string f, byte[] g) {
			try {
				transfer.SetProgressHandler(new CertificateManager2(c, e != null ? (byte[])e.Clone() : null, f, g != null ? (byte[])g.Clone() : null));
			} catch (PgpException ah) {
				throw new CryptoException(ah);
			}
		}
		/// <summary>
		/// The Key* getters return whatever the matching CertificateManager2 getter returns. The
		/// names on each side do not line up, so check the called method rather than the wrapper's
		/// name.
		/// </summary>
		public string GetKeyComment() {
			return transfer.GetProgressHandler().GetNotAfter();
		}
		public byte[] GetKeyData() {
			return transfer.GetProgressHandler().GetPublicBytes();
		}
		/// <summary>
		/// Clones the key bytes before storing them with SetKeyData. A null array stays null.
		/// </summary>
		public void SetKeyData(byte[] c) {
			try {
				transfer.GetProgressHandler().SetKeyData(c != null ? (byte[])c.Clone() : null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes the array and both ints to StringHelper.CopyRange and stores that result, so this
		/// variant does not clone separately.
		/// </summary>
		public void SetKeyDataSegment(byte[] c, int e, int f) {
			try {
				transfer.GetProgressHandler().SetKeyData(StringHelper.CopyRange(c, e, f));
			} catch (PgpException g) {
				throw new CryptoException(g);
			}
		}
		/// <summary>
		/// Converts the string with StringHelper.GetBytes before storing it as key data.
		/// </summary>
		public void SetKeyText(string c) {
			try {
				transfer.GetProgressHandler().SetKeyData(StringHelper.GetBytes(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetKeyPassphrase() {
			return transfer.GetProgressHandler().GetNotBefore();
		}
		public string GetKeyAlias() {
			return transfer.GetProgressHandler().GetExtKeyUsage();
		}
		public void SetKeyAlias(string c) {
			try {
				transfer.GetProgressHandler().SetExtKeyUsage(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetKeyPath() {
			return transfer.GetProgressHandler().GetMd5Fingerprint();
		}
		public string GetKeyFingerprint() {
			return transfer.GetProgressHandler().GetCommonName();
		}
		public string GetKeyLabel() {
			return transfer.GetProgressHandler().GetPrivateKeyExport();
		}
		/// <summary>
		/// Returns the handler's HasPrivateKey result.
		/// </summary>
		public bool IsKeyEncrypted() {
			return transfer.GetProgressHandler().HasPrivateKey();
		}
		public string GetKeyName() {
			return transfer.GetProgressHandler().GetPrivateKeyInfo();
		}
		public string GetKeyAuthor() {
			return transfer.GetProgressHandler().GetPrivateKeyExportXml();
		}
		public string GetKeyCreator() {
			return transfer.GetProgressHandler().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Calls SetStorePasswordIfOpen on the handler, so whether the value is applied depends on
		/// that method.
		/// </summary>
		public void SetKeyCreator(string c) {
			try {
				transfer.GetProgressHandler().SetStorePasswordIfOpen(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Returns the handler's GetVersion value.
		/// </summary>
		public int GetKeyExpiry() {	
			return transfer.GetProgressHandler().GetVersion();
		}
		public string GetKeyNotes() {
			return transfer.GetProgressHandler().GetSerialNumber();
		}
		public string GetKeyBitsText() {
			return transfer.GetProgressHandler().GetSignature();
		}
		public byte[] GetKeyBlob() {
			return transfer.GetProgressHandler().GetCertData();
		}
		/// <summary>
		/// Cert data follows the same clone-on-set rule as key data.
		/// </summary>
		public void SetKeyBlob(byte[] c) {
			try {
				transfer.GetProgressHandler().SetCertData(c != null ? (byte[])c.Clone() : null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Cert data segment goes through StringHelper.CopyRange, like SetKeyDataSegment.
		/// </summary>
		public void SetKeyBlobSegment(byte[] c, int e, int f) {
			try {
				transfer.GetProgressHandler().SetCertData(StringHelper.CopyRange(c, e, f));
			} catch (PgpException g) {
				throw new CryptoException(g);
			}
		}
		public void SetKeyBlobText(string c) {
			try {
				transfer.GetProgressHandler().SetCertData(StringHelper.GetBytes(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetKeyDescription() {
			return transfer.GetProgressHandler().GetStorePassword();
		}
		public void SetKeyDescription(string c) {
			try {
				transfer.GetProgressHandler().SetStorePassword(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Raw store type code of the progress handler.
		/// </summary>
		public int GetKeyFormatId() {	
			return transfer.GetProgressHandler().GetStoreType();
		}
		/// <summary>
		/// Codes 0 to 22 map to the named store formats in order, and 99 maps to "AUTO". For
		/// example, 2 gives "PFXFILE" and 14 gives "PPKFILE". Codes 23 to 98 and all others throw.
		/// </summary>
		public string GetKeyFormatName() {
			try {
				int c = this.GetKeyFormatId();
				switch (c) {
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
					// 99 is the only code outside the 0 to 22 run.
					case 99:
					return "AUTO";
					default:
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetKeyFormatId(int c) {
			try {
				transfer.GetProgressHandler().SetStoreType(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Case-insensitive inverse of GetKeyFormatName over the same 24 names. For example,
		/// "pemkey_blob" stores 7 and "auto" stores 99.
		/// </summary>
		public void SetKeyFormatName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				// Several cases use Code10, Option12, Code13 and Code14 in place of 10, 12, 13 and
				// 14, so those constants must keep their values for the round trip to hold.
				switch (c.ToUpper()) {
					case "USER":
					SetKeyFormatId(0);
					break;
					case "MACHINE":
					SetKeyFormatId(1);
					break;
					case "PFXFILE":
					SetKeyFormatId(2);
					break;
					case "PFXBLOB":
					SetKeyFormatId(3);
					break;
					case "JKSFILE":
					SetKeyFormatId(4);
					break;
					case "JKSBLOB":
					SetKeyFormatId(5);
					break;
					case "PEMKEY_FILE":
					SetKeyFormatId(6);
					break;
					case "PEMKEY_BLOB":
					SetKeyFormatId(7);
					break;
					case "PUBLIC_KEY_FILE":
					SetKeyFormatId(8);
					break;
					case "PUBLIC_KEY_BLOB":
					SetKeyFormatId(9);
					break;
					case "SSHPUBLIC_KEY_BLOB":
					SetKeyFormatId(Code10);
					break;
					case "P7BFILE":
					SetKeyFormatId(11);
					break;
					case "P7BBLOB":
					SetKeyFormatId(Option12);
					break;
					case "SSHPUBLIC_KEY_FILE":
					SetKeyFormatId(Code13);
					break;
					case "PPKFILE":
					SetKeyFormatId(Code14);
					break;
					case "PPKBLOB":
					SetKeyFormatId(15);
					break;
					case "XMLFILE":
					SetKeyFormatId(16);
					break;
					case "XMLBLOB":
					SetKeyFormatId(17);
					break;
					case "JWKFILE":
					SetKeyFormatId(18);
					break;
					case "JWKBLOB":
					SetKeyFormatId(19);
					break;
					case "SECURITY_KEY":
					SetKeyFormatId(20);
					break;
					case "BCFKSFILE":
					SetKeyFormatId(21);
					break;
					case "BCFKSBLOB":
					SetKeyFormatId(22);
					break;
					case "AUTO":
					SetKeyFormatId(99);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The getter reads GetSubjectNameText while the setter calls SetKeyAlias.
		/// </summary>
		public string GetKeyFileLocation() {
			return transfer.GetProgressHandler().GetSubjectNameText();
		}
		public void SetKeyFileLocation(string c) {
			try {
				transfer.GetProgressHandler().SetKeyAlias(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetKeyHash() {
			return transfer.GetProgressHandler().GetSubjectAltNames();
		}
		public string GetKeyAuthorName() {
			return transfer.GetProgressHandler().GetSubjectKeyHash();
		}
		public string GetKeyCreatorName() {
			return transfer.GetProgressHandler().GetSubjectText();
		}
		public string GetKeyExpiryText() {
			return transfer.GetProgressHandler().GetIssuerHash();
		}
		public string GetKeyNotesText() {
			return transfer.GetProgressHandler().GetKeyUsageName();
		}
		public void SetKeyNotesText(string c) {
			try {
				transfer.GetProgressHandler().SetKeyUsageName(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Key bits are the handler's key usage flags, stored as a plain int without masking.
		/// </summary>
		public int GetKeyBits() {	
			return transfer.GetProgressHandler().GetKeyUsageFlags();
		}
		public void SetKeyBits(int c) {
			try {
				transfer.GetProgressHandler().SetKeyUsageFlags(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetKeyContent() {
			return transfer.GetProgressHandler().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Passes null to SetStatusHandler. The KeyContent and Certificate* members repeat the Key*
		/// set against the object GetStatusHandler returns.
		/// </summary>
		public void ClearKeyContent() {
			try {
				transfer.SetStatusHandler(null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Installs a CertificateManager2 built with no arguments as the status handler.
		/// </summary>
		public void ResetKeyContent() {
			try {
				transfer.SetStatusHandler(new CertificateManager2());
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Builds the status handler from a string. The overloads that follow mirror
		/// SetPrivateKey*, including the cloning of byte arrays.
		/// </summary>
		public void SetKeyContentText(string c) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Clones the array before building the status handler, so the caller keeps sole ownership
		/// of the original buffer.
		/// </summary>
		public void SetKeyContentBytes(byte[] c) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c != null ? (byte[])c.Clone() : null));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Int-and-three-strings form of the status handler constructor. The Full, Bytes, BytesAlt
		/// and BothBytes versions follow the same argument pattern as their SetPrivateKeyRecord
		/// counterparts.
		/// </summary>
		public void SetKeyRecord(int c, string e, string f, string g) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c, e, f, g));
			} catch (PgpException n) {
				throw new CryptoException(n);
			}
		}
		public void SetKeyRecordFull(int c, string e, string f, string g, string n) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c, e, f, g, n));
			} catch (PgpException u) {
				throw new CryptoException(u);
			}
		}
		public void SetKeyRecordBytes(int c, string e, string f, byte[] g) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c, e, f, g != null ? (byte[])g.Clone() : null));
			} catch (PgpException ah) {
				throw new CryptoException(ah);
			}
		}
		public void SetKeyRecordBytesAlt(int c, byte[] e, string f, string g) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c, e != null ? (byte[])e.Clone() : null, f, g));
			} catch (PgpException af) {
				throw new CryptoException(af);
			}
		}
		public void SetKeyRecordBytesFull(int c, byte[] e, string f, string g, string n) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c, e != null ? (byte[])e.Clone() : null, f, g, n));
			} catch (PgpException ag) {
				throw new CryptoException(ag);
			}
		}
		public void SetKeyRecordBothBytes(int c, byte[] e, string f, byte[] g) {
			try {
				transfer.SetStatusHandler(new CertificateManager2(c, e != null ? (byte[])e.Clone() : null, f, g != null ? (byte[])g.Clone() : null));
			} catch (PgpException ah) {
				throw new CryptoException(ah);
			}
		}
		/// <summary>
		/// The Certificate* getters and setters call the same CertificateManager2 members as the
		/// Key* ones, only on the status handler, so the two groups never share state.
		/// </summary>
		public string GetCertificateComment() {
			return transfer.GetStatusHandler().GetNotAfter();
		}
		public byte[] GetCertificateData() {
			return transfer.GetStatusHandler().GetPublicBytes();
		}
		/// <summary>
		/// Clones before storing, as SetKeyData does for the progress handler.
		/// </summary>
		public void SetCertificateData(byte[] c) {
			try {
				transfer.GetStatusHandler().SetKeyData(c != null ? (byte[])c.Clone() : null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetCertificateDataSegment(byte[] c, int e, int f) {
			try {
				transfer.GetStatusHandler().SetKeyData(StringHelper.CopyRange(c, e, f));
			} catch (PgpException g) {
				throw new CryptoException(g);
			}
		}
		public void SetCertificateText(string c) {
			try {
				transfer.GetStatusHandler().SetKeyData(StringHelper.GetBytes(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetCertificatePassphrase() {
			return transfer.GetStatusHandler().GetNotBefore();
		}
		public string GetCertificateAlias() {
			return transfer.GetStatusHandler().GetExtKeyUsage();
		}
		public void SetCertificateAlias(string c) {
			try {
				transfer.GetStatusHandler().SetExtKeyUsage(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetCertificatePath() {
			return transfer.GetStatusHandler().GetMd5Fingerprint();
		}
		public string GetCertificateFingerprint() {
			return transfer.GetStatusHandler().GetCommonName();
		}
		public string GetCertificateLabel() {
			return transfer.GetStatusHandler().GetPrivateKeyExport();
		}
		/// <summary>
		/// HasPrivateKey on the status handler.
		/// </summary>
		public bool IsCertificateEncrypted() {
			return transfer.GetStatusHandler().HasPrivateKey();
		}
		public string GetCertificateName() {
			return transfer.GetStatusHandler().GetPrivateKeyInfo();
		}
		public string GetCertificateAuthor() {
			return transfer.GetStatusHandler().GetPrivateKeyExportXml();
		}
		public string GetCertificateCreator() {
			return transfer.GetStatusHandler().GetKeyAlgorithmName();
		}
		public void SetCertificateCreator(string c) {
			try {
				transfer.GetStatusHandler().SetStorePasswordIfOpen(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public int GetCertificateLength() {	
			return transfer.GetStatusHandler().GetVersion();
		}
		public string GetCertificateNotes() {
			return transfer.GetStatusHandler().GetSerialNumber();
		}
		public string GetCertificateFileName() {
			return transfer.GetStatusHandler().GetSignature();
		}
		public byte[] GetCertificateBlob() {
			return transfer.GetStatusHandler().GetCertData();
		}
		public void SetCertificateBlob(byte[] c) {
			try {
				transfer.GetStatusHandler().SetCertData(c != null ? (byte[])c.Clone() : null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetCertificateBlobSegment(byte[] c, int e, int f) {
			try {
				transfer.GetStatusHandler().SetCertData(StringHelper.CopyRange(c, e, f));
			} catch (PgpException g) {
				throw new CryptoException(g);
			}
		}
		public void SetCertificateBlobText(string c) {
			try {
				transfer.GetStatusHandler().SetCertData(StringHelper.GetBytes(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetCertificateDescription() {
			return transfer.GetStatusHandler().GetStorePassword();
		}
		public void SetCertificateDescription(string c) {
			try {
				transfer.GetStatusHandler().SetStorePassword(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Store type of the status handler. It uses the same 0 to 22 and 99 table as the key
		/// format.
		/// </summary>
		public int GetCertificateFormatId() {	
			return transfer.GetStatusHandler().GetStoreType();
		}
		public string GetCertificateFormatName() {
			try {
				int c = this.GetCertificateFormatId();
				switch (c) {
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
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetCertificateFormatId(int c) {
			try {
				transfer.GetStatusHandler().SetStoreType(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Same name-to-code table as SetKeyFormatName, applied to the status handler.
		/// </summary>
		public void SetCertificateFormatName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				switch (c.ToUpper()) {
					case "USER":
					SetCertificateFormatId(0);
					break;
					case "MACHINE":
					SetCertificateFormatId(1);
					break;
					case "PFXFILE":
					SetCertificateFormatId(2);
					break;
					case "PFXBLOB":
					SetCertificateFormatId(3);
					break;
					case "JKSFILE":
					SetCertificateFormatId(4);
					break;
					case "JKSBLOB":
					SetCertificateFormatId(5);
					break;
					case "PEMKEY_FILE":
					SetCertificateFormatId(6);
					break;
					case "PEMKEY_BLOB":
					SetCertificateFormatId(7);
					break;
					case "PUBLIC_KEY_FILE":
					SetCertificateFormatId(8);
					break;
					case "PUBLIC_KEY_BLOB":
					SetCertificateFormatId(9);
					break;
					case "SSHPUBLIC_KEY_BLOB":
					SetCertificateFormatId(Code10);
					break;
					case "P7BFILE":
					SetCertificateFormatId(11);
					break;
					case "P7BBLOB":
					SetCertificateFormatId(Option12);
					break;
					case "SSHPUBLIC_KEY_FILE":
					SetCertificateFormatId(Code13);
					break;
					case "PPKFILE":
					SetCertificateFormatId(Code14);
					break;
					case "PPKBLOB":
					SetCertificateFormatId(15);
					break;
					case "XMLFILE":
					SetCertificateFormatId(16);
					break;
					case "XMLBLOB":
					SetCertificateFormatId(17);
					break;
					case "JWKFILE":
					SetCertificateFormatId(18);
					break;
					case "JWKBLOB":
					SetCertificateFormatId(19);
					break;
					case "SECURITY_KEY":
					SetCertificateFormatId(20);
					break;
					case "BCFKSFILE":
					SetCertificateFormatId(21);
					break;
					case "BCFKSBLOB":
					SetCertificateFormatId(22);
					break;
					case "AUTO":
					SetCertificateFormatId(99);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetCertificateFileLocation() {
			return transfer.GetStatusHandler().GetSubjectNameText();
		}
		public void SetCertificateFileLocation(string c) {
			try {
				transfer.GetStatusHandler().SetKeyAlias(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetCertificateHash() {
			return transfer.GetStatusHandler().GetSubjectAltNames();
		}
		public string GetCertificateAuthorName() {
			return transfer.GetStatusHandler().GetSubjectKeyHash();
		}
		public string GetCertificateCreatorName() {
			return transfer.GetStatusHandler().GetSubjectText();
		}
		public string GetCertificateExpiryText() {
			return transfer.GetStatusHandler().GetIssuerHash();
		}
		public string GetCertificateNotesText() {
			return transfer.GetStatusHandler().GetKeyUsageName();
		}
		public void SetCertificateNotesText(string c) {
			try {
				transfer.GetStatusHandler().SetKeyUsageName(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public int GetCertificateBits() {	
			return transfer.GetStatusHandler().GetKeyUsageFlags();
		}
		public void SetCertificateBits(int c) {
			try {
				transfer.GetStatusHandler().SetKeyUsageFlags(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetCertificateContent() {
			return transfer.GetStatusHandler().GetSignatureAlgorithm();
		}
		/// <summary>
		/// SigningKey* members repeat the certificate accessor set against GetActiveSession. Unlike
		/// the other two groups, no method here replaces that object; all of them act on whatever
		/// GetActiveSession returns.
		/// </summary>
		public string GetSigningKeyComment() {
			return transfer.GetActiveSession().GetNotAfter();
		}
		public byte[] GetSigningKeyData() {
			return transfer.GetActiveSession().GetPublicBytes();
		}
		/// <summary>
		/// Clones the bytes before SetKeyData on the active session. A null array stays null.
		/// </summary>
		public void SetSigningKeyData(byte[] c) {
			try {
				transfer.GetActiveSession().SetKeyData(c != null ? (byte[])c.Clone() : null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Range copy through StringHelper.CopyRange, the same as the other segment setters.
		/// </summary>
		public void SetSigningKeyDataSegment(byte[] c, int e, int f) {
			try {
				transfer.GetActiveSession().SetKeyData(StringHelper.CopyRange(c, e, f));
			} catch (PgpException g) {
				throw new CryptoException(g);
			}
		}
		public void SetSigningKeyText(string c) {
			try {
				transfer.GetActiveSession().SetKeyData(StringHelper.GetBytes(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetSigningKeyPassphrase() {
			return transfer.GetActiveSession().GetNotBefore();
		}
		public string GetSigningKeyAlias() {
			return transfer.GetActiveSession().GetExtKeyUsage();
		}
		public void SetSigningKeyAlias(string c) {
			try {
				transfer.GetActiveSession().SetExtKeyUsage(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetSigningKeyPath() {
			return transfer.GetActiveSession().GetMd5Fingerprint();
		}
		public string GetSigningKeyFingerprint() {
			return transfer.GetActiveSession().GetCommonName();
		}
		public string GetSigningKeyLabel() {
			return transfer.GetActiveSession().GetPrivateKeyExport();
		}
		public bool IsSigningKeyEncrypted() {
			return transfer.GetActiveSession().HasPrivateKey();
		}
		public string GetSigningKeyName() {
			return transfer.GetActiveSession().GetPrivateKeyInfo();
		}
		public string GetSigningKeyAuthor() {
			return transfer.GetActiveSession().GetPrivateKeyExportXml();
		}
		public string GetSigningKeyCreator() {
			return transfer.GetActiveSession().GetKeyAlgorithmName();
		}
		/// <summary>
		/// SetStorePasswordIfOpen on the active session.
		/// </summary>
		public void SetSigningKeyCreator(string c) {
			try {
				transfer.GetActiveSession().SetStorePasswordIfOpen(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public int GetSigningKeyLength() {	
			return transfer.GetActiveSession().GetVersion();
		}
		public string GetSigningKeyNotes() {
			return transfer.GetActiveSession().GetSerialNumber();
		}
		public string GetSigningKeyFileName() {
			return transfer.GetActiveSession().GetSignature();
		}
		public byte[] GetSigningKeyBlob() {
			return transfer.GetActiveSession().GetCertData();
		}
		public void SetSigningKeyBlob(byte[] c) {
			try {
				transfer.GetActiveSession().SetCertData(c != null ? (byte[])c.Clone() : null);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetSigningKeyBlobSegment(byte[] c, int e, int f) {
			try {
				transfer.GetActiveSession().SetCertData(StringHelper.CopyRange(c, e, f));
			} catch (PgpException g) {
				throw new CryptoException(g);
			}
		}
		public void SetSigningKeyBlobText(string c) {
			try {
				transfer.GetActiveSession().SetCertData(StringHelper.GetBytes(c));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetSigningKeyDescription() {
			return transfer.GetActiveSession().GetStorePassword();
		}
		public void SetSigningKeyDescription(string c) {
			try {
				transfer.GetActiveSession().SetStorePassword(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Store type of the active session. The name translation below uses the shared 0 to 22 and
		/// 99 table.
		/// </summary>
		public int GetSigningKeyFormatId() {	
			return transfer.GetActiveSession().GetStoreType();
		}
		public string GetSigningKeyFormatName() {
			try {
				int c = this.GetSigningKeyFormatId();
				switch (c) {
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
					throw new PgpException("The Enum value '" + c.ToString() + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetSigningKeyFormatId(int c) {
			try {
				transfer.GetActiveSession().SetStoreType(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Same table as the other two format name setters. For example, "jwkblob" stores 19 on the
		/// active session.
		/// </summary>
		public void SetSigningKeyFormatName(string c) {
			try {
				if (c == null) {
					throw new PgpException("The Enum string value can't be null.");	
				}
				switch (c.ToUpper()) {
					case "USER":
					SetSigningKeyFormatId(0);
					break;
					case "MACHINE":
					SetSigningKeyFormatId(1);
					break;
					case "PFXFILE":
					SetSigningKeyFormatId(2);
					break;
					case "PFXBLOB":
					SetSigningKeyFormatId(3);
					break;
					case "JKSFILE":
					SetSigningKeyFormatId(4);
					break;
					case "JKSBLOB":
					SetSigningKeyFormatId(5);
					break;
					case "PEMKEY_FILE":
					SetSigningKeyFormatId(6);
					break;
					case "PEMKEY_BLOB":
					SetSigningKeyFormatId(7);
					break;
					case "PUBLIC_KEY_FILE":
					SetSigningKeyFormatId(8);
					break;
					case "PUBLIC_KEY_BLOB":
					SetSigningKeyFormatId(9);
					break;
					case "SSHPUBLIC_KEY_BLOB":
					SetSigningKeyFormatId(Code10);
					break;
					case "P7BFILE":
					SetSigningKeyFormatId(11);
					break;
					case "P7BBLOB":
					SetSigningKeyFormatId(Option12);
					break;
					case "SSHPUBLIC_KEY_FILE":
					SetSigningKeyFormatId(Code13);
					break;
					case "PPKFILE":
					SetSigningKeyFormatId(Code14);
					break;
					case "PPKBLOB":
					SetSigningKeyFormatId(15);
					break;
					case "XMLFILE":
					SetSigningKeyFormatId(16);
					break;
					case "XMLBLOB":
					SetSigningKeyFormatId(17);
					break;
					case "JWKFILE":
					SetSigningKeyFormatId(18);
					break;
					case "JWKBLOB":
					SetSigningKeyFormatId(19);
					break;
					case "SECURITY_KEY":
					SetSigningKeyFormatId(20);
					break;
					case "BCFKSFILE":
					SetSigningKeyFormatId(21);
					break;
					case "BCFKSBLOB":
					SetSigningKeyFormatId(22);
					break;
					case "AUTO":
					SetSigningKeyFormatId(99);
					break;
					default:
					throw new PgpException("The Enum string value '" + c + "' is invalid.");	
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetSigningKeyFileLocation() {
			return transfer.GetActiveSession().GetSubjectNameText();
		}
		public void SetSigningKeyFileLocation(string c) {
			try {
				transfer.GetActiveSession().SetKeyAlias(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetSigningKeyHash() {
			return transfer.GetActiveSession().GetSubjectAltNames();
		}
		public string GetSigningKeyAuthorName() {
			return transfer.GetActiveSession().GetSubjectKeyHash();
		}
		public string GetSigningKeyCreatorName() {
			return transfer.GetActiveSession().GetSubjectText();
		}
		public string GetSigningKeyExpiryText() {
			return transfer.GetActiveSession().GetIssuerHash();
		}
		public string GetSigningKeyNotesText() {
			return transfer.GetActiveSession().GetKeyUsageName();
		}
		public void SetSigningKeyNotesText(string c) {
			try {
				transfer.GetActiveSession().SetKeyUsageName(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public int GetSigningKeyBits() {	
			return transfer.GetActiveSession().GetKeyUsageFlags();
		}
		public void SetSigningKeyBits(int c) {
			try {
				transfer.GetActiveSession().SetKeyUsageFlags(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetSigningKeyContent() {
			return transfer.GetActiveSession().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Total bytes reads and writes the engine's start byte as a long.
		/// </summary>
		public long GetTotalBytes() {
			return transfer.GetStartByte();
		}
		public void SetTotalBytes(long c) {
			try {
				transfer.SetStartByte(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Chunk size is the engine's timeout seconds, set to 60 by the constructor.
		/// </summary>
		public int GetChunkSize() {	
			return transfer.GetTimeoutSeconds();
		}
		public void SetChunkSize(int c) {
			try {
				transfer.SetTimeoutSeconds(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The cast binds the call to SecurityProvider's ApplyConfig, whose string result is
		/// returned. SetSignature calls ApplyConfig through the engine's own type and returns
		/// nothing. If transfer is not a SecurityProvider, the cast throws InvalidCastException,
		/// which the catch does not convert.
		/// </summary>
		public string QueryServer(string c) {
			try {
				return ((SecurityProvider)transfer).ApplyConfig(c);
			}
			catch (PgpException e) {throw new CryptoException(e);}
		}
		/// <summary>
		/// Passes the string to the engine's CreateDirectory.
		/// </summary>
		public void Connect(string c) {
			try {
				transfer.CreateDirectory(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Calls the engine's DownloadFile with no arguments, so it works on whatever paths and
		/// streams were set beforehand.
		/// </summary>
		public void Open() {
			try {
				transfer.DownloadFile();
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Calls the engine's Interrupt.
		/// </summary>
		public void Close() {
			try {
				transfer.Interrupt();
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Calls the engine's RemoveAll.
		/// </summary>
		public void Disconnect() {
			try {
				transfer.RemoveAll();
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes the string to the engine's SetPermissions.
		/// </summary>
		public void Rename(string c) {
			try {
				transfer.SetPermissions(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes the string to the engine's ListDirectory.
		/// </summary>
		public void DeleteItem(string c) {
			try {
				transfer.ListDirectory(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Passes the string to the engine's RenameFile.
		/// </summary>
		public void Upload(string c) {
			try {
				transfer.RenameFile(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Calls the engine's Reset.
		/// </summary>
		public void Flush() {
			try {
				transfer.Reset();
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The stream must be a ByteStream2, or the cast throws InvalidCastException, which passes
		/// through unwrapped. It is handed to SetDownloadStream.
		/// </summary>
		public void Send(System.IO.Stream c) {
			try {
				transfer.SetDownloadStream((ByteStream2)c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Same cast rule as Send, but the stream goes to SetUploadStream.
		/// </summary>
		public void Receive(System.IO.Stream c) {
			try {
				transfer.SetUploadStream((ByteStream2)c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Calls the engine's UploadFile with no arguments, so the upload stream set through
		/// Receive must be in place first.
		/// </summary>
		public void Abort() {
			try {
				transfer.UploadFile();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		#endregion
#region CallbackWrappers
		/// <summary>
		/// The callback wrappers are virtual, so a subclass can handle events itself instead of
		/// going through reader. This one forwards its four arguments unchanged to ReadRecord.
		/// </summary>
		public virtual void NotifyTransfer(string c, bool e, long f, string g)	{
			if (reader != null) {
				reader.ReadRecord(c, e, f, g);
			}
		}
		/// <summary>
		/// Forwards a single code to ReadCode when a reader is set, and otherwise drops it.
		/// </summary>
		public virtual void NotifyStatus(int c)	{
			if (reader != null) {
				reader.ReadCode(c);
			}
		}
		/// <summary>
		/// Forwards the code and text to ReadText.
		/// </summary>
		public virtual void WriteTokenCode(int c, string e)	{
			if (reader != null) {
				reader.ReadText(c, e);
			}
		}
		/// <summary>
		/// Forwards the code and two strings to ReadPair.
		/// </summary>
		public virtual void NotifyError(int c, string e, string f)	{
			if (reader != null) {
				reader.ReadPair(c, e, f);
			}
		}
		/// <summary>
		/// Forwards an int, two longs and an int to ReadRange in the same order.
		/// </summary>
		public virtual void NotifyProgress(int c, long e, long f, int g)	{
			if (reader != null) {
				reader.ReadRange(c, e, f, g);
			}
		}
		/// <summary>
		/// Passes the bool array itself, not a copy, to ReadBlock, so values the reader writes into
		/// it are visible to the caller after return.
		/// </summary>
		public virtual void ForwardBlob(byte[] c, string e, string f, string g, bool[] n)	{
			if (reader != null) {
				reader.ReadBlock(c, e, f, g, n);
			}
		}
		/// <summary>
		/// Forwards one string to ReadName.
		/// </summary>
		public virtual void ForwardMessage(string c)	{
			if (reader != null) {
				reader.ReadName(c);
			}
		}
		/// <summary>
		/// Forwards one code to ReadFlag.
		/// </summary>
		public virtual void NotifyState(int c)	{
			if (reader != null) {
				reader.ReadFlag(c);
			}
		}
		/// <summary>
		/// Passes the byte array itself to ReadBuffer without cloning, unlike the setters above, so
		/// the reader sees the caller's buffer.
		/// </summary>
		public virtual void NotifyData(int c, long e, int f, byte[] g)	{
			if (reader != null) {
				reader.ReadBuffer(c, e, f, g);
			}
		}
#endregion
	}
}
