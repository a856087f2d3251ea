/*
 * Wraps a Segment3 as a leaf node of type 1: its name comes from the segment's GetValue, its value
 * from GetCachedValue, and the same segment is both reported and matched.
 */
namespace Ixvazo
{
	internal sealed class EdiElementNode : EdiNode
	{
		private Segment3 element;
		public EdiElementNode(Segment3 c)
		{
			this.element = c;
		}
		public void SetElement(Segment3 c)
		{
			this.element = c;
		}
		public override string GetName()
		{
			return this.element.GetValue();
		}
		public override string GetValue()
		{
			return this.element.GetCachedValue();
		}
		public override int GetNodeType()
		{
			return 1;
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
