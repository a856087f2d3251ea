/*
 * Builds a TransactionSet2 directly from an XML description given as text or as a byte stream. The
 * root's attributes give the set's label, document type, spec name and version; child elements
 * named loop become LoopNode objects and seg become LoopDefinition objects, recursively. Inside a
 * segment, relVal elements become validators and sde or cde elements become simple or composite
 * fields; inside a composite, relVal becomes a rule and every other child is read as a simple
 * element.
 */
using System;

namespace Ixvazo
{
	internal sealed class XmlTreeConverter : AtomBase
	{

		public TransactionSet2 ConvertText(string xml)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			parser.ParseWithReader(xml);
			return this.BuildTransactionSet(parser.rootNode);
		}

		public TransactionSet2 ConvertDocument(ByteStream2 stream)
		{
			XmlStreamParser parser = new XmlStreamParser(null, new object());
			parser.ParseStream(stream);
			return this.BuildTransactionSet(parser.rootNode);
		}

		private TransactionSet2 BuildTransactionSet(XmlNode node)
		{
			TransactionSet2 set = new TransactionSet2();
			set.SetLabel(this.ReadAttribute(node, "name"));
			set.SetDocType(this.ReadAttribute(node, "docType"));
			set.SetSpecName(this.ReadAttribute(node, "specName"));
			set.SetVersion(this.ReadAttribute(node, "version"));

			// Children are added in document order.
			for (XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				set.AddChild(BuildNode(child));
			}

			return set;
		}

		private SchemaNode BuildNode(XmlNode node)
		{
			string name = node.GetLocalName();
			if ("seg".Equals(name))
			{
				return BuildSegment(node);
			}
			if ("loop".Equals(name))
			{
				return this.BuildLoop(node);
			}

			// Names match case-sensitively; any name other than seg or loop yields null.
			return null;
		}

		private SchemaNode BuildSegment(XmlNode node)
		{
			LoopDefinition segment = new LoopDefinition();
			segment.SetLabel(this.ReadAttribute(node, "name"));
			segment.SetTag(this.ReadAttribute(node, "tag"));
			segment.SetMinOccurs(ReadIntAttribute(node, "minOccurs"));
			segment.SetMaxOccurs(ReadIntAttribute(node, "maxOccurs"));

			for (XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				if ("relVal".Equals(child.GetLocalName()))
				{
					segment.AddValidator(this.BuildValidator(child));
				}
				else
				{
					segment.AddSegment(this.BuildField(child));
				}
			}

			return segment;
		}

		private ElementRuleValidator BuildValidator(XmlNode node)
		{
			ElementRuleValidator validator = new ElementRuleValidator();
			validator.SetValType(ReadIntAttribute(node, "valType"));
			string qualifier = ReadAttribute(node, "qualifier");

			// A non-empty qualifier becomes the first subject, then each comma-separated entry of
			// subjects follows, so qualifier Q with subjects "a,b" gives Q, a, b.
			if (qualifier != null && qualifier.Length > 0)
			{
				validator.AddSubject(qualifier);
			}

			StringTokenizer tokens = new StringTokenizer(ReadAttribute(node, "subjects"), ",");
			while (tokens.HasMoreTokens())
			{
				validator.AddSubject(tokens.NextToken());
			}

			return validator;
		}

		private FieldDefinitionBase BuildField(XmlNode node)
		{
			string name = node.GetLocalName();

			if ("sde".Equals(name))
			{
				return BuildSimpleElement(node);
			}

			if ("cde".Equals(name))
			{
				return BuildComposite(node);
			}

			// Only sde and cde are recognised, matched case-sensitively; anything else yields
			// null.
			return null;
		}

		private SimpleElement BuildSimpleElement(XmlNode node)
		{
			SimpleElement element = new SimpleElement();
			element.SetValue(ReadAttribute(node, "name"));
			element.SetTypeCode(ReadIntAttribute(node, "type"));
			element.SetMinOccurs(ReadIntAttribute(node, "minOccurs"));
			element.SetMaxOccurs(ReadIntAttribute(node, "maxOccurs"));
			element.SetMinLength(ReadIntAttribute(node, "minLen"));
			element.SetMaxLength(ReadIntAttribute(node, "maxLen"));
			element.AddValues(ReadAttribute(node, "enum"));

			return element;
		}

		private SchemaGroup BuildComposite(XmlNode node)
		{
			SchemaGroup group = new SchemaGroup();
			group.SetValue(ReadAttribute(node, "name"));
			group.SetMinOccurs(ReadIntAttribute(node, "minOccurs"));
			group.SetMaxOccurs(ReadIntAttribute(node, "maxOccurs"));

			for (XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				if ("relVal".Equals(child.GetLocalName()))
				{
					group.AddRule(this.BuildValidator(child));
				}
				else
				{
					// Any child other than relVal is read as a simple element, whatever its name.
					group.AddChild(this.BuildSimpleElement(child));
				}
			}

			return group;
		}

		private SchemaNode BuildLoop(XmlNode node)
		{
			LoopNode loop = new LoopNode();
			loop.SetLabel(this.ReadAttribute(node, "name"));
			loop.SetMinOccurs(ReadIntAttribute(node, "minOccurs"));
			loop.SetMaxOccurs(ReadIntAttribute(node, "maxOccurs"));

			for (XmlNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				loop.AddChild(BuildNode(child));
			}

			return loop;
		}

		/// <summary>
		/// Returns the value of the first attribute whose local name equals name exactly, case
		/// included, or null when none does.
		/// </summary>
		private string ReadAttribute(XmlNode node, string name)
		{
			ObjectList nodeAttributes = node.attributes;

			for (int i = 0; i < nodeAttributes.GetCount(); i++)
			{
				XmlAttribute attribute = (XmlAttribute)nodeAttributes.Get(i);

				if (attribute.GetLocalName().Equals(name))
				{
					return attribute.GetValue();
				}
			}

			return null;
		}

		private int ReadIntAttribute(XmlNode node, string name)
		{
			return Hl7Utilities.ParseInt(ReadAttribute(node, name));
		}
	}

}
