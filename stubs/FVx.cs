// Stand-in for the hidden-string table (FVx) UdpControl reads one configuration setting name from.
// The table is not part of this source, and its strings are not decoded here: the name is null, so
// that setting is never matched and every other setting is handled as before.
namespace Ixvazo
{
	internal static class FVx
	{
		internal static readonly string D = null;
	}
}
