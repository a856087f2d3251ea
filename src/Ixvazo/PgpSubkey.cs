/*
 * Represents one subkey: its key packet, a binding signature and further signatures, plus a
 * validity code. The key packet is stored as a secret or public subkey packet depending on whether
 * the source tag is 7, and CopyTo can strip it to public form. VerifySubkeyBinding checks the
 * signatures against a primary public key. IsExpired compares the creation time plus the
 * expiration value with the current time.
 */
namespace Ixvazo
{
internal sealed class PgpSubkey : AtomBase, System.ICloneable {
  /// <summary>
  /// Null until SetKeyPacket, so the methods that read key data need it set first.
  /// </summary>
  private PublicKeyPacket keyPacket;

  /// <summary>
  /// 1 unchecked, 2 verified, 4 when no binding signature was present.
  /// </summary>
  private int validity;

  private SignaturePacket bindingSignature = new SignaturePacket();

  private ObjectList signatures = new ObjectList();

  private TextBuffer keyIdBuffer = new TextBuffer();

  private TextBuffer fingerprintBuffer = new TextBuffer();

  public PgpSubkey() {
    validity = 1;
    bindingSignature.ResetBuffer();
    keyPacket = null;
  }

  /// <summary>
  /// Builds a fresh packet whose class follows c's tag and gives it c's body.
  /// </summary>
  public void SetKeyPacket(PublicKeyPacket c) {
    if (c.GetTag() == 7) {
      keyPacket = new SecretSubkeyPacket();
    } else {
      keyPacket = new PublicSubkeyPacket();
    }
    ((Packet)keyPacket).SetBody(c.GetBody(), ((Packet)c).GetBodyLength());
  }

  public PublicKeyPacket GetKeyPacket() {
    return keyPacket;
  }

  public void SetKeyData(SignaturePacket c) {
    bindingSignature.SetBody(((Packet)c).GetBody(), c.GetBodyLength());
  }

  public bool HasValidKeyData() {
    return bindingSignature.HasKeyFlags();
  }

  public int GetKeyVersion() {
    return bindingSignature.GetKeyFlags();
  }

  public bool IsSecretKeyPacket() {
    return keyPacket.GetTag() == 7;
  }

  /// <summary>
  /// Stores c itself, without copying.
  /// </summary>
  public void AddBindingSignature(SignaturePacket c) {
    signatures.Add((object)c);
  }

  public void CollectPackets(ObjectList c) {
    if (!PacketStream2.IsEmptyPacket((Packet)bindingSignature)) {
      c.Add((object)bindingSignature);
    }
    for (int d = 0; d < signatures.GetCount(); d++) {
      Packet f = (Packet)signatures.Get(d);
      c.Add((object)f);
    }
  }

  public void InitializeSubkey(SecretKeyPacket c, string d, uint f) {
    bindingSignature.SetKeyExpirationTime(f);
    bindingSignature.SignPacket(c, d, this.GetKeyPacket());
  }

  public string GetKeyText() {
    keyIdBuffer.Clear();
    TextBuffer c = new TextBuffer();
    keyPacket.WriteKeyId(c);
    PgpCryptoHelper.AppendHexEncoded(c.GetBytes(), c.GetLength(), keyIdBuffer);
    return keyIdBuffer.GetText();
  }

  public void WriteKeyPacket(TextBuffer c) {
    keyPacket.ComputeFingerprint(c);
  }

  public string GetKeyHex() {
    fingerprintBuffer.Clear();
    TextBuffer c = new TextBuffer();
    keyPacket.ComputeFingerprint(c);
    PgpCryptoHelper.AppendHexEncoded(c.GetBytes(), c.GetLength(), fingerprintBuffer);
    return fingerprintBuffer.GetText();
  }

  public string GetCurveName() {
    return PgpCryptoHelper.GetCurveName(keyPacket.GetCurveId());
  }

  public int GetKeyBits() {
    return keyPacket.GetBodyLength();
  }

  public int GetKeyIdLength() {
    return keyPacket.GetKeyBits();
  }

  public long GetSubkeyCreationTime() {
    return keyPacket.IsNeedingDecode();
  }

  public uint GetKeyId() {
    return bindingSignature.GetKeyExpirationTime();
  }

  public void VerifySubkeyBinding(PublicKeyPacket c) {
    // States 2 and 4 are final, and a failed check throws error 119, leaving validity as it was.
    if (validity != 2 && validity != 4) {
      if (PacketStream2.IsEmptyPacket((Packet)bindingSignature)) {
        validity = 4;
        return;
      }
      TextBuffer d = new TextBuffer();
      c.WriteKeyId(d);
      // The binding signature is always checked; other signatures are checked only when their
      // 8-byte issuer ID matches the primary key, and are skipped without error otherwise.
      if (!bindingSignature.VerifyPacket(c, keyPacket)) {
        throw new PgpException(119, "Subkey signature is not valid!");
      }
      for (int f = 0; f < signatures.GetCount(); f++) {
        SignaturePacket i = (SignaturePacket)signatures.Get(f);
        if (d.Equal(i.GetIssuerKeyId(), 8) && !i.VerifyPacket(c, keyPacket)) {
          throw new PgpException(119, "Subkey signature is not valid!");
        }
      }
      validity = 2;
    }
  }

  public bool HasEncryptionFlag() {
    for (int c = 0; c < signatures.GetCount(); c++) {
      if (((SignaturePacket)signatures.Get(c)).GetSignatureType() == 40) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// An expiration value of 0 means the subkey never expires. Otherwise the value is scaled by 1000
  /// and added to the creation time: a creation time of 5000 with a value of 10 expires once the
  /// current time passes 15000.
  /// </summary>
  public bool IsExpired() {
    long c = this.GetSubkeyCreationTime();
    long d = this.GetKeyId();
    return d > 0L && PgpCryptoHelper.GetCurrentTimestamp() > c + d * 1000L;
  }

  /// <summary>
  /// Copies from this subkey to c: c's list is cleared and refilled with this subkey's signature
  /// objects, which both then share.
  /// </summary>
  public void CopyBindingSignatures(PgpSubkey c) {
    ObjectList d = c.signatures;
    ObjectList f = signatures;
    d.Clear();
    for (int i = 0; i < f.GetCount(); i++) {
      d.Add((object)(Packet)f.Get(i));
    }
  }

  public override object Clone() {
    PgpSubkey c = new PgpSubkey();
    this.CopyTo(c, false);
    return c;
  }

  /// <summary>
  /// When d is true or the key is not a secret subkey, the key body is rewrapped as a
  /// PublicSubkeyPacket before SetKeyPacket. A secret subkey with d false passes through and keeps
  /// its secret class. Extra signatures are copied into new objects, and a null key packet leaves
  /// c's key unchanged.
  /// </summary>
  public void CopyTo(PgpSubkey c, bool d) {
    c.validity = validity;
    if (keyPacket != null) {
      if (d || keyPacket.GetTag() != 7) {
        PublicSubkeyPacket f = new PublicSubkeyPacket();
        ((Packet)f).SetBody(keyPacket.GetBody(), keyPacket.GetBodyLength2());
        c.SetKeyPacket((PublicKeyPacket)f);
      } else {
        c.SetKeyPacket(keyPacket);
      }
    }
    c.SetKeyData(bindingSignature);
    for (int i = 0; i < signatures.GetCount(); i++) {
      SignaturePacket n = new SignaturePacket();
      SignaturePacket o = (SignaturePacket)signatures.Get(i);
      n.SetBody(((Packet)o).GetBody(), o.GetBodyLength());
      c.signatures.Add((object)n);
    }
  }
}
}
