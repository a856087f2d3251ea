/*
 * List node of type 3 that holds a Segment3 under the fixed name "IX", so a path step selects it
 * by "IX" or by the segment's cached value, and field predicates test that segment.
 */
namespace Ixvazo
{
	internal sealed class EdiInterchangeNode : EdiListNode
	{
		private Segment3 element;
		public EdiInterchangeNode(Segment3 c)
		{
			this.element = c;
		}
		public void SetElement(Segment3 c)
		{
			this.element = c;
		}
		public override string GetName()
		{
			return "IX";
		}
		public override string GetValue()
		{
			return this.element.GetCachedValue();
		}
		public override int GetNodeType()
		{
			return 3;
		}
		public override Segment3 GetEdiElement()
		{
			return this.element;
		}
		public override Segment3 GetMatchedElement()
		{
			return this.element;
		}
	}
}
