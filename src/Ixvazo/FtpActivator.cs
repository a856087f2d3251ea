/*
 * Wraps one FtpClientSession behind a flat set of getters, setters and actions. The constructor
 * seeds the session with defaults. Each getter then reads straight from the session, and each
 * setter or action forwards to it and turns any PgpException into a CryptoException. Certificate
 * settings come in three parallel groups, for the SSL, server and remote certificate objects.
 * Several integer settings have name-based twins that translate through fixed switch tables.
 * Virtual callback methods at the end relay notifications to the current IRetrySender and drop
 * them while none is set.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class FtpActivator : IEntryNotifier, IBaseWriter2, IDisposable {
		#region Constants and types
		/// <summary>
		/// Connection mode codes. GetConnectionModeName and SetConnectionModeName translate these
		/// same four numbers, so 3 read back gives NONE. The constructor sets mode 3 with a literal
		/// rather than with SslNone, so the two must stay equal.
		/// </summary>
		public const int SslAutomatic = 0;
		public const int SslImplicit = 1;
		public const int SslExplicit = 2;
		public const int SslNone = 3;
		/// <summary>
		/// Transfer type codes that match GetTransferTypeName. The constructor's SetTransferType(0)
		/// is TransferDefault, which reads back as DEFAULT.
		/// </summary>
		public const int TransferDefault = 0;
		public const int TransferAscii = 1;
		public const int TransferBinary = 2;
		#endregion
		#region Controls and variables
		/// <summary>
		/// The wrapped session. It is created in the constructor and set to null by Dispose. Every
		/// public service apart from Dispose and SetHandler dereferences it.
		/// </summary>
		private FtpClientSession ftp;
		/// <summary>
		/// Receiver of forwarded notifications. It may be null, and then each forwarding method
		/// does nothing. SetHandler can replace it at any time, and the change applies from the
		/// next notification.
		/// </summary>
		private IRetrySender eventHandler;
		#endregion
		#region Public constructors

		/// <summary>
		/// Both shorter constructors chain down to the three-argument one, so a null handler and a
		/// null owner are the defaults.
		/// </summary>
		public FtpActivator() : this(null) { }
		public FtpActivator(IRetrySender handler) : this(handler, null) { }

		/// <summary>
		/// owner is only passed through to the session. A null owner is replaced by this object, so
		/// the session always receives a non-null second argument.
		/// </summary>
		public FtpActivator(IRetrySender handler, Object owner) {
			eventHandler = handler;
			// Setup runs inside a try that swallows PgpException. If one step throws, the steps
			// after it are skipped and the constructor still returns, so the session keeps only
			// the values applied before the failure.
			try {
				// The first argument is this object, which implements IEntryNotifier and
				// IBaseWriter2 through the forwarding methods at the end of the class.
				ftp = new FtpClientSession(this, (owner == null ? this : owner));
				// Text settings are seeded with empty strings rather than left unset.
				ftp.SetAccount("");
				ftp.SetFileName("");
				// Overwrite off and binary mode on are the starting flags. Callers change them
				// through SetOverwriteEnabled and SetBinaryMode.
				ftp.SetOverwriteEnabled(false);
				ftp.SetBinaryMode(true);
				ftp.SetPassword("");
				ftp.SetRemoteFile("");
				ftp.SetRemoteHost("");
				ftp.SetCurrentDirectory("");
				// 3 is SslNone, which GetConnectionModeName reports as NONE.
				ftp.SetConnectionMode(3);
				// The timeout starts at 60. GetTimeout and SetTimeout read and write this same
				// session value.
				ftp.SetTimeoutSeconds(60);
				// 0 is TransferDefault, which GetTransferTypeName reports as DEFAULT. It is a
				// separate setting from the binary-mode flag set just above.
				ftp.SetTransferType(0);
				ftp.SetUserName("");

			} catch (PgpException) {}
		}
		#endregion
		#region Public services

		/// <summary>
		/// Disposes the session once and clears the field. The null check makes a second Dispose
		/// call do nothing.
		/// </summary>
		public void Dispose() {
			if(ftp != null) {
				ftp.Dispose();
				ftp = null;
			}
		}

		/// <summary>
		/// Only swaps the receiver and does not notify the session. The forwarding methods read
		/// eventHandler on every call, so the new handler applies to the next notification.
		/// </summary>
		public void SetHandler(IRetrySender handler) {
			eventHandler = handler;
		}

		/// <summary>
		/// Getters like this one call the session without a try, so any exception from the session
		/// reaches the caller unchanged.
		/// </summary>
		public string GetAccount() {
			return ftp.GetAccount();
		}

		/// <summary>
		/// Setter pattern used throughout: forward the value, and rethrow a PgpException wrapped in
		/// a CryptoException. Exception types other than PgpException are not caught and pass
		/// through unchanged.
		/// </summary>
		public void SetAccount(string value) {
			try {
				ftp.SetAccount(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetCustomCommand(string value) {
			try {
				ftp.SetCustomCommand(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// This class keeps no connection flag of its own; the answer comes from the session on
		/// every call.
		/// </summary>
		public bool IsConnected() {
			return ftp.IsConnected();
		}

		/// <summary>
		/// Calls ConnectInternal with the flag instead of a separate connect or disconnect method.
		/// Connect, further down, calls ftp.Connect directly.
		/// </summary>
		public void SetConnected(bool value) {
			try {
				ftp.ConnectInternal(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The count bounds the index that the GetDirEntry accessors below accept: valid indices
		/// run from 0 to the count minus one.
		/// </summary>
		public int GetDirEntryCount() {
			return ftp.GetDirEntries().Count;
		}

		/// <summary>
		/// Each entry accessor fetches the list again and casts the element to DavFileInfo. An
		/// element of another type makes the cast throw InvalidCastException, which no catch here
		/// converts.
		/// </summary>
		public string GetDirEntryName(int index) {
			return ((DavFileInfo)ftp.GetDirEntries()[index]).GetName();
		}

		public string GetDirEntryContentType(int index) {
			return ((DavFileInfo)ftp.GetDirEntries()[index]).GetContentType();
		}

		public long GetDirEntrySize(int index) {
			return ((DavFileInfo)ftp.GetDirEntries()[index]).GetSize();
		}

		public string GetDirEntryEtag(int index) {
			return ((DavFileInfo)ftp.GetDirEntries()[index]).GetEtag();
		}

		public bool IsDirEntryCollection(int index) {
			return ((DavFileInfo)ftp.GetDirEntries()[index]).IsCollection();
		}

		public bool IsDirEntryLocked(int index) {
			return ((DavFileInfo)ftp.GetDirEntries()[index]).IsLocked2();
		}

		public bool TryListEntries() {
			return ftp.TryListEntries();
		}

		/// <summary>
		/// File size and modified date are session values returned as they are. The date comes back
		/// as a string, and this class does no parsing of it.
		/// </summary>
		public long GetFileSize() {
			return ftp.GetFileSize();
		}

		public string GetModifiedDate() {
			return ftp.GetModifiedDate();
		}

		/// <summary>
		/// Clearing stores null as the proxy settings, while ResetProxySettings stores a new
		/// FirewallSettings. All the firewall getters and setters below go through
		/// GetProxySettings, so they act on whichever object was stored last.
		/// </summary>
		public void ClearProxySettings() {
			try {
				ftp.SetProxySettings(null);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ResetProxySettings() {
			try {
				ftp.SetProxySettings(new FirewallSettings());
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsFirewallAutoDetect() {
			return ftp.GetProxySettings().IsAutoDetect();
		}

		/// <summary>
		/// The firewall setters change the settings object in place through GetProxySettings rather
		/// than storing a new object.
		/// </summary>
		public void SetFirewallAutoDetect(bool value) {
			try {
				ftp.GetProxySettings().SetAutoDetect(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw code. GetFirewallTypeName is the checked form, which rejects codes
		/// outside its table.
		/// </summary>
		public int GetFirewallType() {
			return ftp.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// Translates the stored code through a fixed table: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5,
		/// 10 SOCKS4A. Codes 4 to 9 have no name, so a stored 4 throws. The read happens inside the
		/// try, so unlike in GetFirewallType, a PgpException from reading is also converted.
		/// </summary>
		public string GetFirewallTypeName() {
			try {
				int value = GetFirewallType();
				switch (value) {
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
						// An unlisted code raises a PgpException here, which is caught just below
						// and rethrown wrapped in a CryptoException.
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// This class does no range check; any integer goes to the settings object, and any
		/// validation is that object's own.
		/// </summary>
		public void SetFirewallType(int value) {
			try {
				ftp.GetProxySettings().SetFirewallType(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The inverse of GetFirewallTypeName. Matching is case-insensitive through ToUpper, so
		/// "socks4a" sets 10. A null name or unknown text raises a PgpException, which the catch
		/// below wraps as a CryptoException.
		/// </summary>
		public void SetFirewallTypeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper()) {
					case "NONE":
						// Goes through SetFirewallType, so the stored value takes the same route
						// as a numeric call.
						this.SetFirewallType(0);
						break;
					case "TUNNEL":
						this.SetFirewallType(1);
						break;
					case "SOCKS4":
						this.SetFirewallType(2);
						break;
					case "SOCKS5":
						this.SetFirewallType(3);
						break;
					case "SOCKS4A":
						this.SetFirewallType(10);
						break;
					default:
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String GetFirewallHost() {
			return ftp.GetProxySettings().GetHost();
		}

		public void SetFirewallHost(string value) {
			try {
				ftp.GetProxySettings().SetHost(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetFirewallPassword() {
			return ftp.GetProxySettings().GetPassword();
		}

		public void SetFirewallPassword(string value) {
			try {
				ftp.GetProxySettings().SetPassword(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetFirewallPort() {
			return ftp.GetProxySettings().GetPort();
		}

		/// <summary>
		/// The port is passed on as given, with no range check in this class.
		/// </summary>
		public void SetFirewallPort(int value) {
			try {
				ftp.GetProxySettings().SetPort(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetFirewallUser() {
			return ftp.GetProxySettings().GetUser();
		}

		public void SetFirewallUser(string value) {
			try {
				ftp.GetProxySettings().SetUser(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsIdle() {
			return ftp.IsIdle();
		}

		public string GetRecordFile() {
			return ftp.GetRecordFile();
		}

		public string GetFileName() {
			return ftp.GetFileName();
		}

		public void SetFileName(string value) {
			try {
				ftp.SetFileName(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetLocalHost() {
			return ftp.GetLocalHost();
		}

		public void SetLocalHost(string value) {
			try {
				ftp.SetLocalHost(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsOverwriteEnabled() {
			return ftp.IsOverwriteEnabled();
		}

		public void SetOverwriteEnabled(bool value) {
			try {
				ftp.SetOverwriteEnabled(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public bool IsBinaryMode() {
			return ftp.IsBinaryMode();
		}

		public void SetBinaryMode(bool value) {
			try {
				ftp.SetBinaryMode(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetPassword() {
			return ftp.GetPassword();
		}

		public void SetPassword(string value) {
			try {
				ftp.SetPassword(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetRemoteFile() {
			return ftp.GetRemoteFile();
		}

		public void SetRemoteFile(string value) {
			try {
				ftp.SetRemoteFile(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetRemoteHost() {
			return ftp.GetRemoteHost();
		}

		public void SetRemoteHost(string value) {
			try {
				ftp.SetRemoteHost(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetWorkingDirectory() {
			return ftp.GetWorkingDirectory();
		}

		/// <summary>
		/// The setter writes through SetCurrentDirectory, the same call the constructor uses to
		/// seed an empty directory. The getter above reads GetWorkingDirectory instead.
		/// </summary>
		public void SetWorkingDirectory(string value) {
			try {
				ftp.SetCurrentDirectory(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetRemotePort() {
			return ftp.GetRemotePort();
		}

		public void SetRemotePort(int value) {
			try {
				ftp.SetRemotePort(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Start of the SSL certificate group. Clear stores null, Reset stores a
		/// CertificateManager2 built with no arguments, and the overloads below build one from a
		/// string, a byte array or a store description. The SslCert members then act on whatever
		/// object GetSslCertificate returns.
		/// </summary>
		public void ClearSslCertificate() {
			try {
				ftp.SetSslCertificate(null);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Unlike Clear, this stores a fresh CertificateManager2 rather than null.
		/// </summary>
		public void ResetSslCertificate() {
			try {
				ftp.SetSslCertificate(new CertificateManager2());
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The string goes to the CertificateManager2 constructor unchanged.
		/// </summary>
		public void SetSslCertificate(string value) {
			try {
				ftp.SetSslCertificate(new CertificateManager2(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The array is cloned before use, so later changes to the caller's array do not reach the
		/// stored certificate. A null array is passed on as null rather than cloned.
		/// </summary>
		public void SetSslCertificate(byte[] value) {
			try {
				ftp.SetSslCertificate(new CertificateManager2((byte[]) ((value != null) ? value.Clone() : null)));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store-description overloads pass the store type code, store, password and subject
		/// straight to CertificateManager2. The store type uses the codes listed in
		/// GetSslCertStoreTypeName.
		/// </summary>
		public void SetSslCertificate(int storeType, string store, string storePassword, string subject) {
			try {
				ftp.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The five-argument forms add a final string passed through as extra; this class has no
		/// other use for it.
		/// </summary>
		public void SetSslCertificate(int storeType, string store, string storePassword, string subject, string extra) {
			try {
				ftp.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Byte-array store or subject arguments are cloned, while string arguments are passed as
		/// they are.
		/// </summary>
		public void SetSslCertificate(int storeType, string store, string storePassword, byte[] subject) {
			try {
				ftp.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, (byte[]) ((subject != null) ? subject.Clone() : null)));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertificate(int storeType, byte[] store, string storePassword, string subject) {
			try {
				ftp.SetSslCertificate(new CertificateManager2(storeType, (byte[]) ((store != null) ? store.Clone() : null), storePassword, subject));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertificate(int storeType, byte[] store, string storePassword, string subject, string extra) {
			try {
				ftp.SetSslCertificate(new CertificateManager2(storeType, (byte[]) ((store != null) ? store.Clone() : null), storePassword, subject, extra));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertificate(int storeType, byte[] store, string storePassword, byte[] subject) {
			try {
				ftp.SetSslCertificate(new CertificateManager2(storeType, (byte[]) ((store != null) ? store.Clone() : null), storePassword, (byte[]) ((subject != null) ? subject.Clone() : null)));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertNotAfter() {
			return ftp.GetSslCertificate().GetNotAfter();
		}

		/// <summary>
		/// Returns the array from the certificate object with no clone made here, unlike the
		/// setters, which clone what they receive.
		/// </summary>
		public byte[] GetSslCertPublicBytes() {
			return ftp.GetSslCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Key data can be supplied three ways: a cloned whole array, a range taken by
		/// StringHelper.CopyOfRange, or a string turned into bytes by StringHelper.HexToBytes.
		/// </summary>
		public void SetSslCertKeyData(byte[] value) {
			try {
				ftp.GetSslCertificate().SetKeyData((byte[]) ((value != null) ? value.Clone() : null));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// start and end go unchanged to StringHelper.CopyOfRange, so their meaning and any range
		/// checks are whatever that helper applies.
		/// </summary>
		public void SetSslCertKeyData(byte[] data, int start, int end) {
			try {
				ftp.GetSslCertificate().SetKeyData(StringHelper.CopyOfRange(data, start, end));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The string is not stored as text; it is first converted to bytes by
		/// StringHelper.HexToBytes. A failure in that conversion is wrapped only if it is a
		/// PgpException.
		/// </summary>
		public void SetSslCertKeyData(string value) {
			try {
				ftp.GetSslCertificate().SetKeyData(StringHelper.HexToBytes(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertNotBefore() {
			return ftp.GetSslCertificate().GetNotBefore();
		}

		public string GetSslCertExtKeyUsage() {
			return ftp.GetSslCertificate().GetExtKeyUsage();
		}

		public void SetSslCertExtKeyUsage(string value) {
			try {
				ftp.GetSslCertificate().SetExtKeyUsage(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertMd5Fingerprint() {
			return ftp.GetSslCertificate().GetMd5Fingerprint();
		}

		public string GetSslCertCommonName() {
			return ftp.GetSslCertificate().GetCommonName();
		}

		public string GetSslCertPrivateKeyExport() {
			return ftp.GetSslCertificate().GetPrivateKeyExport();
		}

		public bool HasSslCertPrivateKey() {
			return ftp.GetSslCertificate().HasPrivateKey();
		}

		public string GetSslCertPrivateKeyInfo() {
			return ftp.GetSslCertificate().GetPrivateKeyInfo();
		}

		public string GetSslCertPrivateKeyExportXml() {
			return ftp.GetSslCertificate().GetPrivateKeyExportXml();
		}

		public string GetSslCertKeyAlgorithmName() {
			return ftp.GetSslCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Forwards to SetStorePasswordIfOpen, which differs from SetSslCertStorePassword further
		/// down; that one calls SetStorePassword.
		/// </summary>
		public void SetSslCertStorePasswordIfOpen(string value) {
			try {
				ftp.GetSslCertificate().SetStorePasswordIfOpen(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertVersion() {
			return ftp.GetSslCertificate().GetVersion();
		}

		public string GetSslCertSerialNumber() {
			return ftp.GetSslCertificate().GetSerialNumber();
		}

		public string GetSslCertSignature() {
			return ftp.GetSslCertificate().GetSignature();
		}

		public byte[] GetSslCertData() {
			return ftp.GetSslCertificate().GetCertData();
		}

		/// <summary>
		/// Certificate data accepts the same three input forms as key data, with the same cloning
		/// of a whole array.
		/// </summary>
		public void SetSslCertData(byte[] value) {
			try {
				ftp.GetSslCertificate().SetCertData((byte[]) ((value != null) ? value.Clone() : null));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertData(byte[] data, int start, int end) {
			try {
				ftp.GetSslCertificate().SetCertData(StringHelper.CopyOfRange(data, start, end));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertData(string value) {
			try {
				ftp.GetSslCertificate().SetCertData(StringHelper.HexToBytes(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertStorePassword() {
			return ftp.GetSslCertificate().GetStorePassword();
		}

		/// <summary>
		/// The unconditional form; compare SetSslCertStorePasswordIfOpen above.
		/// </summary>
		public void SetSslCertStorePassword(string value) {
			try {
				ftp.GetSslCertificate().SetStorePassword(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw store type code. Only the Name methods enforce the table of 0 to 22 plus 99.
		/// </summary>
		public int GetSslCertStoreType() {
			return ftp.GetSslCertificate().GetStoreType();
		}

		/// <summary>
		/// Maps store type codes 0 to 22 in order, and 99 to AUTO. Any other code, such as 23 or
		/// 50, throws a PgpException that is rethrown as a CryptoException. The server and peer
		/// variants repeat this table, so a new store type must be added to all six switches.
		/// </summary>
		public string GetSslCertStoreTypeName() {
			try {
				int value = GetSslCertStoreType();
				switch (value) {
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
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// No range check here; any integer reaches the certificate object.
		/// </summary>
		public void SetSslCertStoreType(int value) {
			try {
				ftp.GetSslCertificate().SetStoreType(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive inverse of GetSslCertStoreTypeName: "pfxfile" upper-cases to PFXFILE
		/// and sets 2, and "auto" sets 99. Every match goes through SetSslCertStoreType, so it
		/// lands on the same certificate object as a numeric call.
		/// </summary>
		public void SetSslCertStoreTypeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper()) {
					case "USER":
						this.SetSslCertStoreType(0);
						break;
					case "MACHINE":
						this.SetSslCertStoreType(1);
						break;
					case "PFXFILE":
						this.SetSslCertStoreType(2);
						break;
					case "PFXBLOB":
						this.SetSslCertStoreType(3);
						break;
					case "JKSFILE":
						this.SetSslCertStoreType(4);
						break;
					case "JKSBLOB":
						this.SetSslCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						this.SetSslCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						this.SetSslCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetSslCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetSslCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetSslCertStoreType(10);
						break;
					case "P7BFILE":
						this.SetSslCertStoreType(11);
						break;
					case "P7BBLOB":
						this.SetSslCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetSslCertStoreType(13);
						break;
					case "PPKFILE":
						this.SetSslCertStoreType(14);
						break;
					case "PPKBLOB":
						this.SetSslCertStoreType(15);
						break;
					case "XMLFILE":
						this.SetSslCertStoreType(16);
						break;
					case "XMLBLOB":
						this.SetSslCertStoreType(17);
						break;
					case "JWKFILE":
						this.SetSslCertStoreType(18);
						break;
					case "JWKBLOB":
						this.SetSslCertStoreType(19);
						break;
					case "SECURITY_KEY":
						this.SetSslCertStoreType(20);
						break;
					case "BCFKSFILE":
						this.SetSslCertStoreType(21);
						break;
					case "BCFKSBLOB":
						this.SetSslCertStoreType(22);
						break;
					case "AUTO":
						this.SetSslCertStoreType(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSubjectNameText() {
			return ftp.GetSslCertificate().GetSubjectNameText();
		}

		public void SetSslCertKeyAlias(string value) {
			try {
				ftp.GetSslCertificate().SetKeyAlias(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSubjectAltNames() {
			return ftp.GetSslCertificate().GetSubjectAltNames();
		}

		public string GetSslCertSubjectKeyHash() {
			return ftp.GetSslCertificate().GetSubjectKeyHash();
		}

		public string GetSslCertSubjectText() {
			return ftp.GetSslCertificate().GetSubjectText();
		}

		public string GetSslCertIssuerHash() {
			return ftp.GetSslCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Key usage has a name form and a flags form on the same certificate object. They are
		/// separate calls, and this class does no conversion between them.
		/// </summary>
		public string GetSslCertKeyUsageName() {
			return ftp.GetSslCertificate().GetKeyUsageName();
		}

		public void SetSslCertKeyUsageName(string value) {
			try {
				ftp.GetSslCertificate().SetKeyUsageName(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertKeyUsageFlags() {
			return ftp.GetSslCertificate().GetKeyUsageFlags();
		}

		public void SetSslCertKeyUsageFlags(int value) {
			try {
				ftp.GetSslCertificate().SetKeyUsageFlags(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSignatureAlgorithm() {
			return ftp.GetSslCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Start of the server certificate group, shaped like the SSL group above but stored with
		/// SetServerCertificate and read through GetServerCertificate.
		/// </summary>
		public void ClearServerCertificate() {
			try {
				ftp.SetServerCertificate(null);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ResetServerCertificate() {
			try {
				ftp.SetServerCertificate(new CertificateManager2());
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertificate(string value) {
			try {
				ftp.SetServerCertificate(new CertificateManager2(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Cloned for the same reason as in SetSslCertificate(byte[]): the caller's array stays
		/// detached from the stored certificate.
		/// </summary>
		public void SetServerCertificate(byte[] value) {
			try {
				ftp.SetServerCertificate(new CertificateManager2((byte[]) ((value != null) ? value.Clone() : null)));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertificate(int storeType, string store, string storePassword, string subject) {
			try {
				ftp.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertificate(int storeType, string store, string storePassword, string subject, string extra) {
			try {
				ftp.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, extra));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertificate(int storeType, string store, string storePassword, byte[] subject) {
			try {
				ftp.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, (byte[]) ((subject != null) ? subject.Clone() : null)));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertificate(int storeType, byte[] store, string storePassword, string subject) {
			try {
				ftp.SetServerCertificate(new CertificateManager2(storeType, (byte[]) ((store != null) ? store.Clone() : null), storePassword, subject));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertificate(int storeType, byte[] store, string storePassword, string subject, string extra) {
			try {
				ftp.SetServerCertificate(new CertificateManager2(storeType, (byte[]) ((store != null) ? store.Clone() : null), storePassword, subject, extra));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertificate(int storeType, byte[] store, string storePassword, byte[] subject) {
			try {
				ftp.SetServerCertificate(new CertificateManager2(storeType, (byte[]) ((store != null) ? store.Clone() : null), storePassword, (byte[]) ((subject != null) ? subject.Clone() : null)));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertNotAfter() {
			return ftp.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetServerCertPublicBytes() {
			return ftp.GetServerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Server key data uses the same three input forms as the SSL group: a cloned array, a
		/// CopyOfRange slice, or hex text through HexToBytes.
		/// </summary>
		public void SetServerCertKeyData(byte[] value) {
			try {
				ftp.GetServerCertificate().SetKeyData((byte[]) ((value != null) ? value.Clone() : null));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertKeyData(byte[] data, int start, int end) {
			try {
				ftp.GetServerCertificate().SetKeyData(StringHelper.CopyOfRange(data, start, end));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertKeyData(string value) {
			try {
				ftp.GetServerCertificate().SetKeyData(StringHelper.HexToBytes(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertNotBefore() {
			return ftp.GetServerCertificate().GetNotBefore();
		}

		public string GetServerCertExtKeyUsage() {
			return ftp.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetServerCertExtKeyUsage(string value) {
			try {
				ftp.GetServerCertificate().SetExtKeyUsage(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertMd5Fingerprint() {
			return ftp.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetServerCertCommonName() {
			return ftp.GetServerCertificate().GetCommonName();
		}

		public string GetServerCertPrivateKeyExport() {
			return ftp.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool HasServerCertPrivateKey() {
			return ftp.GetServerCertificate().HasPrivateKey();
		}

		public string GetServerCertPrivateKeyInfo() {
			return ftp.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetServerCertPrivateKeyExportXml() {
			return ftp.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetServerCertKeyAlgorithmName() {
			return ftp.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetServerCertStorePasswordIfOpen(string value) {
			try {
				ftp.GetServerCertificate().SetStorePasswordIfOpen(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetServerCertVersion() {
			return ftp.GetServerCertificate().GetVersion();
		}

		public string GetServerCertSerialNumber() {
			return ftp.GetServerCertificate().GetSerialNumber();
		}

		public string GetServerCertSignature() {
			return ftp.GetServerCertificate().GetSignature();
		}

		public byte[] GetServerCertData() {
			return ftp.GetServerCertificate().GetCertData();
		}

		public void SetServerCertData(byte[] value) {
			try {
				ftp.GetServerCertificate().SetCertData((byte[]) ((value != null) ? value.Clone() : null));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertData(byte[] data, int start, int end) {
			try {
				ftp.GetServerCertificate().SetCertData(StringHelper.CopyOfRange(data, start, end));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertData(string value) {
			try {
				ftp.GetServerCertificate().SetCertData(StringHelper.HexToBytes(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertStorePassword() {
			return ftp.GetServerCertificate().GetStorePassword();
		}

		public void SetServerCertStorePassword(string value) {
			try {
				ftp.GetServerCertificate().SetStorePassword(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetServerCertStoreType() {
			return ftp.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// The same code-to-name table as GetSslCertStoreTypeName, applied to the server
		/// certificate's store type.
		/// </summary>
		public string GetServerCertStoreTypeName() {
			try {
				int value = GetServerCertStoreType();
				switch (value) {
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
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetServerCertStoreType(int value) {
			try {
				ftp.GetServerCertificate().SetStoreType(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The same name table as SetSslCertStoreTypeName; for example, "JKSBLOB" sets 5 on the
		/// server certificate.
		/// </summary>
		public void SetServerCertStoreTypeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper()) {
					case "USER":
						this.SetServerCertStoreType(0);
						break;
					case "MACHINE":
						this.SetServerCertStoreType(1);
						break;
					case "PFXFILE":
						this.SetServerCertStoreType(2);
						break;
					case "PFXBLOB":
						this.SetServerCertStoreType(3);
						break;
					case "JKSFILE":
						this.SetServerCertStoreType(4);
						break;
					case "JKSBLOB":
						this.SetServerCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						this.SetServerCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						this.SetServerCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetServerCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetServerCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetServerCertStoreType(10);
						break;
					case "P7BFILE":
						this.SetServerCertStoreType(11);
						break;
					case "P7BBLOB":
						this.SetServerCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetServerCertStoreType(13);
						break;
					case "PPKFILE":
						this.SetServerCertStoreType(14);
						break;
					case "PPKBLOB":
						this.SetServerCertStoreType(15);
						break;
					case "XMLFILE":
						this.SetServerCertStoreType(16);
						break;
					case "XMLBLOB":
						this.SetServerCertStoreType(17);
						break;
					case "JWKFILE":
						this.SetServerCertStoreType(18);
						break;
					case "JWKBLOB":
						this.SetServerCertStoreType(19);
						break;
					case "SECURITY_KEY":
						this.SetServerCertStoreType(20);
						break;
					case "BCFKSFILE":
						this.SetServerCertStoreType(21);
						break;
					case "BCFKSBLOB":
						this.SetServerCertStoreType(22);
						break;
					case "AUTO":
						this.SetServerCertStoreType(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertSubjectNameText() {
			return ftp.GetServerCertificate().GetSubjectNameText();
		}

		public void SetServerCertKeyAlias(string value) {
			try {
				ftp.GetServerCertificate().SetKeyAlias(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertSubjectAltNames() {
			return ftp.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetServerCertSubjectKeyHash() {
			return ftp.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetServerCertSubjectText() {
			return ftp.GetServerCertificate().GetSubjectText();
		}

		public string GetServerCertIssuerHash() {
			return ftp.GetServerCertificate().GetIssuerHash();
		}

		public string GetServerCertKeyUsageName() {
			return ftp.GetServerCertificate().GetKeyUsageName();
		}

		public void SetServerCertKeyUsageName(string value) {
			try {
				ftp.GetServerCertificate().SetKeyUsageName(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetServerCertKeyUsageFlags() {
			return ftp.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetServerCertKeyUsageFlags(int value) {
			try {
				ftp.GetServerCertificate().SetKeyUsageFlags(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetServerCertSignatureAlgorithm() {
			return ftp.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reads ftp.IsConnectionModeSet, a flag separate from the integer code returned by
		/// GetConnectionMode. SetPassiveMode writes it through SetConnectionModeEnabled.
		/// </summary>
		public bool IsPassiveMode() {
			return ftp.IsConnectionModeSet();
		}

		public void SetPassiveMode(bool value) {
			try {
				ftp.SetConnectionModeEnabled(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Start of the peer certificate group, read through GetRemoteCertificate. This class has
		/// no Clear, Reset or whole-certificate setter for it, so the object always comes from the
		/// session; these members only read or adjust fields on it.
		/// </summary>
		public string GetPeerCertNotAfter() {
			return ftp.GetRemoteCertificate().GetNotAfter();
		}

		public byte[] GetPeerCertPublicBytes() {
			return ftp.GetRemoteCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Peer key data is cloned like the other groups' key data before it reaches the remote
		/// certificate object.
		/// </summary>
		public void SetPeerCertKeyData(byte[] value) {
			try {
				ftp.GetRemoteCertificate().SetKeyData((byte[]) ((value != null) ? value.Clone() : null));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetPeerCertKeyData(byte[] data, int start, int end) {
			try {
				ftp.GetRemoteCertificate().SetKeyData(StringHelper.CopyOfRange(data, start, end));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetPeerCertKeyData(string value) {
			try {
				ftp.GetRemoteCertificate().SetKeyData(StringHelper.HexToBytes(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetPeerCertNotBefore() {
			return ftp.GetRemoteCertificate().GetNotBefore();
		}

		public string GetPeerCertExtKeyUsage() {
			return ftp.GetRemoteCertificate().GetExtKeyUsage();
		}

		public void SetPeerCertExtKeyUsage(string value) {
			try {
				ftp.GetRemoteCertificate().SetExtKeyUsage(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetPeerCertMd5Fingerprint() {
			return ftp.GetRemoteCertificate().GetMd5Fingerprint();
		}

		public string GetPeerCertCommonName() {
			return ftp.GetRemoteCertificate().GetCommonName();
		}

		public string GetPeerCertPrivateKeyExport() {
			return ftp.GetRemoteCertificate().GetPrivateKeyExport();
		}

		public bool HasPeerCertPrivateKey() {
			return ftp.GetRemoteCertificate().HasPrivateKey();
		}

		public string GetPeerCertPrivateKeyInfo() {
			return ftp.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		public string GetPeerCertPrivateKeyExportXml() {
			return ftp.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		public string GetPeerCertKeyAlgorithmName() {
			return ftp.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		public void SetPeerCertStorePasswordIfOpen(string value) {
			try {
				ftp.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetPeerCertVersion() {
			return ftp.GetRemoteCertificate().GetVersion();
		}

		public string GetPeerCertSerialNumber() {
			return ftp.GetRemoteCertificate().GetSerialNumber();
		}

		public string GetPeerCertSignature() {
			return ftp.GetRemoteCertificate().GetSignature();
		}

		public byte[] GetPeerCertData() {
			return ftp.GetRemoteCertificate().GetCertData();
		}

		public void SetPeerCertData(byte[] value) {
			try {
				ftp.GetRemoteCertificate().SetCertData((byte[]) ((value != null) ? value.Clone() : null));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetPeerCertData(byte[] data, int start, int end) {
			try {
				ftp.GetRemoteCertificate().SetCertData(StringHelper.CopyOfRange(data, start, end));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetPeerCertData(string value) {
			try {
				ftp.GetRemoteCertificate().SetCertData(StringHelper.HexToBytes(value));
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetPeerCertStorePassword() {
			return ftp.GetRemoteCertificate().GetStorePassword();
		}

		public void SetPeerCertStorePassword(string value) {
			try {
				ftp.GetRemoteCertificate().SetStorePassword(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetPeerCertStoreType() {
			return ftp.GetRemoteCertificate().GetStoreType();
		}

		/// <summary>
		/// The same store type table as the SSL and server variants, applied to the remote
		/// certificate.
		/// </summary>
		public string GetPeerCertStoreTypeName() {
			try {
				int value = GetPeerCertStoreType();
				switch (value) {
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
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetPeerCertStoreType(int value) {
			try {
				ftp.GetRemoteCertificate().SetStoreType(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The same name table again, writing through SetPeerCertStoreType.
		/// </summary>
		public void SetPeerCertStoreTypeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper()) {
					case "USER":
						this.SetPeerCertStoreType(0);
						break;
					case "MACHINE":
						this.SetPeerCertStoreType(1);
						break;
					case "PFXFILE":
						this.SetPeerCertStoreType(2);
						break;
					case "PFXBLOB":
						this.SetPeerCertStoreType(3);
						break;
					case "JKSFILE":
						this.SetPeerCertStoreType(4);
						break;
					case "JKSBLOB":
						this.SetPeerCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						this.SetPeerCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						this.SetPeerCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetPeerCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetPeerCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetPeerCertStoreType(10);
						break;
					case "P7BFILE":
						this.SetPeerCertStoreType(11);
						break;
					case "P7BBLOB":
						this.SetPeerCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetPeerCertStoreType(13);
						break;
					case "PPKFILE":
						this.SetPeerCertStoreType(14);
						break;
					case "PPKBLOB":
						this.SetPeerCertStoreType(15);
						break;
					case "XMLFILE":
						this.SetPeerCertStoreType(16);
						break;
					case "XMLBLOB":
						this.SetPeerCertStoreType(17);
						break;
					case "JWKFILE":
						this.SetPeerCertStoreType(18);
						break;
					case "JWKBLOB":
						this.SetPeerCertStoreType(19);
						break;
					case "SECURITY_KEY":
						this.SetPeerCertStoreType(20);
						break;
					case "BCFKSFILE":
						this.SetPeerCertStoreType(21);
						break;
					case "BCFKSBLOB":
						this.SetPeerCertStoreType(22);
						break;
					case "AUTO":
						this.SetPeerCertStoreType(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetPeerCertSubjectNameText() {
			return ftp.GetRemoteCertificate().GetSubjectNameText();
		}

		public void SetPeerCertKeyAlias(string value) {
			try {
				ftp.GetRemoteCertificate().SetKeyAlias(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetPeerCertSubjectAltNames() {
			return ftp.GetRemoteCertificate().GetSubjectAltNames();
		}

		public string GetPeerCertSubjectKeyHash() {
			return ftp.GetRemoteCertificate().GetSubjectKeyHash();
		}

		public string GetPeerCertSubjectText() {
			return ftp.GetRemoteCertificate().GetSubjectText();
		}

		public string GetPeerCertIssuerHash() {
			return ftp.GetRemoteCertificate().GetIssuerHash();
		}

		public string GetPeerCertKeyUsageName() {
			return ftp.GetRemoteCertificate().GetKeyUsageName();
		}

		public void SetPeerCertKeyUsageName(string value) {
			try {
				ftp.GetRemoteCertificate().SetKeyUsageName(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetPeerCertKeyUsageFlags() {
			return ftp.GetRemoteCertificate().GetKeyUsageFlags();
		}

		public void SetPeerCertKeyUsageFlags(int value) {
			try {
				ftp.GetRemoteCertificate().SetKeyUsageFlags(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetPeerCertSignatureAlgorithm() {
			return ftp.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Raw code of the mode that the constructor sets to 3.
		/// </summary>
		public int GetConnectionMode() {
			return ftp.GetConnectionMode();
		}

		/// <summary>
		/// Names for the four codes declared at the top: 0 AUTOMATIC, 1 IMPLICIT, 2 EXPLICIT, 3
		/// NONE. Any other stored value throws and is rethrown as a CryptoException.
		/// </summary>
		public string GetConnectionModeName() {
			try {
				int value = GetConnectionMode();
				switch (value) {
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
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Takes any integer; only the Name methods restrict values to 0 through 3.
		/// </summary>
		public void SetConnectionMode(int value) {
			try {
				ftp.SetConnectionMode(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive inverse of GetConnectionModeName; "explicit" sets 2, the value of
		/// SslExplicit.
		/// </summary>
		public void SetConnectionModeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper()) {
					case "AUTOMATIC":
						this.SetConnectionMode(0);
						break;
					case "IMPLICIT":
						this.SetConnectionMode(1);
						break;
					case "EXPLICIT":
						this.SetConnectionMode(2);
						break;
					case "NONE":
						this.SetConnectionMode(3);
						break;
					default:
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The start byte is carried as a string in both directions, and this class does no parsing
		/// of it.
		/// </summary>
		public string GetStartByte() {
			return ftp.GetStartByte();
		}

		public void SetStartByte(string value) {
			try {
				ftp.SetStartByte(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetTimeout() {
			return ftp.GetTimeoutSeconds();
		}

		public void SetTimeout(int value) {
			try {
				ftp.SetTimeoutSeconds(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int GetTransferType() {
			return ftp.GetTransferType();
		}

		/// <summary>
		/// 0 DEFAULT, 1 ASCII, 2 BINARY, matching the Transfer constants. A stored 3 throws and is
		/// rethrown as a CryptoException.
		/// </summary>
		public string GetTransferTypeName() {
			try {
				int value = GetTransferType();
				switch (value) {
					case 0:
						return "DEFAULT";
					case 1:
						return "ASCII";
					case 2:
						return "BINARY";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetTransferType(int value) {
			try {
				ftp.SetTransferType(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive, so "binary" sets 2. A null or unknown name fails with a
		/// CryptoException.
		/// </summary>
		public void SetTransferTypeName(string name) {
			try {
				if (name == null) {
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (name.ToUpper()) {
					case "DEFAULT":
						this.SetTransferType(0);
						break;
					case "ASCII":
						this.SetTransferType(1);
						break;
					case "BINARY":
						this.SetTransferType(2);
						break;
					default:
						throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public string GetUserName() {
			return ftp.GetUserName();
		}

		public void SetUserName(string value) {
			try {
				ftp.SetUserName(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Query methods call a session getter and return nothing. Their visible effect is
		/// whatever the call itself does, plus conversion of a PgpException into a CryptoException.
		/// </summary>
		public void QuerySynchronizeEvents() {
			try {
				ftp.GetSynchronizeEvents();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void QueryLocalPath() {
			try {
				ftp.GetLocalPath();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// ftp is cast to SecurityProvider. If the session object is not one, the cast throws
		/// InvalidCastException, which is not caught here. The string from ApplyConfig is returned
		/// unchanged.
		/// </summary>
		public string ApplyConfig(string value) {
			try {
				return ((SecurityProvider)ftp).ApplyConfig(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// DeleteFile, MakeDirectory and RemoveDirectory take their path on each call rather than
		/// from stored settings, and pass it to the session unchanged.
		/// </summary>
		public void DeleteFile(string value) {
			try {
				ftp.DeleteFile(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void PauseBriefly() {
			try {
				ftp.PauseBriefly();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void QueryAbsoluteTimeout() {
			try {
				ftp.GetAbsoluteTimeout();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void Interrupt() {
			try {
				ftp.Interrupt();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void QueryActiveThread() {
			try {
				ftp.GetActiveThread();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Receive calls ftp.ListDirectory.
		/// </summary>
		public void Receive() {
			try {
				ftp.ListDirectory();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void QueryLegacyPlatformSecurity() {
			try {
				ftp.IsLegacyPlatformSecurity();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Connect calls ftp.Connect directly, while SetConnected goes through ConnectInternal with
		/// a flag.
		/// </summary>
		public void Connect() {
			try {
				ftp.Connect();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void MakeDirectory(string value) {
			try {
				ftp.MakeDirectory(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void RemoveDirectory(string value) {
			try {
				ftp.RemoveDirectory(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The result of the length call is not returned; the caller sees only success or a
		/// CryptoException.
		/// </summary>
		public void QueryLength(string value) {
			try {
				ftp.GetLength(value);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reset forwards to the session and leaves eventHandler alone, so a handler set earlier
		/// stays in place.
		/// </summary>
		public void Reset() {
			try {
				ftp.Reset();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must actually be a ByteStream2. Any other Stream type makes the cast throw
		/// InvalidCastException, which this catch does not convert; null casts to null and is
		/// passed on.
		/// </summary>
		public void SetUploadStream(Stream stream) {
			try {
				ftp.SetUploadStream((ByteStream2)stream);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The same cast rule as SetUploadStream, but the stream is stored through SetLocalStream2.
		/// </summary>
		public void SetLocalStream(Stream stream) {
			try {
				ftp.SetLocalStream2((ByteStream2)stream);
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void UploadUnique() {
			try {
				ftp.UploadUnique();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void UploadFile() {
			try {
				ftp.UploadFile();
			} catch(PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		#endregion
		/// <summary>
		/// Notification forwarders: each one is virtual, checks eventHandler for null and passes
		/// its arguments unchanged to one IRetrySender method, here OnRecordStart. With no handler
		/// set, the notification is dropped and nothing is queued.
		/// </summary>
		public virtual void OnMessage(string source, int code, string message) {
			if (eventHandler != null) {
				eventHandler.OnRecordStart(source, code, message);
			}
		}

		/// <summary>
		/// Entry details go to OnFieldValue in the same order they arrive.
		/// </summary>
		public virtual void NotifyTransfer(string entry, string name, bool isCollection, long size, string modified) {
			if (eventHandler != null) {
				eventHandler.OnFieldValue(entry, name, isCollection, size, modified);
			}
		}

		/// <summary>
		/// ForwardCount and ForwardLimit map to OnBlockStart and OnBlockEnd respectively.
		/// </summary>
		public virtual void ForwardCount(int count) {
			if (eventHandler != null) {
				eventHandler.OnBlockStart(count);
			}
		}

		/// <summary>
		/// The code goes first, then the token, as OnTag takes them.
		/// </summary>
		public virtual void WriteTokenCode(int code, string token) {
			if (eventHandler != null) {
				eventHandler.OnTag(code, token);
			}
		}

		public virtual void OnReplyText(int code, string text) {
			if (eventHandler != null) {
				eventHandler.OnAttributeValue(code, text);
			}
		}

		/// <summary>
		/// The byte array and flag array are passed by reference, not cloned, so the handler sees
		/// the same arrays the caller holds.
		/// </summary>
		public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags) {
			if (eventHandler != null) {
				eventHandler.OnBinaryData(data, first, second, third, flags);
			}
		}

		public virtual void ForwardMessage(string message) {
			if (eventHandler != null) {
				eventHandler.OnTextValue(message);
			}
		}

		public virtual void ForwardLimit(int limit) {
			if (eventHandler != null) {
				eventHandler.OnBlockEnd(limit);
			}
		}

		/// <summary>
		/// direction, offset, length and data go to OnRawData as received; this class does no
		/// slicing by offset or length.
		/// </summary>
		public virtual void ForwardChunk(int direction, long offset, int length, byte[]  data) {
			if (eventHandler != null) {
				eventHandler.OnRawData(direction, offset, length, data);
			}
		}
	}
}
