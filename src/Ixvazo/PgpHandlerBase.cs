/*
 * Abstract base that adds one abstract subpacket-reading callback to SecurityProvider.
 */
namespace Ixvazo
{
internal abstract class PgpHandlerBase : SecurityProvider {
  public abstract void ReadSubpackets(string userId, string keyId, string[] passphrases);
  public PgpHandlerBase(object c) : base(c) {
  }
}
}
