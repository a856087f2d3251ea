/*
 * Top list node of type 6 with no name, value or segment; a step matches it only by the exact,
 * case-sensitive name "root".
 */
using System;
namespace Ixvazo
{
	internal sealed class EdiRootNode : EdiListNode
	{
		private const string RootName = "root";
		public override string GetName()
		{
			return "";
		}
		public override string GetValue()
		{
			return "";
		}
		public override int GetNodeType()
		{
			return 6;
		}
		public override Segment3 GetEdiElement()
		{
			return null;
		}
		public override bool MatchesName(string c)
		{
			return RootName.Equals(c);
		}
	}
}
