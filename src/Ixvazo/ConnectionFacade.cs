/*
 * Wraps a single ForwardingListener behind a flat set of get/set and action methods, and relays
 * its callbacks to an optional ClientEventSink. Nearly every setter and action forwards to one
 * client member inside a try block that rewraps PgpException as CryptoException. Plain getters
 * call the client directly and let its exceptions through unchanged. Integer-coded options each
 * get an index pair and a name pair, with the name side mapped through a switch over upper-cased
 * strings. The constructor creates the client and seeds its defaults, and Dispose ends use of the
 * instance because it nulls the shared client field.
 */
using System;

namespace Ixvazo {
  /// <summary>
  /// The instance is passed to the ForwardingListener constructor as its first argument, and the
  /// public virtual methods at the end relay calls on to eventSink. The client field is the only
  /// state that the property and action members go through. None of them caches a client result, so
  /// each read reflects the client's current value.
  /// </summary>
  internal class ConnectionFacade : IRecordSession, IDataWriter, IBaseWriter2, IDisposable {
    /// <summary>
    /// Canned ACL codes 0 to 6 are the values GetCannedAclName and SetCannedAclName translate. The
    /// index itself is written through the client's uncast SetEncryptionAlgorithm and read back
    /// through GetSynchronizeEvents, so both switches must use these same numbers.
    /// </summary>
    public const int CannedAclPrivate = 0;
    public const int CannedAclPublicRead = 1;
    public const int CannedAclPublicReadWrite = 2;
    public const int CannedAclAuthenticatedRead = 3;
    public const int CannedAclBucketOwnerRead = 4;
    public const int CannedAclBucketOwnerFullControl = 5;
    public const int CannedAclNone = 6;
    /// <summary>
    /// Cipher codes 0 to 12 are contiguous. The switches in GetCipherName and SetCipherName list
    /// the same pairs, so a new cipher needs a constant and a case in both.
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
    /// The checksum policy code is held in the client's follow-redirects value. The constructor
    /// seeds that value with 0, so a fresh instance reports NEVER from GetChecksumPolicyName.
    /// </summary>
    public const int ChecksumNever = 0;
    public const int ChecksumAlways = 1;
    public const int ChecksumSameScheme = 2;
    /// <summary>
    /// Provider codes run 0 to 9, with ProviderCustom at 255. A value in between, such as 10, has
    /// no case in GetProviderName and surfaces as a CryptoException when read by name.
    /// SetProviderIndex hands such a value to the client without any check in this class.
    /// </summary>
    public const int ProviderAmazonS3 = 0;
    public const int ProviderDigitalOcean = 1;
    public const int ProviderGoogleStorage = 2;
    public const int ProviderWasabi = 3;
    public const int ProviderBackblazeB2 = 4;
    public const int ProviderHuawei = 5;
    public const int ProviderAlibaba = 6;
    public const int ProviderIbm = 7;
    public const int ProviderOracle = 8;
    public const int ProviderLinode = 9;
    public const int ProviderCustom = 255;

    /// <summary>
    /// The wrapped client is set once in the constructor and nulled by Dispose. Every facade member
    /// dereferences it without a null check. A call after Dispose therefore fails with
    /// NullReferenceException, and so does any call after a constructor whose ForwardingListener
    /// construction threw a PgpException.
    /// </summary>
    private ForwardingListener client;
    /// <summary>
    /// Receiver for the relayed callbacks. It may be null, in which case each forwarding method at
    /// the end of the class does nothing. SetEventSink can replace it at any time.
    /// </summary>
    private ClientEventSink eventSink;

    /// <summary>
    /// Chains to the sink overload with a null sink, so callbacks are dropped until SetEventSink
    /// supplies one.
    /// </summary>
    public ConnectionFacade() : this(null) {
    }

    /// <summary>
    /// Chains with a null owner, which the main constructor replaces with this instance.
    /// </summary>
    public ConnectionFacade(ClientEventSink sink) : this(sink, null) {
    }

    /// <summary>
    /// Creates the client and seeds its defaults in a fixed order. In terms of facade properties,
    /// the calls set Target to empty, the canned ACL index to 0, Region to empty and the cipher
    /// index to 0. They also set the checksum policy to 0, SignatureVersion to empty, AutoRedirect
    /// to false, ServiceUrl to us-east-1, CustomDomain to empty and Timeout to 60.
    /// </summary>
    public ConnectionFacade(ClientEventSink sink, Object owner) {
      eventSink = sink;
      // A PgpException from any step is caught and dropped, so construction still completes. Steps
      // after the failing one are skipped and keep whatever the client started with. If the
      // ForwardingListener constructor itself threw, client stays null.
      try {
        // The listener receives this instance as its first argument. When no owner was supplied it
        // also receives this as its second argument, so with the zero- and one-argument
        // constructors both arguments are the same object.
        client = new ForwardingListener(this, owner == null ? (Object) this : owner);
        client.ApplyConfig("");
        client.SetEncryptionAlgorithm(0);
        client.SetEncryptionIV("");
        ((TransferBase) client).SetEncryptionAlgorithm(0);
        client.SetFollowRedirects(0);
        ((TransferBase) client).ApplyConfig("");
        client.SetOverwrite(false);
        // This backs ServiceUrl, not Region. Region is seeded separately through SetEncryptionIV
        // above.
        client.SetRegion("us-east-1");
        client.SetSecretAccessKey("");
        // Backs GetTimeout and SetTimeout, so 60 is the value a new instance reports.
        client.SetTimeoutSeconds(60);
      }
      catch (PgpException) {
      }
    }

    /// <summary>
    /// Disposes the client once and nulls the field, so a second Dispose is a no-op. Any other
    /// member called afterwards throws NullReferenceException, because none of them checks client.
    /// </summary>
    public void Dispose() {
      if (client != null) {
        client.Dispose();
        client = null;
      }
    }

    /// <summary>
    /// Swaps the callback receiver without touching the client. Passing null silences every
    /// forwarding method from the next callback on.
    /// </summary>
    public void SetEventSink(ClientEventSink sink) {
      eventSink = sink;
    }

    /// <summary>
    /// Returns client.GetSyncLock(), the getter paired with SetTarget's ApplyConfig. Like the other
    /// plain getters it has no try block, so a client exception reaches the caller unwrapped.
    /// </summary>
    public string GetTarget() {
      return client.GetSyncLock();
    }

    /// <summary>
    /// Setters follow one pattern: forward to the client, and replace a PgpException with a
    /// CryptoException built from it. Exceptions of other types pass through unchanged.
    /// </summary>
    public void SetTarget(string value) {
      try {
        client.ApplyConfig(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns client.GetSynchronizeEvents(). GetCannedAclName reads this value as its canned ACL
    /// code.
    /// </summary>
    public int GetMaxRetries() {
      return client.GetSynchronizeEvents();
    }

    /// <summary>
    /// Maps the stored code to its name; for example, 4 gives BUCKET_OWNER_READ. A code outside 0
    /// to 6 raises a PgpException inside the try, and the catch below turns it into a
    /// CryptoException. Callers therefore only see CryptoException for an unknown code.
    /// </summary>
    public string GetCannedAclName() {
      try {
        int value = GetMaxRetries();
        switch (value) {
          case CannedAclPrivate:
            return "PRIVATE";
          case CannedAclPublicRead:
            return "PUBLIC_READ";
          case CannedAclPublicReadWrite:
            return "PUBLIC_READ_WRITE";
          case CannedAclAuthenticatedRead:
            return "AUTHENTICATED_READ";
          case CannedAclBucketOwnerRead:
            return "BUCKET_OWNER_READ";
          case CannedAclBucketOwnerFullControl:
            return "BUCKET_OWNER_FULL_CONTROL";
          case CannedAclNone:
            return "NONE";
          default:
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Stores the canned ACL code through the uncast SetEncryptionAlgorithm with no range check
    /// here. An out-of-range value is accepted unless the client rejects it, and GetCannedAclName
    /// will then fail on it.
    /// </summary>
    public void SetCannedAclIndex(int value) {
      try {
        client.SetEncryptionAlgorithm(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Translates a name to its code and delegates to SetCannedAclIndex, which does its own
    /// rewrapping of client failures. A null or unknown name throws a PgpException inside this try
    /// and comes out as a CryptoException.
    /// </summary>
    public void SetCannedAclName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        // ToUpper uses the current culture and makes matching case-insensitive, so public_read and
        // Public_Read both select code 1.
        switch (name.ToUpper()) {
          case "PRIVATE":
            SetCannedAclIndex(CannedAclPrivate);
            break;
          case "PUBLIC_READ":
            SetCannedAclIndex(CannedAclPublicRead);
            break;
          case "PUBLIC_READ_WRITE":
            SetCannedAclIndex(CannedAclPublicReadWrite);
            break;
          case "AUTHENTICATED_READ":
            SetCannedAclIndex(CannedAclAuthenticatedRead);
            break;
          case "BUCKET_OWNER_READ":
            SetCannedAclIndex(CannedAclBucketOwnerRead);
            break;
          case "BUCKET_OWNER_FULL_CONTROL":
            SetCannedAclIndex(CannedAclBucketOwnerFullControl);
            break;
          case "NONE":
            SetCannedAclIndex(CannedAclNone);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the uncast client.IsWindowsPlatform(), the getter paired with SetRegion's
    /// SetEncryptionIV. The constructor seeds this value with an empty string.
    /// </summary>
    public string GetRegion() {
      return client.IsWindowsPlatform();
    }

    /// <summary>
    /// The value is handed to SetEncryptionIV unchanged; null and empty strings are left for the
    /// client to accept or reject.
    /// </summary>
    public void SetRegion(string value) {
      try {
        client.SetEncryptionIV(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The header accessors call client.CleanSession() on every access and index into the result.
    /// GetHeaderCount gives the upper bound, and an index is not checked here before going to the
    /// collection's indexer.
    /// </summary>
    public int GetHeaderCount() {
      return client.CleanSession().Count;
    }

    /// <summary>
    /// Each header element is cast to ExchangeIdentity. Name, value, detail and attribute read its
    /// second, first, fourth and third parts respectively.
    /// </summary>
    public string GetHeaderName(int index) {
      return ((ExchangeIdentity) client.CleanSession()[index]).GetSecondPart();
    }

    public string GetHeaderValue(int index) {
      return ((ExchangeIdentity) client.CleanSession()[index]).GetFirstPart();
    }

    public string GetHeaderDetail(int index) {
      return ((ExchangeIdentity) client.CleanSession()[index]).GetFourthPart();
    }

    public string GetHeaderAttribute(int index) {
      return ((ExchangeIdentity) client.CleanSession()[index]).GetThirdPart();
    }

    /// <summary>
    /// Bucket is read through GetAbsoluteTimeout and written through Head.
    /// </summary>
    public string GetBucket() {
      return client.GetAbsoluteTimeout();
    }

    public void SetBucket(string value) {
      try {
        client.Head(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetEndpoint() {
      return client.GetConfiguration();
    }

    /// <summary>
    /// Endpoint is written through SetThreadCulture and read back through GetConfiguration above.
    /// </summary>
    public void SetEndpoint(string value) {
      try {
        client.SetThreadCulture(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the result of calling StartTimeoutClock through a SecureTcpClient cast. There is no
    /// matching setter in this class.
    /// </summary>
    public int GetConnectionState() {
      return ((SecureTcpClient) client).StartTimeoutClock();
    }

    /// <summary>
    /// Reads the cipher code through the TransferBase cast, the same route that SetCipherIndex
    /// writes and the constructor seeds with 0.
    /// </summary>
    public int GetCipherIndex() {
      return ((TransferBase) client).GetEncryptionAlgorithm();
    }

    /// <summary>
    /// For example, code 11 gives CHA_CHA. A code above 12 raises a PgpException that the catch
    /// below turns into a CryptoException.
    /// </summary>
    public string GetCipherName() {
      try {
        int value = GetCipherIndex();
        switch (value) {
          case CipherAes:
            return "AES";
          case CipherBlowfish:
            return "BLOWFISH";
          case CipherCast:
            return "CAST";
          case CipherDes:
            return "DES";
          case CipherIdea:
            return "IDEA";
          case CipherRc2:
            return "RC2";
          case CipherRc4:
            return "RC4";
          case CipherTea:
            return "TEA";
          case CipherTripleDes:
            return "TRIPLE_DES";
          case CipherTwofish:
            return "TWOFISH";
          case CipherRijndael:
            return "RIJNDAEL";
          case CipherChaCha:
            return "CHA_CHA";
          case CipherXSalsa20:
            return "XSALSA_20";
          default:
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// No range check is made here; the cast makes this a different route from the uncast
    /// SetEncryptionAlgorithm used for the canned ACL.
    /// </summary>
    public void SetCipherIndex(int value) {
      try {
        ((TransferBase) client).SetEncryptionAlgorithm(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Name lookup is case-insensitive through ToUpper, so triple_des maps to 8. A null or unknown
    /// name ends as a CryptoException.
    /// </summary>
    public void SetCipherName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "AES":
            this.SetCipherIndex(CipherAes);
            break;
          case "BLOWFISH":
            this.SetCipherIndex(CipherBlowfish);
            break;
          case "CAST":
            this.SetCipherIndex(CipherCast);
            break;
          case "DES":
            this.SetCipherIndex(CipherDes);
            break;
          case "IDEA":
            this.SetCipherIndex(CipherIdea);
            break;
          case "RC2":
            this.SetCipherIndex(CipherRc2);
            break;
          case "RC4":
            this.SetCipherIndex(CipherRc4);
            break;
          case "TEA":
            this.SetCipherIndex(CipherTea);
            break;
          case "TRIPLE_DES":
            this.SetCipherIndex(CipherTripleDes);
            break;
          case "TWOFISH":
            this.SetCipherIndex(CipherTwofish);
            break;
          case "RIJNDAEL":
            this.SetCipherIndex(CipherRijndael);
            break;
          case "CHA_CHA":
            this.SetCipherIndex(CipherChaCha);
            break;
          case "XSALSA_20":
            this.SetCipherIndex(CipherXSalsa20);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The cipher key is read through a SecurityProvider cast of GetEncodingName and written
    /// through a TransferBase cast of SetEncoding. The two sides use different declared types of
    /// the same client object.
    /// </summary>
    public string GetCipherKey() {
      return ((SecurityProvider) client).GetEncodingName();
    }

    public void SetCipherKey(string value) {
      try {
        ((TransferBase) client).SetEncoding(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The null is cast to FirewallSettings so the compiler picks that overload of
    /// SetProxySettings. ClearGrants makes the same call with a null cast to ProxySettings.
    /// </summary>
    public void ClearFirewall() {
      try {
        client.SetProxySettings((FirewallSettings) null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Installs a freshly constructed FirewallSettings in place of whatever the client held.
    /// </summary>
    public void ResetFirewall() {
      try {
        client.SetProxySettings(new FirewallSettings());
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The proxy accessors fetch client.GetProxySettings() on each call and read or change the
    /// returned object in place. They add no null check of their own.
    /// </summary>
    public bool IsProxyEnabled() {
      return client.GetProxySettings().IsAutoDetect();
    }

    public void SetProxyEnabled(bool value) {
      try {
        client.GetProxySettings().SetAutoDetect(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Proxy type codes are 0 to 3 and 10; codes 4 to 9 have no name.
    /// </summary>
    public int GetProxyTypeIndex() {
      return client.GetProxySettings().GetFirewallType();
    }

    /// <summary>
    /// For example, 10 gives SOCKS4A, while 4 raises a PgpException that becomes a CryptoException.
    /// </summary>
    public string GetProxyTypeName() {
      try {
        int value = GetProxyTypeIndex();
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
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The code goes to SetFirewallType on the current settings object with no range check here.
    /// </summary>
    public void SetProxyTypeIndex(int value) {
      try {
        client.GetProxySettings().SetFirewallType(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// socks4a maps to 10, not 4, matching the gap in GetProxyTypeName.
    /// </summary>
    public void SetProxyTypeName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "NONE":
            this.SetProxyTypeIndex(0);
            break;
          case "TUNNEL":
            this.SetProxyTypeIndex(1);
            break;
          case "SOCKS4":
            this.SetProxyTypeIndex(2);
            break;
          case "SOCKS5":
            this.SetProxyTypeIndex(3);
            break;
          case "SOCKS4A":
            this.SetProxyTypeIndex(10);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Host is stored on the object returned by GetProxySettings, so it belongs to whichever
    /// settings object the client currently holds.
    /// </summary>
    public string GetProxyHost() {
      return client.GetProxySettings().GetHost();
    }

    public void SetProxyHost(string value) {
      try {
        client.GetProxySettings().SetHost(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// GetProxyUser reads the settings' GetPassword, and SetProxyUser writes SetPassword, so the
    /// pair round-trips through the same field.
    /// </summary>
    public string GetProxyUser() {
      return client.GetProxySettings().GetPassword();
    }

    public void SetProxyUser(string value) {
      try {
        client.GetProxySettings().SetPassword(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Port is an int kept on the settings object, with no range check in this class.
    /// </summary>
    public int GetProxyPort() {
      return client.GetProxySettings().GetPort();
    }

    public void SetProxyPort(int value) {
      try {
        client.GetProxySettings().SetPort(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// GetProxyPassword and SetProxyPassword round-trip through the settings' user field via
    /// GetUser and SetUser.
    /// </summary>
    public string GetProxyPassword() {
      return client.GetProxySettings().GetUser();
    }

    public void SetProxyPassword(string value) {
      try {
        client.GetProxySettings().SetUser(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The checksum policy code lives in the client's follow-redirects value, which the constructor
    /// seeds with 0.
    /// </summary>
    public int GetChecksumPolicyIndex() {
      return client.GetFollowRedirects();
    }

    /// <summary>
    /// Codes 0 to 2 map to NEVER, ALWAYS and SAME_SCHEME; any other code ends as a CryptoException.
    /// </summary>
    public string GetChecksumPolicyName() {
      try {
        int value = GetChecksumPolicyIndex();
        switch (value) {
          case ChecksumNever:
            return "NEVER";
          case ChecksumAlways:
            return "ALWAYS";
          case ChecksumSameScheme:
            return "SAME_SCHEME";
          default:
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetChecksumPolicyIndex(int value) {
      try {
        client.SetFollowRedirects(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// same_scheme maps to 2 after upper-casing. A null or unknown name ends as a CryptoException.
    /// </summary>
    public void SetChecksumPolicyName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "NEVER":
            this.SetChecksumPolicyIndex(ChecksumNever);
            break;
          case "ALWAYS":
            this.SetChecksumPolicyIndex(ChecksumAlways);
            break;
          case "SAME_SCHEME":
            this.SetChecksumPolicyIndex(ChecksumSameScheme);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reports the IsIdle result through an HttpRequestClient cast; there is no matching setter.
    /// </summary>
    public bool IsSecureTransport() {
      return ((HttpRequestClient) client).IsIdle();
    }

    /// <summary>
    /// SignatureVersion uses the TransferBase cast for both IsWindowsPlatform and ApplyConfig,
    /// while Region uses the uncast IsWindowsPlatform. The constructor seeds this side with an
    /// empty string.
    /// </summary>
    public string GetSignatureVersion() {
      return ((TransferBase) client).IsWindowsPlatform();
    }

    public void SetSignatureVersion(string value) {
      try {
        ((TransferBase) client).ApplyConfig(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The session token is read through GetLocalHost and written through SetLocalHost.
    /// </summary>
    public string GetSessionToken() {
      return client.GetLocalHost();
    }

    public void SetSessionToken(string value) {
      try {
        client.SetLocalHost(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The metadata members work directly on the list from client.GetMetadataEntries(). Removal,
    /// clearing and adding are not wrapped, so list errors such as a bad index reach the caller
    /// unchanged.
    /// </summary>
    public void RemoveMetadataAt(int index) {
      client.GetMetadataEntries().RemoveAt(index);
    }

    public void ClearMetadata() {
      client.GetMetadataEntries().Clear();
    }

    /// <summary>
    /// Appends a CloudMetaHeader from its parameterless constructor. It can be filled afterwards
    /// through SetMetadataKey and SetMetadataValue at index GetMetadataCount() - 1.
    /// </summary>
    public void AddMetadata() {
      client.GetMetadataEntries().Add(new CloudMetaHeader());
    }

    /// <summary>
    /// Appends a header built from both strings in one step, so no separate key and value calls are
    /// needed.
    /// </summary>
    public void AddMetadataEntry(string key, string value) {
      client.GetMetadataEntries().Add(new CloudMetaHeader(key, value));
    }

    public int GetMetadataCount() {
      return client.GetMetadataEntries().Count;
    }

    /// <summary>
    /// Elements are cast to CloudMetaHeader. The key is read through GetMetaValue and written
    /// through ParseMetaHeader, so the string given to SetMetadataKey is handed to that method
    /// rather than stored by this class.
    /// </summary>
    public string GetMetadataKey(int index) {
      return ((CloudMetaHeader) client.GetMetadataEntries()[index]).GetMetaValue();
    }

    public void SetMetadataKey(int index, string value) {
      try {
        ((CloudMetaHeader) client.GetMetadataEntries()[index]).ParseMetaHeader(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The value side reads GetContentType and writes SetContentType on the same element.
    /// </summary>
    public string GetMetadataValue(int index) {
      return ((CloudMetaHeader) client.GetMetadataEntries()[index]).GetContentType();
    }

    public void SetMetadataValue(int index, string value) {
      try {
        ((CloudMetaHeader) client.GetMetadataEntries()[index]).SetContentType(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the client's array as is; nothing here clones it.
    /// </summary>
    public byte[] GetContentBytes() {
      return client.GetContentBytes();
    }

    /// <summary>
    /// Passes the caller's array to WriteRecordedData without cloning, unlike the certificate
    /// setters. The caller therefore keeps a reference to the array that was handed over.
    /// </summary>
    public void SetContentBytes(byte[] value) {
      try {
        client.WriteRecordedData(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Copies length bytes from offset with StringHelper.CopyRange before writing. For example,
    /// offset 2 and length 3 on a 10-byte array write bytes 2, 3 and 4.
    /// </summary>
    public void SetContentSegment(byte[] data, int offset, int length) {
      try {
        client.WriteRecordedData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Encodes the text with the encoding name that client.GetEncodingName() returns at call time.
    /// Changing that name first changes the bytes written for the same string.
    /// </summary>
    public void SetContentText(string value) {
      try {
        client.WriteRecordedData(TextEncoder.GetBytes(value, client.GetEncodingName()));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Content type is read through GetDelimiter and written through the uncast SetEncoding.
    /// </summary>
    public string GetContentType() {
      return client.GetDelimiter();
    }

    public void SetContentTypeName(string value) {
      try {
        client.SetEncoding(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The storage tier is read through GetListMarker and written through PassThrough.
    /// </summary>
    public string GetStorageTier() {
      return client.GetListMarker();
    }

    public void SetStorageTier(string value) {
      try {
        client.PassThrough(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Version id is read through GetEncodingType and written through SetEncodingType.
    /// GetObjectVersionId further down is a separate pair over GetVersionId.
    /// </summary>
    public string GetVersionId() {
      return client.GetEncodingType();
    }

    public void SetVersionId(string value) {
      try {
        client.SetEncodingType(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The rule accessors are read-only views over client.GetObjectEntries(). Each call fetches the
    /// list, casts the element at index to TransferOptions and returns one field, and none of them
    /// is wrapped in a try.
    /// </summary>
    public int GetRuleCount() {
      return client.GetObjectEntries().Count;
    }

    /// <summary>
    /// IsRuleFlagged reads GetIsEnabled, while IsRuleActive reads GetIsDefault.
    /// </summary>
    public bool IsRuleFlagged(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetIsEnabled();
    }

    /// <summary>
    /// Id, name, prefix, suffix, status, target, marker and filter read the key value and then the
    /// first through seventh labels, in that order.
    /// </summary>
    public string GetRuleId(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetKeyValue();
    }

    public string GetRuleName(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetFirstLabel();
    }

    public bool IsRuleActive(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetIsDefault();
    }

    public string GetRulePrefix(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetSecondLabel();
    }

    public string GetRuleSuffix(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetThirdLabel();
    }

    public string GetRuleStatus(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetFourthLabel();
    }

    /// <summary>
    /// Returns the element's GetSizeLimit as a long.
    /// </summary>
    public long GetRuleExpiryDays(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetSizeLimit();
    }

    public string GetRuleTarget(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetFifthLabel();
    }

    public string GetRuleMarker(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetSixthLabel();
    }

    public string GetRuleFilter(int index) {
      return ((TransferOptions) client.GetObjectEntries()[index]).GetSeventhLabel();
    }

    /// <summary>
    /// Location is read through GetRawHeaders and written through SetRawHeaders.
    /// </summary>
    public string GetLocation() {
      return client.GetRawHeaders();
    }

    public void SetLocation(string value) {
      try {
        client.SetRawHeaders(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads through the TransferBase cast of GetOverwrite but writes through the uncast
    /// SetOverwrite. The constructor seeds the value with false.
    /// </summary>
    public bool IsAutoRedirect() {
      return ((TransferBase) client).GetOverwrite();
    }

    public void SetAutoRedirect(bool value) {
      try {
        client.SetOverwrite(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Parts are TextAccumulator elements of client.GetRequestHeaders(). There are no add or remove
    /// members here, so only existing entries can be changed.
    /// </summary>
    public int GetPartCount() {
      return client.GetRequestHeaders().Count;
    }

    public string GetPartTag(int index) {
      return ((TextAccumulator) client.GetRequestHeaders()[index]).GetPrefix();
    }

    /// <summary>
    /// The tag maps to the element's prefix and the etag to its content.
    /// </summary>
    public void SetPartTag(int index, string value) {
      try {
        ((TextAccumulator) client.GetRequestHeaders()[index]).SetPrefix(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetPartEtag(int index) {
      return ((TextAccumulator) client.GetRequestHeaders()[index]).GetContent();
    }

    public void SetPartEtag(int index, string value) {
      try {
        ((TextAccumulator) client.GetRequestHeaders()[index]).SetContent(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The server name is read through GetPartNumberMarker and written through SetPartNumberMarker.
    /// </summary>
    public string GetServerName() {
      return client.GetPartNumberMarker();
    }

    public void SetServerName(string value) {
      try {
        client.SetPartNumberMarker(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Grants are read-only MessageEnvelope elements from client.GetPartList(). Each getter casts
    /// the element at index and returns one field.
    /// </summary>
    public int GetGrantCount() {
      return client.GetPartList().Count;
    }

    /// <summary>
    /// Id, uri, email, permission and alias map to sender id, control number, receiver id, date
    /// text and type text. Scope and expiry return the int version and the long sequence.
    /// </summary>
    public string GetGrantId(int index) {
      return ((MessageEnvelope) client.GetPartList()[index]).GetSenderId();
    }

    public string GetGrantUri(int index) {
      return ((MessageEnvelope) client.GetPartList()[index]).GetControlNumber();
    }

    public string GetGrantEmail(int index) {
      return ((MessageEnvelope) client.GetPartList()[index]).GetReceiverId();
    }

    public string GetGrantPermission(int index) {
      return ((MessageEnvelope) client.GetPartList()[index]).GetDateText();
    }

    public string GetGrantAlias(int index) {
      return ((MessageEnvelope) client.GetPartList()[index]).GetTypeText();
    }

    public int GetGrantScope(int index) {
      return ((MessageEnvelope) client.GetPartList()[index]).GetVersion();
    }

    public long GetGrantExpiry(int index) {
      return ((MessageEnvelope) client.GetPartList()[index]).GetSequence();
    }

    /// <summary>
    /// ClearGrants and the Add members below pass a ProxySettings to SetProxySettings, or a null
    /// cast to that type to select the overload. The grant getters above read GetPartList instead.
    /// </summary>
    public void ClearGrants() {
      try {
        client.SetProxySettings((ProxySettings) null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void AddDefaultGrant() {
      try {
        client.SetProxySettings(new ProxySettings());
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Each call builds a new ProxySettings from the arguments and replaces the previous one as a
    /// whole.
    /// </summary>
    public void AddGrant(string name, int index) {
      try {
        client.SetProxySettings(new ProxySettings(name, index));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void AddGrantFull(string name, int index, string user, string password) {
      try {
        client.SetProxySettings(new ProxySettings(name, index, user, password));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The auth members work on the object from client.GetProxySettings2(), which is fetched on
    /// each call and changed in place.
    /// </summary>
    public int GetAuthMethodIndex() {
      return client.GetProxySettings2().GetSchemeIndex();
    }

    /// <summary>
    /// Codes 0 to 5 map to BASIC, DIGEST, PROPRIETARY, NONE, NTLM and NEGOTIATE; any other code
    /// ends as a CryptoException.
    /// </summary>
    public string GetAuthMethodName() {
      try {
        int value = GetAuthMethodIndex();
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
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthMethodIndex(int value) {
      try {
        client.GetProxySettings2().SetSchemeIndex(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// For example, ntlm upper-cases to NTLM and stores 4.
    /// </summary>
    public void SetAuthMethodName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "BASIC":
            SetAuthMethodIndex(0);
            break;
          case "DIGEST":
            SetAuthMethodIndex(1);
            break;
          case "PROPRIETARY":
            SetAuthMethodIndex(2);
            break;
          case "NONE":
            SetAuthMethodIndex(3);
            break;
          case "NTLM":
            SetAuthMethodIndex(4);
            break;
          case "NEGOTIATE":
            SetAuthMethodIndex(5);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The enabled state is the settings object's auto-detect flag.
    /// </summary>
    public bool IsAuthEnabled() {
      return client.GetProxySettings2().IsAutoDetect();
    }

    public void SetAuthEnabled(bool value) {
      try {
        client.GetProxySettings2().SetAutoDetect(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// User round-trips through the password field of that object, and password through its host
    /// field.
    /// </summary>
    public string GetAuthUser() {
      return client.GetProxySettings2().GetPassword();
    }

    public void SetAuthUser(string value) {
      try {
        client.GetProxySettings2().SetPassword(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Retries are kept in the settings' port field.
    /// </summary>
    public int GetAuthRetries() {
      return client.GetProxySettings2().GetPort();
    }

    public void SetAuthRetries(int value) {
      try {
        client.GetProxySettings2().SetPort(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetAuthPassword() {
      return client.GetProxySettings2().GetHost();
    }

    public void SetAuthPassword(string value) {
      try {
        client.GetProxySettings2().SetHost(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Auth mode codes 0 to 3 are the settings' auth type.
    /// </summary>
    public int GetAuthModeIndex() {
      return client.GetProxySettings2().GetAuthType();
    }

    public string GetAuthModeName() {
      try {
        int value = GetAuthModeIndex();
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
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthModeIndex(int value) {
      try {
        client.GetProxySettings2().SetAuthType(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// always maps to 1 and tunnel to 3. NEVER is 2 here but 0 in the checksum policy switch.
    /// </summary>
    public void SetAuthModeName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "AUTOMATIC":
            SetAuthModeIndex(0);
            break;
          case "ALWAYS":
            SetAuthModeIndex(1);
            break;
          case "NEVER":
            SetAuthModeIndex(2);
            break;
          case "TUNNEL":
            SetAuthModeIndex(3);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Realm is the settings' user name field.
    /// </summary>
    public string GetAuthRealm() {
      return client.GetProxySettings2().GetUserName();
    }

    public void SetAuthRealm(string value) {
      try {
        client.GetProxySettings2().SetUserName(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Owner members operate on client.GetQueryParams() with SortKey elements. Structural changes
    /// are not wrapped, while the element setters convert PgpException to CryptoException.
    /// </summary>
    public void RemoveOwnerAt(int index) {
      client.GetQueryParams().RemoveAt(index);
    }

    public void ClearOwners() {
      client.GetQueryParams().Clear();
    }

    /// <summary>
    /// AddOwner appends an empty SortKey for later SetOwnerName and SetOwnerId calls, while
    /// AddOwnerFull sets both parts at once.
    /// </summary>
    public void AddOwner() {
      client.GetQueryParams().Add(new SortKey());
    }

    public void AddOwnerFull(string name, string id) {
      client.GetQueryParams().Add(new SortKey(name, id));
    }

    public int GetOwnerCount() {
      return client.GetQueryParams().Count;
    }

    /// <summary>
    /// Name is the key part of the element, and id is its value part.
    /// </summary>
    public string GetOwnerName(int index) {
      return ((SortKey) client.GetQueryParams()[index]).GetKeyPart();
    }

    public void SetOwnerName(int index, string value) {
      try {
        ((SortKey) client.GetQueryParams()[index]).SetKeyPart(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetOwnerId(int index) {
      return ((SortKey) client.GetQueryParams()[index]).GetValuePart();
    }

    public void SetOwnerId(int index, string value) {
      try {
        ((SortKey) client.GetQueryParams()[index]).SetValuePart(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Address is the client's object key.
    /// </summary>
    public string GetAddress() {
      return client.GetObjectKey();
    }

    public void SetAddress(string value) {
      try {
        client.SetObjectKey(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// ServiceUrl is the client's region value, seeded with us-east-1 by the constructor. GetRegion
    /// above reads a different client value.
    /// </summary>
    public string GetServiceUrl() {
      return client.GetRegion();
    }

    public void SetServiceUrl(string value) {
      try {
        client.SetRegion(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// CustomDomain is the client's secret access key value, seeded with an empty string.
    /// </summary>
    public string GetCustomDomain() {
      return client.GetSecretAccessKey();
    }

    public void SetCustomDomain(string value) {
      try {
        client.SetSecretAccessKey(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The provider code is stored by SetServiceProvider with no range check in this class.
    /// </summary>
    public int GetProviderIndex() {
      return client.GetServiceProvider();
    }

    /// <summary>
    /// For example, 9 gives LINODE and 255 gives CUSTOM. Codes 10 through 254 have no name and end
    /// as a CryptoException.
    /// </summary>
    public string GetProviderName() {
      try {
        int value = GetProviderIndex();
        switch (value) {
          case ProviderAmazonS3:
            return "AMAZON_S3";
          case ProviderDigitalOcean:
            return "DIGITAL_OCEAN";
          case ProviderGoogleStorage:
            return "GOOGLE_STORAGE";
          case ProviderWasabi:
            return "WASABI";
          case ProviderBackblazeB2:
            return "BACKBLAZE_B2";
          case ProviderHuawei:
            return "HUAWEI";
          case ProviderAlibaba:
            return "ALIBABA";
          case ProviderIbm:
            return "IBM";
          case ProviderOracle:
            return "ORACLE";
          case ProviderLinode:
            return "LINODE";
          case ProviderCustom:
            return "CUSTOM";
          default:
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetProviderIndex(int value) {
      try {
        client.SetServiceProvider(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// custom stores 255, not 10.
    /// </summary>
    public void SetProviderName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "AMAZON_S3":
            SetProviderIndex(ProviderAmazonS3);
            break;
          case "DIGITAL_OCEAN":
            SetProviderIndex(ProviderDigitalOcean);
            break;
          case "GOOGLE_STORAGE":
            SetProviderIndex(ProviderGoogleStorage);
            break;
          case "WASABI":
            SetProviderIndex(ProviderWasabi);
            break;
          case "BACKBLAZE_B2":
            SetProviderIndex(ProviderBackblazeB2);
            break;
          case "HUAWEI":
            SetProviderIndex(ProviderHuawei);
            break;
          case "ALIBABA":
            SetProviderIndex(ProviderAlibaba);
            break;
          case "IBM":
            SetProviderIndex(ProviderIbm);
            break;
          case "ORACLE":
            SetProviderIndex(ProviderOracle);
            break;
          case "LINODE":
            SetProviderIndex(ProviderLinode);
            break;
          case "CUSTOM":
            SetProviderIndex(ProviderCustom);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passing null removes the key certificate. The accessors through GetTrustedCertificate below
    /// then depend on what the client returns.
    /// </summary>
    public void ClearKeyOptions() {
      try {
        client.SetTrustedCertificate(null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Installs a CertificateManager2 from its parameterless constructor. Each Set or Load member
    /// here replaces the whole certificate object, so edits made to the previous one through the
    /// accessors below do not carry over.
    /// </summary>
    public void AddDefaultKeyOptions() {
      try {
        client.SetTrustedCertificate(new CertificateManager2());
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The single string goes to the CertificateManager2 constructor unchanged.
    /// </summary>
    public void SetKeyFile(string value) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The array is cloned before use, so later changes by the caller do not reach the certificate;
    /// null stays null.
    /// </summary>
    public void SetKeyBytes(byte[] value) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Store type codes follow the table in GetKeyTypeName, for example 2 for PFXFILE.
    /// </summary>
    public void LoadKey(int storeType, string store, string password, string subject) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadKeyWithOption(int storeType, string store, string password, string subject, string option) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, option));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Only the byte argument is cloned; the strings are passed directly.
    /// </summary>
    public void LoadKeyWithData(int storeType, string store, string password, byte[] data) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The store array is cloned too, so blob-based loads hold their own copy.
    /// </summary>
    public void LoadKeyFromBlob(int storeType, byte[] store, string password, string subject) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadKeyFromBlobWithOption(int storeType, byte[] store, string password, string subject, string option) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject, option));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadKeyFromBlobWithData(int storeType, byte[] store, string password, byte[] data) {
      try {
        client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The key accessors below call client.GetTrustedCertificate() on every call and work on the
    /// returned object in place.
    /// </summary>
    public string GetPublicKeyData() {
      return client.GetTrustedCertificate().GetNotAfter();
    }

    public byte[] GetPublicKeyBytes() {
      return client.GetTrustedCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Clones before SetKeyData, like SetKeyBytes.
    /// </summary>
    public void SetPublicKeyBytes(byte[] value) {
      try {
        client.GetTrustedCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// CopyRange already produces a new array, so no extra clone is made. For offset 0 and length
    /// 4, the first four bytes are stored.
    /// </summary>
    public void SetPublicKeyRange(byte[] data, int offset, int length) {
      try {
        client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Text becomes bytes through StringHelper.GetBytes, not through the client encoding name that
    /// SetContentText uses.
    /// </summary>
    public void SetPublicKeyText(string value) {
      try {
        client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetPrivateKeyData() {
      return client.GetTrustedCertificate().GetNotBefore();
    }

    public string GetPrivateKeyText() {
      return client.GetTrustedCertificate().GetExtKeyUsage();
    }

    public void SetPrivateKeyText(string value) {
      try {
        client.GetTrustedCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// These getters each return one certificate field, read at call time. Path, passphrase code,
    /// passphrase text, alias, comment and fingerprint map to MD5 fingerprint, common name, private
    /// key export, private key info, XML export and key algorithm name.
    /// </summary>
    public string GetPrivateKeyPath() {
      return client.GetTrustedCertificate().GetMd5Fingerprint();
    }

    public string GetPassphraseCode() {
      return client.GetTrustedCertificate().GetCommonName();
    }

    public string GetPassphraseText() {
      return client.GetTrustedCertificate().GetPrivateKeyExport();
    }

    public bool IsPassphraseSet() {
      return client.GetTrustedCertificate().HasPrivateKey();
    }

    public string GetKeyAlias() {
      return client.GetTrustedCertificate().GetPrivateKeyInfo();
    }

    public string GetKeyComment() {
      return client.GetTrustedCertificate().GetPrivateKeyExportXml();
    }

    public string GetKeyFingerprint() {
      return client.GetTrustedCertificate().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Writes through SetStorePasswordIfOpen, so the certificate object decides whether the value
    /// takes effect.
    /// </summary>
    public void SetKeyFingerprint(string value) {
      try {
        client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Key bits, format and label return the certificate's version, serial number and signature.
    /// </summary>
    public int GetKeyBits() {
      return client.GetTrustedCertificate().GetVersion();
    }

    public string GetKeyFormat() {
      return client.GetTrustedCertificate().GetSerialNumber();
    }

    public string GetKeyLabel() {
      return client.GetTrustedCertificate().GetSignature();
    }

    public byte[] GetKeyRawBytes() {
      return client.GetTrustedCertificate().GetCertData();
    }

    /// <summary>
    /// Clones before SetCertData; GetKeyRawBytes above returns the stored array without a clone.
    /// </summary>
    public void SetKeyRawBytes(byte[] value) {
      try {
        client.GetTrustedCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetKeyRawRange(byte[] data, int offset, int length) {
      try {
        client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetKeyRawText(string value) {
      try {
        client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The hash round-trips through the store password.
    /// </summary>
    public string GetKeyHash() {
      return client.GetTrustedCertificate().GetStorePassword();
    }

    public void SetKeyHash(string value) {
      try {
        client.GetTrustedCertificate().SetStorePassword(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Store type codes are 0 to 22, plus 99 for AUTO.
    /// </summary>
    public int GetKeyTypeIndex() {
      return client.GetTrustedCertificate().GetStoreType();
    }

    /// <summary>
    /// For example, 14 gives PPKFILE. Codes 23 to 98 have no name and end as a CryptoException.
    /// </summary>
    public string GetKeyTypeName() {
      try {
        int value = GetKeyTypeIndex();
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
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetKeyTypeIndex(int value) {
      try {
        client.GetTrustedCertificate().SetStoreType(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// jwkblob upper-cases to JWKBLOB and stores 19, while auto stores 99.
    /// </summary>
    public void SetKeyTypeName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "USER":
            SetKeyTypeIndex(0);
            break;
          case "MACHINE":
            SetKeyTypeIndex(1);
            break;
          case "PFXFILE":
            SetKeyTypeIndex(2);
            break;
          case "PFXBLOB":
            SetKeyTypeIndex(3);
            break;
          case "JKSFILE":
            SetKeyTypeIndex(4);
            break;
          case "JKSBLOB":
            SetKeyTypeIndex(5);
            break;
          case "PEMKEY_FILE":
            SetKeyTypeIndex(6);
            break;
          case "PEMKEY_BLOB":
            SetKeyTypeIndex(7);
            break;
          case "PUBLIC_KEY_FILE":
            SetKeyTypeIndex(8);
            break;
          case "PUBLIC_KEY_BLOB":
            SetKeyTypeIndex(9);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            SetKeyTypeIndex(10);
            break;
          case "P7BFILE":
            SetKeyTypeIndex(11);
            break;
          case "P7BBLOB":
            SetKeyTypeIndex(12);
            break;
          case "SSHPUBLIC_KEY_FILE":
            SetKeyTypeIndex(13);
            break;
          case "PPKFILE":
            SetKeyTypeIndex(14);
            break;
          case "PPKBLOB":
            SetKeyTypeIndex(15);
            break;
          case "XMLFILE":
            SetKeyTypeIndex(16);
            break;
          case "XMLBLOB":
            SetKeyTypeIndex(17);
            break;
          case "JWKFILE":
            SetKeyTypeIndex(18);
            break;
          case "JWKBLOB":
            SetKeyTypeIndex(19);
            break;
          case "SECURITY_KEY":
            SetKeyTypeIndex(20);
            break;
          case "BCFKSFILE":
            SetKeyTypeIndex(21);
            break;
          case "BCFKSBLOB":
            SetKeyTypeIndex(22);
            break;
          case "AUTO":
            SetKeyTypeIndex(99);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Author is read as the subject name text but written through SetKeyAlias.
    /// </summary>
    public string GetKeyAuthor() {
      return client.GetTrustedCertificate().GetSubjectNameText();
    }

    public void SetKeyAuthor(string value) {
      try {
        client.GetTrustedCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Owner id, owner, issuer and issued date return subject alt names, subject key hash, subject
    /// text and issuer hash.
    /// </summary>
    public string GetKeyOwnerId() {
      return client.GetTrustedCertificate().GetSubjectAltNames();
    }

    public string GetKeyOwner() {
      return client.GetTrustedCertificate().GetSubjectKeyHash();
    }

    public string GetKeyIssuer() {
      return client.GetTrustedCertificate().GetSubjectText();
    }

    public string GetKeyIssuedDate() {
      return client.GetTrustedCertificate().GetIssuerHash();
    }

    /// <summary>
    /// Expiry round-trips through the key usage name, and version through the key usage flags.
    /// </summary>
    public string GetKeyExpiry() {
      return client.GetTrustedCertificate().GetKeyUsageName();
    }

    public void SetKeyExpiry(string value) {
      try {
        client.GetTrustedCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public int GetKeyVersion() {
      return client.GetTrustedCertificate().GetKeyUsageFlags();
    }

    public void SetKeyVersion(int value) {
      try {
        client.GetTrustedCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Usage returns the signature algorithm.
    /// </summary>
    public string GetKeyUsage() {
      return client.GetTrustedCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// The server certificate members mirror the key members above one for one but go through
    /// SetServerCertificate and GetServerCertificate. This one passes null.
    /// </summary>
    public void ClearServerCertificate() {
      try {
        client.SetServerCertificate(null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void AddDefaultServerCertificate() {
      try {
        client.SetServerCertificate(new CertificateManager2());
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetServerCertificateFile(string value) {
      try {
        client.SetServerCertificate(new CertificateManager2(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The array is cloned before use, so the caller may reuse it afterwards.
    /// </summary>
    public void SetServerCertificateBytes(byte[] value) {
      try {
        client.SetServerCertificate(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadServerCertificate(int storeType, string store, string password, string subject) {
      try {
        client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadServerCertificateWithOption(int storeType, string store, string password, string subject, string option) {
      try {
        client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, option));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// As with the key loads, only the byte arrays are cloned.
    /// </summary>
    public void LoadServerCertificateWithData(int storeType, string store, string password, byte[] data) {
      try {
        client.SetServerCertificate(new CertificateManager2(storeType, store, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadServerCertificateFromBlob(int storeType, byte[] store, string password, string subject) {
      try {
        client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadServerCertificateFromBlobWithOption(int storeType, byte[] store, string password, string subject, string option) {
      try {
        client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject, option));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void LoadServerCertificateFromBlobWithData(int storeType, byte[] store, string password, byte[] data) {
      try {
        client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Each call fetches the server certificate anew. If the client returns null, for example after
    /// ClearServerCertificate, these getters fail with NullReferenceException before reaching any
    /// certificate field.
    /// </summary>
    public string GetServerCertNotAfter() {
      return client.GetServerCertificate().GetNotAfter();
    }

    public byte[] GetServerCertPublicBytes() {
      return client.GetServerCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Clones the array before SetKeyData, the same as the other array setters in this group.
    /// </summary>
    public void SetServerCertKeyData(byte[] value) {
      try {
        client.GetServerCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// CopyRange makes the new array, so no clone is added. Offset and length go to CopyRange
    /// unchecked here.
    /// </summary>
    public void SetServerCertKeyDataRange(byte[] data, int offset, int length) {
      try {
        client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetServerCertKeyDataText(string value) {
      try {
        client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetServerCertNotBefore() {
      return client.GetServerCertificate().GetNotBefore();
    }

    public string GetServerCertExtKeyUsage() {
      return client.GetServerCertificate().GetExtKeyUsage();
    }

    public void SetServerCertExtKeyUsage(string value) {
      try {
        client.GetServerCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetServerCertMd5Fingerprint() {
      return client.GetServerCertificate().GetMd5Fingerprint();
    }

    public string GetServerCertCommonName() {
      return client.GetServerCertificate().GetCommonName();
    }

    public string GetServerCertPrivateKeyExport() {
      return client.GetServerCertificate().GetPrivateKeyExport();
    }

    public bool ServerCertHasPrivateKey() {
      return client.GetServerCertificate().HasPrivateKey();
    }

    public string GetServerCertPrivateKeyInfo() {
      return client.GetServerCertificate().GetPrivateKeyInfo();
    }

    public string GetServerCertPrivateKeyExportXml() {
      return client.GetServerCertificate().GetPrivateKeyExportXml();
    }

    public string GetServerCertKeyAlgorithmName() {
      return client.GetServerCertificate().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Here the store password is written through the IfOpen variant; the plain variant is
    /// SetServerCertStorePassword below.
    /// </summary>
    public void SetServerCertStorePasswordIfOpen(string value) {
      try {
        client.GetServerCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public int GetServerCertVersion() {
      return client.GetServerCertificate().GetVersion();
    }

    public string GetServerCertSerialNumber() {
      return client.GetServerCertificate().GetSerialNumber();
    }

    public string GetServerCertSignature() {
      return client.GetServerCertificate().GetSignature();
    }

    public byte[] GetServerCertData() {
      return client.GetServerCertificate().GetCertData();
    }

    public void SetServerCertData(byte[] value) {
      try {
        client.GetServerCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetServerCertDataRange(byte[] data, int offset, int length) {
      try {
        client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetServerCertDataText(string value) {
      try {
        client.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetServerCertStorePassword() {
      return client.GetServerCertificate().GetStorePassword();
    }

    public void SetServerCertStorePassword(string value) {
      try {
        client.GetServerCertificate().SetStorePassword(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public int GetServerCertStoreType() {
      return client.GetServerCertificate().GetStoreType();
    }

    /// <summary>
    /// Uses the same code table as GetKeyTypeName and GetSecondaryCertStoreTypeName, each kept as
    /// its own switch.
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
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetServerCertStoreType(int value) {
      try {
        client.GetServerCertificate().SetStoreType(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The name lookup mirrors SetKeyTypeName. A null or unknown name ends as a CryptoException.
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
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetServerCertSubjectNameText() {
      return client.GetServerCertificate().GetSubjectNameText();
    }

    /// <summary>
    /// There is no subject-name setter; SetServerCertKeyAlias is the write side.
    /// </summary>
    public void SetServerCertKeyAlias(string value) {
      try {
        client.GetServerCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetServerCertSubjectAltNames() {
      return client.GetServerCertificate().GetSubjectAltNames();
    }

    public string GetServerCertSubjectKeyHash() {
      return client.GetServerCertificate().GetSubjectKeyHash();
    }

    public string GetServerCertSubjectText() {
      return client.GetServerCertificate().GetSubjectText();
    }

    public string GetServerCertIssuerHash() {
      return client.GetServerCertificate().GetIssuerHash();
    }

    public string GetServerCertKeyUsageName() {
      return client.GetServerCertificate().GetKeyUsageName();
    }

    public void SetServerCertKeyUsageName(string value) {
      try {
        client.GetServerCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public int GetServerCertKeyUsageFlags() {
      return client.GetServerCertificate().GetKeyUsageFlags();
    }

    public void SetServerCertKeyUsageFlags(int value) {
      try {
        client.GetServerCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetServerCertSignatureAlgorithm() {
      return client.GetServerCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// The secondary certificate members use client.GetRemoteCertificate() and mirror the server
    /// certificate set. No member replaces the certificate object itself, so they work only on the
    /// object the client provides.
    /// </summary>
    public string GetSecondaryCertNotAfter() {
      return client.GetRemoteCertificate().GetNotAfter();
    }

    public byte[] GetSecondaryCertPublicBytes() {
      return client.GetRemoteCertificate().GetPublicBytes();
    }

    /// <summary>
    /// The secondary certificate is reached through GetPeerCertificate on every call. Setters that
    /// take arrays clone them first.
    /// </summary>
    public void SetSecondaryCertKeyData(byte[] value) {
      try {
        client.GetRemoteCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// CopyRange supplies a fresh array from offset and length before SetKeyData.
    /// </summary>
    public void SetSecondaryCertKeyDataRange(byte[] data, int offset, int length) {
      try {
        client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetSecondaryCertKeyDataText(string value) {
      try {
        client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetSecondaryCertNotBefore() {
      return client.GetRemoteCertificate().GetNotBefore();
    }

    public string GetSecondaryCertExtKeyUsage() {
      return client.GetRemoteCertificate().GetExtKeyUsage();
    }

    public void SetSecondaryCertExtKeyUsage(string value) {
      try {
        client.GetRemoteCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetSecondaryCertMd5Fingerprint() {
      return client.GetRemoteCertificate().GetMd5Fingerprint();
    }

    public string GetSecondaryCertCommonName() {
      return client.GetRemoteCertificate().GetCommonName();
    }

    public string GetSecondaryCertPrivateKeyExport() {
      return client.GetRemoteCertificate().GetPrivateKeyExport();
    }

    public bool SecondaryCertHasPrivateKey() {
      return client.GetRemoteCertificate().HasPrivateKey();
    }

    public string GetSecondaryCertPrivateKeyInfo() {
      return client.GetRemoteCertificate().GetPrivateKeyInfo();
    }

    public string GetSecondaryCertPrivateKeyExportXml() {
      return client.GetRemoteCertificate().GetPrivateKeyExportXml();
    }

    public string GetSecondaryCertKeyAlgorithmName() {
      return client.GetRemoteCertificate().GetKeyAlgorithmName();
    }

    public void SetSecondaryCertStorePasswordIfOpen(string value) {
      try {
        client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public int GetSecondaryCertVersion() {
      return client.GetRemoteCertificate().GetVersion();
    }

    public string GetSecondaryCertSerialNumber() {
      return client.GetRemoteCertificate().GetSerialNumber();
    }

    public string GetSecondaryCertSignature() {
      return client.GetRemoteCertificate().GetSignature();
    }

    public byte[] GetSecondaryCertData() {
      return client.GetRemoteCertificate().GetCertData();
    }

    public void SetSecondaryCertData(byte[] value) {
      try {
        client.GetRemoteCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetSecondaryCertDataRange(byte[] data, int offset, int length) {
      try {
        client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetSecondaryCertDataText(string value) {
      try {
        client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetSecondaryCertStorePassword() {
      return client.GetRemoteCertificate().GetStorePassword();
    }

    public void SetSecondaryCertStorePassword(string value) {
      try {
        client.GetRemoteCertificate().SetStorePassword(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public int GetSecondaryCertStoreType() {
      return client.GetRemoteCertificate().GetStoreType();
    }

    /// <summary>
    /// Uses the same code table as the other two store-type switches, with 99 for AUTO.
    /// </summary>
    public string GetSecondaryCertStoreTypeName() {
      try {
        int value = GetSecondaryCertStoreType();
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
            throw new PgpException("The Enum value '" + value + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetSecondaryCertStoreType(int value) {
      try {
        client.GetRemoteCertificate().SetStoreType(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetSecondaryCertStoreTypeName(string name) {
      try {
        if (name == null) {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (name.ToUpper()) {
          case "USER":
            SetSecondaryCertStoreType(0);
            break;
          case "MACHINE":
            SetSecondaryCertStoreType(1);
            break;
          case "PFXFILE":
            SetSecondaryCertStoreType(2);
            break;
          case "PFXBLOB":
            SetSecondaryCertStoreType(3);
            break;
          case "JKSFILE":
            SetSecondaryCertStoreType(4);
            break;
          case "JKSBLOB":
            SetSecondaryCertStoreType(5);
            break;
          case "PEMKEY_FILE":
            SetSecondaryCertStoreType(6);
            break;
          case "PEMKEY_BLOB":
            SetSecondaryCertStoreType(7);
            break;
          case "PUBLIC_KEY_FILE":
            SetSecondaryCertStoreType(8);
            break;
          case "PUBLIC_KEY_BLOB":
            SetSecondaryCertStoreType(9);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            SetSecondaryCertStoreType(10);
            break;
          case "P7BFILE":
            SetSecondaryCertStoreType(11);
            break;
          case "P7BBLOB":
            SetSecondaryCertStoreType(12);
            break;
          case "SSHPUBLIC_KEY_FILE":
            SetSecondaryCertStoreType(13);
            break;
          case "PPKFILE":
            SetSecondaryCertStoreType(14);
            break;
          case "PPKBLOB":
            SetSecondaryCertStoreType(15);
            break;
          case "XMLFILE":
            SetSecondaryCertStoreType(16);
            break;
          case "XMLBLOB":
            SetSecondaryCertStoreType(17);
            break;
          case "JWKFILE":
            SetSecondaryCertStoreType(18);
            break;
          case "JWKBLOB":
            SetSecondaryCertStoreType(19);
            break;
          case "SECURITY_KEY":
            SetSecondaryCertStoreType(20);
            break;
          case "BCFKSFILE":
            SetSecondaryCertStoreType(21);
            break;
          case "BCFKSBLOB":
            SetSecondaryCertStoreType(22);
            break;
          case "AUTO":
            SetSecondaryCertStoreType(99);
            break;
          default:
            throw new PgpException("The Enum string value '" + name + "' is invalid.");
        }
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetSecondaryCertSubjectNameText() {
      return client.GetRemoteCertificate().GetSubjectNameText();
    }

    public void SetSecondaryCertKeyAlias(string value) {
      try {
        client.GetRemoteCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetSecondaryCertSubjectAltNames() {
      return client.GetRemoteCertificate().GetSubjectAltNames();
    }

    public string GetSecondaryCertSubjectKeyHash() {
      return client.GetRemoteCertificate().GetSubjectKeyHash();
    }

    public string GetSecondaryCertSubjectText() {
      return client.GetRemoteCertificate().GetSubjectText();
    }

    public string GetSecondaryCertIssuerHash() {
      return client.GetRemoteCertificate().GetIssuerHash();
    }

    public string GetSecondaryCertKeyUsageName() {
      return client.GetRemoteCertificate().GetKeyUsageName();
    }

    public void SetSecondaryCertKeyUsageName(string value) {
      try {
        client.GetRemoteCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public int GetSecondaryCertKeyUsageFlags() {
      return client.GetRemoteCertificate().GetKeyUsageFlags();
    }

    public void SetSecondaryCertKeyUsageFlags(int value) {
      try {
        client.GetRemoteCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetSecondaryCertSignatureAlgorithm() {
      return client.GetRemoteCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Reads through the TransferBase cast but writes through the uncast SetStartByte.
    /// </summary>
    public long GetStartByte() {
      return ((TransferBase) client).GetStartByte();
    }

    public void SetStartByte(long value) {
      try {
        client.SetStartByte(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Timeout is seeded with 60 and passed on with no range check here. Zero or negative values
    /// are left to the client.
    /// </summary>
    public int GetTimeout() {
      return client.GetTimeoutSeconds();
    }

    public void SetTimeout(int value) {
      try {
        client.SetTimeoutSeconds(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The HTTPS and virtual hosting flags are plain pass-throughs to the client's members of
    /// matching names.
    /// </summary>
    public bool GetUseHttps() {
      return client.GetUseHttps();
    }

    public void SetUseHttps(bool value) {
      try {
        client.SetUseHttps(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public bool GetUseVirtualHosting() {
      return client.GetUseVirtualHosting();
    }

    public void SetUseVirtualHosting(bool value) {
      try {
        client.SetUseVirtualHosting(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Distinct from GetVersionId above, which reads GetEncodingType.
    /// </summary>
    public string GetObjectVersionId() {
      return client.GetVersionId();
    }

    public void SetObjectVersionId(string value) {
      try {
        client.SetVersionId(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The write side calls ApplyVersioning rather than a Set member.
    /// </summary>
    public bool IsVersioningEnabled() {
      return client.IsVersioningEnabled();
    }

    public void SetVersioningEnabled(bool value) {
      try {
        client.ApplyVersioning(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public string GetVersionIdMarker() {
      return client.GetVersionIdMarker();
    }

    public void SetVersionIdMarker(string value) {
      try {
        client.SetVersionIdMarker(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The action members from here on each forward one request to the client and rewrap
    /// PgpException. Where the signature has a return value, it is the client call's result.
    /// </summary>
    public void AbortMultipartUpload(string objectName, string uploadId) {
      try {
        client.AbortMultipartUpload(objectName, uploadId);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void AddObjectMetadata(string name, string value) {
      try {
        client.AddMetadata(name, value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void AddQueryParam(string name, string value) {
      try {
        client.AddQueryParam(name, value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns BucketExists. Unlike the plain getters, a PgpException here is rewrapped.
    /// </summary>
    public bool IsServerReachable() {
      try {
        return client.BucketExists();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void CompleteMultipartUpload(string objectName, string uploadId) {
      try {
        client.CompleteMultipartUpload(objectName, uploadId);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Applies settings through the SecurityProvider cast of ApplyConfig and returns its string.
    /// SetTarget and SetSignatureVersion use the uncast and TransferBase forms of the same name.
    /// </summary>
    public string Config(string settings) {
      try {
        return ((SecurityProvider) client).ApplyConfig(settings);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void CopyObject(string sourceBucket, string sourceObject, string destinationObject) {
      try {
        client.CopyObject(sourceBucket, sourceObject, destinationObject);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void UploadPartCopy(string sourceBucket, string sourceObject, string destinationObject, int partNumber, string uploadId) {
      try {
        client.UploadPartCopy(sourceBucket, sourceObject, destinationObject, partNumber, uploadId);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// ConnectAccount runs CreateBucket. Among the account-named members below, SetAccountName
    /// puts, SetAccountKey deletes, SetAccountSecret downloads and SetAccountToken fetches object
    /// info, each for the given name.
    /// </summary>
    public void ConnectAccount() {
      try {
        client.CreateBucket();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAccountName(string value) {
      try {
        client.PutObject(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// ClearAccount deletes the bucket.
    /// </summary>
    public void ClearAccount() {
      try {
        client.DeleteBucket();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAccountKey(string value) {
      try {
        client.DeleteObject(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls PauseBriefly on the client.
    /// </summary>
    public void ResetAccount() {
      try {
        client.PauseBriefly();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the string from GetBucketLocation.
    /// </summary>
    public string GetAccountName() {
      try {
        return client.GetBucketLocation();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the string that AddRequestIntHeader gives for the object name and integer expiry.
    /// </summary>
    public string BuildRequestUrl(string objectName, int expiry) {
      try {
        return client.AddRequestIntHeader(objectName, expiry);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAccountSecret(string value) {
      try {
        client.DownloadObject(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAccountToken(string value) {
      try {
        client.GetObjectInfo(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls Interrupt on the client.
    /// </summary>
    public void CommitAccount() {
      try {
        client.Interrupt();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// ValidateAccount, RefreshAccount, StartAccount, SetAccountPair and OpenAccount run
    /// ValidateAndListBuckets, ListMultipartUploads, ListObjects, ListParts and ListObjectVersions.
    /// CloseAccount and DeleteAccount call Reset and ClearCollections.
    /// </summary>
    public void ValidateAccount() {
      try {
        client.ValidateAndListBuckets();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void RefreshAccount() {
      try {
        client.ListMultipartUploads();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void StartAccount() {
      try {
        client.ListObjects();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAccountPair(string objectName, string uploadId) {
      try {
        client.ListParts(objectName, uploadId);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void OpenAccount() {
      try {
        client.ListObjectVersions();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void CloseAccount() {
      try {
        client.Reset();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void DeleteAccount() {
      try {
        client.ClearCollections();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The method, object name and query are passed through unchanged.
    /// </summary>
    public void SendObjectRequest(string method, string objectName, string query) {
      try {
        client.SendObjectRequest(method, objectName, query);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The Stream is cast to ByteStream2. A stream of another type throws InvalidCastException,
    /// which is not caught here, while null passes through as null.
    /// </summary>
    public void ReadAccountStream(System.IO.Stream stream) {
      try {
        client.SetUploadSource2((ByteStream2) stream);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Uses the same cast as ReadAccountStream, but the stream becomes the download target.
    /// </summary>
    public void WriteAccountStream(System.IO.Stream stream) {
      try {
        client.SetDownloadTarget((ByteStream2) stream);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the string InitiateMultipartUpload gives for the object name.
    /// </summary>
    public string GetAccountValue(string value) {
      try {
        return client.InitiateMultipartUpload(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// RenewAccount puts the bucket ACL, SetAccountUri the ACL of the named object, and
    /// SetAccountRange uploads one part by object name, part number and upload id.
    /// </summary>
    public void RenewAccount() {
      try {
        client.PutBucketAcl();
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAccountUri(string value) {
      try {
        client.PutObjectAcl(value);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    public void SetAccountRange(string objectName, int partNumber, string uploadId) {
      try {
        client.UploadPart(objectName, partNumber, uploadId);
      }
      catch (PgpException ex) {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The virtual methods from here to the end form the client's callback path. Each forwards its
    /// arguments unchanged to one ClientEventSink method and does nothing when no sink is set. The
    /// field is read at call time, so SetEventSink takes effect from the next callback.
    /// </summary>
    public virtual void OpenRecord(string first, string second, string third, string fourth) {
      if (eventSink != null) {
        eventSink.ReportSessionQuad(first, second, third, fourth);
      }
    }

    public virtual void ForwardCount(int count) {
      if (eventSink != null) {
        eventSink.ReportSessionCode(count);
      }
    }

    public virtual void WriteTokenCode(int code, string text) {
      if (eventSink != null) {
        eventSink.ReportSessionStatus(code, text);
      }
    }

    /// <summary>
    /// The flags array is passed by reference, so the sink sees, and may change, the same array the
    /// caller holds.
    /// </summary>
    public virtual void ReadRecordFlags(int first, int second, bool[] flags) {
      if (eventSink != null) {
        eventSink.ReportSessionFlags(first, second, flags);
      }
    }

    public virtual void ReportPair(string name, string value) {
      if (eventSink != null) {
        eventSink.ReportSessionPair(name, value);
      }
    }

    public virtual void ForwardTriple(int code, string first, string second) {
      if (eventSink != null) {
        eventSink.ReportSessionTriple(code, first, second);
      }
    }

    public virtual void ReadRecordPair(string first, string second) {
      if (eventSink != null) {
        eventSink.ReportSessionLabel(first, second);
      }
    }

    /// <summary>
    /// All eleven arguments go to ReportSessionFull in the same order.
    /// </summary>
    public virtual void ReadRecordFull(string first, string second, string third, long size, string fourth, string fifth, string sixth, string seventh, string eighth, bool firstFlag, bool secondFlag) {
      if (eventSink != null) {
        eventSink.ReportSessionFull(first, second, third, size, fourth, fifth, sixth, seventh, eighth, firstFlag, secondFlag);
      }
    }

    public virtual void ReadRecordDetail(int code, string first, string second, long size, string third, string fourth, string fifth) {
      if (eventSink != null) {
        eventSink.ReportSessionSummary(code, first, second, size, third, fourth, fifth);
      }
    }

    public virtual void ReadRecordName(string first, string second) {
      if (eventSink != null) {
        eventSink.ReportSessionName(first, second);
      }
    }

    /// <summary>
    /// The code, start, end and percent reach ReportSessionSizes as given; no percentage is
    /// computed here.
    /// </summary>
    public virtual void ForwardRange(int code, long start, long end, int percent) {
      if (eventSink != null) {
        eventSink.ReportSessionSizes(code, start, end, percent);
      }
    }

    /// <summary>
    /// The data and flags arrays are handed over as references, not copies.
    /// </summary>
    public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags) {
      if (eventSink != null) {
        eventSink.ReportSessionBlob(data, first, second, third, flags);
      }
    }

    public virtual void ForwardMessage(string message) {
      if (eventSink != null) {
        eventSink.ReportSessionText(message);
      }
    }

    public virtual void ForwardLimit(int limit) {
      if (eventSink != null) {
        eventSink.ReportSessionIndex(limit);
      }
    }

    /// <summary>
    /// Position and length are forwarded as given. The data array is not sliced here, so the sink
    /// receives the full array.
    /// </summary>
    public virtual void ForwardChunk(int code, long position, int length, byte[] data) {
      if (eventSink != null) {
        eventSink.ReportSessionPayload(code, position, length, data);
      }
    }
  }
}
