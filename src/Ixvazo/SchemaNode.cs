/*
 * Base node of the schema tree used for matching. Each node has a kind, a label, occurrence
 * bounds, a skip flag, a position that starts at -1, a qualifier string and an ordered child list.
 * AddChild sets the child's parent link, and the GetChildAs methods cast a child to the subclass
 * for its kind. ReportMissing and ReportOccurrenceErrors turn bound violations into log entries,
 * and AddXmlChildren gathers the children's BuildXml, which subclasses override.
 */
using System;

namespace Ixvazo
{

	//===================================================================
	//
	// class SchemaNode
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal class SchemaNode : AtomBase
{

	//---CONSTRUCTORS---------------------

	public SchemaNode() : base()
	{
		type = 1;
		parent = null;
        minOccurs = 1;
        maxOccurs = 1;
		optional = false;
		position = -1;
	}
	
	/// <summary>
	/// Clears children and text, restores the constructor defaults and also sets the kind; LoopNode
	/// calls it with 2.
	/// </summary>
	public void Reset(int t)
	{
		sub.Clear();
		name = "";
		details = "";
        parent = null;
        minOccurs = 1;
        maxOccurs = 1;
        optional = false;
        position = -1;
		type = t;
	}
	
	public int GetKind()
	{
		return type;
	}
	
	public virtual string GetTag()
	{
		return string.Empty;
	}
	
	public string GetLabel()
	{
		return name;
	}
	
	public void SetLabel(string s)
	{
		name = s;
	}
	
	public int GetMinOccurs()
	{
		return minOccurs;
	}
	
	public void SetMinOccurs(int i)
	{
		minOccurs = i;
	}
	
	public int GetMaxOccurs()
	{
		return maxOccurs;
	}
	
	public void SetMaxOccurs(int i)
	{
		maxOccurs = i;
	}

    public bool IsRequired()
    {
	    // True when minOccurs is 0 or below; SchemaCursor treats a false result as a child that
	    // must appear.
	    return (GetMinOccurs() <= 0);
    }
	
	public bool IsSkipped()
	{
		return optional;
	}
	
	public void SetSkipped(bool b)
	{
		optional = b;
	}
	
	public int GetPosition()
	{
		return position;
	}
	
	public void SetPosition(int i)
	{
		position = i;
	}
	
	public string GetQualifier()
	{
		return details;
	}
	
	public void SetQualifier(string s)
	{
		details = s;
	}
	
	public SchemaNode GetParent()
	{
		return parent;
	}
	
	protected internal void SetParent(SchemaNode c)
	{
		parent = c;
	}
	
	public int ChildCount()
	{
		return sub.Count;
	}
	
	public void AddChild(SchemaNode c)
	{
		c.SetParent(this);
		sub.Add(c);
	}
	
	public SchemaNode GetChild(int i)
	{
		// The List indexer throws ArgumentOutOfRangeException for a bad index, so the null checks
		// in IsLoopChild and its neighbours cover only null entries.
		return sub[i];
	}
	
	public LoopDefinition GetChildAsSegment(int i)
	{
		return (LoopDefinition)GetChild(i);
	}
	
	public LoopNode GetChildAsLoop(int i)
	{
		return (LoopNode)GetChild(i);
	}
	
	public LoopNode2 GetChildAsGroup(int i)
	{
		return (LoopNode2)GetChild(i);
	}
	
	public bool IsLoopChild(int i)
	{
        SchemaNode node = GetChild(i);
        if (node != null)
            return (node.GetKind() == 2);
        return false;
    }

    public bool IsGroupChild(int i)
	{
        SchemaNode node = GetChild(i);
        if (node != null)
            return (node.GetKind() == 3);
        return false;
    }

    public bool ChildHasTag(int i, string s)
	{
        string t = "";
        SchemaNode node = GetChild(i);
        if (node != null)
            t = node.GetTag();

        // A null child compares an empty tag with s.
        return t.Equals(s);
	}
	
	public void ReportMissing(ILogEntryWriter a, int i, string b, int j, int k)
	{
		if (a == null)
			return;
		
		string s = "The " + ((this.GetKind() == 2) ? "loop" : "segment") + " " + GetLabel() + " with tag " + GetTag() + " is required, but was not found.";
		if (!Hl7Utilities.IsNullOrEmpty(b))
            s = s + "(Error processing segment: " + b + ")";
		
		// Segments (kind 1) report code 30 and every other kind code 31; the message says loop
		// only for kind 2.
		if (this.GetKind() == 1)
			a.Report(30, s, i, b, "000", "3", "", 0, j, k);
		else
			a.Report(31, s, i, b, "000", "I7", "", 0, j, k);
	}
	
	public void ReportOccurrenceErrors(ILogEntryWriter a, int i, int j, string b, int k, int l)
	{
		if (a == null)
			return;
		
		string s = ((this.GetKind() == 2) ? "Loop" : "Segment") + " " + GetLabel();
		// i is the repeat count so far. The overflow entry appears only at exactly maxOccurs + 1,
		// so with maxOccurs 2 the third occurrence reports code 32 and the fourth does not;
		// maxOccurs 0 disables it. Fewer than minOccurs reports code 33.
		if (GetMaxOccurs() > 0 && i == GetMaxOccurs() + 1)
		{
			s = s + " has more occurences that allowed by schema (" + GetMaxOccurs().ToString() + ")";
			a.Report(32, s, j, b, "000", ((this.GetKind() == 2) ? "4" : "5"), "", 0, k, l);
		}
		else if (i < GetMinOccurs())
		{
			s = s + " has fewer occurences that allowed by schema (" + GetMinOccurs().ToString() + ")";
			a.Report(33, s, j, b, "000", ((this.GetKind() == 2) ? "I7" : "I8"), "", 0, k, l);
		}
	}

	
	public override string ToString()
	{
		return GetTag() + "[" + GetMinOccurs().ToString() + "," + GetMaxOccurs().ToString() + "]";
	}
	
	
	public virtual XmlNode BuildXml()
	{
		return null;
	}

	protected internal void AddXmlChildren(XmlNode p)
	{
		int i = 0, j = ChildCount();
		for (; i < j; ++i)
		{
			p.AppendChild(GetChild(i).BuildXml());
		}
	}
	

	//---PRIVATE CLASS DATA---------------

	private SchemaNode parent;
	private int type; // 1 - segment, 2 - loop, 3 - choice
	private System.Collections.Generic.List<SchemaNode> sub = new System.Collections.Generic.List<SchemaNode>();
	private string name = "";
	private string details = "";
	private int minOccurs;
	private int maxOccurs;
	private bool optional;
	private int position; // starts at -1
} //End class SchemaNode
}
