/*
 * Gives EdiNode a child list: a doubly linked sibling chain with first and last pointers, plus a
 * count that GetMaxOccurs returns as the upper bound for numeric predicates. AppendChild sets the
 * parent and links the new node after the last child, and Prepend handles the case where the list
 * is empty.
 */
namespace Ixvazo
{
	internal class EdiListNode : EdiNode
	{
		private EdiNode firstChild;
		private EdiNode lastChild;
		private int childCount;
		public override int GetMaxOccurs()
		{
			return this.childCount;
		}
		public override EdiNode GetFirstChild()
		{
			return this.firstChild;
		}
		public override EdiNode GetLastChild()
		{
			return this.lastChild;
		}
		public override int GetNodeType()
		{
			return 0;
		}
		public override void AppendChild(EdiNode c)
		{
			c.SetParent(this);
			this.InsertAfter(this.lastChild, c);
		}
		public override void InsertChild(EdiNode c, int d)
		{
			c.SetParent(this);
			// Position 1 drops any existing chain and makes c the sole child with a count of 1;
			// any other position appends.
			if (d == 1)
			{
				this.firstChild = (this.lastChild = c);
				this.childCount = 1;
				return;
			}
			this.AppendChild(c);
		}
		private void InsertAfter(EdiNode c, EdiNode d)
		{
			this.childCount++;
			if (this.firstChild == null || this.lastChild == null || c == null)
			{
				this.Prepend(d);
				return;
			}
			EdiNode next = c.GetNextSibling();
			c.SetNextSibling(d);
			d.SetNextSibling(next);
			if (next == null)
			{
				this.lastChild = d;
			}
		}
		private void Prepend(EdiNode c)
		{
			EdiNode first = this.firstChild;
			if (first == null)
			{
				this.firstChild = (this.lastChild = c);
				c.SetPreviousSibling(null);
				c.SetNextSibling(null);
				return;
			}
			c.SetNextSibling(first);
			c.SetPreviousSibling(null);
			first.SetPreviousSibling(c);
			this.firstChild = c;
		}
	}
}
