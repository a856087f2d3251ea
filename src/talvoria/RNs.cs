using System;
namespace talvoria {
/// <summary>
/// This class holds OpenPGP key data.
/// </summary>
internal sealed class RNs : RBk {
  private RNO primaryKey = null;
  private RCi subKeys = new RCi();
  private RCi userIds = new RCi();
  private RCi revocationKeys = new RCi();
  private RCi attributes = new RCi();
  private RBx primaryUserId = new RBx();
  private RBx otherUserIds = new RBx();

  /// <summary>
  /// Initialize a new instance of this class.
  /// </summary>
  public RNs() {
    primaryKey = null;
  }
  /// <summary>
  /// Determine whether the object is a secret key.
  /// </summary>
  /// <returns>True if the object is a secret key.</returns>
  public bool T() { return (primaryKey != null ? (((RNT)primaryKey).K() == 5) : false); }
  /// <summary>
  /// Determine whether this object is empty.
  /// </summary>
  /// <returns>True if this object is empty.</returns>
  public bool c() { return (primaryKey == null); }
  /// <summary>
  /// Determine whether the key is expired.
  /// </summary>
  /// <returns>True if the key is expired.</returns>
  public bool Y() {
    long created = primaryKey.s();
    long expire = 0L;
    // For version 4 keys the expiration comes from the first user id, not from a later primary
    // one, and it is in seconds while the creation time is in milliseconds.
    if(primaryKey.L() == 4) { expire = ((RfH)userIds.s(0)).c(); }
    else if(primaryKey.L() == 3) { expire = RwY.v(primaryKey.B()); }
    if(expire == 0L) { return false; }
    // Expiration is relative to creation: created 1,000,000 ms with expire 60 s expires after
    // 61,000 ms. Zero means it never expires.
    return (RwY.U() > (created + expire * 1000L));
  }
  /// <summary>
  /// Determine whether the key or subkey that matches specific user id or key id is expired.
  /// </summary>
  /// <param name="userIdOrKeyId">User id or key id to match on the key.</param>
  /// <returns>True if the key matches specific user id or key id, and it is expired.</returns>
  public bool I(string userIdOrKeyId) {
    int index = FindKeyIndex(userIdOrKeyId);
    // FindKeyIndex returns 0 for the primary key and 1 based indexes for subkeys, so index - 1
    // picks the subkey.
    if(index == 0) { return Y(); }
    else if(index > 0) { return ((RfB)subKeys.s(index - 1)).yB(); }
    return false;
  }
  /// <summary>
  /// Determine whether the key is revoked.
  /// </summary>
  /// <returns>True if the key is revoked.</returns>
  public bool o() { return (primaryKey == null && FindRevocationIndex() >= 0); }
  /// <summary>
  /// Get the fingerprint of this key.
  /// </summary>
  /// <returns>A fingerprint of this key.</returns>
  public string L() { return RwY.wI(primaryKey.sV()); }
  /// <summary>
  /// Get date and time when this key is created.
  /// </summary>
  /// <param name="data">The buffer that receives the data.</param>
  public void U(RBx data) {
    RwY.NL(primaryKey.s(), "dd-MMM-yyyy HH:mm:ss", data);
  }
  /// <summary>
  /// Get the time when this key expires.
  /// </summary>
  /// <param name="data">The buffer that receives the data.</param>
  public void Y(RBx data) {
    long expire = 0L;
    if(primaryKey.L() == 4) { expire = ((RfH)userIds.s(0)).c(); }
    else if(primaryKey.L() == 3) { expire = RwY.v(primaryKey.B()); }
    else {throw new RBi(508, "Unknown version, should not happen!");}
    RwY.NI(expire, primaryKey.s(), data);
  }
  /// <summary>
  /// Get key Id of this key.
  /// </summary>
  /// <param name="id">The buffer that receives the key Id.</param>
  public void q(RBx id) {
    RBx keyId = new RBx();
    // A revocation certificate has no primary key, so its id is taken from the revocation packet
    // instead.
    if(o()) { p(id); }
    else {
      primaryKey.T(keyId);
      RwY.NX(keyId.X(), keyId.n(), id);
    }
  }
  /// <summary>
  /// Get key Id of this key, include revoked key Id.
  /// </summary>
  /// <param name="id">The buffer that receives the key Id.</param>
  public void p(RBx id) {
    RBx keyId = new RBx();
    // The id is read from the first revocation packet flagged by B(), which FindRevocationIndex
    // finds.
    if(o()) {
      Rfz revocation = (Rfz)(revocationKeys.s(FindRevocationIndex()));
      id.q(revocation.R());
    }
    else {
      primaryKey.D(keyId);
      RwY.NX(keyId.X(), keyId.n(), id);
    }
  }
  /// <summary>
  /// Get the user ids other than the primary user id, separated by commas.
  /// </summary>
  /// <param name="list">The buffer that receives the user ids.</param>
  public void n(RBx list) {
    RefreshPrimaryUserId(false);
    list.B(otherUserIds.f(), otherUserIds.n());
  }
  /// <summary>
  /// Get the algorithm type of this key.
  /// </summary>
  /// <returns>The algorithm type of this key.</returns>
  public string X() {
    // Version 3 or older keys always report the algorithm name for 255, whatever their packet
    // algorithm is.
    if(primaryKey.L() <= 3) { return RwY.wJ(255); }
    return RwY.wJ(primaryKey.T());
  }
  /// <summary>
  /// Get the type of this key.
  /// </summary>
  /// <returns>The type of this key.</returns>
  public int v() { return primaryKey.n(); }
  /// <summary>
  /// Get the length of this key.
  /// </summary>
  /// <returns>The length of this key.</returns>
  public int a() {
    // For algorithms 19 and 22 the length comes from the curve in the key data; for others it is
    // the byte length of the key times 8.
    if(primaryKey.T() == 19 || primaryKey.T() == 22) {
      return RwY.Il(primaryKey.sV());
    }
    return primaryKey.sL() * 8;
  }
  /// <summary>
  /// Get the capability flags of this key.
  /// </summary>
  /// <returns>The capability flags of this key.</returns>
  public int p() { return M(true); }
  /// <summary>
  /// Get the capability flags of this key.
  /// </summary>
  /// <param name="includeSubKeys">True if the flags of the subkeys are added.</param>
  /// <returns>The combination of capability flags.</returns>
  public int M(bool includeSubKeys) {
    // The user id flags are read from the first user id; subkey flags are ORed in so the result
    // tells what the key as a whole can do.
    int flags = ((RfH)userIds.s(0)).J();
    if(includeSubKeys) {
      for(int index = 0; index < subKeys.T(); index++) {
        RfB subKey = (RfB)subKeys.s(index);
        flags = flags | subKey.p();
      }
    }
    return flags;
  }
  /// <summary>
  /// Get capability of primary key.
  /// </summary>
  /// <returns>The combination of capability flags.</returns>
  public int TE() { return ((RfH)userIds.s(0)).g(); }
  /// <summary>
  /// Get primary user id.
  /// </summary>
  /// <param name="userId">The buffer that receives the user Id.</param>
  public void L(RBx userId) {
    RefreshPrimaryUserId(false);
    userId.B(primaryUserId.f(), primaryUserId.n());
  }
  /// <summary>
  /// Get the first user id of this key.
  /// </summary>
  /// <param name="userId">The buffer that receives user id.</param>
  public void K(RBx userId) {
    ((RfH)userIds.s(0)).J(userId);
  }
  /// <summary>
  /// Get the first remark of this key.
  /// </summary>
  /// <param name="remark">The buffer that receives remark.</param>
  public void c(RBx remark) {
    ((RfH)userIds.s(0)).M(remark);
  }
  /// <summary>
  /// Get the first name of this key.
  /// </summary>
  /// <param name="name">The buffer that receives name.</param>
  public void B(RBx name) {
    ((RfH)userIds.s(0)).Y(name);
  }
  /// <summary>
  /// Get list of revokers of this key, separated by commas.
  /// </summary>
  /// <param name="list">The buffer that receives the revoker list.</param>
  public void g(RBx list) {
    RBx revoker = new RBx();
    for(int index = 0; index < revocationKeys.T(); index++) {
      Rfz revocation = (Rfz)(revocationKeys.s(index));
      if(!revocation.B()) {
        // Only revocation entries not flagged by B() are listed as revokers; the entry that
        // revokes this key itself is left out.
        if(list.n() > 0) { list.f(", "); }
        revoker.q(revocation.M());
        RwY.g(revoker);
        list.f(revoker.f());
      }
    }
  }
  /// <summary>
  /// Determine whether this key was revoked by revocation key.
  /// </summary>
  /// <returns>True if this key was revoked by revocation key.</returns>
  public bool TT() { return (FindRevocationIndex() >= 0); }
  /// <summary>
  /// Get the reason code of the revocation.
  /// </summary>
  /// <returns>The reason code, 0 if the key is not revoked.</returns>
  public int Tc() { return (TT() ? (((Rfz)revocationKeys.s(FindRevocationIndex())).U()) : 0); }
  /// <summary>
  /// Get Id of revoker.
  /// </summary>
  /// <param name="byKeyId">The buffer that receives the revoker Id.</param>
  public void T(RBx byKeyId) {
    // The buffer is cleared first so a key that is not revoked yields an empty id.
    byKeyId.w();
    if(!TT()) { return; }
    Rfz revocation = (Rfz)(revocationKeys.s(FindRevocationIndex()));
    revocation.Y(byKeyId);
  }
  /// <summary>
  /// Get group of subkeys.
  /// </summary>
  /// <returns>The list of subkeys.</returns>
  public RCi Tb() { return subKeys; }
  /// <summary>
  /// Get group of user id packets.
  /// </summary>
  /// <returns>The list of user id packets.</returns>
  public RCi TN() { return userIds; }
  /// <summary>
  /// Get list of revocation key packet.
  /// </summary>
  /// <returns>The list of revocation key packets.</returns>
  public RCi Tj() { return revocationKeys; }
  /// <summary>
  /// Clone this key object.
  /// </summary>
  /// <param name="key">The destination key object.</param>
  public void f(RNs key) {
    // The primary key is copied as a public key object (RNO) even when the source is secret;
    // subkeys are copied with their secret flag passed as true.
    key.primaryKey = new RNO();
    key.primaryKey.I(((RNT)primaryKey).Y(), primaryKey.Qy());
    try {
      for(int index = 0; index < subKeys.T(); index++) {
        RfB copy = new RfB();
        ((RfB)subKeys.s(index)).v(copy, true);
        key.subKeys.Add(copy);
      }
      for(int index = 0; index < userIds.T(); index++) {
        key.userIds.Add(((RfH)userIds.s(index)).Clone());
      }
      for(int index = 0; index < revocationKeys.T(); index++) {
        key.revocationKeys.Add(((Rfz)revocationKeys.s(index)).Clone());
      }
      for(int index = 0; index < attributes.T(); index++) {
        key.attributes.Add(((RfC)attributes.s(index)).Clone());
      }
    }
    catch(Exception ex) {
      // Failures while copying are wrapped so callers only see RBi.
      throw new RBi(ex);
    }
  }
  /// <summary>
  /// Determine whether the key have user id or not.
  /// </summary>
  /// <param name="userId">The search key.</param>
  /// <returns>True if the key match.</returns>
  public bool h(string userId) { return (FindUserIdIndex(userId) > -1); }

  /// <summary>
  /// Determine whether the key matches key id or not.
  /// </summary>
  /// <param name="userIdOrKeyId">The key to search.</param>
  /// <returns>True if the key match.</returns>
  public bool IV(string userIdOrKeyId)
  {
    return (FindKeyIndex(userIdOrKeyId) > -1);
  }

  /// <summary>
  /// Unlock the secret key with the passphrase.
  /// </summary>
  /// <param name="password">The passphrase.</param>
  public void II(string password)
  {
    if (!T())
    {
      throw new RBi(508, "No secret key, should not happen!");
    }
    ((RNU)primaryKey).X(password);
  }
  /// <summary>
  /// Change the passphrase of the secret key.
  /// </summary>
  /// <param name="password">The passphrase.</param>
  /// <param name="newPassword">The new passphrase.</param>
  /// <param name="changeSubKeys">True if the passphrase of all subkeys also should be changed.</param>
  public void I(string password, string newPassword, bool changeSubKeys) {
    if (!T()) { throw new RBi(508, "No secret key, should not happen!"); }
    RNU secretKey = ((RNU)primaryKey);
    // The old passphrase must unlock the key before the new one is set; a wrong old passphrase
    // fails here before any subkey is touched.
    secretKey.X(password); secretKey.s(newPassword);
    if (changeSubKeys) {
      for (int index = 0; index < subKeys.T(); index++) {
        RfB subKey = (RfB)subKeys.s(index);
        // Only secret subkeys are changed; they must share the primary key's old passphrase or the
        // loop stops part way, with earlier keys already changed.
        if (subKey.q()) {
          RND secretSubKey = (RND)(subKey.o());
          secretSubKey.X(password); secretSubKey.s(newPassword);
        }
      }
    }
  }
  /// <summary>
  /// Add a user id to the key, signed by a secret key.
  /// </summary>
  /// <param name="signer">The secret key that used to sign the user id.</param>
  /// <param name="password">The passphrase of the signing key.</param>
  /// <param name="hash">The hash algorithm.</param>
  /// <param name="userId">The user id to add.</param>
  public void n(RNs signer, string password, byte hash, string userId) {
    if (signer == null || !signer.T()) { throw new RBi(508, "No secret key, should not happen!"); }
    RfH firstUserId = ((RfH)userIds.s(0));
    // The new user id inherits this key's flags and the first user id's expiration, and is
    // self-signed by the signer's primary key.
    AddUserId(userId, ((RNU)signer.primaryKey), password, p(), hash, firstUserId.c());
    // Forced refresh, because the cached primary user id would otherwise hide the new entry.
    RefreshPrimaryUserId(true);
  }
  /// <summary>
  /// Add new subkey object to this key.
  /// </summary>
  /// <param name="password">The passphrase of this key.</param>
  /// <param name="type">The type of subkey.</param>
  /// <param name="curveName">The curve of subkey.</param>
  /// <param name="length">Length of subkey.</param>
  /// <param name="flags">Capability flags.</param>
  /// <param name="expire">Time when key expires, in second counts from creation time.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="target">If not null, newly created subkey object will be added to this key too.</param>
  public void a(string password, string type, string curveName, int length, int flags, uint expire, byte hash, RNs target) {
    // The subkey algorithm is derived from the primary algorithm, the requested type and the
    // flags; only algorithms 18, 19 and 22 need a curve.
    byte mainAlgorithm = RwY.IZ(X());
    byte algorithm = RwY.Nv(mainAlgorithm, type, flags);
    int curve = -1;
    switch(algorithm) {
      case 19:
      case 22:
      case 18:
        curve = RwY.w(mainAlgorithm, L(), type, curveName);
        break;
      default:
        break;
    }
    RfB subKey = null;
    // The new subkey uses the same protection setting as the primary secret key.
    int protection = ((RNU)primaryKey).X();
    try { subKey = s(password, protection, algorithm, curve, length, expire); }
    catch(YV ex) {
      RBx message = new RBx();
      message.q("Cannot create subkey. "); message.f(RBi.U(ex));
      throw new RBi(124, message.f());
    }
    // The binding signature is made before the copy so that target gets the signed subkey.
    AddSubKey(subKey, ((RNU)primaryKey), password, flags, hash, expire);
    if (target != null) {
      RfB copy = new RfB();
      subKey.v(copy, true);
      target.subKeys.Add(copy);
    }
  }
  /// <summary>
  /// Sign the user ids and subkeys of the key again by another secret key.
  /// </summary>
  /// <param name="signer">The secret key that used to sign this key.</param>
  /// <param name="password">The passphrase of the signing key.</param>
  /// <param name="expire">The value passed to every signature.</param>
  public void o(RNs signer, string password, uint expire) {
    if (signer == null || !signer.T()) { throw new RBi(508, "No secret key, should not happen!"); }
    // A revoked signer cannot re-sign; the check runs before any user id or subkey signature is
    // changed.
    signer.CheckRevoked(0L);
    RNU signKey = (RNU)(signer.primaryKey);
    if (signKey == null) { throw new RBi(128, RwY.It(128)); }
    // User ids are all re-signed before subkeys; a failure part way leaves earlier signatures
    // already replaced.
    for (int index = 0; index < userIds.T(); index++) { ((RfH)userIds.s(index)).f(signKey, password, expire); }
    for (int index = 0; index < subKeys.T(); index++) { ((RfB)subKeys.s(index)).K(signKey, password, expire); }
  }
  /// <summary>
  /// Fill a session key object with the data of this key.
  /// </summary>
  /// <param name="algorithm">The algorithm of session key.</param>
  /// <param name="sessionKey">The session key object to fill.</param>
  /// <param name="userIdOrKeyId">The user id or key id of the key to use.</param>
  /// <param name="flags">The flags of the key that required.</param>
  public void J(byte algorithm, RNG sessionKey, string userIdOrKeyId, int flags) {
    if (!T()) { throw new RBi(508, "No secret key, should not happen!"); }
    CheckRevoked(0L);
    // Only a valid key with the requested flags may be used; FindKey with an empty or "*" id picks
    // the primary key or a subkey.
    RNU key = ((RNU)FindKey(userIdOrKeyId, false, true, flags));
    if (key == null) { throw new RBi(128, RwY.It(128)); }
    RBx keyId = new RBx();
    sessionKey.p(algorithm);
    // The algorithm of the chosen key, which may be a subkey, is recorded with its key id so the
    // matching key can be found on decryption.
    sessionKey.T(((RNO)key).T());
    sessionKey.U(0);
    key.D(keyId);
    sessionKey.q(keyId.X(), keyId.n());
  }
  /// <summary>
  /// Create a signature with this key.
  /// </summary>
  /// <param name="hashAlgorithm">The hash algorithm object.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="password">The passphrase of this key.</param>
  /// <param name="signature">The signature object to fill.</param>
  /// <param name="userIdOrKeyId">The user id of key that is used to sign.</param>
  /// <param name="flags">The flags of the key that required.</param>
  /// <param name="option">Option passed to the signature.</param>
  public void a(System.Security.Cryptography.HashAlgorithm hashAlgorithm, byte hash, string password, RNl signature, string userIdOrKeyId, int flags, bool option) {
    if (!T()) { throw new RBi(508, "No secret key, should not happen!"); }
    CheckRevoked(0L);
    RNU key = ((RNU)FindKey(userIdOrKeyId, false, true, flags));
    if (key == null) { throw new RBi(128, RwY.It(128)); }
    signature.e(0); signature.D(0); signature.c(((int)hash)); signature.w(((RNO)key).T());
    signature.L(key, password, option, hashAlgorithm);
  }
  /// <summary>
  /// Verify a signature with this key.
  /// </summary>
  /// <param name="signature">The signature to verify.</param>
  /// <param name="userIdOrKeyId">The user id or key id of the key to use.</param>
  /// <param name="hashAlgorithm">The hash algorithm object.</param>
  /// <returns>True if the signature is valid.</returns>
  public bool v(RNl signature, string userIdOrKeyId, System.Security.Cryptography.HashAlgorithm hashAlgorithm) {
    // The signature's timestamp is passed so a key revoked only later (reasons 1 and 3) can still
    // verify older signatures.
    CheckRevoked(signature.sB());
    // Flag value 99 is passed to FindKey as the required usage when choosing a key to verify with.
    RNO key = (this.FindKey(userIdOrKeyId, false, true, 99));
    if (key == null) { throw new RBi(128, RwY.It(128)); }
    return (signature.s(key, hashAlgorithm));
  }
  /// <summary>
  /// Encrypt a key packet with this key.
  /// </summary>
  /// <param name="packet">The packet to encrypt.</param>
  /// <param name="userIdOrKeyId">The user id or key id of the key to use. The main key is used if it is empty.</param>
  /// <param name="flags">The flags of the key that required.</param>
  public void L(RNP packet, string userIdOrKeyId, int flags) {
    CheckRevoked(0L);
    // Encryption may use a public-only key but must match the requested flags; expired keys are
    // filtered inside FindKey.
    RNO key = (this.FindKey(userIdOrKeyId, true, false, flags));
    if (key == null) { throw new RBi(128, RwY.It(128)); }
    RBx keyId = new RBx();
    key.D(keyId);
    packet.B(keyId.X(), keyId.n()); packet.v(key.T());
    RBx fingerprint = new RBx();
    RBx parameters = new RBx();
    // For algorithm 18 the curve parameters and the key fingerprint are also needed for the key
    // derivation.
    if (key.T() == 18) {
      parameters.K(key.sR(), key.se());
      key.T(fingerprint);
    }
    try {
      object material = (key.sM());
      packet.p(material, fingerprint, parameters);
    }
    catch (YV ex) {
      throw new RBi(ex, 123, "Cannot encrypt secret key.");
    }
  }
  /// <summary>
  /// Decrypt a key packet with this key.
  /// </summary>
  /// <param name="packet">The packet contains encrypted key.</param>
  /// <param name="password">The passphrase to decrypt the key.</param>
  public void U(RNP packet, string password) {
    if (!T()) { throw new RBi(508, "No secret key, should not happen!"); }
    RBx keyId = new RBx();
    // The first 8 bytes of the packet hold the recipient key id, which selects the primary key or
    // subkey to decrypt with.
    RwY.NX(packet.M(), 8, keyId);
    CheckRevoked(0L);
    RNU key = (RNU)(this.FindKey(keyId.f(), true, false, 99));
    if (key == null) { throw new RBi(128, RwY.It(128)); }
    RBx fingerprint = new RBx();
    RBx parameters = new RBx();
    if (((RNO)key).T() == 18) {
      parameters.K(key.sR(), key.se());
      ((RNO)(key)).T(fingerprint);
    }
    try {
      object material = (key.g(password));
      packet.J(material, fingerprint, parameters);
    }
    catch (YV ex) {
      throw new RBi(ex, 130, "Cannot decrypt secret key.");
    }
  }
  /// <summary>
  /// Certify user ids of this key with another secret key.
  /// </summary>
  /// <param name="signer">The secret key that certifies.</param>
  /// <param name="password">The passphrase of the signing key.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="userId">The user id to certify, "*" for all user ids.</param>
  /// <param name="signerUserId">The user id of the signing key.</param>
  /// <param name="flags">The flags of the key that required.</param>
  public void a(RNs signer, string password, byte hash, string userId, string signerUserId, int flags) {
    if (signer == null || !signer.T()) { throw new RBi(508, "No secret key, should not happen!"); }
    signer.CheckRevoked(0L);
    int first = 0;
    int last = 0;
    RBx target = new RBx();
    target.q(userId);
    // A single user id is certified unless the target is "*", which certifies all of them.
    if (!target.v("*")) {
      first = FindUserIdIndex(userId);
      if (first <= -1) { throw new RBi(508, "No user id, should not happen!"); }
      last = (first + 1);
    }
    else {
      first = 0;
      last = (userIds.T());
    }
    signer.CheckRevoked(0L);
    RNU signKey = (RNU)(signer.FindKey(signerUserId, false, true, flags));
    if (signKey == null) { throw new RBi(128, RwY.It(128)); }
    for (; first < last; first++) {
      RfH userIdPacket = ((RfH)userIds.s(first));
      RNl certification = new RNl();
      // Signature type 16 is used for these certifications.
      certification.e(16); certification.D(16);
      certification.c(((int)hash));
      certification.w(((RNO)signKey).T());
      certification.h(signKey, primaryKey, password, userIdPacket.I());
      // Certifications by another key are stored with D, while self-signatures made by AddUserId
      // use q.
      userIdPacket.D(certification, 2);
    }
  }
  /// <summary>
  /// Verify a signature that another key made on this key.
  /// </summary>
  /// <param name="signer">The key that made the signature.</param>
  /// <param name="signature">The signature to verify.</param>
  /// <param name="target">The signed packet.</param>
  /// <returns>True if the signature is verified.</returns>
  public bool p(RNs signer, RNl signature, RNT target) {
    if (signature == null) { return false; }
    try { signer.CheckRevoked(signature.sB()); }
    catch (Exception) { return false; }
    RBx keyId = new RBx();
    signer.primaryKey.D(keyId);
    // The signature must name the signer's primary key id; otherwise it is rejected without being
    // checked.
    if (!keyId.o(signature.ss(), keyId.n())) { return false; }
    // Any failure in checking counts as an invalid signature instead of being raised.
    try { return (signature.L(signer.primaryKey, primaryKey, target)); }
    catch (Exception) { return false; }
  }
  /// <summary>
  /// Regenerate root key id.
  /// </summary>
  public void TY()
  {
    // After the primary key changes, every revocation, user id and subkey is rebound to it.
    for (int index = 0; index < revocationKeys.T(); index++)
    {
      ((Rfz)revocationKeys.s(index)).I(primaryKey);
    }
    for (int index = 0; index < userIds.T(); index++)
    {
      ((RfH)userIds.s(index)).JY(primaryKey);
    }
    for (int index = 0; index < subKeys.T(); index++)
    {
      ((RfB)subKeys.s(index)).e(primaryKey);
    }
  }

  /// <summary>
  /// Revoke the key by secret key.
  /// </summary>
  /// <param name="revoker">Revoker. This is the secret key itself, or a revocation key of this key.</param>
  /// <param name="password">The passphrase of revoker key.</param>
  /// <param name="userIdOrKeyId">User id or key id of key to revoke.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="reason">The reason code of revocation.</param>
  /// <param name="description">The description of revocation.</param>
  /// <param name="signerUserId">User id or key id of the revoker key to sign with.</param>
  /// <param name="flags">The flags of the key that required.</param>
  public void I(RNs revoker, string password, string userIdOrKeyId, byte hash, int reason, string description, string signerUserId, int flags) {
    if (FindRevocationIndex() >= 0) { throw new RBi(139, "The key is revoked already."); }
    if (revoker == null || !revoker.T()) { throw new RBi(508, "No secret key, should not happen!"); }
    revoker.CheckRevoked(0L);
    // If the target id is not one of the revoker's own keys, the revoker must be listed as a
    // designated revocation key here.
    if (!revoker.IV(userIdOrKeyId)) { // Revoke by other primary key revocation key.
      RBx revokerId = new RBx();
      revoker.q(revokerId);
      if (!IU(revokerId.f())) { throw new RBi(140, "The secret key is not revoker of target key."); }
    }
    RNU signKey = (RNU)(revoker.FindKey(signerUserId, false, true, flags));
    if (signKey == null) { throw new RBi(128, RwY.It(128)); }
    RNl revocation = new RNl();
    int index = FindKeyIndex(userIdOrKeyId);
    bool isSubKey = (index >= 1);
    // Type 40 revokes a subkey and type 32 revokes the primary key.
    revocation.e(isSubKey ? 40 : 32);
    revocation.D(isSubKey ? 40 : 32);
    revocation.c(((int)hash));
    revocation.w(((RNO)signKey).T());
    revocation.z(reason);
    revocation.uv(description);
    RNT target = null;
    if (isSubKey) {
      target = ((RfB)subKeys.s(index - 1)).o();
    }
    else {
      target = primaryKey;
    }
    // The signature covers the primary key and the revoked key, which is the primary key itself
    // when no subkey is chosen.
    revocation.h(signKey, primaryKey, password, target);

    // A subkey revocation stays with that subkey; a primary key revocation is added to the
    // revocation list instead.
    if (isSubKey) {
      ((RfB)subKeys.s(index - 1)).T(revocation);
      return;
    }
    Rfz revocationKey = new Rfz();
    revocationKey.e(revoker.primaryKey, revocation);
    revocationKey.D(2);
    revocationKeys.Add(revocationKey);
  }

  /// <summary>
  /// Export revocation certificate.
  /// </summary>
  /// <param name="userIdOrKeyId">User id or key id of the revoked key.</param>
  /// <param name="revocation">The buffer that receives packet.</param>
  public void p(string userIdOrKeyId, RBx revocation) {
    int index = FindKeyIndex(userIdOrKeyId);
    bool isSubKey = (index >= 1); RfB subKey = null;
    if (isSubKey) { subKey = ((RfB)subKeys.s(index - 1)); }
    if (index < 0 ||
      (!isSubKey && !TT()) ||
      (isSubKey && !subKey.yo())) {
      throw new RBi(508, "Cannot generate revocation cert, should not happen!");
    }
    bool exportKey = true;
    if (!isSubKey) {
      // The last revocation entry is assumed to be the revocation of this key. When it was made by
      // the key itself, the whole key block is exported; otherwise only that revocation signature
      // is written.
      Rfz last = (Rfz)(revocationKeys.s(revocationKeys.T() - 1));
      exportKey = !IV(last.R());
    }
    if (exportKey) {
      R(this, revocation); return;
    }
    Rfz revocationKey = (Rfz)revocationKeys.s(revocationKeys.T() - 1);
    RNw.X(new RCi { revocationKey.L() }, revocation);
  }
  /// <summary>
  /// Add a revocation key to this key.
  /// </summary>
  /// <param name="signer">The secret key that signs the revocation key.</param>
  /// <param name="password">The passphrase of signing key.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="revoker">Revocation key Id.</param>
  /// <param name="sensitive">Sensitive or not.</param>
  /// <param name="signerUserId">The user id / key id of the signing key.</param>
  /// <param name="flags">The flags of the key that required.</param>
  public void I(RNs signer, string password, byte hash, string revoker, bool sensitive, string signerUserId, int flags) {
    if (signer == null || !signer.T()) { throw new RBi(508, "No secret key, should not happen!"); }
    // Empty revokers and revokers already listed are rejected before anything is signed.
    if (RwY.IM(revoker)) { throw new RBi(508, "Revoker is empty, should not happen!"); }
    if (IU(revoker)) { throw new RBi(508, "Revoker already exist, should not happen!"); }
    signer.CheckRevoked(0L);
    // Signer.
    RNU signKey = ((RNU)signer.FindKey(signerUserId, false, true, flags));
    if (signKey == null) { throw new RBi(128, RwY.It(128)); }
    RNl revocation = new RNl();
    RBx revokerData = new RBx();
    RwY.Ix(revoker, revokerData);
    // Type 31 is set for this revocation key signature, made over the primary key.
    revocation.e(31); revocation.D(31);
    revocation.c(((int)hash));
    revocation.w(((RNO)signKey).T());
    revocation.J(revokerData.X(), revokerData.n());
    revocation.M(sensitive);
    // Marked not exportable, so other tools keep it local.
    revocation.J(false); // Not exportable.
    revocation.M(signKey, password, ((RNT)primaryKey));
    Rfz revocationKey = new Rfz();
    revocationKey.e(primaryKey, revocation);
    revocationKey.D(2);
    revocationKeys.Add(revocationKey);
  }
  /// <summary>
  /// Determine whether the revoker is a revocation key of this key.
  /// </summary>
  /// <param name="revoker">Revoker Key Id / Fingerprint.</param>
  /// <returns>True if the revoker is found.</returns>
  public bool IU(string revoker) {
    if (RwY.IM(revoker)) { return false; }
    RBx revokerId = new RBx();
    for (int index = 0; index < revocationKeys.T(); index++) {
      Rfz revocationKey = ((Rfz)revocationKeys.s(index));
      revokerId.q(revocationKey.M());
      if (revokerId.M(revoker)) { return true; }
    }
    return false;
  }
  /// <summary>
  /// Copy revocation certification key of source key to this key.
  /// </summary>
  /// <param name="key">The source key.</param>
  public void IA(RNs key) {
    int index = key.FindRevocationIndex();
    if (index < 0) { throw new RBi(508, "Not revocation cert key, should not happen!"); }
    Rfz source = (Rfz)key.revocationKeys.s(index);
    Rfz copy = (null);
    copy = (new Rfz());
    this.revocationKeys.Add(copy);
    // A secret key gets a public copy of its primary key in the revocation entry, so no secret
    // data goes into it.
    if (T()) {
      RNO publicKey = (new RNO());
      publicKey.I(((RNT)primaryKey).Y(), primaryKey.Qy());
      copy.e(publicKey, source.L());
    }
    else {
      copy.e(primaryKey, source.L());
    }
    // After the entry is added it is rebound to this key's primary key.
    copy.I(primaryKey);
  }
  /// <summary>
  /// Copy the revocation keys of this key to the other key and update the subkeys of this key from it.
  /// </summary>
  /// <param name="key">The other key.</param>
  public void IY(RNs key) {
    RCi targetRevocations = key.Tj();
    RCi revocations = revocationKeys;
    // The other key's revocation list is replaced by shared references, not copies. Subkeys are
    // matched by position, so both keys must have the same number of subkeys in the same order.
    targetRevocations.Clear();
    for (int index = 0; index < revocations.T(); index++) {
      targetRevocations.Add((Rfz)(revocations.s(index)));
    }
    RCi otherSubKeys = key.Tb();
    RCi ownSubKeys = (subKeys);
    for (int index = 0; index < ownSubKeys.T(); index++) {
      ((RfB)subKeys.s(index)).U(((RfB)otherSubKeys.s(index)));
    }
  }

  /// <summary>
  /// Get index of first revocation packet in this key.
  /// </summary>
  /// <returns>The index of revocation packet in the revocation key list, -1 if not found.</returns>
  private int FindRevocationIndex() {
    for (int index = 0; index < revocationKeys.T(); index++) {
      if (((Rfz)revocationKeys.s(index)).B()) { return index; }
    }
    return -1;
  }
  /// <summary>
  /// Add a user id with a certificate signed by the key.
  /// </summary>
  /// <param name="userId">The user id to add.</param>
  /// <param name="signKey">The secret key to sign the user id.</param>
  /// <param name="password">The passphrase of secret key to sign the user id.</param>
  /// <param name="flags">Capability flags.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="expire">Expiration of key, in second counts from key creation time.</param>
  private void AddUserId(string userId, RNU signKey, string password, int flags, byte hash, uint expire) {
    // Flag 2 is required because the user id certification is a self-signature made by this key.
    if ((flags & 2) == 0) { throw new RBi(508, "The key cannot be used to signature, should not happen!"); }
    CheckRevoked(0L);
    RNk userIdPacket = new RNk();
    userIdPacket.v(userId);
    RfH userIdGroup = new RfH();
    userIdGroup.T(userIdPacket);
    RNl certification = new RNl();
    // Signature type 19 is used for this self-certification.
    certification.e(19);
    certification.D(19);
    certification.o(flags);
    certification.c(((int)hash));
    certification.R(expire);
    certification.w(((RNO)signKey).T());
    certification.M(signKey, password, (RNT)userIdPacket);
    // Stored with q at level 2, so it counts as a self-signature.
    userIdGroup.q(certification, 2);
    userIds.Add(userIdGroup);
  }
  /// <summary>
  /// Find key object from key list.
  /// </summary>
  /// <param name="userIdOrKeyId">User Id / Key Id / Fingerprint to search key.</param>
  /// <param name="secretOnly">Find secret key only or not.</param>
  /// <param name="validOnly">Find valid key only or not.</param>
  /// <param name="flags">Flags of usage required.</param>
  /// <returns>The key object found.</returns>
  private RNO FindKey(string userIdOrKeyId, bool secretOnly, bool validOnly, int flags) {
    RBx text = new RBx();
    text.q(userIdOrKeyId);
    // With an empty or "*" id the key picks itself: the primary key first, otherwise the first
    // usable subkey, or the newest one when flags is 2.
    if (text.n() <= 0 || text.v("*")) {
      text.w();
      RfH firstUserId = ((RfH)userIds.s(0));
      // Flags 2 ask for the newest suitable key and skip expired ones; flags 1 and 2 both refuse
      // an expired primary key outright.
      bool latest = (flags == 2);
      bool usable = (latest || flags == 1);
      bool expired = Y();
      RNO found = null;
      if (usable && expired) {
        text.q(RwY.It(128));
        text.f(" The primary key is expired.");
        AppendKeyInfo(text);
        throw new RBi(128, text.f());
      }
      if (RwY.f(
        primaryKey.T(),
        (firstUserId.v() ? firstUserId.J() : (-1)),
        secretOnly, validOnly)) {
        if (latest) { if (!expired) { found = primaryKey; } }
        else if (!usable || !expired) {
          // When only valid keys are wanted and flags are not 2, a suitable primary key wins at
          // once and subkeys are not checked.
          if (validOnly) { return primaryKey; }
          found = primaryKey;
        }
        if (found == null) {
          text.q("The primary key is suitable but expired.");
          AppendKeyInfo(text);
        }
      }

      for (int index = 0; index < subKeys.T(); index++)
      {
        RfB subKey = ((RfB)subKeys.s(index));
        // Subkeys for which yo() is true are skipped.
        if (!subKey.yo())
        {
          if (RwY.f(
            subKey.w(),
            (subKey.B() ? subKey.p() : (-1)),
            secretOnly, validOnly))
          {
            if (usable && subKey.yB()) { text.s("The subkey %s is expired.", subKey.T()); }
            else if (latest)
            {
              // Max timestamp key to use.
              RNO candidate = subKey.o();
              // Newest creation time wins: a subkey created at 2000 ms replaces one found at 1000
              // ms.
              if (found == null || (found != null && found.s() < candidate.s())) { found = candidate; }
            }
            else {
              return subKey.o();
            }
          }
        }
      }

      if (found == null) {
        // The text gathered above explains why no key was chosen.
        throw new RBi(128, RwY.It(128) + " " + text.f());
      }
      return found;
    }
    // A user id match means the primary key; otherwise the id is tried as a key id or fingerprint.
    int keyIndex = (h(userIdOrKeyId) ? 0 : (-1));
    if (keyIndex <= -1) { keyIndex = FindKeyIndex(userIdOrKeyId); }
    if (keyIndex == 0) {
      if (RwY.f(
        this.primaryKey.T(),
        -1,
        secretOnly, validOnly)) {
        return this.primaryKey;
      }
    }
    else if (keyIndex > 0) {
      RfB subKey = (RfB)(subKeys.s(keyIndex - 1));
      if (!subKey.yo()) {
        if (RwY.f(
          subKey.w(),
          (subKey.B() ? subKey.p() : (-1)),
          secretOnly, validOnly)) { return subKey.o(); }
      }
    }
    return (null);
  }
  /// <summary>
  /// Check revocation status of the key.
  /// </summary>
  /// <param name="keyTime">Timestamp to check, 0 for none.</param>
  private void CheckRevoked(long keyTime) {
    if (!TT()) { return; }
    int reason = Tc();
    bool revoked = false;
    // For reasons 1 and 3, a time is checked against the revocation with o(); every other reason,
    // or a zero time, always counts as revoked.
    if (keyTime != 0L && (reason == 1 || reason == 3)) { revoked = !((Rfz)revocationKeys.s(FindRevocationIndex())).o(keyTime); } else { revoked = true; }
    if (revoked) {
      throw new RBi(139, "The key is revoked.");
    }
  }

  /// <summary>
  /// Add subkey object to list.
  /// </summary>
  /// <param name="subKey">The subkey object to add.</param>
  /// <param name="signKey">The key that used to sign the subkey object to add.</param>
  /// <param name="password">Passphrase of the key that used to sign the subkey object to add.</param>
  /// <param name="flags">Capability flags.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="expire">Expiration, in second counts from key creation time.</param>
  private void AddSubKey(RfB subKey, RNU signKey, string password, int flags, byte hash, uint expire) {
    RNl binding = new RNl();
    binding.e(24); binding.D(24);
    binding.o(flags); binding.c(((int)hash));
    binding.R(expire);
    binding.w(((RNO)signKey).T());
    // Keys with flag 2 or 32 must also carry a back signature (type 25) made by the subkey over
    // the primary key, so the subkey must be secret (packet type 7).
    if ((flags & 2) != 0 || (flags & 32) != 0) {
      RBx buffer = new RBx();
      RNT packet = subKey.o();
      if (packet.K() != 7) { throw new RBi(128, RwY.It(128)); }
      RNU secretSubKey = (RNU)packet;
      RNl backSignature = new RNl();
      backSignature.v(secretSubKey.L());
      backSignature.e(25); backSignature.D(25);
      backSignature.w(((RNO)secretSubKey).T());
      backSignature.c(((int)hash));
      // The subkey data goes into the back signature before it is signed; the buffer is then
      // reused for the signer key's own data.
      buffer.w(); subKey.w(buffer);
      backSignature.B(buffer.X(), buffer.n());
      backSignature.h(secretSubKey, signKey, password, secretSubKey);
      binding.a(((RNT)backSignature).Y(), backSignature.g());
      buffer.w();
      ((RNO)signKey).T(buffer);
      binding.B(buffer.X(), buffer.n());
    }
    // The binding signature (type 24) is made over the subkey by the primary key.
    binding.M(signKey, password, (RNT)subKey.o());
    subKey.R(binding);
    this.subKeys.Add(subKey);
  }
  /// <summary>
  /// Refresh if it is necessary primary user id.
  /// </summary>
  /// <param name="force">True if primary user id refresh always.</param>
  private void RefreshPrimaryUserId(bool force) {
    // The result is cached; an existing primary user id is reused unless a refresh is forced.
    if (!force && primaryUserId.n() > 0) { return; }
    primaryUserId.w();
    otherUserIds.w();
    if (userIds.T() <= 0) { return; }
    RfH userId = null;
    if (userIds.T() == 1) {
      userId = ((RfH)userIds.s(0));
      primaryUserId.q(userId.w()); return;
    }
    RfH primary = (null);
    // The scan covers every user id; the ones not chosen as primary are listed among the others.
    for (int index = 0; index < userIds.T(); index++) {
      userId = ((RfH)userIds.s(index));
      if (primary == null || userId.L(primary)) { primary = userId; }
    }
    if (primary == null) { return; }
    primaryUserId.q(primary.w());
    for (int index = 0; index < userIds.T(); index++) {
      userId = ((RfH)userIds.s(index));
      if (userId != primary) {
        if (otherUserIds.n() > 0) { otherUserIds.f(", "); }
        otherUserIds.f(userId.w());
      }
    }
  }
  /// <summary>
  /// Find user id object from list by user id.
  /// </summary>
  /// <param name="userId">User id to search.</param>
  /// <returns>0 based index of user id object, -1 if not found.</returns>
  private int FindUserIdIndex(string userId) {
    if (RwY.IM(userId)) { return (-1); }
    RBx address = new RBx();
    address.w('<');
    address.f(userId);
    address.w('>');
    RBx text = (new RBx());
    text.q(userId);
    // An input containing "@" also matches user ids that contain it in angle brackets: "a@b"
    // matches "Name <a@b>".
    bool isAddress = (text.Ac("@") > 0);
    for (int index = 0; index < userIds.T(); index++) {
      RfH userIdGroup = (RfH)(userIds.s(index));
      text.q(userIdGroup.w());
      if (text.Af(userId)) { return index; }
      if (isAddress && text.Ac(address.f()) > 0) { return index; }
    }
    return (-1);
  }
  /// <summary>
  /// Find key index by Key Id or fingerprint in this key.
  /// </summary>
  /// <param name="keyId">The keyid / fingerprint to search.</param>
  /// <returns>0 if keyid matches primary key, the 1 based index of subkey if it matches a subkey, -1 if not found.</returns>
  private int FindKeyIndex(string keyId) {
    if (RwY.IM(keyId)) { return (-1); }
    RBx shortId = new RBx();
    // Short and long ids are compared so either form, or a fingerprint held in the long id, finds
    // the key.
    q(shortId);
    RBx longId = (new RBx());
    p(longId);
    if (shortId.z(keyId) || longId.z(keyId)) { return (0); }
    for (int index = 0; index < subKeys.T(); index++) {
      RfB subKey = (RfB)(subKeys.s(index));
      shortId.q(subKey.h());
      longId.q(subKey.T());
      if (shortId.z(keyId) || longId.z(keyId)) { return (index + 1); }
    }
    return (-1);
  }
  /// <summary>
  /// Add subkey signature object to key structure.
  /// </summary>
  /// <param name="signature">Signature object to add.</param>
  private void AddSubKeySignature(RNl signature) {
    // Only types 24, 25, 40 and 32 are used; other signatures after a subkey are dropped.
    if (signature.s() != 24 && signature.s() != 25 && signature.s() != 40 && signature.s() != 32) { return; }
    if (primaryKey == null) { throw new RBi(119, "Missing Primary key packet."); }
    if (subKeys.T() <= 0) { throw new RBi(119, "Missing User Id packet."); }
    // Signatures belong to the most recently read subkey, so packet order matters.
    RfB subKey = (RfB)(subKeys.s(subKeys.T() - 1));
    if (signature.s() == 24 || signature.s() == 25) { subKey.R(signature); return; }
    subKey.T(signature);
  }
  /// <summary>
  /// Add User Id signature object to key structure.
  /// </summary>
  /// <param name="signature">User ID signature object to add.</param>
  private void AddUserIdSignature(RNl signature) {
    // Only certification types 16 to 19 are kept; others are dropped without error.
    if (signature.s() < 16 || signature.s() > 19) { return; }
    if (primaryKey == null) { throw new RBi(119, "Missing Primary key packet."); }
    if (userIds.T() <= 0) { throw new RBi(119, "Missing User Id packet."); }
    RfH userIdGroup = (RfH)(userIds.s(userIds.T() - 1));
    RBx keyId = new RBx();
    primaryKey.D(keyId);
    // Signatures from this key's own id (first 8 bytes) are stored as self-signatures; all others
    // as certifications.
    if (keyId.o(signature.ss(), 8)) { userIdGroup.q(signature, 0); }
    else { userIdGroup.D(signature, 0); }
  }
  /// <summary>
  /// Append the key information to the buffer.
  /// </summary>
  /// <param name="data">The buffer to receive the information.</param>
  private void AppendKeyInfo(RBx data) {
    data.f("\n" + "Fingerprint: "); q(data);
    long created = primaryKey.s();
    data.f("" + ", CreationTime: "); data.J(created);
    long expire = (0L);
    if (primaryKey.L() == 4) { expire = ((RfH)userIds.s(0)).c(); }
    else if (primaryKey.L() == 3) {
      int days = primaryKey.B();
      expire = RwY.v(days);
      data.f("" + ", KeyExpireDays: "); data.o(days);
    }
    data.f("" + ", KeyExpirationTime: "); data.J(expire);
    data.f("" + ", Now: "); data.J(RwY.U());
    // Same seconds to milliseconds sum as in Y(): the expiration is multiplied by 1000 and added
    // to the creation time.
    data.f("" + ", Expired at: "); data.J(created + expire * 1000L);
  }
  /// <summary>
  /// Convert key blocks to key objects.
  /// </summary>
  /// <param name="data">The byte block of key blocks.</param>
  /// <param name="length">The length of the data.</param>
  /// <param name="keys">The list to receive key objects.</param>
  /// <param name="recover">True if bad key packet is skipped.</param>
  /// <param name="processEvent">The callback object for warning event.</param>
  public static void o(byte[] data, int length, RCi keys, bool recover, RBP processEvent) {
    // Parses a packet stream with a small state machine: 0 expects a primary key or a leading
    // revocation, 1 and 6 take revocations, 2 and 3 take user ids and their signatures, 4 takes
    // attributes, 5 takes subkeys and their signatures. Each non-matching packet steps the index
    // back so the next state sees the same packet again.
    if (data == null || length <= 0) { return; }
    RCi packets = new RCi();
    RNw.T(packets, data, length);
    if (packets.T() <= 0) { return; }
    int state = 0;
    RNs key = null;
    RBx error = new RBx();
    for (int index = 0; index < packets.T(); index++) {
      RNT packet = (RNT)(packets.s(index));
      // Packets of type 12 are skipped wherever they appear and never change the state.
      if (packet.K() == 12) { continue; }
      try {
        switch (state) {
          case 0:
            // A new primary key or leading revocation ends the previous key, so it is stored
            // before a fresh object is started.
            if (key != null) { keys.Add(key); }
            key = new RNs();
            if (packet.K() == 6 || packet.K() == 5) {
              key.primaryKey = (packet.K() == 6 ? new RNO() : new RNU());
              key.primaryKey.I(packet.Y(), packet.g());
              state = 1;
              break;
            }
            else if (packet.K() == 2) {
              // A revocation that comes before any primary key is handled by state 6, which stores
              // it and then moves straight to the subkey state 5 and not to the user id states.
              state = 6;
              // Stepping back makes state 6 process this same revocation packet on the next pass.
              index--;
              break;
            }
            else {
              error.q("Invalid key data. Unexpected packet type.");
              if (!recover) { throw new RBi(117, error.f()); }
            }
            break;
          case 1:
          case 6:
            if (packet.K() == 2) {
              Rfz revocation = null;
              revocation = (new Rfz());
              // In state 6 the primary key is still null here, so the revocation is bound to a
              // null key.
              revocation.e(key.primaryKey, (RNl)packet);
              key.revocationKeys.Add(revocation);
              if (state == 6) { state = 5; }
              break;
            }
            else {
              // Any packet other than a revocation ends the revocation run; it is re-read as the
              // expected user id.
              state = 2;
              index--;
              break;
            }
          case 2:
          case 3:
            if (packet.K() == 13) {
              RfH userIdGroup = null;
              userIdGroup = (new RfH());
              userIdGroup.T((RNk)packet);
              key.userIds.Add(userIdGroup);
              state = 3;
              break;
            }
            else if (state != 2 && packet.K() == 2) {
              key.AddUserIdSignature((RNl)packet);
              break;
            }
            else if (state == 2) {
              error.q("Invalid key data. Expected User Id packet.");
              if (!recover) { throw new RBi(117, error.f()); }
            }
            else {
              // After user ids, any other packet hands over to the attribute state and is read
              // again there.
              state = 4;
              index--;
              break;
            }
            break;
          case 4:
            if (packet.K() == 17) {
              RfC attribute = null;
              attribute = new RfC();
              attribute.B((RNf)packet);
              key.attributes.Add(attribute);
            }
            else if (packet.K() == 2) {
              ((RfC)key.attributes.s(key.attributes.T() - 1)).J((RNl)packet);
            }
            else if (packet.K() == 13) {
              // A user id after attributes returns to the user id state so the signatures that
              // follow attach to that user id.
              state = 3;
              index--;
              break;
            }
            else {
              state = 5;
              index--;
              break;
            }
            break;
          case 5:
            if (packet.K() == 14 || packet.K() == 7) {
              RfB subKey = null;
              subKey = new RfB();
              subKey.s((RNO)packet);
              key.subKeys.Add(subKey);
            }
            else if (packet.K() == 2) {
              key.AddSubKeySignature((RNl)packet);
            }
            else {
              // A packet that is not a subkey or signature ends this key; state 0 sees it again
              // and starts the next key.
              state = 0;
              index--;
              break;
            }
            break;
        }
      }
      catch (RBi ex) {
        // Without recovery any parse failure aborts the whole load, and keys already collected in
        // the list stay there.
        if (!recover) { throw ex; }
        error.f(ex.T());
      }
      // In recovery mode the rest of the broken key is skipped up to the next primary key packet,
      // which is then re-read by state 0.
      if (recover && error.n() > 0) {
        index++;
        for (; index < packets.T(); index++) {
          packet = (RNT)packets.s(index);
          if (packet.K() == 6 || packet.K() == 5) { index--; break; }
        }
        // A failure is reported here only when another primary key follows; a failure in the last
        // key is reported by the final check after the loop.
        if (index != packets.T()) {
          ReportLoadFailure(key, error.f(), processEvent);
          if (key != null) { key = null; }
        }
        state = 0; error.w();
      }
    }
    // A key is kept only if parsing reached at least the user id state, so a lone primary key with
    // only revocations is rejected.
    if (key == null || state < 2) {
      if (recover) {
        ReportLoadFailure(key, "Invalid key data.", processEvent);
      }
      else {
        throw new RBi(117, "Invalid key data.");
      }
    }
    else {
      keys.Add(key);
    }
  }
  /// <summary>
  /// Convert key object to binary key blocks.
  /// </summary>
  /// <param name="key">The key object to convert.</param>
  /// <param name="output">The buffer to receive binary output.</param>
  public static void R(RNs key, RBx output)
  {
    RCi packets = new RCi();
    s(key, true, packets);
    RNw.X(packets, output);
  }
  /// <summary>
  /// Convert key objects to binary key blocks.
  /// </summary>
  /// <param name="keys">The key objects to convert.</param>
  /// <param name="output">The buffer to receive binary output.</param>
  public static void L(RCi keys, RBx output)
  {
    if (keys == null || keys.T() <= 0) { return; }
    RCi packets = new RCi();
    for (int index = 0; index < keys.T(); index++) { s((RNs)keys.s(index), true, packets); }
    RNw.X(packets, output);
  }
  /// <summary>
  /// Convert key object to key packets.
  /// </summary>
  /// <param name="key">The key object to convert.</param>
  /// <param name="strict">True if the key structure is checked.</param>
  /// <param name="packets">The list to receive the packets.</param>
  public static void s(RNs key, bool strict, RCi packets) {
    // Without strict mode a missing primary key is added as null.
    if (strict && key.primaryKey == null) {
      throw new RBi(118, "Invalid key structure. Key must has primary key packet.");
    }
    // Packet order is primary key, revocations, user ids with signatures, attributes, subkeys with
    // signatures; this is the order the reader expects.
    packets.Add(key.primaryKey);
    // Revocation keys firstly.
    for (int index = 0; index < key.revocationKeys.T(); index++) {
      packets.Add(((Rfz)key.revocationKeys.s(index)).L());
    }
    if (strict && key.userIds.T() <= 0) {
      throw new RBi(118, "Invalid key structure. Key must has one user id packet at least.");
    }
    // User Id.
    for (int index = 0; index < key.userIds.T(); index++) {
      RfH userIdGroup = (RfH)(key.userIds.s(index));
      packets.Add(userIdGroup.I());
      userIdGroup.n(packets);
    }
    // Attribute
    for (int index = 0; index < key.attributes.T(); index++) {
      RfC attribute = (RfC)(key.attributes.s(index));
      packets.Add(attribute.L());
      attribute.h(packets);
    }
    // Subkeys.
    for (int index = 0; index < key.subKeys.T(); index++) {
      RfB subKey = (RfB)(key.subKeys.s(index));
      packets.Add(subKey.o());
      subKey.f(packets);
    }
  }
  /// <summary>
  /// Generate new secret key.
  /// </summary>
  /// <param name="userId">User id to attach to key.</param>
  /// <param name="password">Passphrase to protect secret key.</param>
  /// <param name="flags">Capability flags.</param>
  /// <param name="hash">Hash algorithm.</param>
  /// <param name="protection">Protection value of the secret keys.</param>
  /// <param name="algorithm">Algorithm type of primary key.</param>
  /// <param name="curve">Curve of primary key, for elliptic curves.</param>
  /// <param name="subAlgorithm">Algorithm type of subkey.</param>
  /// <param name="subCurve">Curve of subkey, for elliptic curves.</param>
  /// <param name="length">Length of primary key.</param>
  /// <param name="subLength">Length of subkey.</param>
  /// <param name="expire">Expiration, in seconds.</param>
  /// <param name="legacy">True if a version 3 key is generated.</param>
  /// <param name="rsaSubKey">True if an RSA key gets a separate encryption subkey.</param>
  /// <returns>The generated key.</returns>
  public static RNs B(string userId, string password, int flags, byte hash, byte protection, byte algorithm, int curve, byte subAlgorithm, int subCurve, int length, int subLength, uint expire, bool legacy, bool rsaSubKey) {
    RNs key = new RNs();
    key.primaryKey = new RNU();
    object material = null;
    material = (RwY.v(algorithm, length, curve));
    ((RNU)key.primaryKey).xN(material);
    ((RNU)key.primaryKey).I(protection);
    ((RNO)((RNU)key.primaryKey)).a(legacy ? (byte)3 : (byte)4);
    if (legacy) {
      ((RNU)key.primaryKey).g(RwY.M(expire));
    }
    if (algorithm == 19 || algorithm == 22) {
      ((RNU)key.primaryKey).X(curve);
    }
    ((RNU)key.primaryKey).s(password);
    // DSA/ElGamal-style (17), curves 19 and 22, and RSA when asked put encryption on a separate
    // subkey.
    bool separateSubKey = (algorithm == 17 || algorithm == 19 || algorithm == 22 || (algorithm == 1 && rsaSubKey));
    if (separateSubKey && ((flags & 4) != 0 || (flags & 8) != 0)) {
      // Encryption flags go to the subkey.
      key.AddUserId(userId, ((RNU)key.primaryKey), password, flags & ~(4 | 8), hash, expire);
      RfB subKey = s(password, protection, subAlgorithm, subCurve, subLength, expire);
      key.AddSubKey(subKey, ((RNU)key.primaryKey), password, flags & (4 | 8), hash, expire);
    }
    else {
      key.AddUserId(userId, ((RNU)key.primaryKey), password, flags, hash, expire);
    }
    return (key);
  }
  /// <summary>
  /// Generate subkey object.
  /// </summary>
  /// <param name="password">Passphrase to protect the subkey.</param>
  /// <param name="protection">Protection value of the subkey.</param>
  /// <param name="algorithm">Algorithm of subkey.</param>
  /// <param name="curve">Elliptic curve index.</param>
  /// <param name="length">Key length.</param>
  /// <param name="expire">Expiration, in second counts from key creation time.</param>
  /// <returns>Generated subkey.</returns>
  public static RfB s(string password, int protection, byte algorithm, int curve, int length, uint expire) {
    object material = null;
    RND secretSubKey = new RND();
    RfB subKey = new RfB();
    material = (RwY.v(algorithm, length, curve));
    secretSubKey.X(curve);
    secretSubKey.xN(material);
    secretSubKey.s(algorithm);
    secretSubKey.I(protection);
    // Expiration is cast to int; values above int.MaxValue become negative.
    secretSubKey.g(((int)expire));
    // The password is set last, after all key data is in place.
    secretSubKey.s(password);
    subKey.s((RNO)secretSubKey);
    return (subKey);
  }
  /// <summary>
  /// Report a key that can not be loaded.
  /// </summary>
  /// <param name="key">Key object that can not be loaded.</param>
  /// <param name="description">The description of cause.</param>
  /// <param name="processEvent">A callback object for process.</param>
  private static void ReportLoadFailure(RNs key, string description, RBP processEvent) {
    RBx keyId = new RBx(); RBx message = new RBx();
    // An empty key has no id; a failure to get the id is ignored so the report still goes out.
    if (key != null && !key.c()) {
      try { key.p(keyId); }
      catch (Exception) { }
    }
    message.q("Failed to load key. ");
    message.f(description);
    if (keyId.n() > 0)
    {
      message.f(" Key Id: ");
      message.B(keyId.f(), keyId.n());
    }
    // processEvent must not be null when recovery is on, since every failure is reported through
    // it.
    processEvent.a(message.f(), message.n());
  }
}
}
