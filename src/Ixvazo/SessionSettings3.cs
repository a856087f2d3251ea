/*
 * Wraps one GoogleDriveClient that the constructor creates and registers this object as its
 * IBatchWriter. The client's events therefore come back through the virtual callback methods at
 * the end of the class, which pass them on to an optional IHeaderSender listener. Most settings
 * are reached by fetching a sub-object from the client on each call and reading or setting one
 * field on it. These sub-objects include the proxy and firewall settings, the client, server and
 * remote certificate objects, and the indexed lists of changes, children, resources, permissions,
 * headers, query clauses and shared drives. Integer-coded settings have string twins that map
 * upper-cased names to codes and back through switch tables. Dispose releases the client and
 * clears the field, after which any member that dereferences it throws NullReferenceException.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Facade over one GoogleDriveClient: every property and operation forwards to it, and
	/// PgpException from a setter or operation is rethrown wrapped in CryptoException. Getters and
	/// list edits are not wrapped, so their exceptions reach the caller unchanged.
	/// </summary>
	internal class SessionSettings3:IBatchWriter, IDataWriter, IBaseWriter2, IDisposable
	{
		/// <summary>
		/// Cipher codes 0 through 12, matching the table in GetCipherName and SetCipherName: Aes is
		/// 0 and XSalsa20 is 12. The constructor passes 0 to SetEncryptionAlgorithm, which is the
		/// Aes value here. The name table spells code 11 as "CHA_CHA" rather than after this
		/// constant, so the constant names and the string names are not interchangeable.
		/// </summary>
		public const int Aes = 0;

		public const int Blowfish = 1;

		public const int Cast = 2;

		public const int Des = 3;

		public const int Idea = 4;

		public const int Rc2 = 5;

		public const int Rc4 = 6;

		public const int Tea = 7;

		public const int TripleDes = 8;

		public const int Twofish = 9;

		public const int Rijndael = 10;

		public const int ChaCha20 = 11;

		public const int XSalsa20 = 12;

		/// <summary>
		/// Drive scope codes 0 through 3, in the same order as the names in GetDriveScopeName:
		/// USER, DOMAIN, SHARED_DRIVE and ALL_DRIVES.
		/// </summary>
		public const int ScopeUser = 0;

		public const int ScopeDomain = 1;

		public const int ScopeSharedDrive = 2;

		public const int ScopeAllDrives = 3;

		/// <summary>
		/// The single client that every forwarding member dereferences without a null check. It is
		/// assigned in the three-argument constructor and set to null by Dispose. Any member called
		/// after Dispose, or after a constructor in which the GoogleDriveClient constructor itself
		/// failed, throws NullReferenceException rather than CryptoException.
		/// </summary>
		private GoogleDriveClient connection;

		/// <summary>
		/// Receiver for the events the client raises through this object. It may be null, and each
		/// callback method tests it before forwarding, so a null listener makes events vanish
		/// silently. It can be swapped at any time through SetListener.
		/// </summary>
		private IHeaderSender listener;

		/// <summary>
		/// Chains to the listener overload with a null listener, so events are dropped until
		/// SetListener supplies one.
		/// </summary>
		public SessionSettings3() : this((IHeaderSender) null)
		{
		}

		/// <summary>
		/// Chains with a null owner, which the main constructor replaces with this object when it
		/// builds the client.
		/// </summary>
		public SessionSettings3(IHeaderSender listener) : this(listener, (object) null)
		{
		}

		/// <summary>
		/// Builds the client and applies its starting defaults in a fixed order inside one try
		/// block. If one step throws PgpException, the remaining defaults are skipped and the
		/// exception is swallowed, so construction still returns normally.
		/// </summary>
		public SessionSettings3(IHeaderSender listener, object owner)
		{
			// The listener is stored before the client is built, so any callback the client raises
			// while it is being set up already finds it.
			this.listener = listener;
			try
			{
				// Passing this as the IBatchWriter routes the client's events into the callback
				// methods below. When owner is null, this object is passed as owner as well.
				this.connection = new GoogleDriveClient((IBatchWriter) this, ((owner == null) ? ((object) this) : owner));
				// The constructor starts with an empty authorization header, using the same client
				// method that SetAuthorization calls.
				this.connection.SetAuthorizationHeader("");
				// Code 0 selects the cipher the Aes constant names, so GetCipherName reports "AES"
				// on a fresh instance unless the client alters the value.
				this.connection.SetEncryptionAlgorithm(0);
				((TransferBase) this.connection).ApplyConfig("");
				// Overwrite starts false. GetOverwrite reads it back through the TransferBase
				// cast.
				this.connection.SetOverwrite(false);
				// The starting timeout is 60, the value GetTimeout returns until SetTimeout
				// changes it.
				this.connection.SetTimeoutSeconds(60);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Calling Dispose twice is harmless: the second call finds the field null and does
		/// nothing. The field is cleared only after the client's Dispose returns, so if that call
		/// throws, the field still holds the client.
		/// </summary>
		public void Dispose()
		{
			if (this.connection != null)
			{
				this.connection.Dispose();
				this.connection = null;
			}
		}

		/// <summary>
		/// There is no locking, so a callback running on another thread may see either the old
		/// listener or the new one.
		/// </summary>
		public void SetListener(IHeaderSender listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Each About getter calls IsWindowsPlatform() anew and reads one field from the object it
		/// returns. Nothing is cached here, so the values are whatever that object holds at the
		/// moment of the read.
		/// </summary>
		public bool GetAboutCanCreateDrives()
		{
			return this.connection.IsWindowsPlatform().CanCreateDrives();
		}

		public long GetAboutMaxUploadSize()
		{
			return this.connection.IsWindowsPlatform().GetMaxUploadSize();
		}

		public string GetAboutUserEmail()
		{
			return this.connection.IsWindowsPlatform().GetUserEmail();
		}

		public string GetAboutUserName()
		{
			return this.connection.IsWindowsPlatform().GetUserName();
		}

		public string GetAboutPermissionId()
		{
			return this.connection.IsWindowsPlatform().GetPermissionId();
		}

		public long GetAboutStorageLimit()
		{
			return this.connection.IsWindowsPlatform().GetStorageLimit();
		}

		public long GetAboutStorageUsage()
		{
			return this.connection.IsWindowsPlatform().GetStorageUsage();
		}

		public long GetAboutStorageUsageInTrash()
		{
			return this.connection.IsWindowsPlatform().GetStorageUsageInTrash();
		}

		/// <summary>
		/// The getter reads GetAuthorization, while the setter writes through
		/// SetAuthorizationHeader, the same client method the constructor calls with an empty
		/// string.
		/// </summary>
		public string GetAuthorization()
		{
			return this.connection.GetAuthorization();
		}

		/// <summary>
		/// Only PgpException is converted to CryptoException. Any other exception type from the
		/// client reaches the caller as is.
		/// </summary>
		public void SetAuthorization(string value)
		{
			try
			{
				this.connection.SetAuthorizationHeader(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The marker is read through the client's GetState and written by SetChangeMarker through
		/// the client's SetEncoding, so the two directions use differently named client members.
		/// </summary>
		public string GetChangeMarker()
		{
			return this.connection.GetState();
		}

		/// <summary>
		/// This calls SetEncoding on the client directly. SetEncryptionPassword instead calls
		/// SetEncoding through a TransferBase cast, and the cast decides which method the compiler
		/// binds.
		/// </summary>
		public void SetChangeMarker(string value)
		{
			try
			{
				this.connection.SetEncoding(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// CleanSession() supplies the change list. The count is taken fresh on each call. Valid
		/// indexes for the indexed change getters run from 0 to count minus 1; for example, a count
		/// of 3 allows 0, 1 and 2.
		/// </summary>
		public int GetChangeCount()
		{
			return this.connection.CleanSession().Count;
		}

		/// <summary>
		/// Each indexed change getter calls CleanSession() again and casts the element at index to
		/// ChangeResource. An out-of-range index fails inside the list, and an element of another
		/// type fails with InvalidCastException.
		/// </summary>
		public bool GetChangeRemoved(int index)
		{
			return ((ChangeResource) this.connection.CleanSession()[index]).IsRemoved();
		}

		public string GetChangeDriveId(int index)
		{
			return ((ChangeResource) this.connection.CleanSession()[index]).GetDriveId();
		}

		public string GetChangeFileId(int index)
		{
			return ((ChangeResource) this.connection.CleanSession()[index]).GetFileId();
		}

		public string GetChangeTime(int index)
		{
			return ((ChangeResource) this.connection.CleanSession()[index]).GetTime();
		}

		/// <summary>
		/// The change type comes back as a raw int. This class has no name table for it.
		/// </summary>
		public int GetChangeType(int index)
		{
			return ((ChangeResource) this.connection.CleanSession()[index]).GetChangeType();
		}

		/// <summary>
		/// The token is read with GetSyncLock and written with SetSearchPageToken, so the names on
		/// the client side do not match.
		/// </summary>
		public string GetSearchPageToken()
		{
			return this.connection.GetSyncLock();
		}

		public void SetSearchPageToken(string value)
		{
			try
			{
				this.connection.SetSearchPageToken(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// IsPlatformSecurityEnabled() supplies the child list. Unlike the resource and permission
		/// lists, the child list has no add, remove or clear member here, so this class can only
		/// read and edit children that are already in it.
		/// </summary>
		public int GetChildCount()
		{
			return this.connection.IsPlatformSecurityEnabled().Count;
		}

		/// <summary>
		/// Each child accessor fetches the list again and casts the element at index to
		/// FileResource. It has the same field set as the Resource accessors further down, which go
		/// through GetResources() instead.
		/// </summary>
		public bool GetChildCopyRequiresWriterPermission(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).IsCopyRequiresWriterPermission();
		}

		/// <summary>
		/// The setter calls SetCopyRequiresWriterPermission on the element taken from the list.
		/// Nothing is written back into the list itself.
		/// </summary>
		public void SetChildCopyRequiresWriterPermission(int index, bool value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetCopyRequiresWriterPermission(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetChildCreatedTime(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetCreatedTime();
		}

		public void SetChildCreatedTime(int index, string value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetCreatedTime(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetChildDescription(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetDescription();
		}

		public void SetChildDescription(int index, string value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetDescription(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// There is no matching setter for the download link, id, owner, parent ids, sharing user,
		/// size, type, viewed flag or web view link. For children these fields are read-only from
		/// this class.
		/// </summary>
		public string GetChildDownloadLink(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetDownloadLink();
		}

		public string GetChildFolderColor(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetFolderColor();
		}

		public void SetChildFolderColor(int index, string value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetFolderColor(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetChildId(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetId();
		}

		public string GetChildMimeType(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetMimeType();
		}

		public void SetChildMimeType(int index, string value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetMimeType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetChildModifiedTime(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetModifiedTime();
		}

		public void SetChildModifiedTime(int index, string value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetModifiedTime(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetChildName(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetName();
		}

		public void SetChildName(int index, string value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetChildOwnerEmail(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetOwnerEmail();
		}

		public string GetChildOwnerName(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetOwnerName();
		}

		/// <summary>
		/// Parent ids come back as one string, exactly as GetParentIds returns it. No splitting is
		/// done here.
		/// </summary>
		public string GetChildParentIds(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetParentIds();
		}

		/// <summary>
		/// Properties are read and written as a single string through GetProperties and
		/// SetProperties on the FileResource.
		/// </summary>
		public string GetChildProperties(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetProperties();
		}

		public void SetChildProperties(int index, string value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetProperties(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetChildSharingUser(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetSharingUser();
		}

		/// <summary>
		/// Size is returned as a long, so values above int range pass through unchanged.
		/// </summary>
		public long GetChildSize(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetSize();
		}

		public bool GetChildStarred(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).IsStarred();
		}

		public void SetChildStarred(int index, bool value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetStarred(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool GetChildTrashed(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).IsTrashed();
		}

		public void SetChildTrashed(int index, bool value)
		{
			try
			{
				((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).SetTrashed(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The type is the raw int from GetResourceType. This class has no name table for it.
		/// </summary>
		public int GetChildType(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetResourceType();
		}

		public bool GetChildViewedByMe(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).IsViewedByMe();
		}

		public string GetChildWebViewLink(int index)
		{
			return ((FileResource) this.connection.IsPlatformSecurityEnabled()[index]).GetWebViewLink();
		}

		/// <summary>
		/// Despite the getter name, this casts the client to SecureTcpClient and returns what
		/// StartTimeoutClock returns.
		/// </summary>
		public int GetConnectionState()
		{
			return ((SecureTcpClient) this.connection).StartTimeoutClock();
		}

		/// <summary>
		/// The read goes through a TransferBase cast, while SetEncryptionAlgorithm calls the
		/// client's own SetEncryptionAlgorithm.
		/// </summary>
		public int GetEncryptionAlgorithm()
		{
			return ((TransferBase) this.connection).GetEncryptionAlgorithm();
		}

		/// <summary>
		/// Turns the stored cipher code into its name. For example, a stored 8 gives "TRIPLE_DES"
		/// and 11 gives "CHA_CHA". A value outside 0 to 12 falls past the switch to the throw.
		/// </summary>
		public string GetCipherName()
		{
			try
			{
				int value;
				// The code is kept in value so that the error message can quote it.
				switch (value = this.GetEncryptionAlgorithm())
				{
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
				}
				// For a stored 13 the message reads "The Enum value '13' is invalid." The catch
				// below then wraps it, so callers see CryptoException.
				throw new PgpException("The Enum value '" + value + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The int goes to the client unchecked. Any range check belongs to the client's
		/// SetEncryptionAlgorithm. Only GetCipherName rejects codes outside 0 to 12, and it does so
		/// when reading.
		/// </summary>
		public void SetEncryptionAlgorithm(int value)
		{
			try
			{
				this.connection.SetEncryptionAlgorithm(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Accepts a cipher name in any letter case and stores the matching code through
		/// SetEncryptionAlgorithm.
		/// </summary>
		public void SetCipherName(string value)
		{
			try
			{
				// Null is tested before ToUpper, which would otherwise throw
				// NullReferenceException outside the PgpException path. Testing first makes null
				// surface as CryptoException instead.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				// The switch matches the upper-cased copy, so "Rc4" becomes "RC4" and stores 6.
				// The error message below quotes the caller's original spelling, not the
				// upper-cased one.
				switch (upperValue = value.ToUpper())
				{
					case "AES":
						this.SetEncryptionAlgorithm(0);
						break;
					case "BLOWFISH":
						this.SetEncryptionAlgorithm(1);
						break;
					case "CAST":
						this.SetEncryptionAlgorithm(2);
						break;
					case "DES":
						this.SetEncryptionAlgorithm(3);
						break;
					case "IDEA":
						this.SetEncryptionAlgorithm(4);
						break;
					case "RC2":
						this.SetEncryptionAlgorithm(5);
						break;
					case "RC4":
						this.SetEncryptionAlgorithm(6);
						break;
					case "TEA":
						this.SetEncryptionAlgorithm(7);
						break;
					case "TRIPLE_DES":
						this.SetEncryptionAlgorithm(8);
						break;
					case "TWOFISH":
						this.SetEncryptionAlgorithm(9);
						break;
					case "RIJNDAEL":
						this.SetEncryptionAlgorithm(10);
						break;
					case "CHA_CHA":
						this.SetEncryptionAlgorithm(11);
						break;
					case "XSALSA_20":
						this.SetEncryptionAlgorithm(12);
						break;
					default:
						// An unknown name such as "AES256" matches no case and ends here. Nothing
						// has been stored at that point.
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The password is read with GetEncryptionPassword and written through the TransferBase
		/// cast's SetEncoding.
		/// </summary>
		public string GetEncryptionPassword()
		{
			return ((TransferBase) this.connection).GetEncryptionPassword();
		}

		public void SetEncryptionPassword(string value)
		{
			try
			{
				((TransferBase) this.connection).SetEncoding(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The FirewallSettings cast on null is needed because SetProxySettings also has a
		/// ProxySettings overload. A bare null would be ambiguous between the two and would not
		/// compile.
		/// </summary>
		public void ClearFirewall()
		{
			try
			{
				this.connection.SetProxySettings((FirewallSettings) null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// ResetFirewall passes a newly constructed FirewallSettings instead of null. ClearFirewall
		/// and ResetFirewall therefore leave the client in different states.
		/// </summary>
		public void ResetFirewall()
		{
			try
			{
				this.connection.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Firewall accessors work on the object from GetProxySettings(). The Proxy accessors
		/// further down use GetProxySettings2(), so each group edits its own object.
		/// </summary>
		public bool GetFirewallAutoDetect()
		{
			return this.connection.GetProxySettings().IsAutoDetect();
		}

		/// <summary>
		/// The change is made in place on the object the client returns, so it lasts only as long
		/// as that object stays attached to the client. A later ClearFirewall or ResetFirewall
		/// replaces it.
		/// </summary>
		public void SetFirewallAutoDetect(bool value)
		{
			try
			{
				this.connection.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetFirewallType()
		{
			return this.connection.GetProxySettings().GetFirewallType();
		}

		/// <summary>
		/// Maps the firewall type code to a name. The codes are not contiguous: 0 to 3 map to NONE,
		/// TUNNEL, SOCKS4 and SOCKS5, 10 maps to SOCKS4A, and 4 to 9 fall through to the error. For
		/// example, 10 gives "SOCKS4A", while 4 ends as CryptoException.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int value;
				switch (value = this.GetFirewallType())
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
				}
				throw new PgpException("The Enum value '" + value + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The int is passed to SetFirewallType unchecked, so codes 4 to 9 can be stored even
		/// though GetProxyTypeName rejects them when reading.
		/// </summary>
		public void SetFirewallType(int value)
		{
			try
			{
				this.connection.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matches the name case-insensitively through ToUpper; "socks4a" stores 10. A null value
		/// or an unknown name throws PgpException, which becomes CryptoException.
		/// </summary>
		public void SetProxyTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				switch (upperValue = value.ToUpper())
				{
					case "NONE":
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
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Host, password, port and user for the firewall all read from and write to the object
		/// returned by GetProxySettings() at the time of the call.
		/// </summary>
		public string GetFirewallHost()
		{
			return this.connection.GetProxySettings().GetHost();
		}

		public void SetFirewallHost(string value)
		{
			try
			{
				this.connection.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetFirewallPassword()
		{
			return this.connection.GetProxySettings().GetPassword();
		}

		public void SetFirewallPassword(string value)
		{
			try
			{
				this.connection.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetFirewallPort()
		{
			return this.connection.GetProxySettings().GetPort();
		}

		public void SetFirewallPort(int value)
		{
			try
			{
				this.connection.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetFirewallUser()
		{
			return this.connection.GetProxySettings().GetUser();
		}

		public void SetFirewallUser(string value)
		{
			try
			{
				this.connection.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Idle state is read through a HttpRequestClient cast on the client.
		/// </summary>
		public bool IsIdle()
		{
			return ((HttpRequestClient) this.connection).IsIdle();
		}

		/// <summary>
		/// The scope comes from the client's IsReady and is written by SetDriveScope through
		/// SetListResourcesScope. The codes follow the Scope constants, 0 to 3.
		/// </summary>
		public int GetDriveScope()
		{
			return this.connection.IsReady();
		}

		/// <summary>
		/// For example, a stored 2 gives "SHARED_DRIVE". Any value outside 0 to 3 ends as
		/// CryptoException, with the code quoted in the message.
		/// </summary>
		public string GetDriveScopeName()
		{
			try
			{
				int value;
				switch (value = this.GetDriveScope())
				{
					case 0:
						return "USER";
					case 1:
						return "DOMAIN";
					case 2:
						return "SHARED_DRIVE";
					case 3:
						return "ALL_DRIVES";
				}
				throw new PgpException("The Enum value '" + value + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetDriveScope(int value)
		{
			try
			{
				this.connection.SetListResourcesScope(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matches the name case-insensitively: "all_drives" stores 3. A null value or an unknown
		/// name throws PgpException and is wrapped.
		/// </summary>
		public void SetDriveScopeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				switch (upperValue = value.ToUpper())
				{
					case "USER":
						this.SetDriveScope(0);
						break;
					case "DOMAIN":
						this.SetDriveScope(1);
						break;
					case "SHARED_DRIVE":
						this.SetDriveScope(2);
						break;
					case "ALL_DRIVES":
						this.SetDriveScope(3);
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
		/// The local file is read with GetLocalFile and written through the TransferBase cast's
		/// ApplyConfig, the same call the constructor makes with an empty string.
		/// </summary>
		public string GetLocalFile()
		{
			return ((TransferBase) this.connection).GetLocalFile();
		}

		/// <summary>
		/// Config reaches ApplyConfig through a SecurityProvider cast instead. Keep each cast as
		/// written, because the cast selects which method the compiler binds.
		/// </summary>
		public void SetLocalFile(string value)
		{
			try
			{
				((TransferBase) this.connection).ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetLocalHost()
		{
			return this.connection.GetLocalHost();
		}

		public void SetLocalHost(string value)
		{
			try
			{
				this.connection.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The files page token is read with GetActiveThread and written with SetFilesPageToken.
		/// </summary>
		public string GetFilesPageToken()
		{
			return this.connection.GetActiveThread();
		}

		public void SetFilesPageToken(string value)
		{
			try
			{
				this.connection.SetFilesPageToken(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetOtherHeaders()
		{
			return this.connection.GetOtherHeaders();
		}

		public void SetOtherHeaders(string value)
		{
			try
			{
				this.connection.SetOtherHeaders(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The read goes through a TransferBase cast, while the write calls the client's
		/// SetOverwrite directly. The constructor sets the starting value to false.
		/// </summary>
		public bool GetOverwrite()
		{
			return ((TransferBase) this.connection).GetOverwrite();
		}

		public void SetOverwrite(bool value)
		{
			try
			{
				this.connection.SetOverwrite(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetRequestHeaders() supplies a list of TextAccumulator entries. A header's field name is
		/// the entry's prefix and its value is the entry's content.
		/// </summary>
		public int GetParsedHeaderCount()
		{
			return this.connection.GetRequestHeaders().Count;
		}

		public string GetParsedHeaderField(int index)
		{
			return ((TextAccumulator) this.connection.GetRequestHeaders()[index]).GetPrefix();
		}

		/// <summary>
		/// The prefix is changed on the entry taken from the list. The list itself is not touched.
		/// </summary>
		public void SetParsedHeaderField(int index, string value)
		{
			try
			{
				((TextAccumulator) this.connection.GetRequestHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetParsedHeaderValue(int index)
		{
			return ((TextAccumulator) this.connection.GetRequestHeaders()[index]).GetContent();
		}

		public void SetParsedHeaderValue(int index, string value)
		{
			try
			{
				((TextAccumulator) this.connection.GetRequestHeaders()[index]).SetContent(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The permissions page token is read with OpenRecordFile and written with
		/// SetPermissionsPageToken.
		/// </summary>
		public string GetPermissionsPageToken()
		{
			return this.connection.OpenRecordFile();
		}

		public void SetPermissionsPageToken(string value)
		{
			try
			{
				this.connection.SetPermissionsPageToken(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// RemovePermission, ClearPermissions and AddPermission edit the list from GetPermissions()
		/// directly, with no call back to the client. Removing an entry shifts the later indexes
		/// down by one.
		/// </summary>
		public void RemovePermission(int index)
		{
			this.connection.GetPermissions().RemoveAt(index);
		}

		public void ClearPermissions()
		{
			this.connection.GetPermissions().Clear();
		}

		/// <summary>
		/// Appends a PermissionResource built with its default constructor. Fill it through the
		/// indexed setters using the last index. For example, with 2 entries, AddPermission makes
		/// the count 3 and the new entry index 2.
		/// </summary>
		public void AddPermission()
		{
			this.connection.GetPermissions().Add((object) new PermissionResource());
		}

		public int GetPermissionCount()
		{
			return this.connection.GetPermissions().Count;
		}

		/// <summary>
		/// Each permission accessor fetches the list again and casts the element at index to
		/// PermissionResource.
		/// </summary>
		public bool GetPermissionAllowFileDiscovery(int index)
		{
			return ((PermissionResource) this.connection.GetPermissions()[index]).IsAllowFileDiscovery();
		}

		public void SetPermissionAllowFileDiscovery(int index, bool value)
		{
			try
			{
				((PermissionResource) this.connection.GetPermissions()[index]).SetAllowFileDiscovery(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPermissionDomain(int index)
		{
			return ((PermissionResource) this.connection.GetPermissions()[index]).GetDomain();
		}

		public void SetPermissionDomain(int index, string value)
		{
			try
			{
				((PermissionResource) this.connection.GetPermissions()[index]).SetDomain(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPermissionEmail(int index)
		{
			return ((PermissionResource) this.connection.GetPermissions()[index]).GetEmail();
		}

		public void SetPermissionEmail(int index, string value)
		{
			try
			{
				((PermissionResource) this.connection.GetPermissions()[index]).SetEmail(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetPermissionId(int index)
		{
			return ((PermissionResource) this.connection.GetPermissions()[index]).GetId();
		}

		public void SetPermissionId(int index, string value)
		{
			try
			{
				((PermissionResource) this.connection.GetPermissions()[index]).SetId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Role, grantee type and kind are raw ints. This class offers no name tables for them.
		/// </summary>
		public int GetPermissionRole(int index)
		{
			return ((PermissionResource) this.connection.GetPermissions()[index]).GetRole();
		}

		public void SetPermissionRole(int index, int value)
		{
			try
			{
				((PermissionResource) this.connection.GetPermissions()[index]).SetRole(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPermissionGranteeType(int index)
		{
			return ((PermissionResource) this.connection.GetPermissions()[index]).GetGranteeType();
		}

		public void SetPermissionGranteeType(int index, int value)
		{
			try
			{
				((PermissionResource) this.connection.GetPermissions()[index]).SetGranteeType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPermissionKind(int index)
		{
			return ((PermissionResource) this.connection.GetPermissions()[index]).GetKind();
		}

		public void SetPermissionKind(int index, int value)
		{
			try
			{
				((PermissionResource) this.connection.GetPermissions()[index]).SetKind(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clears the proxy by passing null typed as ProxySettings, which picks that overload of
		/// SetProxySettings over the FirewallSettings one.
		/// </summary>
		public void ClearProxy()
		{
			try
			{
				this.connection.SetProxySettings((ProxySettings) null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// ResetProxy passes a default ProxySettings instead of null, so the Proxy accessors then
		/// have an object to work on.
		/// </summary>
		public void ResetProxy()
		{
			try
			{
				this.connection.SetProxySettings(new ProxySettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds a new ProxySettings from host and port alone instead of editing the current one.
		/// Values set earlier through SetProxyUser, SetProxyPassword or the auth setters are not
		/// carried into it.
		/// </summary>
		public void SetProxyHostAndPort(string host, int port)
		{
			try
			{
				this.connection.SetProxySettings(new ProxySettings(host, port));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as SetProxyHostAndPort, but the new ProxySettings also carries user and password.
		/// </summary>
		public void SetProxyWithCredentials(string host, int port, string user, string password)
		{
			try
			{
				this.connection.SetProxySettings(new ProxySettings(host, port, user, password));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The scheme index comes from the object returned by GetProxySettings2().
		/// </summary>
		public int GetProxyAuthScheme()
		{
			return this.connection.GetProxySettings2().GetSchemeIndex();
		}

		/// <summary>
		/// Maps the scheme index to a name. Code 3 is "NONE" and 0 is "BASIC", so a 0 does not mean
		/// no authentication. Codes above 5 or below 0 end as CryptoException.
		/// </summary>
		public string GetAuthMethodName()
		{
			try
			{
				int value;
				switch (value = this.GetProxyAuthScheme())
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
				}
				throw new PgpException("The Enum value '" + value + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetProxyAuthScheme(int value)
		{
			try
			{
				this.connection.GetProxySettings2().SetSchemeIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matches the name case-insensitively: "ntlm" stores 4 and "none" stores 3. A null value
		/// or an unknown name is wrapped as CryptoException.
		/// </summary>
		public void SetAuthMethodName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				switch (upperValue = value.ToUpper())
				{
					case "BASIC":
						this.SetProxyAuthScheme(0);
						break;
					case "DIGEST":
						this.SetProxyAuthScheme(1);
						break;
					case "PROPRIETARY":
						this.SetProxyAuthScheme(2);
						break;
					case "NONE":
						this.SetProxyAuthScheme(3);
						break;
					case "NTLM":
						this.SetProxyAuthScheme(4);
						break;
					case "NEGOTIATE":
						this.SetProxyAuthScheme(5);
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

		public bool GetProxyAutoDetect()
		{
			return this.connection.GetProxySettings2().IsAutoDetect();
		}

		public void SetProxyAutoDetect(bool value)
		{
			try
			{
				this.connection.GetProxySettings2().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetProxyPassword()
		{
			return this.connection.GetProxySettings2().GetPassword();
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				this.connection.GetProxySettings2().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetProxyPort()
		{
			return this.connection.GetProxySettings2().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try
			{
				this.connection.GetProxySettings2().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetProxyServer()
		{
			return this.connection.GetProxySettings2().GetHost();
		}

		public void SetProxyServer(string value)
		{
			try
			{
				this.connection.GetProxySettings2().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The SSL mode is read from GetAuthType on the proxy settings object and written by
		/// SetProxySslMode through SetAuthType.
		/// </summary>
		public int GetProxySslMode()
		{
			return this.connection.GetProxySettings2().GetAuthType();
		}

		/// <summary>
		/// Maps the mode code to a name: 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL. Any other code
		/// ends as CryptoException.
		/// </summary>
		public string GetAutoModeName()
		{
			try
			{
				int value;
				switch (value = this.GetProxySslMode())
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "ALWAYS";
					case 2:
						return "NEVER";
					case 3:
						return "TUNNEL";
				}
				throw new PgpException("The Enum value '" + value + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetProxySslMode(int value)
		{
			try
			{
				this.connection.GetProxySettings2().SetAuthType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matches the name case-insensitively: "never" stores 2. A null value or an unknown name
		/// throws PgpException, which becomes CryptoException.
		/// </summary>
		public void SetAutoModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				switch (upperValue = value.ToUpper())
				{
					case "AUTOMATIC":
						this.SetProxySslMode(0);
						break;
					case "ALWAYS":
						this.SetProxySslMode(1);
						break;
					case "NEVER":
						this.SetProxySslMode(2);
						break;
					case "TUNNEL":
						this.SetProxySslMode(3);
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
		/// The proxy user is read and written through GetUserName and SetUserName, while the
		/// firewall user goes through GetUser and SetUser on its own settings object.
		/// </summary>
		public string GetProxyUser()
		{
			return this.connection.GetProxySettings2().GetUserName();
		}

		public void SetProxyUser(string value)
		{
			try
			{
				this.connection.GetProxySettings2().SetUserName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The list from GetExtraQueryClauses() holds SortKey entries. A query parameter's name is
		/// an entry's key part and its value is the value part. Removing an entry shifts the later
		/// indexes down by one.
		/// </summary>
		public void RemoveQueryParam(int index)
		{
			this.connection.GetExtraQueryClauses().RemoveAt(index);
		}

		public void ClearQueryParams()
		{
			this.connection.GetExtraQueryClauses().Clear();
		}

		/// <summary>
		/// The parameterless overload appends an empty SortKey for the indexed setters to fill. The
		/// two-argument overload appends one already filled. Neither goes through the client's
		/// AddExtraQuery, which is wrapped and lives further down.
		/// </summary>
		public void AddQueryParam()
		{
			this.connection.GetExtraQueryClauses().Add((object) new SortKey());
		}

		public void AddQueryParam(string name, string value)
		{
			this.connection.GetExtraQueryClauses().Add((object) new SortKey(name, value));
		}

		public int GetQueryParamCount()
		{
			return this.connection.GetExtraQueryClauses().Count;
		}

		/// <summary>
		/// Each query accessor fetches the list again and casts the element at index to SortKey.
		/// </summary>
		public string GetQueryParamName(int index)
		{
			return ((SortKey) this.connection.GetExtraQueryClauses()[index]).GetKeyPart();
		}

		public void SetQueryParamName(int index, string value)
		{
			try
			{
				((SortKey) this.connection.GetExtraQueryClauses()[index]).SetKeyPart(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetQueryParamValue(int index)
		{
			return ((SortKey) this.connection.GetExtraQueryClauses()[index]).GetValuePart();
		}

		public void SetQueryParamValue(int index, string value)
		{
			try
			{
				((SortKey) this.connection.GetExtraQueryClauses()[index]).SetValuePart(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the array the client holds, without a copy, and the setter passes the caller's
		/// array on without cloning it. This differs from the certificate setters, which clone.
		/// </summary>
		public byte[] GetUploadData()
		{
			return this.connection.GetUploadBytes();
		}

		public void SetUploadData(byte[] value)
		{
			try
			{
				this.connection.SetUploadBytes(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// StringHelper.CopyRange takes the offset and length range before the client sees it, so
		/// the client receives the resulting array and not the caller's buffer.
		/// </summary>
		public void SetUploadData(byte[] value, int offset, int length)
		{
			try
			{
				this.connection.SetUploadBytes(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The text is turned into bytes using the client's current GetEncodingName at the moment
		/// of this call. Changing the encoding afterwards does not re-encode bytes that are already
		/// stored.
		/// </summary>
		public void SetUploadDataText(string value)
		{
			try
			{
				this.connection.SetUploadBytes(TextEncoder.GetBytes(value, this.connection.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The range is read through GetDrivePageToken and written through SetRangeSpec.
		/// </summary>
		public string GetRange()
		{
			return this.connection.GetDrivePageToken();
		}

		public void SetRange(string value)
		{
			try
			{
				this.connection.SetRangeSpec(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The resource list from GetResources() can be edited here, unlike the child list.
		/// RemoveResource, ClearResources and AddResource edit it directly without a call to the
		/// client.
		/// </summary>
		public void RemoveResource(int index)
		{
			this.connection.GetResources().RemoveAt(index);
		}

		public void ClearResources()
		{
			this.connection.GetResources().Clear();
		}

		/// <summary>
		/// Appends a FileResource built with its default constructor. Fill it through the indexed
		/// Resource setters at index GetResourceCount() minus 1.
		/// </summary>
		public void AddResource()
		{
			this.connection.GetResources().Add((object) new FileResource());
		}

		public int GetResourceCount()
		{
			return this.connection.GetResources().Count;
		}

		/// <summary>
		/// Each resource accessor fetches GetResources() again and casts the element at index to
		/// FileResource. The fields match the child accessors above.
		/// </summary>
		public bool GetResourceCopyRequiresWriterPermission(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).IsCopyRequiresWriterPermission();
		}

		public void SetResourceCopyRequiresWriterPermission(int index, bool value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetCopyRequiresWriterPermission(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceCreatedTime(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetCreatedTime();
		}

		public void SetResourceCreatedTime(int index, string value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetCreatedTime(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceDescription(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetDescription();
		}

		public void SetResourceDescription(int index, string value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetDescription(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceDownloadLink(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetDownloadLink();
		}

		public string GetResourceFolderColor(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetFolderColor();
		}

		public void SetResourceFolderColor(int index, string value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetFolderColor(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceId(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetId();
		}

		public string GetResourceMimeType(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetMimeType();
		}

		public void SetResourceMimeType(int index, string value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetMimeType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceModifiedTime(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetModifiedTime();
		}

		public void SetResourceModifiedTime(int index, string value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetModifiedTime(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceName(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetName();
		}

		public void SetResourceName(int index, string value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceOwnerEmail(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetOwnerEmail();
		}

		public string GetResourceOwnerName(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetOwnerName();
		}

		public string GetResourceParentIds(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetParentIds();
		}

		public string GetResourceProperties(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetProperties();
		}

		public void SetResourceProperties(int index, string value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetProperties(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetResourceSharingUser(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetSharingUser();
		}

		public long GetResourceSize(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetSize();
		}

		public bool GetResourceStarred(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).IsStarred();
		}

		public void SetResourceStarred(int index, bool value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetStarred(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool GetResourceTrashed(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).IsTrashed();
		}

		public void SetResourceTrashed(int index, bool value)
		{
			try
			{
				((FileResource) this.connection.GetResources()[index]).SetTrashed(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetResourceType(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetResourceType();
		}

		public bool GetResourceViewedByMe(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).IsViewedByMe();
		}

		public string GetResourceWebViewLink(int index)
		{
			return ((FileResource) this.connection.GetResources()[index]).GetWebViewLink();
		}

		/// <summary>
		/// The resume URL is read with GetResumeUrl, and SetResumeUrl hands the value to the
		/// client's PassThrough.
		/// </summary>
		public string GetResumeUrl()
		{
			return this.connection.GetResumeUrl();
		}

		public void SetResumeUrl(string value)
		{
			try
			{
				this.connection.PassThrough(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSharedDriveId()
		{
			return this.connection.GetSharedDriveId();
		}

		public void SetSharedDriveId(string value)
		{
			try
			{
				this.connection.SetSharedDriveId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSharedDrivesPageToken()
		{
			return this.connection.GetSharedDrivesPageToken();
		}

		public void SetSharedDrivesPageToken(string value)
		{
			try
			{
				this.connection.SetSharedDrivesPageToken(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The list from GetSharedDrives() is read-only here: there are no setters or list edits.
		/// Each accessor casts the element at index to SharedDriveResource.
		/// </summary>
		public int GetSharedDriveCount()
		{
			return this.connection.GetSharedDrives().Count;
		}

		/// <summary>
		/// Capabilities and restrictions come back as raw ints. This class does not break them into
		/// flags.
		/// </summary>
		public int GetSharedDriveCapabilities(int index)
		{
			return ((SharedDriveResource) this.connection.GetSharedDrives()[index]).GetCapabilities();
		}

		public string GetSharedDriveCreatedTime(int index)
		{
			return ((SharedDriveResource) this.connection.GetSharedDrives()[index]).GetCreatedTime();
		}

		public bool GetSharedDriveHidden(int index)
		{
			return ((SharedDriveResource) this.connection.GetSharedDrives()[index]).IsHidden();
		}

		public string GetSharedDriveItemId(int index)
		{
			return ((SharedDriveResource) this.connection.GetSharedDrives()[index]).GetId();
		}

		public string GetSharedDriveName(int index)
		{
			return ((SharedDriveResource) this.connection.GetSharedDrives()[index]).GetName();
		}

		public int GetSharedDriveRestrictions(int index)
		{
			return ((SharedDriveResource) this.connection.GetSharedDrives()[index]).GetRestrictions();
		}

		/// <summary>
		/// Passes null as the client certificate, with the CertificateManager2 cast.
		/// </summary>
		public void ClearSslCert()
		{
			try
			{
				this.connection.SetClientCertificate((CertificateManager2) null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a default CertificateManager2. Its fields can then be set one by one through
		/// the SslCert setters.
		/// </summary>
		public void ResetSslCert()
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCert(string encoded)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(encoded));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The array is cloned before CertificateManager2 sees it, so the caller may reuse or wipe
		/// its buffer afterwards. A null array is passed on as null.
		/// </summary>
		public void SetSslCert(byte[] encoded)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(encoded != null ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds a CertificateManager2 from a store type code, a store given as a string, a
		/// password and a subject. The codes are those in the GetKeyFormatName table. The overloads
		/// that follow vary the store between string and byte array, take either a subject or
		/// encoded bytes, and may add a configuration string.
		/// </summary>
		public void SetSslCertStore(int storeType, string store, string password, string subject)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertStore(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertStore(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(storeType, store, password, encoded != null ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store bytes are cloned before use, so later edits to the caller's array do not reach
		/// the certificate object.
		/// </summary>
		public void SetSslCertStore(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertStore(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones both arrays independently, so a null in either position passes through as null
		/// without affecting the other.
		/// </summary>
		public void SetSslCertStore(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				this.connection.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, encoded != null ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each client certificate accessor calls GetClientCertificate() again and reads or writes
		/// one field on the object it returns.
		/// </summary>
		public string GetSslCertNotAfter()
		{
			return this.connection.GetClientCertificate().GetNotAfter();
		}

		/// <summary>
		/// Returns the result of GetPublicBytes without copying it here.
		/// </summary>
		public byte[] GetSslCertEncoded()
		{
			return this.connection.GetClientCertificate().GetPublicBytes();
		}

		/// <summary>
		/// The clone keeps the certificate's key data separate from the caller's array. Null passes
		/// through unchanged.
		/// </summary>
		public void SetSslCertEncoded(byte[] value)
		{
			try
			{
				this.connection.GetClientCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Takes the range with StringHelper.CopyRange and passes the result to SetKeyData.
		/// </summary>
		public void SetSslCertEncoded(byte[] value, int offset, int length)
		{
			try
			{
				this.connection.GetClientCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts the string with StringHelper.ToBytes before handing it to SetKeyData.
		/// </summary>
		public void SetSslCertEncodedString(string value)
		{
			try
			{
				this.connection.GetClientCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertNotBefore()
		{
			return this.connection.GetClientCertificate().GetNotBefore();
		}

		public string GetSslCertExtKeyUsage()
		{
			return this.connection.GetClientCertificate().GetExtKeyUsage();
		}

		public void SetSslCertExtKeyUsage(string value)
		{
			try
			{
				this.connection.GetClientCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The fingerprint is whatever GetMd5Fingerprint returns for the current certificate
		/// object.
		/// </summary>
		public string GetSslCertFingerprint()
		{
			return this.connection.GetClientCertificate().GetMd5Fingerprint();
		}

		public string GetSslCertCommonName()
		{
			return this.connection.GetClientCertificate().GetCommonName();
		}

		/// <summary>
		/// These four getters read the private key export, its availability flag, key info and XML
		/// export straight from the certificate object.
		/// </summary>
		public string GetSslCertPrivateKey()
		{
			return this.connection.GetClientCertificate().GetPrivateKeyExport();
		}

		public bool GetSslCertPrivateKeyAvailable()
		{
			return this.connection.GetClientCertificate().HasPrivateKey();
		}

		public string GetSslCertPrivateKeyInfo()
		{
			return this.connection.GetClientCertificate().GetPrivateKeyInfo();
		}

		public string GetSslCertPrivateKeyXml()
		{
			return this.connection.GetClientCertificate().GetPrivateKeyExportXml();
		}

		public string GetSslCertKeyAlgorithm()
		{
			return this.connection.GetClientCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// The value is handed to SetStorePasswordIfOpen on the certificate object, while the
		/// matching getter reads GetKeyAlgorithmName.
		/// </summary>
		public void SetSslCertKeyAlgorithm(string value)
		{
			try
			{
				this.connection.GetClientCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertVersion()
		{
			return this.connection.GetClientCertificate().GetVersion();
		}

		public string GetSslCertSerialNumber()
		{
			return this.connection.GetClientCertificate().GetSerialNumber();
		}

		public string GetSslCertSignature()
		{
			return this.connection.GetClientCertificate().GetSignature();
		}

		/// <summary>
		/// Returns GetCertData without copying it, while the setters below clone or slice their
		/// input first.
		/// </summary>
		public byte[] GetSslCertStoreBlob()
		{
			return this.connection.GetClientCertificate().GetCertData();
		}

		public void SetSslCertStoreBlob(byte[] value)
		{
			try
			{
				this.connection.GetClientCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertStoreBlob(byte[] value, int offset, int length)
		{
			try
			{
				this.connection.GetClientCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslCertStoreString(string value)
		{
			try
			{
				this.connection.GetClientCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store password is read and written as plain strings through GetStorePassword and
		/// SetStorePassword.
		/// </summary>
		public string GetSslCertStorePassword()
		{
			return this.connection.GetClientCertificate().GetStorePassword();
		}

		public void SetSslCertStorePassword(string value)
		{
			try
			{
				this.connection.GetClientCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertStoreType()
		{
			return this.connection.GetClientCertificate().GetStoreType();
		}

		/// <summary>
		/// Maps the store type code to a name. Codes 0 to 22 are contiguous, 99 is "AUTO", and 23
		/// to 98 fall through to the error. For example, 3 gives "PFXBLOB", 99 gives "AUTO", and 50
		/// ends as CryptoException.
		/// </summary>
		public string GetKeyFormatName()
		{
			try
			{
				int value;
				switch (value = this.GetSslCertStoreType())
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
				}
				throw new PgpException("The Enum value '" + value + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The int goes to SetStoreType unchecked, so codes the name table rejects can still be
		/// stored.
		/// </summary>
		public void SetSslCertStoreType(int value)
		{
			try
			{
				this.connection.GetClientCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matches the name case-insensitively: "pfxfile" stores 2 and "auto" stores 99. A null
		/// value or an unknown name throws PgpException and is wrapped.
		/// </summary>
		public void SetKeyFormatName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				switch (upperValue = value.ToUpper())
				{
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
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSubject()
		{
			return this.connection.GetClientCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// The subject is written through SetKeyAlias, while the getter reads GetSubjectNameText.
		/// </summary>
		public void SetSslCertSubject(string value)
		{
			try
			{
				this.connection.GetClientCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSubjectAltNames()
		{
			return this.connection.GetClientCertificate().GetSubjectAltNames();
		}

		public string GetSslCertSubjectKeyHash()
		{
			return this.connection.GetClientCertificate().GetSubjectKeyHash();
		}

		public string GetSslCertSubjectText()
		{
			return this.connection.GetClientCertificate().GetSubjectText();
		}

		public string GetSslCertIssuerHash()
		{
			return this.connection.GetClientCertificate().GetIssuerHash();
		}

		/// <summary>
		/// Key usage is available both as a name string and as an int of flags, through separate
		/// getter and setter pairs on the certificate object.
		/// </summary>
		public string GetSslCertUsage()
		{
			return this.connection.GetClientCertificate().GetKeyUsageName();
		}

		public void SetSslCertUsage(string value)
		{
			try
			{
				this.connection.GetClientCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslCertUsageFlags()
		{
			return this.connection.GetClientCertificate().GetKeyUsageFlags();
		}

		public void SetSslCertUsageFlags(int value)
		{
			try
			{
				this.connection.GetClientCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslCertSignatureAlgorithm()
		{
			return this.connection.GetClientCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The server certificate members mirror the client certificate members, but use
		/// SetServerCertificate and GetServerCertificate.
		/// </summary>
		public void ClearSslServerCert()
		{
			try
			{
				this.connection.SetServerCertificate((CertificateManager2) null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a default CertificateManager2 as the server certificate, so the SslServerCert
		/// setters have an object to edit.
		/// </summary>
		public void ResetSslServerCert()
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCert(string encoded)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(encoded));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the array before building the server certificate. Null passes through as null.
		/// </summary>
		public void SetSslServerCert(byte[] encoded)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(encoded != null ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds the server certificate from a store type code, store, password and subject. The
		/// codes follow the GetKeyStoreName table.
		/// </summary>
		public void SetSslServerCertStore(int storeType, string store, string password, string subject)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertStore(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertStore(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(storeType, store, password, encoded != null ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store bytes, and in the overloads that take them the encoded bytes, are cloned
		/// separately before CertificateManager2 is built.
		/// </summary>
		public void SetSslServerCertStore(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertStore(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertStore(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				this.connection.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, encoded != null ? (byte[]) encoded.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each server certificate accessor calls GetServerCertificate() again and works on the
		/// object it returns.
		/// </summary>
		public string GetSslServerCertNotAfter()
		{
			return this.connection.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetSslServerCertEncoded()
		{
			return this.connection.GetServerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Clones the input before SetKeyData, so the caller's array stays independent of the
		/// server certificate.
		/// </summary>
		public void SetSslServerCertEncoded(byte[] value)
		{
			try
			{
				this.connection.GetServerCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertEncoded(byte[] value, int offset, int length)
		{
			try
			{
				this.connection.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertEncodedString(string value)
		{
			try
			{
				this.connection.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertNotBefore()
		{
			return this.connection.GetServerCertificate().GetNotBefore();
		}

		public string GetSslServerCertExtKeyUsage()
		{
			return this.connection.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetSslServerCertExtKeyUsage(string value)
		{
			try
			{
				this.connection.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertFingerprint()
		{
			return this.connection.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetSslServerCertCommonName()
		{
			return this.connection.GetServerCertificate().GetCommonName();
		}

		public string GetSslServerCertPrivateKey()
		{
			return this.connection.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool GetSslServerCertPrivateKeyAvailable()
		{
			return this.connection.GetServerCertificate().HasPrivateKey();
		}

		public string GetSslServerCertPrivateKeyInfo()
		{
			return this.connection.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetSslServerCertPrivateKeyXml()
		{
			return this.connection.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetSslServerCertKeyAlgorithm()
		{
			return this.connection.GetServerCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// The value is passed to SetStorePasswordIfOpen on the server certificate object.
		/// </summary>
		public void SetSslServerCertKeyAlgorithm(string value)
		{
			try
			{
				this.connection.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslServerCertVersion()
		{
			return this.connection.GetServerCertificate().GetVersion();
		}

		public string GetSslServerCertSerialNumber()
		{
			return this.connection.GetServerCertificate().GetSerialNumber();
		}

		public string GetSslServerCertSignature()
		{
			return this.connection.GetServerCertificate().GetSignature();
		}

		public byte[] GetSslServerCertStoreBlob()
		{
			return this.connection.GetServerCertificate().GetCertData();
		}

		/// <summary>
		/// Clones the blob before SetCertData. A null value passes as null.
		/// </summary>
		public void SetSslServerCertStoreBlob(byte[] value)
		{
			try
			{
				this.connection.GetServerCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertStoreBlob(byte[] value, int offset, int length)
		{
			try
			{
				this.connection.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslServerCertStoreString(string value)
		{
			try
			{
				this.connection.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertStorePassword()
		{
			return this.connection.GetServerCertificate().GetStorePassword();
		}

		public void SetSslServerCertStorePassword(string value)
		{
			try
			{
				this.connection.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslServerCertStoreType()
		{
			return this.connection.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same code-to-name table as GetKeyFormatName, applied to the server
		/// certificate's store type. For example, 21 gives "BCFKSFILE", and 23 ends as
		/// CryptoException.
		/// </summary>
		public string GetKeyStoreName()
		{
			try
			{
				int value;
				switch (value = this.GetSslServerCertStoreType())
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
				}
				throw new PgpException("The Enum value '" + value + "' is invalid.");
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
				this.connection.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matches the name case-insensitively: "jwkblob" stores 19 on the server certificate. A
		/// null value or an unknown name is wrapped as CryptoException.
		/// </summary>
		public void SetKeyStoreName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				switch (upperValue = value.ToUpper())
				{
					case "USER":
						this.SetSslServerCertStoreType(0);
						break;
					case "MACHINE":
						this.SetSslServerCertStoreType(1);
						break;
					case "PFXFILE":
						this.SetSslServerCertStoreType(2);
						break;
					case "PFXBLOB":
						this.SetSslServerCertStoreType(3);
						break;
					case "JKSFILE":
						this.SetSslServerCertStoreType(4);
						break;
					case "JKSBLOB":
						this.SetSslServerCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						this.SetSslServerCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						this.SetSslServerCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetSslServerCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetSslServerCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetSslServerCertStoreType(10);
						break;
					case "P7BFILE":
						this.SetSslServerCertStoreType(11);
						break;
					case "P7BBLOB":
						this.SetSslServerCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetSslServerCertStoreType(13);
						break;
					case "PPKFILE":
						this.SetSslServerCertStoreType(14);
						break;
					case "PPKBLOB":
						this.SetSslServerCertStoreType(15);
						break;
					case "XMLFILE":
						this.SetSslServerCertStoreType(16);
						break;
					case "XMLBLOB":
						this.SetSslServerCertStoreType(17);
						break;
					case "JWKFILE":
						this.SetSslServerCertStoreType(18);
						break;
					case "JWKBLOB":
						this.SetSslServerCertStoreType(19);
						break;
					case "SECURITY_KEY":
						this.SetSslServerCertStoreType(20);
						break;
					case "BCFKSFILE":
						this.SetSslServerCertStoreType(21);
						break;
					case "BCFKSBLOB":
						this.SetSslServerCertStoreType(22);
						break;
					case "AUTO":
						this.SetSslServerCertStoreType(99);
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

		public string GetSslServerCertSubject()
		{
			return this.connection.GetServerCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Writes the server certificate subject through SetKeyAlias, matching the client
		/// certificate pair.
		/// </summary>
		public void SetSslServerCertSubject(string value)
		{
			try
			{
				this.connection.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertSubjectAltNames()
		{
			return this.connection.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetSslServerCertSubjectKeyHash()
		{
			return this.connection.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetSslServerCertSubjectText()
		{
			return this.connection.GetServerCertificate().GetSubjectText();
		}

		public string GetSslServerCertIssuerHash()
		{
			return this.connection.GetServerCertificate().GetIssuerHash();
		}

		public string GetSslServerCertUsage()
		{
			return this.connection.GetServerCertificate().GetKeyUsageName();
		}

		public void SetSslServerCertUsage(string value)
		{
			try
			{
				this.connection.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslServerCertUsageFlags()
		{
			return this.connection.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetSslServerCertUsageFlags(int value)
		{
			try
			{
				this.connection.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslServerCertSignatureAlgorithm()
		{
			return this.connection.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The peer certificate has no Clear, Reset or whole-certificate setter here, only field
		/// accessors. Each accessor calls GetRemoteCertificate() and works on the object it
		/// returns.
		/// </summary>
		public string GetSslPeerCertNotAfter()
		{
			return this.connection.GetRemoteCertificate().GetNotAfter();
		}

		public byte[] GetSslPeerCertEncoded()
		{
			return this.connection.GetRemoteCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Clones the input before SetKeyData on the remote certificate object. Null passes as
		/// null.
		/// </summary>
		public void SetSslPeerCertEncoded(byte[] value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslPeerCertEncoded(byte[] value, int offset, int length)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslPeerCertEncodedString(string value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslPeerCertNotBefore()
		{
			return this.connection.GetRemoteCertificate().GetNotBefore();
		}

		public string GetSslPeerCertExtKeyUsage()
		{
			return this.connection.GetRemoteCertificate().GetExtKeyUsage();
		}

		public void SetSslPeerCertExtKeyUsage(string value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslPeerCertFingerprint()
		{
			return this.connection.GetRemoteCertificate().GetMd5Fingerprint();
		}

		public string GetSslPeerCertCommonName()
		{
			return this.connection.GetRemoteCertificate().GetCommonName();
		}

		public string GetSslPeerCertPrivateKey()
		{
			return this.connection.GetRemoteCertificate().GetPrivateKeyExport();
		}

		public bool GetSslPeerCertPrivateKeyAvailable()
		{
			return this.connection.GetRemoteCertificate().HasPrivateKey();
		}

		public string GetSslPeerCertPrivateKeyInfo()
		{
			return this.connection.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		public string GetSslPeerCertPrivateKeyXml()
		{
			return this.connection.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		public string GetSslPeerCertKeyAlgorithm()
		{
			return this.connection.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		/// <summary>
		/// The value goes to SetStorePasswordIfOpen on the remote certificate object.
		/// </summary>
		public void SetSslPeerCertKeyAlgorithm(string value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslPeerCertVersion()
		{
			return this.connection.GetRemoteCertificate().GetVersion();
		}

		public string GetSslPeerCertSerialNumber()
		{
			return this.connection.GetRemoteCertificate().GetSerialNumber();
		}

		public string GetSslPeerCertSignature()
		{
			return this.connection.GetRemoteCertificate().GetSignature();
		}

		public byte[] GetSslPeerCertStoreBlob()
		{
			return this.connection.GetRemoteCertificate().GetCertData();
		}

		/// <summary>
		/// Clones the blob before SetCertData. The range overload below slices with CopyRange, and
		/// the string overload converts with ToBytes.
		/// </summary>
		public void SetSslPeerCertStoreBlob(byte[] value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslPeerCertStoreBlob(byte[] value, int offset, int length)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslPeerCertStoreString(string value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslPeerCertStorePassword()
		{
			return this.connection.GetRemoteCertificate().GetStorePassword();
		}

		public void SetSslPeerCertStorePassword(string value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslPeerCertStoreType()
		{
			return this.connection.GetRemoteCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same table as GetKeyFormatName, applied to the peer certificate's store type.
		/// For example, 7 gives "PEMKEY_BLOB", while 23 to 98 end as CryptoException.
		/// </summary>
		public string GetSecondaryKeyFormatName()
		{
			try
			{
				int value;
				switch (value = this.GetSslPeerCertStoreType())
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
				}
				throw new PgpException("The Enum value '" + value + "' is invalid.");
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSslPeerCertStoreType(int value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matches the name case-insensitively: "ppkfile" stores 14 on the peer certificate. A null
		/// value or an unknown name is wrapped as CryptoException.
		/// </summary>
		public void SetSecondaryKeyFormatName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				string upperValue;
				switch (upperValue = value.ToUpper())
				{
					case "USER":
						this.SetSslPeerCertStoreType(0);
						break;
					case "MACHINE":
						this.SetSslPeerCertStoreType(1);
						break;
					case "PFXFILE":
						this.SetSslPeerCertStoreType(2);
						break;
					case "PFXBLOB":
						this.SetSslPeerCertStoreType(3);
						break;
					case "JKSFILE":
						this.SetSslPeerCertStoreType(4);
						break;
					case "JKSBLOB":
						this.SetSslPeerCertStoreType(5);
						break;
					case "PEMKEY_FILE":
						this.SetSslPeerCertStoreType(6);
						break;
					case "PEMKEY_BLOB":
						this.SetSslPeerCertStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetSslPeerCertStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetSslPeerCertStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetSslPeerCertStoreType(10);
						break;
					case "P7BFILE":
						this.SetSslPeerCertStoreType(11);
						break;
					case "P7BBLOB":
						this.SetSslPeerCertStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetSslPeerCertStoreType(13);
						break;
					case "PPKFILE":
						this.SetSslPeerCertStoreType(14);
						break;
					case "PPKBLOB":
						this.SetSslPeerCertStoreType(15);
						break;
					case "XMLFILE":
						this.SetSslPeerCertStoreType(16);
						break;
					case "XMLBLOB":
						this.SetSslPeerCertStoreType(17);
						break;
					case "JWKFILE":
						this.SetSslPeerCertStoreType(18);
						break;
					case "JWKBLOB":
						this.SetSslPeerCertStoreType(19);
						break;
					case "SECURITY_KEY":
						this.SetSslPeerCertStoreType(20);
						break;
					case "BCFKSFILE":
						this.SetSslPeerCertStoreType(21);
						break;
					case "BCFKSBLOB":
						this.SetSslPeerCertStoreType(22);
						break;
					case "AUTO":
						this.SetSslPeerCertStoreType(99);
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

		public string GetSslPeerCertSubject()
		{
			return this.connection.GetRemoteCertificate().GetSubjectNameText();
		}

		/// <summary>
		/// Writes the peer certificate subject through SetKeyAlias, as the client and server pairs
		/// do.
		/// </summary>
		public void SetSslPeerCertSubject(string value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslPeerCertSubjectAltNames()
		{
			return this.connection.GetRemoteCertificate().GetSubjectAltNames();
		}

		public string GetSslPeerCertSubjectKeyHash()
		{
			return this.connection.GetRemoteCertificate().GetSubjectKeyHash();
		}

		public string GetSslPeerCertSubjectText()
		{
			return this.connection.GetRemoteCertificate().GetSubjectText();
		}

		public string GetSslPeerCertIssuerHash()
		{
			return this.connection.GetRemoteCertificate().GetIssuerHash();
		}

		public string GetSslPeerCertUsage()
		{
			return this.connection.GetRemoteCertificate().GetKeyUsageName();
		}

		public void SetSslPeerCertUsage(string value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetSslPeerCertUsageFlags()
		{
			return this.connection.GetRemoteCertificate().GetKeyUsageFlags();
		}

		public void SetSslPeerCertUsageFlags(int value)
		{
			try
			{
				this.connection.GetRemoteCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSslPeerCertSignatureAlgorithm()
		{
			return this.connection.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The start byte is read from the client directly and written through a TransferBase cast.
		/// Values are longs, so offsets beyond int range pass through unchanged.
		/// </summary>
		public long GetStartByte()
		{
			return this.connection.GetStartByte();
		}

		public void SetStartByte(long value)
		{
			try
			{
				((TransferBase) this.connection).SetStartByte(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the value set by SetTimeoutSeconds, which the constructor initialises to 60.
		/// </summary>
		public int GetTimeout()
		{
			return this.connection.GetTimeoutSeconds();
		}

		public void SetTimeout(int value)
		{
			try
			{
				this.connection.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The resumable flag is read through the TransferBase cast's GetResponseState and written
		/// through the client's BoolToBit.
		/// </summary>
		public bool GetUseResumable()
		{
			return ((TransferBase) this.connection).GetResponseState();
		}

		public void SetUseResumable(bool value)
		{
			try
			{
				this.connection.BoolToBit(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each operation from here on passes its arguments to one client method. Where the client
		/// returns a string, that string is returned to the caller unchanged.
		/// </summary>
		public void AddParent(string resourceId, string parentId)
		{
			try
			{
				this.connection.AddParent(resourceId, parentId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void AddExtraQuery(string name, string value)
		{
			try
			{
				this.connection.AddExtraQuery(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Role and grantee type are passed as raw ints. The string the client returns is handed
		/// back as is.
		/// </summary>
		public string CreatePermission(string resourceId, int role, int granteeType, string target)
		{
			try
			{
				return this.connection.CreatePermission(resourceId, role, granteeType, target);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Applies a configuration string through the SecurityProvider cast and returns the
		/// client's answer. SetLocalFile uses a TransferBase cast for a method of the same name.
		/// </summary>
		public string Config(string configurationString)
		{
			try
			{
				return ((SecurityProvider) this.connection).ApplyConfig(configurationString);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string CopyResource(string resourceId, string name, string parentId)
		{
			try
			{
				return this.connection.CopyFile(resourceId, name, parentId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The folder is created through the client's WriteElement, and its result is returned.
		/// </summary>
		public string CreateFolder(string name, string parentId)
		{
			try
			{
				return this.connection.WriteElement(name, parentId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string CreateSharedDrive(string name, string requestId)
		{
			try
			{
				return this.connection.CreateSharedDrive(name, requestId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void DeleteResource(string resourceId)
		{
			try
			{
				this.connection.DeleteFile(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void DeleteSharedDrive(string driveId)
		{
			try
			{
				this.connection.DeleteSharedDrive(driveId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The two ids are passed to the client's CompareOrdinal in this order.
		/// </summary>
		public void DeletePermission(string resourceId, string permissionId)
		{
			try
			{
				this.connection.CompareOrdinal(resourceId, permissionId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void EmptyTrash()
		{
			try
			{
				this.connection.EmptyTrash();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns nothing. It calls the client's FetchAbout, and the About getters read through
		/// IsWindowsPlatform() separately.
		/// </summary>
		public void GetAbout()
		{
			try
			{
				this.connection.FetchAbout();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void FetchStartPageToken()
		{
			try
			{
				this.connection.FetchStartPageToken();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Despite the getter-style name, this calls the client's UpdatePermission with the two
		/// ids.
		/// </summary>
		public void GetPermission(string resourceId, string permissionId)
		{
			try
			{
				this.connection.UpdatePermission(resourceId, permissionId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the client's LoadFileList with the single resource id.
		/// </summary>
		public void GetResourceInfo(string resourceId)
		{
			try
			{
				this.connection.LoadFileList(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void GetSharedDriveInfo(string driveId)
		{
			try
			{
				this.connection.GetSharedDrive(driveId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ResumeUpload()
		{
			try
			{
				this.connection.ResumeUpload();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Interrupt()
		{
			try
			{
				this.connection.Interrupt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ListChanges()
		{
			try
			{
				this.connection.ListChanges();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the client's SearchInFolders with the folder id.
		/// </summary>
		public void ListChildren(string folderId)
		{
			try
			{
				this.connection.SearchInFolders(folderId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the client's LoadParents with the resource id.
		/// </summary>
		public void ListParents(string resourceId)
		{
			try
			{
				this.connection.LoadParents(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ListPermissions(string resourceId)
		{
			try
			{
				this.connection.ListPermissions(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the client's ListFiles. It takes no arguments here, so the settings held by the
		/// client, such as scope and page tokens, are what it has to go on.
		/// </summary>
		public void ListResources()
		{
			try
			{
				this.connection.ListFiles();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ListSharedDrives()
		{
			try
			{
				this.connection.ListSharedDrives();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void MoveResource(string resourceId, string folderId)
		{
			try
			{
				this.connection.MoveFile(resourceId, folderId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void AddRequestHeader(string name, string value)
		{
			try
			{
				this.connection.AddRequestHeader(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void AddSharedDriveMember(string driveId, string member)
		{
			try
			{
				this.connection.AddSharedDriveMember(driveId, member);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Reset()
		{
			try
			{
				this.connection.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls the client's UntrashFile with the resource id.
		/// </summary>
		public void RestoreResource(string resourceId)
		{
			try
			{
				this.connection.UntrashFile(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Method, URL and body are passed to SendRawRequest without any checks here.
		/// </summary>
		public void SendCustomRequest(string method, string url, string body)
		{
			try
			{
				this.connection.SendRawRequest(method, url, body);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Stream is downcast to ByteStream2. A stream of any other type throws
		/// InvalidCastException before the client is called, and that exception is not wrapped. A
		/// null stream casts to null and is passed on.
		/// </summary>
		public void SetUploadStream(Stream stream)
		{
			try
			{
				this.connection.SetUploadSource2((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Applies the same ByteStream2 downcast as SetUploadStream, so a plain Stream of another
		/// type fails with an unwrapped InvalidCastException.
		/// </summary>
		public void SetDownloadStream(Stream stream)
		{
			try
			{
				this.connection.SetDownloadTarget((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSharedDriveHidden(string driveId, bool hidden)
		{
			try
			{
				this.connection.SetSharedDriveHidden(driveId, hidden);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void TrashResource(string resourceId)
		{
			try
			{
				this.connection.TrashFile(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ApplyPermissions(string resourceId)
		{
			try
			{
				this.connection.ApplyPermissions(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void RefreshResource(string resourceId)
		{
			try
			{
				this.connection.RefreshResource(resourceId);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Restrictions and mask are passed to the client as raw ints, together with the drive id
		/// and name.
		/// </summary>
		public void UpdateSharedDriveRestrictions(string driveId, string name, int restrictions, int mask)
		{
			try
			{
				this.connection.UpdateSharedDriveRestrictions(driveId, name, restrictions, mask);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void UpdatePermissionRole(string resourceId, string permissionId, int role)
		{
			try
			{
				this.connection.UpdatePermissionRole(resourceId, permissionId, role);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Uploads under the given name from the local file path and returns the string the client
		/// returns.
		/// </summary>
		public string UploadFile(string name, string localFile)
		{
			try
			{
				return this.connection.UploadFile(name, localFile);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The callbacks below are virtual so that a subclass can intercept events. Each one
		/// forwards to a listener method with a different name; here OnSessionOpened becomes
		/// OnConnectionOpened. When no listener is set, the event is dropped.
		/// </summary>
		public virtual void OnSessionOpened(string id, string name, bool flag, string detail, int code)
		{
			if (this.listener != null)
			{
				this.listener.OnConnectionOpened(id, name, flag, detail, code);
			}
		}

		/// <summary>
		/// Forwards the int to OnCodeReceived.
		/// </summary>
		public virtual void ForwardCount(int count)
		{
			if (this.listener != null)
			{
				this.listener.OnCodeReceived(count);
			}
		}

		/// <summary>
		/// Forwards the code and message to OnErrorReported.
		/// </summary>
		public virtual void WriteTokenCode(int code, string message)
		{
			if (this.listener != null)
			{
				this.listener.OnErrorReported(code, message);
			}
		}

		/// <summary>
		/// The flags array is passed by reference, so values the listener writes into it are
		/// visible to the code that raised the event.
		/// </summary>
		public virtual void ReportBits(int code, int count, bool[] flags)
		{
			if (this.listener != null)
			{
				this.listener.OnFlagsUpdated(code, count, flags);
			}
		}

		/// <summary>
		/// Forwards the name and value pair to OnValueChanged.
		/// </summary>
		public virtual void ReportPair(string name, string value)
		{
			if (this.listener != null)
			{
				this.listener.OnValueChanged(name, value);
			}
		}

		/// <summary>
		/// Forwards level, message and type to OnEntryAdded.
		/// </summary>
		public virtual void ForwardTriple(int level, string message, string type)
		{
			if (this.listener != null)
			{
				this.listener.OnEntryAdded(level, message, type);
			}
		}

		/// <summary>
		/// Forwards to the listener's OnRequestCompleted, despite this method's name.
		/// </summary>
		public virtual void OnTransferStarted(string id, int code, int count, string name, string text, bool flag)
		{
			if (this.listener != null)
			{
				this.listener.OnRequestCompleted(id, code, count, name, text, flag);
			}
		}

		/// <summary>
		/// Forwards direction, done and total as longs along with percent to OnProgressUpdated, so
		/// byte counts beyond int range reach the listener intact.
		/// </summary>
		public virtual void ForwardRange(int direction, long done, long total, int percent)
		{
			if (this.listener != null)
			{
				this.listener.OnProgressUpdated(direction, done, total, percent);
			}
		}

		/// <summary>
		/// Forwards the ten record fields to OnRecordSaved in the same order they arrive.
		/// </summary>
		public virtual void ForwardNormalizedName(string id, string name, string kind, string time, int type, string owner, string parent, string link, long size, bool flag)
		{
			if (this.listener != null)
			{
				this.listener.OnRecordSaved(id, name, kind, time, type, owner, parent, link, size, flag);
			}
		}

		/// <summary>
		/// Forwards the shared-drive-shaped fields, including the raw capability and restriction
		/// ints, to OnItemLoaded.
		/// </summary>
		public virtual void OnFileListed(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions)
		{
			if (this.listener != null)
			{
				this.listener.OnItemLoaded(id, name, createdTime, hidden, capabilities, restrictions);
			}
		}

		/// <summary>
		/// The accept array is shared with the listener, so a listener that writes to it changes
		/// what the raising code sees afterwards. The certificate bytes are passed without cloning.
		/// </summary>
		public virtual void ForwardBlob(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			if (this.listener != null)
			{
				this.listener.OnDataReceived(certEncoded, subject, issuer, status, accept);
			}
		}

		/// <summary>
		/// Forwards the message text to OnMessageReceived.
		/// </summary>
		public virtual void ForwardMessage(string message)
		{
			if (this.listener != null)
			{
				this.listener.OnMessageReceived(message);
			}
		}

		/// <summary>
		/// Forwards the state int to OnStateChanged.
		/// </summary>
		public virtual void ForwardLimit(int state)
		{
			if (this.listener != null)
			{
				this.listener.OnStateChanged(state);
			}
		}

		/// <summary>
		/// The data array is handed to OnBlockWritten as is, with its offset and length. A listener
		/// that keeps the array holds the same buffer the caller passed in.
		/// </summary>
		public virtual void ForwardChunk(int direction, long offset, int length, byte[] data)
		{
			if (this.listener != null)
			{
				this.listener.OnBlockWritten(direction, offset, length, data);
			}
		}
	}
}
