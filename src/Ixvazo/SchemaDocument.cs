/*
 * Shared store that SchemaReader, ElementReader and FieldCodeReader fill and SchemaBuilder reads.
 * It keeps the message's header facts, three name-keyed tables (named data and composite
 * definitions, segment definitions, code lists) and the ordered list of top-level segments and
 * groups.
 */
namespace Ixvazo
{
	internal sealed class SchemaDocument : AtomBase
	{

		/// <summary>
		/// Set by SchemaReader to 0 for the X12 agency and 1 for any other; stays 0 if never set.
		/// </summary>
		private int depth;

		private string documentName;

		private string documentType;

		private System.Collections.Hashtable namedNodes = new System.Collections.Hashtable();

		private System.Collections.Hashtable typedNodes = new System.Collections.Hashtable();

		private System.Collections.Hashtable nodeLists = new System.Collections.Hashtable();

		private ObjectList rootNodes = new ObjectList();


		public int GetDepth()
		{
			return depth;
		}

		public void SetDepth(int value)
		{
			depth = value;
		}

		public string GetDocumentName()
		{
			return documentName;
		}

		public void SetDocumentName(string value)
		{
			documentName = value;
		}

		public string GetDocumentType()
		{
			return documentType;
		}

		public void SetDocumentType(string value)
		{
			documentType = value;
		}

		public void AddNamedNode(SchemaNode2 node)
		{
			DictionaryHelper.SetValue(namedNodes, node.GetNodeName(), node);
		}

		public SchemaNode2 FindNamedNode(string name)
		{
			return (SchemaNode2)DictionaryHelper.Get(namedNodes, name);
		}

		/// <summary>
		/// Keyed by the segment's name attribute; SchemaBuilder finds segments here through their
		/// ref.
		/// </summary>
		public void AddTypedNode(SchemaNode2 node)
		{
			DictionaryHelper.SetValue(typedNodes, node.GetNodeName(), node);
		}

		public SchemaNode2 FindTypedNode(string name)
		{
			return (SchemaNode2)DictionaryHelper.Get(typedNodes, name);
		}

		public void AddNodeList(string name, ObjectList list)
		{
			DictionaryHelper.SetValue(nodeLists, name, list);
		}

		public ObjectList FindNodeList(string name)
		{
			return (ObjectList)DictionaryHelper.Get(nodeLists, name);
		}

		public ObjectList GetRootNodes()
		{
			return rootNodes;
		}

		public void AddRootNode(SchemaNode2 node)
		{
			rootNodes.Add(node);
		}

		/// <summary>
		/// Returns null for an index past the end.
		/// </summary>
		public SchemaNode2 GetRootNodeAt(int index)
		{
			if (index >= rootNodes.GetCount())
			{
				return null;
			}
			return (SchemaNode2)rootNodes.Get(index);
		}

		public int CountRootNodes()
		{
			return rootNodes.GetCount();
		}
	}

}
