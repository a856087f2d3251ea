/*
 * Wraps a single GcsStorageClassConfig object behind flat get, set and action methods, and passes
 * that object's callbacks on to an optional IMessageQueue listener. All state lives in the client
 * field. Getters return what the client, or one of its sub-objects, returns: the proxy settings
 * objects, the three certificate objects and several entry lists. Setters and actions pass their
 * arguments straight through and turn a PgpException into a CryptoException that wraps it; plain
 * getters let exceptions pass unchanged. Integer-coded settings have paired Name methods that
 * convert between fixed upper-case strings and the integers through switch tables. The constructor
 * loads a fixed set of defaults, and after Dispose every other member fails on the null field.
 */
using System;

namespace Ixvazo
{
	class TransferSettings : ICachedSink, IBlockRelay, IDataWriter, IBaseWriter2, IDisposable
	{
		/// <summary>
		/// The Acl constants are the integers that GetAclName and SetAclName map to and from the
		/// strings PRIVATE through NONE. For example, SetAclName("bucket_owner_read") stores
		/// AclBucketOwnerRead, which is 4.
		/// </summary>
		public const int AclPrivate = 0;
		public const int AclPublicRead = 1;
		public const int AclPublicReadWrite = 2;
		public const int AclAuthenticatedRead = 3;
		public const int AclBucketOwnerRead = 4;
		public const int AclBucketOwnerFullControl = 5;
		public const int AclNone = 6;
		/// <summary>
		/// The Cipher constants follow the 0 to 12 table in GetCipherName and SetCipherName, so
		/// CipherChaCha (11) matches the string CHA_CHA and CipherXSalsa20 (12) matches XSALSA_20.
		/// </summary>
		public const int CipherAes = 0;
		public const int CipherBlowfish = 1;
		public const int CipherCast = 2;
		public const int CipherDes = 3;
		public const int CipherIdea = 4;
		public const int CipherRc2 = 5;
		public const int CipherRc4 = 6;
		public const int CipherTea = 7;
		public const int CipherTripleDes = 8;
		public const int CipherTwofish = 9;
		public const int CipherRijndael = 10;
		public const int CipherChaCha = 11;
		public const int CipherXSalsa20 = 12;
		/// <summary>
		/// The Redirect constants follow the NEVER, ALWAYS and SAME_SCHEME table in GetRedirectName
		/// and SetRedirectName. The constructor starts the client at RedirectNever through
		/// SetFollowRedirects(0).
		/// </summary>
		public const int RedirectNever = 0;
		public const int RedirectAlways = 1;
		public const int RedirectSameScheme = 2;
		/// <summary>
		/// This is the single object that holds every setting, list and certificate the class
		/// exposes. It is assigned in the constructor and set back to null by Dispose, and every
		/// member except the forwarding callbacks dereferences it.
		/// </summary>
		private GcsStorageClassConfig client;
		/// <summary>
		/// Receives the forwarded callbacks at the end of the class and may be null, in which case
		/// those callbacks are dropped. The field is read again on each callback, so SetListener
		/// takes effect immediately.
		/// </summary>
		private IMessageQueue listener;
		/// <summary>
		/// Chains to the listener constructor with null, so callbacks are discarded until
		/// SetListener supplies a receiver.
		/// </summary>
		public TransferSettings() : this(null)
		{
		}
		/// <summary>
		/// Chains with a null owner; the main constructor then uses this object as the owner.
		/// </summary>
		public TransferSettings(IMessageQueue eventListener) : this(eventListener, null)
		{
		}
		public TransferSettings(IMessageQueue eventListener, object owner)
		{
			listener = eventListener;
			// A PgpException from any step below is caught and ignored, so the object is still
			// constructed but the steps after the failing one are not applied. If the
			// GcsStorageClassConfig constructor itself throws, client stays null and every later
			// member call fails on it.
			try {
				// The client gets this object as its first argument, which gives it a path back to
				// the forwarding methods at the end of the class. The second argument is owner
				// when one was given, and otherwise this object again.
				client = new GcsStorageClassConfig(this, (owner != null) ? owner : this);
				// The calls below set starting values through the same client members the public
				// setters use. ACL starts at 0 (SetAclValue), the endpoint and password start as
				// empty strings (SetEndpoint, SetPassword), and the cipher starts at 0 through the
				// TransferBase cast (SetCipherValue). Redirect starts at 0, the tag is empty
				// (SetTag), overwrite is false (SetIsSecure), the storage class is empty, the
				// region is us (SetSignature) and the timeout is 60 (SetMaxRetries).
				client.SetEncryptionAlgorithm(0);
				client.SetRecordFile("");
				client.SetEncryptionIV("");
				((TransferBase)client).SetEncryptionAlgorithm(0);
				client.SetFollowRedirects(0);
				((TransferBase)client).ApplyConfig("");
				client.SetOverwrite(false);
				client.SetProjectId("");
				client.SetRegion("us");
				client.SetTimeoutSeconds(60);
			} catch (PgpException) {
			}
		}
		/// <summary>
		/// A second call is harmless because it finds client already null. After the first call,
		/// every other member except SetListener and the forwarding callbacks throws
		/// NullReferenceException on the null field.
		/// </summary>
		public void Dispose()
		{
			if (client != null) {
				client.Dispose();
				client = null;
			}
		}
		/// <summary>
		/// Passing null switches off all forwarding without touching the client.
		/// </summary>
		public void SetListener(IMessageQueue eventListener)
		{
			listener = eventListener;
		}
		/// <summary>
		/// The ACL code is read from client.GetSynchronizeEvents(), while SetAclValue writes it
		/// through client.SetEncryptionAlgorithm.
		/// </summary>
		public int GetAclValue()
		{
			return client.GetSynchronizeEvents();
		}
		/// <summary>
		/// Maps the integer from GetAclValue to a fixed name, for example 5 to
		/// BUCKET_OWNER_FULL_CONTROL. A value outside 0 to 6 throws a PgpException inside the try,
		/// so the caller receives it wrapped in a CryptoException.
		/// </summary>
		public string GetAclName()
		{
			try {
				var value = GetAclValue();
				switch (value) {
				case 0:
					return "PRIVATE";
				case 1:
					return "PUBLIC_READ";
				case 2:
					return "PUBLIC_READ_WRITE";
				case 3:
					return "AUTHENTICATED_READ";
				case 4:
					return "BUCKET_OWNER_READ";
				case 5:
					return "BUCKET_OWNER_FULL_CONTROL";
				case 6:
					return "NONE";
				default:
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				// This is the wrapping pattern used throughout the class. Only PgpException is
				// converted, and the original goes into the CryptoException as its inner cause;
				// any other exception type leaves these methods unchanged.
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Any range check on the code is left to the client; this method only wraps a PgpException
		/// the client raises.
		/// </summary>
		public void SetAclValue(int value)
		{
			try {
				client.SetEncryptionAlgorithm(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Matching ignores case because of ToUpper, so "public_read" becomes PUBLIC_READ and
		/// stores 1. A null or unknown string raises a PgpException that becomes a CryptoException.
		/// A CryptoException raised inside SetAclValue is not caught by this catch, so it reaches
		/// the caller without a second layer of wrapping.
		/// </summary>
		public void SetAclName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "PRIVATE":
					SetAclValue(0);
					break;
				case "PUBLIC_READ":
					SetAclValue(1);
					break;
				case "PUBLIC_READ_WRITE":
					SetAclValue(2);
					break;
				case "AUTHENTICATED_READ":
					SetAclValue(3);
					break;
				case "BUCKET_OWNER_READ":
					SetAclValue(4);
					break;
				case "BUCKET_OWNER_FULL_CONTROL":
					SetAclValue(5);
					break;
				case "NONE":
					SetAclValue(6);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The endpoint is kept as the client's record file value: GetRecordFile reads it,
		/// SetRecordFile writes it, and the constructor starts it as an empty string.
		/// </summary>
		public string GetEndpoint()
		{
			return client.GetRecordFile();
		}
		public void SetEndpoint(string value)
		{
			try {
				client.SetRecordFile(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The password is read from client.IsWindowsPlatform() and written through
		/// client.SetEncryptionIV, which the constructor calls with an empty string.
		/// </summary>
		public string GetPassword()
		{
			return client.IsWindowsPlatform();
		}
		public void SetPassword(string value)
		{
			try {
				client.SetEncryptionIV(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// All the rule accessors use the collection returned by client.CleanSession(). Each call
		/// fetches that collection again and reads its Count or one element.
		/// </summary>
		public int GetRuleCount()
		{
			return client.CleanSession().Count;
		}
		/// <summary>
		/// The element at index is cast to ConfigEntry without a bounds check. An out-of-range
		/// index fails in the collection's indexer, and an element of another type fails with
		/// InvalidCastException; neither is wrapped.
		/// </summary>
		public string GetRuleKey(int index)
		{
			return ((ConfigEntry)client.CleanSession()[index]).GetSecondPart();
		}
		/// <summary>
		/// Each rule getter reads a different part of the same ConfigEntry: the key is the second
		/// part, the value the first, the scope the fourth and the flags the third.
		/// </summary>
		public string GetRuleValue(int index)
		{
			return ((ConfigEntry)client.CleanSession()[index]).GetFirstPart();
		}
		public string GetRuleScope(int index)
		{
			return ((ConfigEntry)client.CleanSession()[index]).GetFourthPart();
		}
		public string GetRuleFlags(int index)
		{
			return ((ConfigEntry)client.CleanSession()[index]).GetThirdPart();
		}
		/// <summary>
		/// The host name is read with client.GetAbsoluteTimeout(), and SetHostName writes it
		/// through client.Head(value).
		/// </summary>
		public string GetHostName()
		{
			return client.GetAbsoluteTimeout();
		}
		public void SetHostName(string value)
		{
			try {
				client.Head(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetTimeout returns client.GetConfiguration(). SetHeader, below it, writes a value
		/// through client.SetThreadCulture.
		/// </summary>
		public string GetTimeout()
		{
			return client.GetConfiguration();
		}
		public void SetHeader(string value)
		{
			try {
				client.SetThreadCulture(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads StartTimeoutClock through the SecureTcpClient type of the client; this class
		/// offers no way to write that value.
		/// </summary>
		public int GetBufferSize()
		{
			return ((SecureTcpClient)client).StartTimeoutClock();
		}
		/// <summary>
		/// The cipher code is read through the TransferBase cast, the same type that SetCipherValue
		/// and the constructor write through.
		/// </summary>
		public int GetCipherValue()
		{
			return ((TransferBase)client).GetEncryptionAlgorithm();
		}
		/// <summary>
		/// For example, a stored 8 returns TRIPLE_DES. Anything outside 0 to 12 is reported as a
		/// CryptoException that wraps the PgpException thrown by the default branch.
		/// </summary>
		public string GetCipherName()
		{
			try {
				var value = GetCipherValue();
				switch (value) {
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
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The cast binds the call to the SetEncryptionAlgorithm seen on TransferBase. The uncast
		/// call in SetAclValue binds to the member seen on the client's own type, and the
		/// constructor calls both.
		/// </summary>
		public void SetCipherValue(int value)
		{
			try {
				((TransferBase)client).SetEncryptionAlgorithm(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// This follows the SetAclName pattern. "xsalsa_20" becomes XSALSA_20 and stores 12, while
		/// null and unknown names end in a CryptoException.
		/// </summary>
		public void SetCipherName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "AES":
					SetCipherValue(0);
					break;
				case "BLOWFISH":
					SetCipherValue(1);
					break;
				case "CAST":
					SetCipherValue(2);
					break;
				case "DES":
					SetCipherValue(3);
					break;
				case "IDEA":
					SetCipherValue(4);
					break;
				case "RC2":
					SetCipherValue(5);
					break;
				case "RC4":
					SetCipherValue(6);
					break;
				case "TEA":
					SetCipherValue(7);
					break;
				case "TRIPLE_DES":
					SetCipherValue(8);
					break;
				case "TWOFISH":
					SetCipherValue(9);
					break;
				case "RIJNDAEL":
					SetCipherValue(10);
					break;
				case "CHA_CHA":
					SetCipherValue(11);
					break;
				case "XSALSA_20":
					SetCipherValue(12);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads the encoding name through the SecurityProvider type of the client. SetCipherIv
		/// writes through the TransferBase type's SetEncoding instead.
		/// </summary>
		public string GetCipherMode()
		{
			return ((SecurityProvider)client).GetEncodingName();
		}
		public void SetCipherIv(string value)
		{
			try {
				((TransferBase)client).SetEncoding(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Sets the client's FirewallSettings to null; the cast fixes which SetProxySettings
		/// overload receives the null. The accessors from GetIsEnabled to SetProxyPassword then get
		/// whatever client.GetProxySettings() returns with nothing set.
		/// </summary>
		public void ClearFilter()
		{
			try {
				client.SetProxySettings((FirewallSettings)null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Installs a new FirewallSettings with its default field values, replacing any earlier
		/// object along with everything set on it.
		/// </summary>
		public void ResetFilter()
		{
			try {
				client.SetProxySettings(new FirewallSettings());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The proxy accessors from here to SetProxyPassword each call client.GetProxySettings()
		/// afresh and act on the object it returns. They never keep a reference, so they always
		/// reach the object the client currently holds.
		/// </summary>
		public bool GetIsEnabled()
		{
			return client.GetProxySettings().IsAutoDetect();
		}
		public void SetIsEnabled(bool value)
		{
			try {
				client.GetProxySettings().SetAutoDetect(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetProxyTypeValue()
		{
			return client.GetProxySettings().GetFirewallType();
		}
		/// <summary>
		/// The code table has a gap: 0 to 3 and then 10. A stored 4 through 9 therefore ends in a
		/// CryptoException rather than a name.
		/// </summary>
		public string GetProxyTypeName()
		{
			try {
				var value = GetProxyTypeValue();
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
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Writes the raw code without using the table, so a code with no name, such as 7, is
		/// rejected only if the settings object rejects it.
		/// </summary>
		public void SetProxyTypeValue(int value)
		{
			try {
				client.GetProxySettings().SetFirewallType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// For example, "socks4a" becomes SOCKS4A and stores 10, not 4. "socks4" stores 2.
		/// </summary>
		public void SetProxyTypeName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "NONE":
					SetProxyTypeValue(0);
					break;
				case "TUNNEL":
					SetProxyTypeValue(1);
					break;
				case "SOCKS4":
					SetProxyTypeValue(2);
					break;
				case "SOCKS5":
					SetProxyTypeValue(3);
					break;
				case "SOCKS4A":
					SetProxyTypeValue(10);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetProxyHost()
		{
			return client.GetProxySettings().GetHost();
		}
		public void SetProxyHost(string value)
		{
			try {
				client.GetProxySettings().SetHost(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetProxyUser and SetProxyUser use the settings object's password field. GetProxyPassword
		/// and SetProxyPassword, below, use its user field.
		/// </summary>
		public string GetProxyUser()
		{
			return client.GetProxySettings().GetPassword();
		}
		public void SetProxyUser(string value)
		{
			try {
				client.GetProxySettings().SetPassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetProxyPort()
		{
			return client.GetProxySettings().GetPort();
		}
		/// <summary>
		/// The port goes to SetPort unchanged; this method does no range check.
		/// </summary>
		public void SetProxyPort(int value)
		{
			try {
				client.GetProxySettings().SetPort(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetProxyPassword()
		{
			return client.GetProxySettings().GetUser();
		}
		public void SetProxyPassword(string value)
		{
			try {
				client.GetProxySettings().SetUser(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetRedirectValue()
		{
			return client.GetFollowRedirects();
		}
		/// <summary>
		/// Only 0, 1 and 2 have names here, and any other stored value ends in a CryptoException.
		/// </summary>
		public string GetRedirectName()
		{
			try {
				var value = GetRedirectValue();
				switch (value) {
				case 0:
					return "NEVER";
				case 1:
					return "ALWAYS";
				case 2:
					return "SAME_SCHEME";
				default:
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetRedirectValue(int value)
		{
			try {
				client.SetFollowRedirects(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// For example, "same_scheme" stores 2. The name is upper-cased first, so mixed case is
		/// accepted.
		/// </summary>
		public void SetRedirectName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "NEVER":
					SetRedirectValue(0);
					break;
				case "ALWAYS":
					SetRedirectValue(1);
					break;
				case "SAME_SCHEME":
					SetRedirectValue(2);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns IsIdle() from the HttpRequestClient type of the client; this class offers no way
		/// to change it.
		/// </summary>
		public bool IsStreaming()
		{
			return ((HttpRequestClient)client).IsIdle();
		}
		/// <summary>
		/// The tag is read through the TransferBase type's IsWindowsPlatform and written through
		/// its ApplyConfig, the call the constructor makes with an empty string.
		/// </summary>
		public string GetTag()
		{
			return ((TransferBase)client).IsWindowsPlatform();
		}
		public void SetTag(string value)
		{
			try {
				((TransferBase)client).ApplyConfig(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The metadata string is the client's local host value, held by GetLocalHost and
		/// SetLocalHost.
		/// </summary>
		public string GetMetadata()
		{
			return client.GetLocalHost();
		}
		public void SetMetadata(string value)
		{
			try {
				client.SetLocalHost(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// All the custom header methods use the list from client.GetMetadataEntries(). RemoveAt,
		/// Clear and Add act on that list directly and sit outside any PgpException handler, so
		/// their exceptions reach the caller unchanged.
		/// </summary>
		public void RemoveCustomHeaderAt(int index)
		{
			client.GetMetadataEntries().RemoveAt(index);
		}
		public void ClearCustomHeaders()
		{
			client.GetMetadataEntries().Clear();
		}
		/// <summary>
		/// Adds a CloudMetaHeader made by its parameterless constructor. Its name and value can
		/// then be set at index GetCustomHeaderCount() - 1; for example, after adding to an empty
		/// list, that index is 0.
		/// </summary>
		public void AddCustomHeader()
		{
			client.GetMetadataEntries().Add(new CloudMetaHeader());
		}
		public void AddCustomHeader(string name, string value)
		{
			client.GetMetadataEntries().Add(new CloudMetaHeader(name, value));
		}
		public int GetCustomHeaderCount()
		{
			return client.GetMetadataEntries().Count;
		}
		/// <summary>
		/// A header's name is the element's GetMetaValue and is set through ParseMetaHeader. Its
		/// value is GetContentType and is set through SetContentType.
		/// </summary>
		public string GetCustomHeaderName(int index)
		{
			return ((CloudMetaHeader)client.GetMetadataEntries()[index]).GetMetaValue();
		}
		public void SetCustomHeaderName(int index, string value)
		{
			try {
				((CloudMetaHeader)client.GetMetadataEntries()[index]).ParseMetaHeader(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetCustomHeaderValue(int index)
		{
			return ((CloudMetaHeader)client.GetMetadataEntries()[index]).GetContentType();
		}
		public void SetCustomHeaderValue(int index, string value)
		{
			try {
				((CloudMetaHeader)client.GetMetadataEntries()[index]).SetContentType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Content written by any of the three setters below, which all go through
		/// WriteRecordedData, is read back here.
		/// </summary>
		public byte[] GetContentBytes()
		{
			return client.GetContentBytes();
		}
		/// <summary>
		/// Unlike the certificate byte setters, this passes the caller's own array without a Clone.
		/// </summary>
		public void SetContentBytes(byte[] value)
		{
			try {
				client.WriteRecordedData(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Only the offset and count range is handed on, as the array StringHelper.CopyRange
		/// returns for it.
		/// </summary>
		public void SetContentSegment(byte[] buffer, int offset, int count)
		{
			try {
				client.WriteRecordedData(StringHelper.CopyRange(buffer, offset, count));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The text is converted to bytes using the encoding name that client.GetEncodingName()
		/// returns at this moment. That name must be in place before the text is set, because
		/// changing it later does not re-encode content already stored.
		/// </summary>
		public void SetContentText(string value)
		{
			try {
				client.WriteRecordedData(TextEncoder.GetBytes(value, client.GetEncodingName()));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The content type is read with client.GetDelimiter() but written through
		/// client.SetEncoding.
		/// </summary>
		public string GetContentType()
		{
			return client.GetDelimiter();
		}
		public void SetContentType(string value)
		{
			try {
				client.SetEncoding(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Cache control is read with GetListMarker and written with PassThrough.
		/// </summary>
		public string GetCacheControl()
		{
			return client.GetListMarker();
		}
		public void SetCacheControl(string value)
		{
			try {
				client.PassThrough(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Content disposition is held by the client's GetEncodingType and SetEncodingType.
		/// </summary>
		public string GetContentDisposition()
		{
			return client.GetEncodingType();
		}
		public void SetContentDisposition(string value)
		{
			try {
				client.SetEncodingType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The grant methods use the list from client.GetObjectEntries(). Every element they add or
		/// read is a ConfigRecord, and the index-based calls are not bounds-checked here.
		/// </summary>
		public void RemoveGrantAt(int index)
		{
			client.GetObjectEntries().RemoveAt(index);
		}
		public void ClearGrants()
		{
			client.GetObjectEntries().Clear();
		}
		/// <summary>
		/// Adds a ConfigRecord with no arguments. AddGrantWithId passes one string to its
		/// constructor, and AddGrantDetailed passes all seven values in the order they arrive.
		/// </summary>
		public void AddGrant()
		{
			client.GetObjectEntries().Add(new ConfigRecord());
		}
		public void AddGrantWithId(string value)
		{
			client.GetObjectEntries().Add(new ConfigRecord(value));
		}
		public void AddGrantDetailed(string first, string second, long size, string third, string fourth, string fifth, string sixth)
		{
			client.GetObjectEntries().Add(new ConfigRecord(first, second, size, third, fourth, fifth, sixth));
		}
		public int GetGrantCount()
		{
			return client.GetObjectEntries().Count;
		}
		/// <summary>
		/// The grant getters read fields of the ConfigRecord at index: GetIsEnabled, GetKeyValue,
		/// the numbered labels, GetIsDefault and GetSizeLimit.
		/// </summary>
		public bool IsGrantPermitted(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetIsEnabled();
		}
		public string GetGrantId(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetKeyValue();
		}
		public string GetGrantDisplayName(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetFirstLabel();
		}
		public bool GetGrantIsOwner(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetIsDefault();
		}
		public string GetGrantType(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetSecondLabel();
		}
		/// <summary>
		/// Only the second label can be changed after a grant is added. An out-of-range index or a
		/// wrong element type raises an exception other than PgpException, which passes through
		/// unwrapped.
		/// </summary>
		public void SetGrantType(int index, string value)
		{
			try {
				((ConfigRecord)client.GetObjectEntries()[index]).SetSecondLabel(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetGrantEmail(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetThirdLabel();
		}
		public string GetGrantCanonicalId(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetFourthLabel();
		}
		public long GetGrantSize(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetSizeLimit();
		}
		public string GetGrantTimestamp(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetFifthLabel();
		}
		public string GetGrantUserName(int index)
		{
			return ((ConfigRecord)client.GetObjectEntries()[index]).GetSixthLabel();
		}
		/// <summary>
		/// The remote directory is the client's raw headers string, read by GetRawHeaders and
		/// written by SetRawHeaders.
		/// </summary>
		public string GetRemoteDirectory()
		{
			return client.GetRawHeaders();
		}
		public void SetRemoteDirectory(string value)
		{
			try {
				client.SetRawHeaders(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Read through the TransferBase type's GetOverwrite and written through the client's own
		/// SetOverwrite; the constructor starts it at false.
		/// </summary>
		public bool GetIsSecure()
		{
			return ((TransferBase)client).GetOverwrite();
		}
		public void SetIsSecure(bool value)
		{
			try {
				client.SetOverwrite(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The policy accessors index into client.GetRequestHeaders() and cast each element to
		/// TextAccumulator. Count and indexes follow that list as the client keeps it.
		/// </summary>
		public int GetPolicyCount()
		{
			return client.GetRequestHeaders().Count;
		}
		/// <summary>
		/// A policy's name is the element's prefix and its value is the element's content; both
		/// setters wrap a PgpException.
		/// </summary>
		public string GetPolicyName(int index)
		{
			return ((TextAccumulator)client.GetRequestHeaders()[index]).GetPrefix();
		}
		public void SetPolicyName(int index, string value)
		{
			try {
				((TextAccumulator)client.GetRequestHeaders()[index]).SetPrefix(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPolicyValue(int index)
		{
			return ((TextAccumulator)client.GetRequestHeaders()[index]).GetContent();
		}
		public void SetPolicyValue(int index, string value)
		{
			try {
				((TextAccumulator)client.GetRequestHeaders()[index]).SetContent(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The storage class is the client's project id, which the constructor starts as an empty
		/// string.
		/// </summary>
		public string GetStorageClass()
		{
			return client.GetProjectId();
		}
		public void SetStorageClass(string value)
		{
			try {
				client.SetProjectId(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Sets the ProxySettings object to null; the cast picks this SetProxySettings overload
		/// rather than the FirewallSettings one used by ClearFilter and ResetFilter.
		/// </summary>
		public void ClearPermissions()
		{
			try {
				client.SetProxySettings((ProxySettings)null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Each AddPermission form builds a fresh ProxySettings from its arguments and passes it to
		/// SetProxySettings. The three forms take none, host and port, or host, port, user and
		/// password.
		/// </summary>
		public void AddPermission()
		{
			try {
				client.SetProxySettings(new ProxySettings());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void AddPermission(string host, int port)
		{
			try {
				client.SetProxySettings(new ProxySettings(host, port));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void AddPermissionDetailed(string host, int port, string user, string password)
		{
			try {
				client.SetProxySettings(new ProxySettings(host, port, user, password));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The authentication accessors through SetAuthSchemeName act on the object from
		/// client.GetProxySettings2(), which is fetched again on every call.
		/// </summary>
		public int GetAuthenticationValue()
		{
			return client.GetProxySettings2().GetSchemeIndex();
		}
		/// <summary>
		/// Codes 0 to 5 map to BASIC, DIGEST, PROPRIETARY, NONE, NTLM and NEGOTIATE. NONE is 3
		/// here, while in the proxy type table NONE is 0.
		/// </summary>
		public string GetAuthenticationName()
		{
			try {
				var value = GetAuthenticationValue();
				switch (value) {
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
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetAuthenticationValue(int value)
		{
			try {
				client.GetProxySettings2().SetSchemeIndex(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// For example, "ntlm" becomes NTLM and stores 4. A null or unknown name ends in a
		/// CryptoException.
		/// </summary>
		public void SetAuthenticationName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "BASIC":
					SetAuthenticationValue(0);
					break;
				case "DIGEST":
					SetAuthenticationValue(1);
					break;
				case "PROPRIETARY":
					SetAuthenticationValue(2);
					break;
				case "NONE":
					SetAuthenticationValue(3);
					break;
				case "NTLM":
					SetAuthenticationValue(4);
					break;
				case "NEGOTIATE":
					SetAuthenticationValue(5);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// This flag is the second settings object's auto-detect value, held by IsAutoDetect and
		/// SetAutoDetect.
		/// </summary>
		public bool GetIsAuthRequired()
		{
			return client.GetProxySettings2().IsAutoDetect();
		}
		public void SetIsAuthRequired(bool value)
		{
			try {
				client.GetProxySettings2().SetAutoDetect(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The realm uses that object's password field, the delay uses its port and the domain uses
		/// its host.
		/// </summary>
		public string GetAuthRealm()
		{
			return client.GetProxySettings2().GetPassword();
		}
		public void SetAuthRealm(string value)
		{
			try {
				client.GetProxySettings2().SetPassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetAuthDelay()
		{
			return client.GetProxySettings2().GetPort();
		}
		public void SetAuthDelay(int value)
		{
			try {
				client.GetProxySettings2().SetPort(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetAuthDomain()
		{
			return client.GetProxySettings2().GetHost();
		}
		public void SetAuthDomain(string value)
		{
			try {
				client.GetProxySettings2().SetHost(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the settings object's GetAuthType code, which GetRetryModeName names as 0
		/// AUTOMATIC, 1 ALWAYS, 2 NEVER or 3 TUNNEL.
		/// </summary>
		public int GetRetryCount()
		{
			return client.GetProxySettings2().GetAuthType();
		}
		public string GetRetryModeName()
		{
			try {
				var value = GetRetryCount();
				switch (value) {
				case 0:
					return "AUTOMATIC";
				case 1:
					return "ALWAYS";
				case 2:
					return "NEVER";
				case 3:
					return "TUNNEL";
				default:
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Writes the code through SetAuthType. SetRetryModeName turns a name into 0 to 3 and calls
		/// this method.
		/// </summary>
		public void SetRetryMode(int value)
		{
			try {
				client.GetProxySettings2().SetAuthType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetRetryModeName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "AUTOMATIC":
					SetRetryMode(0);
					break;
				case "ALWAYS":
					SetRetryMode(1);
					break;
				case "NEVER":
					SetRetryMode(2);
					break;
				case "TUNNEL":
					SetRetryMode(3);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The scheme text is the second settings object's user name, held by GetUserName and
		/// SetUserName.
		/// </summary>
		public string GetAuthScheme()
		{
			return client.GetProxySettings2().GetUserName();
		}
		public void SetAuthSchemeName(string value)
		{
			try {
				client.GetProxySettings2().SetUserName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The extra entries live in the list from client.GetQueryParams(), and each element is a
		/// SortKey with a key part and a value part.
		/// </summary>
		public void RemoveExtraAt(int index)
		{
			client.GetQueryParams().RemoveAt(index);
		}
		public void ClearExtras()
		{
			client.GetQueryParams().Clear();
		}
		public void AddExtra()
		{
			client.GetQueryParams().Add(new SortKey());
		}
		/// <summary>
		/// Builds the SortKey here from key and value. RenameRemoteFile, by contrast, hands its
		/// pair to client.AddQueryParam.
		/// </summary>
		public void AddExtra(string key, string value)
		{
			client.GetQueryParams().Add(new SortKey(key, value));
		}
		public int GetExtraCount()
		{
			return client.GetQueryParams().Count;
		}
		public string GetExtraKey(int index)
		{
			return ((SortKey)client.GetQueryParams()[index]).GetKeyPart();
		}
		public void SetExtraKey(int index, string value)
		{
			try {
				((SortKey)client.GetQueryParams()[index]).SetKeyPart(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetExtraValue(int index)
		{
			return ((SortKey)client.GetQueryParams()[index]).GetValuePart();
		}
		public void SetExtraValue(int index, string value)
		{
			try {
				((SortKey)client.GetQueryParams()[index]).SetValuePart(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The request id is the client's object key, held by GetObjectKey and SetObjectKey.
		/// </summary>
		public string GetRequestId()
		{
			return client.GetObjectKey();
		}
		public void SetRequestId(string value)
		{
			try {
				client.SetObjectKey(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The signature is the client's region, which the constructor sets to "us".
		/// </summary>
		public string GetSignature()
		{
			return client.GetRegion();
		}
		public void SetSignature(string value)
		{
			try {
				client.SetRegion(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passing null clears the certificate. The GetTrustedCertificate() getters then depend on
		/// what the client returns when none is set.
		/// </summary>
		public void ClearCertificate()
		{
			try {
				client.SetTrustedCertificate(null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Installs a new CertificateManager2 made with no arguments as the trusted certificate.
		/// The setters after this one build it from a path, from bytes, or from a store type with a
		/// store, password and subject or encoded data.
		/// </summary>
		public void SetEmptyCertificate()
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificatePath(string value)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The array is cloned first, so later changes to the caller's array do not reach the
		/// certificate; a null array is passed on as null.
		/// </summary>
		public void SetCertificateBytes(byte[] value)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2((value != null) ? ((byte[])value.Clone()) : null));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The store is a string here and is passed as given. The byte-array overloads further down
		/// clone their arrays the same way SetCertificateBytes does.
		/// </summary>
		public void SetCertificateCredentials(int storeType, string store, string password, string subject)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateCredentialsFull(int storeType, string store, string password, string subject, string configuration)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateKeyBytes(int storeType, string store, string password, byte[] encoded)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, ((encoded != null) ? ((byte[])encoded.Clone()) : null)));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Both byte arrays in these overloads are cloned separately, and each one that is null
		/// stays null.
		/// </summary>
		public void SetCertificateKeyData(int storeType, byte[] store, string password, string subject)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateKeyDataFull(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, configuration));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateRawData(int storeType, byte[] store, string password, byte[] encoded)
		{
			try {
				client.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, ((encoded != null) ? ((byte[])encoded.Clone()) : null)));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The methods from here to GetPrivateKeyPolicy act on whichever object
		/// client.GetTrustedCertificate() returns at each call, not on a kept reference.
		/// </summary>
		public string GetPrivateKeyText()
		{
			return client.GetTrustedCertificate().GetNotAfter();
		}
		/// <summary>
		/// The text comes from GetNotAfter and the bytes from GetPublicBytes; the byte and text
		/// setters below write through SetKeyData.
		/// </summary>
		public byte[] GetPrivateKeyBytes()
		{
			return client.GetTrustedCertificate().GetPublicBytes();
		}
		public void SetPrivateKeyBytes(byte[] value)
		{
			try {
				client.GetTrustedCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Only the offset and count range, as StringHelper.CopyRange returns it, reaches
		/// SetKeyData.
		/// </summary>
		public void SetPrivateKeySegment(byte[] buffer, int offset, int count)
		{
			try {
				client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, count));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The text is converted by StringHelper.GetLatin1Bytes before being stored as key data. A
		/// null string is passed to it as is.
		/// </summary>
		public void SetPrivateKeyText(string value)
		{
			// No encoding name is taken from the client here, unlike SetContentText.
			try {
				client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPrivateKeyFormat()
		{
			return client.GetTrustedCertificate().GetNotBefore();
		}
		public string GetPrivateKeyFile()
		{
			return client.GetTrustedCertificate().GetExtKeyUsage();
		}
		public void SetPrivateKeyFile(string value)
		{
			try {
				client.GetTrustedCertificate().SetExtKeyUsage(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The passphrase getter returns the certificate object's GetMd5Fingerprint result, and the
		/// comment getter returns GetCommonName.
		/// </summary>
		public string GetPrivateKeyPassphrase()
		{
			return client.GetTrustedCertificate().GetMd5Fingerprint();
		}
		public string GetPrivateKeyComment()
		{
			return client.GetTrustedCertificate().GetCommonName();
		}
		public string GetPrivateKeyAlgorithm()
		{
			return client.GetTrustedCertificate().GetPrivateKeyExport();
		}
		/// <summary>
		/// Returns HasPrivateKey() from the trusted certificate object.
		/// </summary>
		public bool GetPrivateKeyIsEncrypted()
		{
			return client.GetTrustedCertificate().HasPrivateKey();
		}
		public string GetPrivateKeyCurve()
		{
			return client.GetTrustedCertificate().GetPrivateKeyInfo();
		}
		public string GetPrivateKeyParameters()
		{
			return client.GetTrustedCertificate().GetPrivateKeyExportXml();
		}
		public string GetPrivateKeyPath()
		{
			return client.GetTrustedCertificate().GetKeyAlgorithmName();
		}
		/// <summary>
		/// The path is read with GetKeyAlgorithmName but written with SetStorePasswordIfOpen, so
		/// the write reaches a different member from the one the read comes from.
		/// </summary>
		public void SetPrivateKeyPath(string value)
		{
			try {
				client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetPrivateKeySize()
		{
			return client.GetTrustedCertificate().GetVersion();
		}
		public string GetPrivateKeyUsage()
		{
			return client.GetTrustedCertificate().GetSerialNumber();
		}
		public string GetPrivateKeyOwner()
		{
			return client.GetTrustedCertificate().GetSignature();
		}
		/// <summary>
		/// The Data accessors use GetCertData and SetCertData. The Bytes accessors above use
		/// GetPublicBytes and SetKeyData instead.
		/// </summary>
		public byte[] GetPrivateKeyData()
		{
			return client.GetTrustedCertificate().GetCertData();
		}
		public void SetPrivateKeyData(byte[] value)
		{
			try {
				client.GetTrustedCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPrivateKeyDataSegment(byte[] buffer, int offset, int count)
		{
			try {
				client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, count));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPrivateKeyDataText(string value)
		{
			try {
				client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The hash is the certificate object's store password, held by GetStorePassword and
		/// SetStorePassword.
		/// </summary>
		public string GetPrivateKeyHash()
		{
			return client.GetTrustedCertificate().GetStorePassword();
		}
		public void SetPrivateKeyHash(string value)
		{
			try {
				client.GetTrustedCertificate().SetStorePassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetPrivateKeyTypeValue()
		{
			return client.GetTrustedCertificate().GetStoreType();
		}
		/// <summary>
		/// Codes run from 0 to 22 with no gaps, plus 99 for AUTO. For example, 6 gives PEMKEY_FILE,
		/// while a stored 23 or 50 ends in a CryptoException.
		/// </summary>
		public string GetPrivateKeyTypeName()
		{
			try {
				var value = GetPrivateKeyTypeValue();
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
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPrivateKeyTypeValue(int value)
		{
			try {
				client.GetTrustedCertificate().SetStoreType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// For example, "jwkblob" becomes JWKBLOB and stores 19. The same table is used again for
		/// the public key and certificate type methods below.
		/// </summary>
		public void SetPrivateKeyTypeName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "USER":
					SetPrivateKeyTypeValue(0);
					break;
				case "MACHINE":
					SetPrivateKeyTypeValue(1);
					break;
				case "PFXFILE":
					SetPrivateKeyTypeValue(2);
					break;
				case "PFXBLOB":
					SetPrivateKeyTypeValue(3);
					break;
				case "JKSFILE":
					SetPrivateKeyTypeValue(4);
					break;
				case "JKSBLOB":
					SetPrivateKeyTypeValue(5);
					break;
				case "PEMKEY_FILE":
					SetPrivateKeyTypeValue(6);
					break;
				case "PEMKEY_BLOB":
					SetPrivateKeyTypeValue(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetPrivateKeyTypeValue(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetPrivateKeyTypeValue(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetPrivateKeyTypeValue(10);
					break;
				case "P7BFILE":
					SetPrivateKeyTypeValue(11);
					break;
				case "P7BBLOB":
					SetPrivateKeyTypeValue(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetPrivateKeyTypeValue(13);
					break;
				case "PPKFILE":
					SetPrivateKeyTypeValue(14);
					break;
				case "PPKBLOB":
					SetPrivateKeyTypeValue(15);
					break;
				case "XMLFILE":
					SetPrivateKeyTypeValue(16);
					break;
				case "XMLBLOB":
					SetPrivateKeyTypeValue(17);
					break;
				case "JWKFILE":
					SetPrivateKeyTypeValue(18);
					break;
				case "JWKBLOB":
					SetPrivateKeyTypeValue(19);
					break;
				case "SECURITY_KEY":
					SetPrivateKeyTypeValue(20);
					break;
				case "BCFKSFILE":
					SetPrivateKeyTypeValue(21);
					break;
				case "BCFKSBLOB":
					SetPrivateKeyTypeValue(22);
					break;
				case "AUTO":
					SetPrivateKeyTypeValue(99);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The fingerprint is read with GetSubjectNameText and written with SetKeyAlias.
		/// </summary>
		public string GetPrivateKeyFingerprint()
		{
			return client.GetTrustedCertificate().GetSubjectNameText();
		}
		public void SetPrivateKeyFingerprint(string value)
		{
			try {
				client.GetTrustedCertificate().SetKeyAlias(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPrivateKeyAlias()
		{
			return client.GetTrustedCertificate().GetSubjectAltNames();
		}
		public string GetPrivateKeyStore()
		{
			return client.GetTrustedCertificate().GetSubjectKeyHash();
		}
		public string GetPrivateKeySubject()
		{
			return client.GetTrustedCertificate().GetSubjectText();
		}
		public string GetPrivateKeyIssuer()
		{
			return client.GetTrustedCertificate().GetIssuerHash();
		}
		public string GetPrivateKeySerial()
		{
			return client.GetTrustedCertificate().GetKeyUsageName();
		}
		public void SetPrivateKeySerial(string value)
		{
			try {
				client.GetTrustedCertificate().SetKeyUsageName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Expiry is an int read from GetKeyUsageFlags and written with SetKeyUsageFlags.
		/// </summary>
		public int GetPrivateKeyExpiry()
		{
			return client.GetTrustedCertificate().GetKeyUsageFlags();
		}
		public void SetPrivateKeyExpiry(int value)
		{
			try {
				client.GetTrustedCertificate().SetKeyUsageFlags(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPrivateKeyPolicy()
		{
			return client.GetTrustedCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// The public key methods follow the private key ones but use the client's server
		/// certificate. Clear sets it to null, the SetPublicKey builders install a new
		/// CertificateManager2, and the getters after them act on client.GetServerCertificate().
		/// </summary>
		public void ClearPublicKey()
		{
			try {
				client.SetServerCertificate(null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetEmptyPublicKey()
		{
			try {
				client.SetServerCertificate(new CertificateManager2());
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyPath(string value)
		{
			try {
				client.SetServerCertificate(new CertificateManager2(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The array is cloned first, so the caller's array stays independent of the server
		/// certificate; a null array stays null.
		/// </summary>
		public void SetPublicKeyBytes(byte[] value)
		{
			try {
				client.SetServerCertificate(new CertificateManager2((value != null) ? ((byte[])value.Clone()) : null));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyCredentials(int storeType, string store, string password, string subject)
		{
			try {
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyCredentialsFull(int storeType, string store, string password, string subject, string configuration)
		{
			try {
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyRawBytes(int storeType, string store, string password, byte[] encoded)
		{
			try {
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, ((encoded != null) ? ((byte[])encoded.Clone()) : null)));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyData(int storeType, byte[] store, string password, string subject)
		{
			try {
				client.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyDataFull(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try {
				client.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, configuration));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyRawData(int storeType, byte[] store, string password, byte[] encoded)
		{
			try {
				client.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, ((encoded != null) ? ((byte[])encoded.Clone()) : null)));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// These getters and setters fetch client.GetServerCertificate() on every call, so they
		/// follow whichever object was installed last.
		/// </summary>
		public string GetPublicKeyText()
		{
			return client.GetServerCertificate().GetNotAfter();
		}
		public byte[] GetPublicKeyBytes()
		{
			return client.GetServerCertificate().GetPublicBytes();
		}
		public void SetPublicKeyBytesValue(byte[] value)
		{
			try {
				client.GetServerCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeySegment(byte[] buffer, int offset, int count)
		{
			try {
				client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, count));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyTextValue(string value)
		{
			try {
				client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPublicKeyFormat()
		{
			return client.GetServerCertificate().GetNotBefore();
		}
		public string GetPublicKeyFile()
		{
			return client.GetServerCertificate().GetExtKeyUsage();
		}
		public void SetPublicKeyFile(string value)
		{
			try {
				client.GetServerCertificate().SetExtKeyUsage(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPublicKeyPassphrase()
		{
			return client.GetServerCertificate().GetMd5Fingerprint();
		}
		public string GetPublicKeyComment()
		{
			return client.GetServerCertificate().GetCommonName();
		}
		public string GetPublicKeyAlgorithm()
		{
			return client.GetServerCertificate().GetPrivateKeyExport();
		}
		public bool GetPublicKeyIsEncrypted()
		{
			return client.GetServerCertificate().HasPrivateKey();
		}
		public string GetPublicKeyCurve()
		{
			return client.GetServerCertificate().GetPrivateKeyInfo();
		}
		public string GetPublicKeyParameters()
		{
			return client.GetServerCertificate().GetPrivateKeyExportXml();
		}
		public string GetPublicKeyPath()
		{
			return client.GetServerCertificate().GetKeyAlgorithmName();
		}
		public void SetPublicKeyPathValue(string value)
		{
			try {
				client.GetServerCertificate().SetStorePasswordIfOpen(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetPublicKeySize()
		{
			return client.GetServerCertificate().GetVersion();
		}
		public string GetPublicKeyUsage()
		{
			return client.GetServerCertificate().GetSerialNumber();
		}
		public string GetPublicKeyOwner()
		{
			return client.GetServerCertificate().GetSignature();
		}
		public byte[] GetPublicKeyData()
		{
			return client.GetServerCertificate().GetCertData();
		}
		public void SetPublicKeyDataBytes(byte[] value)
		{
			try {
				client.GetServerCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyDataSegment(byte[] buffer, int offset, int count)
		{
			try {
				client.GetServerCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, count));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyDataText(string value)
		{
			try {
				client.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPublicKeyHash()
		{
			return client.GetServerCertificate().GetStorePassword();
		}
		public void SetPublicKeyHashValue(string value)
		{
			try {
				client.GetServerCertificate().SetStorePassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetPublicKeyTypeValue()
		{
			return client.GetServerCertificate().GetStoreType();
		}
		/// <summary>
		/// This is the same code table as GetPrivateKeyTypeName: 0 to 22 plus 99, with every other
		/// value ending in a CryptoException.
		/// </summary>
		public string GetPublicKeyTypeName()
		{
			try {
				var value = GetPublicKeyTypeValue();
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
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetPublicKeyTypeValue(int value)
		{
			try {
				client.GetServerCertificate().SetStoreType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// For example, "ppkfile" stores 14, and "auto" stores 99.
		/// </summary>
		public void SetPublicKeyTypeName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
				case "USER":
					SetPublicKeyTypeValue(0);
					break;
				case "MACHINE":
					SetPublicKeyTypeValue(1);
					break;
				case "PFXFILE":
					SetPublicKeyTypeValue(2);
					break;
				case "PFXBLOB":
					SetPublicKeyTypeValue(3);
					break;
				case "JKSFILE":
					SetPublicKeyTypeValue(4);
					break;
				case "JKSBLOB":
					SetPublicKeyTypeValue(5);
					break;
				case "PEMKEY_FILE":
					SetPublicKeyTypeValue(6);
					break;
				case "PEMKEY_BLOB":
					SetPublicKeyTypeValue(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetPublicKeyTypeValue(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetPublicKeyTypeValue(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetPublicKeyTypeValue(10);
					break;
				case "P7BFILE":
					SetPublicKeyTypeValue(11);
					break;
				case "P7BBLOB":
					SetPublicKeyTypeValue(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetPublicKeyTypeValue(13);
					break;
				case "PPKFILE":
					SetPublicKeyTypeValue(14);
					break;
				case "PPKBLOB":
					SetPublicKeyTypeValue(15);
					break;
				case "XMLFILE":
					SetPublicKeyTypeValue(16);
					break;
				case "XMLBLOB":
					SetPublicKeyTypeValue(17);
					break;
				case "JWKFILE":
					SetPublicKeyTypeValue(18);
					break;
				case "JWKBLOB":
					SetPublicKeyTypeValue(19);
					break;
				case "SECURITY_KEY":
					SetPublicKeyTypeValue(20);
					break;
				case "BCFKSFILE":
					SetPublicKeyTypeValue(21);
					break;
				case "BCFKSBLOB":
					SetPublicKeyTypeValue(22);
					break;
				case "AUTO":
					SetPublicKeyTypeValue(99);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPublicKeyFingerprint()
		{
			return client.GetServerCertificate().GetSubjectNameText();
		}
		public void SetPublicKeyFingerprint(string value)
		{
			try {
				client.GetServerCertificate().SetKeyAlias(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPublicKeyAlias()
		{
			return client.GetServerCertificate().GetSubjectAltNames();
		}
		public string GetPublicKeyStore()
		{
			return client.GetServerCertificate().GetSubjectKeyHash();
		}
		public string GetPublicKeySubject()
		{
			return client.GetServerCertificate().GetSubjectText();
		}
		public string GetPublicKeyIssuer()
		{
			return client.GetServerCertificate().GetIssuerHash();
		}
		public string GetPublicKeySerial()
		{
			return client.GetServerCertificate().GetKeyUsageName();
		}
		public void SetPublicKeySerialValue(string value)
		{
			try {
				client.GetServerCertificate().SetKeyUsageName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetPublicKeyExpiry()
		{
			return client.GetServerCertificate().GetKeyUsageFlags();
		}
		public void SetPublicKeyExpiryValue(int value)
		{
			try {
				client.GetServerCertificate().SetKeyUsageFlags(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetPublicKeyPolicy()
		{
			return client.GetServerCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// These read through GetPeerCertificate(), which is a separate object from both
		/// GetTrustedCertificate() and the server certificate.
		/// </summary>
		public string GetCertificateText()
		{
			// These methods act on client.GetRemoteCertificate(). This class never replaces that
			// object; it only reads it and changes its fields.
			return client.GetRemoteCertificate().GetNotAfter();
		}
		public byte[] GetCertificateBytes()
		{
			return client.GetRemoteCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Cloning keeps the caller's array separate from the remote certificate's key data, and
		/// null passes through as null.
		/// </summary>
		public void SetCertificateBytesValue(byte[] value)
		{
			try {
				client.GetRemoteCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateSegment(byte[] buffer, int offset, int count)
		{
			try {
				client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, count));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateTextValue(string value)
		{
			try {
				client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetCertificateFormat()
		{
			return client.GetRemoteCertificate().GetNotBefore();
		}
		public string GetCertificateFile()
		{
			return client.GetRemoteCertificate().GetExtKeyUsage();
		}
		public void SetCertificateFile(string value)
		{
			try {
				client.GetRemoteCertificate().SetExtKeyUsage(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetCertificatePassphrase()
		{
			return client.GetRemoteCertificate().GetMd5Fingerprint();
		}
		public string GetCertificateComment()
		{
			return client.GetRemoteCertificate().GetCommonName();
		}
		public string GetCertificateAlgorithm()
		{
			return client.GetRemoteCertificate().GetPrivateKeyExport();
		}
		public bool GetCertificateIsEncrypted()
		{
			return client.GetRemoteCertificate().HasPrivateKey();
		}
		public string GetCertificateCurve()
		{
			return client.GetRemoteCertificate().GetPrivateKeyInfo();
		}
		public string GetCertificateParameters()
		{
			return client.GetRemoteCertificate().GetPrivateKeyExportXml();
		}
		public string GetCertificatePath()
		{
			return client.GetRemoteCertificate().GetKeyAlgorithmName();
		}
		public void SetCertificatePathValue(string value)
		{
			try {
				client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetCertificateSize()
		{
			return client.GetRemoteCertificate().GetVersion();
		}
		public string GetCertificateUsage()
		{
			return client.GetRemoteCertificate().GetSerialNumber();
		}
		public string GetCertificateOwner()
		{
			return client.GetRemoteCertificate().GetSignature();
		}
		public byte[] GetCertificateData()
		{
			return client.GetRemoteCertificate().GetCertData();
		}
		public void SetCertificateDataBytes(byte[] value)
		{
			try {
				client.GetRemoteCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateDataSegment(byte[] buffer, int offset, int count)
		{
			try {
				client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, count));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateDataText(string value)
		{
			try {
				client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetCertificateHash()
		{
			return client.GetRemoteCertificate().GetStorePassword();
		}
		public void SetCertificateHashValue(string value)
		{
			try {
				client.GetRemoteCertificate().SetStorePassword(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetCertificateTypeValue()
		{
			return client.GetRemoteCertificate().GetStoreType();
		}
		/// <summary>
		/// This is the same code table again: 0 to 22 plus 99 for AUTO.
		/// </summary>
		public string GetCertificateTypeName()
		{
			try {
				var value = GetCertificateTypeValue();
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
					throw new PgpException("The Enum value \'" + value.ToString() + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateTypeValue(int value)
		{
			try {
				client.GetRemoteCertificate().SetStoreType(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetCertificateTypeName(string value)
		{
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				// For example, "p7bfile" becomes P7BFILE and stores 11.
				switch (value.ToUpper()) {
				case "USER":
					SetCertificateTypeValue(0);
					break;
				case "MACHINE":
					SetCertificateTypeValue(1);
					break;
				case "PFXFILE":
					SetCertificateTypeValue(2);
					break;
				case "PFXBLOB":
					SetCertificateTypeValue(3);
					break;
				case "JKSFILE":
					SetCertificateTypeValue(4);
					break;
				case "JKSBLOB":
					SetCertificateTypeValue(5);
					break;
				case "PEMKEY_FILE":
					SetCertificateTypeValue(6);
					break;
				case "PEMKEY_BLOB":
					SetCertificateTypeValue(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetCertificateTypeValue(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetCertificateTypeValue(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetCertificateTypeValue(10);
					break;
				case "P7BFILE":
					SetCertificateTypeValue(11);
					break;
				case "P7BBLOB":
					SetCertificateTypeValue(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetCertificateTypeValue(13);
					break;
				case "PPKFILE":
					SetCertificateTypeValue(14);
					break;
				case "PPKBLOB":
					SetCertificateTypeValue(15);
					break;
				case "XMLFILE":
					SetCertificateTypeValue(16);
					break;
				case "XMLBLOB":
					SetCertificateTypeValue(17);
					break;
				case "JWKFILE":
					SetCertificateTypeValue(18);
					break;
				case "JWKBLOB":
					SetCertificateTypeValue(19);
					break;
				case "SECURITY_KEY":
					SetCertificateTypeValue(20);
					break;
				case "BCFKSFILE":
					SetCertificateTypeValue(21);
					break;
				case "BCFKSBLOB":
					SetCertificateTypeValue(22);
					break;
				case "AUTO":
					SetCertificateTypeValue(99);
					break;
				default:
					throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
				}
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetCertificateFingerprint()
		{
			return client.GetRemoteCertificate().GetSubjectNameText();
		}
		public void SetCertificateFingerprint(string value)
		{
			try {
				client.GetRemoteCertificate().SetKeyAlias(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetCertificateAlias()
		{
			return client.GetRemoteCertificate().GetSubjectAltNames();
		}
		public string GetCertificateStore()
		{
			return client.GetRemoteCertificate().GetSubjectKeyHash();
		}
		public string GetCertificateSubject()
		{
			return client.GetRemoteCertificate().GetSubjectText();
		}
		public string GetCertificateIssuer()
		{
			return client.GetRemoteCertificate().GetIssuerHash();
		}
		public string GetCertificateSerial()
		{
			return client.GetRemoteCertificate().GetKeyUsageName();
		}
		public void SetCertificateSerialValue(string value)
		{
			try {
				client.GetRemoteCertificate().SetKeyUsageName(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public int GetCertificateExpiry()
		{
			return client.GetRemoteCertificate().GetKeyUsageFlags();
		}
		public void SetCertificateExpiryValue(int value)
		{
			try {
				client.GetRemoteCertificate().SetKeyUsageFlags(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetCertificatePolicy()
		{
			return client.GetRemoteCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// The maximum length is the client's start byte, read through the TransferBase type and
		/// written through the client's own SetStartByte. It is a long, so values beyond the int
		/// range are kept.
		/// </summary>
		public long GetMaxLength()
		{
			return ((TransferBase)client).GetStartByte();
		}
		public void SetMaxLength(long value)
		{
			try {
				client.SetStartByte(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The retry count is the client's timeout in seconds, which the constructor sets to 60.
		/// </summary>
		public int GetMaxRetries()
		{
			return client.GetTimeoutSeconds();
		}
		public void SetMaxRetries(int value)
		{
			try {
				client.SetTimeoutSeconds(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The verbose pair holds the client's UseHttps flag, and the tracing pair holds
		/// UseVirtualHosting.
		/// </summary>
		public bool GetIsVerbose()
		{
			return client.GetUseHttps();
		}
		public void SetIsVerbose(bool value)
		{
			try {
				client.SetUseHttps(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public bool GetIsTracing()
		{
			return client.GetUseVirtualHosting();
		}
		public void SetIsTracing(bool value)
		{
			try {
				client.SetUseVirtualHosting(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The log file is the client's version id, the logging flag is read by IsVersioningEnabled
		/// and written by ApplyVersioning, and the user agent is the version id marker.
		/// </summary>
		public string GetLogFile()
		{
			return client.GetVersionId();
		}
		public void SetLogFile(string value)
		{
			try {
				client.SetVersionId(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public bool GetIsLogging()
		{
			return client.IsVersioningEnabled();
		}
		public void SetIsLogging(bool value)
		{
			try {
				client.ApplyVersioning(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public string GetUserAgent()
		{
			return client.GetVersionIdMarker();
		}
		public void SetUserAgent(string value)
		{
			try {
				client.SetVersionIdMarker(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Hands the name and value to client.AddMetadata and leaves building the entry to the
		/// client, unlike AddCustomHeader, which builds a CloudMetaHeader here.
		/// </summary>
		public void AddRemoteFile(string name, string value)
		{
			try {
				client.AddMetadata(name, value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Hands the pair to client.AddQueryParam instead of adding a SortKey as AddExtra does.
		/// </summary>
		public void RenameRemoteFile(string name, string value)
		{
			try {
				client.AddQueryParam(name, value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// This is one of the few getters wrapped in the PgpException handler. A failure inside
		/// client.BucketExists() arrives as a CryptoException rather than as false.
		/// </summary>
		public bool IsConnected()
		{
			try {
				return client.BucketExists();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The action methods from here on each make one client call and wrap a PgpException; this
		/// one calls ComposeObject with value.
		/// </summary>
		public void SetLocalPath(string value)
		{
			try {
				client.ComposeObject(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Unlike SetTag, which calls the TransferBase type's ApplyConfig, this calls the
		/// SecurityProvider type's ApplyConfig and returns its string.
		/// </summary>
		public string ResolveValue(string value)
		{
			try {
				return ((SecurityProvider)client).ApplyConfig(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes the three strings to client.CopyObject in the order they arrive.
		/// </summary>
		public void AddFileEntry(string first, string second, string third)
		{
			try {
				client.CopyObject(first, second, third);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.CreateBucket(); DisconnectSession, below, calls client.DeleteBucket().
		/// </summary>
		public void ConnectSession()
		{
			try {
				client.CreateBucket();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes value to client.PutObject; SetRemoteWorkingDirectory passes its value to
		/// client.DeleteObject.
		/// </summary>
		public void SetRemoteRoot(string value)
		{
			try {
				client.PutObject(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void DisconnectSession()
		{
			try {
				client.DeleteBucket();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetRemoteWorkingDirectory(string value)
		{
			try {
				client.DeleteObject(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.PauseBriefly() and wraps a PgpException from it.
		/// </summary>
		public void ResetSession()
		{
			try {
				client.PauseBriefly();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns client.GetBucketLocation() and wraps a PgpException from it.
		/// </summary>
		public string GetSessionId()
		{
			try {
				return client.GetBucketLocation();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.DownloadObject(value). SetSessionKey calls client.GetObjectInfo(value) and
		/// returns nothing to the caller.
		/// </summary>
		public void SetSessionName(string value)
		{
			try {
				client.DownloadObject(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetSessionKey(string value)
		{
			try {
				client.GetObjectInfo(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Interrupt(); FlushSession, below, calls ValidateAndListBuckets.
		/// </summary>
		public void ClearSessionCache()
		{
			try {
				client.Interrupt();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void FlushSession()
		{
			try {
				client.ValidateAndListBuckets();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.ListObjects(); OpenSession calls ListObjectVersions.
		/// </summary>
		public void CloseSession()
		{
			try {
				client.ListObjects();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void OpenSession()
		{
			try {
				client.ListObjectVersions();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// StartTransfer calls client.Reset() and StopTransfer calls client.ClearCollections().
		/// </summary>
		public void StartTransfer()
		{
			try {
				client.Reset();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void StopTransfer()
		{
			try {
				client.ClearCollections();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes the three strings to client.SendObjectRequest in order.
		/// </summary>
		public void AddRemoteEntry(string first, string second, string third)
		{
			try {
				client.SendObjectRequest(first, second, third);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The stream must be a ByteStream2, because the explicit cast throws InvalidCastException
		/// otherwise; that exception is not wrapped. A null stream is cast to null and passed on.
		/// </summary>
		public void SetUploadStream(System.IO.Stream stream)
		{
			try {
				client.SetUploadSource2((ByteStream2)stream);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Has the same cast requirement as SetUploadStream, but hands the stream to
		/// SetDownloadTarget.
		/// </summary>
		public void SetDownloadStream(System.IO.Stream stream)
		{
			try {
				client.SetDownloadTarget((ByteStream2)stream);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// CompleteTransfer calls client.PutBucketAcl(), and SetTransferName passes its value to
		/// client.PutObjectAcl.
		/// </summary>
		public void CompleteTransfer()
		{
			try {
				client.PutBucketAcl();
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		public void SetTransferName(string value)
		{
			try {
				client.PutObjectAcl(value);
			} catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Each forwarding method passes its arguments unchanged to one listener method and does
		/// nothing when listener is null. Because they are virtual, a subclass can intercept them.
		/// </summary>
		public virtual void ForwardLink(string first, string second, string third, string fourth)
		{
			if (listener != null) {
				listener.OnRequestReceived(first, second, third, fourth);
			}
		}
		public virtual void ForwardCount(int value)
		{
			if (listener != null) {
				listener.OnStatusChanged(value);
			}
		}
		/// <summary>
		/// The code and message go to OnErrorReported. Nothing is thrown here, so reporting an
		/// error does not stop the caller.
		/// </summary>
		public virtual void WriteTokenCode(int code, string message)
		{
			if (listener != null) {
				listener.OnErrorReported(code, message);
			}
		}
		public virtual void ReportPair(string first, string second)
		{
			if (listener != null) {
				listener.OnNameChanged(first, second);
			}
		}
		public virtual void ForwardTriple(int code, string first, string second)
		{
			if (listener != null) {
				listener.OnItemUpdated(code, first, second);
			}
		}
		public virtual void ReportIgnored(string first, string second)
		{
			if (listener != null) {
				listener.OnKeyValueReceived(first, second);
			}
		}
		/// <summary>
		/// All ten arguments go to OnSessionStarted in the same order.
		/// </summary>
		public virtual void ForwardEntry(string first, string second, long size, string third, string fourth, string fifth, string sixth, string seventh, bool firstFlag, bool secondFlag)
		{
			if (listener != null) {
				listener.OnSessionStarted(first, second, size, third, fourth, fifth, sixth, seventh, firstFlag, secondFlag);
			}
		}
		public virtual void ForwardFolder(string value)
		{
			if (listener != null) {
				listener.OnMessageReceived(value);
			}
		}
		/// <summary>
		/// The arguments keep their order: code, the two longs, then percent. No percentage is
		/// computed here.
		/// </summary>
		public virtual void ForwardRange(int code, long first, long second, int percent)
		{
			if (listener != null) {
				listener.OnProgressChanged(code, first, second, percent);
			}
		}
		/// <summary>
		/// The data and flags arrays are passed by reference, so the listener works on the same
		/// arrays the caller holds.
		/// </summary>
		public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (listener != null) {
				listener.OnFileChunkReceived(data, first, second, third, flags);
			}
		}
		public virtual void ForwardMessage(string message)
		{
			if (listener != null) {
				listener.OnWarningReceived(message);
			}
		}
		public virtual void ForwardLimit(int value)
		{
			if (listener != null) {
				listener.OnCodeReceived(value);
			}
		}
		/// <summary>
		/// The length is passed as given and is not checked against data.Length.
		/// </summary>
		public virtual void ForwardChunk(int code, long position, int length, byte[] data)
		{
			if (listener != null) {
				listener.OnDataBlockReceived(code, position, length, data);
			}
		}
	}
}
