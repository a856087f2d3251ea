/*
 * Gives both IBaseWriter2 callbacks empty bodies, so calls to them are silently ignored.
 */
namespace Ixvazo
{
	internal sealed class NullAs3Notifier : IBaseWriter2
	{
    public void ForwardMessage(string message)
    {
    }

    public void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
    {
    }
  }
}
