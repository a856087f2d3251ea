/*
 * Represents one user ID on a key: its user ID packet, its self-signature, and further signatures.
 * Each further signature has a trust byte and a server string kept in parallel lists. Most getters
 * read from the self-signature and fall back to fixed defaults or the PgpConstants preference
 * lists when it is empty. SetPrimaryKey decides whether an incoming signature becomes the
 * self-signature or an extra one. VerifyUserIdSignature checks the self-signature against a public
 * key, and InitializeKey builds and signs a new self-signature.
 */
using System;

namespace Ixvazo
{
internal sealed class PgpKey : AtomBase, System.ICloneable {
  /// <summary>
  /// 1 when unchecked, 2 once verified or freshly signed, 4 when verification found no
  /// self-signature; other values come from callers of SetPrimaryKey.
  /// </summary>
  private int validity;

  private UserIdPacket userId = new UserIdPacket();

  private SignaturePacket selfSignature = new SignaturePacket();

  /// <summary>
  /// Extra signatures. signatureTrust and servers hold one entry per signature at the same index,
  /// and AddSignature fills all three together.
  /// </summary>
  private ObjectList signatures = new ObjectList();

  private TextBuffer signatureTrust = new TextBuffer();

  private ValueStack servers = new ValueStack();

  private TextBuffer hexBuffer = new TextBuffer();

  public PgpKey() {
    validity = 1;
    selfSignature.ResetBuffer();
  }

  public void SetUserId(UserIdPacket c) {
    userId.SetBody(c.GetBody(), c.GetBodyLength());
    validity = 1;
  }

  public UserIdPacket GetUserId() {
    return userId;
  }

  public string GetUserIdText() {
    return userId.GetUserId();
  }

  public uint GetKeyId() {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      return 0u;
    }
    return selfSignature.GetKeyExpirationTime();
  }

  public void WriteFingerprint(TextBuffer c) {
    if (!PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      selfSignature.WritePreferredSymmetricAlgorithms(c);
      return;
    }
    c.Append(PgpConstants.PreferredSymmetricCiphers, 8);
  }

  public void WriteKeyMaterial(TextBuffer c) {
    if (!PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      selfSignature.WritePreferredHashAlgorithms(c);
      return;
    }
    c.Append(PgpConstants.PreferredHashAlgorithms, 7);
  }

  public void WriteKeyFlags(TextBuffer c) {
    if (!PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      selfSignature.WritePreferredCompressionAlgorithms(c);
      return;
    }
    c.Append(PgpConstants.PreferredCompressionAlgorithms, 4);
  }

  public int GetKeyAlgorithm() {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      return 0;
    }
    return selfSignature.GetKeyFlags();
  }

  public int GetKeyLength() {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      return 0;
    }
    return selfSignature.GetFeatures();
  }

  public bool HasSecretMaterial() {
    return !PacketStream2.IsEmptyPacket((Packet)selfSignature) && selfSignature.HasKeyFlags();
  }

  /// <summary>
  /// A present self-signature that is strictly newer than c keeps its place, and c is filed as an
  /// extra signature. Otherwise c replaces it and d becomes the validity. For example, with a
  /// self-signature created at 200, an incoming one at 100 is added to the list, while one at 300
  /// replaces the old one, which is then dropped.
  /// </summary>
  public void SetPrimaryKey(SignaturePacket c, int d) {
    if (!PacketStream2.IsEmptyPacket((Packet)selfSignature) && this.IsMoreRecentThanKey(c)) {
      this.AddSignature(c, d);
      return;
    }
    validity = d;
    selfSignature.SetBody(((Packet)c).GetBody(), c.GetBodyLength());
  }

  public void AddSignature(SignaturePacket c, int d) {
    SignaturePacket f = new SignaturePacket();
    f.SetBody(((Packet)c).GetBody(), c.GetBodyLength());
    signatures.Add((object)f);
    // Only the low 8 bits are kept, so a value of 300 is stored as 44.
    signatureTrust.Append((byte)(d & 255));
    servers.PushString("");
  }

  public bool IsNewerThan(PgpKey c) {
    return this.IsMoreRecentThanKey(c.selfSignature);
  }

  /// <summary>
  /// Equal creation times count as not more recent, and an empty incoming signature loses to any
  /// present self-signature.
  /// </summary>
  public bool IsMoreRecentThanKey(SignaturePacket c) {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      return false;
    }
    if (PacketStream2.IsEmptyPacket((Packet)c)) {
      return true;
    }
    return selfSignature.GetCreationTime() > c.GetCreationTime();
  }

  /// <summary>
  /// Adds the stored packet objects themselves, not copies.
  /// </summary>
  public void CollectAllPackets(ObjectList c) {
    if (!PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      c.Add((object)selfSignature);
    }
    for (int d = 0; d < signatures.GetCount(); d++) {
      Packet f = (Packet)signatures.Get(d);
      c.Add((object)f);
    }
  }

  /// <summary>
  /// A key with no self-signature first gets signature type 19, its default subpackets, key flags
  /// 15, the first preferred hash and validity 2. Every call then sets the expiration value f and
  /// signs over the user ID with c and d.
  /// </summary>
  public void InitializeKey(SecretKeyPacket c, string d, uint f) {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      selfSignature.SetSignatureType(19);
      selfSignature.AddDefaultSubpackets(19);
      selfSignature.SetKeyFlags(15);
      selfSignature.SetHashAlgorithm((int)PgpConstants.PreferredHashAlgorithms[0]);
      validity = 2;
    }
    selfSignature.SetKeyExpirationTime(f);
    selfSignature.SignPacket(c, d, userId);
  }

  public bool IsInitialized() {
    return !PacketStream2.IsEmptyPacket((Packet)selfSignature);
  }

  public long GetCreationTime() {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      return PgpCryptoHelper.GetCurrentTimestamp();
    }
    return selfSignature.GetCreationTime();
  }

  public int GetVersion() {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      return 1;
    }
    return selfSignature.GetBody();
  }

  public int GetAlgorithmCode() {
    if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
      return 2;
    }
    return selfSignature.IsNeedingDecode();
  }

  public int GetSignatureCount() {
    return signatures.GetCount();
  }

  public SignaturePacket GetSignature(int c) {
    if (c < 0 || c >= signatures.GetCount()) {
      throw new PgpException(508, "Invalid index, should not happen!");
    }
    return (SignaturePacket)signatures.Get(c);
  }

  public int GetKeyFlagAt(int c) {
    if (c < 0 || c >= signatureTrust.GetLength()) {
      throw new PgpException(508, "Invalid index, should not happen!");
    }
    return signatureTrust.GetBytes()[c];
  }

  public void SetKeyFlagAt(int c, int d) {
    if (c < 0 || c >= signatureTrust.GetLength()) {
      throw new PgpException(508, "Invalid index, should not happen!");
    }
    signatureTrust.SetByteAt(c, (byte)(d & 255));
  }

  /// <summary>
  /// Returns the hex of the 8-byte issuer ID of signature c; hexBuffer is cleared and reused on
  /// each call.
  /// </summary>
  public string GetSignatureHex(int c) {
    hexBuffer.Clear();
    PgpCryptoHelper.AppendHexEncoded(this.GetSignature(c).GetIssuerKeyId(), 8, hexBuffer);
    return hexBuffer.GetText();
  }

  public string GetPreferredServer(int c) {
    if (c < 0 || c >= servers.Count()) {
      throw new PgpException(508, "Invalid index, should not happen!");
    }
    return servers.ItemAsText(c);
  }

  public void SetPreferredServer(int c, string d) {
    if (c < 0 || c >= servers.Count()) {
      throw new PgpException(508, "Invalid index, should not happen!");
    }
    servers.InsertString(c, d);
  }

  public long GetSignatureTime(int c) {
    return this.GetSignature(c).GetCreationTime();
  }

  public int GetSignatureType(int c) {
    return this.GetSignature(c).GetSignatureType();
  }

  public int GetSignatureVersion(int c) {
    return this.GetSignature(c).GetBody();
  }

  public int GetSignatureAlgorithm(int c) {
    return this.GetSignature(c).IsNeedingDecode();
  }

  /// <summary>
  /// Runs only while validity is neither 2 nor 4, so a settled result is kept. A bad signature
  /// throws error 119 and leaves validity unchanged.
  /// </summary>
  public void VerifyUserIdSignature(PublicKeyPacket c) {
    if (validity != 2 && validity != 4) {
      if (PacketStream2.IsEmptyPacket((Packet)selfSignature)) {
        validity = 4;
        return;
      }
      if (!selfSignature.VerifyPacket(c, userId)) {
        throw new PgpException(119, "UserId signature is not valid!");
      }
      validity = 2;
    }
  }

  /// <summary>
  /// Signature packets are copied into new objects, unlike CollectAllPackets, which shares them;
  /// the self-signature and validity pass through SetPrimaryKey.
  /// </summary>
  public override object Clone() {
    PgpKey c = new PgpKey();
    c.SetUserId(userId);
    c.SetPrimaryKey(selfSignature, validity);
    for (int d = 0; d < signatures.GetCount(); d++) {
      SignaturePacket f = new SignaturePacket();
      SignaturePacket i = (SignaturePacket)signatures.Get(d);
      f.SetBody(((Packet)i).GetBody(), i.GetBodyLength());
      c.signatures.Add((object)f);
    }
    c.signatureTrust.Assign(signatureTrust.GetBytes(), signatureTrust.GetLength());
    for (int n = 0; n < servers.Count(); n++) {
      c.servers.PushSubstring(servers.ItemAsText(n), servers.ItemLength(n));
    }
    c.hexBuffer.Assign(hexBuffer.GetBytes(), hexBuffer.GetLength());
    return c;
  }
}
}
