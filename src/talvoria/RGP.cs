/*
 * Holds one match rule that RGO.Y tests, selected by g.
 */
#pragma warning disable CS0108
namespace talvoria
{
	internal sealed class RGP : RBk
	{
		public int H;
		public int hwg;
		public int P;
		public int g;
		public string f="";
		public string A="";
		public RGP()
		{
		}
	}
}
