/*
 * List node of type 4 that holds a Segment3 under the fixed name "FG", so a path step selects it
 * by "FG" or by the segment's cached value, and field predicates test that segment.
 */
namespace Ixvazo
{
	internal sealed class EdiFunctionGroupNode : EdiListNode
	{
		private Segment3 element;
		public EdiFunctionGroupNode(Segment3 c)
		{
			this.element = c;
		}
		public void SetElement(Segment3 c)
		{
			this.element = c;
		}
		public override string GetName()
		{
			return "FG";
		}
		public override string GetValue()
		{
			return this.element.GetCachedValue();
		}
		public override int GetNodeType()
		{
			return 4;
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
