/*
 * Exposes an As4ServerSession through a flat set of Get, Set, Add, Remove and Clear methods, and
 * turns its Ixvazo.PgpException into Ixvazo.CryptoException wherever a try block surrounds the
 * call. The constructor builds the session and gives it starting values. Dispose releases the
 * session, so it has to be the last call. Some methods replace a whole object on the session (with
 * null, a default instance, or one built from the arguments), others edit one field of an object
 * the session returns, and the list methods edit entries by position. Store-type, profile and
 * receipt-mode integers are converted to and from fixed upper-case names, and the WritePolicy*
 * methods pass callbacks on to an optional IPartSender.
 */
namespace Ixvazo {
  using System;

  /// <summary>
  /// Holds one session and one optional sink for its whole life; almost every public member is a
  /// one-call pass-through to that session or to an object or list the session returns.
  /// </summary>
  internal class SecureMessageSender : Ixvazo.IPolicyWriter, System.IDisposable {

    public const int ModeFirst = 0;
    public const int ModeSecond = 1;
    public const int ModeThird = 2;
    public const int StateFirst = 0;
    public const int StateSecond = 1;
    public const int StateThird = 2;

    /// <summary>
    /// Store-type codes read by the three name getters and written by the three name setters
    /// (KeyStoreType, PolicyKeyStoreType, DecryptKeyStoreType). The codes run 0 to 22 without gaps
    /// and then jump to 99, so a name lookup rejects every value from 23 to 98.
    /// </summary>
    private const int IxvazoCertStoreTypeStandard = 0;
    private const int IxvazoCertStoreTypeMachine = 1;
    private const int IxvazoCertStoreTypePfxFile = 2;
    private const int IxvazoCertStoreTypePfxBlob = 3;
    private const int IxvazoCertStoreTypeJksFile = 4;
    private const int IxvazoCertStoreTypeJksBlob = 5;
    private const int IxvazoCertStoreTypePemKeyFile = 6;
    private const int IxvazoCertStoreTypePemKeyBlob = 7;
    private const int IxvazoCertStoreTypePublicKeyFile = 8;
    private const int IxvazoCertStoreTypePublicKeyBlob = 9;
    private const int IxvazoCertStoreTypeSshPublicKeyBlob = 10;
    private const int IxvazoCertStoreTypeP7bFile = 11;
    private const int IxvazoCertStoreTypeP7bBlob = 12;
    private const int IxvazoCertStoreTypeSshPublicKeyFile = 13;
    private const int IxvazoCertStoreTypePpkFile = 14;
    private const int IxvazoCertStoreTypePpkBlob = 15;
    private const int IxvazoCertStoreTypeXmlFile = 16;
    private const int IxvazoCertStoreTypeXmlBlob = 17;
    private const int IxvazoCertStoreTypeJwkFile = 18;
    private const int IxvazoCertStoreTypeJwkBlob = 19;
    private const int IxvazoCertStoreTypeSecurityKey = 20;
    private const int IxvazoCertStoreTypeBcfksFile = 21;
    private const int IxvazoCertStoreTypeBcfksBlob = 22;
    /// <summary>
    /// AUTO stands alone at 99. A new store type needs a constant here and a case in all six
    /// store-type switches; without the cases its name is rejected and its number shows up as
    /// invalid.
    /// </summary>
    private const int IxvazoCertStoreTypeAuto = 99;

    /// <summary>
    /// Profile codes 0 to 2, which GetProfileKindName and SetProfileKindName pair with STANDARD,
    /// ENTSOG and ESENS. The constructor starts the session at 0 through SetProfile(0).
    /// </summary>
    private const int IxvazoMsgBoxBindAsyncTypeStandard = 0;
    private const int IxvazoMsgBoxBindAsyncTypeEntsog = 1;
    private const int IxvazoMsgBoxBindAsyncTypeEsens = 2;

    /// <summary>
    /// Receipt-mode codes 0 to 2, which GetSyncModeName and SetSyncModeName pair with SYNC, ASYNC
    /// and NONE. SetSyncModeId writes them through session.SetPackageMessageType, which the
    /// constructor first calls with 0.
    /// </summary>
    private const int IxvazoMbpDataFlowBindTypeSync = 0;
    private const int IxvazoMbpDataFlowBindTypeAsync = 1;
    private const int IxvazoMbpDataFlowBindTypeNone = 2;

    /// <summary>
    /// Every accessor dereferences this field without a null check. It remains null if the
    /// As4ServerSession constructor throws PgpException, because the constructor's catch swallows
    /// that, and it becomes null again after Dispose. In both cases any later accessor throws
    /// NullReferenceException.
    /// </summary>
    private As4ServerSession session;
    /// <summary>
    /// Receives the forwarded callbacks. It may be null, and then each WritePolicy* call does
    /// nothing. It is read fresh on every callback, so a SetCallbackSink call takes effect at the
    /// next callback.
    /// </summary>
    private IPartSender callbackSink;

    /// <summary>
    /// Creates an instance with no sink by going through the one-argument constructor with null.
    /// That constructor in turn passes null as the second object.
    /// </summary>
    public SecureMessageSender() : this((IPartSender)null) {
    }

    /// <summary>
    /// With d left null, the full constructor hands this instance to the session twice, in both
    /// argument positions.
    /// </summary>
    public SecureMessageSender(IPartSender c) : this(c, (Object)null) {
    }

    /// <summary>
    /// The only constructor that does the work. c is stored before the session is created, so a
    /// sink is in place by the time the session exists.
    /// </summary>
    public SecureMessageSender(IPartSender c, object d) {
      callbackSink = c;
      // A PgpException from any step below ends the sequence early and quietly: the later starting
      // values are never applied and nothing reaches the caller. If the session constructor itself
      // throws, session stays null.
      try {
        // The first argument is always this instance. The second is d, or this instance again when
        // d is null; for example, new SecureMessageSender(sink) results in As4ServerSession(this,
        // this).
        session = new As4ServerSession(this, d == null ? this : d);
        // Most text slots start as empty strings. Each is set here so that a getter has a defined
        // starting value before the caller changes anything.
        session.SetAgreementRef("");
        session.SetAsyncReceiptInfoDir("");
        session.SetConversationId("");
        // AES128GCM is the starting encryption algorithm. SetEngineVersion later writes through
        // this same session setter and replaces it.
        session.SetEncryptionAlgorithm("AES128GCM");
        session.SetTempDir("");
        session.SetLogDirectory("");
        session.SetMpc("");
        // Profile 0 is the code GetProfileKindName reports as STANDARD. Package message type 0 is
        // the code SetSyncModeName stores for SYNC.
        session.SetProfile(0);
        session.SetPackageMessageType(0);
        session.SetRefToMessageId("");
        // WriteMessage is called once with an empty string. SetPolicyStatus calls the same method
        // later with caller text.
        session.WriteMessage("");
        // The service and action slots start with fixed URIs, which SetPolicyMode and
        // SetPolicyScope replace.
        session.SetService("http://docs.oasis-open.org/ebxml-msg/as4/200902/service");
        session.SetAction("http://docs.oasis-open.org/ebxml-msg/as4/200902/action");
        session.SetServiceType("");
        // sha-256 is the starting signature hash. GetPolicyFlags reads it and SetPolicyFlags
        // replaces it through the same pair of session methods.
        session.SetSignatureHashAlgorithm("sha-256");
      } catch (Ixvazo.PgpException) {
      }
    }

    /// <summary>
    /// Disposes the session and clears the field. The sink field is left as it is.
    /// </summary>
    public void Dispose() {
      // The null check means a second Dispose does nothing. Dispose also does nothing when session
      // creation failed in the constructor.
      if (session != null) {
        session.Dispose();
        session = null;
      }
    }

    /// <summary>
    /// Replaces the sink; passing null turns forwarding off. It does not touch the session.
    /// </summary>
    public void SetCallbackSink(Ixvazo.IPartSender c) {
      callbackSink = c;
    }

    /// <summary>
    /// Returns session.GetResponseHeaders() unchanged. There is no try here, so a PgpException
    /// reaches the caller without being converted.
    /// </summary>
    public string GetRawValue() {
      return session.GetResponseHeaders();
    }
    /// <summary>
    /// Stores c through session.SetAgreementRef, which the constructor first fills with an empty
    /// string. Setters built this way rethrow PgpException as CryptoException with the original
    /// exception as the argument, so callers only need to catch one type.
    /// </summary>
    public void SetKeyId(string c) {
      try {
        session.SetAgreementRef(c);
      } catch (Ixvazo.PgpException d) {
        // The original exception is passed into CryptoException rather than discarded, so its
        // message and type stay available to the caller.
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// This group and the next three methods replace the session's from-party object as a whole
    /// through SetFromParty. Passing null is the reset form here.
    /// </summary>
    public void ResetSigningCertificate() {
      try {
        // Passes null instead of building an object. Compare SetDefaultSigningCertificate, which
        // installs an empty NamespacedPairs instead.
        session.SetFromParty(null);
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Installs a NamespacedPairs built with no arguments; its fields can then be filled through
    /// the SetSigning* field setters below.
    /// </summary>
    public void SetDefaultSigningCertificate() {
      try {
        session.SetFromParty(new Ixvazo.NamespacedPairs());
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// c and d go to NamespacedPairs(c, d) in the same order. Nothing is validated here, so null or
    /// empty strings reach that constructor as given.
    /// </summary>
    public void SetSigningCertificate(string c, string d) {
      try {
        session.SetFromParty(new Ixvazo.NamespacedPairs(c, d));
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Three-string form: c, d and i go unchanged to NamespacedPairs(c, d, i).
    /// </summary>
    public void SetSigningCertificateFull(string c, string d, string i) {
      try {
        session.SetFromParty(new Ixvazo.NamespacedPairs(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }

    /// <summary>
    /// Subject, issuer and serial map to GetFirstKey, GetFirstValue and GetNamespaceUri on the
    /// object returned by session.GetFrom(). These getters have no try, so their exceptions reach
    /// the caller unconverted.
    /// </summary>
    public string GetSigningSubject() {
      return session.GetFrom().GetFirstKey();
    }
    /// <summary>
    /// Edits the first key on the object from session.GetFrom() instead of building a new
    /// NamespacedPairs, so the other two fields on that object stay as they were.
    /// </summary>
    public void SetSigningSubject(string c) {
      try {
        session.GetFrom().SetFirstKey(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Reads GetFirstValue from session.GetFrom(), the field that SetSigningIssuer writes.
    /// </summary>
    public string GetSigningIssuer() {
      return session.GetFrom().GetFirstValue();
    }
    public void SetSigningIssuer(string c) {
      try {
        session.GetFrom().SetFirstValue(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Reads GetNamespaceUri from session.GetFrom(), the field that SetSigningSerial writes.
    /// </summary>
    public string GetSigningSerial() {
      return session.GetFrom().GetNamespaceUri();
    }
    public void SetSigningSerial(string c) {
      try {
        session.GetFrom().SetNamespaceUri(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// This group mirrors the signing-certificate group, but goes through session.SetToParty. Null
    /// resets the slot.
    /// </summary>
    public void ResetEncryptionCertificate() {
      try {
        session.SetToParty(null);
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Installs an empty NamespacedPairs as the to-party.
    /// </summary>
    public void SetDefaultEncryptionCertificate() {
      try {
        session.SetToParty(new Ixvazo.NamespacedPairs());
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// c and d go to NamespacedPairs(c, d) in order, without checks.
    /// </summary>
    public void SetEncryptionCertificate(string c, string d) {
      try {
        session.SetToParty(new Ixvazo.NamespacedPairs(c, d));
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Three-string form, forwarded unchanged to NamespacedPairs(c, d, i).
    /// </summary>
    public void SetEncryptionCertificateFull(string c, string d, string i) {
      try {
        session.SetToParty(new Ixvazo.NamespacedPairs(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }

    /// <summary>
    /// The encryption subject, issuer and serial are read and edited on the object returned by
    /// session.GetUserAgent(). They use the same GetFirstKey, GetFirstValue and GetNamespaceUri
    /// mapping as the signing accessors.
    /// </summary>
    public string GetEncryptionSubject() {
      return session.GetUserAgent().GetFirstKey();
    }
    /// <summary>
    /// Edits only the first key of session.GetUserAgent(); the object itself is not replaced.
    /// </summary>
    public void SetEncryptionSubject(string c) {
      try {
        session.GetUserAgent().SetFirstKey(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Reads GetFirstValue from session.GetUserAgent(), the field that SetEncryptionIssuer writes.
    /// </summary>
    public string GetEncryptionIssuer() {
      return session.GetUserAgent().GetFirstValue();
    }
    public void SetEncryptionIssuer(string c) {
      try {
        session.GetUserAgent().SetFirstValue(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Reads GetNamespaceUri from session.GetUserAgent(), the field that SetEncryptionSerial
    /// writes.
    /// </summary>
    public string GetEncryptionSerial() {
      return session.GetUserAgent().GetNamespaceUri();
    }
    public void SetEncryptionSerial(string c) {
      try {
        session.GetUserAgent().SetNamespaceUri(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Returns the result of session.ResetRequestKind() unchanged, without any exception
    /// conversion.
    /// </summary>
    public string GetRawAlgorithm() {
      return session.ResetRequestKind();
    }
    /// <summary>
    /// Writes c through session.SetAsyncReceiptInfoDir, which the constructor starts as an empty
    /// string.
    /// </summary>
    public void SetSignatureAlgorithm(string c) {
      try {
        session.SetAsyncReceiptInfoDir(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// This group replaces the session's signing-cert slot through SetSigningCert. Null clears it,
    /// the no-argument CertificateManager2 gives a default, and the other overloads pass their
    /// arguments on.
    /// </summary>
    public void ResetEncryptionKey() {
      try {
        session.SetSigningCert(null);
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Installs a CertificateManager2 built with no arguments.
    /// </summary>
    public void SetDefaultEncryptionKey() {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2());
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// A single string is passed to CertificateManager2(c) without checks.
    /// </summary>
    public void SetEncryptionKeyName(string c) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// The array is cloned before it is passed on, so later changes the caller makes to c do not
    /// reach the stored object. A null c is passed on as null without any clone.
    /// </summary>
    public void SetEncryptionKeyBytes(byte[] c) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c != null ? (byte[]) c.Clone() : null));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// The int and three strings go to CertificateManager2(c, d, i, k) in order, with no checks in
    /// this method.
    /// </summary>
    public void SetKeyEntry(int c, string d, string i, string k) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c, d, i, k));
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    /// <summary>
    /// Five-argument form: the same forwarding plus the extra string n.
    /// </summary>
    public void SetKeyEntryFull(int c, string d, string i, string k, string n) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c, d, i, k, n));
      } catch (Ixvazo.PgpException o) {
        throw new Ixvazo.CryptoException(o);
      }
    }
    /// <summary>
    /// Only the trailing array k is cloned; the int and the strings are passed as given.
    /// </summary>
    public void SetKeyEntryBytes(int c, string d, string i, byte[] k) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c, d, i, k != null ? (byte[]) k.Clone() : null));
      } catch (Ixvazo.PgpException y) {
        throw new Ixvazo.CryptoException(y);
      }
    }
    /// <summary>
    /// Here the array comes second, so d is cloned while i and k pass unchanged.
    /// </summary>
    public void SetKeyEntryBytesFirst(int c, byte[] d, string i, string k) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k));
      } catch (Ixvazo.PgpException s) {
        throw new Ixvazo.CryptoException(s);
      }
    }
    /// <summary>
    /// d is cloned, and c, i, k and n are passed on as they are.
    /// </summary>
    public void SetKeyEntryBytesFull(int c, byte[] d, string i, string k, string n) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k, n));
      } catch (Ixvazo.PgpException v) {
        throw new Ixvazo.CryptoException(v);
      }
    }
    /// <summary>
    /// Each array is cloned on its own, and either one may be null, which is passed on as null. An
    /// example call is SetKeyEntryBothBytes(2, pfxBytes, "", null).
    /// </summary>
    public void SetKeyEntryBothBytes(int c, byte[] d, string i, byte[] k) {
      try {
        session.SetSigningCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k != null ? (byte[]) k.Clone() : null));
      } catch (Ixvazo.PgpException y) {
        throw new Ixvazo.CryptoException(y);
      }
    }

    /// <summary>
    /// The Key* field accessors from here through GetKeyValueDetail all work on the object returned
    /// by session.GetIfModifiedSince(). Each one reads or writes a single field of it; the getters
    /// have no try, while the setters convert PgpException.
    /// </summary>
    public string GetKeyValueString() {
      return session.GetIfModifiedSince().GetNotAfter();
    }
    /// <summary>
    /// Returns GetPublicBytes() as that object gives it. This method makes no copy, whereas the
    /// byte setters in this group clone their input.
    /// </summary>
    public byte[] GetKeyValueBytes() {
      return session.GetIfModifiedSince().GetPublicBytes();
    }
    /// <summary>
    /// Clones c before SetKeyData, so the stored bytes no longer depend on the caller's array.
    /// </summary>
    public void SetKeyValueBytes(byte[] c) {
      try {
        session.GetIfModifiedSince().SetKeyData(c != null ? (byte[]) c.Clone() : null);
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Passes StringHelper.SubArray(c, d, i) to SetKeyData. No Clone is applied here, so whatever
    /// SubArray returns is stored.
    /// </summary>
    public void SetKeyValueSegment(byte[] c, int d, int i) {
      try {
        session.GetIfModifiedSince().SetKeyData(Ixvazo.StringHelper.SubArray(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Converts the string with StringHelper.DecodeBytes and stores the resulting bytes. An
    /// exception from DecodeBytes is converted only if it is a PgpException.
    /// </summary>
    public void SetKeyValueEncoded(string c) {
      try {
        session.GetIfModifiedSince().SetKeyData(Ixvazo.StringHelper.DecodeBytes(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Reads GetNotBefore() from the GetIfModifiedSince() object.
    /// </summary>
    public string GetKeyValueHex() {
      return session.GetIfModifiedSince().GetNotBefore();
    }
    /// <summary>
    /// The text getter and setter use the ExtKeyUsage field of the same returned object.
    /// </summary>
    public string GetKeyValueText() {
      return session.GetIfModifiedSince().GetExtKeyUsage();
    }
    /// <summary>
    /// Writes c to SetExtKeyUsage on the object from GetIfModifiedSince(); the object itself is not
    /// replaced.
    /// </summary>
    public void SetKeyValueText(string c) {
      try {
        session.GetIfModifiedSince().SetExtKeyUsage(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Returns GetMd5Fingerprint() from the GetIfModifiedSince() object.
    /// </summary>
    public string GetKeyValueFingerprint() {
      return session.GetIfModifiedSince().GetMd5Fingerprint();
    }
    public string GetKeyValueAlias() {
      return session.GetIfModifiedSince().GetCommonName();
    }
    public string GetKeyValueLabel() {
      return session.GetIfModifiedSince().GetPrivateKeyExport();
    }
    /// <summary>
    /// Returns HasPrivateKey() of that object as a bool; there is no try, so exceptions pass
    /// through.
    /// </summary>
    public bool GetKeyValueFlag() {
      return session.GetIfModifiedSince().HasPrivateKey();
    }
    public string GetKeyValueSubject() {
      return session.GetIfModifiedSince().GetPrivateKeyInfo();
    }
    public string GetKeyValueIssuer() {
      return session.GetIfModifiedSince().GetPrivateKeyExportXml();
    }
    public string GetKeyValuePath() {
      return session.GetIfModifiedSince().GetKeyAlgorithmName();
    }
    public void SetKeyValuePath(string c) {
      try {
        session.GetIfModifiedSince().SetStorePasswordIfOpen(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Returns the object's GetVersion() as an int.
    /// </summary>
    public int GetKeyValueSize() {
      return session.GetIfModifiedSince().GetVersion();
    }
    public string GetKeyValueProvider() {
      return session.GetIfModifiedSince().GetSerialNumber();
    }
    public string GetKeyValueContainer() {
      return session.GetIfModifiedSince().GetSignature();
    }
    /// <summary>
    /// Raw certificate bytes come from GetCertData(); this method makes no copy.
    /// </summary>
    public byte[] GetKeyValueRaw() {
      return session.GetIfModifiedSince().GetCertData();
    }
    /// <summary>
    /// Clones c before SetCertData. A null c is stored as null.
    /// </summary>
    public void SetKeyValueRaw(byte[] c) {
      try {
        session.GetIfModifiedSince().SetCertData(c != null ? (byte[]) c.Clone() : null);
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Stores the result of StringHelper.SubArray(c, d, i) as cert data, without a clone in this
    /// method.
    /// </summary>
    public void SetKeyValueRawSegment(byte[] c, int d, int i) {
      try {
        session.GetIfModifiedSince().SetCertData(Ixvazo.StringHelper.SubArray(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Decodes the string with StringHelper.DecodeBytes and stores the bytes as cert data.
    /// </summary>
    public void SetKeyValueRawEncoded(string c) {
      try {
        session.GetIfModifiedSince().SetCertData(Ixvazo.StringHelper.DecodeBytes(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Reads GetStorePassword() from the GetIfModifiedSince() object.
    /// </summary>
    public string GetKeyValueSecret() {
      return session.GetIfModifiedSince().GetStorePassword();
    }
    /// <summary>
    /// Writes c through SetStorePassword on that object.
    /// </summary>
    public void SetKeyValueSecret(string c) {
      try {
        session.GetIfModifiedSince().SetStorePassword(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Raw integer store type. GetKeyStoreTypeName turns it into a name, and SetKeyStoreTypeValue
    /// writes it back.
    /// </summary>
    public int GetKeyStoreTypeValue() {
      return session.GetIfModifiedSince().GetStoreType();
    }

    /// <summary>
    /// The property getter of the certificate store type as a string
    /// </summary>
    public string GetKeyStoreTypeName() {
      // Maps the integer from GetKeyStoreTypeValue to a fixed name. For example, 2 gives PFXFILE,
      // 13 gives SSHPUBLIC_KEY_FILE and 99 gives AUTO. Any other value, such as 23 or -1, raises a
      // PgpException carrying that number, which the catch turns into CryptoException.
      try {
        int c = this.GetKeyStoreTypeValue();
        switch (c) {
          case IxvazoCertStoreTypeStandard:
            return "USER";
          case IxvazoCertStoreTypeMachine:
            return "MACHINE";
          case IxvazoCertStoreTypePfxFile:
            return "PFXFILE";
          case IxvazoCertStoreTypePfxBlob:
            return "PFXBLOB";
          case IxvazoCertStoreTypeJksFile:
            return "JKSFILE";
          case IxvazoCertStoreTypeJksBlob:
            return "JKSBLOB";
          case IxvazoCertStoreTypePemKeyFile:
            return "PEMKEY_FILE";
          case IxvazoCertStoreTypePemKeyBlob:
            return "PEMKEY_BLOB";
          case IxvazoCertStoreTypePublicKeyFile:
            return "PUBLIC_KEY_FILE";
          case IxvazoCertStoreTypePublicKeyBlob:
            return "PUBLIC_KEY_BLOB";
          case IxvazoCertStoreTypeSshPublicKeyBlob:
            return "SSHPUBLIC_KEY_BLOB";
          case IxvazoCertStoreTypeP7bFile:
            return "P7BFILE";
          case IxvazoCertStoreTypeP7bBlob:
            return "P7BBLOB";
          case IxvazoCertStoreTypeSshPublicKeyFile:
            return "SSHPUBLIC_KEY_FILE";
          case IxvazoCertStoreTypePpkFile:
            return "PPKFILE";
          case IxvazoCertStoreTypePpkBlob:
            return "PPKBLOB";
          case IxvazoCertStoreTypeXmlFile:
            return "XMLFILE";
          case IxvazoCertStoreTypeXmlBlob:
            return "XMLBLOB";
          case IxvazoCertStoreTypeJwkFile:
            return "JWKFILE";
          case IxvazoCertStoreTypeJwkBlob:
            return "JWKBLOB";
          case IxvazoCertStoreTypeSecurityKey:
            return "SECURITY_KEY";
          case IxvazoCertStoreTypeBcfksFile:
            return "BCFKSFILE";
          case IxvazoCertStoreTypeBcfksBlob:
            return "BCFKSBLOB";
          case IxvazoCertStoreTypeAuto:
            return "AUTO";
          default:
            // The default branch covers every int not listed above, including the whole range from
            // 23 to 98.
            throw new Ixvazo.PgpException("The Enum value '" + c.ToString() + "' is invalid.");
        }
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// The property setter of the certificate store type
    /// </summary>
    public void SetKeyStoreTypeValue(int c) {
      // This method does no range check of its own and passes c straight to SetStoreType. Any
      // limits on c are up to that object.
      try {
        session.GetIfModifiedSince().SetStoreType(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The property setter of the certificate store type from a string
    /// </summary>
    public void SetKeyStoreTypeName(string c) {
      // Null is rejected first, because c.ToUpper() would otherwise throw NullReferenceException,
      // which the PgpException catch would not convert. After that, the input is upper-cased
      // before matching.
      try {
        if (c == null) {
          throw new Ixvazo.PgpException("The Enum string value can't be null.");
        }
        // Matching is done on the upper-cased text, so "jksblob" selects 5 and "Auto" selects 99.
        // The names must match exactly: "PFX" or "PEMKEY-FILE" falls to the default branch.
        switch (c.ToUpper()) {
          case "USER":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeStandard);
            break;
          case "MACHINE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeMachine);
            break;
          case "PFXFILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePfxFile);
            break;
          case "PFXBLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePfxBlob);
            break;
          case "JKSFILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeJksFile);
            break;
          case "JKSBLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeJksBlob);
            break;
          case "PEMKEY_FILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePemKeyFile);
            break;
          case "PEMKEY_BLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePemKeyBlob);
            break;
          case "PUBLIC_KEY_FILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePublicKeyFile);
            break;
          case "PUBLIC_KEY_BLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePublicKeyBlob);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeSshPublicKeyBlob);
            break;
          case "P7BFILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeP7bFile);
            break;
          case "P7BBLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeP7bBlob);
            break;
          case "SSHPUBLIC_KEY_FILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeSshPublicKeyFile);
            break;
          case "PPKFILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePpkFile);
            break;
          case "PPKBLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypePpkBlob);
            break;
          case "XMLFILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeXmlFile);
            break;
          case "XMLBLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeXmlBlob);
            break;
          case "JWKFILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeJwkFile);
            break;
          case "JWKBLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeJwkBlob);
            break;
          case "SECURITY_KEY":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeSecurityKey);
            break;
          case "BCFKSFILE":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeBcfksFile);
            break;
          case "BCFKSBLOB":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeBcfksBlob);
            break;
          case "AUTO":
            this.SetKeyStoreTypeValue(IxvazoCertStoreTypeAuto);
            break;
          default:
            // An unknown name is reported with the caller's original spelling in the message, not
            // the upper-cased form.
            throw new Ixvazo.PgpException("The Enum string value '" + c + "' is invalid.");
        }
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public string GetKeyValueSource() {
      return session.GetIfModifiedSince().GetSubjectNameText();
    }
    public void SetKeyValueSource(string c) {
      try {
        session.GetIfModifiedSince().SetKeyAlias(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Returns GetSubjectAltNames() from the GetIfModifiedSince() object.
    /// </summary>
    public string GetKeyValueOwner() {
      return session.GetIfModifiedSince().GetSubjectAltNames();
    }
    public string GetKeyValueScope() {
      return session.GetIfModifiedSince().GetSubjectKeyHash();
    }
    public string GetKeyValueUsage() {
      return session.GetIfModifiedSince().GetSubjectText();
    }
    public string GetKeyValueLocation() {
      return session.GetIfModifiedSince().GetIssuerHash();
    }
    public string GetKeyValueTarget() {
      return session.GetIfModifiedSince().GetKeyUsageName();
    }
    public void SetKeyValueTarget(string c) {
      try {
        session.GetIfModifiedSince().SetKeyUsageName(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// The limit pair reads and writes the integer KeyUsageFlags field of the same object.
    /// </summary>
    public int GetKeyValueLimit() {
      return session.GetIfModifiedSince().GetKeyUsageFlags();
    }
    /// <summary>
    /// Passes c to SetKeyUsageFlags unchanged; no mask or range is applied here.
    /// </summary>
    public void SetKeyValueLimit(int c) {
      try {
        session.GetIfModifiedSince().SetKeyUsageFlags(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Returns GetSignatureAlgorithm() from that object.
    /// </summary>
    public string GetKeyValueDetail() {
      return session.GetIfModifiedSince().GetSignatureAlgorithm();
    }

    public string GetEngineStatus() {
      return session.GetReferer();
    }
    /// <summary>
    /// Writes c through session.SetConversationId, which the constructor starts as an empty string.
    /// </summary>
    public void SetEngineStatus(string c) {
      try {
        session.SetConversationId(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The attachment methods use the list returned by session.GetUsePlatformHttpClient(), whose
    /// entries are EdiMessage objects addressed by position c. Add, RemoveAt and Clear have no try,
    /// so their exceptions reach the caller unconverted.
    /// </summary>
    public void RemoveAttachmentAt(int c) {
      session.GetUsePlatformHttpClient().RemoveAt(c);
    }
    /// <summary>
    /// Clears every attachment entry in that list with one call.
    /// </summary>
    public void ClearAttachments() {
      session.GetUsePlatformHttpClient().Clear();
    }
    /// <summary>
    /// Appends an EdiMessage built with no arguments, whose fields are then filled through the
    /// indexed setters.
    /// </summary>
    public void AddAttachment() {
      session.GetUsePlatformHttpClient().Add(new Ixvazo.EdiMessage());
    }
    /// <summary>
    /// Clones the bytes before building the EdiMessage and passes d as its second argument. A null
    /// array is passed on as null.
    /// </summary>
    public void AddAttachmentBytes(byte[] c, string d) {
      session.GetUsePlatformHttpClient().Add(new Ixvazo.EdiMessage(c != null ? (byte[]) c.Clone() : null, d));
    }
    /// <summary>
    /// Builds the EdiMessage from two strings, c and d, in order.
    /// </summary>
    public void AddAttachmentNamed(string c, string d) {
      session.GetUsePlatformHttpClient().Add(new Ixvazo.EdiMessage(c, d));
    }
    /// <summary>
    /// Returns the current Count of the attachment list, which is the bound for the index argument
    /// of the accessors below.
    /// </summary>
    public int GetAttachmentCount() {
      return session.GetUsePlatformHttpClient().Count;
    }
    /// <summary>
    /// Each indexed accessor casts the entry at c to EdiMessage. An entry of another type throws
    /// InvalidCastException, which no handler in this class catches. This getter returns GetData()
    /// without copying it.
    /// </summary>
    public byte[] GetAttachmentBytes(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetData();
    }
    /// <summary>
    /// Decodes the attachment's bytes with the encoding name the session reports at the moment of
    /// the call. Changing that encoding changes the text returned for the same bytes.
    /// </summary>
    public string GetAttachmentText(int c) {
      try {
        return Ixvazo.TextEncoder.GetString(((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetData(), session.GetEncodingName());
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Clones d before SetData, so the stored attachment bytes are independent of the caller's
    /// array.
    /// </summary>
    public void SetAttachmentBytes(int c, byte[] d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetData(d != null ? (byte[]) d.Clone() : null);
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    /// <summary>
    /// Stores StringHelper.SubArray(d, i, k) as the attachment data, with no clone in this method.
    /// </summary>
    public void SetAttachmentSegment(int c, byte[] d, int i, int k) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetData(Ixvazo.StringHelper.SubArray(d, i, k));
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    /// <summary>
    /// Decodes d with StringHelper.DecodeBytes and stores the bytes, so this is a different path
    /// from the encoding-based GetAttachmentText.
    /// </summary>
    public void SetAttachmentEncoded(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetData(Ixvazo.StringHelper.DecodeBytes(d));
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the name getter and SetAttachmentNameValue use the EdiMessage ContentType field.
    /// </summary>
    public string GetAttachmentName(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetContentType();
    }
    public void SetAttachmentNameValue(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetContentType(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the type getter and SetAttachmentType use the EdiMessage ContentName field.
    /// </summary>
    public string GetAttachmentType(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetContentName();
    }
    public void SetAttachmentType(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetContentName(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Returns the entry's content stream cast to System.IO.Stream.
    /// </summary>
    public System.IO.Stream GetAttachmentStream(int c) {
      return (System.IO.Stream) ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetContentStream();
    }
    /// <summary>
    /// The incoming Stream is cast to Ixvazo.ByteStream2. A stream of any other class throws
    /// InvalidCastException, which is not converted, while null passes through the cast as null.
    /// </summary>
    public void SetAttachmentStream(int c, System.IO.Stream d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetContentStream((Ixvazo.ByteStream2) d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the id getter and SetAttachmentId use the EdiMessage FileName field.
    /// </summary>
    public string GetAttachmentId(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetFileName();
    }
    public void SetAttachmentId(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetFileName(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// The content-stream pair uses the entry's secondary stream and not the stream used by
    /// GetAttachmentStream.
    /// </summary>
    public System.IO.Stream GetAttachmentContentStream(int c) {
      return (System.IO.Stream) ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetSecondaryStream();
    }
    /// <summary>
    /// The same ByteStream2 cast rule applies here: any other Stream class throws
    /// InvalidCastException, and null passes through.
    /// </summary>
    public void SetAttachmentContentStream(int c, System.IO.Stream d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetSecondaryStream((Ixvazo.ByteStream2) d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the flags getter and setter use the entry's integer PartCount field.
    /// </summary>
    public int GetAttachmentFlags(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetPartCount();
    }
    public void SetAttachmentFlags(int c, int d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetPartCount(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the size getter and setter use the entry's integer CurrentIndex field.
    /// </summary>
    public int GetAttachmentSize(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetCurrentIndex();
    }
    public void SetAttachmentSize(int c, int d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetCurrentIndex(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the description getter and setter use the entry's CurrentPartName field.
    /// </summary>
    public string GetAttachmentDescription(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetCurrentPartName();
    }
    public void SetAttachmentDescription(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetCurrentPartName(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the mime getter and setter use the entry's CurrentPartValue field.
    /// </summary>
    public string GetAttachmentMime(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetCurrentPartValue();
    }
    public void SetAttachmentMime(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetCurrentPartValue(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the charset getter and setter use the entry's Subject field.
    /// </summary>
    public string GetAttachmentCharset(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetSubject();
    }
    public void SetAttachmentCharset(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetSubject(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the encoding getter and setter use the entry's TransferEncoding field.
    /// </summary>
    public string GetAttachmentEncoding(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetTransferEncoding();
    }
    public void SetAttachmentEncoding(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetTransferEncoding(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Both the disposition getter and setter use the entry's ContentDisposition field.
    /// </summary>
    public string GetAttachmentDisposition(int c) {
      return ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).GetContentDisposition();
    }
    public void SetAttachmentDisposition(int c, string d) {
      try {
        ((Ixvazo.EdiMessage) (session.GetUsePlatformHttpClient()[c])).SetContentDisposition(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetEngineVersion() {
      return session.GetHost();
    }
    /// <summary>
    /// Writes c through session.SetEncryptionAlgorithm and replaces the AES128GCM value that the
    /// constructor set.
    /// </summary>
    public void SetEngineVersion(string c) {
      try {
        session.SetEncryptionAlgorithm(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The recipient methods use the list from session.GetHttpVersion(), which holds ErrorDetail
    /// entries addressed by position c. Add, RemoveAt and Clear convert no exceptions.
    /// </summary>
    public void RemoveRecipientAt(int c) {
      session.GetHttpVersion().RemoveAt(c);
    }
    public void ClearRecipients() {
      session.GetHttpVersion().Clear();
    }
    /// <summary>
    /// Appends an ErrorDetail built with no arguments, whose fields are set afterwards by index.
    /// </summary>
    public void AddRecipient() {
      session.GetHttpVersion().Add(new Ixvazo.ErrorDetail());
    }
    /// <summary>
    /// ErrorDetail(c, d) takes a string and an int, and neither is checked here.
    /// </summary>
    public void AddRecipientWithId(string c, int d) {
      session.GetHttpVersion().Add(new Ixvazo.ErrorDetail(c, d));
    }
    /// <summary>
    /// The four-argument form passes string, int, string, string in the order given.
    /// </summary>
    public void AddRecipientFull(string c, int d, string i, string k) {
      session.GetHttpVersion().Add(new Ixvazo.ErrorDetail(c, d, i, k));
    }
    public int GetRecipientCount() {
      return session.GetHttpVersion().Count;
    }
    /// <summary>
    /// Name, address, role, certificate, key id, alias, flags and label map to ErrorDetail
    /// Category, ErrorCode, Description, Location, Protocol, Reference, Severity and
    /// ShortDescription. Each getter and setter in a pair uses the same field.
    /// </summary>
    public string GetRecipientName(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetCategory();
    }
    public void SetRecipientName(int c, string d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetCategory(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetRecipientAddress(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetErrorCode();
    }
    public void SetRecipientAddress(int c, string d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetErrorCode(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetRecipientRole(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetDescription();
    }
    public void SetRecipientRole(int c, string d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetDescription(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetRecipientCertificate(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetLocation();
    }
    public void SetRecipientCertificate(int c, string d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetLocation(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetRecipientKeyId(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetProtocol();
    }
    public void SetRecipientKeyId(int c, string d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetProtocol(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetRecipientAlias(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetReference();
    }
    public void SetRecipientAlias(int c, string d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetReference(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Flags is the only integer field in the recipient entries; it reads Severity.
    /// </summary>
    public int GetRecipientFlags(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetSeverity();
    }
    /// <summary>
    /// Writes the int to SetSeverity with no range check in this method.
    /// </summary>
    public void SetRecipientFlags(int c, int d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetSeverity(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetRecipientLabel(int c) {
      return ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).GetShortDescription();
    }
    public void SetRecipientLabel(int c, string d) {
      try {
        ((Ixvazo.ErrorDetail) (session.GetHttpVersion()[c])).SetShortDescription(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// GetPolicyName and SetPolicyName both use the session's temp directory value, which the
    /// constructor starts as an empty string.
    /// </summary>
    public string GetPolicyName() {
      return session.GetTempDir();
    }
    public void SetPolicyName(string c) {
      try {
        session.SetTempDir(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Both policy getters read from the object returned by session.GetCookieCount(): the digest
    /// comes from its GetValue() and the key id from its GetKey().
    /// </summary>
    public string GetPolicyDigest() {
      return session.GetCookieCount().GetValue();
    }
    public string GetPolicyKeyId() {
      return session.GetCookieCount().GetKey();
    }

    /// <summary>
    /// The profile name pair uses the session's log directory, which the constructor starts as an
    /// empty string.
    /// </summary>
    public string GetProfileName() {
      return session.GetLogDirectory();
    }
    /// <summary>
    /// Writes c through session.SetLogDirectory, converting PgpException as the other setters do.
    /// </summary>
    public void SetProfileName(string c) {
      try {
        session.SetLogDirectory(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Returns session.GetLogPath() and has no matching setter.
    /// </summary>
    public string GetProfileVersion() {
      return session.GetLogPath();
    }

    public string GetProfileSource() {
      return session.GetFollowRedirects();
    }
    public void SetProfileSource(string c) {
      try {
        session.SetMessageId(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The property methods use the list from session.GetCookies(), which holds NamedProperty
    /// entries addressed by position c.
    /// </summary>
    public void RemovePropertyAt(int c) {
      session.GetCookies().RemoveAt(c);
    }
    public void ClearProperties() {
      session.GetCookies().Clear();
    }
    /// <summary>
    /// Appends an empty NamedProperty, to be filled through the indexed setters.
    /// </summary>
    public void AddProperty() {
      session.GetCookies().Add(new Ixvazo.NamedProperty());
    }
    /// <summary>
    /// c and d go to NamedProperty(c, d) in that order.
    /// </summary>
    public void AddPropertyNamed(string c, string d) {
      session.GetCookies().Add(new Ixvazo.NamedProperty(c, d));
    }
    /// <summary>
    /// Three-string form, passed unchanged to NamedProperty(c, d, i).
    /// </summary>
    public void AddPropertyFull(string c, string d, string i) {
      session.GetCookies().Add(new Ixvazo.NamedProperty(c, d, i));
    }
    public int GetPropertyCount() {
      return session.GetCookies().Count;
    }
    /// <summary>
    /// Name reads the NamedProperty Name field, and SetPropertyName writes the same field.
    /// </summary>
    public string GetPropertyName(int c) {
      return ((Ixvazo.NamedProperty) (session.GetCookies()[c])).GetName();
    }
    public void SetPropertyName(int c, string d) {
      try {
        ((Ixvazo.NamedProperty) (session.GetCookies()[c])).SetName(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Value maps to the NamedProperty Prefix field, not to its Value field; the Value field is
    /// reached through the Type pair further down.
    /// </summary>
    public string GetPropertyValue(int c) {
      return ((Ixvazo.NamedProperty) (session.GetCookies()[c])).GetPrefix();
    }
    public void SetPropertyValue(int c, string d) {
      try {
        ((Ixvazo.NamedProperty) (session.GetCookies()[c])).SetPrefix(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Type reads the NamedProperty Value field, and SetPropertyType writes the same field.
    /// </summary>
    public string GetPropertyType(int c) {
      return ((Ixvazo.NamedProperty) (session.GetCookies()[c])).GetValue();
    }
    public void SetPropertyType(int c, string d) {
      try {
        ((Ixvazo.NamedProperty) (session.GetCookies()[c])).SetValue(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    public string GetSessionId() {
      return session.IsIdle();
    }
    /// <summary>
    /// Writes c through session.SetMpc, which the constructor starts as an empty string.
    /// </summary>
    public void SetSessionId(string c) {
      try {
        session.SetMpc(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    public string GetSessionRole() {
      return session.GetEncodeUrl();
    }
    /// <summary>
    /// Passes c to session.SetMessageXml without checks.
    /// </summary>
    public void SetSessionRole(string c) {
      try {
        session.SetMessageXml(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    public string GetSessionScope() {
      return session.GetAuthScheme();
    }
    /// <summary>
    /// Passes c to session.SetOriginalMessageId without checks.
    /// </summary>
    public void SetSessionScope(string c) {
      try {
        session.SetOriginalMessageId(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Returns session.GetStatusLine() as the profile code that GetProfileKindName converts.
    /// </summary>
    public int GetProfileId() {
      return session.GetStatusLine();
    }

    /// <summary>
    /// The property getter of the profile kind as a string
    /// </summary>
    public string GetProfileKindName() {
      // Maps the code from GetProfileId: 0 gives STANDARD, 1 gives ENTSOG and 2 gives ESENS. For
      // example, 3 raises a PgpException carrying the number, which is converted to
      // CryptoException.
      try {
        int c = GetProfileId();
        switch (c) {
          case IxvazoMsgBoxBindAsyncTypeStandard:
            return "STANDARD";
          case IxvazoMsgBoxBindAsyncTypeEntsog:
            return "ENTSOG";
          case IxvazoMsgBoxBindAsyncTypeEsens:
            return "ESENS";
          default:
            // Every code outside 0 to 2, including negative ones, ends up in this branch.
            throw new Ixvazo.PgpException("The Enum value '" + c.ToString() + "' is invalid.");
        }
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// The property setter of the profile kind
    /// </summary>
    public void SetProfileId(int c) {
      // Stores c through session.SetProfile, which the constructor sets to 0. No range check
      // happens in this method.
      try {
        session.SetProfile(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The property setter of the profile kind from a string
    /// </summary>
    public void SetProfileKindName(string c) {
      // Null is rejected before ToUpper so that the caller receives CryptoException rather than
      // NullReferenceException.
      try {
        if (c == null) {
          throw new Ixvazo.PgpException("The Enum string value can't be null.");
        }
        // The input is upper-cased before matching, so "esens" selects 2. Partial or misspelled
        // names throw.
        switch (c.ToUpper()) {
          case "STANDARD":
            SetProfileId(IxvazoMsgBoxBindAsyncTypeStandard);
            break;
          case "ENTSOG":
            SetProfileId(IxvazoMsgBoxBindAsyncTypeEntsog);
            break;
          case "ESENS":
            SetProfileId(IxvazoMsgBoxBindAsyncTypeEsens);
            break;
          default:
            throw new Ixvazo.PgpException("The Enum string value '" + c + "' is invalid.");
        }
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// The trust-store methods replace the session's receipt object through SetReceipt: null, an
    /// empty KeyValue2, or KeyValue2(c, d).
    /// </summary>
    public void ResetTrustStore() {
      try {
        session.SetReceipt(null);
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Installs an empty KeyValue2 built with no arguments.
    /// </summary>
    public void SetDefaultTrustStore() {
      try {
        session.SetReceipt(new Ixvazo.KeyValue2());
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// c and d go to KeyValue2(c, d) in order.
    /// </summary>
    public void SetTrustStore(string c, string d) {
      try {
        session.SetReceipt(new Ixvazo.KeyValue2(c, d));
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// Both trust-store getters read the object from session.GetRequestHeaders(): the name is its
    /// GetValue() and the location its GetKey().
    /// </summary>
    public string GetTrustStoreName() {
      return session.GetRequestHeaders().GetValue();
    }
    public string GetTrustStoreLocation() {
      return session.GetRequestHeaders().GetKey();
    }

    /// <summary>
    /// Returns session.GetAccept() as the code that GetSyncModeName converts.
    /// </summary>
    public int GetSyncModeId() {
      return session.GetAccept();
    }

    /// <summary>
    /// The property getter of the receipt mode as a string
    /// </summary>
    public string GetSyncModeName() {
      // Maps the code: 0 gives SYNC, 1 gives ASYNC and 2 gives NONE. For example, 5 raises a
      // PgpException with the number, which is converted to CryptoException.
      try {
        int c = GetSyncModeId();
        switch (c) {
          case IxvazoMbpDataFlowBindTypeSync:
            return "SYNC";
          case IxvazoMbpDataFlowBindTypeAsync:
            return "ASYNC";
          case IxvazoMbpDataFlowBindTypeNone:
            return "NONE";
          default:
            throw new Ixvazo.PgpException("The Enum value '" + c.ToString() + "' is invalid.");
        }
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// The property setter of the receipt mode
    /// </summary>
    public void SetSyncModeId(int c) {
      // Stores c through session.SetPackageMessageType, which the constructor first sets to 0. No
      // range check happens in this method.
      try {
        session.SetPackageMessageType(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The property setter of the receipt mode from a string
    /// </summary>
    public void SetSyncModeName(string c) {
      // Null is rejected first; otherwise the text is upper-cased, so "async" selects 1 and "none"
      // selects 2.
      try {
        if (c == null) {
          throw new Ixvazo.PgpException("The Enum string value can't be null.");
        }
        switch (c.ToUpper()) {
          case "SYNC":
            SetSyncModeId(IxvazoMbpDataFlowBindTypeSync);
            break;
          case "ASYNC":
            SetSyncModeId(IxvazoMbpDataFlowBindTypeAsync);
            break;
          case "NONE":
            SetSyncModeId(IxvazoMbpDataFlowBindTypeNone);
            break;
          default:
            throw new Ixvazo.PgpException("The Enum string value '" + c + "' is invalid.");
        }
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// The key-list methods use the list from session.GetRequestRecordingText(), which holds
    /// CertificateManager2 entries addressed by position c.
    /// </summary>
    public void RemoveKeyAt(int c) {
      session.GetRequestRecordingText().RemoveAt(c);
    }
    public void ClearKeys() {
      session.GetRequestRecordingText().Clear();
    }
    /// <summary>
    /// Appends a CertificateManager2 built with no arguments.
    /// </summary>
    public void AddKey() {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2());
    }
    public void AddKeyNamed(string c) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c));
    }
    /// <summary>
    /// Clones the array before building the entry; a null array is passed on as null.
    /// </summary>
    public void AddKeyBytes(byte[] c) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c != null ? (byte[]) c.Clone() : null));
    }
    /// <summary>
    /// The int and three strings go to CertificateManager2 in the order given.
    /// </summary>
    public void AddKeyFull(int c, string d, string i, string k) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c, d, i, k));
    }
    public void AddKeyFullExtended(int c, string d, string i, string k, string n) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c, d, i, k, n));
    }
    /// <summary>
    /// Only the trailing array k is cloned; the other arguments pass unchanged.
    /// </summary>
    public void AddKeyWithBytes(int c, string d, string i, byte[] k) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c, d, i, k != null ? (byte[]) k.Clone() : null));
    }
    public void AddKeyWithBytesFirst(int c, byte[] d, string i, string k) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k));
    }
    public void AddKeyWithBytesFull(int c, byte[] d, string i, string k, string n) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k, n));
    }
    /// <summary>
    /// Both arrays are cloned on their own before the entry is built.
    /// </summary>
    public void AddKeyWithBothBytes(int c, byte[] d, string i, byte[] k) {
      session.GetRequestRecordingText().Add(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k != null ? (byte[]) k.Clone() : null));
    }
    public int GetKeyCount() {
      return session.GetRequestRecordingText().Count;
    }
    /// <summary>
    /// Each indexed key accessor casts the entry at c to CertificateManager2. An entry of another
    /// type throws InvalidCastException, which no handler here converts.
    /// </summary>
    public string GetKeyValueAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetNotAfter();
    }
    public byte[] GetKeyBytesAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetPublicBytes();
    }
    /// <summary>
    /// Decodes the entry's public bytes using the session's current encoding name, so the same
    /// bytes give different text if that name changes.
    /// </summary>
    public string GetKeyTextAt(int c) {
      try {
        return Ixvazo.TextEncoder.GetString(((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetPublicBytes(), session.GetEncodingName());
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Clones d before SetKeyData on the entry at c.
    /// </summary>
    public void SetKeyBytesAt(int c, byte[] d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetKeyData(d != null ? (byte[]) d.Clone() : null);
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    /// <summary>
    /// Stores StringHelper.SubArray(d, i, k) on the entry at c, with no clone in this method.
    /// </summary>
    public void SetKeySegmentAt(int c, byte[] d, int i, int k) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetKeyData(Ixvazo.StringHelper.SubArray(d, i, k));
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    /// <summary>
    /// Decodes d with StringHelper.DecodeBytes before SetKeyData, unlike GetKeyTextAt, which
    /// decodes bytes with the session's encoding.
    /// </summary>
    public void SetKeyEncodedAt(int c, string d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetKeyData(Ixvazo.StringHelper.DecodeBytes(d));
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetKeyHexAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetNotBefore();
    }
    public string GetKeyTextValueAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetExtKeyUsage();
    }
    public void SetKeyTextValueAt(int c, string d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetExtKeyUsage(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetKeyFingerprintAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetMd5Fingerprint();
    }
    public string GetKeyAliasAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetCommonName();
    }
    public string GetKeyLabelAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetPrivateKeyExport();
    }
    /// <summary>
    /// Returns HasPrivateKey() of the entry at c.
    /// </summary>
    public bool GetKeyFlagAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).HasPrivateKey();
    }
    public string GetKeySubjectAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetPrivateKeyInfo();
    }
    public string GetKeyIssuerAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetPrivateKeyExportXml();
    }
    public string GetKeyPathAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetKeyAlgorithmName();
    }
    public void SetKeyPathAt(int c, string d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetStorePasswordIfOpen(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public int GetKeySizeAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetVersion();
    }
    public string GetKeyProviderAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetSerialNumber();
    }
    public string GetKeyContainerAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetSignature();
    }
    public byte[] GetKeyRawAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetCertData();
    }
    /// <summary>
    /// Decodes the entry's cert data bytes with the session's current encoding name.
    /// </summary>
    public string GetKeyRawTextAt(int c) {
      try {
        return Ixvazo.TextEncoder.GetString(((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetCertData(), session.GetEncodingName());
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Clones d before SetCertData on the entry at c.
    /// </summary>
    public void SetKeyRawAt(int c, byte[] d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetCertData(d != null ? (byte[]) d.Clone() : null);
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    public void SetKeyRawSegmentAt(int c, byte[] d, int i, int k) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetCertData(Ixvazo.StringHelper.SubArray(d, i, k));
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    public void SetKeyRawEncodedAt(int c, string d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetCertData(Ixvazo.StringHelper.DecodeBytes(d));
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Reads GetStorePassword() from the entry at c.
    /// </summary>
    public string GetKeySecretAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetStorePassword();
    }
    public void SetKeySecretAt(int c, string d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetStorePassword(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// List entries expose only the raw integer store type; there is no name form for them.
    /// </summary>
    public int GetKeyStoreTypeAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetStoreType();
    }
    /// <summary>
    /// Passes d to the entry's SetStoreType with no range check in this method.
    /// </summary>
    public void SetKeyStoreTypeAt(int c, int d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetStoreType(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetKeySourceAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetSubjectNameText();
    }
    public void SetKeySourceAt(int c, string d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetKeyAlias(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetKeyOwnerAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetSubjectAltNames();
    }
    public string GetKeyScopeAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetSubjectKeyHash();
    }
    public string GetKeyUsageAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetSubjectText();
    }
    public string GetKeyLocationAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetIssuerHash();
    }
    public string GetKeyTargetAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetKeyUsageName();
    }
    public void SetKeyTargetAt(int c, string d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetKeyUsageName(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// The limit pair uses the entry's integer KeyUsageFlags field.
    /// </summary>
    public int GetKeyLimitAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetKeyUsageFlags();
    }
    public void SetKeyLimitAt(int c, int d) {
      try {
        ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).SetKeyUsageFlags(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    public string GetKeyDetailAt(int c) {
      return ((Ixvazo.CertificateManager2) (session.GetRequestRecordingText()[c])).GetSignatureAlgorithm();
    }

    public string GetKeyStatus() {
      return session.GetTransferLimit();
    }
    /// <summary>
    /// Writes c through session.SetRefToMessageId, which the constructor starts as an empty string.
    /// </summary>
    public void SetKeyStatus(string c) {
      try {
        session.SetRefToMessageId(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    public byte[] GetKeyMaterial() {
      return session.GetBinaryCalculatedDigestValue();
    }

    /// <summary>
    /// Passes c to session.SetMessageBuffer without cloning, unlike most byte setters here, so the
    /// session receives the caller's own array.
    /// </summary>
    public void SetKeyMaterial(byte[] c) {
      try {
        session.SetMessageBuffer(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Passes the result of StringHelper.SubArray(c, d, i) to SetMessageBuffer.
    /// </summary>
    public void SetKeyMaterialSegment(byte[] c, int d, int i) {
      try {
        session.SetMessageBuffer(Ixvazo.StringHelper.SubArray(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Converts the string with TextEncoder.GetBytes and the session's current encoding name, not
    /// with StringHelper.DecodeBytes as the *Encoded key setters do.
    /// </summary>
    public void SetKeyMaterialEncoded(string c) {
      try {
        session.SetMessageBuffer(Ixvazo.TextEncoder.GetBytes(c, session.GetEncodingName()));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The secret methods use the list from session.GetActiveThread(), which holds TextAccumulator
    /// entries addressed by position c.
    /// </summary>
    public void RemoveSecretAt(int c) {
      session.GetActiveThread().RemoveAt(c);
    }
    public void ClearSecrets() {
      session.GetActiveThread().Clear();
    }
    /// <summary>
    /// Appends an empty TextAccumulator.
    /// </summary>
    public void AddSecret() {
      session.GetActiveThread().Add(new Ixvazo.TextAccumulator());
    }
    /// <summary>
    /// c and d go to TextAccumulator(c, d) in that order.
    /// </summary>
    public void AddSecretNamed(string c, string d) {
      session.GetActiveThread().Add(new Ixvazo.TextAccumulator(c, d));
    }
    public int GetSecretCount() {
      return session.GetActiveThread().Count;
    }
    /// <summary>
    /// The secret name maps to the TextAccumulator Prefix field for both reading and writing.
    /// </summary>
    public string GetSecretNameAt(int c) {
      return ((Ixvazo.TextAccumulator) (session.GetActiveThread()[c])).GetPrefix();
    }
    public void SetSecretNameAt(int c, string d) {
      try {
        ((Ixvazo.TextAccumulator) (session.GetActiveThread()[c])).SetPrefix(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// The secret value maps to the TextAccumulator Content field for both reading and writing.
    /// </summary>
    public string GetSecretValueAt(int c) {
      return ((Ixvazo.TextAccumulator) (session.GetActiveThread()[c])).GetContent();
    }
    public void SetSecretValueAt(int c, string d) {
      try {
        ((Ixvazo.TextAccumulator) (session.GetActiveThread()[c])).SetContent(d);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    public string GetPolicyStatus() {
      return session.IsReady();
    }
    /// <summary>
    /// Passes c to session.WriteMessage, which the constructor calls once with an empty string.
    /// </summary>
    public void SetPolicyStatus(string c) {
      try {
        session.WriteMessage(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    public string GetPolicyMode() {
      return session.GetRequestHeaderCount();
    }
    /// <summary>
    /// Replaces the service URI that the constructor set.
    /// </summary>
    public void SetPolicyMode(string c) {
      try {
        session.SetService(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    public string GetPolicyScope() {
      return session.GetResponseBytes();
    }
    /// <summary>
    /// Replaces the action URI that the constructor set.
    /// </summary>
    public void SetPolicyScope(string c) {
      try {
        session.SetAction(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    public string GetPolicyTarget() {
      return session.GetMethodOverride();
    }
    /// <summary>
    /// Writes c through session.SetServiceType, which starts as an empty string.
    /// </summary>
    public void SetPolicyTarget(string c) {
      try {
        session.SetServiceType(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// Returns the session's signature hash algorithm, sha-256 unless changed.
    /// </summary>
    public string GetPolicyFlags() {
      return session.GetSignatureHashAlgorithm();
    }
    /// <summary>
    /// Writes c to the same session slot that GetPolicyFlags reads. The value is not checked here.
    /// </summary>
    public void SetPolicyFlags(string c) {
      try {
        session.SetSignatureHashAlgorithm(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The policy-key methods replace the session's encryption cert through SetEncryptionCert and
    /// edit fields on session.GetEncryptionCert(). They follow the same overload and clone rules as
    /// the signing-cert group above.
    /// </summary>
    public void ResetPolicyKey() {
      try {
        session.SetEncryptionCert(null);
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Installs a CertificateManager2 built with no arguments as the encryption cert.
    /// </summary>
    public void SetDefaultPolicyKey() {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2());
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// A single string goes to CertificateManager2(c).
    /// </summary>
    public void SetPolicyKeyName(string c) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Clones the array before building the cert object.
    /// </summary>
    public void SetPolicyKeyBytes(byte[] c) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c != null ? (byte[]) c.Clone() : null));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// The int and three strings are passed on in order.
    /// </summary>
    public void SetPolicyKeyEntry(int c, string d, string i, string k) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c, d, i, k));
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    public void SetPolicyKeyEntryFull(int c, string d, string i, string k, string n) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c, d, i, k, n));
      } catch (Ixvazo.PgpException o) {
        throw new Ixvazo.CryptoException(o);
      }
    }
    /// <summary>
    /// Only the trailing array k is cloned.
    /// </summary>
    public void SetPolicyKeyEntryBytes(int c, string d, string i, byte[] k) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c, d, i, k != null ? (byte[]) k.Clone() : null));
      } catch (Ixvazo.PgpException y) {
        throw new Ixvazo.CryptoException(y);
      }
    }
    public void SetPolicyKeyEntryBytesFirst(int c, byte[] d, string i, string k) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k));
      } catch (Ixvazo.PgpException s) {
        throw new Ixvazo.CryptoException(s);
      }
    }
    public void SetPolicyKeyEntryBytesFull(int c, byte[] d, string i, string k, string n) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k, n));
      } catch (Ixvazo.PgpException v) {
        throw new Ixvazo.CryptoException(v);
      }
    }
    /// <summary>
    /// Both arrays are cloned on their own, and null is passed on as null.
    /// </summary>
    public void SetPolicyKeyEntryBothBytes(int c, byte[] d, string i, byte[] k) {
      try {
        session.SetEncryptionCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k != null ? (byte[]) k.Clone() : null));
      } catch (Ixvazo.PgpException y) {
        throw new Ixvazo.CryptoException(y);
      }
    }

    /// <summary>
    /// The policy-key field getters read from session.GetEncryptionCert() with no try, so their
    /// exceptions are not converted.
    /// </summary>
    public string GetPolicyKeyValue() {
      return session.GetEncryptionCert().GetNotAfter();
    }
    public byte[] GetPolicyKeyBytes() {
      return session.GetEncryptionCert().GetPublicBytes();
    }
    /// <summary>
    /// Clones c before SetKeyData on the encryption cert.
    /// </summary>
    public void SetPolicyKeyValueBytes(byte[] c) {
      try {
        session.GetEncryptionCert().SetKeyData(c != null ? (byte[]) c.Clone() : null);
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Stores StringHelper.SubArray(c, d, i) without a clone in this method.
    /// </summary>
    public void SetPolicyKeySegment(byte[] c, int d, int i) {
      try {
        session.GetEncryptionCert().SetKeyData(Ixvazo.StringHelper.SubArray(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Decodes the string with StringHelper.DecodeBytes before storing it.
    /// </summary>
    public void SetPolicyKeyEncoded(string c) {
      try {
        session.GetEncryptionCert().SetKeyData(Ixvazo.StringHelper.DecodeBytes(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetPolicyKeyHex() {
      return session.GetEncryptionCert().GetNotBefore();
    }
    public string GetPolicyKeyText() {
      return session.GetEncryptionCert().GetExtKeyUsage();
    }
    public void SetPolicyKeyTextValue(string c) {
      try {
        session.GetEncryptionCert().SetExtKeyUsage(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetPolicyKeyFingerprint() {
      return session.GetEncryptionCert().GetMd5Fingerprint();
    }
    public string GetPolicyKeyAlias() {
      return session.GetEncryptionCert().GetCommonName();
    }
    public string GetPolicyKeyLabel() {
      return session.GetEncryptionCert().GetPrivateKeyExport();
    }
    /// <summary>
    /// Returns HasPrivateKey() of the encryption cert object.
    /// </summary>
    public bool GetPolicyKeyFlag() {
      return session.GetEncryptionCert().HasPrivateKey();
    }
    public string GetPolicyKeySubject() {
      return session.GetEncryptionCert().GetPrivateKeyInfo();
    }
    public string GetPolicyKeyIssuer() {
      return session.GetEncryptionCert().GetPrivateKeyExportXml();
    }
    public string GetPolicyKeyPath() {
      return session.GetEncryptionCert().GetKeyAlgorithmName();
    }
    public void SetPolicyKeyPath(string c) {
      try {
        session.GetEncryptionCert().SetStorePasswordIfOpen(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public int GetPolicyKeySize() {
      return session.GetEncryptionCert().GetVersion();
    }
    public string GetPolicyKeyProvider() {
      return session.GetEncryptionCert().GetSerialNumber();
    }
    public string GetPolicyKeyContainer() {
      return session.GetEncryptionCert().GetSignature();
    }
    /// <summary>
    /// Returns the cert data bytes without copying them in this method.
    /// </summary>
    public byte[] GetPolicyKeyRaw() {
      return session.GetEncryptionCert().GetCertData();
    }
    /// <summary>
    /// Clones c before SetCertData on the encryption cert.
    /// </summary>
    public void SetPolicyKeyRaw(byte[] c) {
      try {
        session.GetEncryptionCert().SetCertData(c != null ? (byte[]) c.Clone() : null);
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public void SetPolicyKeyRawSegment(byte[] c, int d, int i) {
      try {
        session.GetEncryptionCert().SetCertData(Ixvazo.StringHelper.SubArray(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public void SetPolicyKeyRawEncoded(string c) {
      try {
        session.GetEncryptionCert().SetCertData(Ixvazo.StringHelper.DecodeBytes(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Reads GetStorePassword() from the encryption cert object.
    /// </summary>
    public string GetPolicyKeySecret() {
      return session.GetEncryptionCert().GetStorePassword();
    }
    public void SetPolicyKeySecret(string c) {
      try {
        session.GetEncryptionCert().SetStorePassword(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Raw integer store type of the encryption cert; GetPolicyKeyStoreTypeName converts it.
    /// </summary>
    public int GetPolicyKeyStoreType() {
      return session.GetEncryptionCert().GetStoreType();
    }

    /// <summary>
    /// The property getter of the certificate store type as a string
    /// </summary>
    public string GetPolicyKeyStoreTypeName() {
      // Uses the same code table as GetKeyStoreTypeName: for example, 4 gives JKSFILE and 99 gives
      // AUTO, while anything from 23 to 98 or below 0 is rejected and converted to
      // CryptoException.
      try {
        int c = GetPolicyKeyStoreType();
        switch (c) {
          case IxvazoCertStoreTypeStandard:
            return "USER";
          case IxvazoCertStoreTypeMachine:
            return "MACHINE";
          case IxvazoCertStoreTypePfxFile:
            return "PFXFILE";
          case IxvazoCertStoreTypePfxBlob:
            return "PFXBLOB";
          case IxvazoCertStoreTypeJksFile:
            return "JKSFILE";
          case IxvazoCertStoreTypeJksBlob:
            return "JKSBLOB";
          case IxvazoCertStoreTypePemKeyFile:
            return "PEMKEY_FILE";
          case IxvazoCertStoreTypePemKeyBlob:
            return "PEMKEY_BLOB";
          case IxvazoCertStoreTypePublicKeyFile:
            return "PUBLIC_KEY_FILE";
          case IxvazoCertStoreTypePublicKeyBlob:
            return "PUBLIC_KEY_BLOB";
          case IxvazoCertStoreTypeSshPublicKeyBlob:
            return "SSHPUBLIC_KEY_BLOB";
          case IxvazoCertStoreTypeP7bFile:
            return "P7BFILE";
          case IxvazoCertStoreTypeP7bBlob:
            return "P7BBLOB";
          case IxvazoCertStoreTypeSshPublicKeyFile:
            return "SSHPUBLIC_KEY_FILE";
          case IxvazoCertStoreTypePpkFile:
            return "PPKFILE";
          case IxvazoCertStoreTypePpkBlob:
            return "PPKBLOB";
          case IxvazoCertStoreTypeXmlFile:
            return "XMLFILE";
          case IxvazoCertStoreTypeXmlBlob:
            return "XMLBLOB";
          case IxvazoCertStoreTypeJwkFile:
            return "JWKFILE";
          case IxvazoCertStoreTypeJwkBlob:
            return "JWKBLOB";
          case IxvazoCertStoreTypeSecurityKey:
            return "SECURITY_KEY";
          case IxvazoCertStoreTypeBcfksFile:
            return "BCFKSFILE";
          case IxvazoCertStoreTypeBcfksBlob:
            return "BCFKSBLOB";
          case IxvazoCertStoreTypeAuto:
            return "AUTO";
          default:
            throw new Ixvazo.PgpException("The Enum value '" + c.ToString() + "' is invalid.");
        }
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// The property setter of the certificate store type
    /// </summary>
    public void SetPolicyKeyStoreType(int c) {
      // Passes c straight to the encryption cert's SetStoreType, without a range check in this
      // method.
      try {
        session.GetEncryptionCert().SetStoreType(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The property setter of the certificate store type from a string
    /// </summary>
    public void SetPolicyKeyStoreTypeName(string c) {
      // Null is rejected before ToUpper so that the caller always receives CryptoException for bad
      // input.
      try {
        if (c == null) {
          throw new Ixvazo.PgpException("The Enum string value can't be null.");
        }
        // Upper-cased matching: "ppkblob" selects 15 and "bcfksfile" selects 21.
        switch (c.ToUpper()) {
          case "USER":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeStandard);
            break;
          case "MACHINE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeMachine);
            break;
          case "PFXFILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePfxFile);
            break;
          case "PFXBLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePfxBlob);
            break;
          case "JKSFILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeJksFile);
            break;
          case "JKSBLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeJksBlob);
            break;
          case "PEMKEY_FILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePemKeyFile);
            break;
          case "PEMKEY_BLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePemKeyBlob);
            break;
          case "PUBLIC_KEY_FILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePublicKeyFile);
            break;
          case "PUBLIC_KEY_BLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePublicKeyBlob);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeSshPublicKeyBlob);
            break;
          case "P7BFILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeP7bFile);
            break;
          case "P7BBLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeP7bBlob);
            break;
          case "SSHPUBLIC_KEY_FILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeSshPublicKeyFile);
            break;
          case "PPKFILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePpkFile);
            break;
          case "PPKBLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypePpkBlob);
            break;
          case "XMLFILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeXmlFile);
            break;
          case "XMLBLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeXmlBlob);
            break;
          case "JWKFILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeJwkFile);
            break;
          case "JWKBLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeJwkBlob);
            break;
          case "SECURITY_KEY":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeSecurityKey);
            break;
          case "BCFKSFILE":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeBcfksFile);
            break;
          case "BCFKSBLOB":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeBcfksBlob);
            break;
          case "AUTO":
            this.SetPolicyKeyStoreType(IxvazoCertStoreTypeAuto);
            break;
          default:
            throw new Ixvazo.PgpException("The Enum string value '" + c + "' is invalid.");
        }
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public string GetPolicyKeySource() {
      return session.GetEncryptionCert().GetSubjectNameText();
    }
    public void SetPolicyKeySource(string c) {
      try {
        session.GetEncryptionCert().SetKeyAlias(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetPolicyKeyOwner() {
      return session.GetEncryptionCert().GetSubjectAltNames();
    }
    public string GetPolicyKeyScope() {
      return session.GetEncryptionCert().GetSubjectKeyHash();
    }
    public string GetPolicyKeyUsage() {
      return session.GetEncryptionCert().GetSubjectText();
    }
    public string GetPolicyKeyLocation() {
      return session.GetEncryptionCert().GetIssuerHash();
    }
    public string GetPolicyKeyTarget() {
      return session.GetEncryptionCert().GetKeyUsageName();
    }
    public void SetPolicyKeyTarget(string c) {
      try {
        session.GetEncryptionCert().SetKeyUsageName(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Both the limit getter and setter use the encryption cert's integer KeyUsageFlags.
    /// </summary>
    public int GetPolicyKeyLimit() {
      return session.GetEncryptionCert().GetKeyUsageFlags();
    }
    public void SetPolicyKeyLimit(int c) {
      try {
        session.GetEncryptionCert().SetKeyUsageFlags(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetPolicyKeyDetail() {
      return session.GetEncryptionCert().GetSignatureAlgorithm();
    }

    /// <summary>
    /// The decrypt-key methods replace the session's recipient cert through SetRecipientCert and
    /// edit fields on the object from session.GetAllowCompression().
    /// </summary>
    public void ResetDecryptKey() {
      try {
        session.SetRecipientCert(null);
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Installs a CertificateManager2 built with no arguments as the recipient cert.
    /// </summary>
    public void SetDefaultDecryptKey() {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2());
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    public void SetDecryptKeyName(string c) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Clones the array before building the recipient cert.
    /// </summary>
    public void SetDecryptKeyBytes(byte[] c) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c != null ? (byte[]) c.Clone() : null));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public void SetDecryptKeyEntry(int c, string d, string i, string k) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c, d, i, k));
      } catch (Ixvazo.PgpException n) {
        throw new Ixvazo.CryptoException(n);
      }
    }
    public void SetDecryptKeyEntryFull(int c, string d, string i, string k, string n) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c, d, i, k, n));
      } catch (Ixvazo.PgpException o) {
        throw new Ixvazo.CryptoException(o);
      }
    }
    public void SetDecryptKeyEntryBytes(int c, string d, string i, byte[] k) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c, d, i, k != null ? (byte[]) k.Clone() : null));
      } catch (Ixvazo.PgpException y) {
        throw new Ixvazo.CryptoException(y);
      }
    }
    /// <summary>
    /// The array in second position, d, is cloned, and the strings pass unchanged.
    /// </summary>
    public void SetDecryptKeyEntryBytesFirst(int c, byte[] d, string i, string k) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k));
      } catch (Ixvazo.PgpException s) {
        throw new Ixvazo.CryptoException(s);
      }
    }
    public void SetDecryptKeyEntryBytesFull(int c, byte[] d, string i, string k, string n) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k, n));
      } catch (Ixvazo.PgpException v) {
        throw new Ixvazo.CryptoException(v);
      }
    }
    /// <summary>
    /// Both arrays are cloned on their own before the object is built.
    /// </summary>
    public void SetDecryptKeyEntryBothBytes(int c, byte[] d, string i, byte[] k) {
      try {
        session.SetRecipientCert(new Ixvazo.CertificateManager2(c, d != null ? (byte[]) d.Clone() : null, i, k != null ? (byte[]) k.Clone() : null));
      } catch (Ixvazo.PgpException y) {
        throw new Ixvazo.CryptoException(y);
      }
    }

    /// <summary>
    /// The decrypt-key field getters read from session.GetAllowCompression() with no exception
    /// conversion.
    /// </summary>
    public string GetDecryptKeyValue() {
      return session.GetAllowCompression().GetNotAfter();
    }
    public byte[] GetDecryptKeyBytes() {
      return session.GetAllowCompression().GetPublicBytes();
    }
    /// <summary>
    /// Clones c before SetKeyData on that object.
    /// </summary>
    public void SetDecryptKeyValueBytes(byte[] c) {
      try {
        session.GetAllowCompression().SetKeyData(c != null ? (byte[]) c.Clone() : null);
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Stores StringHelper.SubArray(c, d, i) with no clone in this method.
    /// </summary>
    public void SetDecryptKeySegment(byte[] c, int d, int i) {
      try {
        session.GetAllowCompression().SetKeyData(Ixvazo.StringHelper.SubArray(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    /// <summary>
    /// Decodes the string with StringHelper.DecodeBytes before storing it.
    /// </summary>
    public void SetDecryptKeyEncoded(string c) {
      try {
        session.GetAllowCompression().SetKeyData(Ixvazo.StringHelper.DecodeBytes(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetDecryptKeyHex() {
      return session.GetAllowCompression().GetNotBefore();
    }
    public string GetDecryptKeyText() {
      return session.GetAllowCompression().GetExtKeyUsage();
    }
    public void SetDecryptKeyTextValue(string c) {
      try {
        session.GetAllowCompression().SetExtKeyUsage(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetDecryptKeyFingerprint() {
      return session.GetAllowCompression().GetMd5Fingerprint();
    }
    public string GetDecryptKeyAlias() {
      return session.GetAllowCompression().GetCommonName();
    }
    public string GetDecryptKeyLabel() {
      return session.GetAllowCompression().GetPrivateKeyExport();
    }
    /// <summary>
    /// Returns HasPrivateKey() of the GetAllowCompression() object.
    /// </summary>
    public bool GetDecryptKeyFlag() {
      return session.GetAllowCompression().HasPrivateKey();
    }
    public string GetDecryptKeySubject() {
      return session.GetAllowCompression().GetPrivateKeyInfo();
    }
    public string GetDecryptKeyIssuer() {
      return session.GetAllowCompression().GetPrivateKeyExportXml();
    }
    public string GetDecryptKeyPath() {
      return session.GetAllowCompression().GetKeyAlgorithmName();
    }
    public void SetDecryptKeyPath(string c) {
      try {
        session.GetAllowCompression().SetStorePasswordIfOpen(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public int GetDecryptKeySize() {
      return session.GetAllowCompression().GetVersion();
    }
    public string GetDecryptKeyProvider() {
      return session.GetAllowCompression().GetSerialNumber();
    }
    public string GetDecryptKeyContainer() {
      return session.GetAllowCompression().GetSignature();
    }
    /// <summary>
    /// Returns its cert data bytes without copying them in this method.
    /// </summary>
    public byte[] GetDecryptKeyRaw() {
      return session.GetAllowCompression().GetCertData();
    }
    /// <summary>
    /// Clones c before SetCertData.
    /// </summary>
    public void SetDecryptKeyRaw(byte[] c) {
      try {
        session.GetAllowCompression().SetCertData(c != null ? (byte[]) c.Clone() : null);
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public void SetDecryptKeyRawSegment(byte[] c, int d, int i) {
      try {
        session.GetAllowCompression().SetCertData(Ixvazo.StringHelper.SubArray(c, d, i));
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public void SetDecryptKeyRawEncoded(string c) {
      try {
        session.GetAllowCompression().SetCertData(Ixvazo.StringHelper.DecodeBytes(c));
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Reads GetStorePassword() from the GetAllowCompression() object.
    /// </summary>
    public string GetDecryptKeySecret() {
      return session.GetAllowCompression().GetStorePassword();
    }
    public void SetDecryptKeySecret(string c) {
      try {
        session.GetAllowCompression().SetStorePassword(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Raw integer store type that GetDecryptKeyStoreTypeName converts.
    /// </summary>
    public int GetDecryptKeyStoreType() {
      return session.GetAllowCompression().GetStoreType();
    }

    /// <summary>
    /// The property getter of the certificate store type as a string
    /// </summary>
    public string GetDecryptKeyStoreTypeName() {
      // Same code table as the other two store-type getters: for example, 7 gives PEMKEY_BLOB and
      // 20 gives SECURITY_KEY, while unlisted codes raise PgpException, which is converted to
      // CryptoException.
      try {
        int c = GetDecryptKeyStoreType();
        switch (c) {
          case IxvazoCertStoreTypeStandard:
            return "USER";
          case IxvazoCertStoreTypeMachine:
            return "MACHINE";
          case IxvazoCertStoreTypePfxFile:
            return "PFXFILE";
          case IxvazoCertStoreTypePfxBlob:
            return "PFXBLOB";
          case IxvazoCertStoreTypeJksFile:
            return "JKSFILE";
          case IxvazoCertStoreTypeJksBlob:
            return "JKSBLOB";
          case IxvazoCertStoreTypePemKeyFile:
            return "PEMKEY_FILE";
          case IxvazoCertStoreTypePemKeyBlob:
            return "PEMKEY_BLOB";
          case IxvazoCertStoreTypePublicKeyFile:
            return "PUBLIC_KEY_FILE";
          case IxvazoCertStoreTypePublicKeyBlob:
            return "PUBLIC_KEY_BLOB";
          case IxvazoCertStoreTypeSshPublicKeyBlob:
            return "SSHPUBLIC_KEY_BLOB";
          case IxvazoCertStoreTypeP7bFile:
            return "P7BFILE";
          case IxvazoCertStoreTypeP7bBlob:
            return "P7BBLOB";
          case IxvazoCertStoreTypeSshPublicKeyFile:
            return "SSHPUBLIC_KEY_FILE";
          case IxvazoCertStoreTypePpkFile:
            return "PPKFILE";
          case IxvazoCertStoreTypePpkBlob:
            return "PPKBLOB";
          case IxvazoCertStoreTypeXmlFile:
            return "XMLFILE";
          case IxvazoCertStoreTypeXmlBlob:
            return "XMLBLOB";
          case IxvazoCertStoreTypeJwkFile:
            return "JWKFILE";
          case IxvazoCertStoreTypeJwkBlob:
            return "JWKBLOB";
          case IxvazoCertStoreTypeSecurityKey:
            return "SECURITY_KEY";
          case IxvazoCertStoreTypeBcfksFile:
            return "BCFKSFILE";
          case IxvazoCertStoreTypeBcfksBlob:
            return "BCFKSBLOB";
          case IxvazoCertStoreTypeAuto:
            return "AUTO";
          default:
            throw new Ixvazo.PgpException("The Enum value '" + c.ToString() + "' is invalid.");
        }
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }

    /// <summary>
    /// The property setter of the certificate store type
    /// </summary>
    public void SetDecryptKeyStoreType(int c) {
      // Passes c to SetStoreType without a range check in this method.
      try {
        session.GetAllowCompression().SetStoreType(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }

    /// <summary>
    /// The property setter of the certificate store type from a string
    /// </summary>
    public void SetDecryptKeyStoreTypeName(string c) {
      // Rejects null before ToUpper, for the same reason as the other name setters.
      try {
        if (c == null) {
          throw new Ixvazo.PgpException("The Enum string value can't be null.");
        }
        // Upper-cased matching: "machine" selects 1 and "xmlfile" selects 16.
        switch (c.ToUpper()) {
          case "USER":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeStandard);
            break;
          case "MACHINE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeMachine);
            break;
          case "PFXFILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePfxFile);
            break;
          case "PFXBLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePfxBlob);
            break;
          case "JKSFILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeJksFile);
            break;
          case "JKSBLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeJksBlob);
            break;
          case "PEMKEY_FILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePemKeyFile);
            break;
          case "PEMKEY_BLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePemKeyBlob);
            break;
          case "PUBLIC_KEY_FILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePublicKeyFile);
            break;
          case "PUBLIC_KEY_BLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePublicKeyBlob);
            break;
          case "SSHPUBLIC_KEY_BLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeSshPublicKeyBlob);
            break;
          case "P7BFILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeP7bFile);
            break;
          case "P7BBLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeP7bBlob);
            break;
          case "SSHPUBLIC_KEY_FILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeSshPublicKeyFile);
            break;
          case "PPKFILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePpkFile);
            break;
          case "PPKBLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypePpkBlob);
            break;
          case "XMLFILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeXmlFile);
            break;
          case "XMLBLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeXmlBlob);
            break;
          case "JWKFILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeJwkFile);
            break;
          case "JWKBLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeJwkBlob);
            break;
          case "SECURITY_KEY":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeSecurityKey);
            break;
          case "BCFKSFILE":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeBcfksFile);
            break;
          case "BCFKSBLOB":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeBcfksBlob);
            break;
          case "AUTO":
            this.SetDecryptKeyStoreType(IxvazoCertStoreTypeAuto);
            break;
          default:
            throw new Ixvazo.PgpException("The Enum string value '" + c + "' is invalid.");
        }
      } catch (Ixvazo.PgpException k) {
        throw new Ixvazo.CryptoException(k);
      }
    }
    public string GetDecryptKeySource() {
      return session.GetAllowCompression().GetSubjectNameText();
    }
    public void SetDecryptKeySource(string c) {
      try {
        session.GetAllowCompression().SetKeyAlias(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetDecryptKeyOwner() {
      return session.GetAllowCompression().GetSubjectAltNames();
    }
    public string GetDecryptKeyScope() {
      return session.GetAllowCompression().GetSubjectKeyHash();
    }
    public string GetDecryptKeyUsage() {
      return session.GetAllowCompression().GetSubjectText();
    }
    public string GetDecryptKeyLocation() {
      return session.GetAllowCompression().GetIssuerHash();
    }
    public string GetDecryptKeyTarget() {
      return session.GetAllowCompression().GetKeyUsageName();
    }
    public void SetDecryptKeyTarget(string c) {
      try {
        session.GetAllowCompression().SetKeyUsageName(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    /// <summary>
    /// Both the limit getter and setter use the integer KeyUsageFlags of the GetAllowCompression()
    /// object.
    /// </summary>
    public int GetDecryptKeyLimit() {
      return session.GetAllowCompression().GetKeyUsageFlags();
    }
    public void SetDecryptKeyLimit(int c) {
      try {
        session.GetAllowCompression().SetKeyUsageFlags(c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public string GetDecryptKeyDetail() {
      return session.GetAllowCompression().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Passes c to session.ApplyConfig and returns its string, converting PgpException.
    /// </summary>
    public string GetEngineValueFor(string c) {
      try {
        return session.ApplyConfig(c);
      } catch (Ixvazo.PgpException i) {
        throw new Ixvazo.CryptoException(i);
      }
    }
    /// <summary>
    /// Each ResetEngine* method makes one session call inside the usual
    /// PgpException-to-CryptoException conversion and returns void. Any value that call produces is
    /// discarded.
    /// </summary>
    public void ResetEngineOne() {
      try {
        session.PauseBriefly();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Calls session.Interrupt() with the same exception conversion.
    /// </summary>
    public void ResetEngineTwo() {
      try {
        session.Interrupt();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    public void ResetEngineThree() {
      try {
        session.UpdateDelayClock();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    public void ResetEngineFour() {
      try {
        session.IsPlatformSecurityEnabled();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Calls session.Reset(); a PgpException from it is rethrown as CryptoException.
    /// </summary>
    public void ResetEngineFive() {
      try {
        session.Reset();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    public void ResetEngineSix() {
      try {
        session.GetLocalPath();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    public void ResetEngineSeven() {
      try {
        session.GetState();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }
    /// <summary>
    /// Casts c to Ixvazo.ByteStream2 before SetRequestStream. Any other Stream class throws an
    /// unconverted InvalidCastException, while null passes through.
    /// </summary>
    public void SetEngineStream(System.IO.Stream c) {
      try {
        session.SetRequestStream((Ixvazo.ByteStream2) c);
      } catch (Ixvazo.PgpException d) {
        throw new Ixvazo.CryptoException(d);
      }
    }
    public void ResetEngineEight() {
      try {
        session.IsWindowsPlatform();
      } catch (Ixvazo.PgpException c) {
        throw new Ixvazo.CryptoException(c);
      }
    }

    /// <summary>
    /// Forwards c and d to the sink's OnNumberReceived, or does nothing when no sink is set.
    /// Because it is virtual, a subclass can intercept the call.
    /// </summary>
    public virtual void WritePolicyCode(int c, string d) {
      if (callbackSink != null) {
        callbackSink.OnNumberReceived(c, d);
      }
    }

    /// <summary>
    /// Forwards both strings to OnTextReceived when a sink is set, and otherwise drops them.
    /// </summary>
    public virtual void WritePolicyPair(string c, string d) {
      if (callbackSink != null) {
        callbackSink.OnTextReceived(c, d);
      }
    }

    /// <summary>
    /// Forwards the four strings in the same order to OnRecordReceived.
    /// </summary>
    public virtual void WritePolicyEntry(string c, string d, string i, string k) {
      if (callbackSink != null) {
        callbackSink.OnRecordReceived(c, d, i, k);
      }
    }

    /// <summary>
    /// Forwards k to OnBinaryReceived without a clone, so the sink receives the same array
    /// reference this method was given.
    /// </summary>
    public virtual void WritePolicyData(string c, string d, string i, byte[] k) {
      if (callbackSink != null) {
        callbackSink.OnBinaryReceived(c, d, i, k);
      }
    }

    /// <summary>
    /// Passes the string array and bool array to OnFlagsListReceived unchanged; no length pairing
    /// between them is checked here.
    /// </summary>
    public virtual void WritePolicyList(string c, string[] d, string i, bool[] k) {
      if (callbackSink != null) {
        callbackSink.OnFlagsListReceived(c, d, i, k);
      }
    }
  }
}
