/*
 * Static helpers that build XML attributes and parentless element nodes with empty namespace
 * parts; CreateIntAttribute stores the number as its decimal text, so 42 becomes "42".
 */
namespace Ixvazo
{
	internal sealed class NodeFactory
	{
		public static XmlAttribute CreateAttribute(string name, string value)
		{
			return new XmlAttribute(name, "", "", value);
		}

		public static XmlAttribute CreateIntAttribute(string name, int value)
		{
			return new XmlAttribute(name, "", "", "" + value);
		}

		public static XmlNode CreateNode(string name, ObjectList nodeAttributes, string annotationText)
		{
			return new XmlNode((XmlNode)null, "", name, "", name, nodeAttributes, new ObjectList(), 0, 0){ annotation = annotationText};
		}
	}

}
