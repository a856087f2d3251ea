/*
 * Holds a name and two parallel lists, elements and components, which ToHashtable pairs into a
 * lookup from each element to the component at the same index. SchemaConverter.BuildSimple reads
 * the first qualifier's element list and that table.
 */
namespace Ixvazo
{
	//===================================================================
	//
	// class SegmentData
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class SegmentData : AtomBase
{

	//---CONSTRUCTORS---------------------

	public SegmentData() : base()
	{
	}
	
	/// <summary>
	/// Clears the name, both lists and the cached hashtable.
	/// </summary>
	public void Reset()
	{
		name = "";
		elements.Clear();
		components.Clear();
		cache = null;
	}
	
	public string GetName()
	{
		return name;
	}
	
	public void SetName(string s)
	{
		name = s;
	}
	
	public string GetComponentValue(int i)
	{
		return (string)components.Get(i);
	}
	
	public void SetComponentValue(int i, string s)
	{
		components.Set(s, i);
	}
	
	public void AddComponentValue(string s)
	{
		components.Add(s);
	}
	
	public string GetElementValue(int i)
	{
		return (string)elements.Get(i);
	}
	
	public void SetElementValue(int i, string s)
	{
		elements.Set(s, i);
	}
	
	public void AddElementValue(string s)
	{
		elements.Add(s);
	}
	
	public int ElementCount()
	{
		return elements.GetCount();
	}
	
	public ObjectList GetElements()
	{
		return elements;
	}
	
	public System.Collections.Hashtable ToHashtable()
	{
		// The table is built on the first call and kept; only Reset drops it, so later Set or Add
		// calls do not change a table already built.
		if (cache != null) return cache;
		
		System.Collections.Hashtable t = new System.Collections.Hashtable();
		int s = ElementCount();
		// Runs over the element count, so components needs an entry at each element index.
		for (int i = 0; i < s; ++i)
		{
			DictionaryHelper.SetValue(t, elements.Get(i), components.Get(i));
		}
		
		cache = t;
		return cache;
	}
	

	//---PRIVATE CLASS DATA---------------

	private System.Collections.Hashtable cache;
	private string name = "";
	private ObjectList elements = new ObjectList();
	private ObjectList components = new ObjectList();
} //End class SegmentData
}
