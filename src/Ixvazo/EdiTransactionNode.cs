/*
 * List node of type 5 that holds a Segment3 under the fixed name "TX", so a path step selects it
 * by "TX" or by the segment's cached value, and field predicates test that segment.
 */
namespace Ixvazo
{
	internal sealed class EdiTransactionNode : EdiListNode
	{
		private Segment3 element;
		public EdiTransactionNode(Segment3 c)
		{
			this.element = c;
		}
		public void SetElement(Segment3 c)
		{
			this.element = c;
		}
		public override string GetName()
		{
			return "TX";
		}
		public override string GetValue()
		{
			return this.element.GetCachedValue();
		}
		public override int GetNodeType()
		{
			return 5;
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
