/*
 * Exposes one SftpClient engine as a flat set of get, set and action methods, and relays the
 * engine's callbacks to an optional listener. Most members forward to one of five places: the
 * engine itself, its file attributes from GetOrFetchFileAttributes, its proxy settings, the
 * host-key object reached through the SshClient2 view's GetDataStream, and the certificate from
 * GetSshClientCertificate. Methods with a try block rethrow any PgpException as CryptoException,
 * while plain getters let exceptions pass unchanged. The engine receives this object as its
 * writer, so its events arrive through the Write* methods and go to the listener when one is set.
 * After Dispose the engine reference is null, so any later call other than Dispose or SetListener
 * throws NullReferenceException.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Implements IBaseWriterC and IBaseWriter so the SftpClient built in the constructor can call
	/// back into it, and implements IDisposable because it owns that client and releases it in
	/// Dispose.
	/// </summary>
	class SecureShellClient
		:IBaseWriterC, IBaseWriter, IDisposable
	{
		/// <summary>
		/// State codes run from 0 to 6. In this class StateNone and StateOpening are read only as
		/// the numbers 0 and 2, which the constructor passes to SetLocalPort and SetAuthType.
		/// </summary>
		public const int StateNone = 0;
		public const int StateIdle = 1;
		public const int StateOpening = 2;
		public const int StateOpen = 3;
		public const int StateClosing = 4;
		public const int StateClosed = 5;
		public const int StateFaulted = 6;
		/// <summary>
		/// The one engine every forwarding method goes through. It is created in the constructor
		/// and set to null by Dispose, after which any member that dereferences it throws
		/// NullReferenceException.
		/// </summary>
		private SftpClient sftp;
		/// <summary>
		/// May be null, either from the constructor or from SetListener. Each callback method
		/// checks it at the moment of the call, so a null listener makes events be dropped and does
		/// not cause an error.
		/// </summary>
		private IClientListener listener;

		/// <summary>
		/// Chains to the listener constructor with null, so events are dropped until SetListener
		/// supplies a receiver.
		/// </summary>
		public SecureShellClient() : this(null)
		{
		}

		/// <summary>
		/// Chains to the full constructor with a null owner, which that constructor replaces with
		/// this instance.
		/// </summary>
		public SecureShellClient(IClientListener listener) : this(listener, null)
		{
		}

		/// <summary>
		/// Builds the engine and applies its default settings. The owner argument is optional: when
		/// it is null this instance stands in, so the engine always receives a non-null owner.
		/// </summary>
		public SecureShellClient(IClientListener listener, object owner)
		{
			// Stored before the engine is created, so any callback raised while the engine is
			// built or while the defaults below are applied already finds the listener.
			this.listener = listener;
			// A PgpException from any step here is swallowed. The object is still constructed, but
			// each default after the failing call stays unapplied. If the SftpClient constructor
			// itself throws, the engine field stays null.
			try
			{
				// The first argument is this instance, as the IBaseWriter target that receives the
				// engine's callbacks. The second is the owner, or this instance when none was
				// given.
				sftp = new SftpClient(this, owner == null ? this : owner);
				// Empty strings here, and for the remote file, directory, host, password and user
				// name below, give the engine a defined starting value that the matching getters
				// in this class read back.
				sftp.SetLocalFile("");
				// StateNone supplies the number 0 here; GetTimeout and SetTimeout later read and
				// write this same local-port value.
				sftp.SetLocalPort(StateNone);
				sftp.SetOverwriteEnabled(false);
				sftp.SetRemoteFile("");
				sftp.ChangeDirectory("");
				// StateOpening supplies 2. SetAuthMethod also writes through SetAuthType, and
				// SetAuthMethodName maps "PASSWORD" to 2, so the default matches that name.
				sftp.SetAuthType(StateOpening);
				// Compression and the encryption list on the next statement are comma-separated
				// lists in preference order. The encryption list is applied through the
				// SshSessionBase view of the engine, which is the same call SetAuthBanner uses.
				sftp.SetCompressionAlgorithms("none,zlib");
				((SshSessionBase)sftp).ParseEncryptionAlgorithms("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com,chacha20-poly1305@openssh.com");
				sftp.SetHost("");
				sftp.SetPassword("");
				// Port 22 is the standard SSH port. GetRekeyInterval and SetRekeyInterval read and
				// write this value.
				sftp.SetPort(22);
				sftp.SetUserName("");
				// Start offset begins at 0. GetWindowSize and SetWindowSize read and write it.
				sftp.SetStartOffset(0L);
				// A 60-second default, read and written by GetPacketSize and SetPacketSize.
				sftp.SetTimeoutSeconds(60);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Can be called more than once: the first call disposes the engine and clears the field,
		/// and later calls find null and do nothing.
		/// </summary>
		public void Dispose()
		{
			if (sftp != null)
			{
				sftp.Dispose();
				// Clearing the reference means later calls fail with NullReferenceException
				// instead of reaching a disposed engine.
				sftp = null;
			}
		}

		/// <summary>
		/// Can be called at any time, even after Dispose, because it touches only the listener
		/// field. The new value is used from the next callback on, and null silences events.
		/// </summary>
		public void SetListener(IClientListener value)
		{
			listener = value;
		}

		/// <summary>
		/// Reports the engine's IsConnected result directly; any exception passes through
		/// unchanged.
		/// </summary>
		public bool IsOpen()
		{
			return sftp.IsConnected();
		}

		/// <summary>
		/// Passes the flag to the engine's ConnectInternal, which takes the flag as its only
		/// argument.
		/// </summary>
		public void SetSessionFlag(bool value)
		{
			try
			{
				sftp.ConnectInternal(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Fetches the engine's directory list fresh on each call. Valid indices for the entry
		/// accessors below are 0 to this count minus one.
		/// </summary>
		public int GetEntryCount()
		{
			return sftp.GetDirectoryEntries().Count;
		}

		/// <summary>
		/// Each entry accessor fetches the list again, indexes it and casts the element to
		/// DavFileInfo. An index outside the list fails in the list's indexer, and an element of
		/// another type throws InvalidCastException. None of these accessors translate exceptions.
		/// </summary>
		public string GetEntryName(int index)
		{
			return ((DavFileInfo)sftp.GetDirectoryEntries()[index]).GetName();
		}

		/// <summary>
		/// Returns the entry's GetContentType value.
		/// </summary>
		public string GetEntryPath(int index)
		{
			return ((DavFileInfo)sftp.GetDirectoryEntries()[index]).GetContentType();
		}

		/// <summary>
		/// Returns the entry's GetSize value as a long.
		/// </summary>
		public long GetEntrySize(int index)
		{
			return ((DavFileInfo)sftp.GetDirectoryEntries()[index]).GetSize();
		}

		/// <summary>
		/// Returns the entry's GetEtag value.
		/// </summary>
		public string GetEntryOwner(int index)
		{
			return ((DavFileInfo)sftp.GetDirectoryEntries()[index]).GetEtag();
		}

		/// <summary>
		/// Returns the entry's IsCollection flag.
		/// </summary>
		public bool IsEntryReadable(int index)
		{
			return ((DavFileInfo)sftp.GetDirectoryEntries()[index]).IsCollection();
		}

		/// <summary>
		/// Returns the entry's IsLocked2 flag.
		/// </summary>
		public bool IsEntryWritable(int index)
		{
			return ((DavFileInfo)sftp.GetDirectoryEntries()[index]).IsLocked2();
		}

		/// <summary>
		/// Sets the engine's current file attributes to null. Every attribute accessor below
		/// reaches the attributes only through GetOrFetchFileAttributes.
		/// </summary>
		public void ClearEntries()
		{
			try
			{
				sftp.SetCurrentFileAttributes(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the size field of the current file attributes; SetPosition writes the same field
		/// through SetSize.
		/// </summary>
		public long GetPosition()
		{
			return sftp.GetOrFetchFileAttributes().GetSize();
		}

		public void SetPosition(long value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetSize(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the attributes' access-nanoseconds field; SetBufferSize writes the same field.
		/// </summary>
		public int GetBufferSize()
		{
			return sftp.GetOrFetchFileAttributes().GetAccessNanos();
		}

		public void SetBufferSize(int value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetAccessNanos(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the attributes' comment field, which SetCurrentPath writes.
		/// </summary>
		public string GetCurrentPath()
		{
			return sftp.GetOrFetchFileAttributes().GetComment();
		}

		public void SetCurrentPath(string value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetComment(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the extended-size field. There is no matching setter in this class.
		/// </summary>
		public long GetSizeHint()
		{
			return sftp.GetOrFetchFileAttributes().GetExtendedSize();
		}

		/// <summary>
		/// Returns the attributes' uid field; GetAttributeFlags beside it returns the gid field.
		/// </summary>
		public int GetPermissions()
		{
			return sftp.GetOrFetchFileAttributes().GetUid();
		}

		public int GetAttributeFlags()
		{
			return sftp.GetOrFetchFileAttributes().GetGid();
		}

		/// <summary>
		/// Returns the modify-time field. SetAccessTime below writes this same field through
		/// SetModifyTime.
		/// </summary>
		public long GetModifiedTime()
		{
			return sftp.GetOrFetchFileAttributes().GetModifyTime();
		}

		public void SetAccessTime(long value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetModifyTime(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the modify-nanoseconds field. SetEntryKind below writes this same field.
		/// </summary>
		public int GetOwnerId()
		{
			return sftp.GetOrFetchFileAttributes().GetModifyNanos();
		}

		public void SetEntryKind(int value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetModifyNanos(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the attributes' version field as a raw number. GetEntryKindName turns it into a
		/// name.
		/// </summary>
		public int GetEntryKindCode()
		{
			return sftp.GetOrFetchFileAttributes().GetVersion();
		}

		/// <summary>
		/// Maps the code from GetEntryKindCode to a name. For example, 2 gives "DIRECTORY" and 9
		/// gives "FIFO". Codes 1 to 9 are mapped; any other value, such as 0 or 10, raises the
		/// exception in the default branch, which the catch converts to CryptoException.
		/// </summary>
		public string GetEntryKindName()
		{
			try
			{
				int value = this.GetEntryKindCode();
				switch (value)
				{
					case 1:
					{
						return "REGULAR";
					}

					case 2:
					{
						return "DIRECTORY";
					}

					case 3:
					{
						return "SYM_LINK";
					}

					case 4:
					{
						return "SPECIAL";
					}

					case 5:
					{
						return "UNKNOWN";
					}

					case 6:
					{
						return "SOCKET";
					}

					case 7:
					{
						return "CHAR_DEVICE";
					}

					case 8:
					{
						return "BLOCK_DEVICE";
					}

					case 9:
					{
						return "FIFO";
					}

					default:
					{
						// Thrown inside the try block so that the catch below rethrows it as
						// CryptoException, the same type the setters report.
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the attributes' flags field; SetPermissionBits writes the same field.
		/// </summary>
		public int GetGroupId()
		{
			return sftp.GetOrFetchFileAttributes().GetFlags();
		}

		public void SetPermissionBits(int value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the attributes' group-name field, which SetLinkTarget writes.
		/// </summary>
		public string GetLinkTarget()
		{
			return sftp.GetOrFetchFileAttributes().GetGroupName();
		}

		public void SetLinkTarget(string value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetGroupName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the attributes' IsVersion2 flag; IsDirectory below returns IsVersion3.
		/// </summary>
		public bool IsSymbolic()
		{
			return sftp.GetOrFetchFileAttributes().IsVersion2();
		}

		public bool IsDirectory()
		{
			return sftp.GetOrFetchFileAttributes().IsVersion3();
		}

		/// <summary>
		/// Returns the extra-number field. There is no setter in this class.
		/// </summary>
		public int GetChunkSize()
		{
			return sftp.GetOrFetchFileAttributes().GetExtraNumber();
		}

		/// <summary>
		/// Returns the extra-label field, which SetOwnerName writes.
		/// </summary>
		public string GetOwnerName()
		{
			return sftp.GetOrFetchFileAttributes().GetExtraLabel();
		}

		public void SetOwnerName(string value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetExtraLabel(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Create time and its nanoseconds (GetHandleCount and SetHandleCount) form getter and
		/// setter pairs on the same attributes object.
		/// </summary>
		public long GetCreatedTime()
		{
			return sftp.GetOrFetchFileAttributes().GetCreateTime();
		}

		public void SetCreatedTime(long value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetCreateTime(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetHandleCount()
		{
			return sftp.GetOrFetchFileAttributes().GetCreateNanos();
		}

		public void SetHandleCount(int value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetCreateNanos(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the attributes' owner-name field, which SetGroupName writes.
		/// </summary>
		public string GetGroupName()
		{
			return sftp.GetOrFetchFileAttributes().GetOwnerName();
		}

		public void SetGroupName(string value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetOwnerName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the numeric permissions. GetMimeHint and SetMimeHint below use the octal-string
		/// form through GetPermissionsOctal and SetPermissionsOctal.
		/// </summary>
		public int GetRawFlags()
		{
			return sftp.GetOrFetchFileAttributes().GetPermissions();
		}

		public void SetRawFlags(int value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetPermissions(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetMimeHint()
		{
			return sftp.GetOrFetchFileAttributes().GetPermissionsOctal();
		}

		public void SetMimeHint(string value)
		{
			try
			{
				sftp.GetOrFetchFileAttributes().SetPermissionsOctal(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the access-time field as a long. There is no setter in this class.
		/// </summary>
		public long GetInodeNumber()
		{
			return sftp.GetOrFetchFileAttributes().GetAccessTime();
		}

		/// <summary>
		/// Returns the extension-flags field; GetLabel below returns the extra-value field.
		/// </summary>
		public int GetDeviceId()
		{
			return sftp.GetOrFetchFileAttributes().GetExtensionFlags();
		}

		public string GetLabel()
		{
			return sftp.GetOrFetchFileAttributes().GetExtraValue();
		}

		/// <summary>
		/// Returns the engine's RemoteFileExists result.
		/// </summary>
		public bool IsAgentEnabled()
		{
			return sftp.RemoteFileExists();
		}

		/// <summary>
		/// Sets the engine's proxy settings to null. UseDefaultAgent instead installs a new
		/// FirewallSettings object. Every proxy accessor below dereferences whatever
		/// GetProxySettings returns.
		/// </summary>
		public void ClearAgent()
		{
			try
			{
				sftp.SetProxySettings(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void UseDefaultAgent()
		{
			try
			{
				sftp.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the proxy settings' auto-detect flag, which SetKeepAlive writes.
		/// </summary>
		public bool IsKeepAlive()
		{
			return sftp.GetProxySettings().IsAutoDetect();
		}

		public void SetKeepAlive(bool value)
		{
			try
			{
				sftp.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw firewall-type number; GetProxyTypeName and SetProxyTypeName convert
		/// between it and names.
		/// </summary>
		public int GetProxyType()
		{
			return sftp.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// Only the codes 0, 1, 2, 3 and 10 have names. For example, 3 gives "SOCKS5" and 10 gives
		/// "SOCKS4A". Codes 4 to 9 and anything else end in CryptoException through the default
		/// branch.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int value = this.GetProxyType();
				switch (value)
				{
					case 0:
					{
						return "NONE";
					}

					case 1:
					{
						return "TUNNEL";
					}

					case 2:
					{
						return "SOCKS4";
					}

					case 3:
					{
						return "SOCKS5";
					}

					case 10:
					{
						return "SOCKS4A";
					}

					default:
					{
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the number as given, without checking it against the table in GetProxyTypeName. A
		/// value with no name there makes that getter throw later.
		/// </summary>
		public void SetProxyType(int value)
		{
			try
			{
				sftp.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The reverse of GetProxyTypeName. Null is rejected up front, because value.ToUpper() on
		/// null would throw NullReferenceException, which the catch below does not handle. For
		/// example, "socks4a" becomes "SOCKS4A" and stores 10.
		/// </summary>
		public void SetProxyTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}

				// ToUpper with no argument uses the current culture, so matching is
				// case-insensitive under the culture in effect when the call is made.
				switch (value.ToUpper())
				{
					case "NONE":
					{
						SetProxyType(0);
						break;
					}

					case "TUNNEL":
					{
						SetProxyType(1);
						break;
					}

					case "SOCKS4":
					{
						SetProxyType(2);
						break;
					}

					case "SOCKS5":
					{
						SetProxyType(3);
						break;
					}

					case "SOCKS4A":
					{
						SetProxyType(10);
						break;
					}

					default:
					{
						// An unknown name becomes CryptoException, and no proxy type is stored.
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the proxy host from the settings; SetProxyHost writes the same field.
		/// </summary>
		public string GetProxyHost()
		{
			return sftp.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string value)
		{
			try
			{
				sftp.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the proxy settings' password field, which SetProxyUser writes through
		/// SetPassword, so the two stay paired.
		/// </summary>
		public string GetProxyUser()
		{
			return sftp.GetProxySettings().GetPassword();
		}

		public void SetProxyUser(string value)
		{
			try
			{
				sftp.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the proxy port, which SetProxyPort writes. Neither method checks the range.
		/// </summary>
		public int GetProxyPort()
		{
			return sftp.GetProxySettings().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try
			{
				sftp.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the proxy settings' user field, which SetProxyPassword writes through SetUser.
		/// </summary>
		public string GetProxyPassword()
		{
			return sftp.GetProxySettings().GetUser();
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				sftp.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the engine's IsIdle result.
		/// </summary>
		public bool IsConnected()
		{
			return sftp.IsIdle();
		}

		/// <summary>
		/// Reads the engine's local-file value, which the constructor starts at an empty string and
		/// SetHostName writes.
		/// </summary>
		public string GetHostName()
		{
			return sftp.GetLocalFile();
		}

		public void SetHostName(string value)
		{
			try
			{
				sftp.SetLocalFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the engine's local-host value, which SetUserName writes.
		/// </summary>
		public string GetUserName()
		{
			return sftp.GetLocalHost();
		}

		public void SetUserName(string value)
		{
			try
			{
				sftp.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the engine's local-port value, which the constructor sets to 0 and SetTimeout
		/// writes.
		/// </summary>
		public int GetTimeout()
		{
			return sftp.GetLocalPort();
		}

		public void SetTimeout(int value)
		{
			try
			{
				sftp.SetLocalPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the engine's overwrite flag, which starts false and is written by SetCompression.
		/// </summary>
		public bool IsCompressionEnabled()
		{
			return sftp.IsOverwriteEnabled();
		}

		public void SetCompression(bool value)
		{
			try
			{
				sftp.SetOverwriteEnabled(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the engine's remote-file value, which SetAuthMethods writes. The constructor
		/// starts it at an empty string.
		/// </summary>
		public string GetAuthMethodsList()
		{
			return sftp.GetRemoteFile();
		}

		public void SetAuthMethods(string value)
		{
			try
			{
				sftp.SetRemoteFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the engine's GetRemotePath result. The paired setter passes its value to
		/// ChangeDirectory instead of a plain field write.
		/// </summary>
		public string GetKeyExchangeAlgs()
		{
			return sftp.GetRemotePath();
		}

		public void SetKeyExchangeAlgs(string value)
		{
			try
			{
				sftp.ChangeDirectory(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The cast gives the null a static type, so the call binds to the SetHostKey overload that
		/// takes CertificateManager2.
		/// </summary>
		public void ClearPrivateKey()
		{
			try
			{
				sftp.SetHostKey((CertificateManager2)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a new CertificateManager2 built with no arguments, whereas ClearPrivateKey
		/// installs null.
		/// </summary>
		public void ResetPrivateKey()
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPrivateKeyText(string value)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The array is cloned so that later changes to the caller's array cannot reach the stored
		/// key. A null argument passes through as null.
		/// </summary>
		public void SetPrivateKeyBytes(byte[] value)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// storeType is passed to CertificateManager2 unchecked. The overloads below differ only in
		/// whether the store and data arrive as strings or arrays, and each array is cloned before
		/// use.
		/// </summary>
		public void SetPrivateKeyDetails(int storeType, string store, string password, string subject)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPrivateKeyDetailsFull(int storeType, string store, string password, string subject, string extra)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(storeType, store, password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPrivateKeyBinary(int storeType, string store, string password, byte[] data)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(storeType, store, password, data != null ? (byte[])data.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPrivateKeyBinaryAlt(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPrivateKeyBinaryFull(int storeType, byte[] store, string password, string subject, string extra)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPrivateKeyBinaryPair(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				sftp.SetHostKey(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Every host-key accessor casts the engine to SshClient2 and asks GetDataStream for the
		/// object on each call, so none keep a reference between calls. This one returns that
		/// object's GetNotAfter text.
		/// </summary>
		public string GetPublicKeyText()
		{
			return ((SshClient2)sftp).GetDataStream().GetNotAfter();
		}

		public byte[] GetPublicKeyBytes()
		{
			// Returns GetPublicBytes as given by the data stream, with no clone added here.
			return ((SshClient2)sftp).GetDataStream().GetPublicBytes();
		}

		/// <summary>
		/// Clones the array before storing it as key data, so the caller may reuse its array. Null
		/// stays null.
		/// </summary>
		public void SetPublicKeyBytes(byte[] value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The offset and length go straight to StringHelper.CopyRange, and its result becomes the
		/// key data. This method does no range check of its own.
		/// </summary>
		public void SetPublicKeySegment(byte[] value, int offset, int length)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the text with StringHelper.GetBytes and stores the bytes as key data.
		/// </summary>
		public void SetPublicKeyText(string value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the data stream's GetNotBefore text.
		/// </summary>
		public string GetPublicKeyFingerprint()
		{
			return ((SshClient2)sftp).GetDataStream().GetNotBefore();
		}

		/// <summary>
		/// Returns the extended-key-usage text, which SetPublicKeyAlgorithm writes.
		/// </summary>
		public string GetPublicKeyAlgorithm()
		{
			return ((SshClient2)sftp).GetDataStream().GetExtKeyUsage();
		}

		public void SetPublicKeyAlgorithm(string value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the data stream's MD5 fingerprint text.
		/// </summary>
		public string GetHostKeyText()
		{
			return ((SshClient2)sftp).GetDataStream().GetMd5Fingerprint();
		}

		public string GetHostKeyAlgorithm()
		{
			return ((SshClient2)sftp).GetDataStream().GetCommonName();
		}

		public string GetHostKeyFingerprint()
		{
			return ((SshClient2)sftp).GetDataStream().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns whether the data stream reports a private key.
		/// </summary>
		public bool IsHostKeyTrusted()
		{
			return ((SshClient2)sftp).GetDataStream().HasPrivateKey();
		}

		public string GetHostKeyDetails()
		{
			return ((SshClient2)sftp).GetDataStream().GetPrivateKeyInfo();
		}

		public string GetHostKeySignature()
		{
			return ((SshClient2)sftp).GetDataStream().GetPrivateKeyExportXml();
		}

		public string GetHostKeyHash()
		{
			return ((SshClient2)sftp).GetDataStream().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Passes the value to SetStorePasswordIfOpen, whose name ties the write to an open store.
		/// </summary>
		public void SetHostKeyHash(string value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the data stream's version number.
		/// </summary>
		public int GetHostKeyType()
		{
			return ((SshClient2)sftp).GetDataStream().GetVersion();
		}

		public string GetHostKeyComment()
		{
			return ((SshClient2)sftp).GetDataStream().GetSerialNumber();
		}

		public string GetHostKeyVersion()
		{
			return ((SshClient2)sftp).GetDataStream().GetSignature();
		}

		public byte[] GetHostKeyBytes()
		{
			return ((SshClient2)sftp).GetDataStream().GetCertData();
		}

		/// <summary>
		/// Certificate data is kept apart from key data. The bytes, segment and text setters here
		/// mirror the SetKeyData trio above and clone or copy their input in the same way.
		/// </summary>
		public void SetHostKeyBytes(byte[] value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeySegment(byte[] value, int offset, int length)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetHostKeyText(string value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the store password, which SetCertificateText writes.
		/// </summary>
		public string GetCertificateText()
		{
			return ((SshClient2)sftp).GetDataStream().GetStorePassword();
		}

		public void SetCertificateText(string value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw store-type number that GetKeyStorageTypeName turns into a name.
		/// </summary>
		public int GetKeyStorageType()
		{
			return ((SshClient2)sftp).GetDataStream().GetStoreType();
		}

		/// <summary>
		/// Codes 0 to 22 and 99 are mapped; 99 is "AUTO", and codes 23 to 98 have no name. For
		/// example, 6 gives "PEMKEY_FILE", while 23 ends in CryptoException.
		/// </summary>
		public string GetKeyStorageTypeName()
		{
			try
			{
				int value = this.GetKeyStorageType();
				switch (value)
				{
					case 0:
					{
						return "USER";
					}

					case 1:
					{
						return "MACHINE";
					}

					case 2:
					{
						return "PFXFILE";
					}

					case 3:
					{
						return "PFXBLOB";
					}

					case 4:
					{
						return "JKSFILE";
					}

					case 5:
					{
						return "JKSBLOB";
					}

					case 6:
					{
						return "PEMKEY_FILE";
					}

					case 7:
					{
						return "PEMKEY_BLOB";
					}

					case 8:
					{
						return "PUBLIC_KEY_FILE";
					}

					case 9:
					{
						return "PUBLIC_KEY_BLOB";
					}

					case 10:
					{
						return "SSHPUBLIC_KEY_BLOB";
					}

					case 11:
					{
						return "P7BFILE";
					}

					case 12:
					{
						return "P7BBLOB";
					}

					case 13:
					{
						return "SSHPUBLIC_KEY_FILE";
					}

					case 14:
					{
						return "PPKFILE";
					}

					case 15:
					{
						return "PPKBLOB";
					}

					case 16:
					{
						return "XMLFILE";
					}

					case 17:
					{
						return "XMLBLOB";
					}

					case 18:
					{
						return "JWKFILE";
					}

					case 19:
					{
						return "JWKBLOB";
					}

					case 20:
					{
						return "SECURITY_KEY";
					}

					case 21:
					{
						return "BCFKSFILE";
					}

					case 22:
					{
						return "BCFKSBLOB";
					}

					case 99:
					{
						return "AUTO";
					}

					default:
					{
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the number as given. A code missing from the table above makes
		/// GetKeyStorageTypeName fail later.
		/// </summary>
		public void SetKeyStorageType(int value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Accepts exactly the names that GetKeyStorageTypeName returns, so the two round-trip. For
		/// example, "ppkblob" becomes 15 and "auto" becomes 99; null and unknown names become
		/// CryptoException.
		/// </summary>
		public void SetKeyStorageTypeName(string value)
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
					{
						SetKeyStorageType(0);
						break;
					}

					case "MACHINE":
					{
						SetKeyStorageType(1);
						break;
					}

					case "PFXFILE":
					{
						SetKeyStorageType(2);
						break;
					}

					case "PFXBLOB":
					{
						SetKeyStorageType(3);
						break;
					}

					case "JKSFILE":
					{
						SetKeyStorageType(4);
						break;
					}

					case "JKSBLOB":
					{
						SetKeyStorageType(5);
						break;
					}

					case "PEMKEY_FILE":
					{
						SetKeyStorageType(6);
						break;
					}

					case "PEMKEY_BLOB":
					{
						SetKeyStorageType(7);
						break;
					}

					case "PUBLIC_KEY_FILE":
					{
						SetKeyStorageType(8);
						break;
					}

					case "PUBLIC_KEY_BLOB":
					{
						SetKeyStorageType(9);
						break;
					}

					case "SSHPUBLIC_KEY_BLOB":
					{
						SetKeyStorageType(10);
						break;
					}

					case "P7BFILE":
					{
						SetKeyStorageType(11);
						break;
					}

					case "P7BBLOB":
					{
						SetKeyStorageType(12);
						break;
					}

					case "SSHPUBLIC_KEY_FILE":
					{
						SetKeyStorageType(13);
						break;
					}

					case "PPKFILE":
					{
						SetKeyStorageType(14);
						break;
					}

					case "PPKBLOB":
					{
						SetKeyStorageType(15);
						break;
					}

					case "XMLFILE":
					{
						SetKeyStorageType(16);
						break;
					}

					case "XMLBLOB":
					{
						SetKeyStorageType(17);
						break;
					}

					case "JWKFILE":
					{
						SetKeyStorageType(18);
						break;
					}

					case "JWKBLOB":
					{
						SetKeyStorageType(19);
						break;
					}

					case "SECURITY_KEY":
					{
						SetKeyStorageType(20);
						break;
					}

					case "BCFKSFILE":
					{
						SetKeyStorageType(21);
						break;
					}

					case "BCFKSBLOB":
					{
						SetKeyStorageType(22);
						break;
					}

					case "AUTO":
					{
						SetKeyStorageType(99);
						break;
					}

					default:
					{
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the subject-name text. SetKeyPassword writes through SetKeyAlias instead.
		/// </summary>
		public string GetKeyPassword()
		{
			return ((SshClient2)sftp).GetDataStream().GetSubjectNameText();
		}

		public void SetKeyPassword(string value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The four getters from here to GetKeyFormat are read-only views: subject alternative
		/// names, subject key hash, subject text and issuer hash.
		/// </summary>
		public string GetKeyFile()
		{
			return ((SshClient2)sftp).GetDataStream().GetSubjectAltNames();
		}

		public string GetKeyData()
		{
			return ((SshClient2)sftp).GetDataStream().GetSubjectKeyHash();
		}

		public string GetKeyAlgorithm()
		{
			return ((SshClient2)sftp).GetDataStream().GetSubjectText();
		}

		public string GetKeyFormat()
		{
			return ((SshClient2)sftp).GetDataStream().GetIssuerHash();
		}

		/// <summary>
		/// Returns the key-usage name, which SetKeyCurve writes.
		/// </summary>
		public string GetKeyCurve()
		{
			return ((SshClient2)sftp).GetDataStream().GetKeyUsageName();
		}

		public void SetKeyCurve(string value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the key-usage flags, which SetKeyBits writes.
		/// </summary>
		public int GetKeyBits()
		{
			return ((SshClient2)sftp).GetDataStream().GetKeyUsageFlags();
		}

		public void SetKeyBits(int value)
		{
			try
			{
				((SshClient2)sftp).GetDataStream().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyComment()
		{
			return ((SshClient2)sftp).GetDataStream().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns the engine's GetAbsoluteTimeout value. SetAuthMethod writes through SetAuthType.
		/// </summary>
		public int GetAuthMethod()
		{
			return sftp.GetAbsoluteTimeout();
		}

		/// <summary>
		/// Codes 0 to 6 are mapped. For example, 3 gives "PUBLIC_KEY"; 7 or a negative value ends
		/// in CryptoException.
		/// </summary>
		public string GetAuthMethodName()
		{
			try
			{
				int value = this.GetAuthMethod();
				switch (value)
				{
					case 0:
					{
						return "NONE";
					}

					case 1:
					{
						return "MULTI_FACTOR";
					}

					case 2:
					{
						return "PASSWORD";
					}

					case 3:
					{
						return "PUBLIC_KEY";
					}

					case 4:
					{
						return "KEYBOARD_INTERACTIVE";
					}

					case 5:
					{
						return "GSSAPIWITH_MIC";
					}

					case 6:
					{
						return "CUSTOM";
					}

					default:
					{
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthMethod(int value)
		{
			try
			{
				sftp.SetAuthType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive under the current culture. For example, "keyboard_interactive" stores
		/// 4; null and unknown names become CryptoException before anything is stored.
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
					{
						SetAuthMethod(0);
						break;
					}

					case "MULTI_FACTOR":
					{
						SetAuthMethod(1);
						break;
					}

					case "PASSWORD":
					{
						SetAuthMethod(2);
						break;
					}

					case "PUBLIC_KEY":
					{
						SetAuthMethod(3);
						break;
					}

					case "KEYBOARD_INTERACTIVE":
					{
						SetAuthMethod(4);
						break;
					}

					case "GSSAPIWITH_MIC":
					{
						SetAuthMethod(5);
						break;
					}

					case "CUSTOM":
					{
						SetAuthMethod(6);
						break;
					}

					default:
					{
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clears the client certificate through the SshSessionBase view, which also gives the null
		/// a concrete call target. The other auth-key setters call SetClientCertificate on the
		/// engine directly.
		/// </summary>
		public void ClearAuthKey()
		{
			try
			{
				((SshSessionBase)sftp).SetClientCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs an empty CertificateManager2, whereas ClearAuthKey stores null.
		/// </summary>
		public void ResetAuthKey()
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyText(string value)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Like the host-key setters: every byte array is cloned before it goes into the new
		/// CertificateManager2, and null arrays stay null.
		/// </summary>
		public void SetAuthKeyBytes(byte[] value)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyDetails(int storeType, string store, string password, string subject)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyDetailsFull(int storeType, string store, string password, string subject, string extra)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(storeType, store, password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyBinary(int storeType, string store, string password, byte[] data)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(storeType, store, password, data != null ? (byte[])data.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyBinaryAlt(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyBinaryFull(int storeType, byte[] store, string password, string subject, string extra)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyBinaryPair(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				sftp.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Every client-certificate accessor calls GetSshClientCertificate on each use. This one
		/// returns its GetNotAfter text.
		/// </summary>
		public string GetAuthPublicKeyText()
		{
			return sftp.GetSshClientCertificate().GetNotAfter();
		}

		public byte[] GetAuthPublicKeyBytes()
		{
			return sftp.GetSshClientCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Clones the input before storing it as key data, so the caller may reuse its array.
		/// </summary>
		public void SetAuthPublicKeyBytes(byte[] value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the offset and length to StringHelper.CopyRange and stores its result as key
		/// data.
		/// </summary>
		public void SetAuthPublicKeySegment(byte[] value, int offset, int length)
		{
			try
			{
				sftp.GetSshClientCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the text with StringHelper.GetBytes before storing it.
		/// </summary>
		public void SetAuthPublicKeyText(string value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAuthKeyFingerprint()
		{
			return sftp.GetSshClientCertificate().GetNotBefore();
		}

		public string GetAuthKeyAlgorithm()
		{
			return sftp.GetSshClientCertificate().GetExtKeyUsage();
		}

		public void SetAuthKeyAlgorithm(string value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAuthKeyHash()
		{
			return sftp.GetSshClientCertificate().GetMd5Fingerprint();
		}

		public string GetAuthKeyName()
		{
			return sftp.GetSshClientCertificate().GetCommonName();
		}

		public string GetAuthKeyVersion()
		{
			return sftp.GetSshClientCertificate().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns whether the client certificate reports a private key.
		/// </summary>
		public bool IsAuthKeyTrusted()
		{
			return sftp.GetSshClientCertificate().HasPrivateKey();
		}

		public string GetAuthKeyDetails()
		{
			return sftp.GetSshClientCertificate().GetPrivateKeyInfo();
		}

		public string GetAuthKeySignature()
		{
			return sftp.GetSshClientCertificate().GetPrivateKeyExportXml();
		}

		public string GetAuthKeyDigest()
		{
			return sftp.GetSshClientCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Writes through SetStorePasswordIfOpen, the same call SetHostKeyHash uses for the host
		/// key.
		/// </summary>
		public void SetAuthKeyDigest(string value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetAuthKeyType()
		{
			return sftp.GetSshClientCertificate().GetVersion();
		}

		public string GetAuthKeyComment()
		{
			return sftp.GetSshClientCertificate().GetSerialNumber();
		}

		public string GetAuthKeyLabel()
		{
			return sftp.GetSshClientCertificate().GetSignature();
		}

		public byte[] GetAuthKeyBytes()
		{
			return sftp.GetSshClientCertificate().GetCertData();
		}

		/// <summary>
		/// Writes certificate data, cloning the array; the segment and text variants below copy or
		/// convert their input first.
		/// </summary>
		public void SetAuthKeyRaw(byte[] value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeySegment(byte[] value, int offset, int length)
		{
			try
			{
				sftp.GetSshClientCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthKeyRawText(string value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the client certificate's store password, which SetAuthKeyCertificate writes.
		/// </summary>
		public string GetAuthKeyCertificate()
		{
			return sftp.GetSshClientCertificate().GetStorePassword();
		}

		public void SetAuthKeyCertificate(string value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetAuthStorageType()
		{
			return sftp.GetSshClientCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same table as GetKeyStorageTypeName: 0 to 22 plus 99 for "AUTO". Any other code
		/// ends in CryptoException.
		/// </summary>
		public string GetAuthStorageTypeName()
		{
			try
			{
				int value = this.GetAuthStorageType();
				switch (value)
				{
					case 0:
					{
						return "USER";
					}

					case 1:
					{
						return "MACHINE";
					}

					case 2:
					{
						return "PFXFILE";
					}

					case 3:
					{
						return "PFXBLOB";
					}

					case 4:
					{
						return "JKSFILE";
					}

					case 5:
					{
						return "JKSBLOB";
					}

					case 6:
					{
						return "PEMKEY_FILE";
					}

					case 7:
					{
						return "PEMKEY_BLOB";
					}

					case 8:
					{
						return "PUBLIC_KEY_FILE";
					}

					case 9:
					{
						return "PUBLIC_KEY_BLOB";
					}

					case 10:
					{
						return "SSHPUBLIC_KEY_BLOB";
					}

					case 11:
					{
						return "P7BFILE";
					}

					case 12:
					{
						return "P7BBLOB";
					}

					case 13:
					{
						return "SSHPUBLIC_KEY_FILE";
					}

					case 14:
					{
						return "PPKFILE";
					}

					case 15:
					{
						return "PPKBLOB";
					}

					case 16:
					{
						return "XMLFILE";
					}

					case 17:
					{
						return "XMLBLOB";
					}

					case 18:
					{
						return "JWKFILE";
					}

					case 19:
					{
						return "JWKBLOB";
					}

					case 20:
					{
						return "SECURITY_KEY";
					}

					case 21:
					{
						return "BCFKSFILE";
					}

					case 22:
					{
						return "BCFKSBLOB";
					}

					case 99:
					{
						return "AUTO";
					}

					default:
					{
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAuthStorageType(int value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reverse of GetAuthStorageTypeName. For example, "JWKFILE" stores 18; null and unknown
		/// names become CryptoException.
		/// </summary>
		public void SetAuthStorageTypeName(string value)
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
					{
						SetAuthStorageType(0);
						break;
					}

					case "MACHINE":
					{
						SetAuthStorageType(1);
						break;
					}

					case "PFXFILE":
					{
						SetAuthStorageType(2);
						break;
					}

					case "PFXBLOB":
					{
						SetAuthStorageType(3);
						break;
					}

					case "JKSFILE":
					{
						SetAuthStorageType(4);
						break;
					}

					case "JKSBLOB":
					{
						SetAuthStorageType(5);
						break;
					}

					case "PEMKEY_FILE":
					{
						SetAuthStorageType(6);
						break;
					}

					case "PEMKEY_BLOB":
					{
						SetAuthStorageType(7);
						break;
					}

					case "PUBLIC_KEY_FILE":
					{
						SetAuthStorageType(8);
						break;
					}

					case "PUBLIC_KEY_BLOB":
					{
						SetAuthStorageType(9);
						break;
					}

					case "SSHPUBLIC_KEY_BLOB":
					{
						SetAuthStorageType(10);
						break;
					}

					case "P7BFILE":
					{
						SetAuthStorageType(11);
						break;
					}

					case "P7BBLOB":
					{
						SetAuthStorageType(12);
						break;
					}

					case "SSHPUBLIC_KEY_FILE":
					{
						SetAuthStorageType(13);
						break;
					}

					case "PPKFILE":
					{
						SetAuthStorageType(14);
						break;
					}

					case "PPKBLOB":
					{
						SetAuthStorageType(15);
						break;
					}

					case "XMLFILE":
					{
						SetAuthStorageType(16);
						break;
					}

					case "XMLBLOB":
					{
						SetAuthStorageType(17);
						break;
					}

					case "JWKFILE":
					{
						SetAuthStorageType(18);
						break;
					}

					case "JWKBLOB":
					{
						SetAuthStorageType(19);
						break;
					}

					case "SECURITY_KEY":
					{
						SetAuthStorageType(20);
						break;
					}

					case "BCFKSFILE":
					{
						SetAuthStorageType(21);
						break;
					}

					case "BCFKSBLOB":
					{
						SetAuthStorageType(22);
						break;
					}

					case "AUTO":
					{
						SetAuthStorageType(99);
						break;
					}

					default:
					{
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the subject-name text; SetAuthKeyPassword writes through SetKeyAlias.
		/// </summary>
		public string GetAuthKeyPassword()
		{
			return sftp.GetSshClientCertificate().GetSubjectNameText();
		}

		public void SetAuthKeyPassword(string value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAuthKeyFile()
		{
			return sftp.GetSshClientCertificate().GetSubjectAltNames();
		}

		public string GetAuthKeyData()
		{
			return sftp.GetSshClientCertificate().GetSubjectKeyHash();
		}

		public string GetAuthKeyAlgorithmId()
		{
			return sftp.GetSshClientCertificate().GetSubjectText();
		}

		public string GetAuthKeyEncoding()
		{
			return sftp.GetSshClientCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Returns the key-usage name, which SetAuthKeyCurve writes.
		/// </summary>
		public string GetAuthKeyCurveName()
		{
			return sftp.GetSshClientCertificate().GetKeyUsageName();
		}

		public void SetAuthKeyCurve(string value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the key-usage flags, which SetAuthKeyBits writes.
		/// </summary>
		public int GetAuthKeyBits()
		{
			return sftp.GetSshClientCertificate().GetKeyUsageFlags();
		}

		public void SetAuthKeyBits(int value)
		{
			try
			{
				sftp.GetSshClientCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAuthKeyNote()
		{
			return sftp.GetSshClientCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns the compression list, which starts as "none,zlib" and is written by
		/// SetCompressionList.
		/// </summary>
		public string GetAuthUserName()
		{
			return ((SshSessionBase)sftp).GetCompressionAlgorithms();
		}

		public void SetCompressionList(string value)
		{
			try
			{
				sftp.SetCompressionAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the encryption-algorithm list. SetAuthBanner below replaces it by passing its
		/// argument to ParseEncryptionAlgorithms.
		/// </summary>
		public string GetAuthBanner()
		{
			return ((SshSessionBase)sftp).GetEncryptionAlgorithms();
		}

		public void SetAuthBanner(string value)
		{
			try
			{
				((SshSessionBase)sftp).ParseEncryptionAlgorithms(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the engine host, which SetAuthPrompt writes and which the constructor starts as
		/// an empty string.
		/// </summary>
		public string GetAuthPrompt()
		{
			return ((SshSessionBase)sftp).GetHost();
		}

		public void SetAuthPrompt(string value)
		{
			try
			{
				sftp.SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the engine's local path. There is no setter in this class.
		/// </summary>
		public string GetMacList()
		{
			return sftp.GetLocalPath();
		}

		/// <summary>
		/// Passes the value to the engine's SetPassword.
		/// </summary>
		public void SetServerVersion(string value)
		{
			try
			{
				sftp.SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the port from the SshSessionBase view, which is 22 unless SetRekeyInterval
		/// changed it.
		/// </summary>
		public int GetRekeyInterval()
		{
			return ((SshSessionBase)sftp).GetPort();
		}

		public void SetRekeyInterval(int value)
		{
			try
			{
				sftp.SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the engine's GetDelay value. SetClientVersion writes through SetUserName.
		/// </summary>
		public string GetClientVersion()
		{
			return sftp.GetDelay();
		}

		public void SetClientVersion(string value)
		{
			try
			{
				sftp.SetUserName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the engine's start offset, 0 by default.
		/// </summary>
		public long GetWindowSize()
		{
			return sftp.GetStartOffset();
		}

		public void SetWindowSize(long value)
		{
			try
			{
				sftp.SetStartOffset(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the engine's timeout in seconds, 60 by default.
		/// </summary>
		public int GetPacketSize()
		{
			return sftp.GetTimeoutSeconds();
		}

		public void SetPacketSize(int value)
		{
			try
			{
				sftp.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each action method from here on makes one engine call and turns a PgpException into
		/// CryptoException. This one calls RequestResume.
		/// </summary>
		public void ResetSession()
		{
			try
			{
				sftp.RequestResume();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns ApplyConfig's string result unchanged.
		/// </summary>
		public string GetHashOfText(string value)
		{
			try
			{
				return sftp.ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void LoadTrustedKeys(string value)
		{
			try
			{
				sftp.StartOpenFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// DecodeStringToBytes here and EncodeBytesToString in ComputeSignature form a pair of
		/// conversions between text and bytes.
		/// </summary>
		public byte[] GetSignatureBytes(string value)
		{
			try
			{
				return sftp.DecodeStringToBytes(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void LoadAuthKeyFile(string value)
		{
			try
			{
				sftp.StartDeleteFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ClearSessionKeys()
		{
			try
			{
				sftp.PauseBriefly();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ResetCache()
		{
			try
			{
				sftp.StartDownload();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ComputeSignature(byte[] value)
		{
			try
			{
				return sftp.EncodeBytesToString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns DecodeText applied to the data and key. DecodeWithKey below uses ReadFieldBytes
		/// with the same two arguments and returns bytes.
		/// </summary>
		public string EncodeWithKey(byte[] data, string key)
		{
			try
			{
				return sftp.DecodeText(data, key);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] DecodeWithKey(byte[] data, string key)
		{
			try
			{
				return sftp.ReadFieldBytes(data, key);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ClearTransientState()
		{
			try
			{
				sftp.Interrupt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ResetTransientState()
		{
			try
			{
				sftp.StartListDirectory();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void LoadConfig(string value)
		{
			try
			{
				sftp.StartCreateDirectory(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the name and value together to EnqueueTransferRequest.
		/// </summary>
		public void SetNamedValue(string name, string value)
		{
			try
			{
				sftp.EnqueueTransferRequest(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ExecuteCommand(string value)
		{
			try
			{
				sftp.StartRemoveDirectory(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void RemoveFile(string value)
		{
			try
			{
				sftp.StartRenameFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ClearBuffers()
		{
			try
			{
				sftp.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void FlushBuffers()
		{
			try
			{
				sftp.ClearPendingRequests();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The explicit cast throws InvalidCastException for a stream that is not a ByteStream2.
		/// That exception is not caught, so it reaches the caller as is. A null stream passes the
		/// cast as null.
		/// </summary>
		public void ReadFromStream(Stream stream)
		{
			try
			{
				sftp.SetDownloadStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns AppendField's result for the data and the two strings.
		/// </summary>
		public byte[] EncodeBlock(byte[] data, string first, string second)
		{
			try
			{
				return sftp.AppendField(data, first, second);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same cast rule as ReadFromStream, applied to the upload stream.
		/// </summary>
		public void WriteToStream(Stream stream)
		{
			try
			{
				sftp.SetUploadStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the engine's Disconnect2.
		/// </summary>
		public void Rtorlelix()
		{
			try
			{
				sftp.Disconnect2();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the host and port straight to ConnectTo.
		/// </summary>
		public void SetFileMode(string host, int port)
		{
			try
			{
				sftp.ConnectTo(host, port);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the engine's StartSetFileProperties.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				sftp.StartSetFileProperties();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the engine's StartUpload.
		/// </summary>
		public void Abort()
		{
			try
			{
				sftp.StartUpload();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The callback methods below are virtual, so a subclass can intercept events. Each
		/// forwards its arguments unchanged to one listener method when a listener is set, and
		/// drops the event otherwise.
		/// </summary>
		public virtual void WriteBaseCodeC(int code, string text)
		{
			if (listener != null)
			{
				listener.CloseCode(code, text);
			}
		}

		public virtual void WriteBaseEntryC(string name, int code, string text)
		{
			if (listener != null)
			{
				listener.CloseNamedEvent(name, code, text);
			}
		}

		public virtual void WriteBaseHeaderC(string name, string path, bool flag, long size, string text, bool done)
		{
			if (listener != null)
			{
				listener.CloseDetails(name, path, flag, size, text, done);
			}
		}

		public virtual void WriteBaseValueC(int code, string text)
		{
			if (listener != null)
			{
				listener.CloseStatus(code, text);
			}
		}

		public virtual void WriteBasePairC(int code, string first, string second)
		{
			if (listener != null)
			{
				listener.CloseTriple(code, first, second);
			}
		}

		public virtual void WriteBaseDetailC(int code, string first, string second, string third)
		{
			if (listener != null)
			{
				listener.CloseQuad(code, first, second, third);
			}
		}

		public virtual void WriteBaseLabel(int code, string first, string second)
		{
			if (listener != null)
			{
				listener.ReleaseHandles(code, first, second);
			}
		}

		/// <summary>
		/// The array reference itself goes to the listener, so changes the listener makes to its
		/// elements are visible to the caller.
		/// </summary>
		public virtual void WriteBaseList(string[] values)
		{
			if (listener != null)
			{
				listener.ReleaseNames(values);
			}
		}

		/// <summary>
		/// Forwards the name, instruction, prompt, prompt list and echo flag in one call.
		/// </summary>
		public virtual void WriteBaseEntry(string name, string instruction, string prompt, string[] prompts, bool echo)
		{
			if (listener != null)
			{
				listener.CloseNameList(name, instruction, prompt, prompts, echo);
			}
		}

		/// <summary>
		/// accept is passed by reference as an array, so a listener that writes accept[0] hands its
		/// answer back to the caller. With no listener, the array keeps the value the caller put in
		/// it.
		/// </summary>
		public virtual void WriteBaseSegment(byte[] data, string first, string second, string third, string fourth, string fifth, bool[] accept)
		{
			if (listener != null)
			{
				listener.CloseBlob(data, first, second, third, fourth, fifth, accept);
			}
		}

		public virtual void WriteBaseName(string name)
		{
			if (listener != null)
			{
				listener.FlushName(name);
			}
		}

		public virtual void WriteBaseLabelC(int code, string first, string second)
		{
			if (listener != null)
			{
				listener.FlushRecord(code, first, second);
			}
		}

		/// <summary>
		/// cancel works like accept above: a listener can set an element to pass a request back
		/// through the shared array. Size and percent are forwarded unchanged.
		/// </summary>
		public virtual void WriteBaseSegmentC(int code, string first, string second, long size, int percent, byte[] data, bool[] cancel)
		{
			if (listener != null)
			{
				listener.CloseWithPayload(code, first, second, size, percent, data, cancel);
			}
		}
	}
}
