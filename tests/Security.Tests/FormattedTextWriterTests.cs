using System.Text;
using System.Xml;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class FormattedTextWriterTests
	{
		[Fact]
		public void WrittenXmlParsesWithXmlDocument()
		{
			using (FormattedTextWriter xml = new FormattedTextWriter())
			{
				// WriteWithSuffix starts an element, WriteTriple writes an attribute,
				// WriteSectionParts a whole element, WriteName text, WriteEntry CDATA,
				// CloseWriter ends an element and Flush closes everything.
				xml.WriteFlagged("1.0", true, false);
				xml.WriteWithSuffix("o:order", "urn:orders");
				xml.WriteTriple("id", "", "a<\"&'>b");
				xml.WriteSectionParts("o:item", "urn:orders", "fish & chips < 5");
				xml.WriteWithSuffix("note", "");
				xml.WriteName("caf\u00e9 ]]> x");
				xml.WriteEntry("<raw & data>");
				xml.CloseWriter();
				xml.WriteIndent("made by test");
				xml.Flush();

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(Encoding.UTF8.GetString(xml.GetBytes()));
				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("o", "urn:orders");
				XmlElement root = doc.DocumentElement;
				Assert.Equal("urn:orders", root.NamespaceURI);
				Assert.Equal("a<\"&'>b", root.GetAttribute("id"));
				Assert.Equal("fish & chips < 5", root.SelectSingleNode("o:item", ns).InnerText);
				System.Xml.XmlNode note = root.SelectSingleNode("note");
				Assert.Equal("", note.NamespaceURI);
				Assert.Equal("caf\u00e9 ]]> x<raw & data>", note.InnerText);
				Assert.Equal("made by test", root.LastChild.Value.Trim());
			}
		}
	}
}
