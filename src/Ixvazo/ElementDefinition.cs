/*
 * Holds one entry of a definition tree: a tag, minimum and maximum occurrence counts that start at
 * 1, an alternate flag, child definitions and a separate list read through GetElementList.
 * SchemaConverter.AddNode turns an entry with children into a LoopNode, or into a LoopNode2 when
 * IsAlternate is true. It turns an entry without children into a segment looked up by its tag.
 */
namespace Ixvazo
{
	//===================================================================
	//
	// class ElementDefinition
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class ElementDefinition : AtomBase
{

	//---CONSTRUCTORS---------------------

	public ElementDefinition() : base()
	{
        min = 1;
        max = 1;
		lArray = false;
	}
	
	/// <summary>
	/// Restores the constructor values and clears the tag and children; the list set by
	/// SetElementList is kept.
	/// </summary>
	public void Reset()
	{
        min = 1;
        max = 1;
		lArray = false;
		tag = "";
        sub.Clear();
	}
	
	public string GetTag()
	{
		return tag;
	}
	
	public void SetTag(string s)
	{
		tag = s;
	}
	
	public int GetMinOccurs()
	{
		return min;
	}
	
	public void SetMinOccurs(int i)
	{
		min = i;
	}
	
	public int GetMaxOccurs()
	{
		return max;
	}
	
	public void SetMaxOccurs(int i)
	{
		max = i;
	}
	
	public bool IsAlternate()
	{
		return lArray;
	}
	
	public void SetAlternate(bool b)
	{
		lArray = b;
	}
	
	public ObjectList GetChildren()
	{
		return sub;
	}
	
	public void AddChild(ElementDefinition e)
	{
		sub.Add(e);
	}
	
	public int ChildCount()
	{
		return sub.GetCount();
	}
	
	public ElementDefinition GetChild(int i)
	{
		return (ElementDefinition)sub.Get(i);
	}
	
	public bool HasChildren()
	{
		return sub.GetCount() > 0;
	}

    public void SetElementList(ObjectList v) { syntax = v; }
    public ObjectList GetElementList() { return syntax; }
    public int ElementCount() { return syntax.GetCount(); }

    //---PRIVATE CLASS DATA---------------

    private int min;
	private int max;
	private bool lArray;
	private string tag = "";
	private ObjectList sub = new ObjectList();
	private ObjectList syntax = new ObjectList();
} //End class ElementDefinition
}
