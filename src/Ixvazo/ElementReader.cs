/*
 * Reads a segment definition file through tag callbacks and records what it finds in a shared
 * SchemaDocument. A segment element becomes a typed entry keyed by its name; data and composite
 * elements inside it become its children or, when they carry a name, separate named entries that
 * other elements can reference. Two stacks track nesting: one holds the state pushed for each open
 * element, the other the node enclosing each open data or composite. ApplyConfig resets both, so
 * one reader serves several files.
 */
using System;

namespace Ixvazo
{

	internal sealed class ElementReader : XmlStreamParser
	{

		private const int StateNone = 0;
		private const int StateData = 1;
		private const int StateComposite = 2;
		private const int StateSegment = 3;

		private SchemaDocument document;
		private SchemaNode2 current;
		private SchemaNode2 parent;
		private ObjectList stateStack = new ObjectList();
		private ObjectList nodeStack = new ObjectList();

		public ElementReader(SchemaDocument schemaDocument) : base(null, new object())
		{
			document = schemaDocument;
			current = null;
			parent = null;
		}

		/// <summary>
		/// State 0 is pushed first so a segment is recognised only when no other recognised element
		/// is open.
		/// </summary>
		public void ApplyConfig(string path)
		{
			stateStack.Clear();
			nodeStack.Clear();
			PushDepth(0);
			current = null;
			parent = null;
			CloseTagNode();
			SetBuildDom(false);
			ReadFromFile(path);
		}

		/// <summary>
		/// Returns the state on top of the stack, or 0 when the stack is empty.
		/// </summary>
		public int IsPlatformSecurityEnabled()
		{
			if (stateStack.GetCount() == 0)
			{
				return 0;
			}
			return (int)stateStack.Get(stateStack.GetCount() - 1);
		}

		public void PushDepth(int state)
		{
			stateStack.Add(state);
		}

		public void PopDepth()
		{
			if (stateStack.GetCount() > 0)
			{
				stateStack.SetCount(stateStack.GetCount() - 1);
			}
		}

		private SchemaNode2 PopParent()
		{
			if (nodeStack.GetCount() == 0)
			{
				return null;
			}
			SchemaNode2 node = (SchemaNode2)nodeStack.Get(nodeStack.GetCount() - 1);
			nodeStack.SetCount(nodeStack.GetCount() - 1);
			return node;
		}

		/// <summary>
		/// Copies attributes onto the current node, a later duplicate overwriting an earlier one.
		/// The mapping is: minLength to the value kind, maxLength to MinLength, mergedEntries to
		/// MaxLength, which SchemaBuilder reads back the same way. For maxOccurs, "unbounded" in
		/// any case gives -1.
		/// </summary>
		private void ReadNodeAttributes()
		{
			for (int index = 0; index < attributeList.GetCount(); index++)
			{
				XmlAttribute attribute = (XmlAttribute)attributeList.Get(index);

				if (attribute.MatchesName("name"))
				{
					current.SetNodeName(attribute.GetValue());
				}
				else if (attribute.MatchesName("info"))
				{
					current.SetNodeLabel(attribute.GetValue());
				}
				else if (attribute.MatchesName("type"))
				{
					current.SetNodeInfo(attribute.GetValue());
				}
				else if (attribute.MatchesName("minLength"))
				{
					current.SetNodeValueKind(Hl7Utilities.ParseInt(attribute.GetValue()));
				}
				else if (attribute.MatchesName("maxLength"))
				{
					current.SetMinLength(Hl7Utilities.ParseInt(attribute.GetValue()));
				}
				else if (attribute.MatchesName("ref"))
				{
					current.SetNodeRef(attribute.GetValue());
				}
				else if (attribute.MatchesName("nodeName"))
				{
					current.SetNodeTag(attribute.GetValue());
				}
				else if (attribute.MatchesName("mergedEntries"))
				{
					current.SetMaxLength(Hl7Utilities.ParseInt(attribute.GetValue()));
				}
				else if (attribute.MatchesName("minOccurs"))
				{
					current.SetMinOccurs(Hl7Utilities.ParseInt(attribute.GetValue()));
				}
				else if (attribute.MatchesName("maxOccurs"))
				{
					string value = attribute.GetValue();
					if (StringHelper.EqualsIgnoreCase(value, "unbounded"))
					{
						current.SetMaxOccurs(-1);
					}
					else
					{
						current.SetMaxOccurs(Hl7Utilities.ParseInt(value));
					}
				}
			}
		}


		public override void OnStartTag(string nsUri, string localName, string qualifiedName, bool isEmpty)
		{
			int state = this.IsPlatformSecurityEnabled();
			string name = Hl7Utilities.ToLowerCase(localName);
			if (name.Equals("data"))
			{
				// Enclosing nodes are kept on a stack, so after a nested close current goes back to
				// the real enclosing node.
				nodeStack.Add(current);
				parent = current;
				current = new SchemaNode2();
				PushDepth(1);
				ReadNodeAttributes();
			}
			else if (name.Equals("composite"))
			{
				nodeStack.Add(current);
				parent = current;
				current = new SchemaNode2();
				PushDepth(2);
				ReadNodeAttributes();
			}
			else if (name.Equals("segment") && state == 0)
			{
				// Reached only when the top state is 0; a segment opens with no parent and is not
				// put on the node stack.
				parent = null;
				current = new SchemaNode2();
				PushDepth(3);
				ReadNodeAttributes();
			}
		}

		public override void OnEndTag(string nsUri, string localName, string qualifiedName, bool isEmpty)
		{
			string name = Hl7Utilities.ToLowerCase(localName);
			if (name.Equals("data"))
			{
				// The popped node is the one enclosing the closing element: the segment for a
				// direct field, or an outer composite.
				parent = PopParent();
				if (current != null)
				{
					// A named element is filed as a reusable definition instead of becoming a
					// child of its enclosing node.
					if (!Hl7Utilities.IsNullOrEmpty(current.GetNodeName()))
					{
						document.AddNamedNode(current);
					}
					else
					{
						parent.AddChild(current);
					}

					current = parent;
					PopDepth();
				}
			}
			else if (name.Equals("composite"))
			{
				parent = PopParent();
				if (current != null)
				{
					if (!Hl7Utilities.IsNullOrEmpty(current.GetNodeName()))
					{
						document.AddNamedNode(current);
					}
					else
					{
						parent.AddChild(current);
					}

					current = parent;
					PopDepth();
				}
			}
			else if (name.Equals("segment"))
			{
				// Files the segment under its name attribute, together with the unnamed data and
				// composite elements gathered as its children.
				document.AddTypedNode(current);
				PopDepth();
				current = parent = null;
			}
		}
	}

}
