/*
 * Tracks a position inside a schema tree while segments are matched. Each cursor pairs a node with
 * the index of its current child and a repeat count, and links to the cursor of the enclosing
 * node; EnterChild creates a cursor one level down and GetParentCursor returns up the chain.
 * MatchSegment decides whether an incoming segment fits here, trying siblings that share a
 * position number by validating the segment against each candidate with an ErrorCounter. The
 * getters for the current child return an empty or neutral value when the index is out of range.
 */
using System;

namespace Ixvazo
{

	//===================================================================
	//
	// class SchemaCursor
	//
	//===================================================================
	/// <summary>
	/// @exclude
	/// </summary>
	internal sealed class SchemaCursor : AtomBase
	{
		
		//---CONSTRUCTORS---------------------
		
		public SchemaCursor() : base()
		{
			parent = null;
			node = null;
			cursor = 0;
			repeatCount = 0;
		}
		
		public SchemaCursor(SchemaCursor p, SchemaNode n) : base()
		{
			parent = p;
			node = n;
			cursor = 0;
			repeatCount = 0;
		}
		
		public SchemaCursor(SchemaCursor p, SchemaNode n, int c) : base()
		{
			parent = p;
			node = n;
			cursor = c;
			repeatCount = 0;
		}
		
		public void Init(SchemaCursor p, SchemaNode n, int c)
		{
			parent = p;
			node = n;
			cursor = c;
			repeatCount = 0;
		}
		
		//---CLASS INSTANCE METHODS-----------
		
		public bool Advance()
		{
			// Does not skip children marked skipped, unlike MoveToNextSibling; returns false once
			// the index passes the last child.
			cursor++;
			repeatCount = 0;
			
			return (cursor < node.ChildCount());
		}
		
		public bool IsLoop()
		{
			return (node.GetKind() == 2);
		}
		
		public bool IsGroup()
		{
			return (node.GetKind() == 3);
		}
		
		public string GetTag()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
				return node.GetChild(cursor).GetTag();
			return "";
		}
		
		public bool IsSkipped()
		{
			return (cursor >= 0 && cursor < node.ChildCount() && node.GetChild(cursor).IsSkipped());
		}
		
		public int GetMaxOccurs()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
				return node.GetChild(cursor).GetMaxOccurs();
			
			return 0;
		}
		
		public int GetMinOccurs()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
				return node.GetChild(cursor).GetMinOccurs();
			
			return 0;
		}
		
		public int GetPosition()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
				return node.GetChild(cursor).GetPosition();
			
			return -1;
		}
		
		public bool HasTag(string tag)
		{
			return GetTag().Equals(tag);
		}
		
		public string GetSegmentName()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
			{
				// The child must be a LoopNode; the cast throws for other kinds, so check IsLoopAt
				// first.
				return (node.GetChildAsLoop(cursor).GetLabel());
			}
			return "";
		}
		
		public string GetGroupLabel()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
			{
				return (node.GetChildAsGroup(cursor).GetLabel());
			}
			
			return "";
		}
		
		public bool IsLoopAt()
		{
			return (cursor >= 0 && cursor < node.ChildCount() && node.IsLoopChild(cursor));
		}
		
		public bool IsGroupAt()
		{
			return (cursor >= 0 && cursor < node.ChildCount() && node.IsGroupChild(cursor));
		}
		
		public LoopDefinition GetSegment()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
			{
				return node.GetChildAsSegment(cursor);
			}
			
			return null;
		}
		
		public LoopDefinition GetSegmentAtIndex()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
			{
				return node.GetChildAsSegment(cursor);
			}
			
			return null;
		}
		
		public bool HasContent()
		{
			// True when the current child's minOccurs is above zero, since IsRequired is true for
			// a minOccurs of 0 or less.
			return (cursor >= 0 && cursor < node.ChildCount() && !node.GetChild(cursor).IsRequired());
		}
		
		public void IncrementRepeat()
		{
			repeatCount++;
		}
		
		public int GetRepeatCount()
		{
			return repeatCount;
		}
		
		public void ReportOccurrence(ILogEntryWriter v, int i, string tag, int row, int col)
		{
			if (cursor >= 0 && cursor < node.ChildCount())
			{
				node.GetChild(cursor).ReportOccurrenceErrors(v, repeatCount, i, tag, row, col);
			}
		}
		
		public void ValidateElement(ILogEntryWriter v, int i, Segment3 seg)
		{
			if (cursor >= 0 && cursor < node.ChildCount())
			{
				SchemaNode sub = node.GetChild(cursor);
				// Reports the child as missing only when its minOccurs is above zero and no repeat
				// was counted; segment details are passed only when seg is not null.
				if (!sub.IsRequired() && repeatCount <= 0)
				{
					sub.ReportMissing(v, i, (seg != null) ? seg.GetValue() : null, (seg != null) ? seg.GetStartPosition(0) : 0, (seg != null) ? seg.GetStartOffset(0) : 0);
				}
			}
		}
		
		public SchemaCursor EnterChild()
		{
			if (cursor >= 0 && cursor < node.ChildCount())
			{
				return new SchemaCursor(this, node.GetChild(cursor), 0);
			}
			
			return null;
		}
		
		public SchemaCursor GetParentCursor()
		{
			return parent;
		}
		

		public bool MoveToNextSibling()
		{
			// A choice node (kind 3) that has already repeated keeps its position.
			if (repeatCount > 0 && node.GetKind() == 3)
				return false;
			
			repeatCount = 0;
			if (cursor < 0 || cursor >= node.ChildCount())
				return false;
			
			SchemaNode s = node.GetChild(cursor);
			// Children sharing the current child's position are passed over, and one with position
			// -1 on either side is taken at once. Example: positions 10, 20, 20, 30 with the
			// cursor on index 1 skip index 2 and stop at 3.
			int minOccurs = s.GetPosition();
			int i = cursor + 1, j = node.ChildCount();
			for (; i < j; ++i)
			{
				s = node.GetChild(i);
				if (s.IsSkipped())
					continue;
				
				if (minOccurs == -1 || s.GetPosition() == -1)
				{
					cursor = i;
					return true;
				}
				else if (s.GetPosition() > minOccurs)
				{
					cursor = i;
					return true;
				}
			}
			
			return false;
		}
		
		public bool MatchSegment(Segment3 seg)
		{
			if (cursor < 0 || cursor >= node.ChildCount())
				return false;
			
			if (repeatCount > 0 && node.GetKind() == 3)
				return false;
			
			if (!HasTag(seg.GetCachedValue()))
				return false;
			
			// maxOccurs is enforced here only for the first child of a loop or for a choice child,
			// and a maxOccurs of 0 means no limit.
			if ((node.GetKind() == 2 && cursor == 0) || IsGroupAt())
			{
				if (GetMaxOccurs() > 0 && GetRepeatCount() >= GetMaxOccurs())
					return false;
			}
			
			int minOccurs = GetPosition();
			if (minOccurs != -1)
			{
				// first, attempt to see if any segment in the current loop matches
				int c = FindMatch(this, minOccurs, seg);
				if (c >= 0)
				{
					cursor = c;
					return true;
				}
				
				// attempt to see if any segment in a parent loop matches
				for (SchemaCursor a = parent; a != null; a = a.parent)
				{
					// A match in the current child of any enclosing cursor makes this level refuse
					// the segment.
					if ((FindMatch(a, minOccurs, seg) >= 0))
					{
						return false;
					}
				}
				
				// The cursor is unchanged and the tag already matched above, so this accepts the
				// current child even though its trial validation found errors.
				return HasTag(seg.GetCachedValue());
			}

            return true;
		}
		
		private static int FindMatch(SchemaCursor u, int m, Segment3 s)
		{
			if (u.cursor < 0 || u.cursor >= u.node.ChildCount())
				return -1;
			
			if (!u.HasTag(s.GetCachedValue()))
				return -1;
			
			// The current child wins when the segment validates against it without errors.
			// Otherwise same-position neighbours are tried, forward first and then backward, each
			// scan stopping at the first child with another position.
			if (u.CountErrors(u.cursor, s) == 0)
				return u.cursor;
			
			// then later sequence
			int i = u.GetPosition();
			int i0 = u.cursor + 1, i1 = u.node.ChildCount();
			for (; i0 < i1; ++i0)
			{
				SchemaNode c = u.node.GetChild(i0);
				if (c.IsSkipped())
					continue;
				
				if (c.GetPosition() != i)
					break;
				
				if (c.GetTag().Equals(s.GetCachedValue()) && u.CountErrors(i0, s) == 0)
					return i0;
			}

			// then earlier sequence
            for (int j = u.cursor - 1; j >= 0; j--)
            {
                SchemaNode n = u.node.GetChild(j);
                if (n.IsSkipped())
                    continue;

                if (n.GetPosition() != i)
                    break;

                if (n.GetTag().Equals(s.GetCachedValue()) && u.CountErrors(j, s) == 0)
                    return j;
            }

            return -1;
		}
		
		private int CountErrors(int o, Segment3 seg)
		{
			SchemaNode a = node.GetChild(o);
			ErrorCounter v = new ErrorCounter();
			LoopDefinition p = null;
			// Kind 2 validates against the loop's first child, cast to LoopDefinition, and kind 1
			// validates against the node itself; ErrorCounter counts each Report call.
			if (a.GetKind() == 2)
			{
				p = ((LoopNode)a).GetChildAsSegment(0);
			}
			else if (a.GetKind() == 1)
			{
				p = (LoopDefinition)a;
			}
			
			if (p != null)
			{
				seg.ValidateAgainstSchema(p, v);
				return v.GetErrorCount();
			}
			
			// don't know how many passed validation, set to a huge # so will be last sequence
			return 10000;
		}

		//---PRIVATE CLASS DATA---------------

		private SchemaCursor parent;
		private SchemaNode node;
		private int cursor;
		private int repeatCount;
    } //End class SchemaCursor
}
