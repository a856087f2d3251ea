/*
 * Holds a public key packet and a revocation signature, together with a state code. Getters read
 * the signature and return fixed defaults when it is empty. VerifyRevocation checks the signature
 * against a given public key only when the signature's issuer ID matches that key.
 */
namespace Ixvazo
{
internal sealed class PgpRevocation : AtomBase, System.ICloneable {
  /// <summary>
  /// 1 after construction or Initialize, 2 once verified, 4 when no signature was present, 0 when
  /// the issuer did not match.
  /// </summary>
  private int state;

  private PublicKeyPacket key = new PublicKeyPacket();

  private SignaturePacket signature = new SignaturePacket();

  private TextBuffer fingerprintBuffer = new TextBuffer();

  private TextBuffer keyIdBuffer = new TextBuffer();

  public PgpRevocation() {
    state = 1;
    signature.ResetBuffer();
    key.ResetBuffer();
  }

  internal void Initialize(PublicKeyPacket c, SignaturePacket d) {
    // A null key keeps the key packet already stored, while the signature is always replaced.
    if (c != null) {
      ((Packet)key).SetBody(c.GetBody(), ((Packet)c).GetBodyLength());
    }
    signature.SetBody(((Packet)d).GetBody(), d.GetBodyLength());
    state = 1;
  }

  public bool IsRevocationCertificate() {
    return signature.GetSignatureType() == 32;
  }

  public SignaturePacket GetRevocationSig() {
    return signature;
  }

  public PublicKeyPacket GetSigningKey() {
    return key;
  }

  public long GetRevocationTime() {
    if (PacketStream2.IsEmptyPacket((Packet)signature)) {
      return PgpCryptoHelper.GetCurrentTimestamp();
    }
    return signature.GetCreationTime();
  }

  public int GetVersion() {
    if (PacketStream2.IsEmptyPacket((Packet)signature)) {
      return 1;
    }
    return signature.GetBody();
  }

  public int GetAlgorithm() {
    if (PacketStream2.IsEmptyPacket((Packet)signature)) {
      return 2;
    }
    return signature.IsNeedingDecode();
  }

  public int GetSignatureType() {
    if (PacketStream2.IsEmptyPacket((Packet)signature)) {
      return 31;
    }
    return signature.GetSignatureType();
  }

  public string GetSignatureText() {
    fingerprintBuffer.Clear();
    TextBuffer c = new TextBuffer();
    c.SetBytes(signature.GetRevocationKeyFingerprint());
    PgpCryptoHelper.AppendHexEncoded(c.GetBytes(), c.GetLength(), fingerprintBuffer);
    return fingerprintBuffer.GetText();
  }

  public int GetState() {
    return state;
  }

  public void SetState(int c) {
    state = c;
  }

  public string GetHex() {
    keyIdBuffer.Clear();
    PgpCryptoHelper.AppendHexEncoded(signature.GetIssuerKeyId(), 8, keyIdBuffer);
    return keyIdBuffer.GetText();
  }

  public int GetHashAlgorithm() {
    return signature.GetReasonCode();
  }

  public void WriteRevocationData(TextBuffer c) {
    c.Add(signature.GetReasonText());
  }

  /// <summary>
  /// True only for a strictly later time; an equal time returns false.
  /// </summary>
  public bool IsCreatedAfter(long c) {
    return signature.GetCreationTime() > c;
  }

  public void VerifyRevocation(PublicKeyPacket c) {
    // States 2 and 4 are final, so a repeat call does nothing. An issuer that differs from c's key
    // ID sets state 0 without checking the signature.
    if (state != 2 && state != 4) {
      if (PacketStream2.IsEmptyPacket((Packet)signature)) {
        state = 4;
        return;
      }
      TextBuffer d = new TextBuffer();
      c.WriteKeyId(d);
      if (d.Equal(signature.GetIssuerKeyId(), 8)) {
        if (!signature.VerifyPacket(c, key)) {
          throw new PgpException(119, "Revocation signature is not valid!");
        }
        state = 2;
        return;
      }
      state = 0;
    }
  }

  /// <summary>
  /// Initialize resets state to 1, so SetState must follow it to carry the state over.
  /// </summary>
  public override object Clone() {
    PgpRevocation c = new PgpRevocation();
    c.Initialize(key, signature);
    c.SetState(state);
    return c;
  }
}
}
