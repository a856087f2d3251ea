/*
 * List node of type 2 named by its stored string, with an empty value; field predicates test the
 * segment of its first child.
 */
namespace Ixvazo
{
	internal sealed class EdiValueNode : EdiListNode
	{
		public string Value = "";
		public EdiValueNode(string c)
		{
			this.Value = c;
		}
		public void SetValue(string c)
		{
			this.Value = c;
		}
		public override string GetName()
		{
			return this.Value;
		}
		public override string GetValue()
		{
			return "";
		}
		public override int GetNodeType()
		{
			return 2;
		}
		public override Segment3 GetMatchedElement()
		{
			// The first child must be an EdiElementNode; when there is no child, field predicates
			// fail.
			EdiElementNode elementNode = (EdiElementNode)this.GetFirstChild();
			if (elementNode == null)
			{
				return null;
			}
			return elementNode.GetEdiElement();
		}
	}
}
