/*
 * Turns a schema file into a TransactionSet2 tree. SchemaReader first fills a SchemaDocument from
 * the file and its includes; the builder then walks the message's root nodes, making a LoopNode
 * for each node with children and a LoopDefinition for each leaf. A segment's fields come from the
 * segment definition its ref names, and each field may in turn point by ref at a named data or
 * composite definition.
 */
using System;

namespace Ixvazo
{
	using Hashtable = System.Collections.Hashtable;

	internal sealed class SchemaBuilder : AtomBase
	{

		public TransactionSet2 BuildDocument(string path)
		{
			SchemaDocument document = new SchemaDocument();
			SchemaReader reader = new SchemaReader(document);
			reader.GetLength(path);
			TransactionSet2 set = new TransactionSet2();
			// Depth 0 (the X12 agency, or no Meta element read) gives "X12", 1 gives "EFACT", and
			// any other value leaves the spec name unset.
			int standard = document.GetDepth();

			if (standard != 0)
			{
				if (standard == 1)
				{
					set.SetSpecName("EFACT");
				}
			}
			else
			{
				set.SetSpecName("X12");
			}

			set.SetDocType(document.GetDocumentType());
			set.SetVersion(document.GetDocumentName());
			AddNodes(set, document, document.GetRootNodes());
			return set;
		}

		private void AddNodes(SchemaNode parentNode, SchemaDocument document, ObjectList nodes)
		{

			for (int i = 0; i < nodes.GetCount(); i++)
			{
				SchemaNode2 node = (SchemaNode2)nodes.Get(i);

				if (node.HasChildren())
				{
					LoopNode loop = new LoopNode();
					// The loop's label comes from the tag of its first leaf, found by
					// ResolveTagName, with "Loop" appended.
					loop.SetLabel(Hl7Utilities.NextSequenceName(usedNames, node.ResolveTagName() + "Loop", true));
					loop.SetMinOccurs(node.GetMinOccurs());
					loop.SetMaxOccurs(node.GetMaxOccurs());
					AddNodes(loop, document, node.GetChildren());
					parentNode.AddChild(loop);
				}
				else
				{
					LoopDefinition segment = new LoopDefinition();
					segment.SetMinOccurs(node.GetMinOccurs());
					segment.SetMaxOccurs(node.GetMaxOccurs());
					segment.SetTag(node.ResolveTagName());
					segment.SetLabel(Hl7Utilities.NextSequenceName(usedNames, node.ResolveNodeName(), false));
					// Segment definitions were filed by name from .segment includes; a ref
					// matching none leaves the segment without fields or qualifier.
					SchemaNode2 definition = document.FindTypedNode(node.GetNodeRef());

					if (definition != null)
					{
						segment.SetQualifier(definition.GetNodeLabel());
						this.AddFields(segment, document, definition.GetChildren());
					}
					parentNode.AddChild(segment);
				}
			}
		}


		/// <summary>
		/// Shared by every loop and segment label this builder draws, and not cleared by
		/// BuildDocument.
		/// </summary>
		private Hashtable usedNames = new Hashtable();


		private void AddFields(LoopDefinition segment, SchemaDocument document, ObjectList elements)
		{
			// Counts fields across the whole segment, so repeated copies keep numbering: a plain
			// element followed by one repeated three times gives positions 1, then 2, 3 and 4.
			int position = 0;

			for (int n = 0; n < elements.GetCount(); n++)
			{
				SchemaNode2 element = (SchemaNode2)elements.Get(n);
				SchemaNode2 definition = element;

				if (!Hl7Utilities.IsNullOrEmpty(element.GetNodeRef()))
				{
					// An unknown name leaves the element itself, so the fields after it keep their
					// positions.
					definition = document.FindNamedNode(element.GetNodeRef()) ?? element;
				}

				FieldDefinitionBase field = null;


				// MaxLength holds the mergedEntries attribute, default 1, and sets how many copies
				// of this field are made; at 0 the element adds nothing and uses no position.
				for (int t = 0; t < element.GetMaxLength(); t++)
				{

					if (definition.HasChildren())
					{
						field = BuildComposite(element, definition, document, segment.GetTag(), ++position);
					}
					else
					{
						field = BuildElement(element, definition, document, segment.GetTag(), ++position);
					}

					field.SetNote(definition.GetNodeLabel());
					segment.AddSegment(field);
				}
			}
		}

		private SchemaGroup BuildComposite(SchemaNode2 element, SchemaNode2 definition, SchemaDocument document, string prefix, int position)
		{
			SchemaGroup group = new SchemaGroup();
			// A single copy keeps its schema name; repeated copies are named from the prefix and
			// the running position instead.
			if (element.GetMaxLength() <= 1)
			{
				group.SetValue(element.ResolveNodeName());
			}
			else
			{
				group.SetValue(Hl7Utilities.AppendTwoDigitCode(prefix, position));
			}

			group.SetMinOccurs(element.GetMinOccurs());
			group.SetMaxOccurs(element.GetMaxOccurs());
			// Component positions restart at 1 in each composite, and the composite's own name
			// serves as their prefix.
			int componentPosition = 0;

			ObjectList components = definition.GetChildren();

			for (int t = 0; t < components.GetCount(); t++)
			{
				SchemaNode2 component = (SchemaNode2)components.Get(t);
				SchemaNode2 componentDefinition = component;

				if (!Hl7Utilities.IsNullOrEmpty(component.GetNodeRef()))
				{
					componentDefinition = document.FindNamedNode(component.GetNodeRef()) ?? component;
				}

				// The component itself serves as its definition when there is no ref or an unknown
				// one, as in AddFields.
				for (int aa = 0; aa < component.GetMaxLength(); aa++)
				{
					SimpleElement simple = BuildElement(component, componentDefinition, document, group.GetValue(), ++componentPosition);
					group.AddChild(simple);
				}
			}

			return group;
		}

		private SimpleElement BuildElement(SchemaNode2 element, SchemaNode2 definition, SchemaDocument document, string prefix, int position)
		{
			SimpleElement simple = new SimpleElement();
			if (element.GetMaxLength() <= 1)
			{
				simple.SetValue(element.ResolveNodeName());
			}
			else
			{
				simple.SetValue(Hl7Utilities.AppendTwoDigitCode(prefix, position));
			}
			simple.SetMinOccurs(element.GetMinOccurs());
			simple.SetMaxOccurs(element.GetMaxOccurs());
			// ElementReader stored the minLength attribute as the value kind and maxLength as
			// MinLength, so these read back as minimum and maximum length.
			simple.SetMinLength(definition.GetNodeValueKind());
			simple.SetMaxLength(definition.GetMinLength());
			simple.SetTypeCode(MapDataType(definition.GetNodeInfo()));
			// Code lists are keyed by field name, as FieldCodeReader stored them; without a match
			// the element gets no value list.
			ObjectList values = document.FindNodeList(definition.GetNodeName());

			if (values != null)
			{
				simple.SetValues(values);
			}
			return simple;
		}

		/// <summary>
		/// Matches without regard to case; any type other than string, decimal, time or date falls
		/// back to code 3, the same as string.
		/// </summary>
		private int MapDataType(string type)
		{
			type = Hl7Utilities.ToLowerCase(type);
			if (type.Equals("string"))
			{
				return 3;
			}
			if (type.Equals("decimal"))
			{
				return 4;
			}
			if (type.Equals("time"))
			{
				return 6;
			}
			if (type.Equals("date"))
			{
				return 5;
			}

			return 3;
		}
	}

}
