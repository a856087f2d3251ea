/*
 * One node of the schema tree: a message segment or group, a segment definition, or a data or
 * composite definition, each reader filling only the fields that apply. Children live in a list
 * created on the first AddChild.
 */
using System;

namespace Ixvazo
{

	using ICloneable = System.ICloneable;

	internal sealed class SchemaNode2 : AtomBase
	{
		/// <summary>
		/// Stored as maxOccurs when the schema says "unbounded".
		/// </summary>
		public const int unbounded = -1;

		private string nodeName;
		private string nodeRef;
		private string nodeTag;
		private int valueKind;
		private string nodeInfo;
		private ObjectList children;
		private string nodeLabel;
		private int minOccurs = 1;
		private int maxOccurs = 1;
		private int minLength = 1;
		/// <summary>
		/// SchemaBuilder makes this many copies of a field; ElementReader fills it from
		/// mergedEntries.
		/// </summary>
		private int maxLength = 1;

		public SchemaNode2()
		{

		}

		/// <summary>
		/// Empties the child list in place rather than dropping it.
		/// </summary>
		public void ResetNode()
		{
			minOccurs = 1;
			maxOccurs = 1;
			valueKind = 0;
			minLength = 1;
			maxLength = 1;
			if (children != null)
			{
				children.Clear();
			}
			nodeName = null;
			nodeRef = null;
			nodeTag = null;
			nodeInfo = null;
			nodeLabel = null;
		}

		public string GetNodeName()
		{
			return nodeName;
		}

		public void SetNodeName(string value)
		{
			nodeName = value;
		}

		public string GetNodeRef()
		{
			return nodeRef;
		}

		public void SetNodeRef(string value)
		{
			nodeRef = value;
		}

		public string GetNodeTag()
		{
			return nodeTag;
		}

		public void SetNodeTag(string value)
		{
			nodeTag = value;
		}

		public int GetMinOccurs()
		{
			return minOccurs;
		}

		public void SetMinOccurs(int value)
		{
			minOccurs = value;
		}

		public int GetMaxOccurs()
		{
			return maxOccurs;
		}

		public void SetMaxOccurs(int value)
		{
			maxOccurs = value;
		}

		public int GetNodeValueKind()
		{
			return valueKind;
		}

		public void SetNodeValueKind(int value)
		{
			valueKind = value;
		}

		public int GetMinLength()
		{
			return minLength;
		}

		public void SetMinLength(int value)
		{
			minLength = value;
		}

		public string GetNodeInfo()
		{
			return nodeInfo;
		}

		public void SetNodeInfo(string value)
		{
			nodeInfo = value;
		}

		public int GetMaxLength()
		{
			return maxLength;
		}

		public void SetMaxLength(int value)
		{
			maxLength = value;
		}

		public ObjectList GetChildren()
		{
			return children;
		}

		public SchemaNode2 GetChildAt(int index)
		{
			if (index >= children.GetCount())
			{
				return null;
			}
			return (SchemaNode2)children.Get(index);
		}

		/// <summary>
		/// Unlike GetChildren, yields 0 rather than null when no child was ever added.
		/// </summary>
		public int CountChildren()
		{
			return children == null ? 0 : children.GetCount();
		}

		public string GetNodeLabel()
		{
			return nodeLabel;
		}

		public void SetNodeLabel(string value)
		{
			nodeLabel = value;
		}

		public void AddChild(SchemaNode2 child)
		{
			if (children == null)
			{
				children = new ObjectList();
			}
			children.Add(child);
		}

		public bool HasChildren()
		{
			return children != null && children.GetCount() > 0;
		}

		/// <summary>
		/// Follows first children down to a leaf and returns its name, or its ref when it has no
		/// name; a group whose first segment has only ref NM1 resolves to NM1.
		/// </summary>
		public string ResolveTagName()
		{
			if (this.HasChildren())
			{
				return ((SchemaNode2)children.Get(0)).ResolveTagName();
			}
			if (this.GetNodeName() != null)
			{
				return this.GetNodeName();
			}
			return GetNodeRef();
		}

		/// <summary>
		/// Prefers the tag from the nodeName attribute, then ref, then name; unlike ResolveTagName
		/// it never looks at children.
		/// </summary>
		public string ResolveNodeName()
		{
			if (this.GetNodeTag() != null)
			{
				return this.GetNodeTag();
			}
			if (GetNodeRef() != null)
			{
				return GetNodeRef();
			}
			return this.GetNodeName();
		}
	}

}
