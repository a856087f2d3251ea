using System.IO;
using System.Linq;
using System.Xml;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SessionWrapper2Tests
	{
		[Fact]
		public void EditsLoadedDocumentAndSavesIt()
		{
			string path = Path.GetTempFileName();
			try
			{
				string item;
				using (SessionWrapper2 xml = new SessionWrapper2())
				{
					// SetName is the input text and Flush parses it into the DOM; SetHost selects by
					// XPath, ResolveName reads an attribute and GetCharset is the element's XML.
					xml.SetName("<order id=\"7\"><item qty=\"2\">fish</item><item qty=\"3\">chips</item><note>hi</note></order>");
					xml.Flush();
					xml.SetHost("/order/item[2]");
					Assert.Equal("3", xml.ResolveName("qty"));
					item = xml.GetCharset();
					// Start removes the selected element from the DOM and Open saves the DOM.
					xml.Start();
					xml.Open(path);

					// AddPair starts an element, Transform writes an attribute (name, namespace,
					// value), Prepare inserts raw XML, Replace writes a whole element, Connect ends
					// the element and Commit the document; GetTitle is what was written.
					xml.AddPair("basket", "");
					xml.Transform("size", "", "2");
					xml.Prepare(item);
					xml.Replace("item", "", "bread & butter");
					xml.Connect();
					xml.Commit();
					XmlDocument written = new XmlDocument();
					written.LoadXml(xml.GetTitle());
					Assert.Equal("2", written.DocumentElement.GetAttribute("size"));
					Assert.Equal(new[] { "chips", "bread & butter" }, written.DocumentElement.ChildNodes.Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
					Assert.Equal("3", ((XmlElement)written.DocumentElement.FirstChild).GetAttribute("qty"));
				}
				using (SessionWrapper2 saved = new SessionWrapper2())
				{
					// Unregister loads a saved DOM.
					saved.Unregister(path);
					saved.SetHost("/order");
					Assert.Equal("7", saved.ResolveName("id"));
					Assert.Equal(2, saved.GetRecipientCount());
					Assert.Equal("note", saved.GetRecipientName(1));
					Assert.True(saved.IsMatch("/order/item[1]"));
					Assert.False(saved.IsMatch("/order/item[2]"));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void NamespaceNameAndValueReadBackWhatWasSet()
		{
			using (SessionWrapper2 xml = new SessionWrapper2())
			{
				// The header list holds the document's namespace declarations: name is the prefix,
				// value the namespace URI.
				xml.SetName("<order xmlns:p=\"urn:one\"><p:item/></order>");
				xml.Flush();
				Assert.Equal("p", xml.GetHeaderName(0));
				Assert.Equal("urn:one", xml.GetHeaderValue(0));
				xml.SetHeaderValue(0, "urn:two");
				xml.SetHeaderName(0, "q");
				Assert.Equal("q", xml.GetHeaderName(0));
				Assert.Equal("urn:two", xml.GetHeaderValue(0));
				xml.AddHeaderValue("r", "urn:three");
				Assert.Equal("r", xml.GetHeaderName(1));
				Assert.Equal("urn:three", xml.GetHeaderValue(1));
			}
		}
	}
}
