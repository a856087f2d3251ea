/*
 * Describes one segment by tag with a code, an ordered list of composite elements and a separate
 * list read by GetChildren. SchemaConverter.AddNode finds it by tag, turns its composites into
 * fields, uses GetCode as the qualifier and uses GetChildren as fallback validators.
 */
namespace Ixvazo
{
	//===================================================================
	//
	// class SegmentDefinition
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class SegmentDefinition : AtomBase
{

	//---CONSTRUCTORS---------------------

	public SegmentDefinition() : base()
	{
	}

    public SegmentDefinition(string tag)
    {
        this.tag = tag;
    }
	
	public void Reset()
	{
		Initialize("");
	}
	
	/// <summary>
	/// Resets tag, code and composites; the list from SetChildren is kept.
	/// </summary>
	public void Initialize(string s)
	{
		tag = s;
		trigger = "";
		composites.Clear();
	}
	
	public string GetName()
	{
		return tag;
	}
	
	public string GetCode()
	{
		return trigger;
	}
	
	public void SetCode(string s)
	{
		trigger = s;
	}
	
	public int CompositeCount()
	{
		return composites.GetCount();
	}
	
	public SchemaElement GetComposite(int i)
	{
		return (SchemaElement)composites.Get(i);
	}
	
	public void AddComposite(SchemaElement o)
	{
		composites.Add(o);
	}

    public void SetChildren(ObjectList v) { syntax = v; }
    public ObjectList GetChildren() { return syntax; }

    //---PRIVATE CLASS DATA---------------

    private string tag = "";
	private string trigger = "";
	private ObjectList composites = new ObjectList();
	private ObjectList syntax = new ObjectList();
} //End class SegmentDefinition
}
