/*
 * Maps a numeric type code to a new node: 0 list, 1 element, 2 value, 3 interchange, 4 function
 * group, 5 transaction, 6 root; the shorthand methods pass a null segment or an empty value.
 */
namespace Ixvazo
{
	internal sealed class EdiNodeFactory : AtomBase
	{
		public EdiNode CreateNode(int c)
		{
			return this.CreateNodeFull(c, null, "");
		}
		public EdiNode CreateNodeWithValue(int c, string d)
		{
			return this.CreateNodeFull(c, null, d);
		}
		public EdiNode CreateNodeWithElement(int c, Segment3 d)
		{
			return this.CreateNodeFull(c, d, "");
		}
		public EdiNode CreateNodeFull(int c, Segment3 d, string f)
		{
			if (c == 0)
			{
				return new EdiListNode();
			}
			if (c == 1)
			{
				return new EdiElementNode(d);
			}
			if (c == 6)
			{
				return new EdiRootNode();
			}
			if (c == 3)
			{
				return new EdiInterchangeNode(d);
			}
			if (c == 4)
			{
				return new EdiFunctionGroupNode(d);
			}
			if (c == 5)
			{
				return new EdiTransactionNode(d);
			}
			// Any other code throws PgpException 1099; f is used only for type 2.
			if (c != 2)
			{
				throw new PgpException(1099, "Invalid EDINode type.");
			}
			return new EdiValueNode(f);
		}
	}
}
