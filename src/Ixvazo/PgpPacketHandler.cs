namespace Ixvazo
{
/// <summary>
/// Abstract callbacks that receive parsed key, signature and packet details; concrete handlers
/// decide what to do with each.
/// </summary>
internal abstract class PgpPacketHandler : PgpHandlerBase {
  public abstract void ProcessUserIdData(string p0);

  public abstract void WriteKeyDetails(string p0, string p1, string p2, int p3, string p4, int p5, string p6,
      string p7, string p8, bool p9);
  public abstract PgpKeyManager FindKey(string p0);

  public abstract void WriteSignatureDetails(string p0, string p1, string p2, string p3, string p4, string p5, string p6, int p7,
      int p8);
  public abstract void ProcessKeyUserId(string p0);

  public abstract void ProcessKeyFingerprint(string p0);

  public abstract void ProcessKeyServer(string p0);

  public abstract void ProcessPacketList(ObjectList p0);

  public abstract void ProcessPacket(Packet p0);

  public abstract void ApplyKeyFlags(PgpKeyManager p0, bool p1, bool p2);
  /// <summary>
  /// The constructor argument is only passed on to the base class.
  /// </summary>
  public PgpPacketHandler(object c) : base(c) {
  }
}
}
