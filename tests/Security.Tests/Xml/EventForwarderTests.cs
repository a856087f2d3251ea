using System.Xml;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class EventForwarderTests
	{
		const string Document = "<?xml version=\"1.0\"?><o:order xmlns:o=\"urn:o\" id=\"7\"><o:item qty=\"2\">fish &amp; chips</o:item>" +
			"<note>hi<![CDATA[<x>]]></note><!-- c --></o:order>";

		[Fact]
		public void ParsesXmlIntoEventsAndDom()
		{
			EdiEvents events;
			using (EventForwarder xml = new EventForwarder(EdiEvents.Listen<ILogSender>(out events)))
			{
				// RemoveNamed parses text and Finish ends the document (XmlStreamParser).
				xml.RemoveNamed(Document);
				xml.Finish();
				// OnLoaded is a processing instruction, OnReset and OnDebug start and end a prefix
				// mapping, OnStateChanged starts an element, OnWarning is text, OnProgress ends an
				// element, OnSaved is a CDATA section and OnNotice a comment.
				Assert.Equal(new[] { "OnLoaded|xml version=\"1.0\"", "OnReset|o|urn:o", "OnStateChanged|urn:o|order|o:order|False",
					"OnStateChanged|urn:o|item|o:item|False", "OnWarning|fish " }, events.Calls.GetRange(0, 5));
				Assert.Contains("OnProgress|urn:o|item|o:item|False", events.Calls);
				Assert.Contains("OnSaved|CDATA|<x>", events.Calls);
				Assert.Contains("OnNotice| c ", events.Calls);
				Assert.Equal("OnDebug|urn:o", events.Calls[events.Calls.Count - 1]);

				// SetPreamble selects by XPath: GetSource is the element's text, GetDescription its
				// namespace, GetFooter its parent and Lookup reads an attribute.
				XmlDocument reference = new XmlDocument();
				reference.LoadXml(Document);
				xml.SetPreamble("/order/item");
				Assert.Equal(reference.DocumentElement.FirstChild.InnerText, xml.GetSource());
				Assert.Equal("urn:o", xml.GetDescription());
				Assert.Equal("o:order", xml.GetFooter());
				Assert.Equal("2", xml.Lookup("qty"));
				// The group list holds the children, the item list the namespace declarations.
				xml.SetPreamble("/order");
				Assert.Equal(2, xml.GetGroupCount());
				Assert.Equal("note", xml.GetGroupName(1));
				Assert.Equal(reference.DocumentElement.ChildNodes[1].InnerText, xml.GetGroupData(1));
				Assert.Equal("o", xml.GetItemName(0));
				Assert.Equal("urn:o", xml.GetItemValue(0));
			}
		}

		[Fact]
		public void ReportsMalformedXmlAndUnknownPath()
		{
			using (EventForwarder xml = new EventForwarder())
			{
				CryptoException error = Assert.Throws<CryptoException>(() =>
				{
					xml.RemoveNamed("<a><b></a>");
					xml.Finish();
				});
				Assert.Contains("Unbalanced element tag: a", error.Message);
			}
			using (EventForwarder xml = new EventForwarder())
			{
				xml.RemoveNamed(Document);
				xml.Finish();
				Assert.False(xml.HasKey("/order/none"));
				Assert.Contains("Invalid XPath.", Assert.Throws<CryptoException>(() => xml.SetPreamble("/order/none")).Message);
			}
		}
	}
}
