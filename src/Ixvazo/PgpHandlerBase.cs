namespace Ixvazo
{
/// <summary>
/// Adds the subpacket reading callback on top of the security provider base.
/// </summary>
internal abstract class PgpHandlerBase : SecurityProvider {
  public abstract void ReadSubpackets(string p0, string p1, string[] p2);
  public PgpHandlerBase(object c) : base(c) {
  }
}
}
