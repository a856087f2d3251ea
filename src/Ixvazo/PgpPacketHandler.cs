/*
 * Declares the abstract callbacks a packet handler implements on top of PgpHandlerBase. They
 * report key and signature details as strings and handle user IDs, fingerprints, key servers,
 * packet lists and single packets. Others look up a PgpKeyManager from one string and apply key
 * flags to a key.
 */
namespace Ixvazo
{
internal abstract class PgpPacketHandler : PgpHandlerBase {
  public abstract void ProcessUserIdData(string userId);

  public abstract void WriteKeyDetails(string keyId, string fingerprint, string algorithm, int keyLength, string curveName, int keyFlags, string usage,
      string creationTime, string expirationTime, bool revoked);
  public abstract PgpKeyManager FindKey(string userIdOrKeyId);

  public abstract void WriteSignatureDetails(string userId, string issuerKeyId, string issuerUserId, string algorithm, string curveName, string hashAlgorithm, string creationTime, int signatureClass,
      int validity);
  public abstract void ProcessKeyUserId(string message);

  public abstract void ProcessKeyFingerprint(string message);

  public abstract void ProcessKeyServer(string message);

  public abstract void ProcessPacketList(ObjectList packets);

  public abstract void ProcessPacket(Packet packet);

  public abstract void ApplyKeyFlags(PgpKeyManager key, bool includePublic, bool includeSecret);
  public PgpPacketHandler(object c) : base(c) {
  }
}
}
