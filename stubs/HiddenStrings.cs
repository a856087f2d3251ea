// Stand-in for the hidden-string table (javax.FkJ) that WsSecurityUtil reads some algorithm names
// from. The table is not part of this source, and its strings are not decoded here: every lookup
// throws, so the code that needs one of these names fails when it runs.
namespace javax
{
	internal static class FkJ
	{
		internal static string w(int id)
		{
			throw new System.NotSupportedException("Hidden string " + id + " is not available.");
		}
	}
}
