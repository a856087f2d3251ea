/*
 * A schema node of kind 2, set by Reset(2) in the constructor. Its tag comes from its first child,
 * descending through nested loops until a non-loop first child supplies it. BuildXml writes a loop
 * element with name and occurrence attributes, then each child's XML.
 */
namespace Ixvazo
{
	//===================================================================
	//
	// class LoopNode
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class LoopNode : SchemaNode
{

	//---CONSTRUCTORS---------------------

	/// <summary>
	/// @exclude
	/// </summary>
	public LoopNode() : base()
	{
        Reset(2);  
	}
	

	//---CLASS INSTANCE METHODS-----------

	public override string GetTag()
	{
		if (IsLoopChild(0))
		{
			return GetChildAsLoop(0).GetTag();
		}
		else if (ChildCount() > 0)
		{
			return GetChild(0).GetTag();
		}
		
		return "";
	}

	public override string ToString()
	{
		// Example: tag ABC with min 1 and max 3 gives "{ ABC[1,3] }".
		return "{ " + GetTag() + "[" + GetMinOccurs().ToString() + "," + GetMaxOccurs().ToString() + "] }";
	}

	public override XmlNode BuildXml()
	{
		ObjectList p = new ObjectList();
		p.Add(NodeFactory.CreateAttribute("name", GetLabel()));
		p.Add(NodeFactory.CreateIntAttribute("minOccurs", GetMinOccurs()));
		p.Add(NodeFactory.CreateIntAttribute("maxOccurs", GetMaxOccurs()));
		XmlNode x = NodeFactory.CreateNode("loop", p, "");
		
		AddXmlChildren(x);
		return x;
	}
} //End class LoopNode
}
